/*
 * Code-behind for a result view that only loads its XAML through InitializeComponent. The click
 * and selection handlers it declares take no action when raised, so any behavior comes from the
 * markup they are attached to.
 */
using System.Windows;
using System.Windows.Controls;

namespace PSTCompress.Views
{
    /// <summary>
    /// Interaction logic for VideoResultView.xaml
    /// </summary>
    public partial class VideoResultView : System.Windows.Controls.UserControl
    {

        public VideoResultView()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void DataGrid_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

       
    }
}
