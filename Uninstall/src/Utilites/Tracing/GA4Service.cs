/*
 * Builds analytics events and hands them off for sending without blocking the caller. The static
 * Tracing overload turns the enum category and action into strings. It combines them with the
 * machine id and with the singleton's source, version and OS name into a GA model holding one
 * event, then queues that model through GA4Core on a task. The singleton sets its OS name once
 * when it is built. PSource and TraceVersion stay null until SetTraceParameter runs, so events
 * traced earlier carry nulls.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Threading.Tasks;

using TraceModule.Model;
using Uninstall.Utilites.Tracing.Enum;

namespace Uninstall.Utilites.Tracing
{
    class GA4Service
    {
        public string PSource { get; set; }
        public string TraceVersion { get; set; }

        /// <summary>
        /// Set once in the private constructor, so the OS name is computed on the first Instance
        /// access and reused for every event.
        /// </summary>
        public string OSVersion { get; private set; }

        private GA4Service()
        {
            OSVersion = GetOS();
        }

        private static GA4Service _instance = null;
        private static object _lockInit = new object();

        /// <summary>
        /// The null check is repeated under the lock, so tasks racing on the first access still
        /// build one instance and call GetOS once.
        /// </summary>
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
        /// Enum names are sent exactly as written, e.g. Uninstall_SW; a null label becomes empty.
        /// </summary>
        public static void Tracing(EventCategory category, EventAction action, string lable = "")
        {
            if (lable == null)
                lable = "";
            Tracing(category.ToString(), action.ToString(), lable);
        }

        /// <summary>
        /// Builds one event and posts it on a background task, so callers never wait for the
        /// network.
        /// </summary>
        private static void Tracing(string name, string action, string label)
        {
            // The user id is the cached machine id; if no id could be read, it is empty or null
            // for this event.
            GA ga = new GA
            {
                WebClientID = "pri-Windows",
                UserID = TracingService.MachineID,
            };

            // The singleton's values are copied when the event is built on the caller's thread, so
            // a later SetTraceParameter does not change an event already built.
            GAEvent evt = new GAEvent()
            {
                EventCategory = name,
                Parmeter = new GAEventParmeter()
                {
                    eventAction = action,
                    eventLable = label,
                    pSource = GA4Service.Instance.PSource,
                    traceVersion = GA4Service.Instance.TraceVersion,
                    system = GA4Service.Instance.OSVersion,
                }
            };
            ga.Events.Add(evt);

            // The task only enqueues; the HTTP post itself runs on GA4Core's single sender thread.
            Task.Factory.StartNew(() =>
            {
                GA4Core.Instance.CommitGA(ga);
            });
        }


        private static string GetOS()
        {
            // This reflects the OS, not the process, so a 32-bit process on 64-bit Windows still
            // gets "_64".
            string isFor64 = Environment.Is64BitOperatingSystem ? "_64" : "_32";
            OperatingSystem os = System.Environment.OSVersion;
            Version verOs = os.Version;
            // Maps the NT version to a name, e.g. 6.1 to Windows7 and 10.0 build 22000 or later to
            // Windows11.
            switch (verOs.Major)
            {
                case 6:
                    switch (verOs.Minor)
                    {
                        case 1:
                            return "Windows7" + isFor64;
                        case 2:
                            return "Windows8" + isFor64;
                        case 3:
                            return "Windows8.1" + isFor64;
                    }
                    // Major version 6 with any other minor, such as 6.0, leaves the switch and
                    // uses the raw-version fallback below.
                    break;
                case 10:
                    if (verOs.Build < 22000)
                        return "Windows10" + isFor64;
                    else if (verOs.Build >= 22000)
                        return "Windows11" + isFor64;

                    break;
            }
            // Versions not listed fall back to the raw version string, e.g.
            // "Windows6.0.6002.0_64".
            return $"Windows{verOs.ToString()}" + isFor64;
        }
        /// <summary>
        /// Reads one property of the Win32_OperatingSystem WMI class by name and returns it as
        /// text, or "" if the query or the read fails.
        /// </summary>
        private static string GetOSInfo(string key)
        {
            //get current os version
            string version = "";
            try
            {
                ManagementClass osClass = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection osInstances = osClass.GetInstances();
                if (osInstances != null)
                {
                    foreach (ManagementObject os in osInstances)
                    {
                        try
                        {
                            // Only the first instance is read; a missing or null property is
                            // logged and leaves the result empty.
                            version = os[key].ToString();
                            break;
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError($"GetOSInfo {key} Exception:{ex.ToString()}");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"GetOSInfo {key} Exception:{ex.ToString()}");
            }
            return version;
        }

        /// <param name="traceVersion">product version</param>
        /// <param name="pSource">source</param>
        public void SetTraceParameter(string traceVersion, string pSource)
        {
            this.PSource = pSource;
            this.TraceVersion = traceVersion;
        }
    }
}
