/*
 * Displays conversion results and drives a two-stage action button. While the conversion runs, a
 * confirmed press cancels it through the shared view page and turns the button into Close. After
 * that, a press offers to shut the application down. SwitchToCloseMode moves to the second stage
 * without cancelling anything, and Back asks before returning to the home page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using PSTCompress.Core;
using System.Windows;
namespace PSTCompress.ViewModels
{
    public class VideoResultViewModel : ViewModelBase
    {
        private ObservableCollection<ConversionResult> _results;

        public ObservableCollection<ConversionResult> Results
        {
            get => _results;
            set { _results = value; OnPropertyChanged("Results"); }
        }

        public ICommand BackCommand { get; }
        public ICommand CancelCommand { get; }
        private string _message = string.Empty;  
        public string Message
        {
            get => _message;
            set
            {
                 _message = value;
                OnPropertyChanged("Message");

            }
        }

        /// <summary>
        /// Chooses which stage HandleActionButton runs; it is set by a confirmed stop or by
        /// SwitchToCloseMode.
        /// </summary>
        private bool _isCancelled = false;
        private string _actionButtonText = "Stop";
        public string ActionButtonText
        {
            get => _actionButtonText;
            set
            {
                _actionButtonText = value;
                OnPropertyChanged(nameof(ActionButtonText));
            }
        }

        public VideoResultViewModel(List<ConversionResult> results)
        {
            // The incoming list is copied into an observable collection so the view can bind to
            // it.
            Results = new ObservableCollection<ConversionResult>(results);
            Message = "";
            BackCommand = new RelayCommand(GoHome);
            CancelCommand = new RelayCommand(HandleActionButton);
        }

        public void SwitchToCloseMode()
        {
            _isCancelled = true;
            ActionButtonText = "Close";
        }

        private  void  HandleActionButton(object parameter)
        {
            if (!_isCancelled)
            {
              
                var result = MessageBox.Show(
                    "Are you sure you want to stop the conversion?",
                    "Cylaria Video Converter",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                // State changes only on Yes; answering No leaves the button in Stop mode so it can
                // be pressed again.
                if (result == MessageBoxResult.Yes)
                {
                    MainViewModel.Instance.ViewPage.CancelConversion(); 
                    _isCancelled = true;
                    ActionButtonText = "Close";
                }
            }
            else            
            {
                    var result = MessageBox.Show("Do you want to close the application?",
                "Cylaria Video Converter",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    // The static flag is set before Shutdown, so it is already in place while the
                    // main window closes.
                    MainWindow.SkipExitConfirmation = true;
                    Application.Current.Shutdown();
                }
            }
        }

        private   void GoHome(object parameter) 
        {

            var result = MessageBox.Show("Do you want to go to the home page?",
            "Cylaria Video Converter",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // The home page object held by MainViewModel becomes current; the results view is
                // not kept.
                MainViewModel.Instance.CurrentView = MainViewModel.Instance.HomePage;
            } 
            
            } 

    }
}
