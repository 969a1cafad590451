/*
 * Keeps one file's name, status and its success, failure, attachment and duplicate counts as
 * properties a view can bind to.
 */
using PSTCompress.Core;

namespace PSTCompress.Models
{
    /// <summary>
    /// One row of the compress grid; every value raises PropertyChanged while the run changes it.
    /// </summary>
    public class ProcessedFileInfo : ViewModelBase
    {
        /// <summary>
        /// Change these only through the properties: assigning a field directly skips SetProperty,
        /// so the grid keeps showing the old value.
        /// </summary>
        private string _fileName;
        private int _successCount;
        private int _failCount;
        private int _attachmentCount;
        private int _duplicateItems;
        private string _status;

        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        public int SuccessCount
        {
            get => _successCount;
            // Setting 3 and then 3 again raises one notification, since SetProperty returns early
            // on an equal value.
            set => SetProperty(ref _successCount, value);
        }

        public int FailCount
        {
            get => _failCount;
            set => SetProperty(ref _failCount, value);
        }

        public int AttachmentCount
        {
            get => _attachmentCount;
            set => SetProperty(ref _attachmentCount, value);
        }

        public int DuplicateItems
        {
            get => _duplicateItems;
            set => SetProperty(ref _duplicateItems, value);
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
    }
}
