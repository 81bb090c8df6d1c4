/*
 * Base view model for the question items. It holds a competitor name and three free-text answers,
 * remembers the last choice sent through CommandClick, and passes each choice to the subclass
 * through OnReasonChanged. GetSubmitData packs these values into the form fields selectsubindex,
 * competitor and suggest.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Uninstall.Model;

namespace Uninstall.ViewModel.Question.QuestionItem
{
    abstract class QuestionItemViewModelBase : ModelBase
    {
        string softwareName = "";
        public string SoftwareName
        {
            get { return softwareName; }
            set { softwareName = value; OnPropertyChanged(nameof(SoftwareName)); }
        }

        string answer1;
        public string Answer1
        {
            get
            { return answer1; }
            set { answer1 = value; OnPropertyChanged(nameof(Answer1)); }
        }

        string answer2;
        public string Answer2
        {
            get
            { return answer2; }
            set { answer2 = value; OnPropertyChanged(nameof(Answer2)); }
        }

        string answer3;
        public string Answer3
        {
            get
            { return answer3; }
            set { answer3 = value; OnPropertyChanged(nameof(Answer3)); }
        }

        public ICommand CommandClick { get; private set; }
        protected CheckedType LastCheckedType { get; private set; }
        public QuestionItemViewModelBase()
        {
            // The default lets GetSubmitData produce a letter even before any click.
            LastCheckedType = CheckedType.Index_A;

            CommandClick = new RelayCommand(OnClick);
        }
        /// <summary>
        /// Replays the remembered choice, so the subclass handles it again without a new click.
        /// </summary>
        public void OnQuestionChecked()
        {
            OnClick(LastCheckedType);
        }

        public abstract void OnReasonChanged(CheckedType type);
        void OnClick(object obj)
        {
            // The command parameter is parsed by name through ToString, so either a CheckedType
            // value or its name string works. A null parameter reaches Enum.Parse as null, and
            // Enum.Parse throws ArgumentNullException.
            CheckedType checkedType = (CheckedType)Enum.Parse(typeof(CheckedType), obj?.ToString());
            LastCheckedType = checkedType;
            OnReasonChanged(checkedType);
        }
        public virtual bool IsCurrentQuestionAvailable()
        {
            return true;
        }

        public Dictionary<string, string> GetSubmitData()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            // For an int-based enum GetHashCode returns the underlying value, so a value of 2
            // gives 65 + 2, which is 'C'.
            result.Add("selectsubindex", ((char)(65 + LastCheckedType.GetHashCode())).ToString());


            // An empty name is sent as the literal text "null".
            if (string.IsNullOrEmpty(softwareName))
            {
                result.Add("competitor", "null");
            }
            else
            {
                result.Add("competitor", softwareName);
            }

            string content = string.Empty;
            // The first non-empty answer wins: with Answer1 "x" and Answer3 "y" the suggestion is
            // "x".
            if (!string.IsNullOrEmpty(Answer1))
            {
                content = Answer1;
            }
            else if (!string.IsNullOrEmpty(Answer2))
            {
                content = Answer2;
            }
            else if (!string.IsNullOrEmpty(Answer3))
            {
                content = Answer3;
            }

            if (string.IsNullOrEmpty(content))
            {
                result.Add("suggest", "null");
            }
            else
            {
                result.Add("suggest", content);
            }

            return result;
        }
    }
}
