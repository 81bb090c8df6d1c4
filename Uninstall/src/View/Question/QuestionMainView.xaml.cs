/*
 * Code-behind of the survey page; its behavior lives in the bound view model.
 */
using System.Windows.Controls;

namespace Uninstall.View.Question
{
    public partial class QuestionMainView : UserControl
    {
        public QuestionMainView()
        {
            InitializeComponent();
        }
    }
}
