/*
 * Code-behind of the uninstaller's main window; its content comes from bindings.
 */
using System.Windows;

namespace Uninstall.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
