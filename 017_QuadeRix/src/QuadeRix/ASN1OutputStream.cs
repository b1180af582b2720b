/*
 * Encodes and decodes ASN.1 BER data held in byte arrays, acting as a reader when built over a
 * buffer and as a writer when built with no arguments or after Reset. Reading walks a buffer by
 * position: ReadHeader takes a one-byte tag and a length, typed readers decode the content that
 * follows, and SeekToElement skips whole elements to reach one by index. Nested readers are made
 * either from copied content bytes or by Fork, which shares the buffer and hands its end position
 * back through SkipEndMarker. Writing appends tag-length-value bytes to an output stream, and
 * BuildEncodedValue wraps them in the tag held in tagState.Count with a definite or indefinite
 * length.
 */
using System;
using System.IO;
using System.Text;

namespace QuadeRix
{
	internal sealed class BerCodec
	{
		/// <summary>
		/// Error codes carried by ConnectionException; HasMoreData treats EndOfDataCode as a plain
		/// end of data rather than a failure.
		/// </summary>
		public const int EncodingErrorCode = 445;

		public const int DecodingErrorCode = 446;

		public const int EndOfDataCode = 447;

		/// <summary>
		/// Thrown by ReadHeader when a tag byte has all five low bits set.
		/// </summary>
		public const int UnsupportedVersionCode = 305;

		/// <summary>
		/// Universal tag numbers from the ASN.1 standard; for a primitive universal type the tag
		/// byte equals the number.
		/// </summary>
		public const int BooleanTag = 1;

		public const int IntegerTag = 2;

		public const int BitStringTag = 3;

		public const int OctetStringTag = 4;

		public const int NullTag = 5;

		public const int ObjectIdTag = 6;

		public const int EnumeratedTag = 0xa;

		public const int Utf8StringTag = 0xc;

		public const int SequenceTag = 0x10;

		public const int SetTag = 0x11;

		public const int PrintableStringTag = 0x13;

		public const int Ia5StringTag = 0x16;

		public const int UtcTimeTag = 0x17;

		public const int GeneralizedTimeTag = 0x18;

		/// <summary>
		/// Class values sit in the top two bits of the tag byte and the constructed flag is bit
		/// 0x20, so SEQUENCE written constructed is 0x10 | 0x20 = 48, the value BeginSequence
		/// stores.
		/// </summary>
		public const int UniversalClass = 0;

		public const int ApplicationClass = 0x40;

		public const int ContextClass = 0x80;

		public const int PrivateClass = 192;

		public const int PrimitiveForm = 0;

		public const int ConstructedForm = 0x20;

		/// <summary>
		/// A length byte of exactly 0x80 means indefinite length, with the content closed by two
		/// zero bytes.
		/// </summary>
		public const int IndefiniteLengthMarker = 0x80;

		public const int TagContinuationMarker = 30;

		/// <summary>
		/// All five low bits set marks a multi-byte tag number, which ReadHeader rejects.
		/// </summary>
		public const int TagNumberMask = 31;

		/// <summary>
		/// On a length byte this bit means the low seven bits count the length bytes that follow.
		/// </summary>
		public const int LongFormFlag = 0x80;

		internal const int NoValue = -1;

		/// <summary>
		/// Also used as the capacity of the component arrays in ReadOidComponents and
		/// ParseObjectId.
		/// </summary>
		internal const int ByteMask = 255;

		private const int IntByteCount = 4;

		private const int LengthByteCount = 4;

		private const int LongByteCount = 8;

		/// <summary>
		/// Bytes being read; the readable range runs from position up to limit.
		/// </summary>
		protected internal byte[] buffer;

		protected internal int position;

		/// <summary>
		/// Cache of the last SeekToElement result, so forward seeks resume here instead of
		/// rescanning from the start.
		/// </summary>
		private int seekPosition;

		private int seekIndex;

		protected internal int limit;

		/// <summary>
		/// Tag byte of the last header read; passed as the tag of nested readers.
		/// </summary>
		protected internal int version;

		protected internal int contentLength;

		/// <summary>
		/// Set by ReadLength when the length byte was 0x80; contentLength is then left unchanged.
		/// </summary>
		protected internal bool isIndefinite;

		/// <summary>
		/// Copied from the parent when forked; tells HasMoreData and SkipEndMarker that content
		/// ends at a two-byte end marker rather than at limit.
		/// </summary>
		protected internal bool parentIndefinite;

		/// <summary>
		/// Set when the last tag and length bytes were both zero apart from bit 0x20, that is an
		/// end-of-contents marker.
		/// </summary>
		protected internal bool isPrimitive;

		/// <summary>
		/// Write buffer; null in the reader constructors, so write methods need the no-argument
		/// constructor or Reset first.
		/// </summary>
		private MemoryBufferStream output;

		/// <summary>
		/// Reader this one was forked from; SkipEndMarker copies the final position back into it.
		/// </summary>
		protected internal BerCodec parentReader;

		/// <summary>
		/// When false, BuildEncodedValue writes an indefinite length.
		/// </summary>
		internal bool isEnabled;

		/// <summary>
		/// Offset within output tied to an indefinite-length inner value; any positive value forces
		/// indefinite output.
		/// </summary>
		internal int headerReserve;

		/// <summary>
		/// Count holds the tag given at construction in readers; in writers it is the tag wrapped
		/// around the output, with 0 meaning no wrapper.
		/// </summary>
		private MacData.MacState tagState;

		/// <summary>
		/// Reader used by Fork, which then narrows position and limit; parentIndefinite is taken
		/// from the header the parent has just read.
		/// </summary>
		internal BerCodec(byte[] data, int tag, BerCodec parent)
		{
			this.tagState = new MacData.MacState();
			this.buffer = SessionBase.emptyBytes;
			this.position = 0;
			this.seekPosition = 0;
			this.seekIndex = 0;
			this.limit = 0;
			this.version = 0;
			this.contentLength = 0;
			this.isIndefinite = false;
			this.parentIndefinite = false;
			this.isPrimitive = false;
			this.tagState.Count = 0;
			this.output = null;
			this.parentReader = null;
			this.isEnabled = true;
			this.headerReserve = 0;
			this.buffer = data;
			this.tagState.Count = tag;
			this.parentIndefinite = parent.isIndefinite;
			this.limit = data.Length;
			this.parentReader = parent;
		}

		/// <summary>
		/// Reader over a copied content block, tagged with the tag byte of the element it came
		/// from.
		/// </summary>
		internal BerCodec(byte[] data, int tag)
		{
			this.tagState = new MacData.MacState();
			this.buffer = SessionBase.emptyBytes;
			this.position = 0;
			this.seekPosition = 0;
			this.seekIndex = 0;
			this.limit = 0;
			this.version = 0;
			this.contentLength = 0;
			this.isIndefinite = false;
			this.parentIndefinite = false;
			this.isPrimitive = false;
			this.tagState.Count = 0;
			this.output = null;
			this.parentReader = null;
			this.isEnabled = true;
			this.headerReserve = 0;
			this.buffer = data;
			this.tagState.Count = tag;
			this.limit = data.Length;
		}

		internal BerCodec(byte[] data)
		{
			this.tagState = new MacData.MacState();
			this.buffer = SessionBase.emptyBytes;
			this.position = 0;
			this.seekPosition = 0;
			this.seekIndex = 0;
			this.limit = 0;
			this.version = 0;
			this.contentLength = 0;
			this.isIndefinite = false;
			this.parentIndefinite = false;
			this.isPrimitive = false;
			this.tagState.Count = 0;
			this.output = null;
			this.parentReader = null;
			this.isEnabled = true;
			this.headerReserve = 0;
			this.buffer = data;
			this.limit = data.Length;
		}

		/// <summary>
		/// Turns the object into a writer with fresh output and no tag; headerReserve, isEnabled
		/// and the length flags keep their values.
		/// </summary>
		internal void Reset()
		{
			this.output = new MemoryBufferStream();
			this.buffer = SessionBase.emptyBytes;
			this.tagState.Count = 0;
			this.parentReader = null;
			this.position = 0;
			this.seekPosition = 0;
			this.seekIndex = 0;
			this.limit = 0;
			this.version = 0;
			this.contentLength = 0;
		}

		internal int GetDepth()
		{
			int t = this.tagState.Count;
			return t;
		}

		internal int GetVersion()
		{
			int t = this.version;
			return t;
		}

		/// <summary>
		/// Grows the buffer by copying the old bytes and then the new ones, so unread data stays
		/// readable; null appends nothing.
		/// </summary>
		internal void AppendBytes(byte[] data)
		{
			byte[] array;
			if (data == null)
			{
				data = new byte[0];
			}
			array = this.buffer;
			this.limit += data.Length;
			this.buffer = new byte[this.limit];
			UtilityHelpers.CopyArray(array, 0, this.buffer, 0, array.Length);
			UtilityHelpers.CopyArray(data, 0, this.buffer, array.Length, data.Length);
		}

		internal bool IsAtEnd()
		{
			bool t = !this.HasMoreData();
			return t;
		}

		/// <summary>
		/// Peeks the next header without consuming it: position, contentLength and version are
		/// restored, while isIndefinite and isPrimitive keep the peeked values.
		/// </summary>
		protected internal bool HasMoreData()
		{
			int savedPosition = this.position;
			int savedLength = this.contentLength;
			int savedVersion = this.version;
			bool t;
			try
			{
				if (this.position >= this.limit)
				{
					t = false;
				}
				else
				{
					this.ReadHeader();
					if (this.isPrimitive)
					{
						t = false;
					}
					else if (this.parentIndefinite)
					{
						t = true;
					}
					else
					{
						// Position is now just past the header; e.g. with 5 bytes left, a
						// contentLength of 5 fits and 6 does not.
						t = this.contentLength <= this.buffer.Length - this.position;
					}
				}
			}
			catch (ConnectionException ex)
			{
				// Only end of data means no more elements; other decoding errors propagate.
				if (ex.ReadErrorCode() != BerCodec.EndOfDataCode)
				{
					throw;
				}
				t = false;
			}
			this.position = savedPosition;
			this.contentLength = savedLength;
			this.version = savedVersion;
			return t;
		}

		/// <summary>
		/// Drops consumed bytes: limit shrinks by the old position and position becomes 0.
		/// </summary>
		internal void CompactBuffer()
		{
			this.limit -= this.position;
			byte[] array = this.buffer;
			this.buffer = new byte[this.limit];
			UtilityHelpers.CopyArray(array, this.position, this.buffer, 0, this.limit);
			this.position = 0;
		}

		/// <summary>
		/// Replaces the buffer with the next element's content alone and clears the seek cache, so
		/// indexes then count from the content's first element.
		/// </summary>
		internal void TruncateToValue()
		{
			this.ReadHeader();
			if (this.contentLength > this.buffer.Length - this.position)
			{
				throw new ConnectionException(BerCodec.EndOfDataCode, "No more data.");
			}
			byte[] array = new byte[this.contentLength];
			UtilityHelpers.CopyArray(this.buffer, this.position, array, 0, this.contentLength);
			this.buffer = array;
			this.limit = this.contentLength;
			this.position = (this.seekPosition = (this.seekIndex = 0));
		}

		/// <summary>
		/// Prints each component as unsigned 32-bit, so a stored -1 appears as 4294967295; an empty
		/// array gives an empty string.
		/// </summary>
		internal static string FormatObjectId(int[] components)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int count = components.Length;
			for (int i = 0; i < count; i++)
			{
				stringBuilder.Append((long)components[i] & 0xFFFFFFFFL);
				if (i < count - 1)
				{
					stringBuilder.Append('.');
				}
			}
			string t = stringBuilder.ToString();
			return t;
		}

		internal BerCodec ReadOptionalNested()
		{
			// Null when HasMoreData reports nothing further.
			object result = (this.HasMoreData() ? new BerCodec(this.ReadBytes(), this.version) : null);
			return (BerCodec)result;
		}

		internal BerCodec ReadNested()
		{
			BerCodec result = new BerCodec(this.ReadBytes(), this.version);
			return result;
		}

		internal BerCodec ReadNestedAt(int index)
		{
			BerCodec result = new BerCodec(this.ReadBytesAt(index), this.version);
			return result;
		}

		/// <summary>
		/// Null when the element is absent or a ConnectionException with the given code occurs; any
		/// other code is rethrown.
		/// </summary>
		internal BerCodec ReadNestedOrNull(int index, int ignoredErrorCode)
		{
			BerCodec result;
			try
			{
				byte[] array = this.ReadBytesOrNull(index, ignoredErrorCode);
				if (array == null)
				{
					result = null;
				}
				else
				{
					result = new BerCodec(array, this.version);
				}
			}
			catch (ConnectionException ex)
			{
				if (ex.ReadErrorCode() != ignoredErrorCode)
				{
					throw;
				}
				result = null;
			}
			return result;
		}

		/// <summary>
		/// After seeking, null when position is at or past the end of the buffer array.
		/// </summary>
		internal BerCodec ReadNestedIfPresent(int index)
		{
			this.SeekToElement(index);
			object result;
			if (this.position >= this.buffer.Length)
			{
				result = null;
			}
			else
			{
				result = new BerCodec(this.ReadBytes(), this.version);
			}
			return (BerCodec)result;
		}

		internal int ReadIntegerAt(int index)
		{
			this.SeekToElement(index);
			int t = this.ReadInteger();
			return t;
		}

		/// <summary>
		/// Big-endian two's complement; content longer than four bytes is accepted only if the
		/// extra leading bytes are zero, and they are skipped. E.g. 02 02 00 80 gives 128 and 02 01
		/// FF gives -1.
		/// </summary>
		internal int ReadInteger()
		{
			this.ReadHeader();
			if (this.contentLength > 4)
			{
				for (int i = 0; i < this.contentLength - 4; i++)
				{
					if (this.ReadByte() != 0)
					{
						throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
					}
				}
				this.contentLength = 4;
			}
			// Seeding with -1 when the top bit is set sign-extends content shorter than four
			// bytes.
			int value = ((this.PeekByte() & 0x80) != 0) ? (-1) : 0;
			for (int i = 0; i < this.contentLength; i++)
			{
				value = (value << 8 | this.ReadByte());
			}
			int t = value;
			return t;
		}

		/// <summary>
		/// Accepts up to five bytes when the first is zero and masks the result to unsigned: 00 FF
		/// FF FF FF seeds 0, ends as int -1 and returns 4294967295.
		/// </summary>
		internal long ReadUInt32At(int index)
		{
			this.SeekToElement(index);
			this.ReadHeader();
			int first = this.PeekByte();
			if (this.contentLength > 5 || (this.contentLength == 5 && first != 0))
			{
				throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
			}
			int value = ((first & 0x80) != 0) ? (-1) : 0;
			for (int i = 0; i < this.contentLength; i++)
			{
				value = (value << 8 | this.ReadByte());
			}
			long t = (long)value & 0xFFFFFFFFL;
			return t;
		}

		/// <summary>
		/// Same decoding without a length check; bytes beyond four shift out of the int.
		/// </summary>
		internal long ReadUnsignedAt(int index)
		{
			this.SeekToElement(index);
			this.ReadHeader();
			int first = this.PeekByte();
			int value = ((first & 0x80) != 0) ? (-1) : 0;
			for (int i = 0; i < this.contentLength; i++)
			{
				value = (value << 8 | this.ReadByte());
			}
			long t = (long)value & 0xFFFFFFFFL;
			return t;
		}

		/// <summary>
		/// Up to nine bytes, matching the zero-padded nine-byte form WriteLongWithTag emits when
		/// the top bit is set.
		/// </summary>
		internal long ReadInt64At(int index)
		{
			this.SeekToElement(index);
			this.ReadHeader();
			int first = this.PeekByte();
			if (this.contentLength > 9 || (this.contentLength == 9 && first != 0))
			{
				throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
			}
			long value = (((first & 0x80) != 0) ? (-1L) : 0L);
			for (int i = 0; i < this.contentLength; i++)
			{
				value = (value << 8 | (long)this.ReadByte());
			}
			long t = value;
			return t;
		}

		internal byte[] ReadBytesAt(int index)
		{
			this.SeekToElement(index);
			byte[] t = this.ReadBytes();
			return t;
		}

		/// <summary>
		/// Null when the index lies past limit or the ignored error code is thrown.
		/// </summary>
		internal byte[] ReadBytesOrNull(int index, int ignoredErrorCode)
		{
			byte[] result;
			try
			{
				this.SeekToElement(index);
				if (this.position >= this.limit)
				{
					result = null;
				}
				else
				{
					result = this.ReadBytes();
				}
			}
			catch (ConnectionException ex)
			{
				if (ex.ReadErrorCode() != ignoredErrorCode)
				{
					throw;
				}
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Child shares the buffer and starts at the content; under an indefinite length its limit
		/// stays at the whole array and the end is found by the end marker. This reader is not
		/// advanced; SkipEndMarker does that.
		/// </summary>
		protected internal BerCodec Fork()
		{
			this.ReadHeader();
			BerCodec child = new BerCodec(this.buffer, this.version, this);
			child.position = this.position;
			if (!this.isIndefinite)
			{
				child.limit = this.position + this.contentLength;
			}
			BerCodec result = child;
			return result;
		}

		/// <summary>
		/// Requires the child to be exhausted, steps over 00 00 under an indefinite parent, then
		/// moves the parent to the same position.
		/// </summary>
		protected internal void SkipEndMarker()
		{
			if (!this.IsAtEnd())
			{
				throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
			}
			if (this.parentIndefinite)
			{
				this.position += 2;
			}
			if (this.parentReader != null)
			{
				this.parentReader.position = this.position;
			}
		}

		/// <summary>
		/// Indefinite content is a constructed string in chunks. E.g. 24 80 04 02 AA BB 04 01 CC 00
		/// 00 yields AA BB CC, with position left after the closing zeros.
		/// </summary>
		internal byte[] ReadBytes()
		{
			this.ReadHeader();
			byte[] result;
			if (!this.isIndefinite)
			{
				if (this.contentLength > this.buffer.Length - this.position)
				{
					throw new ConnectionException(BerCodec.EndOfDataCode, "No more data.");
				}
				byte[] array = new byte[this.contentLength];
				UtilityHelpers.CopyArray(this.buffer, this.position, array, 0, this.contentLength);
				this.position += this.contentLength;
				result = array;
			}
			else
			{
				if ((this.version | 0x20) == 0)
				{
					throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
				}
				// Steps back over the two header bytes, one tag byte and the single 0x80, so Fork
				// re-reads the header and sets up the child.
				this.position -= 2;
				BerCodec nested = this.Fork();
				ByteBuffer5 collected = new ByteBuffer5();
				while (!nested.IsAtEnd())
				{
					// Recursion lets chunks themselves be indefinite.
					collected.Append(nested.ReadBytes());
				}
				nested.SkipEndMarker();
				result = collected.ToArray();
			}
			return result;
		}

		/// <summary>
		/// Exactly four content bytes, printed dotted, e.g. 0A 00 00 01 gives 10.0.0.1.
		/// </summary>
		internal string ReadIpAddressAt(int index)
		{
			byte[] bytes = this.ReadBytesAt(index);
			if (bytes.Length != 4)
			{
				throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
			}
			string t = string.Concat(new object[]
			{
				bytes[0] & BerCodec.ByteMask,
				".",
				bytes[1] & BerCodec.ByteMask,
				".",
				bytes[2] & BerCodec.ByteMask,
				".",
				bytes[3] & BerCodec.ByteMask
			});
			return t;
		}

		/// <summary>
		/// First content byte is the unused-bit count and must be 0 to 7; empty content is
		/// rejected.
		/// </summary>
		internal byte[] ReadBitString()
		{
			byte[] result = this.ReadBytes();
			if (this.contentLength != 0 && result[0] <= 7)
			{
				return result;
			}
			throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
		}

		internal int[] ReadObjectIdAt(int index)
		{
			this.SeekToElement(index);
			int[] t = this.ReadOidComponents();
			return t;
		}

		internal string ReadObjectIdString()
		{
			string t = BerCodec.FormatObjectId(this.ReadOidComponents());
			return t;
		}

		/// <summary>
		/// Slot 0 is reserved so the first subidentifier can be split into two components at the
		/// end. Subidentifiers are base-128 with the high bit marking continuation: 86 48 gives
		/// 6*128+72 = 840.
		/// </summary>
		internal int[] ReadOidComponents()
		{
			int value;
			int count = 1;
			int[] array = new int[BerCodec.ByteMask];
			this.ReadHeader();
			if (this.contentLength == 0)
			{
				throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
			}
			int remaining = this.contentLength;
			while (remaining > 0)
			{
				value = 0;
				int current;
				do
				{
					current = this.ReadByte();
					// Any of the top seven bits set here would be lost by the shift by seven.
					if ((value & 0xFE000000L) != 0L)
					{
						throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding: subidentifier too loong.");
					}
					value = (value << 7) + (current & ~0x80);
					remaining--;
				}
				while ((current & 0x80) != 0);
				// Allows at most 254 subidentifiers, since slot 0 is reserved.
				if (count == BerCodec.ByteMask)
				{
					throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding: MaxObjID value (" + BerCodec.ByteMask + ") has been reached.");
				}
				array[count++] = value;
			}
			int[] array2 = new int[count];
			UtilityHelpers.CopyArray(array, 0, array2, 0, count);
			value = array2[1];
			// Splits the first value into the first two components; 42 becomes 1 and 2. Values of
			// 80 and above give first component 2 and the remainder (n-80) as the second.
			array2[0] = (value >= 80) ? 2 : value / 40;
			array2[1] = (value >= 80) ? value - 80 : value % 40;
			return array2;
		}

		internal string ReadOidStringAt(int index)
		{
			string t = BerCodec.FormatObjectId(this.ReadObjectIdAt(index));
			return t;
		}

		/// <summary>
		/// A NULL must have zero content length.
		/// </summary>
		internal void ReadNull()
		{
			this.ReadHeader();
			if (this.contentLength != 0)
			{
				throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding: malformed NULL.");
			}
		}

		/// <summary>
		/// Returns the tag byte of the element at index without consuming it.
		/// </summary>
		internal int ReadByteAt(int index)
		{
			this.SeekToElement(index);
			int t = this.PeekByte();
			return t;
		}

		/// <summary>
		/// Returns -1 at limit instead of throwing.
		/// </summary>
		internal int TryReadByte()
		{
			try
			{
				return this.PeekByte();
			}
			catch (ConnectionException)
			{
				return -1;
			}
		}

		internal void ReadHeader()
		{
			this.version = this.ReadByte();
			if ((this.version & BerCodec.TagNumberMask) == BerCodec.TagNumberMask)
			{
				throw new ConnectionException(BerCodec.UnsupportedVersionCode, "Unsupported version.");
			}
			this.ReadLength();
		}

		/// <summary>
		/// E.g. 05 gives 5, 82 01 2C gives 300, 80 gives indefinite; over four length bytes, or a
		/// four-byte length with its top bit set (negative), is rejected.
		/// </summary>
		internal void ReadLength()
		{
			int lengthByte = this.ReadByte();
			// End-of-contents marker: returns before contentLength and isIndefinite are touched.
			this.isPrimitive = (this.version & ~BerCodec.ConstructedForm) == 0 && (lengthByte & ~BerCodec.ConstructedForm) == 0;
			if (this.isPrimitive)
			{
				return;
			}
			if ((lengthByte & 0x80) > 0)
			{
				// Masking with -129 clears bit 7, leaving the count of length bytes.
				lengthByte = (byte)(lengthByte & -129);
				this.isIndefinite = (lengthByte == 0);
				if (this.isIndefinite)
				{
					return;
				}
				if (lengthByte > 4)
				{
					throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
				}
				this.contentLength = 0;
				for (int i = 0; i < lengthByte; i++)
				{
					this.contentLength = (this.contentLength << 8 | this.ReadByte());
				}
				if (this.contentLength < 0)
				{
					throw new ConnectionException(BerCodec.DecodingErrorCode, "Error decoding.");
				}
			}
			else
			{
				this.isIndefinite = false;
				this.contentLength = lengthByte;
			}
		}

		/// <summary>
		/// Returns the next byte as 0 to 255 without advancing; throws end of data at limit.
		/// </summary>
		protected internal int PeekByte()
		{
			int result;
			if (this.position >= this.limit)
			{
				throw new ConnectionException(BerCodec.EndOfDataCode, "No more data.");
			}
			result = this.buffer[this.position] & BerCodec.ByteMask;
			return result;
		}

		internal int GetPosition()
		{
			int current = this.position;
			return current;
		}

		internal int ReadByte()
		{
			int result;
			if (this.position >= this.limit)
			{
				throw new ConnectionException(BerCodec.EndOfDataCode, "No more data.");
			}
			result = (int)(this.buffer[this.position++] & BerCodec.ByteMask);
			return result;
		}

		/// <summary>
		/// Index counts elements from the buffer start. Going back restarts at zero, going forward
		/// resumes from the cache: after seeking 3, seeking 5 skips two elements.
		/// </summary>
		internal void SeekToElement(int index)
		{
			if (index < this.seekIndex)
			{
				this.seekIndex = (this.seekPosition = 0);
			}
			this.position = this.seekPosition;
			while (this.seekIndex < index)
			{
				this.ReadHeader();
				this.position += this.contentLength;
				this.seekIndex++;
			}
			this.seekPosition = this.position;
		}

		/// <summary>
		/// Writer constructor; the reading fields stay empty.
		/// </summary>
		internal BerCodec()
		{
			this.tagState = new MacData.MacState();
			this.buffer = SessionBase.emptyBytes;
			this.position = 0;
			this.seekPosition = 0;
			this.seekIndex = 0;
			this.limit = 0;
			this.version = 0;
			this.contentLength = 0;
			this.isIndefinite = false;
			this.parentIndefinite = false;
			this.isPrimitive = false;
			this.tagState.Count = 0;
			this.output = null;
			this.parentReader = null;
			this.isEnabled = true;
			this.headerReserve = 0;
			this.output = new MemoryBufferStream();
		}

		internal static int[] ParseObjectId(string text)
		{
			int[] array = new int[BerCodec.ByteMask];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = text.Length;
			while (end < length)
			{
				for (start = end; start < length && !char.IsDigit(text[start]); start++)
				{
				}
				for (end = start; end < length && char.IsDigit(text[end]); end++)
				{
				}
				if (start != end)
				{
					array[count++] = (int)long.Parse(EncodingHelper.Substring(text, start, end));
				}
			}
			int[] array2 = new int[count];
			UtilityHelpers.CopyArray(array, 0, array2, 0, count);
			return array2;
		}

		internal void SetDepth(int depth)
		{
			this.tagState.Count = depth;
		}

		/// <summary>
		/// The offset is taken before writing, so it is measured from the start of this output.
		/// </summary>
		internal void WriteEncodedValue(EncodedValue2 value)
		{
			if (value.HeaderLength > 0)
			{
				this.headerReserve = value.HeaderLength + (int)this.output.GetLength();
			}
			try
			{
				this.output.Write(value.Contents);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		internal void WriteRaw(byte[] data)
		{
			try
			{
				this.output.Write(data);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		internal void WriteOctetString(byte[] data)
		{
			this.WriteBytesTagged(data, 4);
		}

		internal void WriteInteger(int value)
		{
			this.WriteIntegerWithTag(value, 2);
		}

		/// <summary>
		/// Treats the int as unsigned 32-bit, unlike WriteInteger's two's complement.
		/// </summary>
		internal void WriteSignedInteger(int value)
		{
			this.WriteSignedIntegerWithTag(value, 2);
		}

		internal void WriteLong(long value)
		{
			this.WriteLongWithTag(value, 2);
		}

		/// <summary>
		/// True is written as 0xFF, false as 0x00.
		/// </summary>
		internal void WriteBooleanTagged(bool value, int tag)
		{
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, 1);
				this.output.Write(value ? BerCodec.ByteMask : 0);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		internal void WriteBoolean(bool value)
		{
			this.WriteBooleanTagged(value, 1);
		}

		internal void WriteIntegerTagged(int value, int tag)
		{
			this.WriteIntegerWithTag(value, tag);
		}

		internal void WriteEnumerated(int value)
		{
			this.WriteSignedIntegerWithTag(value, 10);
		}

		internal void WriteTaggedOctets(byte[] data, int tag)
		{
			this.WriteBytesTagged(data, tag);
		}

		internal void WriteRawOctets(byte[] data)
		{
			this.WriteBytesTagged(data, 4);
		}

		internal void WriteAddress(string address)
		{
			this.WriteAddressTagged(address, 4);
		}

		internal void WriteNull()
		{
			this.WriteEmptyTag(5);
		}

		internal void WriteObjectIdTagged(string oid, int tag)
		{
			this.WriteObjectIdComponents(BerCodec.ParseObjectId(oid), tag);
		}

		internal void WriteObjectId(string oid)
		{
			this.WriteObjectIdComponents(BerCodec.ParseObjectId(oid), 6);
		}

		/// <summary>
		/// 48 is SEQUENCE with the constructed bit; 49 is the same for SET.
		/// </summary>
		internal void BeginSequence()
		{
			this.tagState.Count = 48;
		}

		internal void BeginSet()
		{
			this.tagState.Count = 49;
		}

		/// <summary>
		/// Drops a leading byte while its nine top bits all match, so the first kept byte still
		/// carries the sign: 5 gives 05, 128 gives 00 80, -1 gives FF.
		/// </summary>
		internal void WriteIntegerWithTag(int value, int tag)
		{
			uint mask = 4286578688u;
			int count = 4;
			while ((((long)value & (long)mask) == 0L || ((long)value & (long)mask) == mask) && count > 1)
			{
				count--;
				value <<= 8;
			}
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, count);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
			mask = 4278190080u;
			while (count > 0)
			{
				this.output.Write((int)(byte)(((long)value & (long)mask) >> 24));
				value <<= 8;
				count--;
			}
		}

		/// <summary>
		/// Prepends a zero byte when the top bit is set, so 0xFFFFFFFF gives 00 FF FF FF FF, and
		/// otherwise strips zero bytes while the nine top bits are clear: 128 gives 00 80.
		/// </summary>
		internal void WriteSignedIntegerWithTag(int value, int tag)
		{
			bool pad = false;
			int count = 4;
			uint mask = 4278190080u;
			if ((((long)value & (long)mask) >> 24 & 0x80) != 0L)
			{
				pad = true;
				count++;
			}
			mask = 4286578688u;
			while (((long)value & (long)mask) == 0L && count > 1)
			{
				count--;
				value <<= 8;
			}
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, count);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
			if (pad)
			{
				this.output.Write(0);
				count--;
			}
			mask = 4278190080u;
			while (count > 0)
			{
				this.output.Write((int)(byte)(((long)value & (long)mask) >> 24));
				value <<= 8;
				count--;
			}
		}

		/// <summary>
		/// Always eight bytes, not minimal, plus a leading zero when the top bit is set; 1 gives
		/// seven zero bytes then 01.
		/// </summary>
		internal void WriteLongWithTag(long value, int tag)
		{
			bool pad = false;
			int count = 8;
			uint low = (uint)((ulong)value & 0xFFFFFFFFuL);
			uint high = (uint)((ulong)value >> 32);
			uint mask = 4278190080u;
			if (((high & mask) >> 24 & 0x80) != 0)
			{
				pad = true;
				count++;
			}
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, count);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
			if (pad)
			{
				this.output.Write(0);
				count--;
			}
			while (count > 0)
			{
				this.output.Write((int)(byte)((high & mask) >> 24));
				// Shifts the 64-bit value left one byte across the two halves.
				high = (high << 8 | (low & mask) >> 24);
				low <<= 8;
				count--;
			}
		}

		internal void WriteBytesTagged(byte[] data, int tag)
		{
			if (data == null)
			{
				throw new ConnectionException(BerCodec.EncodingErrorCode, "Error encoding.");
			}
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, data.Length);
				this.output.Write(data);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		/// <summary>
		/// Writes with tag 2, and when the data is longer than one byte with a first byte of 128 or
		/// more, prefixes a zero byte counted in the length.
		/// </summary>
		internal void WriteBitString(byte[] data)
		{
			this.WriteBitStringTagged(data, 2);
		}

		internal void WriteBitStringTagged(byte[] data, int tag)
		{
			if (data == null)
			{
				throw new ConnectionException(BerCodec.EncodingErrorCode, "Error encoding.");
			}
			bool pad = data.Length > 1 && data[0] >= 128;
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, data.Length + (pad ? 1 : 0));
				if (pad)
				{
					this.output.Write(0);
				}
				this.output.Write(data);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		/// <summary>
		/// First byte must be an unused-bit count of 0 to 7, the form ReadBitString accepts.
		/// </summary>
		internal void WriteBitStringRaw(byte[] data, int tag)
		{
			if (data == null || data.Length == 0 || data[0] > 7)
			{
				throw new ConnectionException(BerCodec.EncodingErrorCode, "Error encoding.");
			}
			this.WriteBytesTagged(data, tag);
		}

		/// <summary>
		/// Address text goes through EltaFen.DnsResolver; an unknown host becomes
		/// EncodingErrorCode.
		/// </summary>
		internal void WriteAddressTagged(string address, int tag)
		{
			try
			{
				this.WriteBytesTagged(EltaFen.DnsResolver.GetAddressBytes(EltaFen.DnsResolver.Resolve(address)), tag);
			}
			catch (EltaFen.HostUnknownException)
			{
				throw new ConnectionException(BerCodec.EncodingErrorCode, "Error encoding: IPAddress not known.");
			}
		}

		internal void WriteEmptyTag(int tag)
		{
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, 0);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		/// <summary>
		/// First two components become one value 40*a+b, e.g. 1,2 gives 42; a lone component writes
		/// 0 in its place. Later components go base-128, high group first with bit 0x80 on all but
		/// the last: 840 gives 86 48. Content is built apart so its length is known before the
		/// header.
		/// </summary>
		private void WriteObjectIdComponents(int[] components, int tag)
		{
			int count = components.Length;
			int index = 0;
			uint value;
			uint highestMask;
			uint mask;
			int highestShift;
			int shift;
			MemoryBufferStream stream = new MemoryBufferStream();
			if (count < 2)
			{
				stream.Write(0);
				index++;
			}
			else
			{
				stream.Write(40 * components[0] + components[1]);
				index += 2;
			}
			while (index < count)
			{
				value = (uint)components[index++];
				if (value < 127u)
				{
					stream.Write((long)value);
					continue;
				}
				highestMask = 127u;
				highestShift = 0;
				mask = 127u;
				shift = 0;
				// Finds the highest nonzero seven-bit group; at shift 28 the uint mask keeps only
				// four bits.
				while (mask != 0u)
				{
					if ((value & mask) != 0u)
					{
						highestMask = mask;
						highestShift = shift;
					}
					mask <<= 7;
					shift += 7;
				}
				while (highestMask != 127u)
				{
					// Shifting that four-bit top mask right leaves only part of the next group, so
					// it is widened to the full group at shift 21.
					if (highestMask == 31457280u)
					{
						highestMask = 266338304u;
					}
					stream.Write((long)((value & highestMask) >> highestShift | 128u));
					highestMask >>= 7;
					highestShift -= 7;
				}
				stream.Write((long)(value & highestMask));
			}
			byte[] array = stream.ToArray2();
			try
			{
				BerCodec.WriteTagAndLength(this.output, tag, array.Length);
				this.output.Write(array);
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		/// <summary>
		/// Wraps the nested writer's output in its tag with a definite length when it has one; its
		/// headerReserve and isEnabled are not consulted.
		/// </summary>
		internal void WriteNestedReader(BerCodec nested)
		{
			try
			{
				if (nested.tagState.Count != 0)
				{
					BerCodec.WriteTagAndLength(this.output, nested.tagState.Count, (int)nested.output.GetLength());
				}
				this.output.Write(nested.output.ToArray2());
			}
			catch (IOException ex)
			{
				throw new ConnectionException((Exception)ex);
			}
		}

		private static void WriteTagAndLength(StreamWrapper stream, int tag, int length)
		{
			stream.Write(tag);
			BerCodec.WriteLengthBytes(stream, length);
		}

		private static void WriteTagIndefinite(StreamWrapper stream, int tag)
		{
			stream.Write(tag);
			stream.Write(128);
		}

		/// <summary>
		/// Short form below 128, else a count byte and minimal big-endian bytes: 127 gives 7F, 128
		/// gives 81 80, 300 gives 82 01 2C.
		/// </summary>
		private static void WriteLengthBytes(StreamWrapper stream, int length)
		{
			if (length < 128)
			{
				stream.Write(length);
				return;
			}
			int byteCount = 0;
			for (int i = 0; i < 4; i++)
			{
				if (length >> 8 * i != 0)
				{
					byteCount = i + 1;
				}
			}
			stream.Write(byteCount | 0x80);
			for (int i = byteCount; i > 0; i--)
			{
				stream.Write((long)(uint)((int)((uint)length >> (8 * i - 8)) & BerCodec.ByteMask));
			}
		}

		internal bool IsEnabled()
		{
			bool t = this.isEnabled;
			return t;
		}

		internal void SetEnabled(bool enabled)
		{
			this.isEnabled = enabled;
		}

		internal byte[] GetEncodedBytes()
		{
			EncodedValue2 encoded = this.BuildEncodedValue();
			byte[] contents = encoded.Contents;
			return contents;
		}

		/// <summary>
		/// With a tag, output gets tag and definite length, or tag, 0x80 and a closing 00 00 when
		/// forced indefinite; HeaderLength grows by the two header bytes. Without a tag, output and
		/// headerReserve pass through unchanged.
		/// </summary>
		internal EncodedValue2 BuildEncodedValue()
		{
			EncodedValue2 encoded = new EncodedValue2();
			if (this.tagState.Count != 0)
			{
				MemoryBufferStream stream = new MemoryBufferStream();
				try
				{
					if (this.headerReserve > 0 || !this.isEnabled)
					{
						BerCodec.WriteTagIndefinite(stream, this.tagState.Count);
						encoded.HeaderLength = this.headerReserve + 2;
					}
					else
					{
						BerCodec.WriteTagAndLength(stream, this.tagState.Count, (int)this.output.GetLength());
					}
					stream.Write(this.output.ToArray2());
					if (encoded.HeaderLength != 0)
					{
						// End-of-contents marker, the pair the reader detects through isPrimitive.
						stream.Write(new byte[2]);
					}
					encoded.Contents = stream.ToArray2();
				}
				catch (IOException ex)
				{
					throw new ConnectionException((Exception)ex);
				}
			}
			else
			{
				encoded.Contents = this.output.ToArray2();
				encoded.HeaderLength = this.headerReserve;
			}
			return encoded;
		}
	}
	/// <summary>
	/// Result of BuildEncodedValue; a nonzero HeaderLength makes WriteEncodedValue record an offset
	/// in the writer that receives it.
	/// </summary>
	internal sealed class EncodedValue2
	{
		internal byte[] Contents;

		internal int HeaderLength = 0;

		public EncodedValue2()
		{
		}
	}
}
