/*
 * Code-behind for the home view; it only initializes its XAML and leaves the list selection
 * handler empty.
 */
using PSTCompress.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PSTCompress.Views;

public partial class HomeView : UserControl
{
    public HomeView()
    {
        InitializeComponent();
    }

    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
}
