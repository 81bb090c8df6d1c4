/*
 * Event actions tracing can report: app launch, download results, install and startup results,
 * closing, exceptions and uninstall steps.
 */
namespace Uninstall.Utilites.Tracing.Enum
{
    public enum EventAction
    {
        None,
        Launch_App,
        Start_Download,
        Download_Successful,
        Install_Finished,
        Start_Application,
        Download_Try_Again,
        Download_Failed,
        Install_Failed,
        Start_Application_Failed,
        Close,
        Cancel_Close,
        Download_Close,
        Exception,
        US_Start_Uninstall,
        US_Submit_Button,
    }
}
