/*
 * Runs one compression job over the selected PST files and reports its progress to a bound view.
 * The constructor stores every user option in readonly fields, starts ProcessCompressAsync on the
 * thread pool and fills one grid row per file. For each file, ProcessCompressAsync opens the
 * source with Aspose.Email, creates a new Unicode PST beside it and walks the selected folders. A
 * folder is either recreated empty or copied through ProcessFolderItems, which filters, trims and
 * reworks each item before adding it. Grid rows and progress properties are changed only through
 * the WPF dispatcher, and the token in _cts, cancelled by StopCommand, is checked between files,
 * folders and items.
 */
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using LicenseApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PSTCompress.Core;
using PSTCompress.loggers;
using PSTCompress.Models;
using PSTCompress.ToolDetails;
using static PSTCompress.ViewModels.SummaryViewModel;

namespace PSTCompress.ViewModels
{
    /// <summary>
    /// Each instance drives a single run; after construction only the progress properties, the grid
    /// rows and the cancellation state change.
    /// </summary>
    public class CompressViewModel : ViewModelBase
    {
        /// <summary>
        /// The constructor turns a null list into an empty one, so in practice this is a count
        /// test: with no range every item passes the date filter.
        /// </summary>
        private bool IsDateFilterApplied => _dateRanges != null && _dateRanges.Count > 0;
        /// <summary>
        /// One row per processed PST; ProcessCompressAsync finds its row with FirstOrDefault on
        /// FileName, so lookups return the first row with that name.
        /// </summary>
        public ObservableCollection<ProcessedFileInfo> ProcessedFiles { get; set; } = new ObservableCollection<ProcessedFileInfo>();

        public RelayCommand HomeCommand { get; set; }
        public RelayCommand OpenDestinationPathCommand { get; set; }
        /// <summary>
        /// Cancelling only sets the token; the item being worked on is finished and the stop takes
        /// effect at the next ThrowIfCancellationRequested.
        /// </summary>
        public RelayCommand StopCommand { get; set; }

        /// <summary>
        /// Maps a category ("Mail", "Contact", "Calendar", "Task", "Notes", "Journals") to the
        /// field names chosen for duplicate keys; read only by IsDupFieldSelected, and an empty map
        /// makes GetDuplicateKey return "" for every item.
        /// </summary>
        private readonly Dictionary<string, List<string>> _selectedDuplicateFields;
        private readonly HashSet<string> _duplicateChecker = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// An item passes when its date lies in any one of these ranges, each taken as whole days
        /// inclusive.
        /// </summary>
        private readonly List<DateRangeModel> _dateRanges;
        /// <summary>
        /// Only entries with IsSelected set and Kind equal to FileKind.Pst are processed or shown
        /// in the grid.
        /// </summary>
        private readonly List<PstFile> _selectedFiles;
        /// <summary>
        /// Folder tree whose selected nodes decide both the progress total and which folders are
        /// copied from each PST.
        /// </summary>
        private readonly ObservableCollection<SourceNode> _nodes;
        /// <summary>
        /// ProcessFolderItems tests these in this order and applies only the first one that is set,
        /// so at most one attachment action runs per item.
        /// </summary>
        private readonly bool _isRemoveAttachments, _isRemoveAndSaveAttachments, _isCompressAttachments, _isRemoveAndCompressAttachments;
        /// <summary>
        /// Read by ShouldEmptyFolder; when set, the matching folder is recreated in the output but
        /// gets no items and no subfolders.
        /// </summary>
        private readonly bool _emptyDeletedItemsFolder, _emptyJunkItemsFolder;
        /// <summary>
        /// Select the item types that get reply trimming and the attachment action; items of other
        /// types are still copied, only unchanged.
        /// </summary>
        private readonly bool _isMailChecked, _isCalendarChecked, _isContactChecked, _isTaskChecked, _isJournalChecked;
        /// <summary>
        /// Size rule for attachment removal; when both directions are set the more-than test runs
        /// second and its result is the one kept.
        /// </summary>
        private readonly bool _isFileSizeChecked, _isUpToChecked, _isMoreThanChecked;
        /// <summary>
        /// Read with _fileSizeUnit by GetSizeLimitBytes: "GB" in any case means gigabytes, any
        /// other unit megabytes.
        /// </summary>
        private readonly double _fileSizeValue;
        private readonly string _fileSizeUnit;
        private readonly bool _isFileTypeChecked, _isIncludeFileTypeChecked, _isExcludeFileTypeChecked;
        /// <summary>
        /// Comma-separated extension list, parsed again for every attachment; dots and spaces are
        /// stripped and case is ignored.
        /// </summary>
        private readonly string _fileTypes;
        private readonly bool _skipDuplicateItems;
        private readonly bool _removeRepliedMailText;
        /// <summary>
        /// The destination path stays writable through DestinationPath; the other two start with
        /// the texts the view shows before the worker updates them.
        /// </summary>
        private string _destinationPath, _currentFileName = "", _status = "Processing...";
        private int _processedCount; private double _progress;
        /// <summary>
        /// StopCommand cancels this source and every loop of the run checks its token.
        /// </summary>
        private bool _setPasswordToPst; public bool setPasswordToPst; private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Starts as true so the view shows a busy state before the worker reaches its first
        /// dispatcher update.
        /// </summary>
        private bool _isProcessing = true, _isCompleted;

        /// <summary>
        /// Stores the options, builds the commands and then starts the worker before the grid rows
        /// are added; a file whose row is still missing when the worker reaches it is skipped by
        /// the null check in the file loop.
        /// </summary>
        public CompressViewModel(
            List<PstFile> selectedFiles, ObservableCollection<SourceNode> nodes, string destinationPath,
            bool isRemoveAttachments, bool isRemoveAndSaveAttachments, bool isCompressAttachments, bool isRemoveAndCompressAttachments,
            bool emptyDeletedItemsFolder, bool emptyJunkItemsFolder,
            bool isMailChecked, bool isCalendarChecked, bool isContactChecked, bool isTaskChecked, bool isJournalChecked,
            List<DateRangeModel> dateRanges,
            bool isFileSizeChecked, bool isUpToChecked, bool isMoreThanChecked, double fileSizeValue, string fileSizeUnit,
            bool isFileTypeChecked, bool isIncludeFileTypeChecked, bool isExcludeFileTypeChecked, string fileTypes,
            bool skipDuplicateItems,
            bool removeRepliedMailText,
            Dictionary<string, List<string>> selectedDuplicateFields)
        {
            _selectedFiles = selectedFiles; _nodes = nodes; _destinationPath = destinationPath;
            _isRemoveAttachments = isRemoveAttachments; _isRemoveAndSaveAttachments = isRemoveAndSaveAttachments;
            _isCompressAttachments = isCompressAttachments; _isRemoveAndCompressAttachments = isRemoveAndCompressAttachments;
            _emptyDeletedItemsFolder = emptyDeletedItemsFolder; _emptyJunkItemsFolder = emptyJunkItemsFolder;
            _isMailChecked = isMailChecked; _isCalendarChecked = isCalendarChecked; _isContactChecked = isContactChecked; _isTaskChecked = isTaskChecked; _isJournalChecked = isJournalChecked;
            // The null guards here and on the duplicate-field map let the later code read both
            // collections without further checks.
            _dateRanges = dateRanges ?? new List<DateRangeModel>();
            _isFileSizeChecked = isFileSizeChecked; _isUpToChecked = isUpToChecked; _isMoreThanChecked = isMoreThanChecked; _fileSizeValue = fileSizeValue; _fileSizeUnit = fileSizeUnit;
            _isFileTypeChecked = isFileTypeChecked; _isIncludeFileTypeChecked = isIncludeFileTypeChecked; _isExcludeFileTypeChecked = isExcludeFileTypeChecked; _fileTypes = fileTypes;
            _skipDuplicateItems = skipDuplicateItems;
            _removeRepliedMailText = removeRepliedMailText;
            _selectedDuplicateFields = selectedDuplicateFields ?? new Dictionary<string, List<string>>();

            // Shows a confirmation first and, on Yes, only swaps the current view of the main
            // window for the home page.
            HomeCommand = new RelayCommand(o =>
            {
              MessageBoxResult res = MessageBox.Show("Do you want to go back to Home?", CToolDetails.ToolName, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (res == MessageBoxResult.Yes)
                    {
                        MainViewModel.Instance.CurrentView = MainViewModel.Instance.HomePage;
                    }
            });
            // Opens the destination folder in the shell, creating it first if needed.
            OpenDestinationPathCommand = new RelayCommand(OpenDestinationPath);
            StopCommand = new RelayCommand(o =>
            {
                var result = MessageBox.Show("Are you sure you want to stop the process?", CToolDetails.ToolName, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The status stays "Stopping..." until the worker notices the token and its
                    // outer handler sets "Stopped by User".
                    Status = "Stopping...";
                    _cts.Cancel();
                }
            });
            // The worker runs on the thread pool, so every change to bound state inside it goes
            // through Application.Current.Dispatcher.
            Task.Run(ProcessCompressAsync);
            // Runs on the dispatcher with Invoke, so the rows exist when this returns.
            LoadSelectedFilesInGrid();
        }

        /// <summary>
        /// Unlike the other properties, the setter raises the change notice on every assignment,
        /// even when the value is the same.
        /// </summary>
        public string DestinationPath { get => _destinationPath; set { _destinationPath = value; OnPropertyChanged(nameof(DestinationPath)); } }
        public string CurrentFileName { get => _currentFileName; set => SetProperty(ref _currentFileName, value); }
        public int ProcessedCount { get => _processedCount; set => SetProperty(ref _processedCount, value); }
        public double Progress { get => _progress; set => SetProperty(ref _progress, value); }
        public bool IsProcessing { get => _isProcessing; set => SetProperty(ref _isProcessing, value); }
        public bool IsCompleted { get => _isCompleted; set => SetProperty(ref _isCompleted, value); }
        public bool SetPasswordToPst { get => _setPasswordToPst; set => SetProperty(ref _setPasswordToPst, value); }
        public string Status { get => _status; set => SetProperty(ref _status, value); }

        /// <summary>
        /// ProcessedFiles is bound to the view, so it is rebuilt on the dispatcher; every row
        /// starts as "Pending" with zero counts and later gets its status and counters from the
        /// worker.
        /// </summary>
        private void LoadSelectedFilesInGrid()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProcessedFiles.Clear();
                // The same filter as the file loop in ProcessCompressAsync, so each processed file
                // has a row.
                var filesToProcess = _selectedFiles
                    .Where(x => x.IsSelected && x.Kind == FileKind.Pst);

                foreach (var file in filesToProcess)
                {
                    _duplicateChecker.Clear();
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = file.FileName,
                        SuccessCount = 0,
                        FailCount = 0,
                        AttachmentCount = 0,
                        DuplicateItems = 0,
                        Status = "Pending"
                    });
                }
            });
        }

        /// <summary>
        /// Sums the ItemCount of the selected folder nodes in every PST to give the denominator of
        /// Progress; any exception is logged and yields 0, which makes ProcessCompressAsync stop
        /// with the "select a folder" message.
        /// </summary>
        private int GetTotalSelectedItems()
        {
            try
            {
                int total = 0;

                foreach (var pst in _nodes)
                {
                    total += CountItems(pst);
                }

                return total;
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Recursive: a selected node with a folder path adds its own ItemCount, and its children
        /// are counted on their own, so selecting both Inbox (120) and Inbox\Clients (30) gives
        /// 150. Items later dropped by the date filter or the trial limit are counted here but
        /// never advance progress, so the final 100 is set by the worker.
        /// </summary>
        private int CountItems(SourceNode node)
        {
            int count = 0;

            if (!string.IsNullOrWhiteSpace(node.FolderPath) && node.IsSelected)
            {
                count += node.ItemCount;
            }

            foreach (var child in node.Children)
            {
                count += CountItems(child);
            }

            return count;
        }

        /// <summary>
        /// Any failure, whether creating the folder or starting the shell, only shows a message
        /// box; nothing is logged.
        /// </summary>
        private void OpenDestinationPath(object obj)
        {
            try
            {
                if (!Directory.Exists(DestinationPath))
                {
                    Directory.CreateDirectory(DestinationPath);
                }

                // UseShellExecute must be true to open a folder path; the shell then opens it in
                // the default file manager.
                Process.Start(new ProcessStartInfo
                {
                    FileName = DestinationPath,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to open destination path.\n",
                    CToolDetails.ToolName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Runs in this order: license check, UI reset, destination and selection checks, then one
        /// pass per PST file. Per-file errors mark that row "Failed" and the loop goes on, while a
        /// cancellation is rethrown from the file handler to the outer one, which marks every row
        /// as stopped. An exception outside the file loop ends the run as "Failed".
        /// </summary>
        private async Task ProcessCompressAsync()
        {
            try
            {
                #region CheckLicense
                // With a full license the module status is checked as well; a missing or expired
                // module ends the run here, before any file is opened.
                LicenseController obj = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                ToolVersion toolVersion = obj.GetLicenceStatus(150000);

                if (toolVersion == ToolVersion.FullVersion)
                {
                    ModuleStatus checkModule1 = obj.GetModuleStatus(CToolDetails.ModuleId, CToolDetails.ModuleName);

                    if (checkModule1 == ModuleStatus.ModuleNotAvailable)
                    {
                        MessageBox.Show("Your Solrevo PST Compress license is no longer valid. Please renew your license to continue using the Software.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    else if (checkModule1 == ModuleStatus.ModuleExpired)
                    {
                        MessageBox.Show("Renew now to restore full access and continue Compressing PST file(s) without interruption.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // A trial run goes on; the 20-items-per-folder limit is applied in
                // ProcessFolderItems, which queries the license again for each folder.
                if (toolVersion == ToolVersion.TrialVersion)
                {
                    MessageBox.Show("You are using trial mode of the Software. It will Compress only 20 items per folder of PST file(s).", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                #endregion

                // Awaited so the view shows the reset state before the checks below can end the
                // run.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    IsProcessing = true;
                    IsCompleted = false;
                    Status = "Processing...";
                    Progress = 0;
                    ProcessedCount = 0;
                });

                // These checks come after the UI reset, so a run stopped here still shows
                // "Processing..." as its status.
                if (string.IsNullOrWhiteSpace(DestinationPath))
                {
                    MessageBox.Show("Please select destination path.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (!Directory.Exists(DestinationPath))
                {
                    Directory.CreateDirectory(DestinationPath);
                }

                // Computed once for all files, so Progress is the share of the whole job, not of
                // the current PST.
                int totalItems = GetTotalSelectedItems();

                if (totalItems <= 0)
                {
                    MessageBox.Show("Please select at least one folder or subfolder.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Same filter as LoadSelectedFilesInGrid, so each file here should have a grid
                // row.
                var filesToProcess = _selectedFiles
                    .Where(x => x.IsSelected && x.Kind == FileKind.Pst);

                foreach (var pstFile in filesToProcess)
                {
                    // Cancellation between files; the OperationCanceledException goes straight to
                    // the outer handler.
                    _cts.Token.ThrowIfCancellationRequested();

                    // Rows are matched by file name; a file with no row gets no output PST.
                    var gridRow = ProcessedFiles.FirstOrDefault(x => x.FileName == pstFile.FileName);

                    if (gridRow == null)
                        continue;

                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        CurrentFileName = pstFile.FileName;
                        gridRow.Status = "Processing";
                    });

                    // A time stamp to the second goes into the name, so reruns do not clash.
                    string outputFile = Path.Combine(DestinationPath, Path.GetFileNameWithoutExtension(pstFile.FileName) + $"Compressed_{DateTime.Now:yyyyMMdd_HHmmss}.pst");

                    // Create needs a fresh path; a file already there, such as the output of a file
                    // with the same name that finished in the same second, is kept and the new name
                    // gets a number.
                    for (int copy = 1; File.Exists(outputFile); copy++)
                    {
                        // DateTime.Now is read again on every pass, so if the second changes while
                        // probing, the numbered name carries a later stamp than the first try,
                        // e.g. "ReportCompressed_<stamp> (1).pst".
                        outputFile = Path.Combine(DestinationPath, Path.GetFileNameWithoutExtension(pstFile.FileName) + $"Compressed_{DateTime.Now:yyyyMMdd_HHmmss} ({copy}).pst");
                    }

                    try
                    {
                        // Both stores are disposed when this block ends, before the garbage
                        // collection below and before the row is marked "Completed".
                        using (PersonalStorage inputPst = PersonalStorage.FromFile(pstFile.Path))
                        using (PersonalStorage outputPst = PersonalStorage.Create(outputFile, FileFormatVersion.Unicode))
                        {
                            string processedPstDisplayName = Path.GetFileNameWithoutExtension(outputFile);
                            // The store inside the output file is named like the file itself, e.g.
                            // "ReportCompressed_<stamp>", so it can be told apart from the source
                            // when both are opened.
                            outputPst.Store.ChangeDisplayName(processedPstDisplayName);

                            // Full paths of the selected folders that belong to this PST, parents
                            // before their children.
                            var selectedRelPaths = GetSelectedFolderPathsForPst(pstFile.Path);

                            foreach (string folderPath in selectedRelPaths)
                            {
                                // Cancellation between folders of the same PST; the partly written
                                // output file stays on disk.
                                _cts.Token.ThrowIfCancellationRequested();

                                // Strips the PST path and the leading backslashes, e.g.
                                // "C:\Mail\a.pst\Inbox\Clients" with PST path "C:\Mail\a.pst"
                                // gives "Inbox\Clients". A node whose path equals the PST path
                                // gives "", which resolves to the root folder.
                                string relativeFolderPath = folderPath.Substring(pstFile.Path.Length).TrimStart('\\');
                                // A folder that no longer exists in the source is skipped without
                                // touching any counter.
                                var inputFolder = GetFolderByPath(inputPst.RootFolder, relativeFolderPath);

                                if (inputFolder == null)
                                    continue;

                                // Every selected subfolder under Deleted or Junk matches too, so
                                // its subfolders are never recreated, and only the first path
                                // segment, e.g. "Deleted Items" from "Deleted Items\Old", is
                                // created.
                                if (ShouldEmptyFolder(relativeFolderPath))
                                {
                                    // If condition is TRUE → EMPTY the folder instead of copying data.
                                    // - We create/get the same base folder in the output PST (Deleted Items/Junk Items).
                                    // - But we do NOT call ProcessFolderItems, so no messages, attachments,
                                    //   duplicate checks, or date filters are applied ⇒ folder remains empty.
                                    string baseFolderName = relativeFolderPath.Split('\\')[0];
                                    GetOrCreateOutputFolder(outputPst.RootFolder, baseFolderName);
                                    // Intentionally no message copy and no subfolder recursion.
                                    continue;
                                }

                                // Otherwise → copy ONLY FILTERED items
                                var outputFolder = GetOrCreateOutputFolder(outputPst.RootFolder, relativeFolderPath);
                                // ProcessFolderItems catches every error except cancellation, so
                                // one bad folder does not fail the whole file. A selected child
                                // whose parent is not selected still gets the parent created,
                                // empty, by GetOrCreateOutputFolder.
                                ProcessFolderItems(inputPst, inputFolder, outputFolder, gridRow, totalItems);
                            }
                        }

                        // Lets Aspose release the file lock completely
                        GC.Collect();
                        // The second collection reclaims objects whose finalizers ran during the
                        // wait.
                        GC.WaitForPendingFinalizers();
                        GC.Collect();

                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // "Completed" means the file ran to the end; failed or skipped items
                            // show only in the row's counters.
                            gridRow.Status = "Completed";
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            gridRow.Status = "Stopped by User";
                        });
                        // Rethrown so the outer handler ends the whole run instead of moving to
                        // the next file.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // An error thrown after a stop was requested counts as a stop, not a
                        // failure, and is turned into a cancellation so the run ends.
                        if (_cts.IsCancellationRequested)
                        {
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                gridRow.Status = "Stopped by User";
                            });
                            throw new OperationCanceledException();
                        }
                        // The whole file counts as one failure here, added to any item failures
                        // already on the row.
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            gridRow.FailCount++;
                            gridRow.Status = "Failed";
                        });
                        CLogger.GetObject().WriteLog(ex.Message);
                    }
                }

                // True only when every row failed, e.g. three rows with two "Failed" and one
                // "Completed" give false and the success message.
                bool allFailed =
                    ProcessedFiles.Any() &&
                    ProcessedFiles.All(x => x.Status == "Failed");

                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Set to 100 unconditionally, since filtered and trial-skipped items keep the
                    // running value below it.
                    Progress = 100;
                    IsProcessing = false;
                    IsCompleted = true;

                    if (allFailed)
                    {
                        Status = "Failed";
                        MessageBox.Show("Process failed. No PST file was compressed successfully.",
                            CToolDetails.ToolName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                    else
                    {
                        Status = "Completed";
                        MessageBox.Show("All PST File(s) compress successfully.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                });
            }
            catch (OperationCanceledException)
            {
                // Every row, including files that already finished, is set to "Stopped by User".
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Status = "Stopped by User";
                    IsProcessing = false;
                    IsCompleted = true;

                    foreach (var row in ProcessedFiles)
                    {
                        row.Status = "Stopped by User";
                    }

                    MessageBox.Show("Process stopped by user.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                });
            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-file handler, such as a failing license call
                // or directory creation.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Status = "Failed";
                    IsProcessing = false;
                    IsCompleted = true;
                });
                CLogger.GetObject().WriteLog(ex.Message);
                MessageBox.Show(ex.Message, "Compress Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Case-insensitive Distinct removes a folder that appears more than once in the tree; the
        /// list order is the depth-first order of the tree.
        /// </summary>
        private List<string> GetSelectedFolderPathsForPst(string pstPath)
        {
            List<string> result = new List<string>();

            foreach (var node in _nodes)
            {
                CollectSelectedFolders(node, pstPath, result);
            }

            return result
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// The node is added before its children are visited, which is what puts parents ahead of
        /// their subfolders in the result.
        /// </summary>
        private void CollectSelectedFolders(SourceNode node, string pstPath, List<string> result)
        {
            if (!string.IsNullOrWhiteSpace(node.FolderPath))
            {
                // A prefix test on the full path, ignoring case; it is what lets
                // ProcessCompressAsync cut the PST path off with Substring.
                if (node.FolderPath.StartsWith(pstPath, StringComparison.OrdinalIgnoreCase))
                {
                    if (node.IsSelected)
                    {
                        result.Add(node.FolderPath);
                    }
                }
            }

            foreach (var child in node.Children)
            {
                CollectSelectedFolders(child, pstPath, result);
            }
        }

        /// <summary>
        /// Walks the source folders one path segment at a time and returns null as soon as one is
        /// missing; an empty path returns the root.
        /// </summary>
        private FolderInfo GetFolderByPath(FolderInfo rootFolder, string relativePath)
        {
            FolderInfo current = rootFolder;

            var parts = relativePath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                current = current.GetSubFolder(part);

                if (current == null)
                    return null;
            }

            return current;
        }

        /// <summary>
        /// Reuses existing output folders and adds missing ones, e.g. "Inbox\Clients" on an empty
        /// store adds Inbox under the root and then Clients under Inbox; later calls for the same
        /// path find both.
        /// </summary>
        private FolderInfo GetOrCreateOutputFolder(FolderInfo rootFolder, string relativePath)
        {
            FolderInfo current = rootFolder;

            var parts = relativePath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                current = current.GetSubFolder(part) ?? current.AddSubFolder(part);
            }

            return current;
        }

        /// <summary>
        /// Copies one folder's items: for each item it checks the trial limit and the token,
        /// extracts the item, applies the date and duplicate filters, then reply trimming and the
        /// attachment action, adds it to the output and updates the row on the dispatcher. An item
        /// that fails is counted and skipped.
        /// </summary>
        private void ProcessFolderItems(
            PersonalStorage inputPst,
            FolderInfo inputFolder,
            FolderInfo outputFolder,
            ProcessedFileInfo gridRow, int totalItems)
        {
            try
            {
                // ===================== TRIAL LIMIT (COMPRESS ONLY) =====================
                // Compress remains FREE for trial users, but only 20 items per folder are processed.
                LicenseController license =
                    new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                // The license status is read again for every folder; only the trial result is
                // used, to cap items below.
                ToolVersion version = license.GetLicenceStatus(150000);

                // Set before any item is added, so the output folder is of the right kind for what
                // it receives.
                ApplyFolderContainerClass(inputFolder, outputFolder);

                // Duplicate keys live only for this folder, so the same mail in Inbox and in an
                // archive folder is copied twice.
                HashSet<string> processedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Counts only items actually added; duplicates and date-filtered items do not use
                // up the 20 trial items.
                int processedItemsInFolder = 0;

                // Take snapshot so newly added messages in outputFolder do not get re-processed.
                var messageInfos = inputFolder.EnumerateMessages().ToList();

                foreach (MessageInfo messageInfo in messageInfos)
                {
                    try
                    {
                        // Enforce trial limit: stop after 20 items per folder.
                        if (version == ToolVersion.TrialVersion && processedItemsInFolder >= 20)
                            break;

                        _cts.Token.ThrowIfCancellationRequested();

                        // The extracted item is changed in memory and disposed once it has been
                        // added to the output.
                        using (MapiMessage msg = inputPst.ExtractMessage(messageInfo))
                        {
                            // A filtered-out item changes no counter and no progress.
                            if (IsDateFilterApplied && !IsWithinSelectedDateRange(msg))
                                continue;

                            if (_skipDuplicateItems)
                            {
                                // An empty key means no field is chosen for this item type, and
                                // such items are never treated as duplicates.
                                string duplicateKey = GetDuplicateKey(msg);

                                if (!string.IsNullOrWhiteSpace(duplicateKey))
                                {
                                    if (processedKeys.Contains(duplicateKey))
                                    {
                                        // Invoke blocks until the dispatcher has applied the
                                        // change, so counters are updated in item order; a skipped
                                        // duplicate still moves progress.
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            gridRow.DuplicateItems++;
                                            ProcessedCount++;
                                            // E.g. 50 processed of 200 gives 25.0; Min caps the
                                            // value at 100 when more items are seen than the tree
                                            // counted.
                                            Progress = totalItems == 0
                                                ? 0
                                                : Math.Min(100.0, ProcessedCount * 100.0 / totalItems);
                                        });
                                        continue;
                                    }

                                    // The first item with a key is kept and later ones with the
                                    // same key are dropped.
                                    processedKeys.Add(duplicateKey);
                                }
                            }
                            // The type check gates both the reply trimming and every attachment
                            // action.
                            bool applyAttachmentActionForItemType = ShouldApplyAttachmentAction(msg);
                            // Counted before any change, using the size and type rules; for the
                            // compress option this number still follows those rules, while
                            // CompressAttachmentsInsideMessage itself zips every attachment with
                            // data.
                            int attachmentCount = applyAttachmentActionForItemType ? GetMatchedAttachmentCount(msg) : 0;
                            if (applyAttachmentActionForItemType)
                            {
                                // Applied to any checked item type, not only mail.
                                if (_removeRepliedMailText)
                                {
                                    RemoveReplyText(msg);
                                }
                                if (_isRemoveAttachments)
                                {
                                    // Remove only attachments that match selected size and/or item-type rules.
                                    RemoveOnlyMatchedAttachments(msg);
                                }
                                else if (_isRemoveAndSaveAttachments)
                                {
                                    // Save every attachment, but still remove only matched attachments from the PST item.
                                    SaveAttachments(msg, gridRow.FileName, false);
                                    // Saving runs first, so all attachments with data reach the
                                    // disk before the matching ones are removed from the item.
                                    RemoveOnlyMatchedAttachments(msg);
                                }
                                else if (_isCompressAttachments)
                                {
                                    // Compress attachments and replace the original attachment inside this PST item.
                                    CompressAttachmentsInsideMessage(msg);
                                }
                                else if (_isRemoveAndCompressAttachments)
                                {
                                    // Save every attachment as ZIP, but still remove only matched attachments from the PST item.
                                    SaveAttachments(msg, gridRow.FileName, true);
                                    RemoveOnlyMatchedAttachments(msg);
                                }
                            }

                            // The item goes in with the changes made above; the source PST is only
                            // read.
                            outputFolder.AddMessage(msg);
                            processedItemsInFolder++;

                            // The row's attachment count grows by the matched count worked out
                            // before any removal.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                gridRow.SuccessCount++;
                                gridRow.AttachmentCount += attachmentCount;
                                ProcessedCount++;
                                Progress = totalItems == 0 ? 0 : Math.Min(100.0, ProcessedCount * 100.0 / totalItems);
                            });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown past the catch below so a stop is not counted as an item
                        // failure.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The item is left out of the output and the loop moves to the next
                        // message.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            gridRow.FailCount++;
                        });
                        CLogger.GetObject().WriteLog(ex.Message);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Lets a stop reach ProcessCompressAsync instead of being logged as a folder
                // failure.
                throw;
            }
            catch (Exception ex)
            {
                // A folder that cannot be read counts as a failure, so the row shows that its items
                // are missing.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    gridRow.FailCount++;
                });
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Writes every attachment that has data to DestinationPath\&lt;pst
        /// name&gt;_Attachments\&lt;subject&gt;\, raw or zipped one per file; empty attachments are
        /// logged and skipped. The size and type rules are not applied here.
        /// </summary>
        private void SaveAttachments(MapiMessage msg, string pstFileName, bool compress)
        {
            if (msg.Attachments == null || msg.Attachments.Count == 0)
            {
                return;
            }

            // Example:
            // output/MyPST_Attachments/MailSubject/
            string pstNameWithoutExtension = Path.GetFileNameWithoutExtension(pstFileName);

            string attachmentBaseFolder = Path.Combine(
                DestinationPath,
                pstNameWithoutExtension + "_Attachments");

            Directory.CreateDirectory(attachmentBaseFolder);

            // Blank subjects share the folder "No_Subject"; other subjects keep their text with
            // only invalid file-name characters replaced.
            string safeSubject = MakeSafeFileName(
                string.IsNullOrWhiteSpace(msg.Subject) ? "No_Subject" : msg.Subject);

            // Items with the same subject share a folder; an attachment whose name is already taken
            // there gets a number, so none overwrites an earlier one.
            string messageFolderPath = Path.Combine(attachmentBaseFolder, safeSubject);

            Directory.CreateDirectory(messageFolderPath);

            for (int index = 0; index < msg.Attachments.Count; index++)
            {
                MapiAttachment attachment = msg.Attachments[index];

                // The index is the attachment's position, used only for the fallback name.
                string attachmentFileName = GetAttachmentFileName(attachment, index);

                string safeFileName = MakeSafeFileName(attachmentFileName);

                byte[] fileBytes = attachment.BinaryData;

                if (fileBytes == null || fileBytes.Length == 0)
                {
                    CLogger.GetObject().WriteLog(
                        "Attachment skipped because BinaryData is null/empty | " +
                        "Subject=" + msg.Subject + " | Attachment=" + safeFileName);
                    continue;
                }

                if (compress)
                {
                    string zipPath = Path.Combine(
                        messageFolderPath,
                        Path.GetFileNameWithoutExtension(safeFileName) + ".zip");
                    // E.g. "report.pdf" becomes "report.zip", then "report (1).zip" if that is
                    // taken; the entry inside keeps the name "report.pdf".
                    for (int copy = 1; File.Exists(zipPath); copy++)
                        zipPath = Path.Combine(messageFolderPath, $"{Path.GetFileNameWithoutExtension(safeFileName)} ({copy}).zip");
                    CreateZipFromBytes(zipPath, safeFileName, fileBytes);
                }
                else
                {
                    string savePath = Path.Combine(messageFolderPath, safeFileName);
                    // E.g. a second "a.txt" is saved as "a (1).txt", keeping the extension after
                    // the number.
                    for (int copy = 1; File.Exists(savePath); copy++)
                        savePath = Path.Combine(messageFolderPath, $"{Path.GetFileNameWithoutExtension(safeFileName)} ({copy}){Path.GetExtension(safeFileName)}");
                    File.WriteAllBytes(savePath, fileBytes);
                }
            }
        }

        /// <summary>
        /// Replaces every attachment that has data with a one-entry ZIP of it, kept in memory only;
        /// empty attachments stay as they are. Because the loop runs backward, the ZIPs are added
        /// in reverse of the original order: [a.pdf, b.doc] ends as [b.zip, a.zip].
        /// </summary>
        private void CompressAttachmentsInsideMessage(MapiMessage msg)
        {
            if (msg.Attachments == null || msg.Attachments.Count == 0)
            {
                return;
            }

            // Keep replacement ZIP attachments here while looping the original attachment list.
            // We cannot add to the same Attachments collection safely while the loop is active.
            List<(string FileName, byte[] Content)> replacementAttachments =
                new List<(string FileName, byte[] Content)>();

            // Loop BACKWARD so RemoveAt(index) will not change positions of items not processed yet.
            for (int index = msg.Attachments.Count - 1; index >= 0; index--)
            {
                // Indices below the current one are unchanged by the removals above it, so this
                // still names the original attachment.
                MapiAttachment attachment = msg.Attachments[index];
                string attachmentFileName = GetAttachmentFileName(attachment, index);
                string safeFileName = MakeSafeFileName(attachmentFileName);
                byte[] fileBytes = attachment.BinaryData;

                if (fileBytes == null || fileBytes.Length == 0)
                {
                    CLogger.GetObject().WriteLog(
                        "Attachment skipped from compression because BinaryData is null/empty | " +
                        "Subject=" + msg.Subject + " | Attachment=" + safeFileName);
                    continue;
                }

                // Create ZIP in memory only.
                // We do not write this ZIP to disk, because only its content will be used.
                byte[] zipBytes = CreateZipBytes(safeFileName, fileBytes);

                // New attachment name inside PST item:
                // Original.pdf -> Original.zip
                string zipFileName = Path.GetFileNameWithoutExtension(safeFileName) + ".zip";

                // Store before removing because RemoveAt will remove this attachment object.
                replacementAttachments.Add((zipFileName, zipBytes));

                // Remove old raw attachment from the same message.
                // This makes the final saved PST item contain the ZIP attachment instead of the original file.
                msg.Attachments.RemoveAt(index);
            }

            // Add all ZIP replacements after the original raw attachments were removed.
            // This avoids modifying the collection while enumerating it.
            foreach (var replacement in replacementAttachments)
            {
                msg.Attachments.Add(replacement.FileName, replacement.Content);
            }
        }

        /// <summary>
        /// Both arguments must be non-empty; the only caller has already skipped attachments
        /// without data. The archive is opened with leaveOpen true and disposed before ToArray, so
        /// the central directory is written while the stream stays readable.
        /// </summary>
        private byte[] CreateZipBytes(string fileName, byte[] fileBytes)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentException("File name is required.", nameof(fileName));
            if (fileBytes == null || fileBytes.Length == 0) throw new ArgumentException("File bytes are null or empty.", nameof(fileBytes));
            using (MemoryStream zipMemoryStream = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
                {
                    ZipArchiveEntry entry = archive.CreateEntry(fileName, CompressionLevel.Optimal);

                    using (Stream entryStream = entry.Open())
                    {
                        entryStream.Write(fileBytes, 0, fileBytes.Length);
                    }
                }
                // Return ZIP bytes so we can attach/replace inside PST item without needing a disk ZIP file.
                return zipMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any file at zipPath; SaveAttachments has already picked a
        /// name that is not in use. The archive is disposed before the file stream, so the ZIP is
        /// complete when the file is closed.
        /// </summary>
        private void CreateZipFromBytes(string zipPath, string fileName, byte[] fileBytes)
        {
            using (FileStream fs = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
            using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                ZipArchiveEntry entry = archive.CreateEntry(fileName, CompressionLevel.Optimal);

                using (Stream entryStream = entry.Open())
                {
                    entryStream.Write(fileBytes, 0, fileBytes.Length);
                }
            }
        }

        /// <summary>
        /// Tries the long name, then the short name, then a generated one: the attachment at index
        /// 0 with neither name becomes "Attachment_1".
        /// </summary>
        private string GetAttachmentFileName(MapiAttachment attachment, int index)
        {
            string fileName = attachment.LongFileName;

            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = attachment.FileName;
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = "Attachment_" + (index + 1).ToString();
            }

            return fileName;
        }

        /// <summary>
        /// Replaces each character the platform does not allow in file names with '_', e.g. "Re:
        /// Q1/Q2?" becomes "Re_ Q1_Q2_"; callers pass non-null names.
        /// </summary>
        private string MakeSafeFileName(string name)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();

            foreach (char c in invalidChars)
            {
                name = name.Replace(c, '_');
            }

            return name;
        }

        /// <summary>
        /// Matches the trimmed, lower-cased path against fixed English names or their subpaths:
        /// "Deleted Items\Old" matches, "Deleted Items Archive" does not, because it is neither
        /// equal nor followed by a backslash. Folders with other names are never emptied.
        /// </summary>
        private bool ShouldEmptyFolder(string relativePath)
        {
            string path = relativePath.Trim().ToLowerInvariant();

            // Deleted Items condition TRUE:
            // Remove attachment and save attachment may both be enabled.
            // Empty folder logic overrides both.
            // The Deleted Items folder itself must remain.
            if (_emptyDeletedItemsFolder)
            {
                if (path == "deleted items" ||
                    path.StartsWith("deleted items\\") ||
                    path == "deleted" ||
                    path.StartsWith("deleted\\"))
                {
                    return true;
                }
            }

            // Junk Items condition TRUE:
            // Remove attachment and save attachment may both be enabled.
            // Empty folder logic overrides both.
            // The Junk Items folder itself must remain.
            if (_emptyJunkItemsFolder)
            {
                if (path == "junk email" ||
                    path.StartsWith("junk email\\") ||
                    path == "junk items" ||
                    path.StartsWith("junk items\\") ||
                    path == "junk" ||
                    path.StartsWith("junk\\"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Item types not listed here, such as notes, always return false and are copied without
        /// any change.
        /// </summary>
        private bool ShouldApplyAttachmentAction(MapiMessage msg)
        {
            if (msg == null)
            {
                return false;
            }

            switch (msg.SupportedType)
            {
                case MapiItemType.Message:
                    return _isMailChecked;

                case MapiItemType.Calendar:
                    return _isCalendarChecked;

                case MapiItemType.Contact:
                    return _isContactChecked;

                case MapiItemType.Task:
                    return _isTaskChecked;

                case MapiItemType.Journal:
                    return _isJournalChecked;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each range runs from midnight of its start day to the last tick of its end day, so a
        /// range from the 1st to the 3rd keeps an item at 23:59 on the 3rd. An item with no date
        /// gets DateTime.MinValue and falls outside every range.
        /// </summary>
        private bool IsWithinSelectedDateRange(MapiMessage msg)
        {
            if (_dateRanges == null || _dateRanges.Count == 0)
                return true;

            DateTime itemDate = GetItemDate(msg);

            foreach (var range in _dateRanges)
            {
                DateTime startDate = range.StartDate.Date;
                DateTime endDate = range.EndDate.Date.AddDays(1).AddTicks(-1);

                if (itemDate >= startDate && itemDate <= endDate)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Picks a type-specific date: for mail the delivery, then the submit time; for calendar
        /// the start; for tasks the start, then the due date; for journals the start. If none
        /// applies or the conversion throws, it falls back to the delivery and submit times, then
        /// DateTime.MinValue.
        /// </summary>
        private DateTime GetItemDate(MapiMessage msg)
        {
            if (msg == null)
                return DateTime.MinValue;

            try
            {
                switch (msg.SupportedType)
                {
                    case MapiItemType.Message:
                        if (msg.DeliveryTime != DateTime.MinValue)
                            return msg.DeliveryTime;

                        if (msg.ClientSubmitTime != DateTime.MinValue)
                            return msg.ClientSubmitTime;

                        break;

                    case MapiItemType.Calendar:
                        // The conversion to the typed item may throw; the empty catch below then
                        // sends the item to the fallback dates.
                        if (msg.ToMapiMessageItem() is MapiCalendar cal && cal.StartDate != DateTime.MinValue)
                            return cal.StartDate;

                        break;

                    case MapiItemType.Task:
                        if (msg.ToMapiMessageItem() is MapiTask task)
                        {
                            if (task.StartDate != DateTime.MinValue)
                                return task.StartDate;

                            if (task.DueDate != DateTime.MinValue)
                                return task.DueDate;
                        }

                        break;

                    case MapiItemType.Journal:
                        if (msg.ToMapiMessageItem() is MapiJournal journal &&
                            journal.StartTime != DateTime.MinValue)
                        {
                            return journal.StartTime;
                        }

                        break;
                }
            }
            catch
            {
                // If specialized item conversion fails, fallback below.
            }

            if (msg.DeliveryTime != DateTime.MinValue)
                return msg.DeliveryTime;

            if (msg.ClientSubmitTime != DateTime.MinValue)
                return msg.ClientSubmitTime;

            return DateTime.MinValue;
        }

        /// <summary>
        /// E.g. 1.5 with "MB" gives 1,572,864 bytes and 2 with "GB" gives 2,147,483,648; the cast
        /// drops any fraction of a byte.
        /// </summary>
        private long GetSizeLimitBytes()
        {
            if (_fileSizeUnit.Equals("GB", StringComparison.OrdinalIgnoreCase))
            {
                return (long)(_fileSizeValue * 1024 * 1024 * 1024);
            }

            return (long)(_fileSizeValue * 1024 * 1024);
        }

        /// <summary>
        /// Builds a key from a type tag plus the chosen fields, e.g. a mail with Subject and From
        /// chosen gives "mail|sub:&lt;subject&gt;|from:&lt;sender&gt;" in lower case. Types not in
        /// the switch, or a type with no chosen field, give "".
        /// </summary>
        private string GetDuplicateKey(MapiMessage msg)
        {
            if (msg == null)
                return "";

            List<string> parts = new List<string>();

            switch (msg.SupportedType)
            {
                case MapiItemType.Message:
                    parts.Add("MAIL");

                    if (IsDupFieldSelected("Mail", "Subject"))
                        parts.Add("SUB:" + NormalizeDuplicateValue(msg.Subject));

                    if (IsDupFieldSelected("Mail", "Mail Body"))
                        parts.Add("BODY:" + NormalizeDuplicateValue(msg.Body));

                    if (IsDupFieldSelected("Mail", "To"))
                        parts.Add("TO:" + NormalizeDuplicateValue(msg.Headers?["To"]));

                    if (IsDupFieldSelected("Mail", "From"))
                        parts.Add("FROM:" + NormalizeDuplicateValue(msg.SenderEmailAddress));

                    if (IsDupFieldSelected("Mail", "CC"))
                        parts.Add("CC:" + NormalizeDuplicateValue(msg.Headers?["CC"]));

                    if (IsDupFieldSelected("Mail", "BCC"))
                        parts.Add("BCC:" + NormalizeDuplicateValue(msg.Headers?["BCC"]));

                    // Only the number of attachments is compared, not their names or content.
                    if (IsDupFieldSelected("Mail", "Attachment"))
                        parts.Add("ATT:" + (msg.Attachments?.Count.ToString() ?? "0"));

                    // Sent Date uses the delivery time to the second, without normalizing.
                    if (IsDupFieldSelected("Mail", "Sent Date"))
                        parts.Add("DATE:" + msg.DeliveryTime.ToString("yyyy-MM-dd HH:mm:ss"));

                    if (IsDupFieldSelected("Mail", "Sender Name"))
                        parts.Add("SENDER:" + NormalizeDuplicateValue(msg.SenderName));

                    if (IsDupFieldSelected("Mail", "Internet Message ID"))
                        parts.Add("MSGID:" + NormalizeDuplicateValue(msg.Headers?["Message-ID"]));

                    break;

                case MapiItemType.Contact:
                    parts.Add("CONTACT");
                    // Contacts carry no transport headers, so their fields come from the contact view.
                    MapiContact contact = msg.ToMapiMessageItem() as MapiContact;

                    if (IsDupFieldSelected("Contact", "Full Name"))
                        parts.Add("NAME:" + NormalizeDuplicateValue(msg.Subject));

                    if (IsDupFieldSelected("Contact", "Email Address"))
                        parts.Add("EMAIL:" + NormalizeDuplicateValue(contact?.ElectronicAddresses?.Email1?.EmailAddress));

                    if (IsDupFieldSelected("Contact", "Mobile Number"))
                        parts.Add("PHONE:" + NormalizeDuplicateValue(contact?.Telephones?.MobileTelephoneNumber));

                    if (IsDupFieldSelected("Contact", "Job Title"))
                        parts.Add("JOB:" + NormalizeDuplicateValue(contact?.ProfessionalInfo?.Title));

                    if (IsDupFieldSelected("Contact", "Company"))
                        parts.Add("COMPANY:" + NormalizeDuplicateValue(contact?.ProfessionalInfo?.CompanyName));

                    // When the contact view or its events are missing the whole expression is null
                    // and the part becomes "BIRTHDAY:".
                    if (IsDupFieldSelected("Contact", "Birthday"))
                        parts.Add("BIRTHDAY:" + (contact?.Events?.Birthday.ToString("yyyy-MM-dd HH:mm:ss") ?? ""));

                    if (IsDupFieldSelected("Contact", "Categories"))
                        parts.Add("CAT:" + NormalizeDuplicateValue(msg.Categories != null ? string.Join(";", msg.Categories) : string.Empty));

                    break;

                case MapiItemType.Calendar:
                    parts.Add("CALENDAR");

                    if (IsDupFieldSelected("Calendar", "Subject"))
                        parts.Add("SUB:" + NormalizeDuplicateValue(msg.Subject));

                    // Through GetItemDate this falls back to the delivery or submit time when the
                    // item has no start date.
                    if (IsDupFieldSelected("Calendar", "Start Date"))
                        parts.Add("START:" + GetItemDate(msg).ToString("yyyy-MM-dd HH:mm:ss"));

                    if (IsDupFieldSelected("Calendar", "End Date") && msg.ToMapiMessageItem() is MapiCalendar calendar)
                        parts.Add("END:" + calendar.EndDate.ToString("yyyy-MM-dd HH:mm:ss"));

                    if (IsDupFieldSelected("Calendar", "Attachment"))
                        parts.Add("ATT:" + (msg.Attachments?.Count.ToString() ?? "0"));

                    if (IsDupFieldSelected("Calendar", "To"))
                        parts.Add("TO:" + NormalizeDuplicateValue(msg.Headers?["To"]));

                    if (IsDupFieldSelected("Calendar", "CC"))
                        parts.Add("CC:" + NormalizeDuplicateValue(msg.Headers?["CC"]));

                    if (IsDupFieldSelected("Calendar", "BCC"))
                        parts.Add("BCC:" + NormalizeDuplicateValue(msg.Headers?["BCC"]));

                    if (IsDupFieldSelected("Calendar", "From"))
                        parts.Add("FROM:" + NormalizeDuplicateValue(msg.SenderEmailAddress));

                    if (IsDupFieldSelected("Calendar", "Location"))
                        parts.Add("LOC:" + NormalizeDuplicateValue(msg.Headers?["Location"]));

                    if (IsDupFieldSelected("Calendar", "Categories"))
                        parts.Add("CAT:" + NormalizeDuplicateValue(msg.Categories != null ? string.Join(";", msg.Categories) : string.Empty));

                    break;

                case MapiItemType.Task:
                    parts.Add("TASK");

                    if (IsDupFieldSelected("Task", "Subject"))
                        parts.Add("SUB:" + NormalizeDuplicateValue(msg.Subject));

                    if (IsDupFieldSelected("Task", "Start Date"))
                        parts.Add("START:" + GetItemDate(msg).ToString("yyyy-MM-dd HH:mm:ss"));

                    if (IsDupFieldSelected("Task", "Body"))
                        parts.Add("BODY:" + NormalizeDuplicateValue(msg.Body));

                    if (IsDupFieldSelected("Task", "Due Date") && msg.ToMapiMessageItem() is MapiTask task)
                        parts.Add("DUE:" + task.DueDate.ToString("yyyy-MM-dd HH:mm:ss"));

                    if (IsDupFieldSelected("Task", "Companies"))
                        parts.Add("COMPANY:" + NormalizeDuplicateValue(msg.Headers?["Companies"]));

                    if (IsDupFieldSelected("Task", "Status"))
                        parts.Add("STATUS:" + NormalizeDuplicateValue(msg.Headers?["Status"]));

                    if (IsDupFieldSelected("Task", "Attachment"))
                        parts.Add("ATT:" + (msg.Attachments?.Count.ToString() ?? "0"));

                    if (IsDupFieldSelected("Task", "Categories"))
                        parts.Add("CAT:" + NormalizeDuplicateValue(msg.Categories != null ? string.Join(";", msg.Categories) : string.Empty));

                    break;

                case MapiItemType.Note:
                    parts.Add("NOTE");

                    if (IsDupFieldSelected("Notes", "Body"))
                        parts.Add("BODY:" + NormalizeDuplicateValue(msg.Body));

                    if (IsDupFieldSelected("Notes", "Creation Date"))
                        parts.Add("DATE:" + msg.DeliveryTime.ToString("yyyy-MM-dd HH:mm:ss"));

                    if (IsDupFieldSelected("Notes", "Categories"))
                        parts.Add("CAT:" + NormalizeDuplicateValue(msg.Categories != null ? string.Join(";", msg.Categories) : string.Empty));

                    // Size here is the body length in characters, not the stored item size; a null
                    // body gives "SIZE:".
                    if (IsDupFieldSelected("Notes", "Size"))
                        parts.Add("SIZE:" + (msg.Body?.Length.ToString()));

                    break;

                case MapiItemType.Journal:
                    parts.Add("JOURNAL");

                    if (IsDupFieldSelected("Journals", "Subject"))
                        parts.Add("SUB:" + NormalizeDuplicateValue(msg.Subject));

                    if (IsDupFieldSelected("Journals", "Start"))
                        parts.Add("START:" + GetItemDate(msg).ToString("yyyy-MM-dd HH:mm:ss"));

                    if (IsDupFieldSelected("Journals", "Attachment"))
                        parts.Add("ATT:" + (msg.Attachments?.Count.ToString() ?? "0"));

                    if (IsDupFieldSelected("Journals", "Company"))
                        parts.Add("COMPANY:" + NormalizeDuplicateValue(msg.Headers?["Company"]));

                    if (IsDupFieldSelected("Journals", "Body"))
                        parts.Add("BODY:" + NormalizeDuplicateValue(msg.Body));

                    if (IsDupFieldSelected("Journals", "Categories"))
                        parts.Add("CAT:" + NormalizeDuplicateValue(msg.Categories != null ? string.Join(";", msg.Categories) : string.Empty));

                    if (IsDupFieldSelected("Journals", "Entry Types"))
                        parts.Add("ENTRY:" + NormalizeDuplicateValue(msg.Headers?["EntryType"]));

                    break;
            }

            // Only the type tag was added, so no field is chosen for this type and the item must
            // not be matched against others.
            if (parts.Count == 1)
                return "";

            // The key is lower-cased as a whole, and processedKeys also ignores case.
            return string.Join("|", parts).Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Null, empty and whitespace-only values all become "", so a missing field and a blank one
        /// compare equal.
        /// </summary>
        private string NormalizeDuplicateValue(string value)
        {
            return string.IsNullOrWhiteSpace(value)
                ? ""
                : value.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Cuts the body at the first marker found at the start of a line, keeping what comes
        /// before it, trimmed: "Thanks\r\nOn Monday someone wrote:\r\n&gt; ..." becomes "Thanks".
        /// Any line beginning with "On " counts as a marker.
        /// </summary>
        private void RemoveReplyText(MapiMessage msg)
        {
            if (string.IsNullOrWhiteSpace(msg.Body))
                return;

            string body = msg.Body;

            // Markers are tried in this order and the first one found at the start of a line cuts
            // the body; a later marker that appears earlier in the text is not looked at.
            string[] markers =
            {
                "-----Original Message-----",
                "From:",
                "On ",
                "Sent:"
            };

            foreach (string marker in markers)
            {
                int markerIndex = body.IndexOf("\n" + marker, StringComparison.OrdinalIgnoreCase);

                // Only a marker after a line break counts, so a body that begins with a marker stays
                // whole instead of becoming empty.
                if (markerIndex >= 0)
                {
                    // The cut is made at the line break before the marker, so the marker line
                    // itself is dropped.
                    msg.Body = body.Substring(0, markerIndex).Trim();
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the output folder's class from words in the source folder's name, tested in a fixed
        /// order, else keeps the source class, else uses "IPF.Note". E.g. "Team Calendar" gets
        /// "IPF.Appointment", and "Contact Notes" gets "IPF.Contact" because contact is tested
        /// first. A failure is logged and the output folder keeps its class.
        /// </summary>
        private void ApplyFolderContainerClass(FolderInfo sourceFolder, FolderInfo targetFolder)
        {
            try
            {
                string folderName = sourceFolder.DisplayName?.Trim().ToLower() ?? "";
                string containerClass = sourceFolder.ContainerClass;

                if (folderName.Contains("calendar") || folderName.Contains("appointment"))
                {
                    containerClass = "IPF.Appointment";
                }
                else if (folderName.Contains("contact"))
                {
                    containerClass = "IPF.Contact";
                }
                else if (folderName.Contains("task") || folderName.Contains("to-do"))
                {
                    containerClass = "IPF.Task";
                }
                else if (folderName.Contains("note"))
                {
                    containerClass = "IPF.StickyNote";
                }
                else if (folderName.Contains("journal"))
                {
                    containerClass = "IPF.Journal";
                }
                else if (string.IsNullOrWhiteSpace(containerClass))
                {
                    containerClass = "IPF.Note";
                }

                targetFolder.ChangeContainerClass(containerClass);
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }

        // Remove Only Matched Attachments from the given message.
        private void RemoveOnlyMatchedAttachments(MapiMessage msg)
        {
            // Removes each attachment that meets every rule that is set; a rule that is not set
            // counts as met. E.g. size up to 1 MB and include "pdf, docx": a 500 KB pdf is removed
            // (512,000 ≤ 1,048,576 and listed), a 3 MB pdf and a 500 KB zip stay. The loop runs
            // backward so RemoveAt does not shift attachments still to be checked.
            if (msg.Attachments == null || msg.Attachments.Count == 0)
                return;

            // Nothing selected = clear all attachments.
            if (!_isFileSizeChecked && !_isFileTypeChecked)
            {
                msg.Attachments.Clear();
                return;
            }

            for (int i = msg.Attachments.Count - 1; i >= 0; i--)
            {
                var att = msg.Attachments[i];

                bool sizeRuleMatched = true;
                bool typeRuleMatched = true;

                if (_isFileSizeChecked)
                {
                    long limitBytes = GetSizeLimitBytes();
                    // An attachment without data counts as 0 bytes, so it meets an up-to rule and
                    // fails a more-than rule.
                    long fileSize = att.BinaryData?.Length ?? 0;

                    if (_isUpToChecked)
                        sizeRuleMatched = fileSize <= limitBytes;

                    if (_isMoreThanChecked)
                        sizeRuleMatched = fileSize > limitBytes;
                }

                if (_isFileTypeChecked)
                {
                    string fileName = GetAttachmentFileName(att, i);
                    string ext = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();

                    // E.g. ".PDF, docx" becomes ["pdf", "docx"]; the extension is compared in the
                    // same lower-case form without its dot.
                    var types = _fileTypes
                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Replace(".", "").Trim().ToLowerInvariant())
                        .ToList();

                    bool extMatched = types.Contains(ext);

                    // With include, attachments whose type is listed match and are removed; with
                    // exclude, the unlisted ones are.
                    if (_isIncludeFileTypeChecked)
                        typeRuleMatched = extMatched;

                    if (_isExcludeFileTypeChecked)
                        typeRuleMatched = !extMatched;
                }

                if (sizeRuleMatched && typeRuleMatched)
                {
                    msg.Attachments.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Applies the same rules as RemoveOnlyMatchedAttachments without changing the item, so the
        /// loop can run forward; with no rule set every attachment counts.
        /// </summary>
        private int GetMatchedAttachmentCount(MapiMessage msg)
        {
            if (msg.Attachments == null || msg.Attachments.Count == 0)
                return 0;

            // Nothing selected = all attachments matched.
            if (!_isFileSizeChecked && !_isFileTypeChecked)
                return msg.Attachments.Count;

            int count = 0;

            for (int i = 0; i < msg.Attachments.Count; i++)
            {
                var att = msg.Attachments[i];

                bool sizeRuleMatched = true;
                bool typeRuleMatched = true;

                if (_isFileSizeChecked)
                {
                    long limitBytes = GetSizeLimitBytes();
                    // Same as in RemoveOnlyMatchedAttachments: missing data counts as 0 bytes.
                    long fileSize = att.BinaryData?.Length ?? 0;

                    if (_isUpToChecked)
                        sizeRuleMatched = fileSize <= limitBytes;

                    if (_isMoreThanChecked)
                        sizeRuleMatched = fileSize > limitBytes;
                }

                if (_isFileTypeChecked)
                {
                    string fileName = GetAttachmentFileName(att, i);
                    string ext = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();

                    var types = _fileTypes
                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Replace(".", "").Trim().ToLowerInvariant())
                        .ToList();

                    bool extMatched = types.Contains(ext);

                    // Include means a listed extension matches, as in RemoveOnlyMatchedAttachments,
                    // so the count is of the attachments that are removed.
                    if (_isIncludeFileTypeChecked)
                        typeRuleMatched = extMatched;

                    if (_isExcludeFileTypeChecked)
                        typeRuleMatched = !extMatched;
                    }

                // An attachment is counted only when both rules are met, matching the removal
                // condition.
                if (sizeRuleMatched && typeRuleMatched)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// The category is looked up with the dictionary's own key comparer, while the field name
        /// is compared ignoring case.
        /// </summary>
        private bool IsDupFieldSelected(string category, string fieldName)
        {
            return _selectedDuplicateFields.ContainsKey(category) &&
                   _selectedDuplicateFields[category].Any(x => x.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
