/*
 * Encodes and decodes a BER constructed element tagged 48 (universal SEQUENCE) whose children must
 * all be RdnSequence objects held in Items. Encode writes each child into a fresh BerStream, tags
 * that buffer and copies its bytes into the caller's stream through WriteRaw. Decode opens a child
 * reader, checks the tag and decodes RdnSequence children until the reader reports AtEnd. The
 * remaining static methods are one-line wrappers over framework members.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.IO;
using System.Net.Sockets;
using SyleNia;

namespace SyleNia
{
	internal sealed class NameSequence : AsnElementBase
	{
		public NameSequence()
		{
			this.Tag = 48;
		}

		static NameSequence()
		{
			AsnResolverElement.RegisterResolver();
		}

		public override void Encode(BerStream A_0)
		{
			// Children go into a scratch buffer first, so the whole content is complete before the
			// outer tag is applied and the result reaches the parent stream.
			object obj = new BerStream();
			int i = 0;
			while (true)
			{
				bool flag = i < this.Items.GetCount();
				if (!flag)
				{
					break;
				}
				// Any item that is not an RdnSequence stops encoding with SslChainException code
				// 222; earlier items sit only in the scratch buffer, so A_0 receives nothing from
				// this call.
				bool flag2 = !(this.Items.GetValue(i) is RdnSequence);
				if (flag2)
				{
					throw new SslChainException(222, "Type validation error in RDNSequence.");
				}
				((RdnSequence)this.Items.GetValue(i)).Encode((BerStream)obj);
				i++;
			}
			((BerStream)obj).SetTagValue(this.Tag);
			// With no items the loop body never runs, and only the tagged, empty scratch buffer is
			// written.
			A_0.WriteRaw(((BerStream)obj).FinishEncoding(), ((BerStream)obj).IsDefiniteLength(), ((BerStream)obj).GetBytesWritten(), ((BerStream)obj).IsNoPadding());
		}

		public override void Decode(BerStream A_0)
		{
			object value = A_0.CreateChildReader();
			this.CheckTagStrict(((BerStream)value));
			// Decoding discards any previous items, so calling Decode on a filled object replaces
			// its content rather than merging it.
			this.Items = new ObjectList();
			while (true)
			{
				bool flag = ((BerStream)value).AtEnd();
				if (flag)
				{
					break;
				}
				AsnElementBase value2 = new RdnSequence();
				((RdnSequence)value2).Decode(((BerStream)value));
				Md5HmacKey.AppendToList<ArrayList, object>(this.Items, value2, 290, 263);
			}
			((BerStream)value).SkipEndOfContents();
		}

		/// <summary>
		/// Adds at the end of Items; Encode writes items in insertion order.
		/// </summary>
		public void Add(RdnSequence A_0)
		{
			ArrayList source = this.Items;
			object value = A_0;
			Md5HmacKey.AppendToList<ArrayList, object>(source, value, 33, 4);
		}

		internal static int GetKeySize<T0>(T0 A_0, int A_1, int A_2) where T0 : SymmetricAlgorithm
		{
			return A_0.KeySize;
		}

		internal static bool FileExists<T0>(T0 A_0, char A_1, char A_2) where T0 : class
		{
			// The cast throws InvalidCastException when A_0 is a non-null object that is not a
			// string.
			return File.Exists((string)(object)A_0);
		}

		internal static bool IsSocketConnected<T0>(T0 A_0, char A_1, int A_2) where T0 : Socket
		{
			return A_0.Connected;
		}

		internal ObjectList Items = new ObjectList();
	}
}
