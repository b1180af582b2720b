/*
 * Holds an ASN.1 SEQUENCE OF ContentChoice entries in a NodeList. Encode writes every entry inside
 * one tag-48 wrapper and throws error 222 if an entry is not a ContentChoice. DecodeFrom rebuilds
 * the list by reading ContentChoice values until the duplicated stream reports its end.
 */
using System;

namespace shared30l
{
	internal sealed class ContentInfoList : Asn1Object
	{
		internal NodeList Entries = new NodeList();

		public ContentInfoList()
		{
			this.Tag = 48;
		}

		public void AddContentInfo(ContentChoice content)
		{
			Asn1Object.AddOrIndexOf(this.Entries, content, 630, 634);
		}

		public override void Encode(AsnStream output)
		{
			AsnStream stream = new AsnStream();
			for (int i = 0; i < this.Entries.GetCount(); i++)
			{
				if (!(this.Entries.GetAt(i) is ContentChoice))
				{
					throw new ServiceException(222, "Type validation error in ContentInfos.");
				}
				((ContentChoice)this.Entries.GetAt(i)).Encode(stream);
			}
			stream.SetTag(this.Tag);
			output.WriteRaw(stream.BuildBytes(), stream.GetDefiniteMode(), stream.GetBytesWritten(), stream.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream stream = input.Duplicate();
			this.CheckTagExact(stream);
			// Starting a fresh list means decoding replaces any entries added earlier instead of
			// appending to them.
			this.Entries = new NodeList();
			while (!stream.IsAtEnd())
			{
				ContentChoice content = new ContentChoice();
				content.DecodeFrom(stream);
				Asn1Object.AddOrIndexOf(this.Entries, content, 826, 822);
			}
			stream.ReadEndOfContents();
		}

		internal static bool TryParseInt(string text, ref int value, int keyA, int keyB)
		{
			return int.TryParse(text, out value);
		}
	}
}
