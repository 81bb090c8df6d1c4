namespace Uninstall.ViewModel.Question.QuestionItem
{
    /// <summary>
    /// A question's sub-reason; the submitted letter is 'A' plus the member's value.
    /// </summary>
    enum CheckedType
    {
        Index_A,
    }
}
