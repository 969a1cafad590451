using LicenseApi;
using PSTCompress.ToolDetails;
using PSTCompress.ViewModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
namespace PSTCompress.Views;

public partial class aboutus : Window
{
   
    public aboutus()
    {
        InitializeComponent();
        this.Title = CToolDetails.ToolTitle;
        ToolName.Text = CToolDetails.ToolName + " v1.0.0.1";

        // The Uri constructor throws if HomeLink is not an absolute URI, which would stop the
        // window from being created.
        var uri = new Uri(CToolDetails.HomeLink.ToString());
        WebsiteHyperlink.NavigateUri = uri;
        tbWebsiteLink.Text = CToolDetails.HomeLink;
        Copyright.Text = CToolDetails.Copyright;
        SalesLink.Text = CToolDetails.SalesLink;
        SupportLink.Text = CToolDetails.SupportLink;
    }

    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = e.Uri.AbsoluteUri,
            UseShellExecute = true
        });
        // Marks the navigation handled so WPF does not try to navigate the link itself.
        e.Handled = true;
    }
    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        this.Close();
    }
}
