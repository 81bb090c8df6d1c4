/*
 * Code-behind of one survey question's control; its logic lives in bindings.
 */
using System.Windows.Controls;

namespace Uninstall.View.Question.QuestionItem
{
    public partial class QuestionItem7View : UserControl
    {
        public QuestionItem7View()
        {
            InitializeComponent();
        }
    }
}
