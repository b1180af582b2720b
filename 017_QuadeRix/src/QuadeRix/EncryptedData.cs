/*
 * Encodes and decodes a BER SEQUENCE of Version, Salt and Content, followed by an optional Trailer
 * carried under context tag 160 (0xA0). The constructor marks Trailer absent. Decoding marks it
 * present only when the byte after Content is 160, and WriteTo emits it only while it is marked
 * present.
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
	/// <summary>
	/// Class for parsing EncryptedData
	/// </summary>
	internal class EncryptedData : BerElement {	// For parsing pfx format file (PKCS#12)
		internal IntegerDecoder Version = new IntegerDecoder();
		internal RasEntryBuilder Salt = new RasEntryBuilder();
		internal ObjectToString Content = new ObjectToString();
		internal PrivateKeyAttributes Trailer = new PrivateKeyAttributes();
		private bool probed = false;
		public EncryptedData() : base() {
			tag = 48;				// SEQUENCE

			Trailer.SetLengthKnown(false);
			Trailer.tag = (160);
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();

			Version.WriteTo(berOut);
			Salt.WriteTo(berOut);
			Content.WriteTo(berOut);
			if (Trailer.IsLengthKnown()) 
			{
				Trailer.SetTag(160	/*0xA0	Explicit & Constructed*/);
				Trailer.WriteTo(berOut);
			}
			berOut.SetDepth(tag);	// SEQUENCE structure

			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			// endIndex marks the end of this SEQUENCE's content. For example, content starting at
			// 10 with contentLength 40 ends at 50; if Content finishes exactly there, no Trailer
			// can follow and no probe is made.
			int endIndex = offset + contentLength;

			offset = Version.Decode(data, offset);
			if (!Version.finished) 
				return(offset);
			offset = Salt.Decode(data, offset);
			if (!Salt.finished)
				return(offset);
			offset = Content.Decode(data, offset);
			if (!Content.finished)
				return(offset);
			if (offset == endIndex)
				return (SkipEndOfContents(data, offset));
			if (!probed) {
				if (offset >= data.Length)
					return(offset);
				if (ReadByte(data, offset) == 160)
					Trailer.SetLengthKnown(true);
				probed = true;
			}
			if (Trailer.IsLengthKnown()) 
				offset = Trailer.Decode(data, offset); // ContextSpecificTag
			return(SkipEndOfContents(data, offset));
		}
	}
}
