// Stand-in for UnityEngine.WWW and WWWForm: real HTTP requests through System.Net.Http, a form POSTed as Unity does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWWForm {
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data {
			get {
				var sb = new StringBuilder();
				foreach (var f in fields) sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW {
		static HttpClient client = new HttpClient();
		Task<byte[]> task;
		string failure;

		// Each request is answered before the constructor returns: under .NET on Linux the first request still in flight
		// when the start blocks reading its typed lines never completes.
		public WWW(string url, WWWForm form) {
			byte[] body = form.data;
			task = Fetch(() => {
				var content = new ByteArrayContent(body);
				content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
				return client.PostAsync(url, content);
			});
			task.Wait();
		}
		async Task<byte[]> Fetch(Func<Task<HttpResponseMessage>> send) {
			try {
				HttpResponseMessage r = await send();
				if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
				return await r.Content.ReadAsByteArrayAsync();
			} catch (Exception e) {
				failure = e.Message;
				return new byte[0];
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public byte[] bytes { get { return task.Result; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public string error { get { task.Wait(); return failure; } }
	}
}
