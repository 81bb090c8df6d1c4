using System.Threading.Tasks;
using System.Windows;
using Install.Utilites;

namespace Uninstall.ViewModel
{
    /// <summary>
    /// Runs the removal off the UI thread, shows its progress, and closes the window when it ends.
    /// </summary>
    class UninstallingViewModel : ViewModelBase
    {
        private double _progress;

        public double Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged(nameof(Progress)); }
        }

        public UninstallingViewModel()
        {
            UninstallTool.Instance.EventProgress = p => Progress = p;
            Task.Run(() =>
            {
                UninstallTool.Instance.Uninstall(false);
                Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow?.Close());
            });
        }
    }
}
