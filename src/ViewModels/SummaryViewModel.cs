/*
 * Collects the filter choices for a compression run, checks them, and then hands them on to a new
 * CompressViewModel together with the settings this object was built with. Those settings are item
 * types, date ranges, attachment size and type conditions, and duplicate handling. The constructor
 * stores the choices made on the earlier step unchanged and wires the commands. Commands open
 * dialogs that add or remove date ranges, or edit duplicate-field categories through one
 * FieldCategoryViewModel owned by this object. Nothing moves forward until every enabled condition
 * passes validation; Back simply swaps the current view on the shared MainViewModel.
 */
using PSTCompress.Core;
using PSTCompress.Models;
using PSTCompress.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace PSTCompress.ViewModels
{
    public class SummaryViewModel : ViewModelBase
    {
   
   

        public RelayCommand SpecifyCategoryCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand CompressCommand { get; set; }
        public RelayCommand AddDateRangeCommand { get; set; }
        public RelayCommand RemoveDateRangeCommand { get; set; }
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
        /// <summary>
        /// A single instance lives as long as this view model, so choices made in the category
        /// dialog remain when it is reopened, and its SelectedDuplicateFields can be picked up by
        /// the constructor.
        /// </summary>
        private readonly FieldCategoryViewModel _fieldCategoryViewModel = new FieldCategoryViewModel();
        private void OpenSpecifyCategoryWindow(object obj)
        {
            var categoryWindow = new CategoryFieldWindow
            {
                DataContext = _fieldCategoryViewModel
            };
            // ShowDialog blocks until the window closes and its result is ignored; the choices are
            // read later from the shared view model rather than from the dialog.
            categoryWindow.ShowDialog();
        }
    
        /// <summary>
        /// Sums ItemCount over the selected nodes of a subtree. A node adds its own count only when
        /// selected, but its children are visited either way, so an unselected root with selected
        /// children of 10 and 5 gives 15. Each recursive call has its own try, so an exception logs
        /// and makes only that subtree count as 0.
        /// </summary>
        private int CountItems(SourceNode node)
        {
   
            try
            {

                int total = 0;

                if (node.IsSelected)
                {
                    total += node.ItemCount;
                }

                foreach (var child in node.Children)
                {
                    total += CountItems(child);
                }

                return total;
            }
            catch (Exception ex)
            {
                loggers.CLogger.GetObject().WriteLog(ex.Message, 77, "CountItems");
                return 0;
            }
        }
        /// <summary>
        /// Plain holder for one date range; the whole list is passed on to CompressViewModel as a
        /// List.
        /// </summary>
        public class DateRangeModel
        {
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
        }


        public ObservableCollection<DateRangeModel> DateRanges { get; set; }
            = new ObservableCollection<DateRangeModel>();

        public DateRangeModel SelectedDateRange
        {
            get => _selectedDateRange;
            set
            {
                _selectedDateRange = value;
                OnPropertyChanged(nameof(SelectedDateRange));
            }
        }

        /// <summary>
        /// A range is added only when the dialog returns true and the start is not after the end;
        /// equal start and end dates are accepted, and overlapping or repeated ranges are not
        /// checked.
        /// </summary>
        private void AddDateRange()
        {
            var dialog = new Views.DateRangeDialog();

            if (dialog.ShowDialog() == true)
            {
                if (dialog.StartDate > dialog.EndDate)
                {
                    MessageBox.Show(
                        "Start Date cannot be greater than End Date.",
                        "Solrevo OST/PST Duplicate Remover",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    return;
                }

                DateRanges.Add(new DateRangeModel
                {
                    StartDate = dialog.StartDate,
                    EndDate = dialog.EndDate
                });
            }
        }

        private void RemoveDateRange()
        {
            if (SelectedDateRange == null)
            {
                MessageBox.Show(
                    "Please select a date range to remove.",
                    PSTCompress.ToolDetails.CToolDetails.ToolName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                return;
            }

            // Selection is cleared after removal, so pressing remove again without choosing a row
            // shows the prompt instead of acting on the removed item.
            DateRanges.Remove(SelectedDateRange);
            SelectedDateRange = null;
        }
        private bool _isFileSizeChecked;
        public bool IsFileSizeChecked
        {
            get => _isFileSizeChecked;
            set => SetProperty(ref _isFileSizeChecked, value);
        }
        private bool _isFileTypeChecked;
        public bool IsFileTypeChecked
        {
            get => _isFileTypeChecked;
            set => SetProperty(ref _isFileTypeChecked, value);
        }
        private bool _isSkipDuplicateItems;
        public bool IsSkipDuplicateItems
        {
            get => _isSkipDuplicateItems;
            set => SetProperty(ref _isSkipDuplicateItems, value);
        }

        /// <summary>
        /// All five item types start enabled; CompressCommand refuses to continue if every one of
        /// them has been turned off.
        /// </summary>
        private bool _isMailChecked = true;
        public bool IsMailChecked
        {
            get => _isMailChecked;
            set => SetProperty(ref _isMailChecked, value);
        }

        private bool _isCalendarChecked = true;
        public bool IsCalendarChecked
        {
            get => _isCalendarChecked;
            set => SetProperty(ref _isCalendarChecked, value);
        }

        private bool _isContactChecked = true;
        public bool IsContactChecked
        {
            get => _isContactChecked;
            set => SetProperty(ref _isContactChecked, value);
        }

        private bool _isTaskChecked = true;
        public bool IsTaskChecked
        {
            get => _isTaskChecked;
            set => SetProperty(ref _isTaskChecked, value);
        }

        private bool _isJournalChecked = true;
        public bool IsJournalChecked
        {
            get => _isJournalChecked;
            set => SetProperty(ref _isJournalChecked, value);
        }

        /// <summary>
        /// These condition flags and the values below raise no change notification, so the view
        /// only reads them. Validation requires at least one size condition when the size filter is
        /// on; both being true is not rejected.
        /// </summary>
        public bool IsMoreThanChecked { get; set; }

        public bool IsUpToChecked { get; set; } = true;

        /// <summary>
        /// Read together with FileSizeUnit (default "MB"); the value must be greater than 0 only
        /// when IsFileSizeChecked is true.
        /// </summary>
        public double FileSizeValue { get; set; } = 1;

        private string _fileSizeUnit = "MB";
        public string FileSizeUnit
        {
            get => _fileSizeUnit;
            set => SetProperty(ref _fileSizeUnit, value);
        }

        public bool IsIncludeFileTypeChecked { get; set; } = true;

        public bool IsExcludeFileTypeChecked { get; set; }

        /// <summary>
        /// Free text passed through unparsed; it must contain a non-whitespace character only when
        /// the file type filter is enabled.
        /// </summary>
        public string FileTypes { get; set; } = "";
        public bool RemoveRepliedMailText { get; set; }
        /// <summary>
        /// Choices from the previous step, kept as given and forwarded unchanged to
        /// CompressViewModel.
        /// </summary>
        private List<PstFile> _selectedFiles;
        private ObservableCollection<SourceNode> _nodes;
        private string _destinationPath;
        private bool _isRemoveAttachments;
        private bool _isRemoveAndSaveAttachments;
        private bool _isCompressAttachments;
        private bool _isRemoveAndCompressAttachments;
        private bool _emptyDeletedItemsFolder;
        private bool _emptyJunkItemsFolder;
        private DateRangeModel _selectedDateRange;
         Dictionary<string, List<string>> selectedDuplicateFields;
    
        private string _status = "Ready to Start";
        public SummaryViewModel(List<PstFile> selectedFiles, ObservableCollection<SourceNode> nodes, string destinationPath, bool isRemoveAttachments, bool isRemoveAndSaveAttachments
            , bool isCompressAttachments, bool isRemoveAndCompressAttachments, bool emptyDeletedItemsFolder, bool emptyJunkItemsFolder)
        {
            _selectedFiles = selectedFiles;
            _nodes = nodes;
            _destinationPath = destinationPath;
            _isRemoveAttachments = isRemoveAttachments;
            _isRemoveAndSaveAttachments = isRemoveAndSaveAttachments;
            _isCompressAttachments = isCompressAttachments;
            _isRemoveAndCompressAttachments = isRemoveAndCompressAttachments;
           
            _emptyDeletedItemsFolder = emptyDeletedItemsFolder;
            _emptyJunkItemsFolder = emptyJunkItemsFolder;

            // Back makes the ViewPage object held by MainViewModel the current view, and no
            // validation runs first.
            BackCommand = new RelayCommand(o =>
            {

              
                MainViewModel.Instance.CurrentView = MainViewModel.Instance.ViewPage;

            });

            // The dictionary reference is read once here. Changes made inside that same dictionary
            // object through the category dialog are still seen when compressing.
            selectedDuplicateFields = _fieldCategoryViewModel.SelectedDuplicateFields;
            CompressCommand = new RelayCommand(o =>
            {

                // Validation runs in a fixed order (item types, then size, then file types). The
                // first failure shows a message and returns, so no view change happens.
                if (!IsMailChecked &&
                    !IsCalendarChecked &&
                    !IsContactChecked &&
                    !IsTaskChecked &&
                    !IsJournalChecked)
                {
                    MessageBox.Show(
                        "Please select at least one item type.",
                        ToolDetails.CToolDetails.ToolName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    return;
                }

                // Size checks apply only when the size filter is on; otherwise FileSizeValue and
                // the conditions are forwarded without checking.
                if (IsFileSizeChecked)
                {
                    if (FileSizeValue <= 0)
                    {
                        MessageBox.Show(
                            "Please enter a valid file size value.",
                            ToolDetails.CToolDetails.ToolName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }

                    if (!IsUpToChecked && !IsMoreThanChecked)
                    {
                        MessageBox.Show(
                            "Please select file size condition.",
                            ToolDetails.CToolDetails.ToolName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }
                }

                // Like the size checks, the file type checks are skipped entirely when the filter
                // is off.
                if (IsFileTypeChecked)
                {
                    if (string.IsNullOrWhiteSpace(FileTypes))
                    {
                        MessageBox.Show(
                            "Please enter at least one file type.",
                            ToolDetails.CToolDetails.ToolName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }

                    if (!IsIncludeFileTypeChecked && !IsExcludeFileTypeChecked)
                    {
                        MessageBox.Show(
                            "Please select file type condition.",
                            ToolDetails.CToolDetails.ToolName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        return;
                    }
                }

                // Arguments are positional and must match the CompressViewModel constructor order
                // exactly. DateRanges.ToList takes a snapshot, so later edits to the bound
                // collection do not reach the run. A null duplicate-field dictionary is replaced
                // by an empty one.
                MainViewModel.Instance.CurrentView = new CompressViewModel(_selectedFiles, _nodes, 
                    _destinationPath,_isRemoveAttachments, _isRemoveAndSaveAttachments, _isCompressAttachments, 
                    _isRemoveAndCompressAttachments,   _emptyDeletedItemsFolder, _emptyJunkItemsFolder,
                    IsMailChecked,
                    IsCalendarChecked,
                    IsContactChecked,
                    IsTaskChecked,
                    IsJournalChecked,
                    DateRanges.ToList(),IsFileSizeChecked,IsUpToChecked,IsMoreThanChecked,FileSizeValue,FileSizeUnit,
                    IsFileTypeChecked,IsIncludeFileTypeChecked,IsExcludeFileTypeChecked,FileTypes, IsSkipDuplicateItems,
                    RemoveRepliedMailText,selectedDuplicateFields ?? new Dictionary<string, List<string>>()
                    );
              
            });

            AddDateRangeCommand = new RelayCommand(o =>
            {

                AddDateRange();

            });

            RemoveDateRangeCommand = new RelayCommand(o =>
            {

                RemoveDateRange();

            });
            // Passed as a method group because OpenSpecifyCategoryWindow already takes the command
            // parameter.
            SpecifyCategoryCommand = new RelayCommand(OpenSpecifyCategoryWindow);
        }
    }
}
