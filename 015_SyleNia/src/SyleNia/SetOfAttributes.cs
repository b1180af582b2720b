/*
 * Encodes and decodes a constructed element tagged 49 (universal SET) whose children are
 * AttributeBase objects kept in Items. Decode reads children from a child reader until it is
 * exhausted, creating each one as a non-strict AttributeBase. Encode checks each item's type,
 * writes the items into a scratch BerStream, tags it and hands the bytes to the caller through
 * WriteRaw. The static methods are one-line wrappers over framework members for HTTP requests, the
 * current Windows identity and socket options.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using SyleNia;

namespace SyleNia
{
	internal sealed class SetOfAttributes : AsnElementBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct AttributeHolder
		{
			internal KeyStore Value;
		}

		public SetOfAttributes()
		{
			this.Tag = 49;
		}

		static SetOfAttributes()
		{
			AsnResolverElement.RegisterResolver();
		}

		public override void Decode(BerStream A_0)
		{
			object obj = A_0.CreateChildReader();
			this.CheckTagStrict(((BerStream)obj));
			// Any earlier content is discarded, so Decode replaces rather than merges.
			this.Items = new ObjectList();
			while (true)
			{
				bool flag = ((BerStream)obj).AtEnd();
				if (flag)
				{
					break;
				}
				// Strict checking is switched off on each child before it decodes.
				AsnElementBase vl = new AttributeBase();
				((AsnElementBase)vl).SetStrict(false);
				((AsnElementBase)vl).Decode(((BerStream)obj));
				Md5HmacKey.AppendToList<ArrayList, object>(this.Items, vl, 759, 722);
			}
			((BerStream)obj).SkipEndOfContents();
		}

		public void Add(AttributeBase A_0)
		{
			ArrayList arrayList = this.Items;
			object obj = A_0;
			// Appends at the end; Encode writes items in this order.
			Md5HmacKey.AppendToList<ArrayList, object>(arrayList, obj, 360, 333);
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
				// Items that are not AttributeBase stop encoding with code 222 before anything
				// reaches A_0.
				bool flag2 = !(this.Items.GetValue(i) is AttributeBase);
				if (flag2)
				{
					throw new SslChainException(222, "Type validation error in SetOfAttributeValues.");
				}
				((AttributeBase)this.Items.GetValue(i)).Encode((BerStream)obj);
				i++;
			}
			((BerStream)obj).SetTagValue(this.Tag);
			// An empty list still writes the tagged, empty scratch buffer.
			A_0.WriteRaw(((BerStream)obj).FinishEncoding(), ((BerStream)obj).IsDefiniteLength(), ((BerStream)obj).GetBytesWritten(), ((BerStream)obj).IsNoPadding());
		}

		internal static void SetChunkedMode<T0>(T0 A_0, bool A_1, char A_2, char A_3) where T0 : HttpWebRequest
		{
			// Sets SendChunked on the request to A_1.
			A_0.SendChunked = A_1;
		}

		internal static WindowsIdentity GetCurrentIdentity(char A_0, char A_1)
		{
			// Returns the identity of the current Windows user.
			return WindowsIdentity.GetCurrent();
		}

		internal static object GetSocketOptionValue<T0>(T0 A_0, SocketOptionLevel A_1, SocketOptionName A_2, short A_3, int A_4) where T0 : Socket
		{
			// Returns the option value for level A_1 and name A_2 as an object.
			return A_0.GetSocketOption(A_1, A_2);
		}

		/// <summary>
		/// Decode swaps in a new list; Add and Encode work on whichever list is current.
		/// </summary>
		internal ObjectList Items = new ObjectList();
	}
}
