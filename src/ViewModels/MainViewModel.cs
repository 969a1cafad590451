/*
 * Acts as the application shell. The constructor stores itself in the static Instance so other
 * view models can change the displayed page through CurrentView. Setting CurrentView pushes the
 * previous page onto a stack, and GoBack pops from it without pushing. SetVersionStatus queries
 * the license module and sets the status text, brush and CurrentVersionStatus together.
 */
using LicenseApi;
using PSTCompress.Core;
using PSTCompress.loggers;
using PSTCompress.ToolDetails;
using PSTCompress.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PSTCompress.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until a MainViewModel is constructed; each construction replaces it.
        /// </summary>
        public static MainViewModel? Instance { get; private set; }
        private object _currentView;
        /// <summary>
        /// Pushes only when there was a previous view and the new one is a different reference. The
        /// first assignment of HomePage therefore leaves the history empty, and setting the same
        /// page again adds no duplicate.
        /// </summary>
        public object CurrentView
        {
            get { return _currentView; }
            set
            {
                if (_currentView != null && _currentView != value)
                {
                    _history.Push(_currentView);
                }


                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        private int _currentIndex;
        public RelayCommand NextCommand { get; set; }
        public RelayCommand BackCommand { get; set; }
        public RelayCommand AboutCommand { get; set; }
        /// <summary>
        /// Modal, owned by the main window and kept off the taskbar; the call blocks until the
        /// dialog closes.
        /// </summary>
        private void About(object parameter)
        {
            var win = new aboutus
            {
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false
            };
            win.ShowDialog();
        }


        public string FileType { get; set; }
        public HomeViewModel HomePage { get; private set; }
        public ViewPageViewModel ViewPage { get; set; }
        public SummaryViewModel SummaryPage { get; set; }
        /// <summary>
        /// Holds the view objects themselves, so going back shows the same instance with its state
        /// intact.
        /// </summary>
        private Stack<object> _history = new Stack<object>();
        public MainViewModel()
        {
            // Set first, so that Instance is available to anything created after this point.
            Instance = this;

            HomePage = new HomeViewModel();
            _currentIndex = 0;
            CurrentView = HomePage;
            AboutCommand = new RelayCommand(About,null);
            BackCommand = new RelayCommand(GoBack, null);
        }
        /// <summary>
        /// Writes the backing field and raises the notification by hand, bypassing the setter so
        /// the page being left is not pushed. Example: Home, then View, then Summary; GoBack twice
        /// shows View and then Home. An empty stack does nothing.
        /// </summary>
        public void GoBack(object parameter)
        {
            if (_history.Count > 0)
            {
                _currentView = _history.Pop();
                OnPropertyChanged("CurrentView");
            }
        }
        private string _versionStatusText;
        public string VersionStatusText
        {
            get => _versionStatusText;
            set
            {
                _versionStatusText = value;
                OnPropertyChanged(nameof(VersionStatusText));
            }
        }

        private Brush _versionStatusBrush;
        public Brush VersionStatusBrush
        {
            get => _versionStatusBrush;
            set
            {
                _versionStatusBrush = value;
                OnPropertyChanged(nameof(VersionStatusBrush));
            }
        }

        private ToolVersion _currentVersionStatus;

        public ToolVersion CurrentVersionStatus
        {
            get => _currentVersionStatus;
            private set
            {
                _currentVersionStatus = value;
                OnPropertyChanged(nameof(CurrentVersionStatus));
            }
        }
        /// <summary>
        /// Creates a LicenseController and queries the module on every call. Professional is
        /// reported only when the caller passes Professional and the module is not Expired. An
        /// Expired module wins over any passed value, and every other case falls back to Trial with
        /// red text.
        /// </summary>
        public void SetVersionStatus(ToolVersion toolVersion)
        {
            var c_license = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
            var moduleStatus = c_license.GetModuleStatus(CToolDetails.ModuleId, CToolDetails.ModuleName);

            if (toolVersion == ToolVersion.Professional && moduleStatus != ModuleStatus.Expired)
            {
                CurrentVersionStatus = ToolVersion.Professional;
                VersionStatusText = "You are using Professional Version.";
                VersionStatusBrush = Brushes.Green;
            }
            else if (moduleStatus == ModuleStatus.Expired)
            {
                CurrentVersionStatus = ToolVersion.Expired;
                VersionStatusText = "Your license has expired.";
                VersionStatusBrush = Brushes.Blue;
            }
            else
            {
                CurrentVersionStatus = ToolVersion.Trial;
                VersionStatusText = "You are using Demo Version.";
                VersionStatusBrush = Brushes.Red;
            }
        }
    }
}
