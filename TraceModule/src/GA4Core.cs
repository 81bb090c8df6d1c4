/*
 * Queues analytics event models and posts each one as JSON to an analytics collect endpoint on a
 * background thread. CommitGA enqueues a model and calls Submit, which uses the _isSubmiting flag,
 * checked before and under _lockSubmit, so that one sender thread drains the shared queue at a
 * time. The sender serializes each model with SerializeObject and passes the text to CommitToGA4.
 * The constructor also loads an embedded Newtonsoft.Json assembly into _json when that resource
 * exists.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Reflection;
using System.IO;
using System.Collections.Concurrent;
using System.Threading;
using TraceModule.Model;

namespace TraceModule
{
	class GA4Core
	{
		/// <summary>
		/// Created on the first read of Instance.
		/// </summary>
		static GA4Core _instance = null;
		static object _lockInit = new object();
		public bool IsCanSubmitGA { get; internal set; }

		internal static GA4Core Instance {
			get{ 
				if (_instance == null) 
				{
					// Checked again under the lock so that two first calls at once create one instance.
					lock (_lockInit)
					{
						if (_instance == null)
						{
							_instance = new GA4Core();
						}
					}
				}

				return _instance;
			}
		}

		private System.Reflection.Assembly _json;
		/// <summary>
		/// Set true only under _lockSubmit and cleared by the sender thread once the queue is
		/// empty.
		/// </summary>
		bool _isSubmiting;
		/// <summary>
		/// Built once per instance from TracingService's measurement id and key, so
		/// TracingService.Instance must be usable when Instance is first read.
		/// </summary>
		string url = string.Format("https://www.google-analytics.com/mp/collect?measurement_id={0}&api_secret={1}"
			, TracingService.Instance._measurementId, TracingService.Instance._appKey);

		ConcurrentQueue<GA> events;

		object _lockSubmit = new object();
		GA4Core ()
		{
			events = new ConcurrentQueue<GA> ();

			Stream stream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream("Install.Resource.Dll.Newtonsoft.Json.dll");
			// When the resource is absent, _json stays null and the queue is already created.
			if (stream == null)
			{
				return;
			}

			byte[] assemblyData;
			using (BinaryReader reader = new BinaryReader(stream))
			{
				// Reads the whole resource in one call, taking its length as an int.
				assemblyData = reader.ReadBytes((int) stream.Length);
			}

			_json = Assembly.Load(assemblyData);
		}

		internal void CommitGA(GA model)
		{
			events.Enqueue(model);

			Submit();
		}

		void Submit()
		{
			// Unlocked fast path; the recheck under the lock decides which caller starts the
			// thread.
			if (_isSubmiting) 
			{
				return;
			}

			lock (_lockSubmit) 
			{
				if (_isSubmiting) 
				{
					return;
				}

				_isSubmiting = true;
			}

			// Sends queued events one at a time until the queue is empty, then clears the flag so
			// the next CommitGA starts a new thread; an event queued just before the flag was
			// cleared starts one at once.
			new Thread (() => 
				{
					while(true)
					{
						GA model;
						if (events.TryDequeue(out model) == false)
						{
							break;
						}
						// Waits 200 ms before each post, so five queued events take at least one
						// second to send.
						Thread.Sleep(200);
						// A null model serializes to an empty string, which CommitToGA4 skips.
						string postData = SerializeObject (model);
						CommitToGA4 (postData);
					}
					_isSubmiting = false; 
					if (!events.IsEmpty)
					{
						Submit();
					}
				}) { Name = "SubmitGA" }.Start ();
		}

		internal static string SerializeObject (object serializerObject)
		{
			// Stays empty when the input is null or serialization throws; null properties are left
			// out of the JSON.
			string result = "";
			try {
				if (serializerObject == null) 
				{
					return result;
				}

				JsonSerializerSettings jsonSetting = new JsonSerializerSettings ();
				jsonSetting.NullValueHandling = NullValueHandling.Ignore;
				result = JsonConvert.SerializeObject (serializerObject, jsonSetting);
			} catch (Exception e) {
				Trace.TraceWarning ("serialize exception: " + e.Message);

			}


			return result;
		}

		public static T DeserializeObject<T>(string str)
		{
			try 
			{
				// Null or empty text gives default(T), which is null for reference types and 0 for
				// int.
				if(string.IsNullOrEmpty(str))
				{
					return default(T);
				}

				JsonSerializerSettings jsonSetting = new JsonSerializerSettings ();
				jsonSetting.NullValueHandling = NullValueHandling.Ignore;

				return JsonConvert.DeserializeObject<T>(str, jsonSetting);
			}
			catch (Exception e) 
			{
				Trace.TraceWarning ("deserialize <" + str + "> exception: " + e.Message);
				return default(T);
			}
		}

		void CommitToGA4(string postData)
		{
			Trace.WriteLine ("GA: " + postData);

			// An empty body sends no request.
			if (string.IsNullOrEmpty (postData))
			{
				return;
			}

			HttpWebRequest http = WebRequest.Create (url) as HttpWebRequest;
			HttpWebResponse response = null;

			http.Method = "POST";
			http.ContentType = "application/json";

			try {
				byte[] send = null;
				if (!string.IsNullOrEmpty(postData))
				{
					send = Encoding.UTF8.GetBytes(postData);
				}

				if ((send != null) && (send.Length > 0)) {
					using (Stream stream = http.GetRequestStream()) {
						stream.Write(send, 0, send.Length);
					}
				}

				// Non-success statuses make GetResponse throw a WebException, which the catch
				// handles.
				response = http.GetResponse () as HttpWebResponse;

				response.StatusCode.ToString();
				string coding = response.CharacterSet;
				Encoding encoding = Encoding.UTF8;
				if (string.IsNullOrEmpty (coding) == false) {
					encoding = Encoding.GetEncoding (coding);
				}

				// The body is read and discarded only for these success codes.
				if ((response.StatusCode == HttpStatusCode.OK)
				    || (response.StatusCode == HttpStatusCode.Created)
				    || (response.StatusCode == HttpStatusCode.NoContent)
				    || (response.StatusCode == HttpStatusCode.Accepted)
				    || (response.StatusCode == HttpStatusCode.PartialContent)) {
					using (Stream stream = response.GetResponseStream()) {
						using (StreamReader reader = new StreamReader(stream, encoding)) {
							reader.ReadToEnd();
						}
					}
				}

				if (response != null) {
					response.Close ();
				}
			} catch(Exception ex) {
				// Failed posts are logged and not retried; their responses are closed.
				Trace.TraceWarning(string.Format("Commit GA4 Warning:{0}" , ex));
				if (response != null) {
					response.Close ();
				}
				(ex as WebException)?.Response?.Close ();
			}         
		}

	}
}
