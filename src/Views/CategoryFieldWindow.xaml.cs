/*
 * Window that shows field categories: each tab button passes a fixed category name to the
 * FieldCategoryViewModel it creates as its data context.
 */
using PSTCompress.ViewModels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PSTCompress.Views;

public partial class CategoryFieldWindow : Window
{
    /// <summary>
    /// Cast with as, so it is null if DataContext is replaced by another type, and the ?. calls
    /// below then do nothing.
    /// </summary>
    FieldCategoryViewModel ViewModel => DataContext as FieldCategoryViewModel;
    public CategoryFieldWindow()
    {
        InitializeComponent();
        DataContext = new FieldCategoryViewModel();
    }

    private void MailTab_Click(object sender, RoutedEventArgs e) => ViewModel?.ShowCategory("Mail");
    private void ContactTab_Click(object sender, RoutedEventArgs e) => ViewModel?.ShowCategory("Contact");
    private void CalendarTab_Click(object sender, RoutedEventArgs e) => ViewModel?.ShowCategory("Calendar");
    private void TaskTab_Click(object sender, RoutedEventArgs e) => ViewModel?.ShowCategory("Task");
    private void NotesTab_Click(object sender, RoutedEventArgs e) => ViewModel?.ShowCategory("Notes");
    private void JournalsTab_Click(object sender, RoutedEventArgs e) => ViewModel?.ShowCategory("Journals");
}
