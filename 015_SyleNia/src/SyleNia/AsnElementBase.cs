/*
 * Models ASN.1 elements that encode themselves into, and decode themselves from, a BerStream.
 * AsnElementBase holds a tag and raw payload, and each subclass overrides Encode and Decode to
 * write or read a NULL, an integer, raw bytes, an object identifier string or a string. After
 * reading, each subclass compares the stream's tag with the one it expects. The static constructor
 * of each class calls AsnResolverElement.RegisterResolver, which attaches a resource-resolve
 * handler to the current AppDomain only once. Several classes also carry small static helpers that
 * forward to one framework call each.
 */
using System;

namespace SyleNia
{
	internal class AsnElementBase
	{
		internal int Tag = 5;

		internal byte[] Payload = new byte[0];
		internal bool Strict = true;
		/// <summary>
		/// Set by EncodeToBytes to the writer's byte count after encoding.
		/// </summary>
		internal int Padding = 0;
		public const int ErrorCode = 222;
		internal bool Implicit = true;

		public void SetTag(int a)
		{
			Tag = a;
		}

		public void SetStrict(bool a)
		{
			Strict = a;
		}

		public void SetImplicit(bool a)
		{
			Implicit = a;
		}

		public bool IsImplicit()
		{
			bool a = Implicit;
			return a;
		}

		/// <summary>
		/// The base form writes Payload unchanged under Tag, so a subclass that keeps its data
		/// elsewhere must override this.
		/// </summary>
		public virtual void Encode(BerStream oWriter)
		{
			oWriter.WriteTaggedBytes(Payload, Tag);
		}

		public void DecodeBytes(byte[] abBuf)
		{
			Decode(new BerStream(abBuf));
		}

		/// <summary>
		/// The content is read before the tag is checked, so the check compares against the tag the
		/// stream recorded for that read. When Strict is false, any tag is accepted.
		/// </summary>
		public virtual void Decode(BerStream oReader)
		{
			int i3;
			i3 = oReader.TryReadInt();
			
			Payload = oReader.ReadContent();
			if (Strict == true)
			{
				CheckTag(oReader);
			}
		}

		/// <summary>
		/// Encode is virtual, so a fresh writer receives the subclass's own encoding. The finished
		/// array is returned, and the byte count is kept in Padding.
		/// </summary>
		public byte[] EncodeToBytes()
		{
			BerStream encoder = new BerStream();
			Encode(encoder);
			System.Array ab = encoder.FinishEncoding();
			Padding = encoder.GetBytesWritten();
			return (byte[])ab;
		}

		protected internal void CheckTag(BerStream a)
		{
			int b = a.GetTagByte();
			
			// Clearing bit 0x20, the BER constructed flag, on both sides lets a primitive and a
			// constructed form match. For example, an expected 0x10 and a found 0x30 both reduce
			// to 0x10 and pass.
			bool c = (b & ~0x20) == (Tag & ~0x20);
			
			if (!c)
				throw new SslChainException(AsnElementBase.ErrorCode, ClientHelpers.JoinObjects(new object[] { "ASN type mismatch. Expected: ", this.Tag, " Found: ", a.GetTagValue() }, 758, 664));
		}

		/// <summary>
		/// Unlike CheckTag, no bit is masked here, so the stream's tag value must equal Tag
		/// exactly.
		/// </summary>
		protected internal void CheckTagStrict(BerStream a)
		{
			
			bool b = a.GetTagValue() == Tag;
			
			if (!b)
				throw new SslChainException(AsnElementBase.ErrorCode, ClientHelpers.JoinObjects(new object[] { "ASN type mismatch. Expected: ", this.Tag, " Found: ", a.GetTagValue() }, 109, 3));
		}

		/// <summary>
		/// Adopts the stream's tag byte as this element's Tag, so a later Encode writes the same
		/// tag back.
		/// </summary>
		protected internal void ReadTag(BerStream a)
		{
			Tag = a.GetTagByte();
		}
		
		static AsnElementBase()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// These static helpers each forward to one framework call. The trailing key parameters
		/// play no part in the result.
		/// </summary>
		internal static int CompareStrings<T0, T1>(T1 first, T0 second, System.StringComparison comparison, int key1, short key2) where T0 : class where T1 : class
		{
			return string.Compare((string)(object)first, (string)(object)second, comparison);
		}

		internal static System.IO.Stream OpenResponseStream<T0>(T0 response, int key1, char key2) where T0 : System.Net.WebResponse
		{
			return response.GetResponseStream();
		}

		internal static int ReadInt32(byte[] buffer, int offset, char key1, short key2)
		{
			return System.BitConverter.ToInt32(buffer, offset);
		}

		internal static int QueryAttributes<T0>(T0 handle, ref nint attributes, int key1, short key2) where T0 : nsoftware.Sys.Internal.Public.SecHandle
		{
			return nsoftware.Sys.Internal.Public.SSLSockFilter.QueryContextAttributes((nsoftware.Sys.Internal.Public.SecHandle)handle, ref attributes);
		}

		internal static void CopyBuffer(byte[] source, int offset, nint destination, int length, char key1, short key2)
		{
			System.Runtime.InteropServices.Marshal.Copy(source, offset, destination, length);
		}
	}
	/// <summary>
	/// Accepts an element with any tag. Strict is false, so the base Decode skips the tag check,
	/// and ReadTag then keeps the tag that was found so re-encoding reproduces it.
	/// </summary>
	internal sealed class AsnPrimitiveElement : AsnElementBase
	{
		
		public AsnPrimitiveElement()
		{
			Strict = false;
		}

		public override void Decode(BerStream a)
		{
			base.Decode(a);
			ReadTag(a);
		}
		
		static AsnPrimitiveElement()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void StartTimer<T0>(T0 timer, short key1, char key2) where T0 : System.Timers.Timer
		{
			timer.Start();
		}

		internal static void RemoveItemAt<T0>(T0 list, int index, int key1, int key2) where T0 : System.Collections.ArrayList
		{
			list.RemoveAt(index);
		}
	}
	internal class AsnExtendedElement : AsnElementBase
	{
		
		public AsnExtendedElement()
		{
		}
		
		static AsnExtendedElement()
		{
			AsnResolverElement.RegisterResolver();
		}
		
		internal sealed class LongBuffer
		{
			internal long[] Values;
		}
	}
	/// <summary>
	/// Encodes as tag 5 with empty content. It also owns the one-time resolver registration that
	/// every class's static constructor triggers.
	/// </summary>
	internal sealed class AsnResolverElement : AsnElementBase
	{
		private static bool resolverRegistered;

		public AsnResolverElement()
		{
			Tag = 5;
		}

		public override void Encode(BerStream oWriter)
		{
			oWriter.WriteEmptyTag(Tag);
		}

		public override void Decode(BerStream oReader)
		{
			oReader.ReadNull();
			CheckTag(oReader);
		}
		
		static AsnResolverElement()
		{
			RegisterResolver();
		}

		internal static void RegisterResolver()
		{
			// This unlocked check avoids taking the lock once registration is done. The second
			// check inside the lock stops two racing threads from both adding the handler.
			if (resolverRegistered)
			{
				return;
			}
			lock (typeof(AsnResolverElement))
			{
				if (!resolverRegistered)
				{
					// The flag is set before subscribing, so a re-entrant call during subscription
					// returns early.
					resolverRegistered = true;
					System.AppDomain.CurrentDomain.ResourceResolve += new System.ResolveEventHandler(JZ.r);
				}
			}
		}

		internal static int CountMatches<T0>(T0 matches, short key1, char key2) where T0 : System.Text.RegularExpressions.MatchCollection
		{
			return matches.Count;
		}

		internal static object CloneObject<T0>(T0 table, int key1, short key2) where T0 : System.Collections.Hashtable
		{
			return table.Clone();
		}

		internal static bool TryParseAddress<T0>(T0 text, ref System.Net.IPAddress address, int key1, char key2) where T0 : class
		{
			return System.Net.IPAddress.TryParse((string)(object)text, out address);
		}

		internal static System.Windows.Forms.DialogResult ShowMessage<T0, T1, T2>(T0 owner, T1 text, T2 caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, short key1, short key2) where T0 : System.Windows.Forms.IWin32Window where T1 : class where T2 : class
		{
			return System.Windows.Forms.MessageBox.Show((System.Windows.Forms.IWin32Window)owner, (string)(object)text, (string)(object)caption, buttons, icon);
		}
	}
	/// <summary>
	/// Carries an int under tag 2, written with WriteIntegerValue and read back as a signed
	/// integer.
	/// </summary>
	internal class AsnLengthElement : AsnElementBase
	{
		
		internal int length;
		
		public AsnLengthElement()
		{
			Tag = 2;
		}

		public override void Encode(BerStream oWriter)
		{
			oWriter.WriteIntegerValue(length, Tag);
		}

		public override void Decode(BerStream oReader)
		{
			length = oReader.ReadSignedInt();
			CheckTag(oReader);
		}
		
		static AsnLengthElement()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void CloseWriter<T0>(T0 writer, short key1, int key2) where T0 : System.IO.TextWriter
		{
			writer.Close();
		}

		internal static int ReadBytes<T0>(T0 stream, byte[] buffer, int offset, int count, short key1, int key2) where T0 : System.IO.Stream
		{
			return stream.Read(buffer, offset, count);
		}
	}
	internal class AsnOctetElement : AsnElementBase
	{
		
		/// <summary>
		/// Wraps content in a BigNumber using 1 as the first argument. Content stays null until
		/// Decode runs or a caller assigns it.
		/// </summary>
		public BigNumber CreateChunk()
		{
			object number = new BigNumber(1, content);
			return (BigNumber)number;
		}
		
		internal byte[] content = null;
		
		public AsnOctetElement()
		{
			Tag = 2;
		}

		public override void Encode(BerStream oWriter)
		{
			oWriter.WriteTaggedBytes(content, Tag);
		}

		public override void Decode(BerStream oReader)
		{
			content = oReader.ReadContent();
			CheckTag(oReader);
		}
		
		static AsnOctetElement()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
	
	/// <summary>
	/// Holds an object identifier as text under tag 6. WriteOidTagged and ReadOidString convert it
	/// to and from the encoded form.
	/// </summary>
	internal class AsnTextElement : AsnElementBase
	{
		
		internal string text;

		public AsnTextElement()
		{
			Tag = 6;
		}

		public override void Encode(BerStream oWriter)
		{
			oWriter.WriteOidTagged(text, Tag);
		}

		public override void Decode(BerStream oReader)
		{
			text = oReader.ReadOidString();
			CheckTag(oReader);
		}
		
		static AsnTextElement()
		{
			AsnResolverElement.RegisterResolver();
		}
		
		internal sealed class ListPair
		{
			internal System.Collections.IList Items;

			internal System.Collections.IList Children;
		}
	}
	/// <summary>
	/// Holds a string under tag 19. It is converted to bytes by ByteArrayHelper.xE when encoding
	/// and back by ByteArrayHelper.xc when decoding.
	/// </summary>
	internal sealed class AsnStringElement : AsnElementBase
	{
		
		/// <summary>
		/// Starts empty, so encoding a default instance writes tag 19 with the bytes produced from
		/// an empty string.
		/// </summary>
		internal string Value = "";

		public AsnStringElement()
		{
			Tag = 19;
		}

		public AsnStringElement(string a)
		{
			Tag = 19;
			Value = a;
		}

		public override void Encode(BerStream oWriter)
		{
			oWriter.WriteTaggedBytes(
				ByteArrayHelper.xE(Value), Tag);
		}

		public override void Decode(BerStream oReader)
		{
			Value = ByteArrayHelper.xc(oReader.ReadContent());
			CheckTag(oReader);
		}
		
		static AsnStringElement()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void SetControlText<T0, T1>(T1 control, T0 text, int key1, int key2) where T0 : class where T1 : System.Windows.Forms.Control
		{
			control.Text = (string)(object)text;
		}

		/// <summary>
		/// Auto layout lets the runtime reorder these fields, so this struct cannot be passed where
		/// a fixed field order is expected.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct TagHeader
		{
			internal int Class;
		
			internal int Constructed;
		
			internal int Number;
		
			internal int Offset;
		
			internal int Size;
		
		}
	}
}
