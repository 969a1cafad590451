/*
 * Holds a name and a selection flag; setting the flag calls OnPropertyChanged with the flag's
 * property name.
 */
using PSTCompress.Core;

namespace PSTCompress.ViewModels
{
    public class FieldItem : ViewModelBase
    {
        private bool _isSelected;

        public string Name { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            // Notifies on every set, even when the new value equals the old one.
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}
