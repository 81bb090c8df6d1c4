using System.Net;

namespace Uninstall.Model.HttpAPI
{
    /// <summary>
    /// Status is the HTTP status name, or the connection failure when no answer came; Body is then
    /// null.
    /// </summary>
    public class HttpResponse
    {
        public HttpWebResponse Response { get; }
        public string Status { get; }
        public string Body { get; }
        public string ResponseDateTime { get; set; }

        public HttpResponse(HttpWebResponse response, string status, string body)
        {
            Response = response;
            Status = status;
            Body = body;
        }
    }
}
