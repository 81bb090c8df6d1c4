using System.Net;

namespace Survey.Utils
{
    /// <summary>
    /// Result of an HttpService call: Data holds a 2xx body, Error the body of a failure or the
    /// message of an exception.
    /// </summary>
    public class HttpResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Raw { get; set; }
        public bool Success { get; set; }
        public string Data { get; set; }
        public string Error { get; set; }
    }
}
