/*
 * Writes and reads a BER sequence (tag 48) whose children must all be object identifiers.
 */
using System;

namespace QuadeRix
{
	internal sealed class ExtendedKeyUsage : ConstructedValue
	{
		public ExtendedKeyUsage()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			for (int i = 0; i < this.Children.GetCount(); i++)
			{
				// A child of any other type throws error 222 before anything reaches the outer
				// codec, because that codec is only written at the end.
				bool flag = !(this.Children.GetItem(i) is ObjectIdentifierDecoder);
				if (flag)
				{
					throw new ConnectionException(222, "Type validation error in ExtKeyUsage.");
				}
				((ObjectIdentifierDecoder)this.Children.GetItem(i)).WriteTo(Item);
			}
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override BerElement CreateChild()
		{
			return new ObjectIdentifierDecoder();
		}
	}
}
