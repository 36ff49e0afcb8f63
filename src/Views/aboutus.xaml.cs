using System.Reflection;
using System.Windows;

namespace PstSplit.Views
{
    /// <summary>
    /// The modal About window: the tool's name and version.
    /// </summary>
    public partial class aboutus : Window
    {
        public aboutus()
        {
            InitializeComponent();
            VersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
