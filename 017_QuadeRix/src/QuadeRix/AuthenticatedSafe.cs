/*
 * Encodes and decodes a BER SEQUENCE of an integer Version, a ContentInfoParser and an optional
 * SafeContentsInfo, in that order. Decoding stops at the first field that is not yet finished, and
 * it peeks at the tag byte after ContentInfos to tell whether SafeBags is present. WriteTo emits
 * SafeBags only under that same flag, so a missing SafeBags stays missing on a round trip.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace QuadeRix {
	internal sealed class AuthenticatedSafe : BerElement {
		internal SafeContentsInfo SafeBags = new SafeContentsInfo();
		internal ContentInfoParser ContentInfos = new ContentInfoParser();
		internal IntegerDecoder Version = new IntegerDecoder();
		private bool probed = false;
		public AuthenticatedSafe() {
			tag = 48;	// SEQUENCE
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();

			Version.WriteTo(berOut);
			ContentInfos.WriteTo(berOut);
			if (SafeBags.IsLengthKnown())
				SafeBags.WriteTo(berOut);

			berOut.SetDepth(tag);	// SEQUENCE Structure
			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = Version.Decode(data, offset);
			if (!Version.finished) 
				return (offset);
			offset = ContentInfos.Decode(data, offset);
			if (!ContentInfos.finished)
				return (offset);
			// The check runs only once; if no byte follows yet, probed stays false so a later call
			// repeats it.
			if (!probed) {
				if (offset >= data.Length)
					return(offset);
				if (ReadByte(data, offset) == 48)
					SafeBags.SetLengthKnown(true);
				probed = true;
			}
			if (SafeBags.IsLengthKnown())
				offset = SafeBags.Decode(data, offset);
			return(SkipEndOfContents(data, offset));
		}
	}
}
