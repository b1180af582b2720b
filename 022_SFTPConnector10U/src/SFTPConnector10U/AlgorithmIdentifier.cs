/*
 * Encodes and decodes a tag-48 element made of three integer elements: Algorithm, Parameters and
 * PublicKeyData. WriteTo collects their encodings in that order in a fresh Asn1Reader. That reader
 * then builds, with this element's tag, the bytes written to output. DecodeContent reads the three
 * elements back in the same order.
 */
using System;
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class AlgorithmIdentifier : AsnElement
	{
		internal AsnIntegerElement Algorithm = new AsnIntegerElement();

		internal AsnIntegerElement Parameters = new AsnIntegerElement();

		internal AsnIntegerElement PublicKeyData = new AsnIntegerElement();

		public AlgorithmIdentifier()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			this.Algorithm.WriteTo(content);
			this.Parameters.WriteTo(content);
			this.PublicKeyData.WriteTo(content);
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		/// <summary>
		/// The offset is passed through each decode and returned. For example, if Parameters
		/// reports incomplete, PublicKeyData is never read, the offset after Parameters is
		/// returned, and the end-of-content step is skipped.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.Algorithm.Decode(data, offset);
			int result;
			bool flag = this.Algorithm.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = this.Parameters.Decode(data, offset);
				flag = this.Parameters.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					offset = this.PublicKeyData.Decode(data, offset);
					flag = this.PublicKeyData.IsComplete;
					if (!flag)
					{
						result = offset;
					}
					else
					{
						offset = this.DecodeEndOfContent(data, offset);
						result = offset;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Upper-cases value with char.ToUpper, so the current culture decides the mapping.
		/// </summary>
		internal static char NormalizeChar(char value, char key1, short key2)
		{
			return char.ToUpper(value);
		}
	}
}
