// Stand-in for the UnityHTTP library (namespace HTTP): Request does real HTTP over HttpClient, a form
// POST, GET or HEAD, with a cookie jar, a timeout and no redirects followed. Send() gives a
// coroutine that the game yields until the response is there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Headers
	{
		readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();
		public void Add(string name, string value) { _items.Add(new KeyValuePair<string, string>(name, value)); }
		public void Set(string name, string value) { _items.RemoveAll(i => Is(i.Key, name)); Add(name, value); }
		public List<string> GetAll(string name) { return _items.Where(i => Is(i.Key, name)).Select(i => i.Value).ToList(); }
		internal IEnumerable<KeyValuePair<string, string>> All { get { return _items; } }
		static bool Is(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
	}

	public class Response
	{
		public int status;
		public byte[] Bytes = new byte[0];
		public Headers headers = new Headers();
		public string Text { get { return System.Text.Encoding.UTF8.GetString(Bytes); } }
	}

	public class Request
	{
		static readonly CookieContainer jar = new CookieContainer();
		static readonly HttpClient plain = Client(false), gzip = Client(true);

		public string method, uri;
		public WWWForm form;
		// In milliseconds, as the game sets it (7000 for "wait max. 7 sec").
		public float timeout = 60000f;
		public bool acceptGzip, useCache, enableCookies;
		public Headers headers = new Headers();
		public Exception exception;
		public Response response;
		public bool isDone;

		public Request(string method, string uri) { this.method = method; this.uri = uri; }
		public Request(string uri, WWWForm form) { method = "POST"; this.uri = uri; this.form = form; }

		static HttpClient Client(bool decompress)
		{
			var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
			if (decompress) handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
		}

		// The session's cookies are forgotten (a new start of the app).
		public static void ClearCookies()
		{
			foreach (Cookie c in jar.GetAllCookies()) c.Expired = true;
		}

		public Coroutine Send()
		{
			Task task = Run();
			return new Coroutine(() => task.IsCompleted);
		}

		async Task Run()
		{
			Interlocked.Increment(ref Engine.pendingWork);
			try
			{
				Uri target = new Uri(uri);
				if (enableCookies && jar.GetCookieHeader(target) != string.Empty) headers.Set("Cookie", jar.GetCookieHeader(target));
				var message = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), target);
				if (form != null) message.Content = new FormUrlEncodedContent(form.fields.Where(f => f.Key != string.Empty));
				foreach (var h in headers.All)
					if (h.Value != string.Empty && !(acceptGzip && h.Key == "Accept-Encoding"))
						message.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));
				HttpResponseMessage answer = await (acceptGzip ? gzip : plain).SendAsync(message, cancel.Token);
				var result = new Response { status = (int)answer.StatusCode, Bytes = await answer.Content.ReadAsByteArrayAsync(cancel.Token) };
				foreach (var h in answer.Headers) foreach (string v in h.Value) result.headers.Add(h.Key, v);
				if (enableCookies && answer.Headers.TryGetValues("Set-Cookie", out var cookies))
					foreach (string c in cookies) jar.SetCookies(target, c);
				response = result;
			}
			catch (Exception e) { exception = e; }
			finally { isDone = true; Interlocked.Decrement(ref Engine.pendingWork); }
		}
	}
}
