using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace Install.Utilites
{
    /// <summary>
    /// Fetches the package from the addresses in the installer's settings file (Install.exe.config).
    /// </summary>
    class DownloadManager
    {
        /// <summary>
        /// The addresses of the setting DownloadUrls, in order: main first, then the backups. {0} in
        /// an address becomes the language.
        /// </summary>
        public string[] getTurnUrlList(string language)
        {
            var settings = ConfigurationManager.OpenExeConfiguration(typeof(DownloadManager).Assembly.Location).AppSettings.Settings;
            string urls = settings["DownloadUrls"]?.Value ?? "";
            return urls.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(url => string.Format(url.Trim(), language))
                .ToArray();
        }

        /// <summary>
        /// Saves url to path, reporting (percent, bytes received, bytes per second, speed text).
        /// True when every announced byte arrived; a failed request throws.
        /// </summary>
        public bool DownloadFile(string url, string path, Action<double, long, double, string> progress)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 30000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                long total = response.ContentLength;
                long received = 0;
                var buffer = new byte[81920];
                var watch = Stopwatch.StartNew();
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    received += read;
                    double speed = received / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                    double percent = total > 0 ? received * 100.0 / total : 0;
                    progress?.Invoke(percent, received, speed, FormatSize(speed) + "/s");
                }
                return total < 0 || received == total;
            }
        }

        private static string FormatSize(double size)
        {
            var unit = UnitType.B;
            while (size >= 1024 && unit < UnitType.TB)
            {
                size /= 1024;
                unit++;
            }
            return $"{size:0.#} {unit}";
        }
    }
}
