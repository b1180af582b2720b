/*
 * Encodes and decodes an ASN.1 SEQUENCE with tag 48 that holds a header sequence, an octet string
 * of data and an optional INTEGER. The integer is written only while it is enabled. On decode it
 * is treated as present when the next tag read is 2, the ASN.1 INTEGER tag; otherwise it is
 * disabled, so re-encoding omits it. Two static pass-throughs resolve a host name and create a web
 * request.
 */
using System.Net;

namespace shared30l
{
	internal sealed class EncryptedData : Asn1Object
	{
		internal EncodedSettingsSequence Header = new EncodedSettingsSequence();

		internal Asn1OctetString Data = new Asn1OctetString();

		internal Asn1Int Attributes = new Asn1Int();

		public EncryptedData()
		{
			base.Tag = 48;
		}

		public override void Encode(AsnStream output)
		{
			AsnStream stream = new AsnStream();
			this.Header.Encode(stream);
			this.Data.Encode(stream);
			if (this.Attributes.IsEnabled())
			{
				this.Attributes.Encode(stream);
			}
			stream.SetTag(base.Tag);
			output.WriteRaw(stream.BuildBytes(), stream.GetDefiniteMode(), stream.GetBytesWritten(), stream.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream stream = input.Duplicate();
			this.CheckTagExact(stream);
			this.Header.DecodeFrom(stream);
			this.Data.DecodeFrom(stream);
			if (stream.TryReadRawInt() == 2)
			{
				this.Attributes.SetEnabled(true);
				this.Attributes.DecodeFrom(stream);
			}
			else
			{
				this.Attributes.SetEnabled(false);
			}
			stream.ReadEndOfContents();
		}

		internal static IPHostEntry ResolveHost(string host, int keyA, int keyB)
		{
			return Dns.GetHostEntry(host);
		}

		internal static WebRequest CreateWebRequest(string url, int keyA, int keyB)
		{
			return WebRequest.Create(url);
		}
	}
}
