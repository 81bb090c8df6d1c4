using System;
using System.Net;

namespace TraceModule
{
    /// <summary>
    /// A WebClient whose requests give up after the timeout given in milliseconds.
    /// </summary>
    internal class WebClientPro : WebClient
    {
        private readonly int _timeout;

        public WebClientPro(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = _timeout;
            return request;
        }
    }
}
