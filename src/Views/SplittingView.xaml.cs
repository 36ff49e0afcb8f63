/*
 * Code-behind of SplittingView, which only loads its XAML markup.
 */
using System.Windows.Controls;

namespace PstSplit.Views
{
    public partial class SplittingView : UserControl
    {
        public SplittingView()
        {
            InitializeComponent();
        }
    }
}
