/*
 * Reads and writes BER-style tag-length-value data. A BerReader over a byte array moves Position
 * toward Limit: ReadHeader fetches a one-byte tag and a length, and methods such as ReadInteger,
 * ReadOidArray and ReadContent consume the content. OpenConstructed and SkipEndOfContents step
 * into and out of nested elements, including indefinite-length ones that close with a two-byte end
 * marker. The write methods append encoded elements to the StreamBuffer in state.Handle, which
 * only the parameterless constructor creates, and EncodeChunk wraps that output in the tag held in
 * state.Length. CodecBase supplies shared byte and string constants, and EncodedValueBase is an
 * abstract base holding decoded-value fields.
 */
namespace HttpOpsl
{
	using System;
	using System.Collections;
	using System.Configuration;
	using System.Text;
	using System.IO;
	using System.Security;
	using System.Security.Cryptography;

	using System.Runtime.CompilerServices;

	/// <summary>
	/// Static field initializers run in declaration order before the static constructor body, so
	/// NewLine must follow CarriageReturnText and LineFeedText, and PrefixBytes must follow Prefix,
	/// or they would read null.
	/// </summary>
	internal class CodecBase 
	{
		public static byte[] EmptyBytes = new byte[0];

		public static char[] EmptyChars = new char[0];

		public static System.String CarriageReturnText = "\r";
	
		public static System.String LineFeedText = "\n".ToString();
	
		public static System.String ColonText = ":";
	
		public static System.String NewLine = CarriageReturnText + LineFeedText;

		/// <summary>
		/// These one- and two-byte arrays start zeroed here and get their byte values in the static
		/// constructor.
		/// </summary>
		public static byte[] CarriageReturnByte = new byte[1];
	
		public static byte[] LineFeedByte = new byte[1];
	
		public static byte[] SpaceByte = new byte[1];
	
		public static byte[] TabByte = new byte[1];

		public static byte[] CrLfBytes = new byte[2];

		public static byte[] DoubleCrLfBytes = new byte[] { 13, 10, 13, 10 };
	
		public static System.String Prefix = GetLabel();

		public static byte[] PrefixBytes = CertificateCodec.EncodeUtf8(Prefix);

		public static System.String VersionTag = GetVersionTag();

		internal int Mode;
		internal System.Security.Cryptography.ICryptoTransform Transform;
		internal byte[] KeyData;
		internal byte[] IvData;
		internal string AlgorithmName;
		internal string EncodingName;
		internal bool IsReady;
		internal object SyncRoot;
		internal int BlockSize;
	
		public static int GetOsMajorVersion() { return System.Environment.OSVersion.Version.Major; }

		static CodecBase()
		{
			CarriageReturnByte[0] = 13;
			LineFeedByte[0] = 10;
			SpaceByte[0] = 32; // spaces
			TabByte[0] = 9; // HT code
			CrLfBytes[0] = 13;
			CrLfBytes[1] = 10;

			// Any exception from this call is swallowed, so a configuration failure cannot make
			// initialisation of CodecBase fail.
			try
			{
				System.Configuration.ConfigurationSettings.GetConfig("");
			}
			catch (System.Exception)
			{
			}
		}

		public static System.String GetLabel() { return TextHelpers.GetNewLine('Î', 'ñ'); }
		public static System.String GetVersionTag() { return "DN" + CertificateStore2.b<System.Version>(OtherPrimeInfosEncoder.GetEnvironmentVersion('w', 76), 752, 747); }
	}

	internal abstract class EncodedValueBase : CodecBase, System.ICloneable
	{
		internal bool IsValid;
		internal byte[] ContentBytes, ValueBytes, TagBytes;
		internal string Label, Text, Name, Description, Alias;
		internal bool IsConstructed, HasValue, IsNull, IsIndefinite;
		internal int Length, Depth, Offset, Count;
		internal JsonPathNode Head, Tail;
		internal OperationHandler Owner;

		/// <summary>
		/// Returns a shallow copy of this instance
		/// </summary>
		/// <returns>copy</returns>
		public virtual object Clone() { return this.MemberwiseClone();	}

		public virtual void CopyFrom(EncodedValueBase source) { }

		public virtual String GetDisplayText() { return null; }

		/// <summary>
		/// Both defer to the inherited object implementations, so equality stays by reference and
		/// hash codes stay consistent with it.
		/// </summary>
		public override bool Equals(object obj) { return base.Equals(obj); }
		public override int GetHashCode() { return base.GetHashCode();	}
	}

	/// <summary>
	/// An instance acts as a reader or a writer: the array constructors set Buffer and Limit for
	/// reading, while the write methods use the StreamBuffer in state.Handle, created only by the
	/// parameterless constructor.
	/// </summary>
	internal sealed class BerReader
	{
		protected internal byte[] Buffer = ConfigurableBase.EmptyBytes;

		protected internal int Position = 0;

		/// <summary>
		/// Index of the element whose start SeekTo cached in state.Offset, so seeking forward need
		/// not rescan from the buffer start.
		/// </summary>
		private int elementIndex = 0;

		/// <summary>
		/// Exclusive end of the readable range; ReadByte and PeekByte stop here rather than at
		/// Buffer.Length, so a child reader sees only its element's contents.
		/// </summary>
		protected internal int Limit = 0;

		protected internal int Tag = 0;

		protected internal int ContentLength = 0;

		protected internal bool IsIndefiniteLength = false;

		/// <summary>
		/// Copied from the parent's IsIndefiniteLength, so it is true inside an indefinite-length
		/// parent whose contents end with a two-byte end marker; HasMoreElements and
		/// SkipEndOfContents branch on it.
		/// </summary>
		protected internal bool IsDefinite = false;

		protected internal bool IsEndMarker = false;

		protected internal BerReader Parent = null;

		internal bool IsStrict = true;

		internal int Level = 0;

		/// <summary>
		/// Offset caches the SeekTo position; Length holds either a value passed to a constructor
		/// or, when writing, the tag EncodeChunk wraps around the output; Handle is the output
		/// stream.
		/// </summary>
		private XteaAlgorithm.CipherState state = new XteaAlgorithm.CipherState { Offset = 0, Length = 0, Handle = null };

		/// <summary>
		/// The child shares the parent's array; OpenConstructed then sets its Position and, for
		/// definite length, its Limit.
		/// </summary>
		internal BerReader(byte[] buffer, int length, BerReader parent)
		{
			this.Buffer = buffer;
			this.state.Length = length;
			this.IsDefinite = parent.IsIndefiniteLength;
			this.Limit = buffer.Length;
			this.Parent = parent;
		}

		internal BerReader(byte[] buffer, int length)
		{
			this.Buffer = buffer;
			this.state.Length = length;
			this.Limit = buffer.Length;
		}

		internal BerReader(byte[] buffer)
		{
			this.Buffer = buffer;
			this.Limit = buffer.Length;
		}

		internal BerReader()
		{
			this.state.Handle = new StreamBuffer();
		}

		internal int GetCurrentLength() { return this.state.Length; }

		internal int GetTag() { return this.Tag; }

		internal bool IsNotAtEnd() { return !this.HasMoreElements(); }

		/// <summary>
		/// Peeks at the next header and then restores Position, ContentLength and Tag, so the call
		/// consumes no input. An end marker gives false; inside an indefinite parent any other
		/// header gives true; otherwise the element counts only if its content fits in Buffer. A
		/// 447 error during the peek also gives false, and other errors propagate.
		/// </summary>
		protected internal bool HasMoreElements()
		{
			int position = this.Position;
			int length = this.ContentLength;
			int tag = this.Tag;
			
			bool result;
			try
			{
				if (this.Position < this.Limit)
				{
					this.ReadHeader();
					if ((this.IsEndMarker))
						result = false;
					else if (this.IsDefinite)
						result = true;
					else
						result = this.Position + this.ContentLength - 1 < this.Buffer.Length;
				}
				else
					result = false;
			}
			catch (HttpOpsException exception)
			{
				if ((exception.ReadErrorCode()) == 447)
					result = false;
				else
					throw exception;
			}

			this.Position = position;
			this.ContentLength = length;
			this.Tag = tag;
			return result;
		}

		/// <summary>
		/// Replaces Buffer with only the next element's content and resets Position, Limit and the
		/// SeekTo cache, so later reads treat that content as a fresh buffer; throws 447 if the
		/// declared length runs past the array.
		/// </summary>
		internal void TrimBuffer()
		{
			this.ReadHeader();
			if ((!(this.Position + this.ContentLength <= this.Buffer.Length)))
			{
				throw new HttpOpsException(447, "No more data.");
			}
			byte[] content = new byte[this.ContentLength];
			DateTimeUtility.CopyArray(this.Buffer, this.Position, content, 0, this.ContentLength);
			this.Buffer = content;
			this.Limit = this.ContentLength;
			this.elementIndex = 0;
			this.state.Offset = 0;
			this.Position = 0;
		}

		/// <summary>
		/// Masking with 0xFFFFFFFF prints each int as unsigned, so -1 becomes 4294967295.
		/// </summary>
		internal static System.String FormatOid(int[] values)
		{
			System.Text.StringBuilder builder;
			builder = new System.Text.StringBuilder();
			for (int count = values.Length, index = 0; index < count; index++)
			{
				builder.Append(4294967295L & values[index]);
				if ((index < count - 1))
					builder.Append('.');
			}
			return builder.ToString();
		}

		/// <summary>
		/// Copies the next element's content, joining indefinite-length pieces through ReadContent,
		/// and returns a reader over it, passing the current Tag as the stored length.
		/// </summary>
		internal BerReader GetContentReader()
		{
			return new BerReader(this.ReadContent(), this.Tag);
		}

		internal BerReader GetSegmentReader(int index) { return new BerReader(this.ReadValueAt(index), this.Tag); }

		/// <summary>
		/// Decodes big-endian two's complement content. Content longer than four bytes is accepted
		/// only if every extra leading byte is zero; those are skipped and the last four are kept.
		/// The top bit of the first kept byte seeds -1 or 0 for sign extension: content FF 7F gives
		/// -1, then -1, then -129.
		/// </summary>
		internal int ReadInteger()
		{
			this.ReadHeader();
			int index, value;
			if ((this.ContentLength > 4))
			{
				for (index = 0; (index < this.ContentLength - 4); index++)
				{
					if ((this.ReadByte() != 0))
					{
						throw new HttpOpsException(446, "Error decoding.");
					}
				}
				this.ContentLength = 4;
			}
			value = (this.PeekByte() & 128) != 0 ? -1 : 0;
			for (index = 0; (index < this.ContentLength); index++)
			{
				value = value << 8 | this.ReadByte();
			}
			return value;
		}

		internal byte[] ReadValueAt(int index)
		{
			this.SeekTo(index);
			return this.ReadContent();
		}

		/// <summary>
		/// Reads a constructed element's header and returns a child reader at its first inner
		/// element. For definite length the child's Limit is the content end; for indefinite length
		/// it keeps the whole buffer and relies on the end marker. This reader's Position is not
		/// moved past the element; SkipEndOfContents copies the child's final Position back.
		/// </summary>
		protected internal BerReader OpenConstructed()
		{
			this.ReadHeader();
			BerReader child = null;
			child = new BerReader(this.Buffer, this.Tag, this);
			child.Position = this.Position;
			if ((!(this.IsIndefiniteLength)))
				child.Limit = this.Position + this.ContentLength;
			return child;
		}

		/// <summary>
		/// Throws 446 unless the child has no more elements. Inside an indefinite parent it steps
		/// over the two end-marker bytes, then hands the final Position to the parent so reading
		/// continues after the element.
		/// </summary>
		protected internal void SkipEndOfContents()
		{
			if ((!(this.IsNotAtEnd())))
			{
				throw new HttpOpsException(446, "Error decoding.");
			}
			if ((this.IsDefinite))
				this.Position += 2;
			if ((!(this.Parent == null)))
				Parent.Position = this.Position;
		}

		/// <summary>
		/// Definite length copies exactly ContentLength bytes and moves past them, throwing 447 if
		/// they run past the array.
		/// </summary>
		internal byte[] ReadContent()
		{
			this.ReadHeader();
			byte[] content;
			if ((!(this.IsIndefiniteLength)))
			{
				if ((!(this.Position + this.ContentLength <= this.Buffer.Length)))
				{
					throw new HttpOpsException(447, "No more data.");
				}
				content = new byte[this.ContentLength];
				DateTimeUtility.CopyArray(this.Buffer, this.Position, content, 0, this.ContentLength);
				this.Position += this.ContentLength;
				return content;
			}
			if (((this.Tag | 32) == 0))
			{
				throw new HttpOpsException(446, "Error decoding.");
			}
			// An indefinite header is two bytes (tag and 0x80), so stepping back lets
			// OpenConstructed reread it; the child's pieces, each possibly nested, are read and
			// joined until the end marker, which SkipEndOfContents then skips.
			this.Position -= 2;
			BerReader child = this.OpenConstructed();
			ByteBuffer collected = new ByteBuffer();
			while ((!child.IsNotAtEnd()))
			{
				collected.AppendAll(child.ReadContent());
			}
			child.SkipEndOfContents();
			return collected.ToArray();
		}

		/// <summary>
		/// The first content byte gives the unused bits in the last byte and must be 0 to 7; empty
		/// content is rejected too. That byte stays in the returned array.
		/// </summary>
		internal byte[] ReadBitString()
		{
			byte[] content;
			content = this.ReadContent();
			if ((!(this.ContentLength != 0 && !(content[0] > 7))))
			{
				throw new HttpOpsException(446, "Error decoding.");
			}
			return content;
		}

		internal int[] ReadOidAt(int index) { this.SeekTo(index); return this.ReadOidArray(); }

		internal System.String ReadOid() { return (BerReader.FormatOid(this.ReadOidArray())); }

		internal int[] ReadOidArray()
		{
			int value, current;
			int count = 1;
			int[] values = new int[255];
			this.ReadHeader();
			// Empty content yields the single arc {0}.
			if ((this.ContentLength == 0))
			{
				int [] val = new int[1];
				return val;
			}
			for (int remaining = this.ContentLength; remaining > 0; )
			{
				value = 0;
				do
				{
					current = this.ReadByte();
					// If any of the top seven bits are set, shifting in seven more would overflow
					// an int, so the subidentifier is rejected.
					if ((value & 4261412864L) != 0)
						throw new HttpOpsException(446, "Error decoding: subidentifier too long.");

					value = (value << 7) + (current & -129);
					remaining--;
				}
				while (((current & 128) != 0));
				// Slot 0 is kept for splitting the first subidentifier, so at most 254 encoded
				// subidentifiers fit.
				if ((count == 255))
					throw new HttpOpsException(446, "Error decoding: MaxObjID value (" + 255 + ") has been reached.");
				values[count++] = value;
			}

			int[] result = new int[count];
			DateTimeUtility.CopyArray(values, 0, result, 0, count);
			// The first subidentifier packs two arcs as 40 * first + second, with the first arc at
			// most 2: 42 gives 1.2 and 100 gives 2.20. Bytes 2A 86 48 decode to 42 and (6 << 7) +
			// 0x48 = 840, giving 1.2.840.
			value = result[1];
			result[0] = (value >= 80) ? 2 : value / 40;
			result[1] = (value >= 80) ? value - 80 : value % 40;
			return result;
		}

		internal System.String ReadOidStringAt(int index) { return BerReader.FormatOid(this.ReadOidAt(index)); }

		/// <summary>
		/// A NULL element must have zero-length content.
		/// </summary>
		internal void ReadNull() { this.ReadHeader(); if ((this.ContentLength != 0)) { throw new HttpOpsException(446, "Error decoding: malformed NULL."); } }

		/// <summary>
		/// High-tag-number form, with the low five bits all set, raises 305, so tags are always one
		/// byte.
		/// </summary>
		internal void ReadHeader() { this.Tag = this.ReadByte(); if ((this.Tag & 31) == 31) throw new HttpOpsException(305, "Unsupported version."); this.ReadLength(); }

		/// <summary>
		/// Short form: a byte below 0x80 is the length. Long form: the low seven bits count the
		/// length bytes that follow, at most four, read big-endian, so 82 01 00 gives 256; a count
		/// of zero marks indefinite length and leaves ContentLength unchanged. A four-byte length
		/// with its top bit set turns negative and is rejected.
		/// </summary>
		internal void ReadLength()
		{
			int length = this.ReadByte();
			// Tested first, so a marker such as 00 00 returns before ContentLength or
			// IsIndefiniteLength is touched.
			this.IsEndMarker = (this.Tag & -33) == 0 && (length & -33) == 0;
			if ((this.IsEndMarker))
				return;
			if ((length & 128) > 0)
			{
				length = (byte)(length & -129);
				if (this.IsIndefiniteLength = length == 0)
					return;
				if (length > 4)
					throw new HttpOpsException(446, "Error decoding.");
				ContentLength = 0;
				for (int index = 0; (index < length); index++)
				{
					ContentLength = ContentLength << 8 | ReadByte();
				}
			}
			else
			{
				this.IsIndefiniteLength = false;
				ContentLength = length;
			}
			if ((ContentLength < 0))
				throw new HttpOpsException(446, "Error decoding.");
		}

		/// <summary>
		/// Returns the byte at Position as 0 to 255 without moving; ReadInteger uses it to pick the
		/// sign.
		/// </summary>
		protected internal int PeekByte()
		{
			if ((this.Position < this.Limit))
				return this.Buffer[this.Position] & 255;
			else
				throw new HttpOpsException(447, "No more data.");
		}

		internal int ReadByte()
		{
			if ((this.Position < this.Limit))
				return this.Buffer[this.Position++] & 255;
			else
				throw new HttpOpsException(447, "No more data.");
		}

		/// <summary>
		/// Moves to the element with the given zero-based index by skipping whole elements from the
		/// cached position. A smaller index than the cached one resets to offset 0 and rescans, so
		/// indexes count from the start of Buffer.
		/// </summary>
		internal void SeekTo(int index)
		{
			if ((index < this.elementIndex))
			{
				this.elementIndex = this.state.Offset = 0;
			}
			this.Position = this.state.Offset;
			while ((this.elementIndex < index))
			{
				this.ReadHeader();
				this.Position += this.ContentLength;
				this.elementIndex++;
			}
			this.state.Offset = this.Position;
		}
		
		/// <summary>
		/// Splits the text into maximal runs of characters accepted by
		/// PairEncoder.IsValidIdentifier, treating other characters as separators, and turns each
		/// run into an int through Shake256Algorithm.G; the array has 255 slots.
		/// </summary>
		internal static int[] ParseOid(string text)
		{
			int[] values = new int[255];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = FileReadStream.GetStringLength<string>(text, 492, 'ǽ');
			while (end < length)
			{
				for (start = end; (start < length && !PairEncoder.IsValidIdentifier(CharAccessor.m<string>(text, start, 426, 394), 221, 140)); start++)
				{
				}
				for (end = start; (end < length && PairEncoder.IsValidIdentifier(CharAccessor.m<string>(text, end, 77, 109), 998, 951)); end++)
				{
				}
				if ((start != end))
					values[count++] = (int)Shake256Algorithm.G<string>(CertificateCodec.Substring(text, start, end), 491, 'Ǌ');
			}
			int[] result;
			result = new int[count];
			DateTimeUtility.CopyArray(values, 0, result, 0, count);
			return result;
		}

		internal void SetLength(int length)
		{
			this.state.Length = length;
		}

		/// <summary>
		/// A positive chunk.C, which EncodeChunk sets for indefinite output, makes Level positive,
		/// so this writer's own EncodeChunk then also uses indefinite length.
		/// </summary>
		internal void WriteEncodedChunk(bN chunk)
		{
			if ((chunk.C > 0))
			{
				this.Level = chunk.C + (int)this.state.Handle.GetStreamLength();
			}
			try
			{
				this.state.Handle.WriteBytes(chunk.g);
			}
			catch (System.IO.IOException exception)
			{
				throw new HttpOpsException(exception);
			}
		}

		internal void WriteRaw(byte[] data)
		{
			try
			{
				this.state.Handle.WriteBytes(data);
			}
			catch (System.IO.IOException exception)
			{
				throw new HttpOpsException(exception);
			}
		}

		internal void WriteInteger(int value) { this.WriteIntegerValue(value, 2); }

		internal void WriteNull() { this.WriteTag(5); }

		internal void WriteOid(System.String oid) { this.EncodeOid(BerReader.ParseOid(oid), 6); }

		internal void WriteOidWithTag(System.String oid, int tag) { this.EncodeOid(BerReader.ParseOid(oid), tag); }

		/// <summary>
		/// Stores 0x30, the universal SEQUENCE tag, as the tag EncodeChunk later wraps around
		/// everything appended to this writer.
		/// </summary>
		internal void WriteSequenceStart() 
		{
			this.state.Length = 48;
		}

		/// <summary>
		/// Drops leading bytes while the top nine bits are all zero or all one, keeping at least
		/// one, which leaves the shortest two's complement form. For 127 three bytes drop and 7F is
		/// written; for 128 the loop stops at two bytes and 00 80 is written.
		/// </summary>
		internal void WriteIntegerValue(int value, int tag)
		{
			int count = 4;
			while (((value & 0xFF800000L) == 0L || (value & 0xFF800000L) == 0xFF800000L) && count > 1)
			{
				count--;
				value <<= 8;
			}
			try
			{
				WriteHeader(this.state.Handle, tag, count);
			}
			catch (System.IO.IOException exception)
			{
				throw new HttpOpsException(exception);
			}
			for (; (count > 0); count--)
			{
				// The value is left-aligned, so each step writes its top byte, giving big-endian
				// order.
				this.state.Handle.WriteByte((int)((uint)value >> 24));
				value <<= 8;
			}
		}

		internal void WriteTaggedBytes(byte[] data, int tag)
		{
			if ((data == null))
				throw new HttpOpsException(445, "Error encoding.");
			try
			{
				WriteHeader(this.state.Handle, tag, data.Length);
				this.state.Handle.WriteBytes(data);
			}
			catch (System.IO.IOException exception)
			{
				throw new HttpOpsException(exception);
			}
		}

		/// <summary>
		/// The first byte is the unused-bit count and must be 0 to 7, matching what ReadBitString
		/// accepts.
		/// </summary>
		internal void WriteBitString(byte[] data, int tag)
		{
			if ((data == null || data.Length == 0 || data[0] > 7))
				throw new HttpOpsException(445, "Error encoding.");
			this.WriteTaggedBytes(data, tag);
		}

		/// <summary>
		/// Writes the tag with a zero length and no content; WriteNull uses this.
		/// </summary>
		internal void WriteTag(int tag)
		{
			try
			{
				WriteHeader(this.state.Handle, tag, 0);
			}
			catch (System.IO.IOException exception)
			{
				throw new HttpOpsException(exception);
			}
		}

		private void EncodeOid(int[] values, int tag)
		{
			int count = values.Length;
			int index = 0;
			StreamBuffer buffer = new StreamBuffer();
			// With fewer than two arcs a single zero byte stands for the first subidentifier, and
			// a lone arc is skipped.
			if ((count < 2))
			{
				buffer.WriteByte(0);
				index++;
			}
			else
			{
				// The first two arcs share one subidentifier, the reverse of the split in
				// ReadOidArray.
				buffer.WriteByte(40 * values[0] + values[1]);
				index += 2;
			}
			while ((index < count))
			{
				uint value = (uint) values[index++];
				if ((value < 127u))
				{
					buffer.WriteLongByte((long)value);
				}
				else
				{
					uint mask = 127u;
					int shift = 0;
					// Finds the highest seven-bit group with any bit set; the probe becomes zero
					// once shifted past bit 31, ending the loop.
					for (uint probe = 127u, probeShift = 0; probe != 0u; probe <<= 7, probeShift += 7)
					{
						if (((value & probe) != 0u))
						{
							mask = probe;
							shift = (int)probeShift;
						}
					}
					for (; (mask != 127u); mask >>= 7, shift -= 7)
					{
						// The top group covers only bits 28 to 31, so shifting its mask right by
						// seven loses bits; 31457280 is that shifted mask and is replaced with the
						// full mask for bits 21 to 27. For 840 the mask is 0x3F80 with shift 7,
						// giving 0x86 then 0x48.
						if ((mask == 31457280u))
							mask = 266338304u;
						buffer.WriteLongByte((long)((value & mask) >> shift | 128u));
					}
					buffer.WriteLongByte((long)(value & mask));
				}
			}
			byte[] encoded = buffer.ToByteArray();
			try
			{
				WriteHeader(this.state.Handle, tag, encoded.Length);
				this.state.Handle.WriteBytes(encoded);
			}
			catch (System.IO.IOException exception)
			{
				throw new HttpOpsException(exception);
			}
		}

		/// <summary>
		/// Appends another writer's buffered bytes, preceded by a definite header when its
		/// state.Length tag is nonzero; unlike EncodeChunk it ignores that writer's Level.
		/// </summary>
		internal void WriteReader(BerReader reader)
		{
			try
			{
				if ((reader.state.Length != 0))
				{
					WriteHeader(this.state.Handle, reader.state.Length, (int) reader.state.Handle.GetStreamLength());
				}
				this.state.Handle.WriteBytes(reader.state.Handle.ToByteArray());
			}
			catch (System.IO.IOException exception)
			{
				throw new HttpOpsException(exception);
			}
		}

		private static void WriteHeader(StreamAdapter output, int tag, int length)
		{
			output.WriteByte(tag);
			WriteLength(output, length);
		}

		/// <summary>
		/// The caller must later append the two zero end-of-contents bytes.
		/// </summary>
		private static void WriteIndefiniteHeader(StreamAdapter output, int tag)
		{
			output.WriteByte(tag);
			output.WriteByte(128);
		}

		/// <summary>
		/// Lengths below 128 take one byte; otherwise a count byte with 0x80 set precedes the
		/// significant bytes, so 300 becomes 82 01 2C.
		/// </summary>
		private static void WriteLength(StreamAdapter output, int length)
		{
			if ((length < 128))
			{
				output.WriteByte(length);
				return;
			}
			int byteCount = 0;
			for (int index = 0; index < 4; index++)
			{
				if ((length >> 8 * index != 0))
					byteCount = index + 1;
			}
			output.WriteByte(byteCount | 128);
			for (int index = byteCount; (index > 0); index--)
			{
				output.WriteLongByte((long) (((uint)length >> (8 * index - 8)) & 255));
			}
		}

		internal void SetStrictMode(bool strict) { this.IsStrict = strict; }
		internal byte[] GetEncodedBytes() { bN chunk = this.EncodeChunk(); return chunk.g; }

		/// <summary>
		/// With a nonzero tag in state.Length, the buffered output is wrapped in that tag; without
		/// one, it is returned as is and Level passes up unchanged.
		/// </summary>
		internal bN EncodeChunk()
		{
			bN chunk = new bN();
			if ((this.state.Length != 0))
			{
				StreamBuffer buffer = new StreamBuffer();
				try
				{
					// Indefinite form is used when a nested chunk needed it (Level > 0) or strict
					// mode is off, and chunk.C becomes Level + 2, a positive value a parent's
					// WriteEncodedChunk reacts to.
					if ((!(Level <= 0 && IsStrict)))
					{
						WriteIndefiniteHeader(buffer, this.state.Length);
						chunk.C = Level + 2;
					}
					else
					{
						WriteHeader(buffer, this.state.Length, (int) this.state.Handle.GetStreamLength());
					}
					buffer.WriteBytes(this.state.Handle.ToByteArray());
					if ((chunk.C != 0))
					{
						// Two zero bytes close the indefinite-length element.
						buffer.WriteBytes(new byte[2]);
					}
					chunk.g = buffer.ToByteArray();
				}
				catch (System.IO.IOException exception)
				{
					throw new HttpOpsException(exception);
				}
			}
			else
			{
				chunk.g = this.state.Handle.ToByteArray();
				chunk.C = this.Level;
			}
			return chunk;
		}

		/// <summary>
		/// Checks that the bytes split fully into elements, using a work queue: each entry's header
		/// is read, a constructed element's contents and any trailing bytes are queued, and true is
		/// returned only after every entry has been checked.
		/// </summary>
		public static bool CanParseBuffer(byte[] data)
		{
			BracketList pending = new BracketList();
			SequencePipeline.AddUnique<object, System.Collections.ArrayList>(pending, data, 944, 'Γ');
			while (pending.GetCount() > 0)
			{
				byte[] item = (byte[])pending.GetItem(0);
				pending.RemoveAt(0);
				try
				{
					BerReader reader = new BerReader(item);
					reader.ReadHeader();
					int length = reader.ContentLength;
					byte[] head = null;
					byte[] tail = null;
					if (reader.IsIndefiniteLength)
					{
						bool found = false;
						// For indefinite length, the end marker that closes this element ends the
						// contents; the bytes after it are queued as the following values.
						BerReader scan = new BerReader(reader.Buffer);
						scan.Position = reader.Position;
						// Depth counts open indefinite-length elements; definite ones are skipped
						// whole, and the marker that brings depth to zero closes this element.
						int depth = 1;
						while (scan.Position < scan.Limit - 1)
						{
							int index = scan.Position;
							scan.ReadHeader();
							if (!scan.IsEndMarker)
							{
								if (scan.IsIndefiniteLength)
									depth++;
								else
									scan.Position += scan.ContentLength;
								continue;
							}
							depth--;
							found = depth == 0;
							if ((found))
							{
								if ((reader.Tag & 32) == 32)
									head = CertificateCodec.Slice(reader.Buffer, reader.Position, index - reader.Position);
								if ((index + 2 < reader.Limit))
									tail = CertificateCodec.Slice(reader.Buffer, index + 2, reader.Limit - index - 2);
								break;
							}
						}
						if ((!(found)))
							return false;
					}
					else if ((reader.Position + length <= reader.Limit))
					{
						if (((reader.Tag & 32) == 32))
							head = CertificateCodec.Slice(reader.Buffer, reader.Position, length);

						if ((reader.Position + length < reader.Limit))
							tail = CertificateCodec.Slice(reader.Buffer, reader.Position + length, reader.Limit - reader.Position - length);
					}
					else
						return false;
					// Only constructed contents (bit 0x20 set) and trailing bytes are queued;
					// primitive contents are not inspected.
					if ((!(head == null)))
						SequencePipeline.AddUnique<object, System.Collections.ArrayList>(pending, head, 932, '·');
					if ((!(tail == null)))
						SequencePipeline.AddUnique<object, System.Collections.ArrayList>(pending, tail, 755, 'ː');
				}
				catch (System.Exception)
				{
					// Any exception, such as running past the data, means the buffer does not
					// parse.
					return false;
				}
			}
			return true;
		}
	}	
}
