// Stand-in for the engine's API (WWW and WWWForm: real HTTP to this machine, file:// reads), written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		volatile bool done;
		public string text = "", error;
		public byte[] bytes;
		public Texture2D texture;
		public Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public bool isDone { get { return done; } }
		/// <summary>
		/// Does nothing here, while Unity's WWW aborts a request that is still running and frees
		/// it.
		/// </summary>
		public void Dispose() { }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Uri u;
			if (Uri.TryCreate(url, UriKind.Absolute, out u) && (u.IsFile || u.IsLoopback)) Task.Run(() => Fetch(u, postData, headers));
			else { error = "Cannot resolve destination host"; done = true; }
		}

		async Task Fetch(Uri u, byte[] post, Dictionary<string, string> headers)
		{
			try
			{
				if (u.IsFile) bytes = File.ReadAllBytes(u.LocalPath);
				else
				{
					var m = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, u);
					if (post != null) m.Content = new ByteArrayContent(post);
					if (headers != null)
						foreach (var h in headers)
							if (!m.Headers.TryAddWithoutValidation(h.Key, h.Value)) m.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					if (post != null && m.Content.Headers.ContentType == null) m.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					var r = await http.SendAsync(m);
					bytes = await r.Content.ReadAsByteArrayAsync();
					foreach (var h in r.Headers.Concat(r.Content.Headers)) responseHeaders[h.Key] = string.Join(", ", h.Value);
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				text = Encoding.UTF8.GetString(bytes);
				if (bytes.Length > 0) texture = new Texture2D();
			}
			catch (Exception e) { error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; }
			done = true;
		}
	}

	public class WWWForm
	{
		List<string> fields = new List<string>();
		public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}
}
