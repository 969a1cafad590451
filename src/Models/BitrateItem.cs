using PSTCompress.Core;
using System;

namespace PSTCompress.Models
{
    /// <summary>
    /// One audio bitrate choice; selecting it calls OnSelected with its Value.
    /// </summary>
    public class BitrateItem : ViewModelBase
    {
        private bool _isSelected;

        public string Value { get; set; }
        public Action<string> OnSelected { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (SetProperty(ref _isSelected, value) && value)
                {
                    OnSelected?.Invoke(Value);
                }
            }
        }
    }
}
