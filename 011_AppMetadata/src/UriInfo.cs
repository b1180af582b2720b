/*
 * Wraps System.Uri for read access to its parts. The constructor throws UriFormatException for a
 * relative or malformed string, which LocalFileService.ResolvePath catches.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;

	internal sealed class UriInfo
	{
		private System.Uri uri;
		public UriInfo(string uri)
		{
			this.uri = new Uri(uri);
		}

		public string GetHost()
		{
			return uri.Host;
		}

		public string GetAbsolutePath()
		{
			return uri.AbsolutePath;
		}

		public string GetLocalPath()
		{
			return uri.LocalPath;
		}

		public int GetPort()
		{
			return uri.Port;
		}

		public string GetScheme()
		{
			return uri.Scheme;
		}

		public bool IsDefaultPort()
		{
			return uri.IsDefaultPort;
		}
	}
}
