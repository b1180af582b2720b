/*
 * Handles a constructed element tagged 49 (universal SET) whose children are
 * RelativeDistinguishedName objects; NameSequence nests these, so a name becomes a SEQUENCE of
 * these SETs. Encode and Decode follow the same pattern as NameSequence: write children to a
 * buffer and then call WriteRaw, or read children until the reader reports AtEnd.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using SyleNia;

namespace SyleNia
{
	internal sealed class RdnSequence : AsnElementBase
	{
		public RdnSequence()
		{
			this.Tag = 49;
		}

		static RdnSequence()
		{
			AsnResolverElement.RegisterResolver();
		}

		public override void Encode(BerStream A_0)
		{
			// Items go out in list order; nothing here sorts them.
			object obj = new BerStream();
			int i = 0;
			while (true)
			{
				bool flag = i < this.Items.GetCount();
				if (!flag)
				{
					break;
				}
				// A non-RelativeDistinguishedName item raises code 222, and the caller's stream
				// gets nothing from this call.
				bool flag2 = !(this.Items.GetValue(i) is RelativeDistinguishedName);
				if (flag2)
				{
					throw new SslChainException(222, "Type validation error in RDNSequence.");
				}
				((RelativeDistinguishedName)this.Items.GetValue(i)).Encode((BerStream)obj);
				i++;
			}
			((BerStream)obj).SetTagValue(this.Tag);
			A_0.WriteRaw(((BerStream)obj).FinishEncoding(), ((BerStream)obj).IsDefiniteLength(), ((BerStream)obj).GetBytesWritten(), ((BerStream)obj).IsNoPadding());
		}

		public override void Decode(BerStream A_0)
		{
			object obj = A_0.CreateChildReader();
			this.CheckTagStrict(((BerStream)obj));
			// Previous items are dropped before decoding starts.
			this.Items = new ObjectList();
			while (true)
			{
				bool flag = ((BerStream)obj).AtEnd();
				if (flag)
				{
					break;
				}
				// Each child is decoded as a RelativeDistinguishedName, whose own Decode checks
				// the child's tag.
				AsnElementBase vl = new RelativeDistinguishedName();
				((RelativeDistinguishedName)vl).Decode(((BerStream)obj));
				Md5HmacKey.AppendToList<ArrayList, object>(this.Items, vl, 186, 159);
			}
			((BerStream)obj).SkipEndOfContents();
		}

		public void Add(RelativeDistinguishedName A_0)
		{
			ArrayList arrayList = this.Items;
			object obj = A_0;
			// Appends at the end of Items, which fixes the item's position in the encoding.
			Md5HmacKey.AppendToList<ArrayList, object>(arrayList, obj, 940, 905);
		}

		internal static ToolStripItemCollection GetItems<T0>(T0 A_0, char A_1, char A_2) where T0 : ToolStrip
		{
			return A_0.Items;
		}

		internal ObjectList Items = new ObjectList();
	}
}
