using System.Threading.Tasks;
using Install.Utilites;

namespace Install.ViewModel
{
    /// <summary>
    /// Runs the download and extraction off the UI thread and shows its progress.
    /// </summary>
    class InstallingViewModel : ViewModelBase
    {
        private readonly bool _isRetry;
        private double _progress;

        public double Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged(nameof(Progress)); }
        }

        public InstallingViewModel(bool isRetry = false)
        {
            _isRetry = isRetry;
        }

        public void Install()
        {
            InstallTool.Instance.EventProgress += p => Progress = p;
            Task.Run(() => InstallTool.Instance.DownloadInstall(_isRetry));
        }
    }
}
