using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// The decompressor of an S/MIME "application/pkcs7-mime; smime-type=compressed-data" part
	/// read by SmimeReader. H collects the part's body (base64 when its headers say so); y decodes
	/// it, unpacks the CMS compressed-data (ZLIB) and hands the content on: to the signed layer
	/// when the part lies outside the signature (quoted false), to the plain content when inside.
	/// It also holds SshConnection's session holder (SshSessionHolder).
	/// </summary>
	internal sealed class CmsCompressionStream
	{
		internal sealed class SshSessionHolder
		{
			internal FileAttributeHelper Session;
		}

		private readonly IBlockSink owner;
		private readonly bool base64;
		private readonly bool quoted;
		private readonly MemoryStream data = new MemoryStream();

		public CmsCompressionStream(IBlockSink owner, string headers, bool quoted)
		{
			this.owner = owner;
			this.quoted = quoted;
			foreach (string line in (headers ?? "").Split('\n'))
			{
				string text = line.Trim().ToLowerInvariant();
				if (text.StartsWith("content-transfer-encoding:") && text.IndexOf("base64", StringComparison.Ordinal) > 0)
				{
					base64 = true;
				}
			}
		}

		public void H(byte[] buffer, int offset, int count)
		{
			data.Write(buffer, offset, count);
		}

		public void y()
		{
			byte[] encoded = data.ToArray();
			if (base64)
			{
				encoded = Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(encoded));
			}
			byte[] content;
			try
			{
				content = new Org.BouncyCastle.Cms.CmsCompressedData(encoded).GetContent();
			}
			catch (Exception ex)
			{
				throw new ConnectionException(ex);
			}
			if (quoted)
			{
				owner.WritePlainContent(content, 0, content.Length);
			}
			else
			{
				owner.WriteSignedLayer(content, 0, content.Length);
			}
		}
	}
}
