/*
 * Writes and reads a BER sequence (tag 48) whose children must all be MacData elements. Any other
 * child type stops the write with error code 222.
 */
using System;

namespace QuadeRix
{
	internal sealed class PrivateKeyAttributes : ConstructedValue
	{
		public PrivateKeyAttributes()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			for (int i = 0; i < this.Children.GetCount(); i++)
			{
				bool flag = !(this.Children.GetItem(i) is MacData);
				if (flag)
				{
					throw new ConnectionException(222, "Type validation error in PrivateKeyAttributes.");
				}
				((MacData)this.Children.GetItem(i)).WriteTo(Item);
			}
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override BerElement CreateChild()
		{
			// Each call returns a new MacData, so no two children share an instance.
			return new MacData();
		}
	}
}
