/*
 * Code-behind for a page that resizes two format grids to fit their container widths and keeps
 * certain inputs digit-only. It also stops typing into a date picker. A converter below maps
 * between a bound value and a boolean by comparing it with the converter parameter.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace PSTCompress.Views
{
    /// <summary>
    /// Interaction logic for ViewPage.xaml
    /// </summary>
    public partial class ViewPage : UserControl
    {
        /// <summary>
        /// Smallest width in device-independent units assumed for one format tile; it sets how many
        /// columns fit.
        /// </summary>
        private const double MinFormatItemWidth = 68;

        public ViewPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Column count is a multiple of three, at least three. For a width of 500: 500/68 gives 7,
        /// rounded down to 6. For 150: 150/68 gives 2, rounded down to 0, raised to 3.
        /// </summary>
        private void FormatsContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is not Border border || e.NewSize.Width <= 0)
            {
                return;
            }

            int preferredColumns = Math.Max(1, (int)(e.NewSize.Width / MinFormatItemWidth));
            int columns = Math.Max(3, preferredColumns / 3 * 3);

            // One handler serves both containers; the Border's Name picks which grid to update,
            // and the null check covers calls made before the grids exist.
            if (border.Name == "VideoFormatsContainer" && VideoFormatsGrid != null)
            {
                VideoFormatsGrid.Columns = columns;
            }
            else if (border.Name == "AudioFormatsContainer" && AudioFormatsGrid != null)
            {
                AudioFormatsGrid.Columns = columns;
            }
        }

        /// <summary>
        /// Every key except Tab is marked handled, so dates can only be chosen through the picker's
        /// calendar.
        /// </summary>
        private void DatePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Allow Tab for focus movement, but block all typing/editing (like numbers, text)
            if (e.Key != Key.Tab)
                e.Handled = true;
        }
        private void NumberOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Each piece of typed text must be one or more digits only, so dots, signs and spaces
            // are rejected.
            e.Handled = !Regex.IsMatch(e.Text, @"^[0-9]+$");
        }
        private void NumberOnlyTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                // Pastes use the same digits-only rule on the whole string; "12a" is refused
                // entirely, not trimmed. Non-text data is always refused.
                if (!Regex.IsMatch(text, @"^[0-9]+$"))
                    e.CancelCommand(); // Block paste if it's not a number
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }
    }

    /// <summary>
    /// Returns true when the value's string form equals the parameter's. For example, a value of
    /// Mp4 with parameter "Mp4" gives true.
    /// </summary>
    public class ComparisonConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString();
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Only a true result writes the parameter back to the source. False returns
            // Binding.DoNothing, so a control turning off leaves the source value unchanged.
            if (!(bool)value!)
                return Binding.DoNothing;
            return parameter!;
        }
    }
}
