/*
 * Encodes and decodes a composite element (base.x is 48) of Header, Payload and Footer, always in
 * that order. Decode threads the offset through the three parts and returns early at the first
 * part whose io is false. Three unrelated static helpers forward to StringBuilder.ToString,
 * Environment.OSVersion and ExternalException.ErrorCode.
 */
using System;
using System.Text;

namespace XmlOpsu 
{
	internal sealed class MixedSequence : AsnElement 
	{
		internal KeyPacket Header = new KeyPacket();
		internal CertificateSignatureBlock Payload = new CertificateSignatureBlock();
		internal Asn1OctetString Footer = new Asn1OctetString();
		public MixedSequence() { base.x = 48; }
		public override void Encode(Asn1Writer writer) 
		{
			Asn1Writer content = new Asn1Writer();
			this.Header.Encode(content);
			Payload.Encode(content);
			Footer.Encode(content);
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override int Decode(byte[] data, int offset) 
		{
			offset = this.Header.P(data, offset);
			int result;
			bool ok = this.Header.io;
			if (!ok) { result = offset; }
			else 
			{
				offset = Payload.P(data, offset);
				ok = Payload.io;
				if (!ok) { result = offset; }
				else 
				{
					offset = Footer.P(data, offset);
					ok = Footer.io;
					if (!ok) { result = offset; }
					else 
					{
						offset = this.k(data, offset);
						result = offset;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// StringBuilder.ToString(start, length) throws ArgumentOutOfRangeException unless both
		/// arguments are non-negative and start + length is at most builder.Length. For a builder
		/// holding "abcdef", (2, 3) returns "cde".
		/// </summary>
		internal static string ToStringRange
			(System.Text.StringBuilder builder, int start, int length, int key1, int key2) 
		{
			return builder.ToString(start, length);
		}
		internal static System.OperatingSystem GetOperatingSystem(int key1, int key2) 
		{
			return System.Environment.OSVersion;
		}
		internal static int GetErrorCode(System.Runtime.InteropServices.ExternalException exception, 
			int key1, int key2) 
		{
			return exception.ErrorCode;
		}
	}
}
