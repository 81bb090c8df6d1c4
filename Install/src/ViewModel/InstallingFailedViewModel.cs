using Install.Utilites;
using Install.View;

namespace Install.ViewModel
{
    class InstallingFailedViewModel : ViewModelBase
    {
        public string Message { get; }

        public InstallingFailedViewModel(bool isDownloadProgress)
        {
            Message = GetResourceString(isDownloadProgress ? "Install_Error_Download" : "Install_Error_Install");
        }

        /// <summary>
        /// Goes back to the installing view, which starts the download again when it loads.
        /// </summary>
        public void Retry()
        {
            CacheTool.GetMainWindowViewModel().SwitchView(new InstallingView { DataContext = new InstallingViewModel(true) });
        }
    }
}
