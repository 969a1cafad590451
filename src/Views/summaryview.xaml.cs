/*
 * Input filters for numeric text boxes in a summary control: typed text and pasted text are
 * checked separately, each by its own rule.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PSTCompress.Views
{
    /// <summary>
    /// Interaction logic for summaryview.xaml
    /// </summary>
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Matches any character other than a digit or a dot. A keystroke containing one is
        /// rejected: "7" and "." pass, "a" and "-" are blocked. Repeated dots are not prevented.
        /// </summary>
        private static readonly Regex _numericRegex = new(@"[^0-9.]");
        private void NumberOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            
            e.Handled = _numericRegex.IsMatch(e.Text);
           
        }
        private void NumberOnly_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                // A paste is kept only if the whole string parses as a double in the current
                // culture, so text such as "-3" can be pasted even though it cannot be typed.
                if (!double.TryParse(text, out _))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
