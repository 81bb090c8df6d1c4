namespace TraceModule.Enum
{
    /// <summary>
    /// Sent as the GA4 event name.
    /// </summary>
    public enum EventCategory
    {
        Install,
        Installer,
    }
}
