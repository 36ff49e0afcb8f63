/*
 * Backs the options page between the home page and the processing page. It holds the checked
 * files and the split or merge options, output folder and mode flags that SplittingViewModel's
 * constructor takes; the start command creates that view model, which begins the job at once,
 * and shows it.
 */
using Microsoft.Win32;
using PDF_Split_and_Merge.Models;
using PstSplit.Core;
using System.Collections.ObjectModel;

namespace PstSplit.ViewModels
{
    public class ViewPageViewModel : ViewModelBase
    {
        private string _destinationPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public ViewPageViewModel(List<PdfFile> selectedFiles)
        {
            PdfFiles = selectedFiles;

            BrowseDestinationCommand = new RelayCommand((o) =>
            {
                OpenFolderDialog dialog = new OpenFolderDialog();

                if (dialog.ShowDialog() == true)
                {
                    DestinationPath = dialog.FolderName;
                }
            });

            BrowseExistingPdfCommand = new RelayCommand((o) =>
            {
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Title = "Select the existing pdf file",
                    Filter = "PDF Files (*.pdf)|*.pdf"
                };

                if (dialog.ShowDialog() == true)
                {
                    MergeOptions.ExistingPdfPath = dialog.FileName;
                    // MergeOptions raises no notifications of its own, so the view re-reads it.
                    OnPropertyChanged(nameof(MergeOptions));
                }
            });

            StartCommand = new RelayCommand((o) =>
            {
                MainViewModel.Instance.CurrentView = new SplittingViewModel(
                    PdfFiles,
                    new ObservableCollection<SourceNode>(),
                    SplitOptions,
                    MergeOptions,
                    DestinationPath,
                    Split,
                    Merge,
                    SkipAttachment);
            });

            BackCommand = new RelayCommand((o) =>
            {
                MainViewModel.Instance.CurrentView = MainViewModel.Instance.HomePage;
            });
        }

        public List<PdfFile> PdfFiles { get; }

        public SplitOptions SplitOptions { get; } = new SplitOptions
        {
            SplitType = SplitType.EachPage,
            PageNumber = 1
        };

        public MergeOptions MergeOptions { get; } = new MergeOptions
        {
            CreateNewPdf = true,
            SplitSizeUnit = "MB"
        };

        /// <summary>
        /// Set by the home page's next command right after construction, before the page is shown.
        /// </summary>
        public bool Split { get; set; }
        public bool Merge { get; set; }
        public bool SkipAttachment { get; set; }

        public string DestinationPath
        {
            get => _destinationPath;
            set
            {
                _destinationPath = value;
                OnPropertyChanged(nameof(DestinationPath));
            }
        }

        public RelayCommand BrowseDestinationCommand { get; set; }
        public RelayCommand BrowseExistingPdfCommand { get; set; }
        public RelayCommand StartCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
    }
}
