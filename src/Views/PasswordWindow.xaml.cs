using System.Windows;

namespace PstSplit.Views
{
    /// <summary>
    /// Asks for the password of one PDF. ShowDialog returns true on OK, with Password holding what
    /// was typed; Cancel closes it with false.
    /// </summary>
    public partial class PasswordWindow : Window
    {
        public PasswordWindow(string fileName)
        {
            InitializeComponent();
            FileNameText.Text = $"'{fileName}' is password protected.";
        }

        public string Password { get; private set; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Password = PasswordInput.Password;
            DialogResult = true;
        }
    }
}
