/*
 * Modal dialog that collects a start and end date; callers read StartDate and EndDate after
 * ShowDialog returns true.
 */
using PSTCompress.ToolDetails;
using System;
using System.Windows;

namespace PSTCompress.Views;

public partial class DateRangeDialog : Window
{
    public DateTime StartDate { get; private set; }
    public DateTime EndDate { get; private set; }

    public DateRangeDialog()
    {
        InitializeComponent();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Both pickers must have a value; otherwise a message is shown and the dialog stays open.
        if (!StartDatePicker.SelectedDate.HasValue || !EndDatePicker.SelectedDate.HasValue)
        {
            MessageBox.Show("Please select start date and end date.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        StartDate = StartDatePicker.SelectedDate.Value;
        EndDate = EndDatePicker.SelectedDate.Value;

        // Setting DialogResult closes the dialog and becomes ShowDialog's return value.
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
