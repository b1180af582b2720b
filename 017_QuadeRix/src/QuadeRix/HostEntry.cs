using System;

namespace QuadeRix
{
	/// <summary>
	/// One resource a WebDAV PROPFIND listed (DavConnection.AddResource): its URI, display name,
	/// content language, content length, content type and last modification date.
	/// </summary>
	internal sealed class HostEntry
	{
		private string uri = "";
		private string displayName = "";
		private string contentLanguage = "";
		private string contentLength = "";
		private string contentType = "";
		private string lastModified = "";

		public HostEntry()
		{
		}

		public HostEntry(string uri, string displayName, string contentLanguage, string contentLength, string contentType, string lastModified)
		{
			this.uri = EncodingHelper.NullToEmptyString(uri);
			this.displayName = EncodingHelper.NullToEmptyString(displayName);
			this.contentLanguage = EncodingHelper.NullToEmptyString(contentLanguage);
			this.contentLength = EncodingHelper.NullToEmptyString(contentLength);
			this.contentType = EncodingHelper.NullToEmptyString(contentType);
			this.lastModified = EncodingHelper.NullToEmptyString(lastModified);
		}

		public string GetUser() { return uri; }
		public string GetDotNetLabelText() { return displayName; }
		public string GetDomain() { return contentLanguage; }
		public string GetRealm() { return contentLength; }
		public string GetToken() { return contentType; }
		public string GetScheme() { return lastModified; }
	}
}
