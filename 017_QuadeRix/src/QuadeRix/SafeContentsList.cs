using System;
namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE OF ContentTypeInfo bags. Reading stops at the end of the enclosing data.
	/// </summary>
	internal sealed class SafeContentsList : Asn1Element
	{
		internal UntypedList items = new UntypedList();
		public SafeContentsList()
		{
			this.Tag = 48;
		}

		public void Add(ContentTypeInfo a)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, a, 467, 438);
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			for (int i = 0; i < this.items.CountItems(); i++)
			{
				// Any item of the wrong type aborts the whole write with error 222.
				if (!(this.items.PeekAt(i) is ContentTypeInfo))
				{
					throw new ProtocolException(222, "Type validation error in SafeContents.");
				}
				((ContentTypeInfo)this.items.PeekAt(i)).Write(encoder);
			}
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.items = new UntypedList();
			while (!reader.IsEndOfData())
			{
				ContentTypeInfo item = new ContentTypeInfo();
				// The tag check is turned off on each item, so elements are parsed whatever their
				// outer tag.
				item.SetCheckTag(false);
				item.Read(reader);
				SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, item, 519, 610);
			}
			reader.SkipEndOfContents();
		}

		internal static System.Net.IPAddress GetIPAddress<T0>(T0 a, int b, short c) where T0 : System.Net.IPEndPoint
		{
			// The address is returned only when b equals c, and null otherwise.
			if ((b ^ c) != 0)
			{
				return null;
			}
			return a.Address;
		}
	}
}
