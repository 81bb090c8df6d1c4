/*
 * Builds the per-user data folder path by joining the roaming application-data folder with the Inc
 * and SoftwareName fields, and traces any exception from the folder lookup.
 */
using System.Diagnostics;
using System.IO;

namespace Uninstall.Utilites
{
    public static class ApplicationTool
    {
        /// <summary>
        /// Both names are public mutable fields, so assigning either one before a call changes the
        /// folder that GetAPPDATAPath returns.
        /// </summary>
        public static string Inc = "calriVio";
        public static string SoftwareName = "Vozard";

        /// <summary>
        /// Returns ApplicationData\calriVio\Vozard. If the folder lookup fails it returns "" and
        /// never throws.
        /// </summary>
        public static string GetAPPDATAPath()
        {
            string path = "";
            try
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("SHGetSpecialFolderPath Error," + ex.Message);
            }
            // The join is skipped when the lookup gave nothing, so a failed lookup cannot turn
            // into a relative path such as calriVio\Vozard.
            if (!string.IsNullOrEmpty(path))
            {
                path = Path.Combine(path, ApplicationTool.Inc, ApplicationTool.SoftwareName);
            }
            return path;
        }
    }
}
