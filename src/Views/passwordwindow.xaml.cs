/*
 * Modal prompt for the password of one named file, owned by the main window. The caller shows it
 * with ShowDialog and reads Password only when the result is true. Cancel sets DialogResult to
 * false and leaves Password empty.
 */
using System.Windows;

namespace PSTCompress.Views
{
    public partial class PasswordWindow : Window
    {
        /// <summary>
        /// Filled only by OK, copied from the PasswordBox at that moment.
        /// </summary>
        public string Password { get; private set; } = string.Empty;

        public PasswordWindow(string fileName)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            FileNameText.Text = fileName;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Password = PstPasswordBox.Password;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
