/*
 * Opens the uninstaller's main window at startup; Show returns at once, so OnStartup does not wait
 * for the window.
 */
using System.Windows;
using Uninstall.Utilites;
using Uninstall.View;

namespace Uninstall
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var mainWindow = new MainWindow();
            mainWindow.DataContext = CacheTool.GetMainWindowViewModel();
            mainWindow.Show();
        }
    }
}
