/*
 * Gives callers one entry point for analytics: static Tracing forwards enum events to GA4Service,
 * and SetParameters stores version and source on the GA4Service singleton. MachineID supplies the
 * user id that each event carries, reading the C: volume serial through WMI and falling back to
 * the registry. The measurement id and API secret constants are what GA4Core embeds in its collect
 * URL.
 */
using System;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using Uninstall.Utilites.Tracing.Enum;

namespace Uninstall.Utilites.Tracing
{
    public class TracingService
    {
        internal const string _appSource = "pri-win";

        internal const string _appKey = "YOUR_API_SECRET";
        internal const string _measurementId = "YOUR_MEASUREMENT_ID";

        internal const string _webClientID = "pri-Windows";

        private static TracingService _instance;

        /// <summary>
        /// The cache is not locked, so two threads reading it first may both call GetMachineCode.
        /// </summary>
        public static string MachineID
        {
            get
            {
                // Computed once and cached; an empty result is recomputed on each access.
                if (string.IsNullOrEmpty(machineID))
                {
                    machineID = GetMachineCode();
                }
                return machineID;
            }
        }

        private TracingService()
        {
        }

        private static object _lockInit = new object();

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
        /// Static and independent of Instance, so events can be traced without creating this class.
        /// </summary>
        public static void Tracing(EventCategory category, EventAction action, string label)
        {
            GA4Service.Tracing(category, action, label);
        }

        /// <summary>
        /// Call this before tracing; otherwise events carry null version and source.
        /// </summary>
        public void SetParameters(string tracingVersion, string tracingSource)
        {
            GA4Service.Instance.SetTraceParameter(tracingVersion, tracingSource);
        }

        private static string machineID;

        /// <summary>
        /// get unique id of user machine.
        /// </summary>
        /// <returns></returns>
        static string GetMachineCode()
        {
            string result = "";
            try
            {
                using (var mo = new ManagementObject("win32_logicaldisk.deviceid=\"c:\""))
                {
                    // The C: volume serial is the id; it changes when the drive is reformatted.
                    result = mo.Properties["VolumeSerialNumber"].Value.ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Get computer id failed, message:" + ex.Message);
            }
            // This branch also runs when the serial property is null, because ToString then throws
            // and the catch leaves result empty.
            if (string.IsNullOrEmpty(result))
            {
                // Registry.GetValue returns null when the key itself is missing, so result can end
                // up null as well as empty.
                try
                {
                    // Falls back to the Windows ProductId when WMI fails or returns empty.
                    result = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId", "");
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation($"GetComputerCpuID method,Registry.GetValue Message:{ex.Message},Stack:{ex.StackTrace}");
                }
            }
            // An empty or null result is not cached in effect, because MachineID retries on its
            // next read.
            return result;
        }
    }
}
