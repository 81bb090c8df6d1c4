using System.Windows;
using Survey.Mvvm;

namespace Survey.ViewModel
{
    /// <summary>
    /// State shared by the survey controls; SurveyFailedControl hides the error after a while.
    /// </summary>
    public class SurveyViewModel : BindableBase
    {
        private Visibility _errorVisible = Visibility.Collapsed;

        public Visibility ErrorVisible
        {
            get { return _errorVisible; }
            set { SetProperty(ref _errorVisible, value); }
        }
    }
}
