/*
 * Backs a conversion page that shows the selected video files and PST stores in a tree. It lets
 * the user pick a video or audio output format, a device preset, a resolution and a bitrate, then
 * either converts the checked videos through the FFmpeg-based converter or hands the PST files and
 * attachment options to a summary page. The constructor builds the tree from the selected files,
 * fills VideoFiles and wires the commands, and the mode and format setters cascade into each other
 * so that resolution, bitrate options and the Show* visibility flags stay in step.
 * ConvertVideosAsync walks VideoFiles in order, applies the license state per file, writes each
 * output under the destination folder with a name that does not collide, and reports per-file
 * status to a result page. A shared CancellationTokenSource lets CancelCommand or CancelConversion
 * stop the running batch.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PSTCompress.Models;
using PSTCompress.Core;
using System.Windows;
using System.IO;
using System;
using System.Threading;
using System.Threading.Tasks;
using PSTCompress.ToolDetails;
using PSTCompress.loggers;
using PSTCompress.Services;
using Aspose.Email.Storage.Pst;
using LicenseApi;
using System.Linq;
using Xabe.FFmpeg;

using Microsoft.Win32;



namespace PSTCompress.ViewModels
{
    public class ViewPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Tree roots shown in the view: one "Root" node holding the video files that exist on
        /// disk, then one node per PST that opened, each holding that store's folders.
        /// </summary>
        public ObservableCollection<SourceNode> Nodes { get; set; }
            = new ObservableCollection<SourceNode>();

        public ObservableCollection<EmailIdItem> EmailIdItems { get; set; }
            = new ObservableCollection<EmailIdItem>();

        /// <summary>
        /// Holds only the files of video kind from the constructor's list; HasVideoFiles and the
        /// Convert command's can-execute check both read its count.
        /// </summary>
        public ObservableCollection<PstFile> VideoFiles { get; set; }
            = new();

        /// <summary>
        /// Output extensions offered while video mode is on; IsVideoSelected takes the first entry,
        /// "mp4", as its default.
        /// </summary>
        public List<string> VideoFormats { get; } = new()
        {
            "mp4","mkv","avi","mov","wmv","flv","webm","mpeg","mpg","ts","tp","m2ts","m2t",
            "mts","vob","ogv","m2v","m1v","dv","drc","f4v","m4v","wtv","3gp","3g2","asf"
            ,"swf"
        };

        public List<string> AudioFormats { get; } = new()
        {
            "mp3","wav","flac","aac","m4a","m4b","m4r","mka","aiff",
            "mp2","ac3","ogg","wma","opus","amr"
        };

        /// <summary>
        /// Video mode is on at start; the three mode flags are kept exclusive by their setters, not
        /// by these fields.
        /// </summary>
        private bool _isVideoSelected = true;
        private bool _isAudioSelected;

        /// <summary>
        /// Rebuilt by RebuildBitrateOptions whenever the format changes, and left empty for formats
        /// that have no bitrate list.
        /// </summary>
        public ObservableCollection<BitrateItem> BitrateOptions { get; }
            = new();

        /// <summary>
        /// "Auto" is always the first option RebuildBitrateOptions builds, so it is the fallback
        /// whenever a chosen rate is not offered for the new format.
        /// </summary>
        private string _selectedBitrate = "Auto";

        public bool IsVideoSelected
        {
            get => _isVideoSelected;
            set
            {
                // The reset block runs only when the value actually changes to true. Setting the
                // other mode flags to false below changes them but skips their own blocks, so the
                // setters do not recurse into each other.
                if (SetProperty(ref _isVideoSelected, value) && value)
                {
                    IsAudioSelected = false;
                    IsDeviceSelected = false;
                    // FirstOrDefault returns null only on an empty list, in which case "mp4" is
                    // used.
                    SelectedFormat = VideoFormats.FirstOrDefault() ?? "mp4";
                    // The Show* properties are computed from the mode flags, so each one must be
                    // announced here for the view to refresh.
                    OnPropertyChanged(nameof(ShowOutputFormats));
                    OnPropertyChanged(nameof(ShowResolutionSettings));
                    OnPropertyChanged(nameof(ShowDvStandardSettings));
                    OnPropertyChanged(nameof(ShowFixedResolutionNotice));
                    OnPropertyChanged(nameof(ShowBitrateSettings));
                }
            }
        }

        public bool IsAudioSelected
        {
            get => _isAudioSelected;
            set
            {
                if (SetProperty(ref _isAudioSelected, value) && value)
                {
                    IsVideoSelected = false;
                    IsDeviceSelected = false;
                    // The format setter rebuilds the bitrate list only if "mp3" differs from the
                    // current format; the explicit rebuild below covers the case where the format
                    // was already "mp3".
                    SelectedFormat = "mp3"; // default
                    RebuildBitrateOptions();
                    OnPropertyChanged(nameof(ShowOutputFormats));
                    OnPropertyChanged(nameof(ShowResolutionSettings));
                    OnPropertyChanged(nameof(ShowDvStandardSettings));
                    OnPropertyChanged(nameof(ShowFixedResolutionNotice));
                    OnPropertyChanged(nameof(ShowBitrateSettings));
                }
            }
        }

        /// <summary>
        /// Bitrate tiles appear only in audio mode and only for formats that GetSupportedBitrates
        /// gives at least one rate, for example "mp3" but not "wav".
        /// </summary>
        public bool ShowBitrateSettings => IsAudioSelected && BitrateOptions.Count > 0;

        public string SelectedBitrate
        {
            get => _selectedBitrate;
            set => SetProperty(ref _selectedBitrate, value);
        }

        /// <summary>
        /// Device names offered in device mode; each one is a key in DevicePresets.
        /// </summary>
        public List<string> AvailableDevices { get; } = new()
        {
            "Apple", "Android", "Samsung", "Google Pixel", "Xiaomi", "Sony", "LG",
            "Smart TV", "DVD", "PlayStation", "Xbox", "YouTube"
        };

        /// <summary>
        /// Maps each device name to the format and resolution applied when it is chosen. The
        /// resolution strings match AvailableResolutions; for example "DVD" gives "mpeg" at
        /// "854x480 (480p)".
        /// </summary>
        private static readonly Dictionary<string, (string Format, string Resolution)> DevicePresets = new()
        {
            { "Apple",        ("mp4", "1920x1080 (1080p)") },
            { "Android",      ("mp4", "1920x1080 (1080p)") },
            { "Samsung",      ("mp4", "1920x1080 (1080p)") },
            { "Google Pixel", ("mp4", "1920x1080 (1080p)") },
            { "Xiaomi",       ("mp4", "1920x1080 (1080p)") },
            { "Sony",         ("mp4", "1920x1080 (1080p)") },
            { "LG",           ("mp4", "1920x1080 (1080p)") },
            { "Smart TV",     ("mp4", "3840x2160 (4K)") },
            { "DVD",          ("mpeg", "854x480 (480p)") },
            { "PlayStation",  ("mp4", "1920x1080 (1080p)") },
            { "Xbox",         ("mp4", "1920x1080 (1080p)") },
            { "YouTube",      ("mp4", "1920x1080 (1080p)") }
        };

        /// <summary>
        /// This preset is applied when device mode is turned on before any device has been picked.
        /// </summary>
        private string _selectedDevice = "Apple";
        private bool _isDeviceSelected;
        private string _selected3gpResolution = "176x144 (QCIF)";

        public string SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // A name with no preset still becomes the selected device but leaves format and
                // resolution untouched.
                if (SetProperty(ref _selectedDevice, value) && DevicePresets.TryGetValue(value, out var preset))
                {
                    // Also update the output format and resolution tiles
                    SelectedFormat = preset.Format;
                    // This must come after the format assignment, because the SelectedFormat
                    // setter resets SelectedResolution to "Original" whenever the format changes.
                    SelectedResolution = preset.Resolution;
                }
            }
        }

        public bool IsDeviceSelected
        {
            get => _isDeviceSelected;
            set
            {
                if (SetProperty(ref _isDeviceSelected, value) && value)
                {
                    IsVideoSelected = false;
                    IsAudioSelected = false;
                    // The device shown takes its preset now, as a change of SelectedDevice does.
                    if (DevicePresets.TryGetValue(SelectedDevice, out var preset))
                    {
                        SelectedFormat = preset.Format;
                        // Set after the format for the same reason as in SelectedDevice: otherwise
                        // the format setter would overwrite the resolution with "Original".
                        SelectedResolution = preset.Resolution;
                    }
                    OnPropertyChanged(nameof(ShowOutputFormats));
                    OnPropertyChanged(nameof(ShowResolutionSettings));
                    OnPropertyChanged(nameof(ShowDvStandardSettings));
                    OnPropertyChanged(nameof(ShowFixedResolutionNotice));
                    OnPropertyChanged(nameof(ShowBitrateSettings));
                }
            }
        }

        /// <summary>
        /// Passed to the converter for every file, whatever format is selected.
        /// </summary>
        public string Selected3gpResolution
        {
            get => _selected3gpResolution;
            set => SetProperty(ref _selected3gpResolution, value);
        }

        /// <summary>
        /// Format tiles are hidden in device mode because the preset fixes the format.
        /// </summary>
        public bool ShowOutputFormats => !IsDeviceSelected;

        /// <summary>
        /// Returns false for formats listed in Max1080pFormats, compared without regard to case;
        /// for example "avi" gives false and "mp4" gives true.
        /// </summary>
        public bool Is4KAllowed => !Max1080pFormats.Contains(SelectedFormat);

        /// <summary>
        /// The dv and 3gp/3g2 outputs hide the resolution picker; dv shows the DV standard choice
        /// instead, and 3gp/3g2 show a fixed-resolution notice.
        /// </summary>
        public bool ShowResolutionSettings =>
            IsVideoSelected && SelectedFormat != "dv" && SelectedFormat != "3gp" && SelectedFormat != "3g2";

        public bool ShowDvStandardSettings => IsVideoSelected && SelectedFormat == "dv";

        public bool ShowFixedResolutionNotice =>
            IsVideoSelected && (SelectedFormat == "3gp" || SelectedFormat == "3g2");

        /// <summary>
        /// "Original" is the value the format setter resets to; the other entries match the preset
        /// strings in DevicePresets.
        /// </summary>
        public List<string> AvailableResolutions { get; } = new()
        {
            "Original", "3840x2160 (4K)", "2560x1440 (1440p)", "1920x1080 (1080p)",
            "1280x720 (720p)", "854x480 (480p)"
        };

        /// <summary>
        /// The converter is built once per view model and pointed at an "ffmpeg" folder under the
        /// application base directory.
        /// </summary>
        private readonly IVideoConverterService _videoConverter
            = new FFmpegConverterService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg"));
        /// <summary>
        /// Folder names skipped both when building the tree and when totalling counts; matched
        /// after trimming, without regard to case.
        /// </summary>
        private readonly HashSet<string> UnwantedFolders =
            new(StringComparer.OrdinalIgnoreCase)
{
    "NON_IPM_SUBTREE",
    "~MAPISP",
    "Finder",
    "Views",
    "RSS Feeds",
    "Sync Issues"
    };
        /// <summary>
        /// Paths of videos that have already been through the license step in this view model, so
        /// converting the same file again in a later run does not check it again.
        /// </summary>
        private readonly HashSet<string> CheckedLicenseFiles =
             new(StringComparer.OrdinalIgnoreCase);
        private readonly List<PstFile> _selectedFiles;
        /// <summary>
        /// Keyed by folder path; UpdateChildSelectionInDictionary writes into it.
        /// </summary>
        private readonly Dictionary<string, bool> _dictForFolderSelection;
        private string _destinationPath;

        /// <summary>
        /// Formats for which Is4KAllowed is false; compared without regard to case.
        /// </summary>
        private static readonly HashSet<string> Max1080pFormats = new(StringComparer.OrdinalIgnoreCase)
        {
            "mpeg", "mpg", "ts", "m2t", "m2ts", "mts", "tp", "vob", "m2v",
            "avi", "wmv", "asf", "wtv", "ogv", "m1v", "swf", "flv"
        };

        private string _selectedDvStandard = "NTSC";
        private string _selectedFormat = "mp4";
        private string _selectedResolution = "Original";
        /// <summary>
        /// Replaced at the start of each ConvertVideosAsync call and null until the first call,
        /// which the null-conditional Cancel calls allow for.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Remove-attachments is the default option. The four attachment flags are independent
        /// booleans here, and all of them are passed to SummaryViewModel.
        /// </summary>
        private bool _isRemoveAttachments = true;
        private bool _isRemoveAndSaveAttachments;
        private bool _isCompressAttachments;
        private bool _isRemoveAndCompressAttachments;
        private bool _emptyDeletedItemsFolder;
        private bool _emptyJunkItemsFolder;

        public string SelectedDvStandard
        {
            get => _selectedDvStandard;
            set => SetProperty(ref _selectedDvStandard, value);
        }

        public string SelectedFormat
        {
            get => _selectedFormat;
            set
            {
                // Any real format change resets the resolution to "Original" and rebuilds the
                // bitrate options, so a device preset must set its resolution after its format.
                if (SetProperty(ref _selectedFormat, value))
                {
                    OnPropertyChanged(nameof(Is4KAllowed));
                    OnPropertyChanged(nameof(ShowResolutionSettings));
                    OnPropertyChanged(nameof(ShowDvStandardSettings));
                    OnPropertyChanged(nameof(ShowFixedResolutionNotice));
                    SelectedResolution = "Original";
                    RebuildBitrateOptions();
                    OnPropertyChanged(nameof(ShowBitrateSettings));
                }
            }
        }

        public string SelectedResolution
        {
            get => _selectedResolution;
            set => SetProperty(ref _selectedResolution, value);
        }

        /// <summary>
        /// Computed from VideoFiles, and announced once in the constructor after the list is
        /// filled.
        /// </summary>
        public bool HasVideoFiles => VideoFiles.Count > 0;

        public RelayCommand ConvertCommand { get; set; }
        public RelayCommand CancelCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand NextCommand { get; set; }
        public RelayCommand BrowseCommand { get; set; }

        /// <summary>
        /// Builds the license item id from the file name alone: "C:\Clips\Clip One.MP4" gives "clip
        /// one", so files with the same name in different folders share an id.
        /// </summary>
        private string GetLicenseItemId(PstFile video)
        {
            return Path.GetFileNameWithoutExtension(video.Path).Trim().ToLowerInvariant();
        }

        public ViewPageViewModel(List<PstFile> selectedFiles, Dictionary<string, bool> dictForFolderSelection, string destinationPath)
        {
            // The list is held, not copied; the PST and video filters below read it each time a
            // command runs.
            _selectedFiles = selectedFiles;
            _dictForFolderSelection = dictForFolderSelection;
            _destinationPath = destinationPath;
            // Assigned through the property so the bound path is announced; the field already
            // holds the same value.
            DestinationPath = destinationPath;

            // Back returns to the home page without clearing anything held here.
            BackCommand = new RelayCommand(
                o => MainViewModel.Instance.CurrentView = MainViewModel.Instance.HomePage
            );

            NextCommand = new RelayCommand(
                o =>
                {
                    try
                    {
                        // Only PST files go to compression; video files in the same selection are
                        // left to ConvertCommand.
                        List<PstFile> pstOnlyFiles = _selectedFiles.Where(f => f.Kind == FileKind.Pst).ToList();

                        if (pstOnlyFiles.Count == 0)
                        {
                            MessageBox.Show("No PST files selected for compression. Use the Convert button above for video files.");
                            return;
                        }

                        // A blank path and a path that no longer exists get different messages,
                        // and in both cases the summary page is not built.
                        if (string.IsNullOrWhiteSpace(DestinationPath) || !Directory.Exists(DestinationPath))
                        {
                            if (!string.IsNullOrWhiteSpace(DestinationPath))
                            {
                                MessageBox.Show("Destination path is not available. Please connect the drive or select a valid path.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                            MessageBox.Show("Please select destination path.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        // Nodes is handed over as the live collection, so the summary page sees
                        // the folder check states the user set in this tree.
                        MainViewModel.Instance.SummaryPage = new SummaryViewModel(
                      pstOnlyFiles, Nodes, _destinationPath, IsRemoveAttachments, IsRemoveAndSaveAttachments,
                      IsCompressAttachments, IsRemoveAndCompressAttachments, EmptyDeletedItemsFolder, EmptyJunkItemsFolder);
                        MainViewModel.Instance.CurrentView = MainViewModel.Instance.SummaryPage;
                    }
                    catch (Exception ex) { CLogger.GetObject().WriteLog(ex.Message, 308, ".ctor"); }
                }
            );
            BrowseCommand = new RelayCommand(o =>
            {
                try
                {
                    var dialog = new OpenFolderDialog
                    {
                        Title = "Select Destination Folder"
                    };
                    // Falls back to the desktop when the current destination does not exist, for
                    // example after a drive was removed.
                    dialog.InitialDirectory =
                    Directory.Exists(DestinationPath) ? DestinationPath : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    if (dialog.ShowDialog() == true)
                    {
                        string selectedPath = dialog.FolderName;
                        // Folders in or under the Windows or system directory are refused, and the
                        // previous destination is kept.
                        if (IsInvalidDestinationPath(selectedPath))
                        {
                            MessageBox.Show("Invalid destination path. Please select another folder.",
                            "Invalid Path",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                            return;
                        }
                        DestinationPath = selectedPath;
                    }
                }
                catch (Exception ex) { CLogger.GetObject().WriteLog(ex.Message, 395, ".ctor"); }
            });
            // The tree is built before the video list. Both read _selectedFiles, but the tree also
            // drops videos that no longer exist on disk, so such a file is listed in VideoFiles
            // yet has no tree node, and ConvertVideosAsync then skips it.
            LoadSelectedFilesInTreeView();
            foreach (PstFile video in _selectedFiles.Where(f => f.Kind == FileKind.Video))

                VideoFiles.Add(video);
            // The field already holds "mp4", so this assignment raises nothing and does not
            // rebuild the bitrate list; the explicit call on the next line is what fills
            // BitrateOptions.
            SelectedFormat = "mp4";
            RebuildBitrateOptions();
            OnPropertyChanged(nameof(HasVideoFiles));
            // The command starts the conversion without awaiting it; ConvertVideosAsync shows its
            // own messages for errors.
            ConvertCommand = new RelayCommand(
     o => _ = ConvertVideosAsync(),
     o => VideoFiles.Any()
 );

            // Asks for confirmation first. Cancelling only signals the token, and
            // ConvertVideosAsync turns the resulting OperationCanceledException into an aborted
            // run.
            CancelCommand = new RelayCommand(o =>
            {
                var result = MessageBox.Show("Do you want to cancel video conversion?",
                    "Confirm Cancel", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    _cts?.Cancel();
                }
            });
        }

        /// <summary>
        /// Uses the desktop as the destination when the caller gives none.
        /// </summary>
        public ViewPageViewModel(List<PstFile> selectedFiles, Dictionary<string, bool> dictForFolderSelection)
            : this(selectedFiles, dictForFolderSelection, Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
        {
        }

        public string DestinationPath
        {
            get => _destinationPath;
            // Raises the change on every set, even when the value is the same.
            set { _destinationPath = value; OnPropertyChanged(nameof(DestinationPath)); }
        }

        /// <summary>
        /// Replaces every BitrateOptions item with fresh ones for SelectedFormat, keeping the
        /// previous choice when the new format still offers it.
        /// </summary>
        private void RebuildBitrateOptions()
        {
            BitrateOptions.Clear();
            var fmtBitrates = GetSupportedBitrates(SelectedFormat);
            // With no bitrates the list stays empty and SelectedBitrate keeps its old value, which
            // is still what ConvertAsync receives.
            if (fmtBitrates.Count == 0)
            {
                OnPropertyChanged(nameof(ShowBitrateSettings));
                return;
            }

            var options = new List<string> { "Auto" };
            options.AddRange(fmtBitrates);

            // Example: if "320 Kbps" was chosen for "mp3" and the format switches to "m4a", whose
            // list stops at "256 Kbps", the choice resets to "Auto".
            string previouslySelected = options.Contains(SelectedBitrate) ? SelectedBitrate : "Auto";

            foreach (var val in options)
            {
                var item = new BitrateItem
                {
                    Value = val,
                    IsSelected = (val == previouslySelected)
                };
                // Each handler captures its own item. When a tile is chosen, every other selected
                // tile is cleared and SelectedBitrate takes that tile's value.
                item.OnSelected = (string selectedValue) =>
                {
                    SelectedBitrate = selectedValue;
                    foreach (var bitem in BitrateOptions)
                    {
                        if (bitem != item && bitem.IsSelected)
                        {
                            bitem.IsSelected = false; // Deselect others for UI consistency
                        }
                    }
                };
                BitrateOptions.Add(item);
            }

            // Set selected property back in case the previous option was removed
            SelectedBitrate = previouslySelected;
            OnPropertyChanged(nameof(ShowBitrateSettings));
        }

        /// <summary>
        /// Lowercases the format, so "MP3" and "mp3" match, and a null format throws at ToLower.
        /// Formats grouped under one return share its list; for example "mp4" gives six rates, and
        /// RebuildBitrateOptions adds "Auto" to make seven tiles.
        /// </summary>
        public List<string> GetSupportedBitrates(string format)
        {
            switch (format.ToLower())
            {
                // Audio exact formats
                case "mp3": return new() { "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps", "320 Kbps" };
                case "ac3": return new() { "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps", "320 Kbps", "448 Kbps", "512 Kbps", "640 Kbps" };
                case "dts": return new() { "384 Kbps", "512 Kbps", "768 Kbps", "1024 Kbps", "1536 Kbps" };
                case "ogg":
                case "webm":
                case "opus": return new() { "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps", "320 Kbps", "510 Kbps" };
                case "mpg":
                case "mts":
                case "m2t":
                case "m2v":
                case "m1v":
                case "mpeg":
                case "m2ts":
                case "ts":
                case "tp": return new() { "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps", "320 Kbps", "384 Kbps", "512 Kbps" };
                case "mp2": return new() { "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps", "320 Kbps", "384 Kbps" };
                case "mp4":
                case "aac":
                case "m4b":
                case "mov":
                case "mkv": return new() { "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps", "320 Kbps", "512 Kbps" };
                case "m4a": return new() { "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps" };

                // Audio VBR or Fixed properties
                case "wav":
                case "mka":
                case "aif":
                case "drc":
                case "flac":
                case "aiff":
                case "dv":
                    // An empty list here hides the bitrate tiles and makes RebuildBitrateOptions
                    // return early.
                    return new();

                // Media Source Formats (unlikely audio outputs, but supported)
                case "wtv":
                case "3gp":
                case "3g2":
                case "m4r":
                case "swf":
                case "amr":
                    return new();
                // Any format not named above, such as "wmv" or "avi", gets three default rates.
                default: return new() { "96 Kbps","128 Kbps", "192 Kbps" };
            }
        }
        /// <summary>
        /// Rebuilds Nodes from scratch. A PST that fails to open is logged and left out, while the
        /// others are still added.
        /// </summary>
        private void LoadSelectedFilesInTreeView()
        {
            try
            {
                Nodes.Clear();

                // Build a flat list of selected video files from the left panel
                var root = new SourceNode
                {
                    Name = "Root",
                    IsSelected = true,
                    ShowCount = false,
                    IconPath = "/assets/root.png",
                    IsExpanded = true
                };

                foreach (var video in _selectedFiles.Where(f => f.Kind == FileKind.Video))
                {
                    // Video files missing on disk get no node, so they cannot be checked for
                    // conversion.
                    if (!File.Exists(video.Path)) continue;

                    var node = new SourceNode
                    {
                        Name = video.FileName,
                        Path = video.Path,
                        IsSelected = true,
                        IconPath = "/assets/Video 1.png",
                        IsExpanded = false
                    };
                    root.Children.Add(node);
                }

                // The video root is added even when it has no children.
                Nodes.Add(root);

                // Each selected PST gets a root node named after the file, holding its store's folders.
                foreach (var pst in _selectedFiles.Where(f => f.Kind == FileKind.Pst))
                {
                    try
                    {
                        // The store is disposed when this block ends, after its folder nodes have
                        // been built.
                        using (var storage = PersonalStorage.FromFile(pst.Path))
                        {
                            var pstNode = new SourceNode
                            {
                                Name = pst.FileName,
                                IsSelected = true,
                                ShowCount = false,
                                IconPath = GetFolderIconPath(null),
                                IsExpanded = true
                            };
                            // Folder paths start from the PST file path, so the same folder name
                            // in two PSTs gives different keys.
                            AddFolderNodes(pstNode, storage.RootFolder, pst.Path);
                            Nodes.Add(pstNode);
                        }
                    }
                    catch (Exception ex) { CLogger.GetObject().WriteLog(pst.Path + ": " + ex.Message, 600, "LoadSelectedFilesInTreeView"); }
                }
            }
            catch (Exception ex) { CLogger.GetObject().WriteLog(ex.Message, 600, "LoadSelectedFilesInTreeView"); }
        }

        /// <summary>
        /// Adds a node for each wanted subfolder, at every depth. FolderPath is the PST file path
        /// then each folder name, joined with '\'; ItemCount is the folder's own items only, since
        /// CompressViewModel adds up every selected node.
        /// </summary>
        private void AddFolderNodes(SourceNode parent, FolderInfo folder, string folderPath)
        {
            // GetSafeSubFolders yields nothing for a folder whose subfolders cannot be read, so a
            // damaged branch ends the recursion there instead of failing the whole tree.
            foreach (FolderInfo sub in GetSafeSubFolders(folder))
            {
                if (IsUnwantedFolder(sub.DisplayName))
                    continue;

                // Example: folder "Projects" under "Inbox" in "D:\mail.pst" gets FolderPath
                // "D:\mail.pst\Inbox\Projects".
                var node = new SourceNode
                {
                    Name = sub.DisplayName,
                    FolderPath = folderPath + "\\" + sub.DisplayName,
                    FolderInfo = sub,
                    ItemCount = GetFolderOwnItemCount(sub),
                    IconPath = GetFolderIconPath(sub.DisplayName),
                    IsSelected = true,
                    ShowCount = true
                };
                // The subtree is filled before the node is attached, so children appear in store
                // order under each parent.
                AddFolderNodes(node, sub, node.FolderPath);
                parent.Children.Add(node);
            }
        }
        /// <summary>
        /// Picks an icon by the first keyword the lowercased name contains, so the order of checks
        /// matters: "Sent Mail" matches "sent" before "mail", and "Deleted Items" matches
        /// "deleted". A null or blank name, as passed for PST nodes, gives the root icon.
        /// </summary>
        private string GetFolderIconPath(string folderName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folderName))
                    return "/Assets/root.png";

                string lowerName = folderName.Trim().ToLower();

                if (lowerName.Contains("deleted")) return "/Assets/delete.png";
                // Junk folders share the plain folder icon.
                if (lowerName.Contains("junk")) return "/Assets/folder.png";
                if (lowerName.Contains("inbox")) return "/Assets/inbox.png";
                if (lowerName.Contains("sent")) return "/Assets/sent.png";
                if (lowerName.Contains("calendar")) return "/Assets/calendar.png";
                if (lowerName.Contains("contact")) return "/Assets/contacts.png";
                if (lowerName.Contains("task")) return "/Assets/task.png";
                if (lowerName.Contains("mail")) return "/Assets/mail.png";
                if (lowerName.Contains("note")) return "/Assets/notes.png";
                return "/Assets/root.png";
            }
            catch (Exception ex) { CLogger.GetObject().WriteLog(ex.Message, 628, "GetFolderIconPath"); return "/Assets/root.png"; }
        }
        /// <summary>
        /// Blank names count as unwanted, so unnamed folders never appear. Otherwise the name is
        /// trimmed and matched against UnwantedFolders without regard to case, so " views " is
        /// skipped.
        /// </summary>
        private bool IsUnwantedFolder(string folderName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folderName))
                    return true;

                return UnwantedFolders.Contains(folderName.Trim());
            }
            catch (Exception ex) { CLogger.GetObject().WriteLog(ex.Message, 644, "IsUnwantedFolder"); return false; }
        }
        /// <summary>
        /// Returns only the folder's own item count, or 0 when reading it throws.
        /// </summary>
        private int GetFolderOwnItemCount(FolderInfo folder)
        {
            try
            {

                return folder.ContentCount;
            }
            catch (Exception ex) { CLogger.GetObject().WriteLog(ex.Message, 657, "GetFolderOwnItemCount"); return 0; }
        }
        /// <summary>
        /// Adds the folder's own count to the totals of all its wanted subfolders, recursively. An
        /// unreadable count adds 0, but its subfolders are still visited. Example: Inbox with 10
        /// items, subfolder Projects with 5 and subfolder Views with 3 gives 15, because Views is
        /// skipped.
        /// </summary>
        private int GetFolderTotalItemCount(FolderInfo folder)
        {
            if (folder == null)
                return 0;

            int total = 0;

            try
            {
                total = folder.ContentCount;
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog("Unable to read count: " + ex.Message, 675, "GetFolderTotalItemCount");
            }

            foreach (var sub in GetSafeSubFolders(folder))
            {
                if (IsUnwantedFolder(sub.DisplayName))
                    continue;

                total += GetFolderTotalItemCount(sub);
            }

            return total;
        }
        /// <summary>
        /// Sets the given path and every descendant path to the same value in
        /// _dictForFolderSelection. Child keys are the parent path plus '\' plus the child's name,
        /// the same shape AddFolderNodes uses for FolderPath.
        /// </summary>
        private void UpdateChildSelectionInDictionary(
    SourceNode node,
    bool isSelected,
    string currentFolderPath)
        {
            try
            {
                if (node == null)
                    return;

                _dictForFolderSelection[currentFolderPath] = isSelected;

                foreach (var child in node.Children)
                {
                    if (child == null)
                        continue;

                    // Prefers the store's display name, and falls back to the node name when the
                    // node has no FolderInfo.
                    string childName = child.FolderInfo?.DisplayName ?? child.Name;

                    // A child with a blank name is skipped with its whole subtree, since no key
                    // can be built for it.
                    if (string.IsNullOrWhiteSpace(childName))
                        continue;

                    string childPath = currentFolderPath + "\\" + childName;

                    _dictForFolderSelection[childPath] = isSelected;

                    UpdateChildSelectionInDictionary(
                        child,
                        isSelected,
                        childPath
                    );
                }
            }
            catch (Exception ex) { CLogger.GetObject().WriteLog(ex.Message, 717, "UpdateChildSelectionInDictionary"); }
        }

        /// <summary>
        /// The attachment and empty-folder flags below are plain notifying properties. Nothing here
        /// makes them exclusive, and NextCommand passes all six to SummaryViewModel.
        /// </summary>
        public bool IsRemoveAttachments
        {
            get => _isRemoveAttachments;
            set
            {
                SetProperty(ref _isRemoveAttachments, value);
            }
        }
        public bool IsRemoveAndSaveAttachments
        {
            get => _isRemoveAndSaveAttachments;
            set
            {
                SetProperty(ref _isRemoveAndSaveAttachments, value);
            }
        }
        public bool IsCompressAttachments
        {
            get => _isCompressAttachments;
            set
            {
                SetProperty(ref _isCompressAttachments, value);
            }
        }
        public bool IsRemoveAndCompressAttachments
        {
            get => _isRemoveAndCompressAttachments;
            set
            {
                SetProperty(ref _isRemoveAndCompressAttachments, value);
            }
        }
        public bool EmptyDeletedItemsFolder
        {
            get => _emptyDeletedItemsFolder;
            set
            {
                SetProperty(ref _emptyDeletedItemsFolder, value);
            }
        }
        public bool EmptyJunkItemsFolder
        {
            get => _emptyJunkItemsFolder;
            set
            {
                SetProperty(ref _emptyJunkItemsFolder, value);
            }
        }
        /// <summary>
        /// Returns true for a blank path, or for the Windows directory, the system directory or
        /// anything under either. Paths are compared without regard to case after trailing
        /// separators are trimmed.
        /// </summary>
        private bool IsInvalidDestinationPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return true;

            string fullPath = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToLowerInvariant();
            string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToLowerInvariant();
            string systemPath = Environment.SystemDirectory
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToLowerInvariant();

            // The backslash in the prefix test keeps sibling names from matching:
            // "C:\Windows\Temp" is refused but "C:\WindowsData" is not.
            return fullPath == windowsPath ||
                   fullPath.StartsWith(windowsPath + "\\") ||
                   fullPath == systemPath ||
                   fullPath.StartsWith(systemPath + "\\");
        }
        /// <summary>
        /// Iterator that yields a folder's non-null subfolders. It yields nothing when the folder
        /// is null or when its subfolder flag or list cannot be read; a failure to read the list is
        /// logged with the folder's name and entry id.
        /// </summary>
        private IEnumerable<FolderInfo> GetSafeSubFolders(FolderInfo folder)
        {
            if (folder == null)
                yield break;

            FolderInfoCollection subFolders = null;
            try
            {
                if (!folder.HasSubFolders)
                    yield break;
            }
            catch
            {
                yield break;
            }

            try
            {
                subFolders = folder.GetSubFolders();
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog($"Failed folder: {folder.DisplayName} | EntryId: {folder.EntryIdString} | {ex}",
                    808, "GetSafeSubFolders");
                yield break;
            }

            if (subFolders == null)
                yield break;

            // Enumeration runs outside the try blocks, so an error while walking the collection
            // reaches the caller.
            foreach (FolderInfo sub in subFolders)
            {
                if (sub != null)
                    yield return sub;
            }
        }
        /// <summary>
        /// Cancels the running batch without asking, unlike CancelCommand.
        /// </summary>
        public void CancelConversion()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Appends " (n)" from 1 upward until a free name is found: if "clip.mp4" and "clip
        /// (1).mp4" exist, "clip (2).mp4" is returned.
        /// </summary>
        private string GetUniqueOutputPath(string outputPath)
        {
            if (!File.Exists(outputPath))
                return outputPath;

            string dir = Path.GetDirectoryName(outputPath);
            string name = Path.GetFileNameWithoutExtension(outputPath);
            string ext = Path.GetExtension(outputPath);
            int counter = 1;

            while (true)
            {
                string candidate = Path.Combine(dir, $"{name} ({counter}){ext}");
                if (!File.Exists(candidate)) return candidate;
                counter++;
            }
        }
        /// <summary>
        /// Runs one batch: it validates the input, applies the demo and license rules, shows the
        /// result page, then converts each checked video in VideoFiles order and records its status
        /// as it goes.
        /// </summary>
        private async Task ConvertVideosAsync()
        {
            bool aborted = false;
            // Created before any early return, so CancelCommand always has a token source for this
            // run.
            _cts = new CancellationTokenSource();

            if (!VideoFiles.Any())
            {
                MessageBox.Show("No video files selected.");
                return;
            }

            if (string.IsNullOrWhiteSpace(SelectedFormat))
            {
                MessageBox.Show("Please select an output format.",
                    "NorbeFen",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            // Check if this machine is on the free demo tier.
            // Only show demo dialog for true demo users — not for new licenses with limits.
            bool isDemo = IsDemoVersion();
            // Declining the demo notice ends the run before the result page is shown.
            if (isDemo)
            {
                var answer = MessageBox.Show(
                    "Due to limitation of the demo version, output file will run for 15 seconds only." +
                    "\n\nTo remove these limitations please buy the Professional Version.",
                    "NorbeFen",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);
                if (answer != MessageBoxResult.OK) return;
            }

            // Show conversion monitoring page
            var resultVM = new VideoResultViewModel(new List<ConversionResult>());
            // The result page is shown before the checked-file test, so an empty selection
            // switches back to this page below.
            MainViewModel.Instance.CurrentView = resultVM;

            // Takes the Path of each checked direct child of every root node. Video nodes sit at
            // that level, and a video is converted only if its path is in this set.
            var checkedPaths = Nodes
                .SelectMany(root => root.Children)
                .Where(node => node.IsSelected)
                .Select(node => node.Path)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            if (checkedPaths.Count == 0)
            {
                MessageBox.Show("No files selected for conversion. Please check at least one file.");
                MainViewModel.Instance.CurrentView = this;
                return;
            }

            var licenseController = new LicenseApi.LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
            // Quota tracking applies only to non-demo users whom IsNewLicenseWithLimit reports as
            // limited.
            bool isNewLicenseWithLimit = !isDemo && IsNewLicenseWithLimit();

            try
            {
                foreach (var video in VideoFiles)
                {
                    if (video == null || string.IsNullOrWhiteSpace(video.Path)) continue;
                    if (!checkedPaths.Contains(video.Path)) continue;

                    // License consumption also only applies to new license users
                    if (!CheckedLicenseFiles.Contains(video.Path))
                    {
                        // Each path goes through this step once per view model; after that, later
                        // runs skip straight to conversion.
                        string itemId = GetLicenseItemId(video);

                        string result = string.Empty;
                        LicenseApi.ItemStatus isValidLicense = LicenseApi.ItemStatus.Valid;

                        if (isNewLicenseWithLimit)
                        {
                            // This preset message is shown if the license call does not replace it
                            // through the ref parameter.
                            result = "Your video conversion limit has been reached. Please upgrade your license to continue using this feature.";

                            isValidLicense = licenseController.GetItemStatusOnAddItem(
                                CToolDetails.ModuleId,
                                CToolDetails.ModuleName,
                                itemId,
                                ref result);

                            CLogger.GetObject().WriteLog(
                                $"License check for '{video.FileName}' (id={itemId}): Status={isValidLicense}, Message='{result}'",
                                935, "ConvertVideosAsync");

                            // Reaching the limit stops the whole batch, not just this file.
                            // Results so far still get the summary message, because the run is not
                            // marked aborted.
                            if (isValidLicense == LicenseApi.ItemStatus.LimitExceeded)
                            {
                                MessageBox.Show(result,
                                    CToolDetails.ToolTitle ?? "NorbeFen",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                                break;
                            }
                        }
                        else
                        {
                            CLogger.GetObject().WriteLog(
                                $"Bypassing license quota check for '{video.FileName}' (Unlimited User).",
                                951, "ConvertVideosAsync");
                        }

                        // Recorded for both counted and uncounted users, so a file already seen in
                        // this view model is not checked again.
                        CheckedLicenseFiles.Add(video.Path);
                    }

                    // The source format comes from the file's extension, for example "clip.mkv"
                    // gives "MKV".
                    string sourceFormat = Path.GetExtension(video.Path)?.TrimStart('.') ?? "UNKNOWN";
                    string videoFileName = video.FileName ?? "UnknownVideo";

                    var conversionResult = new ConversionResult
                    {
                        FileName = videoFileName,
                        FilePath = video.Path,
                        Status = "Processing",
                        Progress = 0,
                        SourcePath = video.Path,
                        SourceFormat = sourceFormat.ToUpperInvariant(),
                        TargetFormat = SelectedFormat.ToUpperInvariant()
                    };
                    resultVM.Results.Add(conversionResult);

                    // Progress reports from the converter are written into this file's result
                    // entry.
                    var progress = new Progress<int>(value =>
                    {
                        conversionResult.Progress = value;
                    });

                    // The output name is the source file name with its extension replaced by the
                    // selected format, for example "clip.mkv" with "mp3" gives "clip.mp3".
                    string finalOutputName = Path.GetFileNameWithoutExtension(videoFileName) + "." + (SelectedFormat ?? "mp4");
                    string outputPath = string.IsNullOrWhiteSpace(DestinationPath)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), finalOutputName)
                        : Path.Combine(DestinationPath, finalOutputName);

                    // Picks a numbered name so an existing file is not overwritten.
                    outputPath = GetUniqueOutputPath(outputPath);

                    bool usingTempFolder = false;
                    string convertTargetPath = outputPath;

                    conversionResult.DestinationPath = convertTargetPath;

                    // In audio mode, a source without an audio stream is marked Failed and
                    // skipped. If the inspection itself throws, the error is logged and conversion
                    // is still attempted.
                    if (IsAudioSelected)
                    {
                        try
                        {
                            var mediaInfo = await FFmpeg.GetMediaInfo(video.Path);
                            bool hasAudioTrack = mediaInfo.AudioStreams.Any();

                            if (!hasAudioTrack)
                            {
                                conversionResult.Status = "Failed";
                                conversionResult.Progress = 0;
                                CLogger.GetObject().WriteLog(
                                    $"{videoFileName}: No audio track found, cannot extract audio.",
                                    1004, "ConvertVideosAsync");
                                continue;
                            }
                        }
                        catch (Exception ffEx)
                        {
                            CLogger.GetObject().WriteLog(
                                $"{videoFileName}: Failed to inspect media info: {ffEx.Message}",
                                1011, "ConvertVideosAsync");
                        }
                    }

                    try
                    {
                        // Receives every setting whatever the mode; isDemo tells the converter to
                        // apply the demo limit to the output.
                        await _videoConverter.ConvertAsync(
                            video.Path,
                            convertTargetPath,
                            SelectedResolution,
                            SelectedBitrate,
                            SelectedDvStandard,
                            isDemo,
                            Selected3gpResolution,
                            progress,
                            _cts.Token);

                        if (usingTempFolder)
                        {
                            File.Delete(outputPath);
                            File.Move(convertTargetPath, outputPath);
                        }

                        conversionResult.Status = "Success";
                        conversionResult.Progress = 100;

                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation marks only the current file and stops the loop; the
                        // completion message and close mode below are then skipped.
                        conversionResult.Status = "Aborted by User";
                        conversionResult.Progress = 0;
                        aborted = true;
                        break;
                    }
                    catch (Exception exConv)
                    {
                        if (usingTempFolder && File.Exists(convertTargetPath))
                        {
                            File.Delete(convertTargetPath);
                        }

                        // Any other failure is logged with the full exception and the file is
                        // marked Failed, then the loop moves on to the next file.
                        CLogger.GetObject().WriteLog(
                            $"Conversion failed for {videoFileName}: {exConv}",
                            1051, "ConvertVideosAsync");

                        conversionResult.Status = "Failed";
                        conversionResult.Progress = 0;
                    }
                }

                // Switch to Close mode and show summary
                if (!aborted)
                {
                    // Counts only "Success" and "Failed" entries, while totalConvert counts every
                    // entry added in this run.
                    int successCount = resultVM.Results.Count(r => r.Status == "Success");
                    int failedCount = resultVM.Results.Count(r => r.Status == "Failed");
                    int totalConvert = resultVM.Results.Count;
                    string convertMsg;
                    if (failedCount == 0)
                        convertMsg = $"Conversion completed successfully. {successCount} of {totalConvert} file(s) converted.";
                    else
                        convertMsg = $"Conversion completed with issues. {successCount} succeeded, {failedCount} failed out of {totalConvert}.";
                    MessageBox.Show(convertMsg, CToolDetails.ToolTitle,
                        MessageBoxButton.OK,
                        failedCount == 0 ? MessageBoxImage.Information : MessageBoxImage.Warning);
                    // Moves the result page out of its monitoring state once the summary has been
                    // acknowledged.
                    resultVM.SwitchToCloseMode();
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-file handlers end the run with a message and leave the
                // result page as it is.
                MessageBox.Show("An unexpected error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Tells whether conversions are counted against a quota. A non-professional status, or a
        /// registry key that holds a "TotalItems" value, gives true; a missing key, a missing value
        /// or any exception gives false, meaning no quota.
        /// </summary>
        private bool IsNewLicenseWithLimit()
        {
            try
            {
                var licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                var status = licenseController.GetLicenceStatus(15);

                if (status != ToolVersion.ProFessional)
                {
                    // Demo users are subject to standard trial limits
                    return true; 
                }

                // A missing short name falls back to "SVC". It is uppercased and joined with the
                // module id to form the last part of the registry path under the current user.
                string shortName = licenseController.GetShotName(CToolDetails.ModuleName)?.ToUpperInvariant() ?? "SVC";
                string sku = "70853DA720B04569A54E" + CToolDetails.ToolId.ToString();
                string regPath = $@"Software\{sku}\{shortName}{CToolDetails.ModuleId}";

                // The key is opened read-only and disposed after the two checks.
                using (var historyKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath))
                {
                    if (historyKey == null)
                    {
                        CLogger.GetObject().WriteLog(
                            "Legacy Professional User: 'License History\\SVC47' folder not found. Granting UNLIMITED conversions.",
                            1115, "IsNewLicenseWithLimit");
                        return false;
                    }

                    // Only the presence of the value is tested; its content is not read.
                    if (historyKey.GetValue("TotalItems") == null)
                    {
                        CLogger.GetObject().WriteLog(
                            "Legacy Professional User: 'TotalItems' value missing. Granting UNLIMITED conversions.",
                            1123, "IsNewLicenseWithLimit");
                        return false;
                    }
                }

                CLogger.GetObject().WriteLog(
                    "New Professional User: 'License History\\SVC47' detected with quota. Applying limits.",
                    1129, "IsNewLicenseWithLimit");
                return true;
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog("License limit check error: " + ex.Message, 1134, "IsNewLicenseWithLimit");
                // On error, conversions are not counted against a quota.
                return false;
            }
        }

        /// <summary>
        /// Demo mode applies when the license status is not professional, when the professional
        /// module has expired, or when either check throws.
        /// </summary>
        private bool IsDemoVersion()
        {
            try
            {
                var licenseController = new LicenseApi.LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                var status = licenseController.GetLicenceStatus(15);

                // If not Professional (Trial, NotAvailable, NotRegistered) → enforce Demo
                if (status != ToolVersion.ProFessional)
                    return true;

                // Check ModuleStatus — true expiry check
                // If Pro version but module subscription has expired
                var moduleStatus = licenseController.GetModuleStatus(
                    CToolDetails.ModuleId,
                    CToolDetails.ModuleName);

                // Any module status other than Expired counts as a full license.
                if (moduleStatus == ModuleStatus.Expired)
                {
                    CLogger.GetObject().WriteLog(
                        "Professional license expired. Switching to demo mode.",
                        1160, "IsDemoVersion");
                    CLogger.GetObject().WriteLog(
                        $"Status={status}, ModuleStatus={moduleStatus}",
                        1162, "IsDemoVersion");
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // The error is logged, and the user is then treated as a demo user.
                CLogger.GetObject().WriteLog(
                    "IsDemoVersion check error: " + ex.Message,
                    1172, "IsDemoVersion");
                return true; // Safe fallback to demo
            }
        }

    }
}
