/*
 * Code-behind of the main view: the install button hands the click to the MainViewModel set as its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Install.ViewModel;

namespace Install.View
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as MainViewModel).Install();
        }
    }
}
