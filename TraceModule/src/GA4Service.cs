/*
 * Stores the startup parameters shared by the tracking events and copies them into each event's
 * parameter object. TracingService.SetParameters fills them, and TracingUserAction asks
 * CreateParameter for every event, so events made before that call carry null values.
 */
using TraceModule.Model;

namespace TraceModule
{
    /// <summary>
    /// Keeps the startup parameters that every event carries and builds the event's params.
    /// </summary>
    public class GA4Service
    {
        private static GA4Service _instance;
        private static object _lockInit = new object();

        public string PSource { get; private set; }
        public string TraceVersion { get; private set; }
        public string Version { get; private set; }
        public string Language { get; private set; }
        public string AppSource { get; private set; }

        private GA4Service()
        {
        }

        public static GA4Service Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                            _instance = new GA4Service();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Argument order differs from TracingService.SetParameters, which passes its gaVersion as
        /// traceVersion and gaSource as pSource.
        /// </summary>
        internal void SetTraceParameter(string version, string traceVersion, string pSource, string language, string appSource)
        {
            Version = version;
            TraceVersion = traceVersion;
            PSource = pSource;
            Language = language;
            AppSource = appSource;
        }

        /// <summary>
        /// A null label becomes an empty string, but a null value stays null, and GA4Core's
        /// NullValueHandling.Ignore leaves it out of the JSON.
        /// </summary>
        internal GAEventParmeter CreateParameter(string action, string label, string value)
        {
            return new GAEventParmeter
            {
                eventAction = action,
                eventLable = label ?? "",
                eventValue = value,
                pSource = PSource,
                traceVersion = TraceVersion,
                version = Version,
                language = Language,
                appSource = AppSource,
            };
        }
    }
}
