using System.Collections.Generic;

namespace Uninstall.Model.HttpAPI
{
    public enum Method
    {
        NotSet,
        GET,
        POST,
    }

    /// <summary>
    /// How HttpClient sets up its request; empty values keep the request's defaults.
    /// </summary>
    public class CreateParameter
    {
        public Method Method { get; set; } = Method.NotSet;
        public string Host { get; set; }
        public string Accept { get; set; }
        public string ContentType { get; set; }
        public int TimeOut { get; set; } = 60000;
        public string UserAgent { get; set; }
        public Dictionary<string, string> Header { get; set; } = new Dictionary<string, string>();
    }
}
