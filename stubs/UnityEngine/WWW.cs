// Stand-in for the engine's UnityEngine.WWW (the engine is not rebuilt): a real HTTP POST of postData
// with the given headers. error is null on success, else the failure; bytes is the reply body.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW {
		static readonly HttpClient client = new HttpClient();
		volatile bool done;

		public WWW(string url, byte[] postData, Hashtable headers) {
			Task.Run(() => this.post(url, postData, headers));
		}

		public bool isDone {
			get { return this.done; }
		}

		public string error { get; private set; }

		public byte[] bytes { get; private set; }

		async Task post(string url, byte[] postData, Hashtable headers) {
			try {
				var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData) };
				if(headers != null) {
					foreach(DictionaryEntry header in headers) {
						request.Headers.TryAddWithoutValidation((string)header.Key, (string)header.Value);
					}
				}
				using(var response = await client.SendAsync(request)) {
					this.bytes = await response.Content.ReadAsByteArrayAsync();
					if(!response.IsSuccessStatusCode) {
						this.error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			} catch(Exception e) {
				this.error = e.Message;
			} finally {
				this.done = true;
			}
		}
	}
}
