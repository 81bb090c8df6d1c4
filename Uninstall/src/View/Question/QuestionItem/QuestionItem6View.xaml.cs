/*
 * Keeps the submit codes "6_1" to "6_7" for the checked question-six boxes in a list that
 * QuestionMainViewModel reads through OnSelected. The list changes only through the two checkbox
 * handlers, while OnUnSelected resets the boxes themselves.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Uninstall.View.Question.QuestionItem
{
    /// <summary>
    /// QuestionItem6View.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionItem6View : UserControl
    {
        /// <summary>
        /// Codes are kept in the order the boxes were checked, and the submit string lists them in
        /// that order.
        /// </summary>
        List<string> _selectedCodes = new List<string>();
        public QuestionItem6View()
        {
            InitializeComponent();


        }

        /// <summary>
        /// Returns the live list rather than a copy, so the caller sees any later checks and
        /// unchecks.
        /// </summary>
        public List<string> OnSelected()
        {
            return _selectedCodes;
        }

        public void OnUnSelected()
        {
            Q6_1.IsChecked = false;
            Q6_2.IsChecked = false;
            Q6_3.IsChecked = false;
            Q6_4.IsChecked = false;
            Q6_5.IsChecked = false;
            Q6_6.IsChecked = false;
            Q6_7.IsChecked = false;
        }

        /// <summary>
        /// Maps the box name to its code by fixed cases, so "Q6_4" adds "6_4"; any other name adds
        /// nothing.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox chk)
            {
                string name = chk.Name;
                switch (name)
                {
                    case "Q6_1":
                        _selectedCodes.Add("6_1");
                        break;
                    case "Q6_2":
                        _selectedCodes.Add("6_2");
                        break;
                    case "Q6_3":
                        _selectedCodes.Add("6_3");
                        break;
                    case "Q6_4":
                        _selectedCodes.Add("6_4");
                        break;
                    case "Q6_5":
                        _selectedCodes.Add("6_5");
                        break;
                    case "Q6_6":
                        _selectedCodes.Add("6_6");
                        break;
                    case "Q6_7":
                        _selectedCodes.Add("6_7");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Drops the submit code of a box that is unchecked, so that "Q6_3" removes "6_3".
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox chk)
            {
                // Substring(1) strips the leading "Q". A name that has no code matches no entry,
                // and the list is left as it was.
                _selectedCodes.Remove(chk.Name.Substring(1));
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the mouse-down from bubbling to the elements that
            // contain this border.
            e.Handled = true;
        }
    }
}
