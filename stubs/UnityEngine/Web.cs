// Unity stand-in: WWW (real HTTP GET/POST through HttpClient, and file:// or plain-path reads; finishes by itself on a worker thread, and is a coroutine yield) and WWWForm (url-encoded fields).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			mFields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in mFields) {
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : CustomYieldInstruction
	{
		/// <summary>
		/// The shared HttpClient keeps its default 100-second timeout, after which the request ends
		/// with "Request timeout"; Unity's WWW has no timeout of its own.
		/// </summary>
		static readonly HttpClient sClient = new HttpClient();

		volatile bool mDone;
		byte[] mBytes = new byte[0];
		string mError;

		public WWW(string url)
		{
			Start(url, null, null);
		}

		public WWW(string url, WWWForm form)
		{
			Start(url, form.data, form.headers);
		}

		public bool isDone { get { return mDone; } }
		public override bool keepWaiting { get { return !mDone; } }

		// Null on success; otherwise Unity's wording ("404 Not Found", "Cannot connect to destination host", ...).
		public string error { get { return mDone ? mError : null; } }
		public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }

		public string text
		{
			get
			{
				if (!mDone) return "";
				string s = Encoding.UTF8.GetString(mBytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		void Start(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Task.Run(async () => {
				try {
					if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || (!url.Contains("://") && Path.IsPathRooted(url))) {
						string path = url.Contains("://") ? new Uri(url).LocalPath : url;
						if (File.Exists(path)) mBytes = File.ReadAllBytes(path);
						else mError = "Cannot connect to destination host";
						return;
					}
					using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url)) {
						if (postData != null) {
							req.Content = new ByteArrayContent(postData);
							foreach (KeyValuePair<string, string> h in headers) {
								if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
						using (HttpResponseMessage resp = await sClient.SendAsync(req).ConfigureAwait(false)) {
							mBytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
							if (!resp.IsSuccessStatusCode) mError = (int)resp.StatusCode + " " + resp.ReasonPhrase;
						}
					}
				} catch (HttpRequestException e) {
					SocketException se = e.InnerException as SocketException;
					mError = se != null && se.SocketErrorCode == SocketError.HostNotFound
						? "Cannot resolve destination host" : "Cannot connect to destination host";
				} catch (TaskCanceledException) {
					mError = "Request timeout";
				} catch (Exception e) {
					mError = e.Message;
				} finally {
					mDone = true;
				}
			});
		}
	}
}
