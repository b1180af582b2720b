/*
 * Holds a constructed element tagged 49 (universal SET) whose children may be any AsnElementBase,
 * kept in Items. Decode reads generic elements until the child reader is exhausted, recording each
 * element's tag byte. Encode writes them into a scratch BerStream, applies the tag and copies the
 * result out through WriteRaw.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SyleNia;

namespace SyleNia
{
	internal sealed class SetOfValues : AsnElementBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct StringPair
		{
			internal string First;

			internal string Second;
		}

		public SetOfValues()
		{
			base.Tag = 49;
		}

		static SetOfValues()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void MarshalStructure<T0>(T0 A_0, nint A_1, bool A_2, short A_3, char A_4)
		{
			// Copies A_0's fields into unmanaged memory at A_1; when A_2 is true, the marshaller
			// first frees structures already at that address.
			Marshal.StructureToPtr((object)A_0, A_1, A_2);
		}

		public void Add(AsnElementBase A_0)
		{
			ArrayList arrayList = this.Items;
			object obj = A_0;
			// Appends at the end; insertion order is the encoding order.
			Md5HmacKey.AppendToList<ArrayList, object>(arrayList, obj, 133, 160);
		}

		public override void Decode(BerStream A_0)
		{
			object obj = A_0.CreateChildReader();
			this.CheckTagStrict(((BerStream)obj));
			// Earlier items are dropped before decoding.
			this.Items = new ObjectList();
			while (true)
			{
				bool flag = ((BerStream)obj).AtEnd();
				if (flag)
				{
					break;
				}
				// Each child is decoded as a plain, non-strict AsnElementBase, since any element
				// type is accepted here.
				AsnElementBase value = new AsnElementBase();
				((AsnElementBase)value).SetStrict(false);
				((AsnElementBase)value).Decode(((BerStream)obj));
				((AsnElementBase)value).SetTag(((BerStream)obj).GetTagByte());
				Md5HmacKey.AppendToList<ArrayList, object>(this.Items, value, 271, 298);
			}
			((BerStream)obj).SkipEndOfContents();
		}

		public override void Encode(BerStream A_0)
		{
			object obj = new BerStream();
			int i = 0;
			while (true)
			{
				bool flag = i < this.Items.GetCount();
				if (!flag)
				{
					break;
				}
				// Only objects outside the AsnElementBase hierarchy fail this check; they raise
				// code 222 and nothing is written to A_0.
				bool flag2 = !(this.Items.GetValue(i) is AsnElementBase);
				if (flag2)
				{
					throw new SslChainException(222, "Type validation error in SetOfAttributeValues.");
				}
				((AsnElementBase)this.Items.GetValue(i)).Encode((BerStream)obj);
				i++;
			}
			((BerStream)obj).SetTagValue(base.Tag);
			A_0.WriteRaw(((BerStream)obj).FinishEncoding(), ((BerStream)obj).IsDefiniteLength(), ((BerStream)obj).GetBytesWritten(), ((BerStream)obj).IsNoPadding());
		}

		internal ObjectList Items = new ObjectList();
	}
}
