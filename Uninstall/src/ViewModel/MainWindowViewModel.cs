/*
 * Holds the view the uninstaller's main window shows. SwitchView replaces it, and the binding on
 * CurrentView redraws the window. Construction puts the survey page in place first.
 */
using System.Windows.Controls;
using Uninstall.View.Question;
using Uninstall.ViewModel.Question;

namespace Uninstall.ViewModel
{
    /// <summary>
    /// The main window shows CurrentView; it starts on the exit survey.
    /// </summary>
    class MainWindowViewModel : ViewModelBase
    {
        private UserControl _currentView;

        public UserControl CurrentView
        {
            get { return _currentView; }
            // The private setter leaves SwitchView as the only way for other code to change the
            // view.
            private set { _currentView = value; OnPropertyChanged(nameof(CurrentView)); }
        }

        public MainWindowViewModel()
        {
            // The survey view gets its view model here, so the first page is ready before the
            // window binds to CurrentView.
            SwitchView(new QuestionMainView { DataContext = new QuestionMainViewModel() });
        }

        public void SwitchView(UserControl view)
        {
            CurrentView = view;
        }
    }
}
