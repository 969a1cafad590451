using Aspose.Email.Storage.Pst;
using PSTCompress.Core;
using System.Collections.ObjectModel;

namespace PSTCompress.Models
{
    /// <summary>
    /// A node of the source tree: a root, a media file (Path) or a PST folder (FolderPath, the PST
    /// file path then each folder name joined with '\', and FolderInfo).
    /// </summary>
    public class SourceNode : ViewModelBase
    {
        private bool _isSelected;
        private bool _isExpanded;

        public string Name { get; set; }
        public string Path { get; set; }
        public string FolderPath { get; set; }
        public FolderInfo FolderInfo { get; set; }
        public bool ShowCount { get; set; }
        public string IconPath { get; set; }

        /// <summary>
        /// The folder's own items, not counting its subfolders.
        /// </summary>
        public int ItemCount { get; set; }

        public ObservableCollection<SourceNode> Children { get; } = new ObservableCollection<SourceNode>();

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
