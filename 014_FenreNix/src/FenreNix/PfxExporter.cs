/*
 * Encodes and decodes an attribute as a SEQUENCE of its type followed by its set of values. Type
 * and Values are aliases for those two fields. Decoding checks the tag, reads the two members in
 * that order and then consumes end-of-contents. The static helpers return null unless their key
 * arguments XOR to the expected constant.
 */
using System;
using System.IO;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
	internal class PfxExporter : AsnElement {
		internal sealed class ExportStamp {
			internal DateTime Timestamp;

			internal ExportStamp() {
			}
		}

		internal CryptoTables Tags = new CryptoTables();

		internal AttributeSetOfValues Details = new AttributeSetOfValues();

		// The names its callers use for the attribute's type and values.
		internal CryptoTables Type { get { return Tags; } }
		internal AttributeSetOfValues Values { get { return Details; } }

		public PfxExporter() {
			Tag = 48;
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			Tags.EncodeTo(inner);
			Details.EncodeTo(inner);
			inner.BeginSequence();
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			Tags.DecodeFrom(inner);
			Details.DecodeFrom(inner);
			inner.ConsumeEndOfContents();
		}

		internal static string GetFullName<T0>(T0 fileSystemInfo, char chA, char chB) where T0 : FileSystemInfo {
			string result = null;
			if ((chA ^ chB) == 59) {
				result = fileSystemInfo.FullName;
			}

			return result;
		}

		internal static byte[] ExportPfxStore<T0>(int kind, IntPtr handle, CRYPT_BLOB cryptBlob, T0 password, uint dwFlags,
			int keyA, int keyB) where T0 : class {
			Array array = null;
			if ((keyA ^ keyB) == 79) {
				array = CertMgrLib.GetPFXExportCertStore(kind, handle, cryptBlob, (string)(object)password, dwFlags);
			}

			// The as-cast also gives null when the store export returns an array that is not a
			// byte array.
			return array as byte[];
		}
	}
}
