/*
 * Encodes and decodes BER tag-length-value elements. Reading works either over an in-memory byte
 * array, tracked by Position and Limit, or over a ByteSink stream that is read byte by byte and
 * rewound with Skip in order to peek. Every read starts with ReadHeader, which sets Tag,
 * ContentLength and the indefinite-length and end-marker flags. Nested constructed elements are
 * walked by child codecs from CloneReader, which hand their final position back to Parent. Writing
 * appends complete elements to an internal payload buffer. ToEncodedBytes, or a parent's
 * WriteRawElement, then wraps that payload in the outer tag kept in state.Offset.
 */
namespace FenreNix
{
	using System;
	using System.IO;
	using System.Text;

	internal sealed class BerCodec
	{
		public const int ErrorEncodeCode = 445;
		public const int ErrorDecodeCode = 446;
		public const int ErrorNoMoreDataCode = 447;
		public const int ErrorVersionCode = 305;
		/// <summary>
		/// Universal tag numbers, compared against the low five bits of a tag byte.
		/// </summary>
		public const int TagBoolean = 1;
		public const int TagInteger = 2;
		public const int TagBitString = 3;
		public const int TagOctetString = 4;
		public const int TagNull = 5;
		public const int TagObjectId = 6;
		public const int TagEnumerated = 10;
		public const int TagUtf8String = 12;
		public const int TagSequence = 16;
		public const int TagSet = 17;
		public const int TagPrintableString = 19;
		public const int TagIa5String = 22;
		public const int TagEndOfContents = 0;
		/// <summary>
		/// Class bits and the constructed bit of a tag byte. BeginSequence's 48 is ConstructedFlag
		/// plus TagSequence, and BeginSet's 49 is ConstructedFlag plus TagSet.
		/// </summary>
		public const int ClassApplication = 64;
		public const int ClassContextSpecific = 128;
		public const int ClassPrivate = 192;
		public const int ClassUniversal = 0;
		public const int ConstructedFlag = 32;
		public const int LongLengthFlag = 128;
		public const int LongFormTagMarker = 30;
		public const int TagNumberMask = 31;
		public const int IndefiniteLengthFlag = 128;
		internal const int NoValue = -1;
		internal const int ByteMask = 255;
		private const int MaxIntegerBytes = 4;
		private const int MaxLengthBytes = 4;
		private const int MaxLongBytes = 8;
		/// <summary>
		/// In array mode, Data holds the encoding being read. Position is the index of the next
		/// unread byte, and Limit is the end of the readable region. A child from CloneReader
		/// narrows Limit to the end of its element.
		/// </summary>
		protected internal byte[] Data = ConnectionBase.emptyBytes;
		protected internal int Position;
		/// <summary>
		/// Offset where the element-skipping walk in AdvanceBy last stopped. It pairs with
		/// state.Index, the count of elements already skipped.
		/// </summary>
		private int scanPosition;
		protected internal int Limit;
		protected internal int Tag;
		protected internal int ContentLength;
		protected internal bool IsIndefinite;
		/// <summary>
		/// True when the parent element uses indefinite length. Content then runs until an
		/// end-of-contents marker rather than a byte count.
		/// </summary>
		protected internal bool IsBounded;
		/// <summary>
		/// Set by ReadLength when the tag and length bytes are both zero, apart from the
		/// constructed bit.
		/// </summary>
		protected internal bool IsEndMarker;
		/// <summary>
		/// Reader that created this one through CloneReader. ConsumeEndOfContents copies the final
		/// Position back into it.
		/// </summary>
		protected internal BerCodec Parent;
		protected internal ByteSink Source;
		protected internal ByteSink Destination;
		/// <summary>
		/// While true, ToEncodedBytes writes a definite-length header. Once WriteChunk or
		/// SetIsPrimary turns it off, the header is indefinite, and UseIndefinite decides whether a
		/// two-byte terminator follows.
		/// </summary>
		internal bool IsPrimary = true;
		internal bool UseIndefinite;
		internal int WrittenCount;
		/// <summary>
		/// Holds the outer tag in Offset, the element-skip count for AdvanceBy in Index, and the
		/// bytes written so far in Payload.
		/// </summary>
		private ParseUtilities.ResultSlot state;

		/// <summary>
		/// Array reader for a nested element. IsBounded takes the parent's IsIndefinite, which
		/// reflects the header the parent just read.
		/// </summary>
		internal BerCodec(byte[] data, int counter, BerCodec parent)
		{
			Data = data;
			state.Offset = counter;
			IsBounded = parent.IsIndefinite;
			Limit = data.Length;
			Parent = parent;
		}

		internal BerCodec(byte[] data, int counter)
		{
			Data = data;
			state.Offset = counter;
			Limit = data.Length;
		}

		internal BerCodec(byte[] data)
		{
			Data = data;
			Limit = data.Length;
		}

		/// <summary>
		/// Stream readers linked to a parent reuse the parent's Limit, because the stream itself
		/// has no array length.
		/// </summary>
		internal BerCodec(ByteSink source, int counter, BerCodec parent)
		{
			Source = source;
			state.Offset = counter;
			IsBounded = parent.IsIndefinite;
			Parent = parent;
			Limit = parent.Limit;
		}

		internal BerCodec(ByteSink source, ByteSink destination, int counter, BerCodec parent)
		{
			Source = source;
			state.Offset = counter;
			IsBounded = parent.IsIndefinite;
			Parent = parent;
			Destination = destination;
			Limit = parent.Limit;
		}

		internal BerCodec(ByteSink source, int counter)
		{
			Source = source;
			state.Offset = counter;
			Limit = source.Available();
		}

		internal BerCodec(ByteSink source)
		{
			Source = source;
			Limit = source.Available();
		}

		internal BerCodec(ByteSink source, ByteSink destination)
		{
			Source = source;
			Destination = destination;
			Limit = source.Available();
		}

		/// <summary>
		/// Clears both the read state and the write buffer. IsPrimary, UseIndefinite, WrittenCount,
		/// IsIndefinite and IsBounded keep their values.
		/// </summary>
		internal void Reset()
		{
			state.Payload = new MemoryOutput();
			Data = ConnectionBase.emptyBytes;
			state.Offset = 0;
			Parent = null;
			Source = null;
			Destination = null;
			Position = 0;
			scanPosition = 0;
			state.Index = 0;
			Limit = 0;
			Tag = 0;
			ContentLength = 0;
		}

		/// <summary>
		/// For readers made by the sub-reader methods, this is the tag of the element they were cut
		/// from. For writers, it is the outer tag that ToEncodedBytes applies.
		/// </summary>
		internal int GetCounter()
		{
			return state.Offset;
		}

		internal int GetTag()
		{
			return Tag;
		}

		internal bool HasSource()
		{
			return Source != null;
		}

		internal bool HasDestination()
		{
			return Destination != null;
		}

		internal ByteSink GetSource()
		{
			return Source;
		}

		internal void SetSource(ByteSink source)
		{
			Source = source;
			Limit = source.Available();
		}

		internal ByteSink GetDestination()
		{
			return Destination;
		}

		internal void SetDestination(ByteSink destination)
		{
			Destination = destination;
		}

		/// <summary>
		/// Grows the readable array by copying old and new bytes into a fresh buffer. A null
		/// argument is treated as empty, so only Limit is unchanged.
		/// </summary>
		internal void AppendBytes(byte[] newBuffer)
		{
			if (newBuffer == null)
			{
				newBuffer = new byte[0];
			}
			byte[] oldValue = Data;
			Limit += newBuffer.Length;
			Data = new byte[Limit];
			Array.Copy(oldValue, 0, Data, 0, oldValue.Length);
			Array.Copy(newBuffer, 0, Data, oldValue.Length, newBuffer.Length);
		}

		internal bool IsAtEnd()
		{
			return !HasMoreData();
		}

		/// <summary>
		/// Peeks at the next header and then restores Position, ContentLength and Tag, so the
		/// caller's reading state is kept. In stream mode the stream is also rewound by the bytes
		/// the header consumed. An end marker or running out of data both count as no more data.
		/// </summary>
		protected internal bool HasMoreData()
		{
			int savedPosition = Position;
			int savedLength = ContentLength;
			int savedTag = Tag;
			bool result;
			try
			{
				if (Source == null && Position >= Limit)
				{
					result = false;
				}
				else
				{
					ReadHeader();
					if (Source != null)
					{
						try
						{
							// The argument is negative: savedPosition minus the advanced Position
							// moves the stream back to where the peek started.
							Source.Skip(savedPosition - Position);
						}
						catch (Exception ex)
						{
							throw new CodecException(ex);
						}
					}
					if (IsEndMarker)
					{
						result = false;
					}
					else if (IsBounded)
					{
						result = true;
					}
					else if (Source == null)
					{
						// In array mode, the element counts only if all of its content fits inside
						// Data. For example, with Position 2 after the header and ContentLength 5,
						// Data must be at least 7 bytes long.
						result = Position + ContentLength - 1 < Data.Length;
					}
					else
					{
						result = Position + ContentLength - 1 < Limit;
					}
				}
			}
			catch (CodecException ex)
			{
				if (ex.GetCode() == ErrorNoMoreDataCode)
				{
					result = false;
				}
				else
				{
					throw;
				}
			}
			Position = savedPosition;
			ContentLength = savedLength;
			Tag = savedTag;
			return result;
		}

		/// <summary>
		/// Drops the bytes before Position so the array starts at the next unread byte. Limit
		/// shrinks by the same amount and Position becomes 0.
		/// </summary>
		internal void DiscardConsumed()
		{
			Limit -= Position;
			byte[] oldValue = Data;
			Data = new byte[Limit];
			Array.Copy(oldValue, Position, Data, 0, Limit);
			Position = 0;
		}

		/// <summary>
		/// Replaces the buffer with just the content of the next element and restarts every
		/// position and skip counter at its first byte.
		/// </summary>
		internal void TrimToContent()
		{
			ReadHeader();
			if (ContentLength > Data.Length - Position)
			{
				throw new CodecException(ErrorNoMoreDataCode, "No more data.");
			}
			byte[] tmpArray = new byte[ContentLength];
			Array.Copy(Data, Position, tmpArray, 0, ContentLength);
			Data = tmpArray;
			Limit = ContentLength;
			state.Index = 0;
			scanPosition = 0;
			Position = 0;
		}

		/// <summary>
		/// Joins the arcs with dots. Masking with 4294967295L prints each int as unsigned, so -1
		/// appears as 4294967295.
		/// </summary>
		internal static string FormatObjectId(int[] idArray)
		{
			StringBuilder buf = new StringBuilder();
			int length = idArray.Length;
			for (int i = 0; i < length; i++)
			{
				buf.Append(4294967295L & idArray[i]);
				if (i < length - 1)
				{
					buf.Append('.');
				}
			}
			return buf.ToString();
		}

		/// <summary>
		/// Returns null instead of throwing when no further element exists. Otherwise it returns a
		/// reader over a copy of the element's content, tagged with its tag.
		/// </summary>
		internal BerCodec TryReadSubReader()
		{
			return HasMoreData() ? new BerCodec(ReadContentBytes(), Tag) : null;
		}

		internal BerCodec OpenSubReader()
		{
			return new BerCodec(ReadContentBytes(), Tag);
		}

		internal BerCodec ReadSubReader(int index)
		{
			return new BerCodec(ReadBytes(index), Tag);
		}

		/// <summary>
		/// In array mode, returns null when the skipped-to element would start at or beyond the end
		/// of Data. In stream mode it always tries to read.
		/// </summary>
		internal BerCodec ReadOptionalSubReader(int index)
		{
			AdvanceBy(index);
			if (Source != null || Position < Data.Length)
			{
				return new BerCodec(ReadContentBytes(), Tag);
			}
			return null;
		}

		internal int ReadIntegerAt(int index)
		{
			AdvanceBy(index);
			return ReadInteger();
		}

		/// <summary>
		/// Rejects content longer than four bytes. The first content byte is peeked to seed the
		/// result with -1 or 0, which sign-extends it. For example, FF 7F gives -1, then -1, then
		/// -129.
		/// </summary>
		internal int ReadInteger()
		{
			ReadHeader();

			if (ContentLength > MaxIntegerBytes)
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}

			int result = (ReadUnsignedByte() & 128) != 0 ? -1 : 0;

			for (int interpretedLength = 0; interpretedLength < ContentLength; interpretedLength++)
			{
				result = result << 8 | ReadNextByte();
			}
			return result;
		}

		/// <summary>
		/// Accepts up to five bytes, the fifth only when it is a leading zero. The int wraps, and
		/// the final mask reinterprets it as unsigned. For example, 00 FF FF FF FF becomes int -1
		/// and then 4294967295.
		/// </summary>
		internal long ReadUInt32Value(int index)
		{
			AdvanceBy(index);
			ReadHeader();
			int promotedByte = ReadUnsignedByte();
			if (ContentLength > 5 || (ContentLength == 5 && promotedByte != 0))
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}

			int result = (promotedByte & 128) != 0 ? -1 : 0;

			for (int interpretedLength = 0; interpretedLength < ContentLength; interpretedLength++)
			{
				result = result << 8 | ReadNextByte();
			}

			return result & 4294967295L;
		}

		/// <summary>
		/// Same scheme as ReadUInt32Value, with up to nine bytes where a ninth byte must be a
		/// leading zero. The value is accumulated directly in a long.
		/// </summary>
		internal long ReadInt64(int index)
		{
			AdvanceBy(index);
			ReadHeader();
			int promotedByte = ReadUnsignedByte();
			long result;

			if (ContentLength > 9 || (ContentLength == 9 && promotedByte != 0))
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}

			result = (promotedByte & 128) != 0 ? -1L : 0L;

			for (int interpretedLength = 0; interpretedLength < ContentLength; interpretedLength++)
			{
				result = result << 8 | ReadNextByte();
			}

			return result;
		}

		internal byte[] ReadBytes(int index)
		{
			AdvanceBy(index);
			byte[] result = ReadContentBytes();
			return result;
		}

		/// <summary>
		/// Reads the next header and returns a child reader that starts at the content. It shares
		/// this reader's Data or Source. For definite lengths the child's Limit stops at the
		/// element's end.
		/// </summary>
		protected internal BerCodec CloneReader()
		{
			ReadHeader();
			BerCodec clone;
			if (Source == null)
			{
				clone = new BerCodec(Data, Tag, this);
			}
			else
			{
				clone = new BerCodec(Source, Destination, Tag, this);
			}
			clone.Position = Position;
			if (!IsIndefinite)
			{
				clone.Limit = Position + ContentLength;
			}
			return clone;
		}

		/// <summary>
		/// Requires that no element remains. After a bounded, indefinite element it steps over the
		/// two end-of-contents bytes, which are also read from a stream, and then moves the parent
		/// past them.
		/// </summary>
		protected internal void ConsumeEndOfContents()
		{
			if (!IsAtEnd())
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}
			if (IsBounded)
			{
				Position += 2;
				if (Source != null)
				{
					try
					{
						ReadSourceByte();
						ReadSourceByte();
					}
					catch (Exception ex)
					{
						throw new CodecException(ex);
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
				return Source.ReadByte();
			}
			catch (Exception ex)
			{
				throw new CodecException(ex);
			}
		}

		/// <summary>
		/// Returns the content of the next element and advances past it. For definite lengths the
		/// size is checked against the remaining bytes before copying. For indefinite lengths it
		/// rewinds over the two-byte header, reads each inner chunk through a child reader,
		/// concatenates them, and ends after the terminator.
		/// </summary>
		internal byte[] ReadContentBytes()
		{
			ReadHeader();
			byte[] result;
			if (!IsIndefinite)
			{
				if (ContentLength > (Source != null ? Limit : Data.Length) - Position)
				{
					throw new CodecException(ErrorNoMoreDataCode, "No more data.");
				}
				result = new byte[ContentLength];
				if (Source != null)
				{
					for (int i = 0; i < ContentLength; i++)
					{
						try
						{
							result[i] = (byte)ReadSourceByte();
						}
						catch (Exception ex)
						{
							throw new CodecException(ex);
						}
					}
				}
				else
				{
					Array.Copy(Data, Position, result, 0, ContentLength);
				}
				Position += ContentLength;
			}
			else
			{
				if ((Tag | ConstructedFlag) == 0)
				{
					throw new CodecException(ErrorDecodeCode, "Error decoding.");
				}
				// An indefinite header is always exactly two bytes, because ReadHeader rejects
				// multi-byte tags and 0x80 is a single length byte. CloneReader then rereads that
				// same header.
				Position -= 2;
				if (Source != null)
				{
					try
					{
						Source.Skip(-2L);
					}
					catch (Exception ex)
					{
						throw new CodecException(ex);
					}
				}
				BerCodec inner = CloneReader();
				ByteBuffer res = new ByteBuffer();
				while (!inner.IsAtEnd())
				{
					res.AppendBytes(inner.ReadContentBytes());
				}
				inner.ConsumeEndOfContents();
				result = res.ToArray();
			}

			return result;
		}

		/// <summary>
		/// Requires exactly four content bytes and prints them in dotted decimal. ByteMask keeps
		/// each byte in the range 0–255.
		/// </summary>
		internal string ReadIpv4Address()
		{
			byte[] incomingBytes = ReadContentBytes();
			if (incomingBytes.Length != 4)
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}
			return (incomingBytes[0] & ByteMask) + "." + (incomingBytes[1] & ByteMask) + "." + (incomingBytes[2] & ByteMask) + "." + (incomingBytes[3] & ByteMask);
		}

		internal string ReadIpv4AddressAt(int index)
		{
			byte[] incomingBytes = ReadBytes(index);
			if (incomingBytes.Length != 4)
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}
			return (incomingBytes[0] & ByteMask) + "." + (incomingBytes[1] & ByteMask) + "." + (incomingBytes[2] & ByteMask) + "." + (incomingBytes[3] & ByteMask);
		}

		/// <summary>
		/// The first content byte is the count of unused trailing bits, so it must exist and be at
		/// most 7.
		/// </summary>
		internal byte[] ReadBitStringBytes()
		{
			byte[] result = ReadContentBytes();
			if (ContentLength == 0 || result[0] > 7)
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}
			return result;
		}

		internal int[] ReadObjectIdentifierAt(int index)
		{
			AdvanceBy(index);
			int[] result = ReadObjectIdentifier();
			return result;
		}

		internal string ReadObjectIdentifierString()
		{
			return FormatObjectId(ReadObjectIdentifier());
		}

		/// <summary>
		/// Decodes base-128 subidentifiers, where a set high bit means another byte follows. Slot 0
		/// is left free because the first decoded value holds two arcs. It is split as 2 plus the
		/// excess over 80 when at least 80, and otherwise by 40. For example, 43 gives 1.3 and 85
		/// gives 2.5.
		/// </summary>
		internal int[] ReadObjectIdentifier()
		{
			int currentValue;
			int count = 1;
			int[] idArray = new int[ByteMask];
			ReadHeader();
			if (ContentLength == 0)
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding.");
			}
			int remaining = ContentLength;
			while (remaining > 0)
			{
				currentValue = 0;
				int j;
				do
				{
					j = ReadNextByte();
					// Stops before the next 7-bit shift would push set bits out of the int.
					if ((currentValue & 4261412864L) != 0L)
					{
						throw new CodecException(ErrorDecodeCode, "Error decoding: subidentifier too loong.");
					}
					currentValue = (currentValue << 7) + (j & -129);
					remaining--;
				}
				while ((j & 128) != 0);
				// The working array has 255 slots, so a longer identifier is rejected before it
				// overflows.
				if (count == ByteMask)
				{
					throw new CodecException(ErrorDecodeCode, "Error decoding: MaxObjID value (" + ByteMask + ") has been reached.");
				}
				idArray[count++] = currentValue;
			}

			int[] result = new int[count];
			Array.Copy(idArray, 0, result, 0, count);
			currentValue = result[1];
			result[0] = (currentValue >= 80) ? 2 : currentValue / 40;
			result[1] = (currentValue >= 80) ? currentValue - 80 : currentValue % 40;
			return result;
		}

		internal string ReadObjectIdText(int index)
		{
			return FormatObjectId(ReadObjectIdentifierAt(index));
		}

		internal void ReadNull()
		{
			ReadHeader();
			if (ContentLength != 0)
			{
				throw new CodecException(ErrorDecodeCode, "Error decoding: malformed NULL.");
			}
		}

		internal int ReadByteValue(int index)
		{
			AdvanceBy(index);
			return ReadUnsignedByte();
		}

		/// <summary>
		/// Peeks without consuming anything. It returns NoValue (-1) instead of throwing when the
		/// read fails.
		/// </summary>
		internal int TryReadByte()
		{
			try
			{
				return ReadUnsignedByte();
			}
			catch (CodecException)
			{
				return NoValue;
			}
		}

		/// <summary>
		/// Only single-byte tags are supported. A low five bits of all ones, which marks the long
		/// tag form, raises the version error.
		/// </summary>
		internal void ReadHeader()
		{
			Tag = ReadNextByte();
			if ((Tag & TagNumberMask) == TagNumberMask)
			{
				throw new CodecException(ErrorVersionCode, "Unsupported version.");
			}
			ReadLength();
		}

		/// <summary>
		/// Short form: a first byte below 128 is the length itself. Long form: the low seven bits
		/// count the length bytes that follow, big-endian, with zero meaning indefinite. For
		/// example, 82 01 00 gives 256. More than four length bytes, or a result that turns
		/// negative, is rejected.
		/// </summary>
		internal void ReadLength()
		{
			int firstLengthByte = ReadNextByte();
			IsEndMarker = (Tag & -33) == 0 && (firstLengthByte & -33) == 0;
			if (IsEndMarker)
			{
				return;
			}
			if ((firstLengthByte & 128) > 0)
			{
				firstLengthByte = (byte)(firstLengthByte & -129);
				IsIndefinite = firstLengthByte == 0;
				if (IsIndefinite)
				{
					return;
				}
				if (firstLengthByte > MaxLengthBytes)
				{
					throw new CodecException(ErrorDecodeCode, "Error decoding.");
				}
				ContentLength = 0;
				for (int currentByte = 0; currentByte < firstLengthByte; currentByte++)
				{
					ContentLength = ContentLength << 8 | ReadNextByte();
				}
				if (ContentLength < 0)
				{
					throw new CodecException(ErrorDecodeCode, "Error decoding.");
				}
			}
			else
			{
				IsIndefinite = false;
				ContentLength = firstLengthByte;
			}
		}

		/// <summary>
		/// Returns the next byte without advancing. In stream mode the byte is read and the stream
		/// is stepped back by one.
		/// </summary>
		protected internal int ReadUnsignedByte()
		{
			int result;
			if (Source != null)
			{
				try
				{
					result = ReadSourceByte() & ByteMask;
					Source.Skip(-1L);
				}
				catch (Exception)
				{
					try
					{
						result = ReadSourceByte() & ByteMask;
					}
					catch (Exception)
					{
						throw new CodecException(ErrorNoMoreDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (Position < Limit)
				{
					result = Data[Position] & ByteMask;
				}
				else
				{
					throw new CodecException(ErrorNoMoreDataCode, "No more data.");
				}
			}
			return result;
		}

		internal int GetPosition()
		{
			return Position;
		}

		/// <summary>
		/// Consumes one byte and advances Position in both modes. Running out of data becomes the
		/// ErrorNoMoreDataCode exception, which HasMoreData treats as end.
		/// </summary>
		internal int ReadNextByte()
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
						throw new CodecException(ErrorNoMoreDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (Position < Limit)
				{
					result = Data[Position++] & ByteMask;
				}
				else
				{
					throw new CodecException(ErrorNoMoreDataCode, "No more data.");
				}
			}
			return result;
		}

		/// <summary>
		/// In stream mode the argument is a byte count to skip. In array mode it is the number of
		/// elements to skip from the start. Each skip reads a header and jumps over its content.
		/// The walk resumes from scanPosition when the index grows and restarts from zero when it
		/// shrinks.
		/// </summary>
		internal void AdvanceBy(int index)
		{
			if (Source != null)
			{
				try
				{
					Source.Skip(index);
				}
				catch (Exception ex)
				{
					throw new CodecException(ex);
				}
				Position += index;
			}
			else
			{
				if (index < state.Index)
				{
					scanPosition = 0;
					state.Index = 0;
				}
				Position = scanPosition;
				while (state.Index < index)
				{
					ReadHeader();
					Position += ContentLength;
					state.Index++;
				}
				scanPosition = Position;
			}
		}

		/// <summary>
		/// Writer constructor. This one and Reset create the payload buffer that the Write methods
		/// append to.
		/// </summary>
		internal BerCodec()
		{
			state.Payload = new MemoryOutput();
		}

		/// <summary>
		/// Collects each run of decimal digits as one arc and treats any other characters as
		/// separators. For example, "1.3.6" and "1..3 6" both parse digit runs only.
		/// </summary>
		internal static int[] ParseObjectIdentifier(string objectIdString)
		{
			int[] idArray = new int[ByteMask];
			int numberOfIDs = 0;
			int charPos = 0;
			int currentChar = 0;
			int endOfObjectId = objectIdString.Length;

			while (currentChar < endOfObjectId)
			{
				for (charPos = currentChar; charPos < endOfObjectId && !char.IsDigit(objectIdString[charPos]); charPos++)
				{
				}
				for (currentChar = charPos; currentChar < endOfObjectId && char.IsDigit(objectIdString[currentChar]); currentChar++)
				{
				}
				if (charPos != currentChar)
				{
					idArray[numberOfIDs++] = (int)long.Parse(TextConverter.Substring(objectIdString, charPos, currentChar));
				}
			}
			int[] newArray = new int[numberOfIDs];
			Array.Copy(idArray, 0, newArray, 0, numberOfIDs);
			return newArray;
		}

		internal void SetCounter(int value)
		{
			state.Offset = value;
		}

		/// <summary>
		/// Only the first call made while IsPrimary is still true can change IsPrimary and
		/// UseIndefinite. Later calls just append bytes and add copyValueLength to WrittenCount.
		/// </summary>
		internal void WriteChunk(byte[] newValue, bool setPrimary, int copyValueLength, bool setUseIndefinite)
		{
			try
			{
				if (IsPrimary)
				{
					IsPrimary = setPrimary;
					UseIndefinite = setUseIndefinite;
				}

				state.Payload.Write(newValue);
				WrittenCount += copyValueLength;
			}
			catch (IOException ioe)
			{
				throw new CodecException(ioe);
			}
		}

		internal void WriteOctetString(byte[] encoded)
		{
			WriteTaggedBytes(encoded, TagOctetString);
		}

		internal void WriteInteger(int val)
		{
			WriteSignedIntegerWithTag(val, TagInteger);
		}

		internal void WriteUnsignedInteger(int val)
		{
			WriteUnsignedIntegerWithTag(val, TagInteger);
		}

		internal void WriteLong(long val)
		{
			WriteLongWithTag(val, TagInteger);
		}

		internal void WriteBooleanValue(bool val, int tag)
		{
			try
			{
				WriteHeader(state.Payload, tag, 1);
				state.Payload.Write(val ? ByteMask : 0);
			}
			catch (IOException ex)
			{
				throw new CodecException(ex);
			}
		}

		internal void WriteBoolean(bool val)
		{
			WriteBooleanValue(val, TagBoolean);
		}

		internal void WriteIntegerWithTag(int val, int tag)
		{
			WriteSignedIntegerWithTag(val, tag);
		}

		internal void WriteEnumeratedValue(int val)
		{
			WriteUnsignedIntegerWithTag(val, TagEnumerated);
		}

		internal void WriteBytesWithTag(byte[] encoded, int tag)
		{
			WriteTaggedBytes(encoded, tag);
		}

		internal void WriteBytes(byte[] encoded)
		{
			WriteTaggedBytes(encoded, TagOctetString);
		}

		internal void WriteIpAddress(string val)
		{
			WriteIpAddressWithTag(val, TagOctetString);
		}

		internal void WriteNull()
		{
			WriteTagWithZeroLength(TagNull);
		}

		internal void WriteObjectIdFromText(string val, int tag)
		{
			WriteObjectIdentifierWithTag(ParseObjectIdentifier(val), tag);
		}

		internal void WriteObjectIdText(string val)
		{
			WriteObjectIdentifierWithTag(ParseObjectIdentifier(val), TagObjectId);
		}

		/// <summary>
		/// Marks this writer as a constructed SEQUENCE. ToEncodedBytes and WriteRawElement use this
		/// tag for the header around the payload.
		/// </summary>
		internal void BeginSequence()
		{
			state.Offset = 48;
		}

		internal void BeginSet()
		{
			state.Offset = 49;
		}

		/// <summary>
		/// Drops leading bytes while the top nine bits are all zeros or all ones, leaving the
		/// shortest two's-complement form of at least one byte. For example, 127 gives 7F, 128
		/// gives 00 80, and -129 gives FF 7F.
		/// </summary>
		internal void WriteSignedIntegerWithTag(int value, int tag)
		{
			long mask = 4286578688L;
			int j = 4;
			while (((value & mask) == 0L || (value & mask) == mask) && j > 1)
			{
				j--;
				value <<= 8;
			}
			try
			{
				WriteHeader(state.Payload, tag, j);
			}
			catch (IOException ioe)
			{
				throw new CodecException(ioe);
			}
			while (j > 0)
			{
				state.Payload.Write((int)(byte)(value >> 24));
				value <<= 8;
				j--;
			}
		}

		/// <summary>
		/// Treats the int as unsigned. A set top bit adds a leading zero byte, so 0x80000000
		/// becomes 00 80 00 00 00. Otherwise leading zero bytes are dropped while the next byte
		/// keeps bit 7 clear, so 200 becomes 00 C8.
		/// </summary>
		internal void WriteUnsignedIntegerWithTag(int value, int tag)
		{
			bool padded = false;
			int count = 4;
			if (((uint)value >> 24 & 128) != 0)
			{
				padded = true;
				count++;
			}
			long mask = 4286578688L;
			while ((value & mask) == 0L && count > 1)
			{
				count--;
				value <<= 8;
			}
			try
			{
				WriteHeader(state.Payload, tag, count);
			}
			catch (IOException ioe)
			{
				throw new CodecException(ioe);
			}
			if (padded)
			{
				state.Payload.Write(0);
				count--;
			}
			while (count > 0)
			{
				state.Payload.Write((int)(byte)(value >> 24));
				value <<= 8;
				count--;
			}
		}

		/// <summary>
		/// Always writes eight bytes, most significant first, by shifting the high and low halves
		/// together. If the top bit is set, a leading zero is added, so -1 becomes 00 followed by
		/// eight FF bytes.
		/// </summary>
		internal void WriteLongWithTag(long value, int tag)
		{
			bool padded = false;
			int count = MaxLongBytes;
			uint low = (uint)value;
			uint high = (uint)((ulong)value >> 32);
			uint mask = 4278190080u;
			if (((high & mask) >> 24 & 128u) != 0u)
			{
				padded = true;
				count++;
			}
			try
			{
				WriteHeader(state.Payload, tag, count);
			}
			catch (IOException ioe)
			{
				throw new CodecException(ioe);
			}
			if (padded)
			{
				state.Payload.Write(0);
				count--;
			}
			while (count > 0)
			{
				state.Payload.Write((int)(byte)((high & mask) >> 24));
				high = high << 8 | (low & mask) >> 24;
				low <<= 8;
				count--;
			}
		}

		internal void WriteTaggedBytes(byte[] encoded, int tag)
		{
			if (encoded == null)
			{
				throw new CodecException(ErrorEncodeCode, "Error encoding.");
			}
			try
			{
				WriteHeader(state.Payload, tag, encoded.Length);
				state.Payload.Write(encoded);
			}
			catch (IOException ioe)
			{
				throw new CodecException(ioe);
			}
		}

		/// <summary>
		/// The same unused-bits rule as ReadBitStringBytes is enforced before writing.
		/// </summary>
		internal void WriteBitStringWithTag(byte[] val, int tag)
		{
			if (val == null || val.Length == 0 || val[0] > 7)
			{
				throw new CodecException(ErrorEncodeCode, "Error encoding.");
			}
			WriteTaggedBytes(val, tag);
		}

		/// <summary>
		/// An address that AddressConverter cannot resolve becomes an encoding error rather than
		/// AddressNotFoundException.
		/// </summary>
		internal void WriteIpAddressWithTag(string val, int tag)
		{
			try
			{
				WriteTaggedBytes(AddressConverter.GetAddressBytes(AddressConverter.Resolve(val)), tag);
			}
			catch (AddressNotFoundException)
			{
				throw new CodecException(ErrorEncodeCode, "Error encoding: IPAddress not known.");
			}
		}

		internal void WriteTagWithZeroLength(int tag)
		{
			try
			{
				WriteHeader(state.Payload, tag, 0);
			}
			catch (IOException ioe)
			{
				throw new CodecException(ioe);
			}
		}

		/// <summary>
		/// The first two arcs become one value, 40 times the first plus the second. Each later arc
		/// is written in base-128 groups from the highest non-empty group down, with the high bit
		/// set on all but the last group. For example, 300 becomes 82 2C.
		/// </summary>
		private void WriteObjectIdentifierWithTag(int[] objectID, int tag)
		{
			int count = objectID.Length;
			int i = 0;
			MemoryOutput encoded = new MemoryOutput();
			if (count >= 2)
			{
				encoded.Write(40 * objectID[0] + objectID[1]);
				i += 2;
			}
			else
			{
				encoded.Write(0);
				i++;
			}
			while (i < count)
			{
				uint num1 = (uint)objectID[i++];
				if (num1 < 127u)
				{
					encoded.Write((long)num1);
				}
				else
				{
					uint hb = 127u;
					int bitsLeftBH = 0;
					uint mask = 127u;
					int bitsLeft = 0;
					while (mask != 0u)
					{
						if ((num1 & mask) != 0u)
						{
							hb = mask;
							bitsLeftBH = bitsLeft;
						}
						mask <<= 7;
						bitsLeft += 7;
					}
					while (hb != 127u)
					{
						// The top group covers bits 28–31, so shifting its mask right by seven
						// leaves a four-bit mask. This check widens it to the full seven bits
						// 21–27.
						if (hb == 31457280u)
						{
							hb = 266338304u;
						}
						encoded.Write((long)((num1 & hb) >> bitsLeftBH | 128u));
						hb >>= 7;
						bitsLeftBH -= 7;
					}
					encoded.Write((long)(num1 & hb));
				}
			}
			byte[] tmpBuffer = encoded.ToArray();
			try
			{
				WriteHeader(state.Payload, tag, tmpBuffer.Length);
				state.Payload.Write(tmpBuffer);
			}
			catch (IOException ioe)
			{
				throw new CodecException(ioe);
			}
		}

		/// <summary>
		/// Embeds another writer's output. If that writer has an outer tag, its payload gets a
		/// definite-length header here regardless of its IsPrimary setting. Otherwise the payload
		/// is copied as is.
		/// </summary>
		internal void WriteRawElement(BerCodec element)
		{
			try
			{
				if (element.state.Offset != 0)
				{
					WriteHeader(state.Payload, element.state.Offset, (int)element.state.Payload.Size());
				}
				state.Payload.Write(element.state.Payload.ToArray());
			}
			catch (IOException ex)
			{
				throw new CodecException(ex);
			}
		}

		private static void WriteHeader(ByteSink outputStream, int tag, int valLen)
		{
			outputStream.Write(tag);
			WriteLength(outputStream, valLen);
		}

		private static void WriteIndefiniteHeader(ByteSink outputStream, int tag)
		{
			outputStream.Write(tag);
			outputStream.Write(128);
		}

		/// <summary>
		/// Short form below 128. Otherwise the count of significant bytes, up to four, is written
		/// with bit 7 set, followed by the bytes big-endian. For example, 300 becomes 82 01 2C.
		/// </summary>
		private static void WriteLength(ByteSink outputStream, int length)
		{
			if (length < 128)
			{
				outputStream.Write(length);
				return;
			}
			int lengthOfLength = 0;
			for (int i = 0; i < 4; i++)
			{
				if (length >> (8 * i) != 0)
				{
					lengthOfLength = i + 1;
				}
			}
			outputStream.Write(lengthOfLength | 128);
			for (int x = lengthOfLength; x > 0; x--)
			{
				outputStream.Write((long)(uint)(length >> (8 * x - 8) & ByteMask));
			}
		}

		internal bool GetIsPrimary()
		{
			return IsPrimary;
		}

		internal int GetWrittenCount()
		{
			return WrittenCount;
		}

		internal void SetIsPrimary(bool isPrimaryWanted)
		{
			IsPrimary = isPrimaryWanted;
		}

		internal bool GetUseIndefinite()
		{
			return UseIndefinite;
		}

		internal void SetUseIndefinite(bool useIndefiniteWanted)
		{
			UseIndefinite = useIndefiniteWanted;
		}

		/// <summary>
		/// Without an outer tag, the payload is returned as is. With IsPrimary it gets a definite
		/// header. Otherwise it gets an indefinite header, and the two zero end-of-contents bytes
		/// are appended only when UseIndefinite is set.
		/// </summary>
		internal byte[] ToEncodedBytes()
		{
			if (state.Offset == 0)
			{
				return state.Payload.ToArray();
			}
			MemoryOutput output = new MemoryOutput();
			try
			{
				if (IsPrimary)
				{
					WriteHeader(output, state.Offset, (int)state.Payload.Size());
				}
				else
				{
					WriteIndefiniteHeader(output, state.Offset);
					if (!UseIndefinite)
					{
						WrittenCount += 2;
					}
				}
				output.Write(state.Payload.ToArray());
				if (!IsPrimary && UseIndefinite)
				{
					output.Write(new byte[2]);
				}
				return output.ToArray();
			}
			catch (IOException e)
			{
				throw new CodecException(e);
			}
		}

		internal byte[] GetBufferBytes()
		{
			return state.Payload.ToArray();
		}
	}
}
