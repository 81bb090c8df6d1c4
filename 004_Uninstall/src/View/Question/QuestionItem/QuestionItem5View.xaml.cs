using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Uninstall.Utilites;

namespace Uninstall.View.Question.QuestionItem
{
    /// <summary>
    /// QuestionItem5View.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionItem5View : UserControl
    {
        public QuestionItem5View()
        {
            InitializeComponent();

            CreateTB();
        }

        void CreateTB()
        {
            string[] str = $"{LanguageTool.GetResourceString("Uninstalling_Q5_1")}".Split(new string[] { "{0}" }, System.StringSplitOptions.None);
            Run run1 = new Run();
            run1.Text = str[0];
            this.CT.Inlines.Add(run1);

            Run run2 = new Run();
            // The resource text must contain "{0}"; the split leaves the part before it in str[0]
            // and the part after it in str[1], and the bold orange figure goes between them.
            run2.Text = "65%";
            run2.FontWeight = System.Windows.FontWeights.Bold;
            run2.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF6B00");
            this.CT.Inlines.Add(run2);
            
            Run run3 = new Run();
            // str[1] only exists when the resource contains "{0}"; without it this line throws
            // IndexOutOfRangeException.
            run3.Text = $"{str[1]}";

            this.CT.Inlines.Add(run3);
        }
    }
}
