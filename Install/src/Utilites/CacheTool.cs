using Install.ViewModel;

namespace Install.Utilites
{
    /// <summary>
    /// Keeps the one main window view model that every step switches views on.
    /// </summary>
    class CacheTool
    {
        private static MainWindowViewModel _mainWindowViewModel;

        public static MainWindowViewModel GetMainWindowViewModel()
        {
            if (_mainWindowViewModel == null)
            {
                _mainWindowViewModel = new MainWindowViewModel();
            }
            return _mainWindowViewModel;
        }
    }
}
