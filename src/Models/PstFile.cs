using PSTCompress.Core;

namespace PSTCompress.Models
{
    /// <summary>
    /// One file in the home list, a PST or a media file; Size and ModificationDate are display text.
    /// </summary>
    public class PstFile : ViewModelBase
    {
        private bool _isSelected;

        public string Path { get; set; }
        public string FileName { get; set; }
        public string Size { get; set; }
        public string ModificationDate { get; set; }
        public FileKind Kind { get; set; }
        public bool IsPasswordProtected { get; set; }

        /// <summary>
        /// The password the store accepted, kept for a protected PST.
        /// </summary>
        public string Password { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
