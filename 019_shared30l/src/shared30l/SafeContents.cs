/*
 * Holds an ASN.1 SEQUENCE OF SafeBag entries. Encode writes every entry into one tag-48 wrapper
 * and throws error 222 if an entry is not a SafeBag. DecodeFrom rebuilds the list by reading bags
 * until the duplicated stream reports its end.
 */
using System;

namespace shared30l
{
	internal sealed class SafeContents : Asn1Object
	{
		internal NodeList Entries = new NodeList();

		public SafeContents()
		{
			this.Tag = 48;
		}

		public void AddSafeBag(SafeBag bag)
		{
			Asn1Object.AddOrIndexOf(this.Entries, bag, 630, 634);
		}

		public override void Encode(AsnStream output)
		{
			AsnStream stream = new AsnStream();
			for (int i = 0; i < this.Entries.GetCount(); i++)
			{
				if (!(this.Entries.GetAt(i) is SafeBag))
				{
					throw new ServiceException(222, "Type validation error in SafeContents.");
				}
				((SafeBag)this.Entries.GetAt(i)).Encode(stream);
			}
			stream.SetTag(this.Tag);
			output.WriteRaw(stream.BuildBytes(), stream.GetDefiniteMode(), stream.GetBytesWritten(), stream.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream stream = input.Duplicate();
			this.CheckTagExact(stream);
			this.Entries = new NodeList();
			while (!stream.IsAtEnd())
			{
				SafeBag bag = new SafeBag();
				// Unlike ContentInfoList's entries, each bag has SetValidateTag(false) called on
				// it before it is decoded.
				bag.SetValidateTag(false);
				bag.DecodeFrom(stream);
				Asn1Object.AddOrIndexOf(this.Entries, bag, 826, 822);
			}
			stream.ReadEndOfContents();
		}

		internal static string ToBase64(byte[] data, int keyA, int keyB)
		{
			return Convert.ToBase64String(data);
		}
	}
}
