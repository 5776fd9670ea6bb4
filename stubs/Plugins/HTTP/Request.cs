// Stand-in for the UnityHTTP request library (HTTP.Request, HTTP.Response): real HTTP through HttpClient.
// The data given (Dictionary<string, object> or ArrayList) is sent as a JSON body. Setting: the environment
// variable HTTP_PROXY (e.g. http://127.0.0.1:5000), read when the HttpClient is first created, routes every
// request through that proxy, https URLs as http ones (the server stand-in on loopback has no TLS). A request
// that can't connect or times out leaves `response` null.
// Send runs the request on the caller's thread when `synchronous`, else on a worker thread named by
// CustomThreadId (one thread per id, requests in order; a pool thread without one); the callback runs on the
// thread that sent it; what it throws there is logged (Debug.LogException), as Unity does, and the app goes on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace HTTP
{
	public class Response
	{
		public int status;
		public byte[] bytes;
		public string Text;
		public Dictionary<string, string> headers = new Dictionary<string, string>();
	}

	public class Request
	{
		public string method, uri;
		public bool synchronous;
		public int defaultTimeoutMs = 30000;
		public string CustomThreadId;
		public Response response;
		public Exception exception;
		public bool isDone;
		readonly object body;

		static HttpClient client;
		static readonly object clientLock = new object();
		static readonly Dictionary<string, BlockingCollection<Action>> workers = new Dictionary<string, BlockingCollection<Action>>();

		public Request(string method, string uri) { this.method = method; this.uri = uri; }
		public Request(string method, string uri, Dictionary<string, object> data) : this(method, uri) { body = data; }
		public Request(string method, string uri, ArrayList data) : this(method, uri) { body = data; }

		static HttpClient Client
		{
			get
			{
				lock (clientLock)
				{
					if (client != null) return client;
					var handler = new HttpClientHandler();
					string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
					if (!string.IsNullOrEmpty(proxy)) { handler.Proxy = new WebProxy(proxy); handler.UseProxy = true; }
					client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
					return client;
				}
			}
		}

		public void Send(Action<Request> callback)
		{
			if (synchronous) { Run(callback); return; }
			if (CustomThreadId == null) { ThreadPool.QueueUserWorkItem(_ => Run(callback)); return; }
			string id = CustomThreadId;
			BlockingCollection<Action> queue;
			lock (workers)
			{
				if (!workers.TryGetValue(id, out queue))
				{
					workers[id] = queue = new BlockingCollection<Action>();
					var q = queue;
					new Thread(() => { foreach (Action a in q.GetConsumingEnumerable()) a(); }) { IsBackground = true, Name = "http " + id }.Start();
				}
			}
			queue.Add(() => Run(callback));
		}

		void Run(Action<Request> callback)
		{
			try
			{
				using (var msg = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HTTP_PROXY")) && uri.StartsWith("https://") ? "http://" + uri.Substring(8) : uri))
				using (var cts = new CancellationTokenSource(defaultTimeoutMs))
				{
					if (body != null) msg.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
					using (HttpResponseMessage r = Client.Send(msg, cts.Token))
					{
						var res = new Response { status = (int)r.StatusCode };
						res.bytes = r.Content.ReadAsByteArrayAsync(cts.Token).GetAwaiter().GetResult();
						res.Text = System.Text.Encoding.UTF8.GetString(res.bytes);
						foreach (var h in r.Headers) res.headers[h.Key] = string.Join(",", h.Value);
						response = res;
					}
				}
			}
			catch (Exception e) { exception = e; response = null; }
			isDone = true;
			if (synchronous) { callback?.Invoke(this); return; }
			try { callback?.Invoke(this); }
			catch (Exception e) { UnityEngine.Debug.LogException(e); }  // as Unity logs what a worker thread throws, and goes on
		}
	}
}
