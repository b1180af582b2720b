/*
 * Encodes and decodes four SEQUENCE types (tag 48) built from other AsnElementBase parts. Each
 * Encode writes its children into a fresh BerStream, stamps it with Tag and copies the finished
 * bytes and length flags into the output through WriteRaw. Each Decode opens a child reader,
 * checks the tag strictly and decodes the fields in declaration order. An optional field's
 * IsImplicit flag doubles as a presence marker: Decode sets it from the next tag, and Encode
 * writes the field only when the flag is set. The two list types accept any number of elements and
 * reject items of the wrong type when encoding.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
 namespace SyleNia
{
	/// <summary>
	/// Required LeadingItem and TrailingItem, then an optional KeyBagSequence.
	/// </summary>
	internal sealed class EncryptedBagSequence : AsnElementBase {
		internal IdentityReader LeadingItem;
		internal ContentInfoCodec TrailingItem;
		
		/// <summary>
		/// Optional field.
		/// </summary>
		internal KeyBagSequence OptionalKeyBag;
		
		/// <summary>
		/// The optional bag is allocated even when absent, so Encode can query its flag without a
		/// null check.
		/// </summary>
		public EncryptedBagSequence() {
			Tag = 48;
			
			LeadingItem = new IdentityReader();
			TrailingItem = new ContentInfoCodec();
			OptionalKeyBag = new KeyBagSequence();
		}
		
		public override void Encode(BerStream output) {
			BerStream inner = new BerStream();
			LeadingItem.Encode(inner);
			TrailingItem.Encode(inner);
			// Written only when the flag was set, either by Decode finding the field or by the
			// caller.
			if ((OptionalKeyBag.IsImplicit())) {
				OptionalKeyBag.Encode(inner);
			}
			
			((BerStream) inner).SetTagValue(Tag);
			output.WriteRaw(inner.FinishEncoding(), ((BerStream) inner).IsDefiniteLength(), ((BerStream) inner).GetBytesWritten(), ((BerStream) inner).IsNoPadding());
		}
		
		public override void Decode(BerStream input) {
			BerStream inner = input.CreateChildReader();
			this.CheckTagStrict(inner);
			LeadingItem.Decode(inner);
			TrailingItem.Decode(inner);
			// The optional bag is taken as present when TryReadInt returns 48, the SEQUENCE tag
			// KeyBagSequence uses; any other result marks it absent.
			if ((((BerStream) inner).TryReadInt() == 48)) {
				OptionalKeyBag.SetImplicit(true);
				OptionalKeyBag.Decode(inner);
			}else {
				OptionalKeyBag.SetImplicit(false);
			}
			
			inner.SkipEndOfContents();
		}
	}
	
	/// <summary>
	/// Identifier and Value, then an optional tail recognized by tag 2.
	/// </summary>
	internal sealed class KeyBagSequence : AsnElementBase {
		internal ServiceDispatcher Identifier;
		internal BinaryValue Value;
		
		/// <summary>
		/// Optional field.
		/// </summary>
		internal AsnLengthElement OptionalTail;
		
		public KeyBagSequence() {
			Tag = 48;
			
			Identifier = new ServiceDispatcher();
			Value = new BinaryValue();
			OptionalTail = new AsnLengthElement();
		}
		
		public override void Encode(BerStream output) {
			BerStream inner = new BerStream();
			((ServiceDispatcher) Identifier).Encode(inner);
			Value.Encode(inner);
			if ((OptionalTail.IsImplicit())) {
				OptionalTail.Encode(inner);
			}
			
			((BerStream) inner).SetTagValue(Tag);
			output.WriteRaw(((BerStream) inner).FinishEncoding(), ((BerStream) inner).IsDefiniteLength(), ((BerStream) inner).GetBytesWritten(), ((BerStream) inner).IsNoPadding());
		}
		
		public override void Decode(BerStream input) {
			BerStream inner = input.CreateChildReader();
			this.CheckTagStrict(inner);
			((ServiceDispatcher) Identifier).Decode(inner);
			Value.Decode(inner);
			// An absent tail leaves the flag false, so re-encoding this object omits it.
			if ((((BerStream) inner).TryReadInt() == 2)) {
				OptionalTail.SetImplicit(true);
				OptionalTail.Decode(inner);
			}else {
				OptionalTail.SetImplicit(false);
			}
			
			inner.SkipEndOfContents();
		}
	}
	
	internal sealed class ContentInfoSequence : AsnElementBase {
		internal ObjectList Items;
		public ContentInfoSequence() {
			Tag = 48;
			Items = new ObjectList();
		}
		
		public void AddContentInfo(ContentInfoCodec item) {
			Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Items, item, 292, 257);
		}
		
		public override void Encode(BerStream output) {
			BerStream inner = new BerStream();
			int index = 0;
			// Items is an untyped list, so each entry is type-checked here; a wrong type throws
			// SslChainException 222 before anything reaches output.
			while (index < Items.GetCount()) {
				if (!((Items.GetValue(index) is ContentInfoCodec))) {
					throw new SslChainException(222, "Type validation error in ContentInfos.");
				}
				
				((ContentInfoCodec) (Items.GetValue(index))).Encode(inner);
				index++;
			}
			
			((BerStream) inner).SetTagValue(Tag);
			output.WriteRaw(inner.FinishEncoding(), ((BerStream) inner).IsDefiniteLength(), ((BerStream) inner).GetBytesWritten(), ((BerStream) inner).IsNoPadding());
		}
		
		public override void Decode(BerStream input) {
			BerStream inner = input.CreateChildReader();
			this.CheckTagStrict(inner);
			// A fresh list replaces earlier contents, so decoding twice does not accumulate
			// entries; an empty SEQUENCE gives an empty list.
			Items = new ObjectList();
			while (!inner.AtEnd()) {
				AsnElementBase item = new ContentInfoCodec();
				((ContentInfoCodec) item).Decode(inner);
				Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Items, ((ContentInfoCodec) (item)), 541, 568);
			}
			
			inner.SkipEndOfContents();
		}
	}
	
	/// <summary>
	/// Same list pattern as ContentInfoSequence, holding SafeBagCodec entries.
	/// </summary>
	internal sealed class SafeContentsSequence : AsnElementBase {
		internal ObjectList Bags;
		public SafeContentsSequence() {
			Tag = 48;
			Bags = new ObjectList();
		}
		
		public void AddSafeBag(SafeBagCodec bag) {
			Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Bags, bag, 1012, 977);
		}
		
		public override void Encode(BerStream output) {
			BerStream inner = new BerStream();
			int index = 0;
			while (index < Bags.GetCount()) {
				if (!((Bags.GetValue(index) is SafeBagCodec))) {
					throw new SslChainException(222, "Type validation error in SafeContents.");
				}
				
				((SafeBagCodec) (Bags.GetValue(index))).Encode(inner);
				index++;
			}
			
			((BerStream) inner).SetTagValue(Tag);
			output.WriteRaw(inner.FinishEncoding(), ((BerStream) inner).IsDefiniteLength(), ((BerStream) inner).GetBytesWritten(), ((BerStream) inner).IsNoPadding());
		}
		
		public override void Decode(BerStream input) {
			BerStream inner = input.CreateChildReader();
			this.CheckTagStrict(inner);
			Bags = new ObjectList();
			while (!inner.AtEnd()) {
				// Each bag is decoded with strict mode off before being appended.
				AsnElementBase bag = new SafeBagCodec();
				((SafeBagCodec) bag).SetStrict(false);
				((SafeBagCodec) bag).Decode(inner);
				Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Bags, ((SafeBagCodec) bag), 152, 189);
			}
			
			inner.SkipEndOfContents();
		}
		
		/// <summary>
		/// Gets the <see cref="EndPoint">EndPoint</see> of the remote
		/// side of the connection that an existing <see cref="Socket">Socket</see>
		/// has.
		/// </summary>
		/// <returns>
		/// The <see cref="EndPoint">EndPoint</see> representing the remote Host End
		/// Point.
		/// </returns>
		internal static System.Net.EndPoint GetRemoteEndPoint<T0>(T0 socket, char unusedKey, char unusedSalt) where T0: System.Net.Sockets.Socket
		{
			// The two char parameters are not read.
			return socket.RemoteEndPoint;
		}

		/// <summary>
		/// Sets the <see cref="Color">color</see> of the item's image that is
		/// treated as transparent.
		/// </summary>
		internal static void SetImageTransparentColor<T0>(T0 item, System.Drawing.Color color, int unusedKey, short unusedSalt) where T0: System.Windows.Forms.ToolStripItem
		{
			// The two trailing parameters are not read.
			item.ImageTransparentColor = color;
		}
	}
}
