// Stand-in for the Unity engine: WWW and WWWForm, making real HTTP requests through System.Net.Http.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();
		readonly Task m_task;
		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		byte[] m_bytes = new byte[0];
		string m_error;
		Dictionary<string, string> m_headers = new Dictionary<string, string>();
		readonly string m_url;

		public WWW(string url) : this(url, null, (IDictionary)null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, (IDictionary)null) { }
		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, (IDictionary)headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, (IDictionary)headers) { }
		WWW(string url, byte[] postData, IDictionary headers)
		{
			m_url = url;
			HttpRequestMessage req;
			try
			{
				var uri = new Uri(url);
				string mapped;
				// Hosts listed in EngineHost.Hosts are swapped for their mapped value before the
				// request is sent; Unity's WWW has no such remapping.
				if (EngineHost.Hosts.TryGetValue(uri.Host, out mapped)) uri = new Uri(uri.Scheme + "://" + mapped + uri.PathAndQuery);
				req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null) { req.Content = new ByteArrayContent(postData); req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded"); }
				if (headers != null)
					foreach (DictionaryEntry h in headers)
					{
						string k = h.Key.ToString(), v = h.Value == null ? "" : h.Value.ToString();
						if (req.Content != null && k.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { req.Content.Headers.Remove(k); req.Content.Headers.TryAddWithoutValidation(k, v); }
						else req.Headers.TryAddWithoutValidation(k, v);
					}
			}
			catch (Exception e) { m_error = e.Message; m_task = Task.CompletedTask; return; }
			m_task = Run(req);
		}

		async Task Run(HttpRequestMessage req)
		{
			try
			{
				using (var resp = await s_client.SendAsync(req, m_cancel.Token).ConfigureAwait(false))
				{
					var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					var headers = new Dictionary<string, string>();
					headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in resp.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					m_headers = headers;
					m_bytes = body;
					if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e) { m_error = e is TaskCanceledException ? "Request aborted" : (e.InnerException ?? e).Message; }
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_task.IsCompleted; } }
		/// <summary>
		/// Only 0 while pending and 1 once finished, unlike Unity, which reports fractional
		/// download progress.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int size { get { return isDone ? m_bytes.Length : 0; } }
		void Ready() { if (!isDone) throw new InvalidOperationException("WWW is not ready downloading yet"); }
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { Ready(); return m_bytes; } }
		public string text { get { Ready(); return Encoding.UTF8.GetString(m_bytes); } }
		public Dictionary<string, string> responseHeaders { get { return isDone ? m_headers : new Dictionary<string, string>(); } }
		public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
		/// <summary>
		/// Ignores the downloaded bytes and returns an empty clip of zero samples, where Unity
		/// decodes the response into audio.
		/// </summary>
		public AudioClip audioClip { get { return AudioClip.Create(Path.GetFileName(m_url), 0, 1, 44100, false, false); } }
		public void LoadImageIntoTexture(Texture2D tex) { Ready(); tex.LoadImage(m_bytes); }
		public void Dispose() { if (!isDone) m_cancel.Cancel(); }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		/// <summary>
		/// The encoding argument is ignored and UTF-8 is always used, unlike Unity, which escapes
		/// with the given encoding.
		/// </summary>
		public static string EscapeURL(string s, Encoding e) { return WebUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
		public static string UnEscapeURL(string s, Encoding e) { return WebUtility.UrlDecode(s); }
	}

	public sealed class WWWForm
	{
		readonly List<string> m_names = new List<string>(), m_fileNames = new List<string>(), m_types = new List<string>();
		readonly List<byte[]> m_data = new List<byte[]>();
		bool m_multipart;
		readonly string m_boundary = "----StandIn" + Guid.NewGuid().ToString("N");
		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		/// <summary>
		/// The part's type always names utf-8 whatever encoding is passed, while Unity writes the
		/// given encoding's own web name.
		/// </summary>
		public void AddField(string fieldName, string value, Encoding e) { m_names.Add(fieldName); m_data.Add(e.GetBytes(value ?? "")); m_fileNames.Add(null); m_types.Add("text/plain; charset=\"utf-8\""); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_multipart = true;
			m_names.Add(fieldName); m_data.Add(contents); m_fileNames.Add(fileName ?? "file.dat"); m_types.Add(mimeType ?? "application/octet-stream");
		}
		public Hashtable headers
		{
			get
			{
				var h = new Hashtable();
				h["Content-Type"] = m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}
		public byte[] data
		{
			get
			{
				var ms = new MemoryStream();
				if (!m_multipart)
				{
					for (int i = 0; i < m_names.Count; i++)
					{
						var part = (i > 0 ? "&" : "") + WebUtility.UrlEncode(m_names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(m_data[i]));
						var b = Encoding.UTF8.GetBytes(part); ms.Write(b, 0, b.Length);
					}
					return ms.ToArray();
				}
				for (int i = 0; i < m_names.Count; i++)
				{
					var head = "--" + m_boundary + "\r\nContent-Type: " + m_types[i] + "\r\nContent-disposition: form-data; name=\"" + m_names[i] + "\"" +
						(m_fileNames[i] != null ? "; filename=\"" + m_fileNames[i] + "\"" : "") + "\r\n\r\n";
					var hb = Encoding.UTF8.GetBytes(head); ms.Write(hb, 0, hb.Length);
					ms.Write(m_data[i], 0, m_data[i].Length);
					ms.Write(new byte[] { 13, 10 }, 0, 2);
				}
				var end = Encoding.UTF8.GetBytes("--" + m_boundary + "--\r\n"); ms.Write(end, 0, end.Length);
				return ms.ToArray();
			}
		}
	}
}
