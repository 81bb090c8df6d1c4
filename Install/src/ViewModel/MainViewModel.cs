/*
 * Backs the main view: the install folder starts as InstallTool's path and is edited through the
 * binding. Install then runs InstallTool.Install off the UI thread.
 */
using System.Threading.Tasks;
using Install.Utilites;
using Install.View;

namespace Install.ViewModel
{
    /// <summary>
    /// Shown once the package is extracted: installs to the folder in InstallPath.
    /// </summary>
    class MainViewModel : ViewModelBase
    {
        private readonly MainView _view;
        private string _installPath;

        public string InstallPath
        {
            get { return _installPath; }
            set { _installPath = value; OnPropertyChanged(nameof(InstallPath)); }
        }

        public MainViewModel(MainView view)
        {
            _view = view;
            InstallPath = InstallTool.Instance.InstallPath;
        }

        public void Install()
        {
            // Disabling the whole view stops a second click from starting a second install while
            // the first runs.
            _view.IsEnabled = false;
            // The path is copied on the UI thread, so the background install uses the value at
            // click time even if the field changes afterwards.
            string path = InstallPath;
            Task.Run(() => InstallTool.Instance.Install(path));
        }
    }
}
