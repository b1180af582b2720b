/*
 * Encodes and decodes one SEQUENCE of three parts: a content-type OID, a [0]-tagged content whose
 * codec is chosen from that OID, and an optional SET of attributes whose definite-length flag
 * marks whether it is present. The static helpers call platform certificate routines only when
 * their two key arguments XOR to the expected constant; otherwise they return null or IntPtr.Zero.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
	internal sealed class ContentInfo : AsnElement {
		internal DataContent Type = new DataContent();

		internal ContentWrapper Content = new ContentWrapper(160);

		internal Pkcs12AttributeSet Attributes = new Pkcs12AttributeSet();

		public ContentInfo() {
			Tag = 48;
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			Type.EncodeTo(inner);
			Content.EncodeTo(inner);
			if (Attributes.IsDefiniteLength()) {
				Attributes.SetTag(49);
				Attributes.EncodeTo(inner);
			}

			inner.SetCounter(Tag);
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			Type.DecodeFrom(inner);
			CodecException ex = null;
			// Only these two object identifiers have a content codec. For any other OID the
			// attributes and end-of-contents are still read, and the saved error is thrown only
			// after that.
			if (Type.text == "1.2.840.113549.1.12.10.1.2") {
				Content.ReplaceInner(inner, new DefaultMessageCodec());
			} else if (Type.text == "1.2.840.113549.1.12.10.1.3") {
				Content.ReplaceInner(inner, new ContentCodec());
			} else {
				ex = new CodecException(224, "Unrecognized Content-Type object identifier " + Type.text);
			}

			if (inner.TryReadByte() == 49) {
				Attributes.SetDefiniteLength(true);
				Attributes.DecodeFrom(inner);
			} else {
				Attributes.SetDefiniteLength(false);
			}

			inner.ConsumeEndOfContents();
			if (ex != null) {
				throw ex;
			}
		}

		/// <summary>
		/// password must be a string or null, because any other class type makes the cast throw
		/// InvalidCastException.
		/// </summary>
		internal static IntPtr OpenPfxStore<T0>(byte[] data, T0 password, short keyA, short keyB) where T0 : class {
			IntPtr result = IntPtr.Zero;
			if ((keyA ^ keyB) == 33) {
				result = CertLib.OpenPFXStore(data, (string)(object)password);
			}

			return result;
		}

		internal static string GetExtensionOid(IntPtr extension, short keyA, short keyB) {
			string result = null;
			if ((keyA ^ keyB) == 64) {
				result = CertLib.GetExtensionOid(extension);
			}

			return result;
		}

		internal static string FindOidName(uint keyType, byte[] key, int groupId, int keyA, short keyB) {
			string result = null;
			if ((keyA ^ keyB) == 59) {
				result = WinSSL.CryptFindOIDInfoReturnString(keyType, key, groupId);
			}

			return result;
		}
	}
}
