namespace TraceModule
{
    /// <summary>
    /// Holds the GA4 stream ids; the other startup parameters go to GA4Service for the event params.
    /// </summary>
    public class TracingService
    {
        private static TracingService _instance;
        private static object _lockInit = new object();

        internal string _appKey;
        internal string _measurementId;

        private TracingService()
        {
        }

        public static TracingService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                            _instance = new TracingService();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Must run before the first event: GA4Core reads the ids once, when it is created.
        /// </summary>
        public void SetParameters(string appKey, string measurementId, string version, string gaVersion, string gaSource, string language, string appSource)
        {
            _appKey = appKey;
            _measurementId = measurementId;
            GA4Service.Instance.SetTraceParameter(version, gaVersion, gaSource, language, appSource);
        }
    }
}
