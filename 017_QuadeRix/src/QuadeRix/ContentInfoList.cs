using System;
namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE OF ContentInfo3. The untyped list lets callers add other objects, which is why
	/// Write checks each item.
	/// </summary>
	internal sealed class ContentInfoList : Asn1Element
	{
		internal UntypedList items = new UntypedList();
		public ContentInfoList()
		{
			this.Tag = 48;
		}

		public void Add(ContentInfo3 a)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, a, 467, 438);
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			for (int i = 0; i < this.items.CountItems(); i++)
			{
				// Writing stops with error 222 at the first item that is not a ContentInfo3.
				if (!(this.items.PeekAt(i) is ContentInfo3))
				{
					throw new ProtocolException(222, "Type validation error in ContentInfos.");
				}
				((ContentInfo3)this.items.PeekAt(i)).Write(encoder);
			}
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			// Each read replaces the list, so earlier items never accumulate.
			this.items = new UntypedList();
			while (!reader.IsEndOfData())
			{
				ContentInfo3 item = new ContentInfo3();
				item.Read(reader);
				SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, item, 955, 990);
			}
			reader.SkipEndOfContents();
		}
	}
}
