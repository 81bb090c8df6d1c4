using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Install.Utilites;
using Uninstall.Model.HttpAPI;
using Uninstall.Utilites.HttpAPI;

namespace Uninstall.Utilites
{
    /// <summary>
    /// Posts forms to the server named by the setting ServerAddress in uninstall.exe.config.
    /// Each value is sent as its caller gives it, so a caller encodes what the form needs encoded.
    /// </summary>
    static class ServiceAPI
    {
        public static HttpResponse Submit(Dictionary<string, string> data)
        {
            return Post("survey", data);
        }

        /// <summary>
        /// Null when the address is missing or not valid, or when the server could not be asked.
        /// </summary>
        internal static HttpResponse Post(string path, Dictionary<string, string> data)
        {
            try
            {
                var settings = ConfigurationManager.OpenExeConfiguration(typeof(ServiceAPI).Assembly.Location).AppSettings.Settings;
                string body = string.Join("&", data.Select(item => item.Key + "=" + item.Value));
                var client = HttpClient.Create(settings["ServerAddress"]?.Value + path, new CreateParameter
                {
                    Method = Method.POST,
                    ContentType = "application/x-www-form-urlencoded",
                    TimeOut = 10000,
                });
                return client.GetResponst(body);
            }
            catch (Exception ex)
            {
                LogMessage.Write("post " + path + ": " + ex.Message);
                return null;
            }
        }
    }
}
