/*
 * Names the install stages: download, removal of an older copy, extraction and startup.
 */
namespace Install.Utilites
{
    enum InstallStep
    {
        Download,
        Uninstall,
        Extract,
        Startup,
    }
}
