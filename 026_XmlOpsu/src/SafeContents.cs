/*
 * Decodes and encodes a DER SEQUENCE made of an OID, a [0] explicit tagged value (tag 160) and an
 * optional SET of attributes (tag 49). The OID chooses how the tagged content is decoded: the Data
 * and EnvelopedData identifiers each pick their own decoder. Any other OID leaves the tagged value
 * unparsed, so the attribute probe starts right after the OID.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace XmlOpsu
{
	internal sealed class SafeContents : AsnElement
	{
		internal Asn1OidIdentifier header = new Asn1OidIdentifier();

		internal ExplicitTaggedValue items = new ExplicitTaggedValue(160);

		internal Asn1AttributeSet attributes = new Asn1AttributeSet();

		private bool attributesChecked = false;

		public SafeContents()
		{
			this.Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer mc = new Asn1Writer();
			this.header.Encode(mc);
			this.items.Encode(mc);
			bool flag = !((AsnElement)this.attributes).IsPresent();
			if (!flag)
			{
				// The tag is forced to 49 (SET) each time before encoding.
				this.attributes.SetTag(49);
				this.attributes.Encode(mc);
			}
			mc.WrapWithTag(this.Tag);
			writer.WriteBytes(mc.ToArray());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = this.header.Parse(data, offset);
			if (!this.header.Decoded)
			{
				return offset;
			}
			if (HmacSha1.StringsEqual(this.header.Value, Asn1Oids.Data, 427, 481))
			{
				offset = this.items.DecodeWithContent(data, offset, new Asn1DataDecoder());
				if (!this.header.Decoded)
				{
					return offset;
				}
			}
			else if (HmacSha1.StringsEqual(this.header.Value, Asn1Oids.EnvelopedData, 476, 406))
			{
				offset = this.items.DecodeWithContent(data, offset, new Asn1EnvelopedDecoder());
				if (!this.header.Decoded)
				{
					return offset;
				}
			}
			// At the end of data the attribute probe is skipped and presence keeps its prior
			// value.
			bool flag = offset >= data.Length;
			if (!flag)
			{
				flag = !this.attributesChecked;
				if (flag)
				{
					this.DetectAttributes(data, offset);
				}
				flag = !((AsnElement)this.attributes).IsPresent();
				if (!flag)
				{
					offset = this.attributes.Parse(data, offset);
				}
			}
			offset = this.SkipToEnd(data, offset);

			return offset;
		}

		private void DetectAttributes(byte[] data, int offset)
		{
			// Presence is decided only by whether the next tag is 49, and the check runs once per
			// instance.
			bool flag = this.PeekTag(data, offset) == 49;
			if (flag)
			{
				this.attributes.SetPresent(true);
			}
			else
			{
				this.attributes.SetPresent(false);
			}
			this.attributesChecked = true;
		}

		internal static bool IsDifferentHandle(IntPtr first, IntPtr second, int check1, int check2)
		{
			return first != second;
		}

		internal static void OpenStore(X509Store store, OpenFlags flags, int check1, int check2)
		{
			store.Open(flags);
		}

		internal static string FormatLong(long value, int check1, int check2)
		{
			return Convert.ToString(value);
		}
	}
}
