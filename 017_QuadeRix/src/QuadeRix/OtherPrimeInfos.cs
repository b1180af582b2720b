/*
 * Wraps a list of OtherPrimeInfo children as one BER sequence (tag 48) and refuses to write a
 * child of any other type. New children are created as OtherPrimeInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class OtherPrimeInfos : ConstructedValue
	{
		public OtherPrimeInfos()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			for (int i = 0; i < this.Children.GetCount(); i++)
			{
				// A wrong child type throws error 222 before anything reaches the outer codec.
				bool flag = !(this.Children.GetItem(i) is OtherPrimeInfo);
				if (flag)
				{
					throw new ConnectionException(222, "Type validation error in OtherPrimeInfos.");
				}
				((OtherPrimeInfo)this.Children.GetItem(i)).WriteTo(Item);
			}
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override BerElement CreateChild()
		{
			return new OtherPrimeInfo();
		}

		/// <summary>
		/// Auto layout lets the runtime order these fields as it chooses.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct PrimeInfoRecord
		{
			internal ElementList Prime;

			internal ElementList Exponent;

			internal int Offset;

			internal int Length;

			internal string Label;

			internal byte[] Data;

			internal bool IsValid;
		}
	}
}
