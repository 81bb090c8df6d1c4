/*
 * Question-six view model that ignores reason changes and reports itself as never available.
 */
using Uninstall.Utilites;
namespace Uninstall.ViewModel.Question.QuestionItem
{
    class QuestionItem6ViewModel: QuestionItemViewModelBase
    {
        public override void OnReasonChanged(CheckedType type)
        {

        }

        public override bool IsCurrentQuestionAvailable()
        {
            return false;
        }
    }
}
