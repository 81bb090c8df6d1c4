/*
 * Wraps a single HttpClient for JSON, form and GET requests, with an optional proxy and a
 * 30-second timeout. Each public request method builds its request, sends it through the shared
 * client and passes the reply to ParseResponse, which turns any status code into an HttpResponse.
 * GetAsync, PostJsonAsync and PostFormAsync let network exceptions propagate, while TryGetAsync
 * catches them and returns them as Error text. Dispose releases the client and its handler, and
 * the finalizer calls the same cleanup.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Survey.Utils
{
    /// <summary>
    /// http请求封装
    /// </summary>
    public class HttpService : IDisposable
    {
        /// <summary>
        /// Guard flag that is set only after the client is disposed, so repeated Dispose calls
        /// return early.
        /// </summary>
        private  bool isDisposed;
        private System.Net.Http.HttpClient _client;
        private HttpClientHandler _handler;

        public HttpService() : this(false, null) { }

        /// <summary>
        /// The proxy argument is only assigned when useProxy is true and is ignored otherwise.
        /// </summary>
        public HttpService(bool useProxy, System.Net.IWebProxy proxy)
        {
            _handler = new HttpClientHandler();
            _handler.UseProxy = useProxy;
            if (useProxy)
            {
                _handler.Proxy = proxy;
            }
            // Passing true gives the client ownership of the handler, so disposing the client also
            // disposes the handler.
            _client = new System.Net.Http.HttpClient(_handler, true);
            // A request that runs past 30 seconds is cancelled with an exception rather than
            // returning a response.
            _client.Timeout = TimeSpan.FromSeconds(30);
        }

        #region 公开方法

        /// <summary>
        /// 异步Get方法, 出错时返回错误信息
        /// </summary>
        /// <param name="url"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        public async  Task<HttpResponse> TryGetAsync(string url, Dictionary<string, string> headers = null)
        {
            HttpResponse o = null;
            try
            {
                o = await this.GetAsync(url, headers);
            } catch (Exception ex)
            {
                // Only Error is filled here, from the exception message; no status or body is
                // available.
                o = new HttpResponse() { Error = ex.Message };
            }

            return o;
        }

        /// <summary>
        /// 异步Get方法
        /// </summary>
        /// <param name="url"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        public async Task<HttpResponse> GetAsync(string url, Dictionary<string, string> headers = null)
        {
            var _request = new HttpRequestMessage(HttpMethod.Get, url);

            // Headers go onto request.Headers, not onto the content headers.
            AddHeaders(_request, headers);

            HttpResponseMessage response = await this._client.SendAsync(_request);
           return await ParseResponse(response);
        }


        /// <summary>
        /// Post方法-json
        /// </summary>
        /// <param name="url"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        public async Task<HttpResponse> PostJsonAsync(string url, string body, Dictionary<string, string> headers = null)
        {
            var _request = new HttpRequestMessage(HttpMethod.Post, url);

            // The body is sent as UTF-8 with a JSON content type set on the content itself.
            _request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            AddHeaders(_request, headers);


            HttpResponseMessage response = await this._client.SendAsync(_request);
           return await ParseResponse(response);
        }
        
        /// <summary>
        /// Post方法-form
        /// </summary>
        /// <param name="url"></param>
        /// <param name="form"></param>
        /// <returns></returns>
        public async Task<HttpResponse> PostFormAsync(string url, Dictionary<string, string> form)
        {
            // The form pairs are URL-encoded as the body; this method takes no extra headers.
            var httpContent = new FormUrlEncodedContent(form);
            var response =await this._client.PostAsync(url, httpContent);
            return await ParseResponse(response);
        }

        #endregion

        #region 工具方法

        /// <summary>
        /// 添加header
        /// </summary>
        /// <param name="request"></param>
        /// <param name="headers"></param>
        private  void AddHeaders(HttpRequestMessage request, Dictionary<string, string> headers = null)
        {
            if(headers == null)
            {
                return;
            }
            foreach (var o in headers)
            {
                // TryAddWithoutValidation skips format checks and returns false instead of
                // throwing when a name is not allowed here, such as a content header, so those
                // entries are silently dropped.
                request.Headers.TryAddWithoutValidation(o.Key, o.Value);
            }
        }

        /// <summary>
        /// 解析返回值
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private async Task<HttpResponse> ParseResponse(HttpResponseMessage response)
        {
            var result = new HttpResponse();
            result.StatusCode = response.StatusCode;
            // The body is read for every status, so error replies keep the server's text.
            var raw = await response.Content.ReadAsStringAsync();
            result.Raw = raw;
            // Only 2xx codes count as success. For example, a 404 reply gives Success false, its
            // body in Error, and the same text in Raw.
            if (response.IsSuccessStatusCode)
            {
                result.Success = true;
                result.Data = raw;
            }
            else
            {
                result.Success = false;
                result.Error = raw;
            }

            return result;
        }


        #endregion

        public void Dispose()
        {
            try
            {
                if (this.isDisposed)
                {
                    return;
                }

                _client?.Dispose(); 
                this.isDisposed = true;
            } catch (Exception e)
            {
                // A failure is only traced and not rethrown; isDisposed stays false in that case.
                System.Diagnostics.Trace.TraceWarning("dispose httpclient ex:" + e.Message);
            }
            
        }

        ~HttpService()
        {
            // Runs the same cleanup when an undisposed instance is collected.
            this.Dispose();
        }
    }
}
