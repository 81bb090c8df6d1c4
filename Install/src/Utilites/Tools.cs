/*
 * Helpers that build WPF parts for the installer. One makes a wrapping TextBlock where the message
 * is split at marker strings and a styled command button follows each piece. Another opens a modal
 * confirmation window and returns the user's choice.
 */
using Install.View.Windows;
using Install.ViewModel.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Install.Utilites
{
    public class Tools
    {
        public static TextBlock CreateClickTextBlock(string message, Brush foreground, string mask, string buttonText, ICommand action, string buttonStyleKey = "StyleFontButton")
        {
            return CreateClickTextBlock(message, foreground, new string[] { mask }, new string[] { buttonText }, new ICommand[] { action }, buttonStyleKey);
        }

        public static TextBlock CreateClickTextBlock(string message, Brush foreground, string[] mask, string[] buttonText, ICommand[] action, string buttonStyleKey)
        {
            TextBlock tb = new TextBlock();
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Foreground = foreground;
            tb.FontFamily = (FontFamily)LanguageTool.GetResourceObject("fontFamily");
    
            // Missing arrays, empty arrays or an empty message give plain text with no buttons.
            if (mask == null || buttonText == null || action == null || string.IsNullOrEmpty(message))
            {
                tb.Text = message;
                return tb;
            }
            if (mask.Length == 0 || buttonText.Length == 0 || action.Length == 0)
            {
                tb.Text = message;
                return tb;
            }
            // Example: message "Read {0} now" with mask ["{0}"] and button ["terms"] splits into
            // "Read " and " now". The result is "Read ", a terms button, then " now". The last
            // piece gets no button because there is no text at index 1.
            string[] arrText = message.Split(mask, StringSplitOptions.None);
            if (arrText.Length < mask.Length)
            {
                tb.Text = message;
                return tb;
            }
            for (int i = 0; i < arrText.Length; i++)
            {
                tb.Inlines.Add(arrText[i]);
                if (i >= buttonText.Length || i >= action.Length || string.IsNullOrEmpty(buttonText[i]))
                {
                    continue;
                }
                Button button = Tools.CreateReviewBtn(buttonStyleKey);
                button.Content = buttonText[i];
                button.Command = action[i];
                tb.Inlines.Add(button);
            }

            return tb;
        }
        public static Button CreateReviewBtn(string styleName)
        {
            Button btn = new Button();
            var sty = Application.Current.TryFindResource(styleName);
            // The style is applied only when the key resolves to a Style. Otherwise the default
            // button look stays.
            if (sty != null && sty is Style)
            {
                btn.Style = (sty as Style);
            }
            btn.VerticalAlignment = VerticalAlignment.Bottom;
            return btn;
        }

        public static bool OpenWindowDialog(string Title, string Description, DialogButtonType dialogButton)
        {
            ConfirmWindow window = new ConfirmWindow();
            window.DataContext = new ConfirmWindowViewModel(Title, Description, dialogButton);
            // Blocks until the window closes and returns its DialogResult. Reading Value throws if
            // the result is null.
            return window.ShowDialog().Value;
        }


        public enum DialogButtonType
        {
            OK,
            OKCancel,
            AgreeAndOpen
        }
    }
}
