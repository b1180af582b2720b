/*
 * Encodes and decodes a BER SEQUENCE of an AlgorithmWithParameters, an OctetString2 and an
 * optional INTEGER Trailer. The constructor sets IsDefinite false, and the code uses it as the
 * flag that the tag after Data has been inspected. ProbeTrailer marks Trailer present only when
 * that byte is 2, the INTEGER tag, and WriteTo emits Trailer only under the same mark.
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
	internal sealed class SafeContentsInfo : BerElement {
		internal AlgorithmWithParameters Version;
		internal OctetString2 Data;
		internal IntegerDecoder Trailer;
		public SafeContentsInfo() {
			Version = new AlgorithmWithParameters();
			Data = new OctetString2();
			Trailer = new IntegerDecoder();
			IsDefinite = false;
			tag = 48;	// SEQUENCE
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();

			Version.WriteTo(berOut);
			Data.WriteTo(berOut);
			if (Trailer.IsLengthKnown())
				Trailer.WriteTo(berOut);

			berOut.SetDepth(tag);	// SEQUENCE structure
			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = Version.Decode(data, offset);
			if (!Version.finished)
				return (offset);
			offset = Data.Decode(data, offset);
			if (!Data.finished)
				return (offset);
			if (!IsDefinite) {
				// If Data ends at the end of the buffer, the probe waits and IsDefinite stays
				// false.
				if (offset >= data.Length)
					return (offset);
				this.ProbeTrailer(data, offset);
			}
			if (Trailer.IsLengthKnown())
				offset = Trailer.Decode(data, offset);
			return (SkipEndOfContents(data, offset));
		}
		private void ProbeTrailer(byte[] data, int offset)
		{
			Trailer.SetLengthKnown(ReadByte(data, offset) == 2);	// INTEGER
			IsDefinite = true;
		}
	}
}
