using PstSplit.Core;

namespace PDF_Split_and_Merge.Models
{
    /// <summary>
    /// One PDF on the home page's list. Password is the one that opened the file, empty when it
    /// has none.
    /// </summary>
    public class PdfFile : ViewModelBase
    {
        private bool _isSelected;

        public string FileName { get; set; }
        public string Path { get; set; }
        public string Size { get; set; }
        public string Password { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
