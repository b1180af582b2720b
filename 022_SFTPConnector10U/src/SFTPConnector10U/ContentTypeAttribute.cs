/*
 * Encodes and decodes a tag-48 pair: an object identifier, then a value wrapped under tag 160.
 * When decoding, the value is read as a UTF-8 string element only when the identifier equals one
 * hard-coded string.
 */
using System;
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class ContentTypeAttribute : AsnElement
	{
		internal AsnObjectIdentifierElement ContentId = new AsnObjectIdentifierElement();

		internal TaggedValue2 Contents = new TaggedValue2(160);

		public ContentTypeAttribute()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			this.ContentId.WriteTo(content);
			this.Contents.WriteTo(content);
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.ContentId.Decode(data, offset);
			object error;
			int result;
			bool flag = this.ContentId.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				error = null;
				// The identifier is compared with the fixed string through
				// CodeLengthEncoder.AreStringsEqual. On a match, Contents is decoded, and decoding
				// returns early if Contents is incomplete. Any other identifier leaves Contents
				// undecoded and goes straight to the end-of-content step.
				flag = !CodeLengthEncoder.AreStringsEqual<string, string>(this.ContentId.ObjectIdentifier, "1.3.6.1.4.1.311.20.2.3", 'ă', 311);
				if (!flag)
				{
					offset = this.Contents.DecodeTagged(data, offset, new AsnUtf8StringElement());
					flag = this.Contents.IsComplete;
					if (!flag)
					{
						return offset;
					}
				}
				else
				{
					error = new SftpException2(224, StringJoiner.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", this.ContentId.ObjectIdentifier, 236, '\u009E'));
				}
				offset = this.DecodeEndOfContent(data, offset);
				result = offset;
			}
			return result;
		}

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct EncodedPayload
        {
            internal byte[] Bytes;
        }
    }
}
