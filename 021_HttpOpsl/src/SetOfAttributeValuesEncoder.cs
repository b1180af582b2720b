/*
 * Encodes a SET (tag 49) of AuthSafe items. Any other item type is rejected with HttpOpsException
 * 222 before anything reaches the caller's writer, and CreateChild supplies AuthSafe for new
 * children. The static helpers read a culture's CompareInfo, decode Base64 text and read the
 * length of a regex capture.
 */
namespace HttpOpsl
{
	internal sealed class SetOfAttributeValuesEncoder
		: Asn1Collection
	{
		public SetOfAttributeValuesEncoder()
		{
			   this.th = 49;
		}

		public override void Encode(BerReader writer)
		{
			object content = new BerReader();
			for (int index = 0; index < this.x.G(); ++index)
			{
				if (!(this.x.N(index) is AuthSafe))
					throw new HttpOpsException(222, "Type validation error in SetOfAttributeValues.");

				((AuthSafe)this.x.N(index)).Encode(content as BerReader);
			}
			((BerReader)content).SetLength(this.th);
			writer.WriteEncodedChunk(((BerReader)content).EncodeChunk());
		}

		protected internal override AsnElement CreateChild()
		{
			object child = new AuthSafe();
			return (AsnElement)child;

		}

		internal static System.Globalization.CompareInfo GetCompareInfo<T0>(T0 culture, char selector, int seed) where T0: System.Globalization.CultureInfo
		{
			return culture.CompareInfo;
		}

		internal static byte[] DecodeBase64Bytes<T0>(T0 text, char selector, int seed) where T0: class
		{
			// FromBase64String throws FormatException on malformed text and ArgumentNullException
			// on null.
			return System.Convert.FromBase64String((string)(object)text);
		}

		internal static int CaptureLength<T0>(T0 capture, int selector, int seed) where T0: System.Text.RegularExpressions.Capture
		{
			return capture.Length;
		}
	}
}
