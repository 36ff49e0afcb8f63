/*
 * Code-behind of HomeView, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace PstSplit.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
