/*
 * Encodes and decodes one SafeBag: a BER SEQUENCE of an object identifier, a value under explicit
 * context tag 160, and an optional attribute SET. The identifier chooses the codec for the value.
 * The attribute SET is detected by peeking at the next tag byte once, with parsedFlags.enabled
 * recording that the peek was done.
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
	/// Class for parsing SafeBag
	/// </summary>
	internal sealed class SafeBag : BerElement {	// For parsing pfx format file (PKCS#12)
		internal SafeBagId BagId = new SafeBagId();
		internal TaggedParameterCodec BagValue = new TaggedParameterCodec(160	/*0xA0	Explicit & Constructed*/);
		internal Pkcs12AttributeSet Attributes = new Pkcs12AttributeSet();
		PdfDocument.PdfFlags parsedFlags = new PdfDocument.PdfFlags();

		public SafeBag() : base() {
                        parsedFlags.enabled = false;
			tag = 48;				// SEQUENCE
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();

			BagId.WriteTo(berOut);
			BagValue.WriteTo(berOut);
			if (Attributes.IsLengthKnown()) {
				Attributes.SetTag(49);
				Attributes.WriteTo(berOut);
			}
			berOut.SetDepth(tag);	// SEQUENCE structure

			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = BagId.Decode(data, offset);
			if (!BagId.finished)
				return(offset);
			else {
				Exception exception = null;
				// Only the two bag types checked here are accepted; any other identifier, once
				// BagId is finished, raises ConnectionException 224 before the value is read.
				if (TextHelper2.Matches<string, string>(BagId.Oid, "1.2.840.113549.1.12.10.1.2", 350, 361)) {	// PKCS8ShroudedKeyBag
					offset = BagValue.DecodeWith(data, offset, new DerivedPairSequenceCodec());
					if (!BagValue.finished)
						return (offset);
				}
				else
				if (TextHelper2.Matches<string, string>(BagId.Oid, "1.2.840.113549.1.12.10.1.3", 429, 410)) {	// CertBag
					offset = BagValue.DecodeWith(data, offset, new DigestAlgorithmCodec());
					if (!BagValue.finished)
						return (offset);
				}
				else
					exception = new ConnectionException(224, "Unrecognized Content-Type object identifier " + BagId.Oid);
				if (exception != null)
					throw exception;

				// With no byte after the value, the bag ends without attributes and the probe is
				// not run.
				if (offset >= data.Length)
					return(SkipEndOfContents(data, offset));
				if (!parsedFlags.enabled) 
					this.ProbeAttributes(data, offset);
				if (Attributes.IsLengthKnown()) 
					offset = Attributes.Decode(data, offset);
			}
                        return(SkipEndOfContents(data, offset));
		}
		/// <summary>
		/// Marks Attributes present exactly when the byte at offset is 0x31, the SET tag, and sets
		/// parsedFlags.enabled so later DecodeContent calls reuse the result.
		/// </summary>
		private void ProbeAttributes(byte[] data, int offset)
		{
			if (ReadByte(data, offset) == 0x31)	// SET
				Attributes.SetLengthKnown(true);
			else
				Attributes.SetLengthKnown(false);
                        parsedFlags.enabled = true;
		}
	}
}
