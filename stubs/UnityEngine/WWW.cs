// Stand-in for the Unity engine (UnityEngine.WWW, UnityEngine.WWWForm): real HTTP through HttpClient, run on a
// task; the proxy comes from the HTTP_PROXY environment variable, read when the client is first made. With a proxy,
// https URLs go to it as http ones do (the server stand-in on loopback has no TLS).
// A host that can't be reached, or a status >= 400, ends with `error` set, as on a phone without network.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static HttpClient client;
		static string Via(string url) => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HTTP_PROXY")) && url.StartsWith("https://") ? "http://" + url.Substring(8) : url;
		static HttpClient Client
		{
			get
			{
				lock (typeof(WWW))
				{
					if (client != null) return client;
					string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
					var handler = string.IsNullOrEmpty(proxy) ? new HttpClientHandler() : new HttpClientHandler { Proxy = new WebProxy(proxy), UseProxy = true };
					return client = new HttpClient(handler);
				}
			}
		}

		// The device's browser opening a page (Application.OpenURL): a GET following redirects; the final status and
		// address, or the error.
		internal static string Browse(string url)
		{
			try
			{
				using var cts = new System.Threading.CancellationTokenSource(10000);
				using HttpResponseMessage res = Client.GetAsync(Via(url), cts.Token).GetAwaiter().GetResult();
				return (int)res.StatusCode + " " + res.RequestMessage.RequestUri;
			}
			catch (Exception e) { return e.InnerException?.Message ?? e.Message; }
		}

		readonly string address;
		volatile bool done;
		byte[] body = new byte[0];
		string err;
		Dictionary<string, string> headers_in = new Dictionary<string, string>();
		AssetBundle bundle;
		Texture2D tex;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			address = url;
			Task.Run(() => Fetch(postData, headers));
		}

		async Task Fetch(byte[] post, Dictionary<string, string> headers)
		{
			try
			{
				var req = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, Via(address));
				if (post != null)
				{
					req.Content = new ByteArrayContent(post);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (var h in headers)
						if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{ req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
						else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using HttpResponseMessage res = await Client.SendAsync(req);
				body = await res.Content.ReadAsByteArrayAsync();
				var hs = new Dictionary<string, string> { ["STATUS"] = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase };
				foreach (var h in res.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				foreach (var h in res.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				headers_in = hs;
				if ((int)res.StatusCode >= 400) err = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
			catch (Exception e) { err = e.InnerException?.Message ?? e.Message; }
			done = true;
		}

		public string url => address;
		public bool isDone => done;
		public override bool keepWaiting => !done;
		public float progress => done ? 1f : 0f;
		public string error => done ? err : null;
		public byte[] bytes => done ? body : new byte[0];
		public string text => done ? Encoding.UTF8.GetString(body) : "";
		public Dictionary<string, string> responseHeaders => done ? headers_in : new Dictionary<string, string>();
		public Texture2D texture => tex ?? (tex = new Texture2D(2, 2) { name = address });
		// A bundle downloaded from the server stand-in is a JSON object: asset name -> asset JSON (see Resources.cs).
		public AssetBundle assetBundle => bundle ?? (done && err == null ? bundle = AssetBundle.FromBytes(body) : null);

		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly StringBuilder fields = new StringBuilder();
		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0) fields.Append('&');
			fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
		public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
	}
}
