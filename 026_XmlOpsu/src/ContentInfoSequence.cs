/*
 * Encodes a DER SEQUENCE of ContentInfo elements and supplies ContentInfo as the item type the
 * collection creates. Also holds two static pass-throughs.
 */
using System;
using System.Text;
using nsoftware.Sys.Internal.Public;
namespace XmlOpsu
{
	internal sealed class ContentInfoSequence : Asn1Collection
	{
		public ContentInfoSequence()
		{
			this.Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer mc = new Asn1Writer();
			int num = 0;
			while (num < this.Elements.ItemCount())
			{
				// Every element must be a ContentInfo. The first one that is not throws
				// AsnDecodeException 222 even though this is encoding, and nothing reaches writer
				// because the bytes sit in the local mc.
				bool flag = !(this.Elements.ItemAt(num) is ContentInfo);
				if (flag)
				{
					throw new AsnDecodeException(222, "Type validation error in ContentInfos.");
				}
				((ContentInfo)this.Elements.ItemAt(num)).Encode(mc);
				num++;
			}
			mc.WrapWithTag(this.Tag);
			writer.WriteBytes(mc.ToArray());
		}

		protected internal override AsnElement CreateItem()
		{
			AsnElement result = new ContentInfo();

			return result;
		}

		internal static Encoding GetBigEndianEncoding(int check1, int check2)
		{
			return Encoding.BigEndianUnicode;
		}

		internal static IntPtr CreateCertContext(int encodingType, byte[] encoded, int length, int check1, int check2)
		{
			return WinSSL.CertCreateCertificateContext(encodingType, encoded, length);
		}
	}
}
