/*
 * Failure kinds: a failed download, too little disk space, or unknown.
 */
namespace Install.View
{
    public enum ErrorType
    {
        DownloadFailed,
        NoSpace,
        Unknown,
    }
}
