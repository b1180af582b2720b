using System;
using System.IO;
using System.Net;

namespace FenreNix
{
	/// <summary>
	/// A plain HTTP client: Fetch fetches a URL with GET and reads the answer, telling the event
	/// target, when it is an IHeaderWriter, each response header; SetTimeout sets the timeout in seconds.
	/// </summary>
	internal class HttpGetClient
	{
		private object eventTarget;
		private int timeoutSeconds = 100;

		public HttpGetClient(object eventTarget, object state) {
			this.eventTarget = eventTarget;
		}

		public void SetTimeout(int seconds) {
			timeoutSeconds = seconds;
		}

		public void Fetch(string url) {
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
			request.Timeout = timeoutSeconds * 1000;
			using (HttpWebResponse response = (HttpWebResponse) request.GetResponse()) {
				IHeaderWriter writer = eventTarget as IHeaderWriter;
				if (writer != null) {
					foreach (string name in response.Headers.AllKeys) {
						writer.AddHeader(name + ": " + response.Headers[name]);
					}
				}
				using (Stream body = response.GetResponseStream()) {
					body.CopyTo(Stream.Null);
				}
			}
		}

		/// <summary>
		/// The month of a time.
		/// </summary>
		internal static int CC(ref DateTime time, int key1, char key2) {
			return time.Month;
		}
	}
}
