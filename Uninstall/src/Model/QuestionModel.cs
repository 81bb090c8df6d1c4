/*
 * One survey question with its check state. Changing IsChecked notifies bindings and then the item
 * and question subscribers. Checking also tells the question's control view model, if it derives
 * from QuestionItemViewModelBase, that the question was chosen.
 */
using System;
using System.Windows.Controls;
using Uninstall.Utilites;
using Uninstall.ViewModel.Question.QuestionItem;

namespace Uninstall.Model
{
    /// <summary>
    /// One survey question: its title from the language strings, and the control shown under it.
    /// </summary>
    class QuestionModel : ModelBase
    {
        public event Action<ModelBase> EventItemChecked;
        public event Action<ModelBase> EventItemUnChecked;
        public event Action<QuestionModel> EventQuestionUnChecked;

        public int Index { get; }
        public string Title { get; }
        public UserControl Control { get; set; }

        bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // Setting the current value again returns here, so repeated assignments raise no
                // events.
                if (isChecked == value)
                    return;
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                if (isChecked)
                {
                    // Subscribers hear of the check before the control's view model runs
                    // OnQuestionChecked.
                    EventItemChecked?.Invoke(this);
                    (Control?.DataContext as QuestionItemViewModelBase)?.OnQuestionChecked();
                }
                else
                {
                    // Unchecking raises both events, the item event first and then the question
                    // event.
                    EventItemUnChecked?.Invoke(this);
                    EventQuestionUnChecked?.Invoke(this);
                }
            }
        }

        public QuestionModel(string key, int index)
        {
            Index = index;
            // Null when the key is not among the merged language strings, because the lookup
            // returns null for a missing or non-string resource.
            Title = LanguageTool.GetResourceString(key);
        }
    }
}
