/*
 * Posts tracking data to the Google Analytics Measurement Protocol from one background sender.
 * CommitGA enqueues a GA object and calls Submit, which starts a thread named SubmitGA only when
 * none is already running. That thread dequeues items one at a time, waits 200 ms, serializes each
 * with Newtonsoft.Json loaded by reflection from an embedded resource, and posts the JSON. The
 * sender is shared through the lazily created Instance, and send failures are only traced.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

using System.Collections.Concurrent;
using System.Threading;
using TraceModule.Model;

namespace Uninstall.Utilites.Tracing
{
    class GA4Core
    {
        private static GA4Core _instance;
        private static object _lockInit = new object();

        /// <summary>
        /// Newtonsoft.Json loaded from resources. It stays null when that resource is absent, and
        /// in that case serialization yields empty text and nothing is posted.
        /// </summary>
        private Assembly _json;

        internal static GA4Core Instance
        {
            get
            {
                // Checked again under the lock, so calls from two task threads at once create one
                // instance.
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                            _instance = new GA4Core();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The measurement id and key are read from TracingService fields once, when the singleton
        /// is constructed.
        /// </summary>
        private string url = string.Format("https://www.google-analytics.com/mp/collect?measurement_id={0}&api_secret={1}", TracingService._measurementId, TracingService._appKey);
        private object _lockSubmit = new object();

        /// <summary>
        /// Set while a sender thread runs. It is read without the lock for a fast exit and set
        /// under _lockSubmit, so two callers cannot both start a thread.
        /// </summary>
        private bool _isSubmiting;
        private ConcurrentQueue<GA> events;

        private GA4Core()
        {
            events = new ConcurrentQueue<GA>();

            this.InitNewtonsoft();
        }

        private void InitNewtonsoft()
        {
            // Loads the library bytes by exact resource name, so JsonConvert is available without
            // a separate dll on disk.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Install.Resource.Dll.Newtonsoft.Json.dll");
            if (stream == null)
                return;
            byte[] rawAssembly;

            using (BinaryReader reader = new BinaryReader(stream))
            {
                rawAssembly = reader.ReadBytes((int)stream.Length);
            }

            _json = Assembly.Load(rawAssembly);
        }

        ///<summary> Commit the data to GA.</summary>
        internal void CommitGA(GA model)
        {
            events.Enqueue(model);
            Submit();
        }

        private void Submit()
        {
            if (_isSubmiting)
                return;

            lock (_lockSubmit)
            {
                if (_isSubmiting)
                    return;

                _isSubmiting = true;
            }

            new Thread(() =>
            {
                while (true)
                {
                    if (!events.TryDequeue(out var model))
                        break;

                    // Each item waits 200 ms before it is posted; five queued items take about one
                    // second plus request time.
                    Thread.Sleep(200);
                    var postData = SerializeObject(model);
                    CommitToGA4(postData);
                }

                // An event queued between the last dequeue and this reset found the flag still set,
                // so a new sender is started for it.
                _isSubmiting = false;
                if (!events.IsEmpty)
                    Submit();
            })
            { Name = "SubmitGA" }.Start();
        }

        private string SerializeObject(object obj)
        {
            if (_json == null)
                return String.Empty;

            // JsonConvert.SerializeObject(object) is looked up by name on each call. It is static,
            // so the first Invoke argument is ignored.
            return _json.GetType("Newtonsoft.Json.JsonConvert")
                .GetMethod("SerializeObject", new Type[] { typeof(object) })
                .Invoke(_json, new object[] { obj })?.ToString();
        }

        private void CommitToGA4(string postData)
        {
            Trace.WriteLine("GA: " + postData);
            //不发送遥测的情况
            if (string.IsNullOrEmpty(postData))
                return;

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            HttpWebResponse response = null;
            request.Method = "POST";
            request.ContentType = "application/json";

            try
            {
                byte[] buffer = null;

                if (!string.IsNullOrEmpty(postData))
                    buffer = Encoding.UTF8.GetBytes(postData);

                if (buffer != null && buffer.Length > 0)
                {
                    using (Stream oStreamOut = request.GetRequestStream())
                    {
                        oStreamOut.Write(buffer, 0, buffer.Length);
                    }
                }

                // Non-success codes throw WebException here, and it is caught, traced and its
                // response closed, so failures never reach callers.
                response = request.GetResponse() as HttpWebResponse;
                string charSet = response.CharacterSet;
                Encoding encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(charSet))
                    encoding = Encoding.GetEncoding(charSet);

                // The body of a success response is read and discarded; the response is then
                // closed.
                if (response.StatusCode == HttpStatusCode.OK
                    || (response.StatusCode == HttpStatusCode.Created)
                    || (response.StatusCode == HttpStatusCode.NoContent) || response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.PartialContent)
                {
                    using (Stream oStreamIn = response.GetResponseStream())
                    {
                        using (StreamReader oStreamReader = new StreamReader(oStreamIn, encoding))
                        {
                            //do nothing
                            oStreamReader.ReadToEnd();
                        }
                    }
                }
                if (response != null)
                    response.Close();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Commit GA4 Warning:{ex}");
                response?.Close();
                (ex as WebException)?.Response?.Close();
            }
        }
    }
}
