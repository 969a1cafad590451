/*
 * Main application window: it sizes itself to fit the screen, binds to the shared main view model,
 * and queries the license library to decide whether the activate and buy buttons show and which
 * version status the view model gets. Button handlers open the configured web links in the default
 * browser, generate a license request, or show the license dialog and recheck activation
 * afterwards. Closing asks the user to confirm unless the static SkipExitConfirmation flag is set.
 */
using LicenseApi;
using PSTCompress.ToolDetails;
using PSTCompress.ViewModels;
using PSTCompress.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SystemParameters = System.Windows.SystemParameters;

namespace PSTCompress
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so any code can set it before closing the window to bypass the exit prompt in
        /// Window_Closing.
        /// </summary>
        public static bool SkipExitConfirmation = false;
        public MainWindow()
        {
            InitializeComponent();
            Rect workArea = SystemParameters.WorkArea;
            // The minimum size is clamped to the work area so the window still fits smaller
            // screens; for example, a 720-pixel-high work area gives MinHeight 720 instead of 790.
            this.MinHeight = Math.Min(790, workArea.Height);
            this.MinWidth = Math.Min(850, workArea.Width);
            // Set the window title dynamically
            this.Title = CToolDetails.ToolTitle;
            // Reuses the existing shared view model when one exists, otherwise creates a new one.
            this.DataContext = MainViewModel.Instance ?? new MainViewModel();
            LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);


            // This check can only hide the buttons; the status check that follows sets their
            // visibility again in every branch, so its result decides what the user sees.
            var pdfLicensestatus = licenseController.GetLicenceStatus(150000);

            if (pdfLicensestatus == ToolVersion.Activate)
            {
                btnActivate.Visibility = Visibility.Collapsed;
                btnBuynow.Visibility = Visibility.Collapsed;
            }
            // Activate and Trial pass their own status to the view model; any other result is
            // reported as Demo.
            var licenseStatus = licenseController.GetLicenceStatus(15);
            if (licenseStatus == ToolVersion.Activate)
            {
                btnActivate.Visibility = Visibility.Collapsed;
                btnBuynow.Visibility = Visibility.Collapsed;
                MainViewModel.Instance.SetVersionStatus(licenseStatus);
            }
            else if (licenseStatus == ToolVersion.Trial)
            {
                btnActivate.Visibility = Visibility.Visible;
                btnBuynow.Visibility = Visibility.Visible;
                MainViewModel.Instance.SetVersionStatus(licenseStatus);
            }
            else
            {
                btnActivate.Visibility = Visibility.Visible;
                btnBuynow.Visibility = Visibility.Visible;
                MainViewModel.Instance.SetVersionStatus(ToolVersion.Demo);
            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Returning without touching e.Cancel lets the close proceed.
            if (SkipExitConfirmation) return;

            try
            {
                MessageBoxResult result = MessageBox.Show(
                    "Are you sure you want to exit from the application?",
                    CToolDetails.ToolTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                // Only an explicit No cancels; if showing the message box throws, the exception is
                // swallowed and the window closes.
                if (result == MessageBoxResult.No)
                    e.Cancel = true;
            }
            catch (Exception ex)
            {
                // do nothing – keep it simple
            }
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpPopup.IsOpen = true;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string url = CToolDetails.BuyNowLink;
            // UseShellExecute must be true to open a URL with the default browser; with it false,
            // Process.Start treats the string as an executable path.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        private void Contact_Click(object sender, RoutedEventArgs e)
        {
            string url = CToolDetails.ContactLink;
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }

        private void HowtoWork_Click(object sender, RoutedEventArgs e)
        {
            string url = CToolDetails.HomeMainLink;
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }

        private void btnGenerateRequestFile_Click(object sender, RoutedEventArgs e)
        {
            LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
            // Builds a single one-time-pricing request for this tool's module; the license library
            // returns a response text that is shown to the user.
            SubscriptionRequestModel requestModel = new SubscriptionRequestModel
            {
                ModuleIndex = CToolDetails.ModuleId,
                ModelName = CToolDetails.ModuleName,
                pricingType = PricingType.OneTime,
            };
            var response = licenseController.GenerateCustomLicenceRequest(new List<SubscriptionRequestModel> { requestModel });

            MessageBox.Show("Please share this file with our customer support. " + "\n" + response);
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                license licenseDialog = new license();
                // ShowDialog blocks until the license dialog closes, so the status below is read
                // after any activation attempt made there.
                licenseDialog.ShowDialog();
                LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                var pdfLicensestatus = licenseController.GetLicenceStatus(150000);

                if (pdfLicensestatus == ToolVersion.Activate)
                {
                    btnActivate.Visibility = Visibility.Collapsed;
                    btnBuynow.Visibility = Visibility.Collapsed;
                    // The buttons stay visible if activation did not succeed; any exception from
                    // the dialog or the license check is ignored.
                    MainViewModel.Instance.SetVersionStatus(pdfLicensestatus);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btnActive_Click(object sender, RoutedEventArgs e)
        {
            // Same activation flow as btnActivate_Click, bound to a different control.
            try
            {
                license licenseDialog = new license();
                licenseDialog.ShowDialog();
                LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                var pdfLicensestatus = licenseController.GetLicenceStatus(150000);

                if (pdfLicensestatus == ToolVersion.Activate)
                {
                    btnActivate.Visibility = Visibility.Collapsed;
                    btnBuynow.Visibility = Visibility.Collapsed;
                    MainViewModel.Instance.SetVersionStatus(pdfLicensestatus);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btnbuy_Click(object sender, RoutedEventArgs e)
        {
            string url = CToolDetails.BuyNowLink;
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
    }
}
