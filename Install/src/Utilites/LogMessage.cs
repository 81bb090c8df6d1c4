using System;
using System.IO;

namespace Install.Utilites
{
    /// <summary>
    /// Appends time-stamped lines to one log file in the temp folder; a line that cannot be written
    /// is dropped.
    /// </summary>
    public static class LogMessage
    {
        private static readonly object _lock = new object();

        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), SoftwareConfig.Company, SoftwareConfig.SoftwareName + "_setup.log");

        public static void Write(string message)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
