/*
 * Builds one configured HttpWebRequest through Create, then GetResponst sends it, with an optional
 * UTF-8 body, and turns the outcome into an HttpResponse. A success status yields the decoded body
 * and the Date header. An HTTP error that carries a response yields its status and body. A
 * transport failure with no response yields only the WebException status name. Any other
 * exception, or a status outside the handled list, returns null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;

using Uninstall.Model.HttpAPI;

namespace Uninstall.Utilites.HttpAPI
{
    public class HttpClient
    {
        /// <summary>
        /// Each client wraps exactly one request, created in the constructor and configured once by
        /// UpdateParameter before it is sent.
        /// </summary>
        private HttpWebRequest _request = null;

        public int TimeOut = 60000;

        private HttpClient(string url)
        {
            _request = WebRequest.Create(url) as HttpWebRequest;
        }

        /// <summary>
        /// Configuration has to happen here because HttpWebRequest properties can no longer be
        /// changed once the request has started.
        /// </summary>
        public static HttpClient Create(string url, CreateParameter parameter)
        {
            HttpClient client = new HttpClient(url);
            client.UpdateParameter(parameter);
            return client;
        }

        /// <summary>
        /// Empty optional fields leave the request defaults in place, but Timeout in milliseconds
        /// and UserAgent are always copied, even when null.
        /// </summary>
        private void UpdateParameter(CreateParameter parameter)
        {
            if (parameter.Method != Method.NotSet)
                _request.Method = parameter.Method.ToString();
            if (!string.IsNullOrEmpty(parameter.Host))
                _request.Host = parameter.Host;
            if (!String.IsNullOrEmpty(parameter.Accept))
                _request.Accept = parameter.Accept;
            if (!string.IsNullOrEmpty(parameter.ContentType))
                _request.ContentType = parameter.ContentType;
            _request.Timeout = parameter.TimeOut;
            _request.UserAgent = parameter.UserAgent;
            // Headers.Add throws ArgumentException for restricted names such as Host, Accept or
            // Content-Type, so those go through the properties above instead.
            foreach (KeyValuePair<string, string> item in parameter.Header)
            {
                _request.Headers.Add(item.Key, item.Value);
            }
        }

        public HttpResponse GetResponst(string postData = "")
        {
            HttpResponse result = null;

            // This runs before sending because the protocol flags on ServicePointManager apply to
            // connections made afterwards.
            SecurityProtocolTypes();

            HttpWebResponse response = null;
            try
            {
                // 发送POST数据
                if (!string.IsNullOrEmpty(postData))
                {
                    byte[] data = Encoding.UTF8.GetBytes(postData);
                    // ContentLength counts UTF-8 bytes, not characters: "a=é" has 3 characters but
                    // 4 bytes.
                    _request.ContentLength = data.Length;
                    using (Stream reqStream = _request.GetRequestStream())
                    {
                        reqStream.Write(data, 0, data.Length);
                    }
                }

                response = _request.GetResponse() as HttpWebResponse;

                //http://www.w3.org/Protocols/rfc2616/rfc2616-sec6.html
                HttpStatusCode statusCode = response.StatusCode;
                switch (statusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Created:
                    case HttpStatusCode.Accepted:
                    case HttpStatusCode.NoContent:
                    case HttpStatusCode.PartialContent:
                        // If the response names a charset, that charset decodes the body;
                        // otherwise UTF-8 is used.
                        Encoding encoding = Encoding.UTF8;
                        if (!string.IsNullOrEmpty(response.CharacterSet))
                            encoding = Encoding.GetEncoding(response.CharacterSet);

                        using (Stream respStream = response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(respStream, encoding))
                        {
                            result = new HttpResponse(response, response.StatusCode.ToString(), reader.ReadToEnd());

                            WebHeaderCollection headers = response.Headers;
                            if (headers != null && headers.Count > 0)
                            {
                                // Get returns null when there is no Date header.
                                result.ResponseDateTime = headers.Get("Date");
                            }
                        }
                        break;
                }
                response.Close();
            }
            catch (System.Net.WebException ex)
            {
                if (ex.Response == null)
                {
                    // With no response, the status name is the WebException status, such as
                    // Timeout or ConnectFailure.
                    result = new HttpResponse(null, ex.Status.ToString(), null);
                }
                else
                {
                    response = ex.Response as HttpWebResponse;

                    HttpStatusCode statusCode = response.StatusCode;
                    string statusDescription = statusCode.ToString();

                    using (Stream streamResponse = response.GetResponseStream())
                    using (StreamReader streamRead = new StreamReader(streamResponse, Encoding.UTF8))
                    {
                        result = new HttpResponse(response, statusDescription, streamRead.ReadToEnd());
                    }
                    if (response != null)
                        response.Close();
                }
            }
            catch (Exception)
            {
                response?.Close();
            }
            return result;
        }

        private void SecurityProtocolTypes()
        {
            OperatingSystem os = System.Environment.OSVersion;
            if (os.Version.Major == 6 && os.Version.Minor == 0)
            {
                // The |= adds these protocols to the process-wide setting and keeps any already
                // enabled, and it only runs when the OS reports major version 6, minor version 0.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
        }
    }
}
