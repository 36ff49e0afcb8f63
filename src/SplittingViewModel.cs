/*
 * Runs one split or merge job over the selected PDFs on a background thread and exposes progress,
 * status text and a list of written files for the view to bind to. The constructor stores the
 * options and starts the job at once: StartProcess applies the trial cap, creates a dated session
 * folder (plus one subfolder per source PDF when splitting), then awaits ProcessFiles on the
 * thread pool. ProcessFiles walks the files in order, checking the per-file licence quota and that
 * each source still exists, then calls one split mode per file or a single merge that reads the
 * whole list itself. Worker code changes bound properties and ProcessedFiles only through
 * Dispatcher.Invoke, while counters such as _completedFiles live on the worker thread. Stopping is
 * cooperative: StopCommand cancels _cts and the loops poll it between pages, ranges or files.
 */
using PDF_Split_and_Merge.Models;
using PstSplit.Core;
using PstSplit.ToolDetails;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace PstSplit.ViewModels
{


    /// <summary>
    /// Each instance starts its job from its own constructor, so creating the view model is enough
    /// to begin processing; the view only binds to the properties and commands below.
    /// </summary>
    public class SplittingViewModel : ViewModelBase
    {
        /// <summary>
        /// Files to process, in order. StartProcess may replace this list with its first five
        /// entries under a trial licence, so every later step must read this field rather than the
        /// constructor argument.
        /// </summary>
        private List<PdfFile> _selectedFiles;
        /// <summary>
        /// Assigns and raises PropertyChanged only when the new value differs by Equals, and
        /// returns whether it changed; setting Progress to 0 while it is already 0 raises nothing,
        /// so bindings never see a redundant update.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value,
        [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        public RelayCommand HomeCommand { get; set; }
        /// <summary>
        /// Bound to the button that opens the output folder; OpenDestinationPath decides which
        /// folder that is.
        /// </summary>
        public RelayCommand OpenDestinationPathCommand{ get; set; }
  
        /// <summary>
        /// Starts true (see _isProcessing) and is cleared by FinishProcess or by the cancellation
        /// path in StartProcess.
        /// </summary>
        public bool IsProcessing
        {
            get => _isProcessing;
            set => SetProperty(ref _isProcessing, value, nameof(IsProcessing));
        }
        /// <summary>
        /// Set true only by FinishProcess; the cancellation and error paths in StartProcess leave
        /// it false.
        /// </summary>
        public bool IsCompleted
        {
            get => _isCompleted;
            set => SetProperty(ref _isCompleted, value, nameof(IsCompleted));
        }


        /// <summary>
        /// Unlike the other properties this setter raises PropertyChanged on every assignment, even
        /// an unchanged one. It is the parent of the session folder unless the job appends to an
        /// existing PDF.
        /// </summary>
        public string DestinationPath
        {
            get => _destinationPath;
            set
            {
                _destinationPath = value;

                OnPropertyChanged(nameof(DestinationPath));
            }
        }

        /// <summary>
        /// These expression-bodied aliases raise no PropertyChanged of their own: notifications are
        /// raised under the names ProcessedCount, Status and Progress, and nothing notifies for
        /// TotalFiles, so bindings to the aliases show only the value read when the binding was
        /// made.
        /// </summary>
        public int TotalFiles => _totalFiles;

        public int CurrentItemCount => ProcessedCount;

        public string StatusMessage => Status;

        public double ProgressValue => Progress;

        public string DestinationFolder
        {
            get => _destinationFolder;
            set => SetProperty(ref _destinationFolder, value, nameof(DestinationFolder));
        }

        /// <summary>
        /// Name shown for the item being worked on; ProcessFiles sets it per file, SplitOnePage
        /// appends the page number and the merge loops set it per source.
        /// </summary>
        public string CurrentFileName
        {
            get => _currentFileName;
            set => SetProperty(ref _currentFileName, value, nameof(CurrentFileName));
        }

        /// <summary>
        /// Number of source files finished, whether they succeeded, failed or were missing; it is
        /// copied from _completedFiles inside a dispatcher call.
        /// </summary>
        public int ProcessedCount
        {
            get => _processedCount;
            set => SetProperty(ref _processedCount, value, nameof(ProcessedCount));
        }

        /// <summary>
        /// Overall percentage from 0 to 100 across all files; the two UpdateProgress overloads
        /// compute it and FinishProcess forces it to 100.
        /// </summary>
        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value, nameof(Progress));
        }

        /// <summary>
        /// Starts true so the bar can animate while preparing; StartProcess turns it off before
        /// work begins and FinishProcess sets it back to true.
        /// </summary>
        public bool IsIndeterminateProgress
        {
            get => _isIndeterminateProgress;
            set => SetProperty(ref _isIndeterminateProgress, value, nameof(IsIndeterminateProgress));
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value, nameof(Status));
        }
        private readonly ObservableCollection<SourceNode> _nodes;
        /// <summary>
        /// Options captured at construction and never replaced. _isSplit alone chooses splitting in
        /// ProcessFiles (any false value runs the merge), while _isMerge only affects where the
        /// session folder goes and which folder OpenDestinationPath falls back to.
        /// </summary>
        private readonly SplitOptions _splitOptions;
        private readonly MergeOptions _mergeOptions;
        private readonly bool _isSplit;
        private readonly bool _isMerge;
        /// <summary>
        /// When true, RemoveAttachments strips embedded files, portfolio collections and
        /// file-attachment annotations from every document it is given; when false it returns
        /// immediately.
        /// </summary>
        private readonly bool _skipAttachment;

        private string _destinationFolder;
        /// <summary>
        /// One row per written file or per failure. It is an ObservableCollection bound to the UI,
        /// so every Add in this class goes through the dispatcher.
        /// </summary>
        public ObservableCollection<ProcessedFileInfo> ProcessedFiles { get; set; }
            = new ObservableCollection<ProcessedFileInfo>();

        /// <summary>
        /// Root output folder of this run, filled by CreateOutputFolders. It stays empty until
        /// then, which MergeIntoExistingPdf and OpenDestinationPath test for.
        /// </summary>
        private string _sessionFolder = "";
        /// <summary>
        /// Maps each source path to its own output subfolder when splitting; GetPdfOutputFolder
        /// falls back to the session folder for a path not in the map.
        /// </summary>
        private Dictionary<string, string> _pdfFolders
            = new Dictionary<string, string>();
        /// <summary>
        /// Denominator for both progress calculations; StartProcess resets it after the trial cap
        /// so that, for example, a run cut from 8 files to 5 still reaches 100%.
        /// </summary>
        private int _totalFiles;
        /// <summary>
        /// Incremented only on the worker thread. Dispatcher.Invoke blocks the worker until the
        /// callback has run, so callbacks that read it see the current count.
        /// </summary>
        private int _completedFiles;
        private int _processedCount;
        private bool _isProcessing = true;
        private bool _isCompleted = false;
        private string _currentFileName = "";
        private double _progress;
        private bool _isIndeterminateProgress = true;
        private string _status = "Processing...";
        /// <summary>
        /// Tallied only by UpdateProcessResult, which only AddProcessedFile calls; rows that the
        /// split and merge methods add straight to ProcessedFiles do not change these counts.
        /// </summary>
        private int _successCount;
        private int _failedCount;
        private int totalPages;
        private string _destinationPath;
        /// <summary>
        /// One token source for the whole job. StopCommand cancels it and the loops poll
        /// IsCancellationRequested; the token is not passed into any Aspose call, so a page save
        /// that is under way always finishes.
        /// </summary>
        private CancellationTokenSource _cts =
                   new CancellationTokenSource();
        private bool _isCancelled;
        /// <summary>
        /// Stores the options, wires the commands and starts the job before returning. StartProcess
        /// runs synchronously up to its first await, so the licence dialog and folder creation
        /// happen inside this constructor call.
        /// </summary>
        public SplittingViewModel(
            List<PdfFile> selectedFiles,
            ObservableCollection<SourceNode> nodes,
            SplitOptions splitOptions,
            MergeOptions mergeOptions,
            string destinationPath,
            bool isSplit,
            bool isMerge, bool skipAttachment)
        {
            _selectedFiles = selectedFiles;
            _nodes = nodes;
            _splitOptions = splitOptions;
            _mergeOptions = mergeOptions;
            _isSplit = isSplit;
            _isMerge = isMerge;
            _skipAttachment = skipAttachment;
            _destinationPath = destinationPath;
            // Provisional count; StartProcess recomputes it after any trial cap.
            _totalFiles = _selectedFiles.Count;
            Status = "Preparing...";
             OpenDestinationPathCommand= new RelayCommand
                 (OpenDestinationPath, null);
            // Asks for confirmation, then swaps the main view to the home page. _cts is left
            // untouched here, so any job still running keeps going after the view changes.
            HomeCommand = new RelayCommand((o) =>
            {
                if (MessageBox.Show("Do you want to go back to Home?",
                    CToolDetails.ToolName,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    MainViewModel.Instance.CurrentView = MainViewModel.Instance.HomePage;
                }
            }, null);


            // After confirmation, marks the job cancelled, requests cancellation and updates the
            // status text. The worker stops at its next IsCancellationRequested check, so the
            // page, range or file in progress completes first.
            StopCommand = new RelayCommand((o) =>
            {
                if (MessageBox.Show("Are you sure you want to stop the process?",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    _isCancelled = true;
                    _cts.Cancel();
                    Status = "Stopping...";
                    IsIndeterminateProgress = false;
                }

            }, null);
            StartProcess();
        }
        public RelayCommand StopCommand {  get; set; }
        /// <summary>
        /// async void so the constructor can start it without awaiting. Because no caller can
        /// observe a returned task, every exception must be caught here; the catch blocks below run
        /// on the UI thread, since the await resumes on the WPF dispatcher context.
        /// </summary>
        private async void StartProcess()
        {
            try
            {
               #region LicenceCheck
                LicenseApi.LicenseController licenseController
                    = new
                       LicenseApi.LicenseController(
                             CToolDetails.ToolId,
                             CToolDetails.ToolName
                             );

                // The licence is asked for its status. Under Trial only the first five files are
                // kept; Basic licences are instead limited file by file inside ProcessFiles.
                if (licenseController.GetLicenceStatus(
                      150000
                      ) == LicenseApi.ToolVersion.Trial)
                {
                    if (_selectedFiles.Count > 5)
                    {
                        MessageBox.Show("Demo version processes only the first 5 PDF files.\n" +
                                       "Please activate the Professional version to process all files.",
                                       CToolDetails.ToolTitle,
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Information);

                        // Take keeps selection order: with 8 files selected, files 1 to 5 are
                        // processed and _totalFiles becomes 5.
                        _selectedFiles = _selectedFiles.Take(5).ToList();

                        _totalFiles = _selectedFiles.Count;
                    }
                }
                #endregion


                #region Run ProcessFiles on the thread pool
                // Resets every counter and flag before work starts, so progress and tallies always
                // begin from zero for this job.
                IsProcessing = true;

                IsCompleted = false;
                Progress = 0;
                ProcessedCount = 0;
                _completedFiles = 0;
                _successCount = 0;
                _failedCount = 0;


                Status = "Preparing...";
                IsIndeterminateProgress = false;
               _totalFiles = _selectedFiles.Count;
                // Must run before ProcessFiles: the split methods look up per-file folders in
                // _pdfFolders and the merges write under _sessionFolder. It runs on the UI thread,
                // and a failure such as an unwritable destination lands in the general catch
                // below, so ProcessFiles never starts.
                CreateOutputFolders();

                // Moves all PDF work off the UI thread. Anything ProcessFiles changes on the UI
                // goes through Dispatcher.Invoke, which blocks the worker until the UI thread has
                // run it.
                await Task.Run(ProcessFiles);


                // Reached after ProcessFiles returns normally, including after a stop request,
                // because the loops exit with return or break rather than throwing; a stop then
                // ends through the OperationCanceledException path below.
                if (!_isCancelled)
                {
                   
                    FinishProcess();
                }
                else
                {
                    throw new OperationCanceledException();
                }
                #endregion
            }
            catch (OperationCanceledException)
            {
                // Reached when a confirmed stop has ended the job. This already runs on the UI
                // thread, so Invoke executes the callback inline.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Status = "Cancelled";
                    IsProcessing = false;
                    IsCompleted = false;
                });

                MessageBox.Show(
                    "Processing has been cancelled.",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a folder that cannot be created, is logged in full,
                // shown as its message and leaves Status as Failed.
                loggers.CLogger.GetObject().WriteLog(ex.ToString());

                MessageBox.Show(
                    ex.Message,
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                Status = "Failed";
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. For each file it checks the Basic licence quota, confirms
        /// the source still exists, then calls the split chosen in SplitPdf; merge mode calls
        /// MergePdf once, which reads the whole list, and then leaves the loop. Every file that is
        /// handled or missing advances _completedFiles, so the file-level bar reaches 100% when the
        /// list is done.
        /// </summary>
        private void ProcessFiles()
        {

            Application.Current.Dispatcher.Invoke(() =>
            {
                Progress = 0;
                IsIndeterminateProgress = false;
            });

            foreach (var pdf in _selectedFiles)
            {
                #region license.

                // A fresh controller is asked for the status on every file. For Basic licences
                // each file is registered through GetItemStatusOnAddItem; once it reports
                // LimitExceed the method returns, the remaining files are not processed, and
                // StartProcess still goes on to FinishProcess.
                LicenseApi.LicenseController licenseController
                 = new
                    LicenseApi.LicenseController(
                          CToolDetails.ToolId,
                          CToolDetails.ToolName
                          );
                if (licenseController.GetLicenceStatus(150000)
                    == LicenseApi.ToolVersion.Basic)
                {
                    // Default text, passed by ref so the licence call can replace it before it is
                    // shown.
                    string ErrorMessage = "This version only allowed limited files";
                    if (licenseController.GetItemStatusOnAddItem(
                      CToolDetails.ModuleId,
                      CToolDetails.ModuleName,
                      pdf.Path,
                      ref ErrorMessage) ==
                      LicenseApi.ItemStatus.LimitExceed)
                    {
                        MessageBox.Show(ErrorMessage, CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        return;
                    }

                }
                #endregion
                // ValidateSourcePdf has already added a "Source file not found" row and removed
                // the file from the home list; counting it as completed keeps the progress
                // arithmetic consistent.
                if (ValidateSourcePdf(pdf) == false)
                {
                    _completedFiles++;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CurrentFileName = "";
                        ProcessedCount = _completedFiles;
                    });

                    UpdateProgress();
                    continue;
                }

                // Checked before any work on this file, so a stop request never begins a new
                // source.
                if (_cts.IsCancellationRequested)
                    break;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Status = "Processing...";
                    CurrentFileName = pdf.FileName;
                });
                // _isSplit picks per-file splitting; otherwise MergePdf handles every selected
                // file in one call.
                if (_isSplit)
                {
                    SplitPdf(pdf);
                }
                else
                {
                    MergePdf();
                    // MergePdf has already processed all of _selectedFiles, so repeating the loop
                    // would merge everything again; the break also skips the counter below.
                    break;
                }





                // Counted after the split method returns, whether it wrote files, recorded a
                // failure row or wrote nothing for an empty option.
                _completedFiles++;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedCount = _completedFiles;
                });

                UpdateProgress();
                // Checked after counting, so a file stopped partway is still counted as processed.
                if (_cts.IsCancellationRequested)
                    break;
            }
        }

        /// <summary>
        /// File-level percentage, completed divided by total times 100; for example 3 of 8 files
        /// gives 37.5. The zero check avoids dividing by zero when the list is empty.
        /// </summary>
        private void UpdateProgress()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_totalFiles == 0)
                    return;

                IsIndeterminateProgress = false;

                Progress =
                (_completedFiles * 100.0) / _totalFiles;
            });
        }
        /// <summary>
        /// Adds the share of the current file to the finished files. With 4 files, 1 finished and
        /// page 30 of 120: 25 + (25 / 4) = 31.25, and Status becomes "Processing 31%". Each file
        /// takes an equal 1/_totalFiles of the bar whatever its page count; a zero total skips the
        /// update.
        /// </summary>
        private void UpdateProgress(int currentPage, int totalPages)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_totalFiles == 0 || totalPages == 0)
                    return;

                double fileProgress =
                (_completedFiles * 100.0) / _totalFiles;

                double pageProgress =
                (currentPage * 100.0) / totalPages;

                double overallProgress =
                fileProgress + (pageProgress / _totalFiles);

                Progress = overallProgress;
                Status = $"Processing {Progress:0}%";
            });
        }
        /// <summary>
        /// Builds the session folder from a fixed prefix and today's date as yyyyMMdd, so every run
        /// on the same day under the same parent shares one session folder. For splits it then
        /// creates one new subfolder per source and records it in _pdfFolders.
        /// </summary>
        private void CreateOutputFolders()
        {

            string folderName = DateTime.Now
                .ToString("yyyyMMdd");

            string parentFolder;

            // When appending to an existing PDF, output goes beside that PDF rather than under
            // DestinationPath.
            if (_isMerge && !_mergeOptions.CreateNewPdf)
            {
                parentFolder =
                Path.GetDirectoryName(
                    _mergeOptions.ExistingPdfPath);
            }
            else
            {
                parentFolder = DestinationPath;
            }
            _sessionFolder = Path.Combine( parentFolder,
                             CToolDetails.ToolName + "_" + folderName );

            // CreateDirectory does nothing if the folder already exists, so a second run the same
            // day reuses it.
            Directory.CreateDirectory(_sessionFolder);
            // Merges write into the session folder or its Merged PDF subfolder, so no per-file
            // folders are made.
            if (!_isSplit)
                return;
            foreach (var pdf in _selectedFiles)
            {
                string pdfFolderName =
                    MakeValidFolderName(
                        Path.GetFileNameWithoutExtension(pdf.FileName));

                int counter = 1;
                string originalName = pdfFolderName;

                // Guarantees a new, empty folder per source: if "Report" exists from an earlier
                // run today it tries "Report_1", then "Report_2". Two selected files with the same
                // name in different directories also get separate folders, because each is created
                // before the next name is tested.
                while (Directory.Exists(
                    Path.Combine(_sessionFolder, pdfFolderName)))
                {
                    pdfFolderName = $"{originalName}_{counter}";
                    counter++;
                }

                string pdfFolder =
                    Path.Combine(_sessionFolder, pdfFolderName);

                Directory.CreateDirectory(pdfFolder);

                // Keyed by full source path; if one path is selected twice, the later folder
                // replaces the earlier one in the map and both runs write there.
                _pdfFolders[pdf.Path] = pdfFolder;
            }
        }
        /// <summary>
        /// Returns the subfolder made for this source when splitting, otherwise the session folder
        /// itself.
        /// </summary>
        private string GetPdfOutputFolder(PdfFile pdf)
        {
            if (_pdfFolders.TryGetValue(pdf.Path,
                out string folder))
            {
                return folder;
            }

            return _sessionFolder;
        }
        /// <summary>
        /// Output files of a split always land in the source's own subfolder, so equal page names
        /// from different sources never collide.
        /// </summary>
        private string BuildOutputPath(
    PdfFile pdf,
    string fileName)
        {
            return Path.Combine(
                GetPdfOutputFolder(pdf),
                fileName);
        }

        /// <summary>
        /// Subfolder for new merged PDFs, created on demand; MergeIntoExistingPdf writes straight
        /// into the session folder instead.
        /// </summary>
        private string GetMergeOutputFolder()
        {
            string folder = Path.Combine(
                _sessionFolder,
                "Merged PDF");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }
        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports with an underscore, so
        /// on Windows "a:b" becomes "a_b".
        /// </summary>
        private string MakeValidFolderName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            return name;
        }
        /// <summary>
        /// Only a status equal to "Completed", ignoring case, counts as success; any other text,
        /// such as "Source file not found", counts as a failure.
        /// </summary>
        private void UpdateProcessResult(string status)
        {
            if (
                status.Equals(
                    "Completed",
                    StringComparison.OrdinalIgnoreCase)
            )
            {
                _successCount++;
            }
            else
            {
                _failedCount++;
            }
        }
        /// <summary>
        /// Called on the UI thread after the await, where Dispatcher.Invoke runs the callback
        /// inline. It forces Progress to 100 whatever was computed and marks the job completed even
        /// if some files failed; per-file results stay visible in ProcessedFiles.
        /// </summary>
        private void FinishProcess()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_isCancelled)
                    return;

                Progress = 100;

                IsIndeterminateProgress = true;

                Status = "Completed";

                IsProcessing = false;
                IsCompleted = true;

                MessageBox.Show(
                    "Process completed successfully.",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            });
        }

        #region SplittingOperations

        /// <summary>
        /// this method is to ensure if selected pdf files exist or not. 
        /// pdf files could get deleted by other applications after files loaded in table.
        /// </summary>
        /// <param name="pdf"></param>
        /// <returns></returns>
        private bool ValidateSourcePdf(PdfFile pdf)
        {
            // Existence is checked at the moment each file is processed, not when it was selected.
            if (File.Exists(pdf.Path))
                return true;

            // Runs synchronously on the UI thread: adds a failure row through AddProcessedFile,
            // which also counts it, then removes the entry from the home page list by
            // case-insensitive path match so it is not offered again.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // show in processed files area
                AddProcessedFile(
                    pdf.FileName,
                    pdf.Size,
                    "Source file not found");

                // HomePage may be null if the home view was never created, in which case only the
                // row is added.
                var homeVM = MainViewModel.Instance.HomePage;

                if (homeVM != null)
                {
                    var toRemove = homeVM.PdfFiles.FirstOrDefault(x =>
                        x.Path.Equals(
                            pdf.Path,
                            StringComparison.OrdinalIgnoreCase));

                    if (toRemove != null)
                    {
                        homeVM.PdfFiles.Remove(toRemove);
                    }
                }
            });

            return false;
        }

        /// <summary>
        /// Checks that the existing PDF chosen for a merge still exists.
        /// </summary>
        /// <returns></returns>
        private bool ValidateExistingMergePdf()
        {
            // A merge into a new PDF has no existing target to check.
            if (_mergeOptions.CreateNewPdf)
                return true;

            // The target may have been deleted or moved since it was chosen; on a false result
            // MergePdf stops before writing anything.
            if (!File.Exists(_mergeOptions.ExistingPdfPath))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(
                        "Existing merge PDF has been deleted.",
                        CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                });

                return false;
            }

            return true;
        }


        /// <summary>
        /// Adds a row on the UI thread, then counts it through UpdateProcessResult. When called
        /// from code already on the UI thread, as ValidateSourcePdf does, Dispatcher.Invoke runs
        /// the callback inline instead of waiting.
        /// </summary>
        private void AddProcessedFile(
             string fileName,
             string size,
             string status)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProcessedFiles.Add(new ProcessedFileInfo
                {
                    FileName = fileName,
                    Size = size,
                    Status = status
                });
            });

            UpdateProcessResult(status);
        }


        /// <summary>
        /// this method is to split the selected pdf using splitting options selected.
        /// </summary>
        /// <param name="pdf"></param>
        private void SplitPdf(PdfFile pdf)
        {
            // SplitSinglePage and SplitEachPage have no try of their own, so their open and save
            // errors land in this catch; it records one Failed row for the source and logs, and
            // ProcessFiles carries on with the next file.
            try
            {


                // Exactly one mode runs per source, taken from the shared options, so every
                // selected file is split the same way.
                switch (_splitOptions.SplitType)
                {
                    case SplitType.Page:
                        SplitSinglePage(pdf);
                        break;

                    case SplitType.EachPage:
                        SplitEachPage(pdf);
                        break;

                    case SplitType.MultiplePages:
                        SplitMultiplePages(pdf);
                        break;

                    case SplitType.PageRange:
                        SplitPageRange(pdf);
                        break;

                    case SplitType.MultipleRanges:
                        SplitMultipleRanges(pdf);
                        break;

                    case SplitType.Size:
                        SplitBySize(pdf);
                        break;

                    case SplitType.OnePage:
                        SplitOnePage(pdf);
                        break;

                    case SplitType.OddPages:
                        SplitOddPages(pdf);
                        break;
                    case SplitType.EvenPages:
                        SplitEvenPages(pdf);
                        break;
                    // An unrecognised mode writes a row that counts neither as success nor
                    // failure, since it bypasses AddProcessedFile.
                    default:
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ProcessedFiles.Add(new ProcessedFileInfo
                            {
                                FileName = pdf.FileName,
                                Size = pdf.Size,
                                Status = "Split option not implemented yet"
                            });
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });

                loggers.CLogger.GetObject().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Writes the single page _splitOptions.PageNumber (1-based) to
        /// "&lt;name&gt;_Page_&lt;n&gt;.pdf" in the source's subfolder, then reports this file as
        /// fully done for page progress.
        /// </summary>
        private void SplitSinglePage(PdfFile pdf)
        {
            int pageNo = _splitOptions.PageNumber;

            // A null, empty or blank password opens the file without one. Aspose page collections
            // are 1-based, which every page loop in this class follows.
            using Aspose.Pdf.Document source =
                string.IsNullOrWhiteSpace(pdf.Password)
                ? new Aspose.Pdf.Document(pdf.Path)
                : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
            // Attachments are removed from the source before any page is copied out of it.
            RemoveAttachments(source);
            // Out-of-range requests write nothing: page 7 of a 5-page file gives an "Invalid Page
            // Number" row.
            if (pageNo < 1 || pageNo > source.Pages.Count)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Invalid Page Number"
                    });
                });
                return;
            }

            using Aspose.Pdf.Document outputPdf =
                new Aspose.Pdf.Document();

            // Add page
            outputPdf.Pages.Add(source.Pages[pageNo]);

            // Separate folder
            string outputFile = BuildOutputPath(
                pdf,
                $"{Path.GetFileNameWithoutExtension(pdf.FileName)}_Page_{pageNo}.pdf");

            // Remove attachments again
            RemoveAttachments(outputPdf);
            // Apply watermark
            ApplyDemoWatermark(outputPdf);
            // Save
            outputPdf.Save(outputFile);

            // FileInfo is read after Save so the row shows the real size on disk.
            FileInfo info = new FileInfo(outputFile);

            Application.Current.Dispatcher.Invoke(() =>
            {
                ProcessedFiles.Add(new ProcessedFileInfo
                {
                    FileName = Path.GetFileName(outputFile),
                    Size = FormatSize(info.Length),
                    Status = "Completed"
                });
            });

            // Progress update
            UpdateProgress(1, 1);
        }

        /// <summary>
        /// One output per page named "&lt;name&gt;_Page_&lt;i&gt;.pdf", so a 3-page file yields
        /// _Page_1 to _Page_3. Page progress advances within the current file's share of the bar.
        /// </summary>
        private void SplitEachPage(PdfFile pdf)
        {
            using Aspose.Pdf.Document source =
                string.IsNullOrWhiteSpace(pdf.Password)
                ? new Aspose.Pdf.Document(pdf.Path)
                : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
            RemoveAttachments(source);
            for (int i = 1; i <= source.Pages.Count; i++)
            {
                // Stopping here leaves the pages already written on disk and listed.
                if (_cts.IsCancellationRequested) return;

                using Aspose.Pdf.Document output = new Aspose.Pdf.Document();

                output.Pages.Add(source.Pages[i]);



                string fileName = BuildOutputPath(
                    pdf,
                    $"{Path.GetFileNameWithoutExtension(pdf.FileName)}_Page_{i}.pdf");

                RemoveAttachments(output);
                ApplyDemoWatermark(output);
                output.Save(fileName);

                FileInfo info = new FileInfo(fileName);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = Path.GetFileName(fileName),
                        Size = FormatSize(info.Length),
                        Status = "Completed"
                    });
                });
                UpdateProgress(i, source.Pages.Count);
            }
        }
        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches GB: 1536 gives "1.5
        /// KB", 5,242,880 gives "5 MB", and 2 TB stays "2048 GB". The format keeps up to two
        /// decimals, drops trailing zeros and uses the current culture's decimal separator.
        /// </summary>
        private string FormatSize(long bytes)
        {
            double size = bytes;
            string[] units = { "B", "KB", "MB", "GB" };

            int i = 0;

            while (size >= 1024 && i < units.Length - 1)
            {
                size /= 1024;
                i++;
            }

            return $"{size:0.##} {units[i]}";
        }

        /// <summary>
        /// Parses a list such as "2, 5;9" into pages 2, 5 and 9 and writes one file each, named as
        /// in SplitEachPage. Tokens that are not integers or fall outside 1 to the page count are
        /// skipped without a row, and a page listed twice is written twice to the same file name.
        /// </summary>
        private void SplitMultiplePages(PdfFile pdf)
        {
            try
            {
                // A blank list writes nothing and adds no row, yet ProcessFiles still counts the
                // file as processed.
                if (string.IsNullOrWhiteSpace(
                     _splitOptions.MultiplePages))
                {
                    return;
                }
                using Aspose.Pdf.Document source =
                    string.IsNullOrWhiteSpace(pdf.Password)
                    ? new Aspose.Pdf.Document(pdf.Path)
                    : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                RemoveAttachments(source);
                // Spaces, commas and semicolons are all separators, and empty entries from runs
                // such as ", ," are dropped.
                string[] pages =
                    _splitOptions.MultiplePages.Split(
                        new[] { ' ', ',', ';' },
                        StringSplitOptions.RemoveEmptyEntries);

                foreach (string p in pages)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    if (int.TryParse(p, out int pageNo))
                    {
                        if (pageNo < 1 ||
                            pageNo > source.Pages.Count)
                        {
                            continue;
                        }

                        using Aspose.Pdf.Document output =
                            new Aspose.Pdf.Document();

                        output.Pages.Add(source.Pages[pageNo]);

                        string outputFile = BuildOutputPath(
                            pdf,
                            $"{Path.GetFileNameWithoutExtension(pdf.FileName)}_Page_{pageNo}.pdf");

                        RemoveAttachments(output);
                        ApplyDemoWatermark(output);
                        output.Save(outputFile);

                        FileInfo fileInfo =
                            new FileInfo(outputFile);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ProcessedFiles.Add(new ProcessedFileInfo
                            {
                                FileName =
                                    Path.GetFileName(outputFile),

                                Size =
                                    FormatSize(fileInfo.Length),

                                Status = "Completed"
                            });
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });
            }
        }

        /// <summary>
        /// Reads "start-end" and writes those pages into one file named with the clamped numbers.
        /// For example, "0-50" on a 20-page file becomes pages 1 to 20 in
        /// "&lt;name&gt;_Pages_1_20.pdf".
        /// </summary>
        private void SplitPageRange(PdfFile pdf)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(
                        _splitOptions.PageRange))
                {
                    return;
                }

                // int.TryParse accepts spaces around each number, so " 3 - 5 " works; a leading
                // minus as in "-3-5" splits into three parts and is rejected.
                string[] range =
                    _splitOptions.PageRange.Split('-');

                // Malformed input returns without a row, like an empty option.
                if (range.Length != 2)
                    return;

                if (!int.TryParse(range[0],
                    out int start))
                    return;

                if (!int.TryParse(range[1],
                    out int end))
                    return;
                using Aspose.Pdf.Document source =
                    string.IsNullOrWhiteSpace(pdf.Password)
                    ? new Aspose.Pdf.Document(pdf.Path)
                    : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                RemoveAttachments(source);
                // Clamps to the document, so only ranges lying wholly beyond the end produce
                // nothing.
                if (start < 1)
                    start = 1;

                if (end > source.Pages.Count)
                    end = source.Pages.Count;

                // For example "30-40" on a 20-page file: end clamps to 20, start 30 is greater, so
                // no file is written.
                if (start > end)
                    return;

                using Aspose.Pdf.Document output =
                    new Aspose.Pdf.Document();

                // Progress counts pages within the range: page 3 of "3-7" reports 1 of 5.
                for (int i = start; i <= end; i++)
                {
                    output.Pages.Add(source.Pages[i]);
                    UpdateProgress(
                    i - start + 1,
                     end - start + 1);
                }

                string outputFile = BuildOutputPath(
                                    pdf,
                                    $"{Path.GetFileNameWithoutExtension(pdf.FileName)}_Pages_{start}_{end}.pdf");

                RemoveAttachments(output);
                ApplyDemoWatermark(output);
                output.Save(outputFile);

                FileInfo fileInfo =
                    new FileInfo(outputFile);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName =
                            Path.GetFileName(outputFile),

                        Size =
                            FormatSize(fileInfo.Length),

                        Status = "Completed"
                    });
                });
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });
            }
        }

        /// <summary>
        /// Each token such as "1-3" becomes its own file, with tokens separated by spaces, commas
        /// or semicolons, so "1-3, 7-9" writes _Pages_1_3 and _Pages_7_9. Bad tokens are skipped
        /// and clamping matches SplitPageRange.
        /// </summary>
        private void SplitMultipleRanges(PdfFile pdf)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(
                         _splitOptions.MultipleRanges))
                {
                    return;
                }
                using Aspose.Pdf.Document source =
                    string.IsNullOrWhiteSpace(pdf.Password)
                    ? new Aspose.Pdf.Document(pdf.Path)
                    : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                RemoveAttachments(source);
                string[] ranges =
                    _splitOptions.MultipleRanges.Split(
                        new[] { ' ', ';', ',' },
                        StringSplitOptions.RemoveEmptyEntries);

                foreach (string range in ranges)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    string[] parts =
                        range.Split('-');

                    if (parts.Length != 2)
                        continue;

                    if (!int.TryParse(parts[0],
                        out int start))
                        continue;

                    if (!int.TryParse(parts[1],
                        out int end))
                        continue;

                    if (start < 1)
                        start = 1;

                    if (end > source.Pages.Count)
                        end = source.Pages.Count;

                    if (start > end)
                        continue;

                    using Aspose.Pdf.Document output =
                        new Aspose.Pdf.Document();

                    for (int i = start; i <= end; i++)
                    {
                        output.Pages.Add(source.Pages[i]);
                        // Page progress restarts for each range, since it is measured within the
                        // current range only.
                        UpdateProgress(
                             i - start + 1,
                              end - start + 1);
                    }

                    string outputFile = BuildOutputPath(
                                        pdf,
                                        $"{Path.GetFileNameWithoutExtension(pdf.FileName)}_Pages_{start}_{end}.pdf");

                    RemoveAttachments(output);
                    ApplyDemoWatermark(output);
                    output.Save(outputFile);

                    FileInfo fileInfo =
                        new FileInfo(outputFile);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProcessedFiles.Add(new ProcessedFileInfo
                        {
                            FileName =
                                Path.GetFileName(outputFile),

                            Size =
                                FormatSize(fileInfo.Length),

                            Status = "Completed"
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });
            }
        }

        /// <summary>
        /// Packs consecutive pages into parts no larger than SizeMB, measured by saving the growing
        /// part to memory after each added page; a page larger than that on its own makes a part
        /// alone. Every added page costs a full in-memory save, so time grows with the number of
        /// pages per part.
        /// </summary>
        private void SplitBySize(PdfFile pdf)
        {
            try
            {
                if (_splitOptions.SizeMB <= 0)
                    return;

                using Aspose.Pdf.Document source =
                    string.IsNullOrWhiteSpace(pdf.Password)
                    ? new Aspose.Pdf.Document(pdf.Path)
                    : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                RemoveAttachments(source);
                // SizeMB 5 gives 5,242,880 bytes; the 1024L factors make the product a long.
                long maxBytes =
                    _splitOptions.SizeMB *
                    1024L *
                    1024L;

                int currentPage = 1;
                int fileNo = 1;

                while (currentPage <= source.Pages.Count)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    using Aspose.Pdf.Document output =
                        new Aspose.Pdf.Document();
                    // The last page of this part; the next part starts right after it.
                    int lastValidPage = currentPage;
                    for (
                        int i = currentPage;
                        i <= source.Pages.Count;
                        i++)
                    {
                        output.Pages.Add(
                            source.Pages[i]);
                        UpdateProgress(
                             i,
                             source.Pages.Count);
                        using (MemoryStream ms =
                               new MemoryStream())
                        {
                            output.Save(ms);

                            // The page just added pushed the part over the limit, so it is removed
                            // and the part ends at lastValidPage; for example, if pages 1 to 3 fit
                            // and page 4 does not, Part_1 holds pages 1 to 3 and the next part
                            // starts at 4.
                            if (ms.Length > maxBytes)
                            {
                                output.Pages.Delete(output.Pages.Count);
                                break;
                            }

                            lastValidPage = i;
                        }
                    }

                    // A page larger than the limit on its own is written alone, as in
                    // SplitMergedPdfBySize.
                    if (output.Pages.Count == 0)
                    {
                        output.Pages.Add(source.Pages[currentPage]);
                    }
                    string outputFile = BuildOutputPath(
                                        pdf,
                                        $"{Path.GetFileNameWithoutExtension(pdf.FileName)}_Part_{fileNo}.pdf");

                    RemoveAttachments(output);
                    ApplyDemoWatermark(output);
                    output.Save(outputFile);

                    FileInfo fileInfo =
                        new FileInfo(outputFile);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProcessedFiles.Add(new ProcessedFileInfo
                        {
                            FileName =
                                Path.GetFileName(outputFile),

                            Size =
                                FormatSize(fileInfo.Length),

                            Status = "Completed"
                        });
                    });

                    // Parts are numbered from 1 per source: "<name>_Part_1.pdf",
                    // "<name>_Part_2.pdf" and so on.
                    currentPage = lastValidPage + 1;
                    fileNo++;
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });
            }
        }

        /// <summary>
        /// Writes every page to its own file like SplitEachPage, but sets CurrentFileName to
        /// "&lt;name&gt; - Page &lt;i&gt;" and sets Progress as a share of this file only: page 2
        /// of 4 gives 50, regardless of how many files are already done.
        /// </summary>
        private void SplitOnePage(PdfFile pdf)
        {
            try
            {
                using Aspose.Pdf.Document source =
                    string.IsNullOrWhiteSpace(pdf.Password)
                    ? new Aspose.Pdf.Document(pdf.Path)
                    : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                RemoveAttachments(source);
                int totalPages = source.Pages.Count;

                for (int i = 1; i <= totalPages; i++)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    CurrentFileName =
                        $"{pdf.FileName} - Page {i}";

                    using Aspose.Pdf.Document output =
                        new Aspose.Pdf.Document();

                    output.Pages.Add(
                        source.Pages[i]);

                    string outputFile = BuildOutputPath(
                        pdf,
                        $"{Path.GetFileNameWithoutExtension(pdf.FileName)}_Page_{i}.pdf");

                    RemoveAttachments(output);
                    ApplyDemoWatermark(output);
                    output.Save(outputFile);

                    FileInfo fileInfo =
                        new FileInfo(outputFile);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProcessedFiles.Add(new ProcessedFileInfo
                        {
                            FileName = Path.GetFileName(outputFile),
                            Size = FormatSize(fileInfo.Length),
                            Status = "Completed"
                        });
                    });

                    Progress =
                    (i * 100.0) / totalPages;
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });
            }
        }

        /// <summary>
        /// Collects pages 1, 3, 5 and so on into one "&lt;name&gt;_OddPages.pdf"; a 1-page source
        /// yields just page 1.
        /// </summary>
        private void SplitOddPages(PdfFile pdf)
        {
            try
            {
                using Aspose.Pdf.Document source =
                    string.IsNullOrWhiteSpace(pdf.Password)
                    ? new Aspose.Pdf.Document(pdf.Path)
                    : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                RemoveAttachments(source);
                using Aspose.Pdf.Document output =
                    new Aspose.Pdf.Document();

                int total = source.Pages.Count;

                for (int i = 1; i <= total; i += 2)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    output.Pages.Add(
                        source.Pages[i]);
                    UpdateProgress(
                           i,
                         total);
                }

                string outputFile = BuildOutputPath(
                    pdf,
                    Path.GetFileNameWithoutExtension(pdf.FileName)
                    + "_OddPages.pdf");

                RemoveAttachments(output);
                ApplyDemoWatermark(output);
                output.Save(outputFile);

                FileInfo fileInfo =
                    new FileInfo(outputFile);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = Path.GetFileName(outputFile),
                        Size = FormatSize(fileInfo.Length),
                        Status = "Completed"
                    });
                });
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });
            }
        }

        /// <summary>
        /// Collects pages 2, 4, 6 and so on into "&lt;name&gt;_EvenPages.pdf". A 1-page source
        /// gives a document with no pages: the loop never runs, ApplyDemoWatermark returns early on
        /// zero pages, and the empty document is still saved.
        /// </summary>
        private void SplitEvenPages(PdfFile pdf)
        {
            try
            {
                using Aspose.Pdf.Document source =
                    string.IsNullOrWhiteSpace(pdf.Password)
                    ? new Aspose.Pdf.Document(pdf.Path)
                    : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                RemoveAttachments(source);
                using Aspose.Pdf.Document output =
                    new Aspose.Pdf.Document();

                int total = source.Pages.Count;

                for (int i = 2; i <= total; i += 2)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    output.Pages.Add(
                        source.Pages[i]);
                    UpdateProgress(
                            i,
                            total);
                }

                string outputFile = BuildOutputPath(
                    pdf,
                    Path.GetFileNameWithoutExtension(pdf.FileName)
                    + "_EvenPages.pdf");
                RemoveAttachments(output);
                ApplyDemoWatermark(output);
                output.Save(outputFile);

                FileInfo fileInfo =
                    new FileInfo(outputFile);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = Path.GetFileName(outputFile),
                        Size = FormatSize(fileInfo.Length),
                        Status = "Completed"
                    });
                });
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = pdf.FileName,
                        Size = pdf.Size,
                        Status = "Failed"
                    });
                });
            }
        }
        #endregion

        #region MergingOperations
        /// <summary>
        /// An inclusive, 1-based page span from the merge range option; ParseMergePageRanges only
        /// creates spans with Start at least 1 and End not below Start.
        /// </summary>
        private class PageRange
        {
            public int Start { get; set; }
            public int End { get; set; }
        }

        /// <summary>
        /// The ranges for one source PDF; a group's position in the parsed list matches the file's
        /// position in _selectedFiles.
        /// </summary>
        private class MergePageGroup
        {
            public List<PageRange> Ranges { get; }
                = new();
        }
        /// <summary>
        /// A comma separates files and a space separates ranges within a file: "1-2 5-6, 3-4" gives
        /// pages 1-2 and 5-6 of the first PDF and 3-4 of the second. Invalid ranges are dropped but
        /// their group is still added, so positions keep matching files, and an empty group later
        /// means the whole file.
        /// </summary>
        private List<MergePageGroup> ParseMergePageRanges(
                   string text)
        {
            List<MergePageGroup> groups = new();

            if (string.IsNullOrWhiteSpace(text))
                return groups;

            // Split by comma => PDF groups
            string[] pdfGroups = text.Split(',');

            foreach (string group in pdfGroups)
            {
                MergePageGroup pdfGroup = new();

                // Split ranges inside one PDF
                string[] ranges = group.Trim().Split(
                    ' ',
                    StringSplitOptions.RemoveEmptyEntries);

                foreach (string r in ranges)
                {
                    // 1-2
                    string[] parts = r.Split('-');

                    if (parts.Length != 2)
                        continue;

                    if (!int.TryParse(parts[0], out int start))
                        continue;

                    if (!int.TryParse(parts[1], out int end))
                        continue;

                    // "5-2" and "0-3" are dropped; an end beyond the page count is allowed here
                    // and clamped when merging.
                    if (start <= 0 || end < start)
                        continue;

                    pdfGroup.Ranges.Add(new PageRange
                    {
                        Start = start,
                        End = end
                    });
                }

                groups.Add(pdfGroup);
            }

            return groups;
        }


        /// <summary>
        /// An empty list means merge the whole file. The option text is parsed again on every call.
        /// An index past the last group also means the whole file: three PDFs with "1-2, 4-5" merge
        /// the third PDF entirely.
        /// </summary>
        private List<PageRange> GetRangesForPdf(int pdfIndex)
        {
            // Merge whole PDFs when page-range merging disabled
            if (!_mergeOptions.IsMergeByPageRange)
                return new List<PageRange>();

            var groups = ParseMergePageRanges(
                _mergeOptions.MergePageRange);

            // Empty page range = merge whole files
            if (groups.Count == 0)
                return new List<PageRange>();

            // If fewer groups than PDFs selected,
            // merge the whole file.
            if (pdfIndex >= groups.Count)
                return new List<PageRange>();

            return groups[pdfIndex].Ranges;
        }

        /// <summary>
        /// Copies the whole source when no ranges are given, otherwise each range clamped to the
        /// document, in order. Overlapping ranges add the same pages twice, and a range past the
        /// end adds nothing.
        /// </summary>
        private void AddPages(
                  Aspose.Pdf.Document source,
                  Aspose.Pdf.Document output,
                  List<PageRange> ranges)
        {
            // No range = whole PDF
            if (ranges == null || ranges.Count == 0)
            {
                foreach (Aspose.Pdf.Page p in source.Pages)
                    output.Pages.Add(p);

                return;
            }

            foreach (var range in ranges)
            {
                int start = Math.Max(1, range.Start);

                int end =
                    Math.Min(
                        source.Pages.Count,
                        range.End);

                for (int j = start; j <= end; j++)
                {
                    output.Pages.Add(
                     source.Pages[j]);
                }
            }
        }

        /// <summary>
        /// Rejects only when range merging is on and the text is blank. Any non-blank text yields
        /// at least one group, even "abc", whose only group is empty and therefore merges its whole
        /// file.
        /// </summary>
        private bool HasValidMergeRanges()
        {
            if (!_mergeOptions.IsMergeByPageRange)
                return true;

            var groups = ParseMergePageRanges(
                _mergeOptions.MergePageRange);

            return groups.Count > 0;
        }


        /// <summary>
        /// merge selected pdfs using different logic like new pdf create,existing pdf or page range.
        /// </summary>
        private void MergePdf()
        {


            // Errors not caught by the two merge methods are logged and shown; ProcessFiles then
            // stops its loop as for any merge.
            try
            {
                if (!ValidateExistingMergePdf())
                {
                    return;
                }


                // Uses the possibly trial-capped list; fewer than two files shows a message and
                // writes nothing.
                if (_selectedFiles.Count < 2)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(
                            "Please select at least two PDF files.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    });

                    return;
                }

                // A new PDF goes to Merged.pdf, or the next unused Merged_<n>.pdf, in the Merged
                // PDF subfolder; otherwise the chosen PDF is extended and saved under a new name.
                if (_mergeOptions.CreateNewPdf)
                {
                    MergeIntoNewPdf();
                }
                else
                {
                    MergeIntoExistingPdf();


                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());

                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(ex.Message, CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Builds one document from every source that still exists, in list order, using each
        /// file's ranges where given, then saves it as "Merged.pdf", or "Merged_&lt;n&gt;.pdf" when
        /// that name is taken, in the Merged PDF subfolder and optionally splits that file by size.
        /// Sources missing at this point are skipped without a row.
        /// </summary>
        private void MergeIntoNewPdf()
        {
            try
            {
                if (_selectedFiles == null ||
                _selectedFiles.Count == 0)
                    return;
                // Blank range text stops the merge with a message before any file is opened.
                if (_mergeOptions.IsMergeByPageRange &&
                    !HasValidMergeRanges())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(
                            "Invalid Merge Page Range.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    });

                    return;
                }
                using Aspose.Pdf.Document mergedPdf =
                    new Aspose.Pdf.Document();

                for (int i = 0; i < _selectedFiles.Count; i++)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    var pdf = _selectedFiles[i];

                    CurrentFileName =
                        pdf.FileName;
                    if (!File.Exists(pdf.Path))
                        continue;

                    using Aspose.Pdf.Document source =
                        string.IsNullOrWhiteSpace(pdf.Password)
                        ? new Aspose.Pdf.Document(pdf.Path)
                        : new Aspose.Pdf.Document(pdf.Path, pdf.Password);
                    RemoveAttachments(source);

                    // The index is the file's position in the list, so a skipped missing file
                    // still uses up its range group.
                    var ranges = GetRangesForPdf(i);

                    // Merge all pages
                    if (
                        !_mergeOptions.IsMergeByPageRange ||
                           ranges.Count == 0)
                    {
                        foreach (
                            Aspose.Pdf.Page p
                            in source.Pages)
                        {
                            if (_cts.IsCancellationRequested)
                                return;
                            mergedPdf.Pages.Add(p);
                            // _completedFiles is still 0 during a merge, so with 3 sources, page
                            // 50 of 100 shows 0 + 50 / 3 ≈ 16.7, and the value starts again for
                            // each source.
                            UpdateProgress(p.Number, source.Pages.Count);

                        }

                        continue;
                    }



                    foreach (var range in ranges)
                    {
                        int start = Math.Max(1, range.Start);

                        int end = Math.Min(
                            source.Pages.Count,
                            range.End);

                        // For example range 8-10 on a 5-page source clamps to start 8 and end 5
                        // and is skipped.
                        if (start > end)
                            continue;
                        for (int j = start; j <= end; j++)
                        {

                            if (_cts.IsCancellationRequested)
                                return;

                            if (j < 1)
                                continue;

                            if (j > source.Pages.Count)
                                break;

                            mergedPdf.Pages.Add(
                                source.Pages[j]);
                        }
                    }
                }

                string mergedFolder =
    GetMergeOutputFolder();

                string outputFile =
                    Path.Combine(
                   mergedFolder,
                   "Merged.pdf");

                int fileCounter = 1;

                // The session folder is shared by every run of the day, so, as in
                // MergeIntoExistingPdf, a name not yet used is picked: "Merged.pdf", then
                // "Merged_1.pdf", "Merged_2.pdf" and so on.
                while (File.Exists(outputFile))
                {
                    outputFile =
                        Path.Combine(
                            mergedFolder,
                            $"Merged_{fileCounter}.pdf");

                    fileCounter++;
                }

                // Attachments and the trial watermark are applied to the combined document just
                // before it is saved.
                RemoveAttachments(mergedPdf);
                ApplyDemoWatermark(mergedPdf);
                // Save merged PDF
                mergedPdf.Save(outputFile);
                FileInfo info = new FileInfo(outputFile);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = Path.GetFileName(outputFile),
                        Size = FormatSize(info.Length),
                        Status = "Completed"
                    });
                });
                // Split by size if enabled
                if (_mergeOptions.IsMergeBySize &&
                    _mergeOptions.SplitSize > 0)
                {
                    // Writes <merged name>_Part_n files beside the merged file, which stays on
                    // disk and in the list.
                    SplitMergedPdfBySize(outputFile);
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = "Merged.pdf",
                        Size = "-",
                        Status = "Failed"
                    });
                    MessageBox.Show(ex.Message, CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Appends the selected sources, or their ranges, to the chosen PDF loaded in memory and
        /// saves the result as "&lt;existing&gt;_Merged.pdf" in the session folder; the only Save
        /// call targets that new path, so the chosen file itself is not overwritten.
        /// </summary>
        private void MergeIntoExistingPdf()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_mergeOptions.ExistingPdfPath))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(
                            "Please select an existing PDF.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    });

                    return;
                }

                if (!File.Exists(_mergeOptions.ExistingPdfPath))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(
                            "Selected PDF does not exist.",
                            CToolDetails.ToolTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    });

                    return;
                }

                // StartProcess normally has created the session folder already; this covers the
                // case where it is still empty.
                if (string.IsNullOrWhiteSpace(_sessionFolder))
                {
                    CreateOutputFolders();
                }

                // The existing PDF is opened without a password and is not passed to
                // RemoveAttachments; only the appended sources are.
                using Aspose.Pdf.Document existingPdf =
                    new Aspose.Pdf.Document(
                        _mergeOptions.ExistingPdfPath);

                for (int i = 0; i < _selectedFiles.Count; i++)
                {
                    if (_cts.IsCancellationRequested)
                        return;
                    var pdf = _selectedFiles[i];
                    CurrentFileName =
                   pdf.FileName;
                    if (!File.Exists(pdf.Path))
                        continue;

                    using Aspose.Pdf.Document source =
                        string.IsNullOrWhiteSpace(pdf.Password)
                        ? new Aspose.Pdf.Document(pdf.Path)
                        : new Aspose.Pdf.Document(pdf.Path, pdf.Password);


                    RemoveAttachments(source);
                    var ranges = GetRangesForPdf(i);

                    // Merge whole PDF
                    if (
                        !_mergeOptions.IsMergeByPageRange
                           || ranges.Count == 0)
                    {


                        foreach (Aspose.Pdf.Page page
                            in
                            source.Pages)
                        {
                            if (_cts.IsCancellationRequested)
                                return;
                            existingPdf.Pages.Add(page);
                            UpdateProgress(page.Number, source.Pages.Count);
                        }
                        // Each source is disposed once its pages have been copied, before the next
                        // file is opened.
                        source.Dispose();
                        continue;
                    }

                    // Merge only selected pages
                    foreach (var range in ranges)
                    {
                        int start =
                            Math.Max(1, range.Start);

                        int end =
                            Math.Min(source.Pages.Count, range.End);

                        if (start > end)
                            continue;


                        for (int j = start; j <= end; j++)
                        {
                            if (_cts.IsCancellationRequested)
                                return;
                            existingPdf.Pages.Add(
                                source.Pages[j]);
                        }
                    }
                    source.Dispose();
                }

                string outputFileName =
                    Path.GetFileNameWithoutExtension(
                         _mergeOptions.ExistingPdfPath);

                string outputPath =
                Path.Combine(
                   _sessionFolder,
                    outputFileName + "_Merged.pdf");

                int fileCounter = 1;

                // Picks a name not yet used: if "Report_Merged.pdf" exists, tries
                // "Report_Merged_1.pdf", then "_2", and so on.
                while (File.Exists(outputPath))
                {
                    outputPath =
                        Path.Combine(
                            _sessionFolder,
                            $"{outputFileName}_Merged_{fileCounter}.pdf");

                    fileCounter++;
                }

                ApplyDemoWatermark(existingPdf);
                existingPdf.Save(outputPath);
                existingPdf.Dispose();
                FileInfo info = new FileInfo(outputPath);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = Path.GetFileName(outputPath),
                        Size = FormatSize(info.Length),
                        Status = "Completed"
                    });
                });

                if (_mergeOptions.IsMergeBySize &&
                    _mergeOptions.SplitSize > 0)
                {
                    SplitMergedPdfBySize(outputPath);
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = "Merged.pdf",
                        Size = "-",
                        Status = "Failed"
                    });
                    MessageBox.Show(ex.Message, CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                });
            }
        }
        /// <summary>
        /// Reopens the saved merged file and writes "&lt;merged name&gt;_Part_&lt;n&gt;.pdf" chunks
        /// in the same folder, each grown page by page until its in-memory save exceeds the limit.
        /// SplitSize means GB only when SplitSizeUnit is exactly "GB", otherwise MB: 2 with "MB"
        /// gives 2,097,152 bytes.
        /// </summary>
        private void SplitMergedPdfBySize(string mergedPdfPath)
        {
            try
            {
                if (!File.Exists(mergedPdfPath))
                    return;

                long maxBytes =
                    _mergeOptions.SplitSize;

                if (_mergeOptions.SplitSizeUnit == "GB")
                {
                    maxBytes *= 1024L * 1024L * 1024L;
                }
                else
                {
                    maxBytes *= 1024L * 1024L;
                }

                using Aspose.Pdf.Document source =
                    new Aspose.Pdf.Document(mergedPdfPath);

                int fileNo = 1;
                int pageNo = 1;

                while (pageNo <= source.Pages.Count)
                {
                    if (_cts.IsCancellationRequested)
                        return;

                    using Aspose.Pdf.Document chunk =
                        new Aspose.Pdf.Document();

                    int lastValidPage = pageNo;

                    for (int i = pageNo;
                         i <= source.Pages.Count;
                         i++)
                    {
                        chunk.Pages.Add(source.Pages[i]);

                        using (MemoryStream ms =
                               new MemoryStream())
                        {
                            chunk.Save(ms);

                            // The page that crossed the limit is removed, so the chunk ends at
                            // lastValidPage and the next chunk starts with that page.
                            if (ms.Length > maxBytes)
                            {
                                chunk.Pages.Delete(chunk.Pages.Count);
                                break;
                            }

                            lastValidPage = i;
                        }
                    }

                    // safety: always add at least current page
                    if (chunk.Pages.Count == 0)
                    {
                        // A page larger than the limit on its own is still written alone, so every
                        // pass advances by at least one page and the loop always ends.
                        chunk.Pages.Add(source.Pages[pageNo]);
                        lastValidPage = pageNo;
                    }

                    // Parts are named after the merged file, so each merged file's parts have
                    // names of their own.
                    string outputPath =
                        Path.Combine(
                            Path.GetDirectoryName(mergedPdfPath),
                            $"{Path.GetFileNameWithoutExtension(mergedPdfPath)}_Part_{fileNo}.pdf");
                    RemoveAttachments(chunk);
                    ApplyDemoWatermark(chunk);
                    chunk.Save(outputPath);

                    FileInfo info =
                        new FileInfo(outputPath);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProcessedFiles.Add(new ProcessedFileInfo
                        {
                            FileName = info.Name,
                            Size =
                                FormatSize(info.Length),
                            Status = "Completed"
                        });
                    });

                    fileNo++;
                    pageNo = lastValidPage + 1;
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.ToString());

                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(ex.Message, CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                });
            }
        }
        #endregion
        /// <summary>
        /// Sums ItemCount over selected nodes in the subtree, recursing into Children; a child
        /// counts whether or not its parent is selected. An exception is logged and makes the node
        /// where it occurred count as 0.
        /// </summary>
        private int CountItems(SourceNode node)
        {
            try
            {
                int count = 0;

                if (node.IsSelected)
                {
                    count += node.ItemCount;
                }

                foreach (var child in node.Children)
                {
                    count += CountItems(child);
                }

                return count;
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Opens, in the shell, the session folder if it exists; otherwise the existing merge
        /// target's folder, otherwise DestinationPath, creating the fallback folder if it is
        /// missing. UseShellExecute lets the operating system open the folder in its file browser,
        /// and any failure is shown as a message.
        /// </summary>
        private void OpenDestinationPath(object obj)
        {
            try
            {
                string path;

                if (!string.IsNullOrWhiteSpace(_sessionFolder) &&
                    Directory.Exists(_sessionFolder))
                {
                    path = _sessionFolder;
                }
                else if (_isMerge &&
                         !_mergeOptions.CreateNewPdf &&
                         !string.IsNullOrWhiteSpace(
                             _mergeOptions.ExistingPdfPath))
                {
                    path = Path.GetDirectoryName(
                        _mergeOptions.ExistingPdfPath);

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                else
                {
                    path = DestinationPath;

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }

                Process.Start(
                    new ProcessStartInfo
                    {
                        FileName = path,
                        UseShellExecute = true
                    });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                "Unable to open destination path.\n" + ex.Message,
                    CToolDetails.ToolTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
            }
        }
        /// <summary>
        /// Does nothing unless _skipAttachment is set. Otherwise it deletes document-level embedded
        /// files, drops the portfolio collection and deletes file-attachment annotations. Errors
        /// are logged and swallowed, so a document that cannot be cleaned is still split or merged.
        /// </summary>
        private void RemoveAttachments(
    Aspose.Pdf.Document pdf)
        {
            try
            {
                if (!_skipAttachment)
                    return;

                // Remove embedded files / attachments
                if (pdf.EmbeddedFiles != null)
                {
                    pdf.EmbeddedFiles.Delete();
                }

                // Remove portfolio / package files
                if (pdf.Collection != null)
                {
                    pdf.Collection = null;
                }

                // Remove annotation attachments
                foreach (Aspose.Pdf.Page page
                    in pdf.Pages)
                {
                    // Walks from the last annotation down to 1 because Delete shifts later items.
                    // With annotations [link, file, file], going backwards deletes 3 and then 2;
                    // going forwards would delete 2, move the old 3 into slot 2 and then miss it.
                    for (int i =
             page.Annotations.Count;
                 i >= 1;
                 i--)
                    {
                        if (
                            page.Annotations[i].AnnotationType ==
                            Aspose.Pdf.Annotations.AnnotationType.FileAttachment)
                        {
                            page.Annotations.Delete(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject()
                       .WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Stamps every page with a rotated, semi-transparent text banner only under a Trial
        /// licence; any other status leaves the document unchanged. It asks the licence for every
        /// document written, including each split part, and logs the status each time. Documents
        /// that are null or have no pages are skipped before the licence is queried.
        /// </summary>
        private void ApplyDemoWatermark(Aspose.Pdf.Document document)
        {
            if (document == null) return;
            if (document.Pages.Count == 0) return;

            #region licence
            LicenseApi.LicenseController licenseController
               = new
                  LicenseApi.LicenseController(
                        CToolDetails.ToolId,
                        CToolDetails.ToolName
                        );

            var licStatus = licenseController.GetLicenceStatus(
                  150000
                  );
            loggers.CLogger.GetObject().WriteLog($"License Status : {licStatus.ToString()}");
            if (licStatus != LicenseApi.ToolVersion.Trial)
            {
                return;
            }
            #endregion

            foreach (Aspose.Pdf.Page page in document.Pages)
            {
               
                // A new stamp object is built for each page.
                Aspose.Pdf.TextStamp stamp =
                    new Aspose.Pdf.TextStamp(
                        "Solrevo PDF Split and Merge Tool"); 

                stamp.TextState.Font =
                    Aspose.Pdf.Text.FontRepository.FindFont("Arial");

                stamp.TextState.FontSize = 40;

                stamp.TextState.FontStyle =
                    Aspose.Pdf.Text.FontStyles.Bold;

                stamp.TextState.ForegroundColor =
                    Aspose.Pdf.Color.Black;

                // Rotated by -40 degrees at 30% opacity, 40 pt bold black Arial, centred
                // horizontally and placed 60 units below the top edge.
                stamp.RotateAngle = -40;
                stamp.Opacity = 0.30;

                stamp.HorizontalAlignment =
                    Aspose.Pdf.HorizontalAlignment.Center;

                stamp.VerticalAlignment =
                    Aspose.Pdf.VerticalAlignment.Top;

                stamp.TopMargin = 60;

                page.AddStamp(stamp);
            }
        }

    }
}
