/*
 * Holds the control the main window displays; a step replaces it through SwitchView, and the
 * property change notice makes the bound window show the new control.
 */
using System.Windows.Controls;
using Install.View;

namespace Install.ViewModel
{
    /// <summary>
    /// The main window shows CurrentView; it starts on the installing view.
    /// </summary>
    class MainWindowViewModel : ViewModelBase
    {
        private UserControl _currentView;

        public UserControl CurrentView
        {
            get { return _currentView; }
            // Private, so views change only through SwitchView.
            private set { _currentView = value; OnPropertyChanged(nameof(CurrentView)); }
        }

        public MainWindowViewModel()
        {
            SwitchView(new InstallingView { DataContext = new InstallingViewModel() });
        }

        public void SwitchView(UserControl view)
        {
            CurrentView = view;
        }
    }
}
