/*
 * Code-behind of the installer's main window, whose close button closes the window.
 */
using System.Windows;

namespace Install.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
