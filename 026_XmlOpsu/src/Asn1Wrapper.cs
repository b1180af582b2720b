/*
 * Has the same layout as the envelope: a DER SEQUENCE with a header, a body and an optional
 * trailer. It is encoded into a scratch writer and wrapped in tag 48, and decoded in order with
 * early returns whenever a part is not Decoded.
 */
using System;
using System.Collections;
namespace XmlOpsu
{
	internal sealed class Asn1Wrapper : AsnElement
	{
		internal DigestedData header = new DigestedData();

		internal EncodableCrypto body = new EncodableCrypto();

		internal ErrorFormatter trailer = new ErrorFormatter();

		private bool trailerChecked = false;

		public Asn1Wrapper()
		{
			this.Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer mc = new Asn1Writer();
			this.header.Encode(mc);
			this.body.Encode(mc);
			bool flag = !this.trailer.IsPresent();
			if (!flag)
			{
				this.trailer.Encode(mc);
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
			offset = this.body.Parse(data, offset);
			if (!this.body.Decoded)
			{
				return offset;
			}
			if (!this.trailerChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.DetectTrailer(data, offset);
			}
			if (this.trailer.IsPresent())
			{
				offset = this.trailer.Parse(data, offset);
			}
			offset = this.SkipToEnd(data, offset);

			return offset;
		}

		private void DetectTrailer(byte[] data, int offset)
		{
			// Unlike the envelope, presence is set both ways here: a next tag of 2 (INTEGER) marks
			// the trailer present, and any other tag clears it.
			this.trailer.SetPresent(this.PeekTag(data, offset) == 2);
			this.trailerChecked = true;
		}

		/// <summary>
		/// The static pass-throughs below ignore check1 and check2.
		/// </summary>
		internal static char ToUpperChar(char value, int check1, int check2)
		{
			return char.ToUpper(value);
		}

		internal static void TrimList(ArrayList list, int index, int count, int check1, int check2)
		{
			list.RemoveRange(index, count);
		}
	}
}
