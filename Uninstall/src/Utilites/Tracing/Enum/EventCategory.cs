/*
 * Groups tracked events as install or uninstall activity, with None as default.
 */
namespace Uninstall.Utilites.Tracing.Enum
{
    public enum EventCategory
    {
        None,
        Install_SW,
        Uninstall_SW,
    }
}
