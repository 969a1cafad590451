/*
 * User control whose code-behind opens clicked hyperlinks in the default browser and closes the
 * application's main window from its close button.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;

namespace PSTCompress.Views;

public partial class CompressView : UserControl
{
    public CompressView()
    {
        InitializeComponent();
    }
    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // Any failure to launch the browser is ignored.
        try { Process.Start(new ProcessStartInfo { FileName = e.Uri.AbsoluteUri, UseShellExecute = true }); }
        catch { }
    }

    private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {        
        System.Windows.Application.Current.MainWindow.Close();
    }
}
