/*
 * Looks up the country of this machine's public address once per process and caches it in static
 * fields. QueryCountry first asks GetIP for the public address, then builds a geolocation request
 * with or without that address, parses the JSON reply through GA4Core.DeserializeObject and stores
 * the country. isLoaded is set whether the lookup succeeds or fails, so later calls return the
 * cached value, or an empty string, without another request.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace TraceModule
{
    public class QueryIP
    {
        const string query_key1 = "YOUR_IPPLUS360_API_KEY";
        const string query_api1 = "https://api.ipplus360.com/ip/geo/v1/city/?key={0}&ip={1}&lang=en&coordsys=WGS84";

        const string query_key = "YOUR_IPGEOLOCATION_API_KEY";
        const string query_api = "https://api.ipgeolocation.io/ipgeo?apiKey={0}&fields=country_name";
        const string query_api_ip = "https://api.ipgeolocation.io/ipgeo?apiKey={0}&ip={1}&fields=country_name";
        /// <summary>
        /// Cached result; stays null when the lookup failed or the reply carried a message.
        /// </summary>
        internal static string country = null;
        private static bool isLoaded = false;
        public static async Task<string> QueryCountry()
        {
            // Only the first call does network work; once an attempt ends, isLoaded stops retries
            // even if country is still null.
            if (System.String.IsNullOrEmpty(country) && !isLoaded)
            {
                // Runs the blocking HttpWebRequest calls on a thread-pool thread, so the caller's
                // await doesn't block.
                await Task.Run(() =>
                {
                    try
                    {
                        string ip = GetIP();
                        string request = string.Format(query_api, query_key);
                        // When GetIP returned null, the request without an ip parameter is sent
                        // instead.
                        if (ip != null)
                        {
                            request = string.Format(query_api_ip, query_key, ip);
                        }
                        HttpWebRequest httpWebRequest = WebRequest.CreateHttp(request);
                        httpWebRequest.Timeout = 10000;//10秒访问超时
                        httpWebRequest.Method = "GET";
                        httpWebRequest.ContentType = "application/json";

                        HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                        Encoding encode = Encoding.UTF8;

                        // Only a 200 reply is parsed; GetResponse normally throws for error
                        // statuses, which the catch swallows.
                        if (httpWebResponse?.StatusCode.ToString() == "OK")
                        {
                            using (Stream stream = httpWebResponse.GetResponseStream())
                            {
                                using (StreamReader streamReader = new StreamReader(stream, encode))
                                {
                                    IPResult response = GA4Core.DeserializeObject<IPResult>(streamReader.ReadToEnd());
                                    // A non-null message marks an error reply and leaves country
                                    // unset.
                                    if (response != null && response.message == null)
                                    {
                                        country = response.country;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        isLoaded = true;
                    }
                });
            }
            // A null country becomes an empty string, so callers never receive null.
            return country ?? "";
        }
        private static string GetIP()
        {
            try
            {
                string subAPI = "https://api.ipify.org";
                WebClientPro webClient = new WebClientPro(10000);//10s timeout
                return Encoding.UTF8.GetString(webClient.DownloadData(subAPI));
            }
            catch (Exception)
            {
            }
            // Null makes QueryCountry omit the ip parameter.
            return null;
        }
    }
}
