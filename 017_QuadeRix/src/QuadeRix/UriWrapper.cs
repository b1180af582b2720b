/*
 * Parses a URI string once in the constructor and exposes its parts from the stored Uri.
 * GetDefaultPort maps four schemes to well-known ports.
 */
using System;
namespace QuadeRix {
	internal class UriWrapper {
		private BusConnectionBase.UriHolder holder=new BusConnectionBase.UriHolder();
		public UriWrapper(string uri){
			// new Uri(string) throws UriFormatException for a relative or malformed string, so the
			// parts are read from an absolute URI.
			holder.BaseUri=new Uri(uri);
		}
		public string GetAbsoluteUri(){
			return holder.BaseUri.AbsoluteUri;
		}
		public string GetHost(){
			return holder.BaseUri.Host;
		}
		public string GetLocalPath(){
			return holder.BaseUri.LocalPath;
		}
		public string GetQuery(){
			return holder.BaseUri.Query;
		}
		public int GetPort(){
			return holder.BaseUri.Port;
		}
		/// <summary>
		/// Example: "https" gives 443, while an unlisted scheme such as "mailto" gives -1.
		/// Uri.Scheme is lowercase, so the exact comparisons match.
		/// </summary>
		public int GetDefaultPort(){
			string scheme=this.GetScheme();
			int port=-1;
			if(string.Equals(scheme,"http")) {
				port=80;
			} else if(string.Equals(scheme,"https")) {
				port=443;
			} else if(string.Equals(scheme,"ftp")) {
				port=21;
			} else if(string.Equals(scheme,"ssh")) {
				port=22;
			}
			return port;
		}
		public string GetScheme(){
			return holder.BaseUri.Scheme;
		}
		public bool IsAbsolute(){
			return holder.BaseUri.IsAbsoluteUri;
		}
	}
}
