using System;
namespace QuadeRix
{
	/// <summary>
	/// A SET OF FileHandleAttribute with tag 49. Write rejects any item of another type.
	/// </summary>
	internal sealed class Pkcs12AttributeSet2 : Asn1Element
	{
		internal UntypedList items = new UntypedList();
		public Pkcs12AttributeSet2()
		{
			this.Tag = 49;
		}

		public void Add(FileHandleAttribute a)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, a, 888, 797);
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			for (int i = 0; i < this.items.CountItems(); i++)
			{
				if (!(this.items.PeekAt(i) is FileHandleAttribute))
				{
					// A single wrong-typed item makes the whole set fail to encode.
					throw new ProtocolException(222, "Type validation error in PKCS12AttrSet.");
				}
				((FileHandleAttribute)this.items.PeekAt(i)).Write(encoder);
			}
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			// Read replaces the current items rather than appending to them.
			this.items = new UntypedList();
			while (!reader.IsEndOfData())
			{
				FileHandleAttribute item = new FileHandleAttribute();
				// Items are read without checking their tag.
				item.SetCheckTag(false);
				item.Read(reader);
				SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, item, 0, 101);
			}
			reader.SkipEndOfContents();
		}

		internal static void ConfigureRequest<T0>(T0 a, bool b, char c, int d) where T0 : System.Net.HttpWebRequest
		{
			// AllowAutoRedirect is assigned only when d XOR c equals 29.
			if ((d ^ c) - 29 == 0)
			{
				a.AllowAutoRedirect = b;
			}
		}
		internal UntypedList l { get { return items; } set { items = value; } }
	}
}
