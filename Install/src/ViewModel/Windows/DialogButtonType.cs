/*
 * Button sets a dialog can show, from a single OK to Replace/Cancel.
 */
namespace Install.ViewModel.Windows
{
    public enum DialogButtonType
    {
        OK,
        Agree,
        OKCancel,
        ReplaceCancel
    }
}
