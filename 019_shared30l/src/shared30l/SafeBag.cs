/*
 * Encodes and decodes a SEQUENCE of an object identifier, an ObjectConcatenator value created with
 * 160, and an optional attribute set. Decoding chooses the value's inner type from the identifier:
 * PkcsShroudedKeyBag uses StreamHelpers and CertBagOid uses ContentTypeAttribute. For an unknown
 * identifier the error is only held. It is thrown after the attribute set and end-of-contents have
 * been read.
 */
using System;
using System.Net;

namespace shared30l
{
	internal sealed class SafeBag : Asn1Object
	{
		internal UtcTime ObjectId = new UtcTime();

		internal ObjectConcatenator Value = new ObjectConcatenator(160);

		internal Pkcs12AttrSet Attributes = new Pkcs12AttrSet();

		public SafeBag()
		{
			base.Tag = 48;
		}

		public override void Encode(AsnStream output)
		{
			AsnStream stream = new AsnStream();
			this.ObjectId.Encode(stream);
			this.Value.Encode(stream);
			if (this.Attributes.IsEnabled())
			{
				// The attribute set is always written with tag 49, the SET tag, which is the tag
				// decoding checks for.
				this.Attributes.SetTag(49);
				this.Attributes.Encode(stream);
			}
			stream.SetTag(base.Tag);
			output.WriteRaw(stream.BuildBytes(), stream.GetDefiniteMode(), stream.GetBytesWritten(), stream.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream stream = input.Duplicate();
			this.CheckTagExact(stream);
			this.ObjectId.DecodeFrom(stream);
			ServiceException ex = null;
			if (StringHelper.AreEqual(this.ObjectId.Oid, ObjectIdentifiers.PkcsShroudedKeyBag, 630, 533))
			{
				this.Value.SetInnerAndDecode(stream, new StreamHelpers());
			}
			else
			{
				if (StringHelper.AreEqual(this.ObjectId.Oid, ObjectIdentifiers.CertBagOid, 826, 857))
				{
					this.Value.SetInnerAndDecode(stream, new ContentTypeAttribute());
				}
				else
				{
					ex = new ServiceException(224, CryptoParameters.ConcatStrings("Unrecognized Content-Type object identifier ", this.ObjectId.Oid, 800, 831));
				}
			}
			if (stream.TryReadRawInt() == 49)
			{
				this.Attributes.SetEnabled(true);
				this.Attributes.DecodeFrom(stream);
			}
			else
			{
				this.Attributes.SetEnabled(false);
			}
			stream.ReadEndOfContents();
			if (ex != null)
			{
				throw ex;
			}
		}

		internal static void SetAllowAutoRedirect(HttpWebRequest request, bool allow, int keyA, int keyB)
		{
			request.AllowAutoRedirect = allow;
		}

		internal static long DoubleToBits(double value, int keyA, int keyB)
		{
			return BitConverter.DoubleToInt64Bits(value);
		}
	}
}
