/*
 * Backs the start page where the user gathers PDFs, picks split or merge, and moves on. Files
 * enter through the add-files or add-folder commands. These skip duplicates by case-insensitive
 * path, open each file with the PDF library to reject unreadable ones and, for single files, ask
 * for a password, then append a PdfFile entry. Checking or unchecking an entry feeds back into
 * IsAllSelected through a shared reentrancy flag, and the select-all checkbox pushes its value the
 * other way. The next command hands the checked, still-existing files to a new ViewPageViewModel
 * and swaps it into the shared MainViewModel instance, which must already exist.
 */
using Microsoft.Win32;
using PstSplit;
using PstSplit.Core;
using PDF_Split_and_Merge.Models;
using PstSplit.loggers;
using PstSplit.ToolDetails;
using PstSplit.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Aspose.Pdf;
using Microsoft.VisualBasic;

namespace PstSplit.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for the entry shown in the preview; the add commands set it to the first
        /// file added while it is null.
        /// </summary>
        private PdfFile _selectedPdf;

        public PdfFile SelectedPdf
        {
            get => _selectedPdf;
            set
            {
                // Only a real change reaches LoadPreview, so reselecting the same entry does not
                // reassign PreviewFile.
                if (SetProperty(ref _selectedPdf, value))
                {
                    LoadPreview();
                }
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged under the caller's property name, returning
        /// whether anything changed; equal values (by object.Equals) leave storage untouched and
        /// raise nothing, and the setters below rely on the false return to skip their side
        /// effects.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value,
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private string _previewFile;

        public string PreviewFile
        {
            get => _previewFile;
            set => SetProperty(ref _previewFile, value);
        }
        /// <summary>
        /// Recomputed on every read; the view learns of a change only because the CollectionChanged
        /// handler at the end of the constructor raises a notification for it.
        /// </summary>
        public bool IsFilesEmpty
        {
            get
            {
                return PdfFiles == null || PdfFiles.Count == 0;
            }
        }

        #region Properties

        public RelayCommand AddFilesCommand { get; set; }
        public RelayCommand AddFolderCommand { get; set; }
        public RelayCommand RemoveCommand { get; set; }
        public RelayCommand RemoveAllCommand { get; set; }
        public RelayCommand NextCommand { get; set; }

        /// <summary>
        /// Holds all selected PDF files
        /// </summary>
        public ObservableCollection<PdfFile> PdfFiles { get; set; } = new ObservableCollection<PdfFile>();

        public Dictionary<string, bool> m_dictForFolderSelection = new Dictionary<string, bool>();
        #endregion

        /// <summary>
        /// Split is the default mode, so a new page starts with split chosen and merge off.
        /// </summary>
        private bool _isSplitSelected = true; // default

        public HomeViewModel()
        {
            // Replaces the instance from the property initializer; the CollectionChanged handler
            // wired at the end of the constructor attaches to this one.
            PdfFiles = new ObservableCollection<PdfFile>();

            // Adds files chosen in a multi-select dialog; each file passes the duplicate,
            // readability and password checks in that order, and a failure in one file is logged
            // without stopping the rest.
            AddFilesCommand = new RelayCommand((o) =>
            {
                try
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog
                    {
                        Title = "Select pdf Files",
                        Filter = "PDF Files (*.pdf)|*.pdf",
                        Multiselect = true
                    };

                    if (openFileDialog.ShowDialog() == true)
                    {
                        foreach (string fileName in openFileDialog.FileNames)
                        {
                            try
                            {
                                // Duplicates are matched on the full path ignoring case, so
                                // picking the same file twice only shows a notice.
                                if (PdfFiles.Any(x => x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                {
                                    MessageBox.Show(
                                        "This pdf file is already added:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);

                                    continue;
                                }

                                FileInfo file = new FileInfo(fileName);

                                PdfFile newPdf = new PdfFile
                                {
                                    FileName = file.Name,
                                    Path = fileName,
                                    Size = FormatFileSize(file.Length),
                                    IsSelected = false
                                };

                                // Corrupt validation; a password-protected file passes on to
                                // TryOpenPdf, which asks for its password.
                                if (!IsValidPdfFile(fileName, true))
                                {
                                    MessageBox.Show(
                                        "This pdf file is corrupted or open in another platform:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);

                                    continue;
                                }

                                // TryOpenPdf returns false when the user cancels or leaves the
                                // password prompt blank, and the file is then dropped without a
                                // message.
                                if (!TryOpenPdf(fileName, out string password))
                                    continue;

                                // For an unprotected file this is the empty string that TryOpenPdf
                                // starts with.
                                newPdf.Password = password;

                                PdfFiles.Add(newPdf);

                                // Only the first file added while nothing is selected becomes the
                                // preview; later additions leave the current selection alone.
                                if (SelectedPdf == null)
                                {
                                    SelectedPdf = newPdf;
                                }

                                // The subscription keeps IsAllSelected in step with this entry's
                                // checkbox; the refresh right after counts the new unchecked
                                // entry, so select-all turns off.
                                SubscribeFileSelection(newPdf);
                                RefreshIsAllSelected();
                            }
                            catch (Exception ex)
                            {
                                CLogger.GetObject().WriteLog(ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached for failures outside the per-file loop, such as the dialog itself
                    // throwing.
                    CLogger.GetObject().WriteLog(ex.Message);
                    MessageBox.Show("Unable to read pdf file. It may be corrupted or already open.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            });

            // Adds every PDF under the chosen folder, subfolders included; it checks readability
            // before duplicates, asks for no password and sets none on the entry.
            AddFolderCommand = new RelayCommand((o) =>
            {
                try
                {
                    OpenFolderDialog selectPath = new OpenFolderDialog();

                    if (selectPath.ShowDialog() == true)
                    {
                        // AllDirectories walks the whole tree, and every file found is opened by
                        // the readability check before anything is added.
                        string[] pdfFiles = Directory.GetFiles(
                            selectPath.FolderName,
                            "*.pdf",
                            SearchOption.AllDirectories);

                        foreach (string fileName in pdfFiles)
                        {
                            try
                            {
                                if (!IsValidPdfFile(fileName))
                                {
                                    MessageBox.Show(
                                        "This pdf file is corrupted or open in another platform:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);

                                    continue;
                                }

                                // Duplicates are skipped without a message here, unlike the
                                // single-file path.
                                if (PdfFiles.Any(x =>
                                    x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                    continue;

                                FileInfo file = new FileInfo(fileName);

                                PdfFile newPdf = new PdfFile
                                {
                                    FileName = file.Name,
                                    Path = fileName,
                                    Size = FormatFileSize(file.Length),
                                    IsSelected = false
                                };

                                PdfFiles.Add(newPdf);

                                if (SelectedPdf == null)
                                {
                                    SelectedPdf = newPdf;
                                }

                                SubscribeFileSelection(newPdf);
                                RefreshIsAllSelected();
                            }
                            catch (Exception ex)
                            {
                                CLogger.GetObject().WriteLog(ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLogger.GetObject().WriteLog(ex.Message);
                    MessageBox.Show("Unable to read pdf files from folder.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            });

            // Enabled only while some entry is checked; WPF asks again through the requery raised
            // at the end of the constructor.
            RemoveCommand = new RelayCommand((o) =>
            {
                Remove();
            },
            (o) =>
            {
                return PdfFiles.Any(x => x.IsSelected);
            });

            // Enabled while the list holds at least one entry.
            RemoveAllCommand = new RelayCommand((o) =>
            {
                RemoveAll();
            },
            (o) =>
            {
                return PdfFiles.Any();
            });

            NextCommand = new RelayCommand((o) =>
            {
                try
                {
                    // Files deleted or moved since being added are dropped here, so the checks
                    // below count only files still on disk.
                    var selectedFiles = PdfFiles
                        .Where(x => x.IsSelected)
                        .Where(x => File.Exists(x.Path))
                        .ToList();

                    if (selectedFiles.Count == 0)
                    {
                        MessageBox.Show("No valid PDF files are available.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }

                    // For example, three checked entries of which two were deleted leave one file,
                    // which is enough for split but stops merge here.
                    if (IsMergeSelected && selectedFiles.Count < 2)
                    {
                        MessageBox.Show("Merge requires at least two PDF files.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }

                    // The mode flags are copied after construction, and the new view model becomes
                    // both ViewPage and the current view, which switches the page;
                    // MainViewModel.Instance is set in its constructor before this view model is
                    // created.
                    var vm = new ViewPageViewModel(selectedFiles);
                    vm.Split = IsSplitSelected;
                    vm.Merge = IsMergeSelected;
                    vm.SkipAttachment = SkipAttachment;
                    MainViewModel.Instance.ViewPage = vm;
                    MainViewModel.Instance.CurrentView = vm;
                }
                catch (Exception ex)
                {
                    CLogger.GetObject().WriteLog(ex.Message);

                    MessageBox.Show(ex.Message,
                        "Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            });

            // Keeps IsFilesEmpty and command enablement in step with adds, removes and clears;
            // InvalidateRequerySuggested makes WPF re-ask each command's CanExecute.
            PdfFiles.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(IsFilesEmpty));
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            };
        }

        private void Remove()
        {
            try
            {
                // ToList takes a snapshot first, because removing from the ObservableCollection
                // while enumerating the live query would throw.
                foreach (PdfFile item in PdfFiles.Where(x => x.IsSelected).ToList())
                {
                    PdfFiles.Remove(item);
                }

                // Only unchecked entries remain, so select-all turns off; an emptied list also
                // yields false through the Count check.
                RefreshIsAllSelected();
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation; answering No changes nothing.
        /// </summary>
        private void RemoveAll()
        {
            try
            {
                if (MessageBox.Show(
                    "Do you want to remove all files?",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    PdfFiles.Clear();
                    // With the list already empty, the setter's loop touches no entries and only
                    // clears the checkbox.
                    IsAllSelected = false;
                }
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Picks the largest 1024-based unit whose value stays below 1024 and prints up to two
        /// decimals without trailing zeros: 1023 gives "1023 Bytes", 1536 gives "1.5 KB", and
        /// 1048576 gives "1 MB" because 1024 KB fails the KB test.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            if (bytes < 1024)
                return $"{bytes} Bytes";

            double kb = bytes / 1024.0;
            if (kb < 1024)
                return $"{kb:0.##} KB";

            double mb = kb / 1024.0;
            if (mb < 1024)
                return $"{mb:0.##} MB";

            double gb = mb / 1024.0;
            if (gb < 1024)
                return $"{gb:0.##} GB";

            // Anything of 1024 GB or more is shown in TB with no further unit.
            double tb = gb / 1024.0;
            return $"{tb:0.##} TB";
        }

        /// <summary>
        /// Opens the file without a password first; only an InvalidPasswordException starts the
        /// prompt loop, and any other exception reaches the caller's catch.
        /// </summary>
        private bool TryOpenPdf(string filePath, out string password)
        {
            password = "";

            try
            {
                using Document doc = new Document(filePath);
                return true;
            }
            catch (Aspose.Pdf.InvalidPasswordException)
            {
                // Repeats until a password opens the document or the prompt comes back blank;
                // Interaction.InputBox returns an empty string on Cancel, so Cancel ends the loop
                // with false.
                while (true)
                {
                    string enteredPassword = Interaction.InputBox(
                        $"'{Path.GetFileName(filePath)}' is password protected.\n\nEnter PDF password:",
                        CToolDetails.ToolTitle,
                        "");

                    if (string.IsNullOrWhiteSpace(enteredPassword))
                        return false;

                    try
                    {
                        using Document secureDoc = new Document(filePath, enteredPassword);
                        // The password is kept only after the document has opened with it.
                        password = enteredPassword;
                        return true;
                    }
                    catch (Aspose.Pdf.InvalidPasswordException)
                    {
                        // A wrong password shows a warning and the loop asks again; any other
                        // exception leaves the method.
                        MessageBox.Show("Incorrect password.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors the selected entry's path into PreviewFile; a null selection leaves the previous
        /// preview in place.
        /// </summary>
        private void LoadPreview()
        {
            if (SelectedPdf == null)
                return;

            PreviewFile = SelectedPdf.Path;
        }

        /// <summary>
        /// Reentrancy guard shared by RefreshIsAllSelected and the IsAllSelected setter; while it
        /// is set, neither pushes changes into the other.
        /// </summary>
        private bool _isUpdatingSelection;
        private bool _isAllSelected;

        /// <summary>
        /// Derives select-all from the entries: true only when the list is non-empty and every
        /// entry is checked.
        /// </summary>
        private void RefreshIsAllSelected()
        {
            if (_isUpdatingSelection)
                return;

            _isUpdatingSelection = true;

            // Inside the guard, assigning IsAllSelected raises its notification, but the setter
            // returns before touching the entries, so recomputing never checks or unchecks files.
            IsAllSelected = PdfFiles.Count > 0 &&
                            PdfFiles.All(f => f.IsSelected);

            _isUpdatingSelection = false;
        }

        /// <summary>
        /// Hooks one entry's PropertyChanged so that checking or unchecking it re-derives
        /// IsAllSelected; other property changes are ignored.
        /// </summary>
        private void SubscribeFileSelection(PdfFile fileItem)
        {
            try
            {
                if (fileItem == null)
                    return;

                fileItem.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(PdfFile.IsSelected))
                    {
                        RefreshIsAllSelected();
                    }
                };
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// A user change to select-all fans out to every entry, and each entry's IsSelected handler
        /// calls RefreshIsAllSelected, which returns early under the guard; without it, the first
        /// entry checked would recompute false from the still-unchecked rest and reset the loop.
        /// </summary>
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                if (SetProperty(ref _isAllSelected, value))
                {
                    if (_isUpdatingSelection)
                        return;

                    _isUpdatingSelection = true;

                    foreach (var item in PdfFiles)
                    {
                        item.IsSelected = value;
                    }

                    _isUpdatingSelection = false;
                }
            }
        }

        /// <summary>
        /// A file counts as readable when the PDF library opens it and reports at least one page,
        /// or, with passwordAllowed, when it only needs a password; any other exception, a format
        /// error or otherwise, yields false.
        /// </summary>
        private bool IsValidPdfFile(string filePath, bool passwordAllowed = false)
        {
            try
            {
                using Aspose.Pdf.Document doc = new Aspose.Pdf.Document(filePath);
                return doc.Pages.Count > 0;
            }
            catch (Aspose.Pdf.InvalidPasswordException) when (passwordAllowed)
            {
                return true;
            }
            catch (Aspose.Pdf.InvalidPdfFileFormatException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Shows the modal PasswordWindow for the given name and returns its Password when the
        /// dialog reports true, otherwise null.
        /// </summary>
        private string AskPdfPassword(string fileName)
        {
            var pass = new PstSplit.Views.PasswordWindow(fileName);

            if (pass.ShowDialog() == true)
                return pass.Password;

            return null;
        }

        /// <summary>
        /// Turning split on turns merge off; turning it off leaves merge as it is, so both can be
        /// off.
        /// </summary>
        public bool IsSplitSelected
        {
            get => _isSplitSelected;
            set
            {
                if (SetProperty(ref _isSplitSelected, value))
                {
                    if (value)
                        IsMergeSelected = false;
                }
            }
        }
        private bool _isMergeSelected;

        public bool IsMergeSelected
        {
            get => _isMergeSelected;
            set
            {
                if (SetProperty(ref _isMergeSelected, value))
                {
                    // Choosing merge sets split to false, and that setter sees false and leaves
                    // merge alone, so the pair settles in one step.
                    if (value)
                        IsSplitSelected = false;
                }
            }
        }
        private bool _skipAttachment;

        /// <summary>
        /// Copied into the processing page's view model by the next command.
        /// </summary>
        public bool SkipAttachment
        {
            get => _skipAttachment;
            set => SetProperty(ref _skipAttachment, value);
        }
    }
}
