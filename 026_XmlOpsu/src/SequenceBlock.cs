/*
 * Encodes and decodes a composite element (base.x is 48) of a DefaultTagHolder followed by a
 * ValidityPeriod. Decode stops at the first field whose io is false. The static methods are
 * unrelated forwarders to WebResponse.Headers, Capture.Length, the certificate library's
 * issuer-blob and certificate-lookup calls, and File.ReadAllBytes.
 */
using System;

namespace XmlOpsu 
{
	internal sealed class SequenceBlock : AsnElement 
	{
		internal DefaultTagHolder FirstField = new DefaultTagHolder();
		internal ValidityPeriod SecondField = new ValidityPeriod();
		public SequenceBlock() { base.x = 48; }
		public override void Encode(Asn1Writer writer) 
		{
			Asn1Writer content = new Asn1Writer();
			FirstField.Encode(content);
			SecondField.Encode(content);
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override int Decode(byte[] data, int offset) 
		{
			offset = FirstField.P(data, offset);
			int result;
			bool ok = FirstField.io;
			if (!ok) { result = offset; }
			else 
			{
				offset = SecondField.P(data, offset);
				ok = SecondField.io;
				if (!ok) { result = offset; }
				else 
				{
					offset = this.k(data, offset);
					result = offset;
				}
			}
			return result;
		}
		internal static System.Net.WebHeaderCollection GetHeaders
			(System.Net.WebResponse response, int key1, int key2) 
		{
			return response.Headers;
		}
		/// <summary>
		/// Capture.Length is the number of characters matched; for "abc" matched inside "xxabc" it
		/// is 3.
		/// </summary>
		internal static int GetCaptureLength(System.Text.RegularExpressions.Capture capture, int key1, 
			int key2) 
		{
			return capture.Length;
		}
		internal static nsoftware.Sys.Internal.Public.CRYPT_BLOB GetIssuerBlob
			(System.IntPtr certificate, int key1, int key2) 
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.
				GetIssuerBlob(certificate);
		}
		internal static System.IntPtr FindCertificate
			(System.IntPtr store, string subject, byte[] thumbprint, int key1, int key2) 
		{
			return nsoftware.Sys.Internal.Public.CertLib.FindCert(store, subject, thumbprint);
		}
		/// <summary>
		/// File.ReadAllBytes loads the whole file into one array, and throws, for example
		/// FileNotFoundException, when the path does not exist.
		/// </summary>
		internal static byte[] ReadFileBytes
			(string path, int key1, int key2) 
		{
			return System.IO.File.ReadAllBytes(path);
		}
	}
}
