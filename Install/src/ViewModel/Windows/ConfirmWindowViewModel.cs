/*
 * Holds the text of the confirm dialog and whether its cancel button shows. The values are fixed
 * at construction.
 */
using System.Windows;
using Install.Utilites;

namespace Install.ViewModel.Windows
{
    class ConfirmWindowViewModel : ViewModelBase
    {
        public string Title { get; }
        public string Description { get; }
        public Visibility CancelVisibility { get; }

        public ConfirmWindowViewModel(string title, string description, Tools.DialogButtonType buttons)
        {
            Title = title;
            Description = description;
            // Only OKCancel shows the cancel button; every other button type collapses it and
            // leaves only OK.
            CancelVisibility = buttons == Tools.DialogButtonType.OKCancel ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
