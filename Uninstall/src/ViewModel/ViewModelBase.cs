/*
 * Common base of the uninstaller's view models; it adds nothing to ModelBase's change
 * notification.
 */
using Uninstall.Model;

namespace Uninstall.ViewModel
{
    class ViewModelBase : ModelBase
    {
    }
}
