/*
 * Collects input files into PstFiles, either picked in a multi-select file dialog or found by a
 * recursive folder scan, and passes the checked ones to the next page. Both add paths run the same
 * steps for each file. They skip a path already listed, build a PstFile with a formatted size and
 * date, and for a .pst file check that it opens. A protected store also needs a password that the
 * store accepts. A rejected file is reported and skipped, and exceptions are logged per file so
 * the remaining files are still processed. IsAllSelected and each item's IsSelected update each
 * other through a shared re-entrancy flag, and a CollectionChanged handler refreshes the empty
 * state, the select-all box and command enablement. NextCommand relies on MainViewModel.Instance
 * to swap the displayed page.
 */
using Aspose.Email.Storage.Pst;
using LicenseApi;
using Microsoft.Win32;
using PSTCompress.Core;
using PSTCompress.loggers;
using PSTCompress.Models;
using PSTCompress.ToolDetails;
using PSTCompress.Views;
using Xabe.FFmpeg;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace PSTCompress.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        /// <summary>
        /// The CollectionChanged handler is attached to the collection created in the constructor,
        /// so that instance is the one that drives IsFilesEmpty and IsAllSelected updates.
        /// </summary>
        public ObservableCollection<PstFile> PstFiles { get; set; } = new ObservableCollection<PstFile>();
        /// <summary>
        /// Its change notification is raised from the CollectionChanged handler, not from PstFiles'
        /// setter.
        /// </summary>
        public bool IsFilesEmpty => PstFiles == null || PstFiles.Count == 0;
        /// <summary>
        /// Passed unchanged to ViewPageViewModel by NextCommand. Nothing shown here writes to it.
        /// </summary>
        public Dictionary<string, bool> m_dictForFolderSelection = new Dictionary<string, bool>();
        public RelayCommand AddFilesCommand { get; set; }
        public RelayCommand AddFolderCommand { get; set; }
        public RelayCommand RemoveCommand { get; set; }
        public RelayCommand RemoveAllCommand { get; set; }
        public RelayCommand NextCommand { get; set; }
        /// <summary>
        /// Used only by the folder scan, which takes PST files as well as media files; the file
        /// dialog has its own filter, where a PST is picked through "All Files".
        /// </summary>
        private static readonly string[] SupportedExtensions = new[]
        {
    // PST
    ".pst",

    // VIDEO
    ".mp4",".mkv",".avi",".mov",".wmv",".flv",".webm",".mpeg",".mpg",
    ".ts",".tp",".m2ts",".m2t",".mts",".vob",".ogv",".m2v",".m1v",
    ".dv",".drc",".f4v",".m4v",".wtv",".3gp",".3g2",".asf",".swf",

    // AUDIO
    ".mp3",".wav",".flac",".aac",".m4a",".m4b",".m4r",".mka",
    ".aiff",".aif",".mp2",".ac3",".ogg",".wma",".opus",".amr",".dts"
};
        public HomeViewModel()
        {
            // This is the instance the CollectionChanged handler at the end of the constructor
            // subscribes to.
            PstFiles = new ObservableCollection<PstFile>();

            // Each picked file is handled independently. A file that fails validation, password
            // entry or any step that throws is left out, and the loop moves on.
            AddFilesCommand = new RelayCommand((o) =>
            {
                try
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog()
                    {
                        Title = "Select Files",
                        Filter = "Supported Media Files|*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.flv;*.webm;*.mpeg;*.mpg;*.ts;*.tp;*.m2ts;*.m2t;*.mts;*.vob;*.ogv;*.m2v;*.m1v;*.dv;*.drc;*.f4v;*.m4v;*.wtv;*.3gp;*.3g2;*.asf;*.swf;*.mp3;*.wav;*.flac;*.aac;*.m4a;*.m4b;*.m4r;*.mka;*.aiff;*.aif;*.mp2;*.ac3;*.ogg;*.wma;*.opus;*.amr;*.dts|All Files (*.*)|*.*",
                        Multiselect = true
                    };
                    if (openFileDialog.ShowDialog() == true)
                    {
                        foreach (var fileName in openFileDialog.FileNames)
                        {
                            try
                            {
                                // Compares full paths ordinally and ignores case, so the same file
                                // picked twice, or listed again with different casing, is skipped
                                // silently.
                                if (PstFiles.Any(x => x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                    continue;

                                FileInfo fileInfo = new FileInfo(fileName);
                                // Lowercased so that ".PST" and ".pst" take the same branch below.
                                string extension = Path.GetExtension(fileName).ToLower();

                                // Any extension other than ".pst" gets FileKind.Video, including
                                // audio files and anything picked through "All Files". New items
                                // start checked. The date uses a 12-hour clock with an AM/PM
                                // designator.
                                var fileItem = new PstFile
                                {
                                    Path = fileName,
                                    FileName = fileInfo.Name,
                                    Size = FormatFileSize(fileInfo.Length),
                                    ModificationDate = fileInfo.LastWriteTime.ToString("dd-MM-yyyy hh:mm:ss tt"),
                                    IsSelected = true,
                                    Kind = extension == ".pst" ? FileKind.Pst : FileKind.Video
                                };

                                if (extension == ".pst")
                                {
                                    // IsValidPstFile opens the file once just to see whether
                                    // Aspose can load it. The file is then opened a second time
                                    // below for the password check.
                                    if (!IsValidPstFile(fileName))
                                    {
                                        System.Windows.MessageBox.Show(
                                        "Corrupted PST file:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolName,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                                        continue;
                                    }

                                    // The storage is disposed before the item is added. Only the
                                    // verified password string is kept on the PstFile.
                                    using (var pst = PersonalStorage.FromFile(fileName))
                                    {
                                        if (pst.Store.IsPasswordProtected)
                                        {
                                            fileItem.IsPasswordProtected = true;

                                            string password = AskPstPassword(Path.GetFileName(fileName));

                                            // A cancelled prompt returns null, and a blank entry
                                            // counts the same, so the file is skipped with a
                                            // message.
                                            if (string.IsNullOrWhiteSpace(password))
                                            {
                                                System.Windows.MessageBox.Show(
                                                    "Password required.",
                                                    CToolDetails.ToolName,
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Information);
                                                continue;
                                            }

                                            // The password is stored only after the store accepts
                                            // it, so a listed protected PST always carries a
                                            // password that passed IsPasswordValid.
                                            if (!pst.Store.IsPasswordValid(password))
                                            {
                                                System.Windows.MessageBox.Show(
                                                    "Invalid password.",
                                                    CToolDetails.ToolName,
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Information);
                                                continue;
                                            }
                                            else
                                            {
                                                fileItem.Password = password;
                                            }
                                        }
                                    }
                                }

                                // Add fires CollectionChanged before the item's PropertyChanged is
                                // subscribed, so RefreshIsAllSelected is called again once the
                                // subscription is in place.
                                PstFiles.Add(fileItem);
                                SubscribeFileSelection(fileItem);
                                RefreshIsAllSelected();
                            }
                            catch (Exception ex)
                            {
                                // The per-file catch logs only the message and moves on to the
                                // next file.
                                CLogger.GetObject().WriteLog(ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures in creating or showing the dialog itself.
                    CLogger.GetObject().WriteLog(ex.Message);
                }
            });

            // Runs the same per-file steps as AddFilesCommand, so each protected PST found in the
            // tree brings up its own password prompt.
            AddFolderCommand = new RelayCommand((o) =>
            {
                try
                {
                    OpenFolderDialog openFolderDialog = new OpenFolderDialog();
                    if (openFolderDialog.ShowDialog() == true)
                    {
                        // GetFiles with AllDirectories collects the whole tree before any file is
                        // added. If it throws, for example on an unreadable subfolder, the outer
                        // catch logs the error and nothing from that folder is added. The
                        // extension filter is lazy and runs during the foreach.
                        var files = Directory.GetFiles(openFolderDialog.FolderName, "*.*", SearchOption.AllDirectories)
                                            .Where(f => SupportedExtensions.Contains(Path.GetExtension(f).ToLower()));

                        foreach (var fileName in files)
                        {
                            try
                            {
                                if (PstFiles.Any(x => x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
                                    continue;

                                FileInfo fileInfo = new FileInfo(fileName);
                                string extension = Path.GetExtension(fileName).ToLower();

                                var fileItem = new PstFile
                                {
                                    Path = fileName,
                                    FileName = fileInfo.Name,
                                    Size = FormatFileSize(fileInfo.Length),
                                    ModificationDate = fileInfo.LastWriteTime.ToString("dd-MM-yyyy hh:mm:ss tt"),
                                    IsSelected = true,
                                    Kind = extension == ".pst" ? FileKind.Pst : FileKind.Video
                                };

                                if (extension == ".pst")
                                {
                                    if (!IsValidPstFile(fileName))
                                    {
                                        System.Windows.MessageBox.Show(
                                        "Corrupted PST file:\n" + Path.GetFileName(fileName),
                                        CToolDetails.ToolName,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                                        continue;
                                    }

                                    using (var pst = PersonalStorage.FromFile(fileName))
                                    {
                                        if (pst.Store.IsPasswordProtected)
                                        {
                                            fileItem.IsPasswordProtected = true;

                                            string password = AskPstPassword(Path.GetFileName(fileName));

                                            if (string.IsNullOrWhiteSpace(password))
                                            {
                                                System.Windows.MessageBox.Show(
                                                    "Password required.",
                                                    CToolDetails.ToolName,
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Information);
                                                continue;
                                            }

                                            if (!pst.Store.IsPasswordValid(password))
                                            {
                                                System.Windows.MessageBox.Show(
                                                    "Invalid password.",
                                                    CToolDetails.ToolName,
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Information);
                                                continue;
                                            }
                                            else
                                            {
                                                fileItem.Password = password;
                                            }
                                        }
                                    }
                                }

                                PstFiles.Add(fileItem);
                                SubscribeFileSelection(fileItem);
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
                }
            });

            // Enabled only while at least one item is checked.
            RemoveCommand = new RelayCommand((o) =>
            {
                Remove();
            },
            (o) => { return PstFiles.Any(x => x.IsSelected); });

            RemoveAllCommand = new RelayCommand((o) =>
            {
                RemoveAll();
            },
            (o) => { return PstFiles.Any(); });

            // Takes a snapshot of the checked items with ToList, so later edits to PstFiles do not
            // change the list passed on.
            NextCommand = new RelayCommand((o) =>
            {
                var selectedFiles = PstFiles.Where(x => x.IsSelected).ToList();

                if (selectedFiles.Count == 0)
                {
                    MessageBox.Show("Select at least one file.");
                    return;
                }

                // Requires MainViewModel to have been constructed, since Instance is assigned in
                // its constructor. Setting CurrentView afterwards pushes this page onto
                // MainViewModel's history, so Back returns here.
                MainViewModel.Instance.ViewPage = new ViewPageViewModel(selectedFiles, m_dictForFolderSelection);

                MainViewModel.Instance.CurrentView = MainViewModel.Instance.ViewPage;
            });

            // Keeps IsFilesEmpty, IsAllSelected and the enablement of Remove and Remove All in
            // step with the list.
            PstFiles.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(IsFilesEmpty));
                RefreshIsAllSelected();
                CommandManager.InvalidateRequerySuggested();
            };
        }

        /// <summary>
        /// The ToList snapshot is required: removing items while enumerating a Where over the same
        /// collection would throw InvalidOperationException. Each Remove raises its own
        /// CollectionChanged.
        /// </summary>
        private void Remove()
        {
            foreach (var file in PstFiles.Where(x => x.IsSelected).ToList())
            {
                PstFiles.Remove(file);
            }
        }

        private void RemoveAll()
        {
            PstFiles.Clear();
        }
        /// <summary>
        /// Divides by 1024 at each step and rounds to at most two decimals, with trailing zeros
        /// dropped. Examples: 1023 gives "1023 Bytes", 1536 gives "1.5 KB", and 1048576 gives kb =
        /// 1024, which fails kb &lt; 1024, so it shows "1 MB". Sizes of 1024 GB or more still show
        /// in GB.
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
            return $"{gb:0.##} GB";
        }

        /// <summary>
        /// Any exception thrown while opening counts as invalid, so a missing or locked file is
        /// reported by the callers as a corrupted PST.
        /// </summary>
        private bool IsValidPstFile(string filePath)
        {
            try
            {
                using (var pst = PersonalStorage.FromFile(filePath))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null unless the dialog closes with a true result. Callers treat null the same as
        /// a blank password.
        /// </summary>
        private string AskPstPassword(string fileName)
        {
            var win = new PasswordWindow(fileName);

            if (win.ShowDialog() == true)
            {
                return win.Password;
            }

            return null;
        }

        /// <summary>
        /// Re-runs the select-all check whenever this item's IsSelected changes. The handler
        /// captures this view model.
        /// </summary>
        private void SubscribeFileSelection(PstFile fileItem)
        {
            fileItem.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(PstFile.IsSelected))
                {
                    RefreshIsAllSelected();
                }
            };
        }
        /// <summary>
        /// Shared guard between RefreshIsAllSelected and the IsAllSelected setter. It stops each
        /// one from triggering the other in a loop.
        /// </summary>
        private bool _isUpdatingSelection;
        private bool _isAllSelected;

        /// <summary>
        /// Trace: unchecking one of three items raises PropertyChanged, which calls this method.
        /// The guard is set, and IsAllSelected becomes false; the setter sees the guard and returns
        /// without touching the items. Without the guard, that false value would uncheck every
        /// item.
        /// </summary>
        private void RefreshIsAllSelected()
        {
            if (_isUpdatingSelection)
                return;

            _isUpdatingSelection = true;

            // The Count check makes an empty list read as not all selected, because All over an
            // empty sequence returns true.
            IsAllSelected =
                PstFiles.Count > 0 &&
                PstFiles.All(x => x.IsSelected);

            _isUpdatingSelection = false;
        }
        /// <summary>
        /// When SetProperty reports true and the guard is clear, the new value is written to every
        /// item. Each item's change calls RefreshIsAllSelected, which returns at once while the
        /// guard is set. The guard is cleared after the loop.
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

                    foreach (var item in PstFiles)
                    {
                        item.IsSelected = value;
                    }

                    _isUpdatingSelection = false;
                }
            }
        }
    }
}
