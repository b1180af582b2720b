/*
 * Reads and writes BER-encoded ASN.1 values. A reader runs over a byte array or an InputStream:
 * ReadIdentifier parses one tag byte and its length into Tag and ContentLength, and the typed Read
 * methods build on it while Position counts consumed bytes. Constructed values are read through
 * child readers that share the same data, and SkipEndOfContents hands the child's Position back to
 * the parent. A writer comes only from the parameterless constructor or Reset, since the other
 * constructors leave the output buffer null. Its Write methods append tag-length-value triples to
 * that buffer, and BuildEncodedValue wraps the buffer in a header for tagValue.
 */
using System;
using System.IO;
using System.Text;

namespace QuadeRix
{
	internal sealed class BerCodec2
	{
		/// <summary>
		/// Error codes carried by ProtocolException; HasMoreData turns NoMoreDataCode into false
		/// and rethrows any other code.
		/// </summary>
		public const int EncodeErrorCode = 445;

		public const int DecodeErrorCode = 446;

		public const int NoMoreDataCode = 447;

		public const int UnsupportedVersionCode = 305;

		public const int BooleanTag = 1;

		public const int IntegerTag = 2;

		public const int BitStringTag = 3;

		public const int OctetStringTag = 4;

		public const int NullTag = 5;

		public const int ObjectIdentifierTag = 6;

		public const int EnumeratedTag = 10;

		public const int Utf8StringTag = 12;

		public const int SequenceTag = 16;

		public const int SetTag = 17;

		public const int PrintableStringTag = 19;

		public const int Ia5StringTag = 22;

		public const int EndOfContentsTag = 0;

		/// <summary>
		/// The class bits occupy the top two bits of the identifier byte and ConstructedBit is bit
		/// 5; the low five bits (TagNumberMask) hold the tag number, and 31 there is the multi-byte
		/// tag form that ReadIdentifier rejects.
		/// </summary>
		public const int ApplicationClassBits = 64;

		public const int ContextClassBits = 128;

		public const int PrivateClassBits = 192;

		public const int UniversalClassBits = 0;

		public const int ConstructedBit = 32;

		public const int LongFormBit = 128;

		public const int HighTagNumber = 30;

		public const int TagNumberMask = 31;

		public const int ContinuationBit = 128;

		internal const int NoValue = -1;

		internal const int ByteMask = 255;

		private const int MaxIntegerBytes = 4;

		private const int MaxLengthBytes = 4;

		private const int MaxLongBytes = 8;

		/// <summary>
		/// Input bytes in array mode; reads do not use it once Source is set.
		/// </summary>
		protected internal byte[] Data = ProviderBase.EmptyBytes;

		/// <summary>
		/// Count of bytes consumed so far; ReadByte advances it in both array and stream mode.
		/// </summary>
		protected internal int Position;

		/// <summary>
		/// Byte offset reached by the last SkipBytes walk in array mode. It is paired with
		/// state.Index so that a later, larger index resumes from here.
		/// </summary>
		private int skipPosition;

		/// <summary>
		/// End bound for reads: the array length, the stream's available count at construction, or
		/// the end of a child's content.
		/// </summary>
		protected internal int Length;

		protected internal int Tag;

		protected internal int ContentLength;

		protected internal bool IsIndefiniteLength;

		/// <summary>
		/// Copied from the parent's IsIndefiniteLength when a child is created; a nested child
		/// reports more elements until end-of-contents and consumes those two bytes in
		/// SkipEndOfContents.
		/// </summary>
		protected internal bool IsNested;

		/// <summary>
		/// Set by ReadLength when the tag byte and the length byte are both zero apart from bit 5,
		/// as in the end-of-contents pair 00 00.
		/// </summary>
		protected internal bool IsShortForm;

		/// <summary>
		/// On readers this is the tag the reader was created from; on writers it is the header that
		/// BuildEncodedValue and AppendReader put around the buffered content, with 0 meaning no
		/// header.
		/// </summary>
		private int tagValue;

		protected internal BerCodec2 Parent;

		protected internal InputStream Source;

		protected internal InputStream SecondarySource;

		/// <summary>
		/// While this is true BuildEncodedValue writes a definite-length header; otherwise it
		/// writes the indefinite form 0x80.
		/// </summary>
		internal bool UseDefiniteLength = true;

		internal bool UseIndefinite;

		/// <summary>
		/// Grows by the count argument of WriteRawBytes and on BuildEncodedValue's indefinite path;
		/// the typed Write methods leave it unchanged.
		/// </summary>
		internal int WrittenCount;

		/// <summary>
		/// Index counts the elements already passed by SkipBytes in array mode; Target is the
		/// output buffer that every Write method writes to.
		/// </summary>
		private StoreClient.StateHolder state;

		/// <summary>
		/// Every constructor chains here, and only the parameterless writer constructor passes
		/// true, so reader instances have no output buffer until Reset.
		/// </summary>
		private BerCodec2(bool createTarget)
		{
			state = new StoreClient.StateHolder();
			state.Index = 0;
			state.Target = createTarget ? new StreamBuffer() : null;
		}

		/// <summary>
		/// Child over the same array, used by CreateChildReader; Length starts at the whole array
		/// and the caller narrows it.
		/// </summary>
		internal BerCodec2(byte[] data, int outerTag, BerCodec2 parent) : this(false)
		{
			Data = data;
			tagValue = outerTag;
			IsNested = parent.IsIndefiniteLength;
			Length = data.Length;
			Parent = parent;
		}

		internal BerCodec2(byte[] data, int outerTag) : this(false)
		{
			Data = data;
			tagValue = outerTag;
			Length = data.Length;
		}

		internal BerCodec2(byte[] data) : this(false)
		{
			Data = data;
			Length = data.Length;
		}

		/// <summary>
		/// Stream children inherit the parent's Length, since a stream has no array length to bound
		/// them.
		/// </summary>
		internal BerCodec2(InputStream source, int outerTag, BerCodec2 parent) : this(false)
		{
			Source = source;
			tagValue = outerTag;
			IsNested = parent.IsIndefiniteLength;
			Parent = parent;
			Length = parent.Length;
		}

		internal BerCodec2(InputStream source, InputStream secondarySource, int outerTag, BerCodec2 parent) : this(false)
		{
			Source = source;
			tagValue = outerTag;
			IsNested = parent.IsIndefiniteLength;
			Parent = parent;
			SecondarySource = secondarySource;
			Length = parent.Length;
		}

		/// <summary>
		/// Length is taken once from the stream's available count at construction.
		/// </summary>
		internal BerCodec2(InputStream source, int outerTag) : this(false)
		{
			Source = source;
			tagValue = outerTag;
			Length = source.AvailableCount();
		}

		internal BerCodec2(InputStream source) : this(false)
		{
			Source = source;
			Length = source.AvailableCount();
		}

		internal BerCodec2(InputStream source, InputStream secondarySource) : this(false)
		{
			Source = source;
			SecondarySource = secondarySource;
			Length = source.AvailableCount();
		}

		internal BerCodec2() : this(true)
		{
		}

		/// <summary>
		/// Turns any instance into an empty writer with a fresh output buffer and clears the reader
		/// cursors. UseDefiniteLength, UseIndefinite, WrittenCount and the indefinite, nested and
		/// short-form flags keep their values.
		/// </summary>
		internal void Reset()
		{
			state.Target = new StreamBuffer();
			Data = ProviderBase.EmptyBytes;
			tagValue = 0;
			Parent = null;
			Source = null;
			SecondarySource = null;
			Position = 0;
			skipPosition = 0;
			state.Index = 0;
			Length = 0;
			Tag = 0;
			ContentLength = 0;
		}

		internal int GetTagValue()
		{
			return tagValue;
		}

		internal int GetTag()
		{
			return Tag;
		}

		internal bool HasSource()
		{
			return Source != null;
		}

		internal bool HasTarget()
		{
			return SecondarySource != null;
		}

		internal InputStream GetSource()
		{
			return Source;
		}

		internal void SetSource(InputStream source)
		{
			Source = source;
			Length = source.AvailableCount();
		}

		internal InputStream GetTarget()
		{
			return SecondarySource;
		}

		internal void SetTarget(InputStream target)
		{
			SecondarySource = target;
		}

		/// <summary>
		/// Grows the array source by copying the old and new bytes into a fresh array, and null
		/// adds nothing. For example, 3 held bytes plus 2 give Length 5.
		/// </summary>
		internal void AppendBytes(byte[] bytes)
		{
			if (bytes == null)
			{
				bytes = new byte[0];
			}
			byte[] previous = Data;
			Length += bytes.Length;
			Data = new byte[Length];
			ArrayUtil.A(previous, 0, Data, 0, previous.Length);
			ArrayUtil.A(bytes, 0, Data, previous.Length, bytes.Length);
		}

		internal bool IsEndOfData()
		{
			return !HasMoreData();
		}

		protected internal bool HasMoreData()
		{
			// This is a look-ahead. It reads the next identifier and then restores Position,
			// ContentLength and Tag, and seeks a stream source back, so the caller's cursor does
			// not move.
			int savedPosition = Position;
			int savedContentLength = ContentLength;
			int savedTag = Tag;
			bool result;
			try
			{
				// With an array source, a cursor at Length means no more elements; a stream source
				// is probed by reading.
				if (Source == null && Position >= Length)
				{
					result = false;
				}
				else
				{
					ReadIdentifier();
					// Reading the identifier advanced the stream, and skipping by the negative
					// difference moves it back to where it was.
					if (Source != null)
					{
						try
						{
							Source.SkipBytes(savedPosition - Position);
						}
						catch (Exception ex)
						{
							throw new ProtocolException(ex);
						}
					}
					// An end-of-contents pair closes the current constructed value, so it counts
					// as no more data.
					if (IsShortForm)
					{
						result = false;
					}
					else if (IsNested)
					{
						result = true;
					}
					else if (Source == null)
					{
						// Otherwise the whole element must fit: 3 content bytes with Position at 2
						// after the header need a Data.Length of at least 5.
						result = Position + ContentLength - 1 < Data.Length;
					}
					else
					{
						result = Position + ContentLength - 1 < Length;
					}
				}
			}
			catch (ProtocolException ex)
			{
				if (ex.GetErrorCode() != NoMoreDataCode)
				{
					throw;
				}
				result = false;
			}
			Position = savedPosition;
			ContentLength = savedContentLength;
			Tag = savedTag;
			return result;
		}

		/// <summary>
		/// Drops the bytes already consumed and moves the cursor to 0; with Position 4 and Length
		/// 10, the new array holds the last 6 bytes.
		/// </summary>
		internal void Compact()
		{
			Length -= Position;
			byte[] previous = Data;
			Data = new byte[Length];
			ArrayUtil.A(previous, Position, Data, 0, Length);
			Position = 0;
		}

		/// <summary>
		/// Replaces the data with the content of the next element and resets both cursors and the
		/// skip state, so later element indexes count inside that content. It copies from Data, so
		/// it works in array mode only.
		/// </summary>
		internal void Trim()
		{
			ReadIdentifier();
			if (ContentLength > Data.Length - Position)
			{
				throw new ProtocolException(NoMoreDataCode, "No more data.");
			}
			byte[] content = new byte[ContentLength];
			ArrayUtil.A(Data, Position, content, 0, ContentLength);
			Data = content;
			Length = ContentLength;
			state.Index = 0;
			skipPosition = 0;
			Position = 0;
		}

		/// <summary>
		/// Each id is widened to long and masked with 0xFFFFFFFF, so a negative int becomes its
		/// unsigned 32-bit value (-1 becomes 4294967295); the '.' call is made between ids and not
		/// after the last one.
		/// </summary>
		internal static string FormatObjectId(int[] ids)
		{
			StringBuilder builder = new StringBuilder();
			int count = ids.Length;
			for (int index = 0; index < count; index++)
			{
				MelmeTro.includes.uploadCertModal_rst.b<StringBuilder>(builder, 4294967295L & ids[index], 725, 679);
				if (index < count - 1)
				{
					Worksheet.RowColumnFormats.ColumnInfo.h<StringBuilder>(builder, '.', 331, 331);
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns null when HasMoreData finds no further element; otherwise the next element's
		/// content is wrapped in a new array reader that carries that element's tag.
		/// </summary>
		internal BerCodec2 TryReadNested()
		{
			return HasMoreData() ? new BerCodec2(ReadRawValue(), Tag) : null;
		}

		internal BerCodec2 ReadNested()
		{
			return new BerCodec2(ReadRawValue(), Tag);
		}

		/// <summary>
		/// In array mode index counts elements, not bytes; see SkipBytes.
		/// </summary>
		internal BerCodec2 ReadSubStream(int index)
		{
			return new BerCodec2(SkipAndReadBytes(index), Tag);
		}

		/// <summary>
		/// In array mode this returns null when the skip leaves the cursor at the end of the data.
		/// </summary>
		internal BerCodec2 SkipAndTryNested(int index)
		{
			SkipBytes(index);
			if (Source != null || Position < Data.Length)
			{
				return new BerCodec2(ReadRawValue(), Tag);
			}
			return null;
		}

		internal int SkipAndReadInteger(int index)
		{
			SkipBytes(index);
			return ReadInteger();
		}

		/// <summary>
		/// Starts from -1 when the first content byte has bit 7 set, so shifting the bytes in
		/// sign-extends the value: FF 85 gives -123 and 00 80 gives 128. Content longer than 4
		/// bytes is rejected.
		/// </summary>
		internal int ReadInteger()
		{
			ReadIdentifier();
			if (ContentLength > 4)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			int value = ((PeekByte() & 128) != 0) ? -1 : 0;
			for (int index = 0; index < ContentLength; index++)
			{
				value = (value << 8) | ReadByte();
			}
			return value;
		}

		/// <summary>
		/// A fifth byte is accepted only as a leading 00, which shifts out of the int. The final
		/// mask keeps the 32-bit pattern unsigned, so 00 FF FF FF FF gives 4294967295.
		/// </summary>
		internal long SkipAndReadUInt32(int index)
		{
			SkipBytes(index);
			ReadIdentifier();
			int first = PeekByte();
			if (ContentLength > 5 || (ContentLength == 5 && first != 0))
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			int value = ((first & 128) != 0) ? -1 : 0;
			for (int position = 0; position < ContentLength; position++)
			{
				value = (value << 8) | ReadByte();
			}
			return value & 4294967295L;
		}

		/// <summary>
		/// Uses the same scheme as the 32-bit read, with a 9-byte limit and a long accumulator, so
		/// the result keeps its sign.
		/// </summary>
		internal long SkipAndReadInt64(int index)
		{
			SkipBytes(index);
			ReadIdentifier();
			int first = PeekByte();
			if (ContentLength > 9 || (ContentLength == 9 && first != 0))
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			long value = ((first & 128) != 0) ? -1L : 0L;
			for (int position = 0; position < ContentLength; position++)
			{
				value = (value << 8) | ReadByte();
			}
			return value;
		}

		internal byte[] SkipAndReadBytes(int index)
		{
			SkipBytes(index);
			return ReadRawValue();
		}

		/// <summary>
		/// Reads the header and starts a child at the first content byte, over the same data or
		/// streams. A definite-length child is bounded at the content's end; an indefinite one
		/// keeps the parent's bound and is marked nested, so it stops at end-of-contents.
		/// </summary>
		protected internal BerCodec2 CreateChildReader()
		{
			ReadIdentifier();
			BerCodec2 child;
			if (Source == null)
			{
				child = new BerCodec2(Data, Tag, this);
			}
			else
			{
				child = new BerCodec2(Source, SecondarySource, Tag, this);
			}
			child.Position = Position;
			if (!IsIndefiniteLength)
			{
				child.Length = Position + ContentLength;
			}
			return child;
		}

		/// <summary>
		/// Call this after the last element of a child; it fails if elements remain. A nested child
		/// steps over the 00 00 pair, and the parent's Position is set to the child's so the parent
		/// continues after the constructed value.
		/// </summary>
		protected internal void SkipEndOfContents()
		{
			if (!IsEndOfData())
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			if (IsNested)
			{
				Position += 2;
				// In stream mode the two bytes must also be read off the stream, because changing
				// Position alone does not move it.
				if (Source != null)
				{
					try
					{
						ReadSourceByte();
						ReadSourceByte();
					}
					catch (Exception ex)
					{
						throw new ProtocolException(ex);
					}
				}
			}
			if (Parent != null)
			{
				Parent.Position = Position;
			}
		}

		protected internal int ReadSourceByte()
		{
			try
			{
				return Source.ReadNext();
			}
			catch (Exception ex)
			{
				throw new ProtocolException(ex);
			}
		}

		internal byte[] ReadRawValue()
		{
			ReadIdentifier();
			byte[] result;
			if (!IsIndefiniteLength)
			{
				// The bound is Length for a stream source and the array length otherwise.
				if (ContentLength > ((Source != null) ? Length : Data.Length) - Position)
				{
					throw new ProtocolException(NoMoreDataCode, "No more data.");
				}
				byte[] content = new byte[ContentLength];
				if (Source != null)
				{
					for (int index = 0; index < ContentLength; index++)
					{
						try
						{
							content[index] = (byte)ReadSourceByte();
						}
						catch (Exception ex)
						{
							throw new ProtocolException(ex);
						}
					}
				}
				else
				{
					ArrayUtil.A(Data, Position, content, 0, ContentLength);
				}
				Position += ContentLength;
				result = content;
			}
			else
			{
				if ((Tag | ConstructedBit) == 0)
				{
					throw new ProtocolException(DecodeErrorCode, "Error decoding.");
				}
				// Steps back over the two header bytes, the tag and 0x80, so that
				// CreateChildReader parses the header again. The header is always two bytes here
				// because high tag numbers are rejected and the indefinite length is a single
				// byte.
				Position -= 2;
				if (Source != null)
				{
					try
					{
						Source.SkipBytes(-2L);
					}
					catch (Exception ex)
					{
						throw new ProtocolException(ex);
					}
				}
				// The inner elements are concatenated: 24 80 04 02 AA BB 04 01 CC 00 00 yields AA
				// BB CC, and SkipEndOfContents then moves this reader past the final 00 00.
				BerCodec2 child = CreateChildReader();
				ByteBuffer6 buffer = new ByteBuffer6();
				while (!child.IsEndOfData())
				{
					buffer.Append(child.ReadRawValue());
				}
				child.SkipEndOfContents();
				result = buffer.ToArray();
			}
			return result;
		}

		/// <summary>
		/// Needs exactly 4 content bytes. The parts array alternates octet values, masked to 0–255,
		/// with dots.
		/// </summary>
		internal string ReadIPAddress()
		{
			byte[] bytes = ReadRawValue();
			if (bytes.Length != 4)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			object[] parts = new object[7];
			parts[0] = bytes[0] & ByteMask;
			parts[1] = ".";
			parts[2] = bytes[1] & ByteMask;
			parts[3] = ".";
			parts[4] = bytes[2] & ByteMask;
			parts[5] = ".";
			parts[6] = bytes[3] & ByteMask;
			return MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 515, 'ɀ');
		}

		internal string SkipAndReadIPAddress(int index)
		{
			byte[] bytes = SkipAndReadBytes(index);
			if (bytes.Length != 4)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			object[] parts = new object[7];
			parts[0] = bytes[0] & ByteMask;
			parts[1] = ".";
			parts[2] = bytes[1] & ByteMask;
			parts[3] = ".";
			parts[4] = bytes[2] & ByteMask;
			parts[5] = ".";
			parts[6] = bytes[3] & ByteMask;
			return MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 678, '˥');
		}

		/// <summary>
		/// The first content byte is the count of unused bits in the last byte and must be 0–7; the
		/// whole content, that byte included, is returned.
		/// </summary>
		internal byte[] ReadBitString()
		{
			byte[] bytes = ReadRawValue();
			if (ContentLength == 0 || bytes[0] > 7)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			return bytes;
		}

		internal int[] SkipAndReadObjectIdentifier(int index)
		{
			SkipBytes(index);
			return ReadObjectIdentifier();
		}

		internal string ReadObjectIdentifierText()
		{
			return FormatObjectId(ReadObjectIdentifier());
		}

		/// <summary>
		/// Slot 0 of ids is left free so that the first subidentifier can be split into two arcs
		/// afterwards. The 255-slot array limits an identifier to 254 subidentifiers.
		/// </summary>
		internal int[] ReadObjectIdentifier()
		{
			int count = 1;
			int[] ids = new int[ByteMask];
			ReadIdentifier();
			if (ContentLength == 0)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			int remaining = ContentLength;
			while (remaining > 0)
			{
				int value = 0;
				int current;
				do
				{
					current = ReadByte();
					// Before each shift by 7 the top 7 bits must be clear, otherwise the value
					// would overflow 32 bits.
					if ((value & 4261412864L) != 0L)
					{
						throw new ProtocolException(DecodeErrorCode, "Error decoding: subidentifier too loong.");
					}
					// Each byte adds its low 7 bits, and bit 7 set means another byte follows: 86
					// 48 gives 6*128+72 = 840.
					value = (value << 7) + (current & -129);
					remaining--;
				}
				while ((current & 128) != 0);
				if (count == ByteMask)
				{
					throw new ProtocolException(DecodeErrorCode, Asn1BitString.JoinValues<object, object, object>("Error decoding: MaxObjID value (", ByteMask, ") has been reached.", 951, 983));
				}
				ids[count++] = value;
			}
			int[] result = new int[count];
			ArrayUtil.A(ids, 0, result, 0, count);
			// The first subidentifier packs two arcs as 40*a+b. For example, 43 becomes 1.3.
			// Values of 80 or more give first arc 2 with the remainder (n-80) in the second arc.
			int first = result[1];
			result[0] = (first >= 80) ? 2 : first / 40;
			result[1] = (first >= 80) ? first - 80 : first % 40;
			return result;
		}

		internal string SkipAndReadObjectIdentifierText(int index)
		{
			return FormatObjectId(SkipAndReadObjectIdentifier(index));
		}

		/// <summary>
		/// Reads the header and requires a content length of zero; the tag itself is not checked.
		/// </summary>
		internal void ReadNull()
		{
			ReadIdentifier();
			if (ContentLength != 0)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding: malformed NULL.");
			}
		}

		/// <summary>
		/// Peeks at the first byte after the skip; the byte is not consumed.
		/// </summary>
		internal int SkipAndReadUnsignedByte(int index)
		{
			SkipBytes(index);
			return PeekByte();
		}

		/// <summary>
		/// Returns -1 instead of throwing when no byte can be read; the byte is not consumed.
		/// </summary>
		internal int TryReadUnsignedByte()
		{
			try
			{
				return PeekByte();
			}
			catch (ProtocolException)
			{
				return -1;
			}
		}

		/// <summary>
		/// Reads the one-byte tag and then its length into Tag, ContentLength and the form flags.
		/// Tag number 31, the multi-byte tag form, is rejected with UnsupportedVersionCode.
		/// </summary>
		internal void ReadIdentifier()
		{
			Tag = ReadByte();
			if ((Tag & TagNumberMask) == TagNumberMask)
			{
				throw new ProtocolException(UnsupportedVersionCode, "Unsupported version.");
			}
			ReadLength();
		}

		/// <summary>
		/// A length byte below 128 is the length itself, and 0x80 means indefinite. 0x81 to 0x84
		/// announce that many big-endian bytes, so 82 01 2C is 300. More than 4 bytes, or a value
		/// that turns negative, is rejected.
		/// </summary>
		internal void ReadLength()
		{
			int lengthByte = ReadByte();
			// When this is set the method returns at once, leaving ContentLength and
			// IsIndefiniteLength as the previous element left them.
			IsShortForm = (Tag & -33) == 0 && (lengthByte & -33) == 0;
			if (IsShortForm)
			{
				return;
			}
			if ((lengthByte & 128) <= 0)
			{
				IsIndefiniteLength = false;
				ContentLength = lengthByte;
				return;
			}
			lengthByte = (byte)(lengthByte & -129);
			IsIndefiniteLength = lengthByte == 0;
			if (IsIndefiniteLength)
			{
				return;
			}
			if (lengthByte > 4)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
			ContentLength = 0;
			for (int index = 0; index < lengthByte; index++)
			{
				ContentLength = (ContentLength << 8) | ReadByte();
			}
			if (ContentLength < 0)
			{
				throw new ProtocolException(DecodeErrorCode, "Error decoding.");
			}
		}

		/// <summary>
		/// Reads without moving Position. In stream mode the byte is read and the stream is stepped
		/// back one, so the next read sees it again.
		/// </summary>
		protected internal int PeekByte()
		{
			int result;
			if (Source != null)
			{
				try
				{
					int value = ReadSourceByte() & ByteMask;
					Source.SkipBytes(-1L);
					result = value;
				}
				catch (Exception)
				{
					try
					{
						result = ReadSourceByte() & ByteMask;
					}
					catch (Exception)
					{
						throw new ProtocolException(NoMoreDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (Position >= Length)
				{
					throw new ProtocolException(NoMoreDataCode, "No more data.");
				}
				result = Data[Position] & ByteMask;
			}
			return result;
		}

		internal int GetPosition()
		{
			return Position;
		}

		/// <summary>
		/// Position is incremented in both modes, so it counts consumed bytes even for a stream.
		/// </summary>
		internal int ReadByte()
		{
			int result;
			if (Source != null)
			{
				try
				{
					Position++;
					result = ReadSourceByte() & ByteMask;
				}
				catch (Exception)
				{
					try
					{
						result = ReadSourceByte() & ByteMask;
					}
					catch (Exception)
					{
						throw new ProtocolException(NoMoreDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (Position >= Length)
				{
					throw new ProtocolException(NoMoreDataCode, "No more data.");
				}
				result = Data[Position++] & ByteMask;
			}
			return result;
		}

		/// <summary>
		/// The two modes differ. With a stream, count is a number of bytes and a negative value
		/// moves back; with an array, count is an element index and whole elements are walked from
		/// the start.
		/// </summary>
		internal void SkipBytes(int count)
		{
			if (Source != null)
			{
				try
				{
					Source.SkipBytes(count);
				}
				catch (Exception ex)
				{
					throw new ProtocolException(ex);
				}
				Position += count;
				return;
			}
			// An index smaller than the one already reached restarts the walk at offset 0, and a
			// larger one resumes from skipPosition: after SkipBytes(2), SkipBytes(3) walks only
			// one more element.
			if (count < state.Index)
			{
				skipPosition = 0;
				state.Index = 0;
			}
			Position = skipPosition;
			while (state.Index < count)
			{
				ReadIdentifier();
				Position += ContentLength;
				state.Index++;
			}
			skipPosition = Position;
		}

		internal static int[] ParseObjectIdentifier(string text)
		{
			int[] ids = new int[ByteMask];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = EncodeStream.GetStringLength<string>(text, 506, 461);
			while (end < length)
			{
				start = end;
				while (start < length && !MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(text, start, '͵', 869), 394, 479))
				{
					start++;
				}
				end = start;
				while (end < length && MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(text, end, '?', 47), 391, 466))
				{
					end++;
				}
				if (start != end)
				{
					ids[count++] = (int)MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(TextCodec.Substring(text, start, end), 'Ð', 187);
				}
			}
			int[] result = new int[count];
			ArrayUtil.A(ids, 0, result, 0, count);
			return result;
		}

		internal void SetTagValue(int value)
		{
			tagValue = value;
		}

		/// <summary>
		/// The flag pair is overwritten only while UseDefiniteLength is still true, so once a call
		/// sets it false, later calls keep it. WrittenCount grows by count, not by the array
		/// length.
		/// </summary>
		internal void WriteRawBytes(byte[] bytes, bool useDefiniteLength, int count, bool useIndefinite)
		{
			try
			{
				if (UseDefiniteLength)
				{
					UseDefiniteLength = useDefiniteLength;
					UseIndefinite = useIndefinite;
				}
				state.Target.uOW(bytes);
				WrittenCount += count;
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
		}

		internal void WriteOctetStringValue(byte[] bytes)
		{
			WriteBytesWithTag(bytes, 4);
		}

		internal void WriteInteger(int value)
		{
			WriteFixedInteger(value, 2);
		}

		internal void WriteSmallInteger(int value)
		{
			WriteMinimalInteger(value, 2);
		}

		internal void WriteInt64(long value)
		{
			WriteInt64Tagged(value, 2);
		}

		/// <summary>
		/// True is written as the single content byte 0xFF and false as 0x00.
		/// </summary>
		internal void WriteTaggedBoolean(bool value, int tag)
		{
			try
			{
				WriteHeader(state.Target, tag, 1);
				state.Target.WriteIntByte(value ? ByteMask : 0);
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
		}

		internal void WriteBoolean(bool value)
		{
			WriteTaggedBoolean(value, 1);
		}

		internal void WriteTaggedInteger(int value, int tag)
		{
			WriteFixedInteger(value, tag);
		}

		internal void WriteEnumerated(int value)
		{
			WriteMinimalInteger(value, 10);
		}

		internal void WriteTaggedBytes(byte[] bytes, int tag)
		{
			WriteBytesWithTag(bytes, tag);
		}

		internal void WriteOctetString(byte[] bytes)
		{
			WriteBytesWithTag(bytes, 4);
		}

		internal void WriteIPAddress(string address)
		{
			WriteIPAddressWithTag(address, 4);
		}

		internal void WriteNull()
		{
			WriteEmptyTag(5);
		}

		internal void WriteObjectIdentifierWithTag(string oid, int tag)
		{
			WriteOidComponents(ParseObjectIdentifier(oid), tag);
		}

		internal void WriteObjectIdentifier(string oid)
		{
			WriteOidComponents(ParseObjectIdentifier(oid), 6);
		}

		/// <summary>
		/// 48 is SequenceTag with ConstructedBit set (0x30), and 49 is the same for SetTag; this
		/// value becomes the header that BuildEncodedValue writes.
		/// </summary>
		internal void BeginSequence()
		{
			tagValue = 48;
		}

		internal void BeginSet()
		{
			tagValue = 49;
		}

		/// <summary>
		/// Writes minimal two's complement: a leading byte is dropped while the top 9 bits are all
		/// zeros or all ones, since the next byte's top bit still carries the sign. 127 gives 7F,
		/// 128 gives 00 80 and -1 gives FF.
		/// </summary>
		internal void WriteFixedInteger(int value, int tag)
		{
			uint mask = 4286578688u;
			int size = 4;
			while (((value & mask) == 0L || (value & mask) == mask) && size > 1)
			{
				size--;
				value <<= 8;
			}
			try
			{
				WriteHeader(state.Target, tag, size);
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
			// Bytes are written from the top of the shifted value downward.
			mask = 4278190080u;
			while (size > 0)
			{
				state.Target.WriteIntByte((int)(byte)((value & mask) >> 24));
				value <<= 8;
				size--;
			}
		}

		/// <summary>
		/// Treats value as unsigned 32 bits: a 00 byte is prefixed when bit 31 is set, and only
		/// leading zero bytes are dropped. So -1 becomes 00 FF FF FF FF and 128 becomes 00 80.
		/// </summary>
		internal void WriteMinimalInteger(int value, int tag)
		{
			bool padded = false;
			int size = 4;
			uint mask = 4278190080u;
			if ((((value & mask) >> 24) & 128) != 0)
			{
				padded = true;
				size++;
			}
			mask = 4286578688u;
			while ((value & mask) == 0L && size > 1)
			{
				size--;
				value <<= 8;
			}
			try
			{
				WriteHeader(state.Target, tag, size);
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
			if (padded)
			{
				state.Target.WriteIntByte(0);
				size--;
			}
			mask = 4278190080u;
			while (size > 0)
			{
				state.Target.WriteIntByte((int)(byte)((value & mask) >> 24));
				value <<= 8;
				size--;
			}
		}

		/// <summary>
		/// Always writes all 8 bytes, plus a leading 00 when bit 63 is set, so 1 encodes as seven
		/// 00 bytes followed by 01. Each step writes the top byte of high and shifts the top byte
		/// of low into high.
		/// </summary>
		internal void WriteInt64Tagged(long value, int tag)
		{
			bool padded = false;
			int size = 8;
			uint low = (uint)(value & 4294967295u);
			uint high = (uint)(value >> 32);
			uint mask = 4278190080u;
			if ((((high & mask) >> 24) & 128u) != 0u)
			{
				padded = true;
				size++;
			}
			try
			{
				WriteHeader(state.Target, tag, size);
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
			if (padded)
			{
				state.Target.WriteIntByte(0);
				size--;
			}
			while (size > 0)
			{
				state.Target.WriteIntByte((int)(byte)((high & mask) >> 24));
				high = (high << 8) | ((low & mask) >> 24);
				low <<= 8;
				size--;
			}
		}

		/// <summary>
		/// Null content is refused with EncodeErrorCode; an empty array writes a header with length
		/// 0.
		/// </summary>
		internal void WriteBytesWithTag(byte[] bytes, int tag)
		{
			if (bytes == null)
			{
				throw new ProtocolException(EncodeErrorCode, "Error encoding.");
			}
			try
			{
				WriteHeader(state.Target, tag, bytes.Length);
				state.Target.uOW(bytes);
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
		}

		/// <summary>
		/// Applies the same unused-bits rule as ReadBitString before writing.
		/// </summary>
		internal void WriteBitString(byte[] bytes, int tag)
		{
			if (bytes == null || bytes.Length == 0 || bytes[0] > 7)
			{
				throw new ProtocolException(EncodeErrorCode, "Error encoding.");
			}
			WriteBytesWithTag(bytes, tag);
		}

		/// <summary>
		/// If the address cannot be resolved, EncodeErrorCode is raised.
		/// </summary>
		internal void WriteIPAddressWithTag(string address, int tag)
		{
			try
			{
				WriteBytesWithTag(AddressResolver.ToBytes(AddressResolver.Resolve(address)), tag);
			}
			catch (UnknownHostException)
			{
				throw new ProtocolException(EncodeErrorCode, "Error encoding: IPAddress not known.");
			}
		}

		internal void WriteEmptyTag(int tag)
		{
			try
			{
				WriteHeader(state.Target, tag, 0);
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
		}

		/// <summary>
		/// Encodes the first two arcs as the single byte 40*a+b and the rest in base 128,
		/// big-endian, with bit 7 set on every byte but the last. With fewer than two arcs a single
		/// 00 is written, and the first arc, if any, is not encoded.
		/// </summary>
		private void WriteOidComponents(int[] ids, int tag)
		{
			int count = ids.Length;
			int index = 0;
			StreamBuffer buffer = new StreamBuffer();
			if (count < 2)
			{
				buffer.WriteIntByte(0);
				index++;
			}
			else
			{
				buffer.WriteIntByte(40 * ids[0] + ids[1]);
				index += 2;
			}
			while (index < count)
			{
				uint component = (uint)ids[index++];
				if (component < 127u)
				{
					buffer.WriteLongByte((long)component);
				}
				else
				{
					// Finds the highest 7-bit group that holds a set bit; for 840 that group sits
					// at shift 7.
					uint highMask = 127u;
					int highShift = 0;
					uint mask = 127u;
					int shift = 0;
					while (mask != 0u)
					{
						if ((component & mask) != 0u)
						{
							highMask = mask;
							highShift = shift;
						}
						mask <<= 7;
						shift += 7;
					}
					while (highMask != 127u)
					{
						// The top group of a 32-bit value holds only 4 bits (mask 0xF0000000).
						// Shifting that mask right gives a partial mask, so it is widened to the
						// full group 0x0FE00000.
						if (highMask == 31457280u)
						{
							highMask = 266338304u;
						}
						buffer.WriteLongByte((long)(((component & highMask) >> highShift) | 128u));
						highMask >>= 7;
						highShift -= 7;
					}
					// The last group is written with bit 7 clear, so 840 gives 86 48.
					buffer.WriteLongByte((long)(component & highMask));
				}
			}
			byte[] encoded = buffer.ToArray();
			try
			{
				WriteHeader(state.Target, tag, encoded.Length);
				state.Target.uOW(encoded);
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
		}

		/// <summary>
		/// Copies another writer's buffered content, wrapped in a definite header with its tagValue
		/// when that is non-zero. This is how a sequence built in a separate writer is nested
		/// inside this one.
		/// </summary>
		internal void AppendReader(BerCodec2 other)
		{
			try
			{
				if (other.tagValue != 0)
				{
					WriteHeader(state.Target, other.tagValue, (int)other.state.Target.Length());
				}
				state.Target.uOW(other.state.Target.ToArray());
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
		}

		private static void WriteHeader(InputStream stream, int tag, int length)
		{
			stream.WriteIntByte(tag);
			WriteLength(stream, length);
		}

		private static void WriteIndefiniteHeader(InputStream stream, int tag)
		{
			stream.WriteIntByte(tag);
			stream.WriteIntByte(128);
		}

		/// <summary>
		/// Lengths under 128 take one byte. Larger ones write 0x80 plus the count of significant
		/// bytes, then those bytes big-endian, so 300 becomes 82 01 2C.
		/// </summary>
		private static void WriteLength(InputStream stream, int length)
		{
			if (length < 128)
			{
				stream.WriteIntByte(length);
				return;
			}
			int byteCount = 0;
			for (int index = 0; index < 4; index++)
			{
				if ((length >> (8 * index)) != 0)
				{
					byteCount = index + 1;
				}
			}
			stream.WriteIntByte(byteCount | 128);
			for (int index = byteCount; index > 0; index--)
			{
				stream.WriteLongByte((long)((length >> (8 * index - 8)) & ByteMask));
			}
		}

		internal bool GetUseDefiniteLength()
		{
			return UseDefiniteLength;
		}

		internal int GetWrittenCount()
		{
			return WrittenCount;
		}

		internal void SetUseDefiniteLength(bool value)
		{
			UseDefiniteLength = value;
		}

		internal bool GetUseIndefinite()
		{
			return UseIndefinite;
		}

		internal void SetUseIndefinite(bool value)
		{
			UseIndefinite = value;
		}

		/// <summary>
		/// Without a tagValue the buffer is returned as it is. Otherwise it is wrapped in a
		/// definite header, or in the tag plus 0x80. In the indefinite case 00 00 end-of-contents
		/// is appended only when UseIndefinite is set, and WrittenCount grows by 2 only when it is
		/// not.
		/// </summary>
		internal byte[] BuildEncodedValue()
		{
			if (tagValue == 0)
			{
				return state.Target.ToArray();
			}
			StreamBuffer buffer = new StreamBuffer();
			try
			{
				if (UseDefiniteLength)
				{
					WriteHeader(buffer, tagValue, (int)state.Target.Length());
				}
				else
				{
					WriteIndefiniteHeader(buffer, tagValue);
					if (!UseIndefinite)
					{
						WrittenCount += 2;
					}
				}
				buffer.uOW(state.Target.ToArray());
				if (!UseDefiniteLength && UseIndefinite)
				{
					buffer.uOW(new byte[2]);
				}
				return buffer.ToArray();
			}
			catch (IOException ex)
			{
				throw new ProtocolException(ex);
			}
		}

		/// <summary>
		/// Returns the buffered content without any header from tagValue.
		/// </summary>
		internal byte[] GetBytes()
		{
			return state.Target.ToArray();
		}
	}
}
