using System.Collections.ObjectModel;

namespace PDF_Split_and_Merge.Models
{
    /// <summary>
    /// A node of a source tree; SplittingViewModel.CountItems sums ItemCount over the selected
    /// nodes.
    /// </summary>
    public class SourceNode
    {
        public bool IsSelected { get; set; }
        public int ItemCount { get; set; }
        public ObservableCollection<SourceNode> Children { get; set; } = new ObservableCollection<SourceNode>();
    }
}
