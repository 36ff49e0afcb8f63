/*
 * Code-behind of ViewPageView, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace PstSplit.Views
{
    public partial class ViewPageView : UserControl
    {
        public ViewPageView()
        {
            InitializeComponent();
        }
    }
}
