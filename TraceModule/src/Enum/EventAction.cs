namespace TraceModule.Enum
{
    /// <summary>
    /// Sent as text in the event_action param, so a member's name is what reports show.
    /// </summary>
    public enum EventAction
    {
        Crash,
        cancel,
        download_fail,
        download_http,
        download_http_backup,
        download_result,
        download_success,
        install_success,
        open_embedded,
        open_embedded_fail,
    }
}
