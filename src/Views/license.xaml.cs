/*
 * Window that activates a license in one of two modes chosen by radio buttons: an online key, or a
 * license file picked from disk. It can also write a request file for an offline license. Each
 * action creates its own LicenseController from the CToolDetails ids. A successful activation can
 * restart the process. The two Checked handlers keep only the active mode's input editable.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using LicenseApi;
using Microsoft.Win32;
using System.IO;
using System.Collections.Generic;
using PSTCompress.ToolDetails;

namespace PSTCompress.Views
{
    /// <summary>
    /// Interaction logic for license.xaml
    /// </summary>
    public partial class license : Window
    {
        public license()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The online radio button decides the branch; if it is not checked, whatever the offline
        /// state, the file path branch runs.
        /// </summary>
        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radiobuttonOnline.IsChecked == true)
                {
                    string key = tbLicenseKey.Text.Trim();
                    // The key is trimmed first, so a key made only of spaces counts as empty and
                    // stops here before any controller is created.
                    if (string.IsNullOrEmpty(key))
                    {
                        MessageBox.Show("Please select a valid file path.", CToolDetails.ToolTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                    string errorMsg = "";
                    // On failure the controller fills errorMsg through the ref argument, and that
                    // text is shown as is with no title or icon.
                    if (!licenseController.ActivateLicenseByKey(key, CToolDetails.ModuleId, ref errorMsg))
                    {
                        MessageBox.Show(errorMsg);
                        return;
                    }
                    else
                    {
                        // Restarting is optional; choosing No leaves the app running with the
                        // license already activated.
                        var result = MessageBox.Show("License activated successfully.\n\nDo you want to restart the application now?", CToolDetails.ToolTitle, MessageBoxButton.YesNo, MessageBoxImage.Information);

                        if (result == MessageBoxResult.Yes)
                        {

                            // The cmd line waits two seconds with timeout before start launches
                            // this executable again, giving the current process time to exit
                            // first; the empty quoted "" is needed because start takes its first
                            // quoted argument as a window title.
                            string exePath = Environment.ProcessPath;

                            var currentPid = Process.GetCurrentProcess().Id;

                            // Relaunch after a short delay (prevents lock issues)
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = "cmd.exe",
                                Arguments = $"/C timeout /t 2 /nobreak > nul && start \"\" \"{exePath}\"",
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden
                            });

                            // Close current app
                            Application.Current.Shutdown();
                            // Shutdown only asks WPF to close; Environment.Exit then ends the
                            // process at once, so no code after this point runs.
                            Environment.Exit(0);
                        }
                    }
                }
                else
                {
                    // The offline branch needs a path that is both non-empty after trimming and
                    // points to an existing file.
                    string key = LicenseFilePathTextBox.Text.Trim();
                    if (string.IsNullOrEmpty(key) || !System.IO.File.Exists(key))
                    {
                        MessageBox.Show("Please select a valid file path.", CToolDetails.ToolTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                    string sErrMsg = "";
                    // ActivateLicense receives the file path and, unlike key activation, takes no
                    // module id.
                    if (!licenseController.ActivateLicense(key, ref sErrMsg))
                    {
                        MessageBox.Show(sErrMsg);
                        return;
                    }
                    else
                    {
                        var result = MessageBox.Show("License activated successfully.\n\nDo you want to restart the application now?", CToolDetails.ToolTitle,  MessageBoxButton.YesNo, MessageBoxImage.Information);

                        if (result == MessageBoxResult.Yes)
                        {
                            // Same delayed relaunch and forced exit as the online branch.
                            string exePath = System.Environment.ProcessPath;

                            var currentPid = Process.GetCurrentProcess().Id;

                            // Relaunch after a short delay (prevents lock issues)
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = "cmd.exe",
                                Arguments = $"/C timeout /t 2 /nobreak > nul && start \"\" \"{exePath}\"",
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden
                            });

                            // Close current app
                            Application.Current.Shutdown();
                            Environment.Exit(0);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// If the dialog is cancelled, the text box keeps its previous path.
        /// </summary>
        private void BrowseLicenseFile_Click(object sender, RoutedEventArgs e)
        {

            var dlg = new OpenFileDialog
            {
                Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*",
                Title = "Select License File"
            };

            if (dlg.ShowDialog() == true)
                LicenseFilePathTextBox.Text = dlg.FileName;
        }
        /// <summary>
        /// Builds a one-item list asking for this module with one-time pricing;
        /// GenerateCustomLicenceRequest returns the request file's location, which is shown so the
        /// user can pass it on.
        /// </summary>
        private void GenerateFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LicenseController licenseController = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                SubscriptionRequestModel model = new SubscriptionRequestModel()
                {
                    ModuleIndex = CToolDetails.ModuleId,
                    ModelName = CToolDetails.ModuleName,
                    pricingType = PricingType.OneTime
                };
                List<SubscriptionRequestModel> subscriptionRequestModels = new List<SubscriptionRequestModel>();
                subscriptionRequestModels.Add(model);

                string reqFile = licenseController.GenerateCustomLicenceRequest(subscriptionRequestModels);

                MessageBox.Show("Please share this file with our support team: " + reqFile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The null checks matter because Checked can be raised while InitializeComponent is still
        /// building the window, before these named fields are set.
        /// </summary>
        private void radiobuttonOffline_Checked(object sender, RoutedEventArgs e)
        {
            if (radiobuttonOffline.IsChecked == true)
            {

                if (tbLicenseKey != null)
                    tbLicenseKey.IsReadOnly = true;

                if (LicenseFilePathTextBox != null)
                    LicenseFilePathTextBox.IsReadOnly = false;

                if (btnBrowseLicenseFile != null)
                    btnBrowseLicenseFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Mirror of the offline handler: the key box becomes editable, and the file path box and
        /// its browse button are locked.
        /// </summary>
        private void radiobuttonOnline_Checked(object sender, RoutedEventArgs e)
        {
            if (radiobuttonOnline.IsChecked == true)
            {
                if (tbLicenseKey != null)
                    tbLicenseKey.IsReadOnly = false;

                if (LicenseFilePathTextBox != null)
                    LicenseFilePathTextBox.IsReadOnly = true;

                if (btnBrowseLicenseFile != null)
                    btnBrowseLicenseFile.IsEnabled = false;
            }
        }
    }
}
