/*
 * Fills the question-five offer text by splitting a localized sentence at its "{0}" placeholder
 * and putting a bold orange "65%" run between the two halves.
 */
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

            // CreateTB must run after InitializeComponent, because the markup load is what creates
            // OfferText.
            CreateTB();
        }

        void CreateTB()
        {
            // The resource text must contain "{0}": "Save {0} now" splits into "Save " and " now",
            // and only these first two pieces are shown.
            string[] str = $"{LanguageTool.GetResourceString("Uninstalling_Q5_1")}".Split(new string[] { "{0}" }, System.StringSplitOptions.None);
            Run textBefore = new Run();
            textBefore.Text = str[0];
            this.OfferText.Inlines.Add(textBefore);

            Run discount = new Run();
            discount.Text = "65%";
            discount.FontWeight = System.Windows.FontWeights.Bold;
            discount.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF6B00");
            this.OfferText.Inlines.Add(discount);
            
            Run textAfter = new Run();
            textAfter.Text = $"{str[1]}";

            this.OfferText.Inlines.Add(textAfter);
        }
    }
}
