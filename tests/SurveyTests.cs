/*
 * Tests that HttpService returns HTTP failures as data instead of throwing them, using an
 * in-process LocalServer on a loopback port. The server's handler picks both the status and the
 * body from the request path, so one server covers the success case and the error case. A second
 * HttpService then sends a request to a port with no listener, which exercises the TryGet path.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Survey.Utils;
using Xunit;

namespace Tests
{
    public class SurveyTests
    {
        [Fact]
        public async Task HttpServiceSplitsSuccessFromErrorAndNeverThrowsOnTryGet()
        {
            using (var server = new LocalServer(ctx =>
            {
                // Only "/ok" gets 200; any other path, such as "/fail" below, gets 500 with the
                // body "broken".
                ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/ok" ? 200 : 500;
                return ctx.Request.Url.AbsolutePath == "/ok" ? "fine" : "broken";
            }))
            using (var http = new HttpService())
            {
                var ok = await http.GetAsync(server.Url + "ok");
                Assert.True(ok.Success);
                Assert.Equal("fine", ok.Data);

                var failed = await http.GetAsync(server.Url + "fail");
                Assert.False(failed.Success);
                Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
                // An error response keeps the server's body in Error and leaves Data null.
                Assert.Equal("broken", failed.Error);
                Assert.Null(failed.Data);
            }

            using (var http = new HttpService())
            {
                // FreePort hands back a port whose listener is already stopped, so this request is
                // refused at connect time. The test needs only Success false and some error text.
                var refused = await http.TryGetAsync("http://127.0.0.1:" + LocalServer.FreePort() + "/");
                Assert.False(refused.Success);
                Assert.False(string.IsNullOrEmpty(refused.Error));
            }
        }
    }

    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers every request with the handler's body.
    /// </summary>
    public class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public string Url { get; }

        public LocalServer(Func<HttpListenerContext, string> handler)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The accept loop runs on a pool thread. Once Dispose closes the listener, GetContext
            // throws and the catch ends the loop.
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                    // A null handler result is sent as an empty body, and the length is set before
                    // writing so the response carries a Content-Length.
                    var body = Encoding.UTF8.GetBytes(handler(ctx) ?? "");
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused loopback port, and the listener is stopped
            // right away.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }
}
