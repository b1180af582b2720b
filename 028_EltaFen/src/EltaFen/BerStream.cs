/*
 * Reads and writes ASN.1 BER data. A reader works over either an in-memory Buffer, where Position
 * indexes the array, or a Source stream, where Position counts bytes consumed and peeks are undone
 * by seeking back. ReadHeader and ReadLength parse each identifier and length, leaving Tag,
 * ContentLength, IsIndefinite and IsEndOfContents for the typed readers that follow. Constructed
 * values are walked with CreateSubReader and CloseSubSequence, which hands Position back to the
 * parent, while the At methods first move to an element with SkipBytes. Writing goes to a separate
 * output buffer, and FinalizeEncoding wraps the collected output in the stream's own tagNumber
 * with a definite or indefinite length.
 */
using System;
using System.IO;
using System.Text;

namespace EltaFen
{
	internal sealed class BerStream
	{
		internal sealed class BerFrame
		{
			internal int ByteCount;

			internal bool HasLength;

			internal bool IsLast;

			internal IJsonEvents Reader;
		}

		/// <summary>
		/// Error codes carried by ArchiveException; HasMoreData turns EndOfDataCode into false
		/// rather than rethrowing it.
		/// </summary>
		public const int EncodeErrorCode = 445;
		public const int DecodeErrorCode = 446;
		public const int EndOfDataCode = 447;
		public const int UnsupportedVersionCode = 305;
		/// <summary>
		/// Universal tag numbers; the Write helpers pass several of them as literal identifier
		/// bytes, such as 4 for OCTET STRING and 6 for OBJECT IDENTIFIER.
		/// </summary>
		public const int TagBoolean = 1;
		public const int TagInteger = 2;
		public const int TagBitString = 3;
		public const int TagOctetString = 4;
		public const int TagNull = 5;
		public const int TagObjectIdentifier = 6;
		public const int TagEnumerated = 10;
		public const int TagUtf8String = 12;
		public const int TagSequence = 16;
		public const int TagSet = 17;
		public const int TagPrintableString = 19;
		public const int TagIa5String = 22;
		/// <summary>
		/// Class and form bits of the identifier byte, which is class | form | tag number, so
		/// SEQUENCE is 0 | 32 | 16 = 48, the value MarkAsSequence stores.
		/// </summary>
		public const int ClassUniversal = 0;
		public const int ClassApplication = 64;
		public const int ClassContext = 128;
		public const int ClassPrivate = 192;
		public const int FormPrimitive = 0;
		public const int FormConstructed = 32;
		public const int LongFormBit = 128;
		public const int MultiByteTagMarker = 30;
		public const int TagNumberMask = 31;
		public const int ContinuationBit = 128;
		internal const int NoValue = -1;
		internal const int ByteMask = 255;
		private const int MaxIntegerBytes = 4;
		private const int MaxLengthBytes = 4;
		private const int MaxLongBytes = 8;

		/// <summary>
		/// In buffer mode this holds the data being read; Position indexes it and Length is the
		/// read limit, which a sub-reader narrows to the end of its parent element.
		/// </summary>
		protected internal byte[] Buffer;
		/// <summary>
		/// With a Source, Position is not an array index but a count of bytes consumed, kept in
		/// step with the stream so CloseSubSequence can hand it to Parent.
		/// </summary>
		protected internal int Position;
		/// <summary>
		/// skipPosition and elementIndex cache where SkipBytes stopped, so a later call with an
		/// equal or larger index resumes there instead of rescanning from the start.
		/// </summary>
		private int skipPosition;
		protected internal int Length;
		/// <summary>
		/// Tag and ContentLength describe the header most recently parsed by ReadHeader;
		/// IsIndefinite marks a length byte of 0x80 and IsEndOfContents a 00 00 pair, ignoring the
		/// constructed bit.
		/// </summary>
		protected internal int Tag;
		protected internal int ContentLength;
		protected internal bool IsIndefinite;
		/// <summary>
		/// Copied from the parent's IsIndefinite when a sub-reader is built, so the reader knows
		/// its content ends at an end-of-contents marker rather than at Length.
		/// </summary>
		protected internal bool IsNested;
		protected internal bool IsEndOfContents;
		/// <summary>
		/// Identifier byte used to wrap this stream's own output in FinalizeEncoding and
		/// WriteNestedStream; zero means the output is emitted without a header.
		/// </summary>
		private int tagNumber;
		/// <summary>
		/// Encoding sink that the Write methods append to; reading never touches it.
		/// </summary>
		private StreamBuffer output;
		protected internal BerStream Parent;
		protected internal StreamAdapter2 Source;
		protected internal StreamAdapter2 ExtraSource;
		/// <summary>
		/// Starts true; once AppendEncoded records false it stays false, and FinalizeEncoding then
		/// uses an indefinite length.
		/// </summary>
		internal bool IsFinal;
		internal bool NeedsPadding;
		internal int WrittenCount;
		private ExtendedCertificatesAndCertificates.Holder elementIndex;

		/// <summary>
		/// Shares the parent's array; CreateSubReader then sets Position and, for a definite
		/// length, narrows Length.
		/// </summary>
		internal BerStream(byte[] data, int tag, BerStream parent) : this()
		{
			this.output = null;
			this.Buffer = data;
			this.tagNumber = tag;
			this.IsNested = parent.IsIndefinite;
			this.Length = data.Length;
			this.Parent = parent;
		}

		internal BerStream(byte[] data, int tag) : this()
		{
			this.output = null;
			this.Buffer = data;
			this.tagNumber = tag;
			this.Length = data.Length;
		}

		internal BerStream(byte[] data) : this()
		{
			this.output = null;
			this.Buffer = data;
			this.Length = data.Length;
		}

		/// <summary>
		/// A stream-backed child takes the parent's Length as its limit; CreateSubReader lowers
		/// that limit when the element's length is known.
		/// </summary>
		internal BerStream(StreamAdapter2 source, int tag, BerStream parent) : this()
		{
			this.output = null;
			this.Source = source;
			this.tagNumber = tag;
			this.IsNested = parent.IsIndefinite;
			this.Parent = parent;
			this.Length = parent.Length;
		}

		internal BerStream(StreamAdapter2 source, StreamAdapter2 extraSource, int tag, BerStream parent) : this()
		{
			this.output = null;
			this.Source = source;
			this.tagNumber = tag;
			this.IsNested = parent.IsIndefinite;
			this.Parent = parent;
			this.ExtraSource = extraSource;
			this.Length = parent.Length;
		}

		internal BerStream(StreamAdapter2 source, int tag) : this()
		{
			this.output = null;
			this.Source = source;
			this.tagNumber = tag;
			this.Length = source.Length();
		}

		internal BerStream(StreamAdapter2 source) : this()
		{
			this.output = null;
			this.Source = source;
			this.Length = source.Length();
		}

		internal BerStream(StreamAdapter2 source, StreamAdapter2 extraSource) : this()
		{
			this.output = null;
			this.Source = source;
			this.ExtraSource = extraSource;
			this.Length = source.Length();
		}

		/// <summary>
		/// Returns the stream to an empty writer state with a fresh output buffer, dropping any
		/// source, parent and skip cache.
		/// </summary>
		internal void Reset()
		{
			this.output = new StreamBuffer();
			this.Buffer = TextProcessorBase.EmptyBytes;
			this.tagNumber = 0;
			this.Parent = null;
			this.Source = null;
			this.ExtraSource = null;
			this.Position = 0;
			this.skipPosition = 0;
			this.elementIndex.Value = 0;
			this.Length = 0;
			this.Tag = 0;
			this.ContentLength = 0;
		}

		internal int GetTagNumber()
		{
			int result = this.tagNumber;
			return result;
		}

		internal int GetTag()
		{
			int result = this.Tag;
			return result;
		}

		internal bool HasSource()
		{
			bool result = this.Source != null;
			return result;
		}

		internal bool HasExtraSource()
		{
			bool result = this.ExtraSource != null;
			return result;
		}

		internal StreamAdapter2 GetSource()
		{
			StreamAdapter2 result = this.Source;
			return result;
		}

		internal void SetSource(StreamAdapter2 source)
		{
			this.Source = source;
			this.Length = source.Length();
		}

		internal StreamAdapter2 GetExtraSource()
		{
			StreamAdapter2 result = this.ExtraSource;
			return result;
		}

		internal void SetExtraSource(StreamAdapter2 extraSource)
		{
			this.ExtraSource = extraSource;
		}

		/// <summary>
		/// Grows the buffer by concatenation, treating null as empty; Position is unchanged, so
		/// bytes already consumed stay consumed.
		/// </summary>
		internal void AppendBytes(byte[] data)
		{
			if (data == null)
			{
				data = new byte[0];
			}
			byte[] previous = this.Buffer;
			this.Length += data.Length;
			this.Buffer = new byte[this.Length];
			ArrayCopier.Copy(previous, 0, this.Buffer, 0, previous.Length);
			ArrayCopier.Copy(data, 0, this.Buffer, previous.Length, data.Length);
		}

		internal bool IsAtEnd()
		{
			bool result = !this.HasMoreData();
			return result;
		}

		/// <summary>
		/// Peeks the next header to decide whether another element follows, then restores Position,
		/// ContentLength and Tag; IsIndefinite and IsEndOfContents keep the peeked values.
		/// </summary>
		protected internal bool HasMoreData()
		{
			int position = this.Position;
			int contentLength = this.ContentLength;
			int tag = this.Tag;
			bool result;
			try
			{
				if (this.Source == null && this.Position >= this.Length)
				{
					result = false;
				}
				else
				{
					this.ReadHeader();
					if (this.Source != null)
					{
						try
						{
							// Rewinds the source by the number of bytes the header consumed, so
							// the stream and the restored Position agree again.
							this.Source.Seek((long)(position - this.Position));
						}
						catch (Exception ex2)
						{
							throw new ArchiveException(ex2);
						}
					}
					if (this.IsEndOfContents)
					{
						result = false;
					}
					else if (this.IsNested)
					{
						result = true;
					}
					else if (this.Source == null)
					{
						// True only if the whole element fits; for example, Position 2 and
						// ContentLength 3 need a Buffer.Length of at least 5.
						result = (this.Position + this.ContentLength - 1 < this.Buffer.Length);
					}
					else
					{
						result = (this.Position + this.ContentLength - 1 < this.Length);
					}
				}
			}
			catch (ArchiveException ex)
			{
				// Running out of bytes while peeking means there is no further element, not an
				// error.
				if (ex.GetCode() == EndOfDataCode)
				{
					result = false;
				}
				else
				{
					throw;
				}
			}
			this.Position = position;
			this.ContentLength = contentLength;
			this.Tag = tag;
			return result;
		}

		/// <summary>
		/// Drops the bytes before Position and rebases Position to zero; the skip cache is not
		/// adjusted.
		/// </summary>
		internal void DiscardConsumed()
		{
			this.Length -= this.Position;
			byte[] previous = this.Buffer;
			this.Buffer = new byte[this.Length];
			ArrayCopier.Copy(previous, this.Position, this.Buffer, 0, this.Length);
			this.Position = 0;
		}

		/// <summary>
		/// Replaces the buffer with just the content of the next element, so later reads and
		/// SkipBytes indexes address that element's children.
		/// </summary>
		internal void Trim()
		{
			this.ReadHeader();
			if (this.ContentLength < 0 || this.ContentLength > this.Buffer.Length - this.Position)
			{
				throw new ArchiveException(EndOfDataCode, "No more data.");
			}
			byte[] content = new byte[this.ContentLength];
			ArrayCopier.Copy(this.Buffer, this.Position, content, 0, this.ContentLength);
			this.Buffer = content;
			this.Length = this.ContentLength;
			this.elementIndex.Value = 0;
			this.skipPosition = 0;
			this.Position = 0;
		}

		/// <summary>
		/// Each component is printed as an unsigned 32-bit value, so -1 prints as 4294967295, and
		/// components are joined with dots.
		/// </summary>
		internal static string OidToString(int[] components)
		{
			StringBuilder stringBuilder = new StringBuilder();
			int count = components.Length;
			for (int i = 0; i < count; i++)
			{
				stringBuilder.Append(4294967295L & (long)components[i]);
				if (i < count - 1)
				{
					stringBuilder.Append('.');
				}
			}
			string result = stringBuilder.ToString();
			return result;
		}

		/// <summary>
		/// The nested reader gets its own copy of the value bytes and the element's identifier byte
		/// as tagNumber; the result is null when no element follows.
		/// </summary>
		internal BerStream TryOpenNested()
		{
			BerStream result = this.HasMoreData() ? new BerStream(this.ReadValueBytes(), this.Tag) : null;
			return result;
		}

		internal BerStream OpenNested()
		{
			BerStream result = new BerStream(this.ReadValueBytes(), this.Tag);
			return result;
		}

		internal BerStream OpenNestedAt(int index)
		{
			BerStream result = new BerStream(this.ReadBytesAt(index), this.Tag);
			return result;
		}

		/// <summary>
		/// In buffer mode SkipBytes can move past the end, and that case is reported as null
		/// instead of as an exception.
		/// </summary>
		internal BerStream TryOpenNestedAt(int index)
		{
			this.SkipBytes(index);
			BerStream result;
			if (this.Source == null && this.Position >= this.Buffer.Length)
			{
				result = null;
			}
			else
			{
				result = new BerStream(this.ReadValueBytes(), this.Tag);
			}
			return result;
		}

		internal int ReadIntegerAt(int index)
		{
			this.SkipBytes(index);
			int result = this.ReadInteger();
			return result;
		}

		/// <summary>
		/// Decodes a two's-complement INTEGER of at most four content bytes. The first content byte
		/// is peeked to seed the sign, then every byte is shifted in: for FF 38 the value goes from
		/// -1 to -1 to -200.
		/// </summary>
		internal int ReadInteger()
		{
			this.ReadHeader();
			if (this.ContentLength > 4)
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			int value = ((this.ReadByteValue() & 128) != 0) ? -1 : 0;
			for (int i = 0; i < this.ContentLength; i++)
			{
				value = (value << 8 | this.ReadUnsignedByte());
			}
			int result = value;
			return result;
		}

		/// <summary>
		/// Accepts up to four bytes, or five when the first is the 00 pad an unsigned value needs;
		/// for example, 00 FF FF FF FF shifts to the int -1, and the mask turns that into
		/// 4294967295.
		/// </summary>
		internal long ReadUInt32At(int index)
		{
			this.SkipBytes(index);
			this.ReadHeader();
			int first = this.ReadByteValue();
			if (this.ContentLength > 5 || (this.ContentLength == 5 && first != 0))
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			int value = ((first & 128) != 0) ? -1 : 0;
			for (int i = 0; i < this.ContentLength; i++)
			{
				value = (value << 8 | this.ReadUnsignedByte());
			}
			long result = (long)value & 4294967295L;
			return result;
		}

		/// <summary>
		/// Same scheme at 64 bits: up to eight content bytes, or nine with a leading 00.
		/// </summary>
		internal long ReadInt64At(int index)
		{
			this.SkipBytes(index);
			this.ReadHeader();
			int first = this.ReadByteValue();
			if (this.ContentLength > 9 || (this.ContentLength == 9 && first != 0))
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			long value = ((first & 128) != 0) ? -1L : 0L;
			for (int i = 0; i < this.ContentLength; i++)
			{
				value = (value << 8 | (long)this.ReadUnsignedByte());
			}
			long result = value;
			return result;
		}

		internal byte[] ReadBytesAt(int index)
		{
			this.SkipBytes(index);
			byte[] result = this.ReadValueBytes();
			return result;
		}

		/// <summary>
		/// Parses the next header and returns a reader that starts at that element's content and
		/// shares this reader's array or stream; this reader's Position is left at the content
		/// start.
		/// </summary>
		protected internal BerStream CreateSubReader()
		{
			this.ReadHeader();
			BerStream reader;
			if (this.Source == null)
			{
				reader = new BerStream(this.Buffer, this.Tag, this)
				{
					Position = this.Position
				};
				if (!this.IsIndefinite)
				{
					// A definite length ends the child at its content end; an indefinite one keeps
					// the inherited limit and relies on IsNested and the end-of-contents marker.
					reader.Length = this.Position + this.ContentLength;
				}
			}
			else
			{
				reader = new BerStream(this.Source, this.ExtraSource, this.Tag, this)
				{
					Position = this.Position
				};
				if (!this.IsIndefinite)
				{
					reader.Length = this.Position + this.ContentLength;
				}
			}
			BerStream result = reader;
			return result;
		}

		/// <summary>
		/// Called when a sub-reader is finished: it checks that nothing is left, steps over the 00
		/// 00 of an indefinite element, and moves the parent past the whole element.
		/// </summary>
		protected internal void CloseSubSequence()
		{
			if (!this.IsAtEnd())
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			if (this.IsNested)
			{
				// The two end-of-contents bytes are counted here and, with a source, also read
				// from the stream to keep both in step.
				this.Position += 2;
				if (this.Source != null)
				{
					try
					{
						this.ReadRawByte();
						this.ReadRawByte();
					}
					catch (Exception ex)
					{
						throw new ArchiveException(ex);
					}
				}
			}
			if (this.Parent != null)
			{
				this.Parent.Position = this.Position;
			}
		}

		protected internal int ReadRawByte()
		{
			int result;
			try
			{
				result = this.Source.ReadByte();
			}
			catch (Exception ex)
			{
				throw new ArchiveException(ex);
			}
			return result;
		}

		/// <summary>
		/// Returns the content of the next element and advances past it; an indefinite-length
		/// element is flattened by concatenating the values of its inner elements.
		/// </summary>
		internal byte[] ReadValueBytes()
		{
			this.ReadHeader();
			byte[] result;
			if (!this.IsIndefinite)
			{
				// With a source the limit is Length, otherwise it is the array end, so a length
				// that runs past the data becomes EndOfDataCode.
				bool available = this.ContentLength >= 0 && this.ContentLength <= ((this.Source != null) ? this.Length : this.Buffer.Length) - this.Position;
				if (!available)
				{
					throw new ArchiveException(EndOfDataCode, "No more data.");
				}
				byte[] content = new byte[this.ContentLength];
				bool fromSource = this.Source != null;
				if (fromSource)
				{
					for (int i = 0; i < this.ContentLength; i++)
					{
						try
						{
							content[i] = (byte)this.ReadRawByte();
						}
						catch (Exception ex)
						{
							throw new ArchiveException(ex);
						}
					}
				}
				else
				{
					ArrayCopier.Copy(this.Buffer, this.Position, content, 0, this.ContentLength);
				}
				this.Position += this.ContentLength;
				result = content;
			}
			else
			{
				if ((this.Tag | 32) == 0)
				{
					throw new ArchiveException(DecodeErrorCode, "Error decoding.");
				}
				// An indefinite header is exactly two bytes, the identifier and 0x80, so stepping
				// back two lets CreateSubReader parse it again.
				this.Position -= 2;
				if (this.Source != null)
				{
					try
					{
						this.Source.Seek(-2L);
					}
					catch (Exception ex2)
					{
						throw new ArchiveException(ex2);
					}
				}
				BerStream subReader = this.CreateSubReader();
				ByteBuffer3 collected = new ByteBuffer3();
				// For example, 24 80 04 02 AA BB 04 01 CC 00 00 yields AA BB CC, and
				// CloseSubSequence then moves this reader past the 00 00.
				while (!subReader.IsAtEnd())
				{
					collected.Append(subReader.ReadValueBytes());
				}
				subReader.CloseSubSequence();
				result = collected.ToArray();
			}
			return result;
		}

		/// <summary>
		/// Expects exactly four content bytes and formats them as dotted decimal.
		/// </summary>
		internal string ReadIPv4Address()
		{
			byte[] address = this.ReadValueBytes();
			if (address.Length != 4)
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			return SoapResponseWriter.ConcatArgs(new object[]
			{
				address[0] & 255,
				".",
				address[1] & 255,
				".",
				address[2] & 255,
				".",
				address[3] & 255
			}, '\u038D', 988);
		}

		internal string ReadIPv4AddressAt(int index)
		{
			byte[] address = this.ReadBytesAt(index);
			if (address.Length != 4)
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			return SoapResponseWriter.ConcatArgs(new object[]
			{
				address[0] & 255,
				".",
				address[1] & 255,
				".",
				address[2] & 255,
				".",
				address[3] & 255
			}, 'ύ', 924);
		}

		/// <summary>
		/// The first content byte of a BIT STRING counts the unused bits in the last byte, so only
		/// 0 to 7 is accepted; that byte is kept in the result.
		/// </summary>
		internal byte[] ReadBitString()
		{
			byte[] bits = this.ReadValueBytes();
			if (this.ContentLength == 0 || bits[0] > 7)
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			return bits;
		}

		internal int[] ReadOidAt(int index)
		{
			this.SkipBytes(index);
			int[] result = this.ReadOidComponents();
			return result;
		}

		internal string ReadOidString()
		{
			string result = BerStream.OidToString(this.ReadOidComponents());
			return result;
		}

		/// <summary>
		/// Decodes base-128 subidentifiers into slot 1 onward, then splits the first one into the
		/// two leading arcs in slots 0 and 1; at most 254 subidentifiers fit.
		/// </summary>
		internal int[] ReadOidComponents()
		{
			int count = 1;
			int[] components = new int[ByteMask];
			this.ReadHeader();
			if (this.ContentLength == 0)
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding.");
			}
			int remaining = this.ContentLength;
			while (remaining > 0)
			{
				int value = 0;
				int current;
				do
				{
					current = this.ReadUnsignedByte();
					// Rejects a subidentifier whose top seven bits are already set, because
					// shifting by seven more would overflow an int.
					if ((value & 4261412864L) != 0L)
					{
						throw new ArchiveException(DecodeErrorCode, "Error decoding: subidentifier too loong.");
					}
					// Each byte contributes its low seven bits; a set top bit means another byte
					// follows.
					value = (value << 7) + (current & -129);
					remaining--;
				}
				while ((current & 128) != 0);
				if (count == ByteMask)
				{
					throw new ArchiveException(DecodeErrorCode, "Error decoding: MaxObjID value (" + ByteMask + ") has been reached.");
				}
				components[count++] = value;
			}
			int[] result = new int[count];
			ArrayCopier.Copy(components, 0, result, 0, count);
			// For content 2A 86 48, 0x2A is 42, giving arcs 1 and 2, and 86 48 gives 6 * 128 + 72
			// = 840, so the result is 1.2.840; a first value of 80 or more is assigned to arc 2.
			int first = result[1];
			result[0] = (first >= 80) ? 2 : first / 40;
			result[1] = (first >= 80) ? first - 80 : first % 40;
			return result;
		}

		internal string ReadOidStringAt(int index)
		{
			string result = BerStream.OidToString(this.ReadOidAt(index));
			return result;
		}

		/// <summary>
		/// NULL must have zero content length; nothing after the header is consumed.
		/// </summary>
		internal void ReadNull()
		{
			this.ReadHeader();
			if (this.ContentLength != 0)
			{
				throw new ArchiveException(DecodeErrorCode, "Error decoding: malformed NULL.");
			}
		}

		/// <summary>
		/// After moving to element index, returns that element's first byte without consuming it;
		/// in buffer mode this is its identifier.
		/// </summary>
		internal int ReadSmallIntAt(int index)
		{
			this.SkipBytes(index);
			int result = this.ReadByteValue();
			return result;
		}

		/// <summary>
		/// A peek that returns -1 instead of throwing when reading fails.
		/// </summary>
		internal int TryReadByte()
		{
			int result;
			try
			{
				result = this.ReadByteValue();
			}
			catch (ArchiveException)
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Only single-byte identifiers are accepted; 31 in the low five bits, the multi-byte form,
		/// is rejected.
		/// </summary>
		internal void ReadHeader()
		{
			byte tag = (byte)this.ReadUnsignedByte();
			this.Tag = (int)tag;
			if ((this.Tag & TagNumberMask) == TagNumberMask)
			{
				throw new ArchiveException(UnsupportedVersionCode, "Unsupported version.");
			}
			this.ReadLength();
		}

		internal void ReadLength()
		{
			int length = this.ReadUnsignedByte();
			// The constructed bit 32 is masked off both bytes, so a zero identifier followed by a
			// zero length byte counts as end-of-contents.
			this.IsEndOfContents = ((this.Tag & -33) == 0 && (length & -33) == 0);
			if (!this.IsEndOfContents)
			{
				if ((length & 128) > 0)
				{
					length = (int)((byte)(length & -129));
					// A long-form length with a count of zero is the indefinite form, and
					// ContentLength is then left unchanged.
					this.IsIndefinite = (length == 0);
					if (!this.IsIndefinite)
					{
						// At most four length bytes are allowed; 82 01 2C gives 0x012C = 300, and
						// a four-byte length with its top bit set turns negative and is rejected.
						if (length > 4)
						{
							throw new ArchiveException(DecodeErrorCode, "Error decoding.");
						}
						this.ContentLength = 0;
						for (int i = 0; i < length; i++)
						{
							this.ContentLength = (this.ContentLength << 8 | this.ReadUnsignedByte());
						}
						if (this.ContentLength < 0)
						{
							throw new ArchiveException(DecodeErrorCode, "Error decoding.");
						}
					}
				}
				else
				{
					this.IsIndefinite = false;
					this.ContentLength = length;
				}
			}
		}

		/// <summary>
		/// Returns the next byte without consuming it: in buffer mode Position is not advanced, and
		/// with a source the byte is read and the stream seeks back one.
		/// </summary>
		protected internal int ReadByteValue()
		{
			int result;
			if (this.Source != null)
			{
				try
				{
					int value = this.ReadRawByte() & 255;
					this.Source.Seek(-1L);
					result = value;
				}
				catch (Exception)
				{
					try
					{
						int retried = this.ReadRawByte() & 255;
						result = retried;
					}
					catch (Exception)
					{
						throw new ArchiveException(EndOfDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (this.Position >= this.Length)
				{
					throw new ArchiveException(EndOfDataCode, "No more data.");
				}
				result = (int)(this.Buffer[this.Position] & 255);
			}
			return result;
		}

		internal int GetPosition()
		{
			int result = this.Position;
			return result;
		}

		/// <summary>
		/// Consumes one byte; with a source, Position is incremented before the read.
		/// </summary>
		internal int ReadUnsignedByte()
		{
			int result;
			if (this.Source != null)
			{
				try
				{
					this.Position++;
					int value = this.ReadRawByte() & 255;
					result = value;
				}
				catch (Exception)
				{
					try
					{
						int retried = this.ReadRawByte() & 255;
						result = retried;
					}
					catch (Exception)
					{
						throw new ArchiveException(EndOfDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (this.Position >= this.Length)
				{
					throw new ArchiveException(EndOfDataCode, "No more data.");
				}
				result = (int)(this.Buffer[this.Position++] & 255);
			}
			return result;
		}

		/// <summary>
		/// In buffer mode, index counts whole elements from the start of the buffer, each skipped
		/// by reading its header and jumping ContentLength; with a source, index is passed to Seek
		/// as a byte offset and added to Position.
		/// </summary>
		internal void SkipBytes(int index)
		{
			if (this.Source != null)
			{
				try
				{
					this.Source.Seek((long)index);
				}
				catch (Exception ex)
				{
					throw new ArchiveException(ex);
				}
				this.Position += index;
			}
			else
			{
				// Moving backwards restarts from the beginning; moving forwards resumes from the
				// cached position and element count.
				if (index < this.elementIndex.Value)
				{
					this.Position = (this.skipPosition = 0);
					this.elementIndex.Value = 0;
				}
				else
				{
					this.Position = this.skipPosition;
				}
				while (this.elementIndex.Value < index)
				{
					this.ReadHeader();
					this.Position += this.ContentLength;
					this.elementIndex.Value = this.elementIndex.Value + 1;
				}
				this.skipPosition = this.Position;
			}
		}

		/// <summary>
		/// Default state for both roles: empty buffer, no source, and IsFinal true so that
		/// AppendEncoded can still record the first chunk's flags.
		/// </summary>
		internal BerStream()
		{
			this.elementIndex = new ExtendedCertificatesAndCertificates.Holder();
			this.Buffer = TextProcessorBase.EmptyBytes;
			this.Position = 0;
			this.skipPosition = 0;
			this.elementIndex.Value = 0;
			this.Length = 0;
			this.Tag = 0;
			this.ContentLength = 0;
			this.IsIndefinite = false;
			this.IsNested = false;
			this.IsEndOfContents = false;
			this.tagNumber = 0;
			this.output = null;
			this.Parent = null;
			this.Source = null;
			this.ExtraSource = null;
			this.IsFinal = true;
			this.NeedsPadding = false;
			this.WrittenCount = 0;
			this.output = new StreamBuffer();
		}

		/// <summary>
		/// Each maximal run of characters that pass the digit test becomes one component; other
		/// characters only separate runs, and at most 255 components fit.
		/// </summary>
		internal static int[] ParseOid(string oid)
		{
			int[] components = new int[ByteMask];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = ConnectionBase.MeasureLength(oid, 962, 'ϖ');
			while (end < length)
			{
				start = end;
				while (start < length && !HuffmanNode.IsDigitChar(CharAccessor.CharAt(oid, start, 'Ǉ', 396), 'ý', 156))
				{
					start++;
				}
				end = start;
				while (end < length && HuffmanNode.IsDigitChar(CharAccessor.CharAt(oid, end, 'ϻ', 944), '˜', 701))
				{
					end++;
				}
				if (start != end)
				{
					components[count++] = (int)LocalFileService.ParseLongValue(ByteConverter.SubstringRange(oid, start, end), 109, '\0');
				}
			}
			int[] result = new int[count];
			ArrayCopier.Copy(components, 0, result, 0, count);
			return result;
		}

		internal void SetTagNumber(int tag)
		{
			this.tagNumber = tag;
		}

		/// <summary>
		/// Appends pre-encoded bytes and adds count to WrittenCount. The flags are taken from a
		/// call only while IsFinal is still true, so the first non-final chunk fixes them.
		/// </summary>
		internal void AppendEncoded(byte[] data, bool isFinal, int count, bool needsPadding)
		{
			try
			{
				if (this.IsFinal)
				{
					this.IsFinal = isFinal;
					this.NeedsPadding = needsPadding;
				}
				this.output.Write(data);
				this.WrittenCount += count;
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
		}

		internal void WriteOctetBytes(byte[] data)
		{
			this.WriteRawBytesWithTag(data, 4);
		}

		internal void WriteIntegerValue(int value)
		{
			this.WriteFixedIntegerBytes(value, 2);
		}

		internal void WriteIntegerMinimal(int value)
		{
			this.WriteMinimalIntegerBytes(value, 2);
		}

		internal void WriteLongInteger(long value)
		{
			this.WriteLongBytes(value, 2);
		}

		/// <summary>
		/// BOOLEAN content is one byte: FF for true and 00 for false.
		/// </summary>
		internal void WriteBoolean(bool value, int tag)
		{
			try
			{
				WriteHeader(this.output, tag, 1);
				this.output.Write(((!value) ? 0 : 255));
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
		}

		internal void WriteBooleanValue(bool value)
		{
			this.WriteBoolean(value, 1);
		}

		internal void WriteIntegerWithTag(int value, int tag)
		{
			this.WriteFixedIntegerBytes(value, tag);
		}

		internal void WriteEnumerated(int value)
		{
			this.WriteMinimalIntegerBytes(value, 10);
		}

		internal void WriteBytesWithTag(byte[] data, int tag)
		{
			this.WriteRawBytesWithTag(data, tag);
		}

		internal void WriteOctetPayload(byte[] data)
		{
			this.WriteRawBytesWithTag(data, 4);
		}

		internal void WriteIPAddressOctets(string address)
		{
			this.WriteIPAddress(address, 4);
		}

		internal void WriteNullValue()
		{
			this.WriteHeaderOnly(5);
		}

		internal void WriteOidWithTag(string oid, int tag)
		{
			this.WriteOidComponents(ParseOid(oid), tag);
		}

		internal void WriteOid(string oid)
		{
			this.WriteOidComponents(ParseOid(oid), 6);
		}

		/// <summary>
		/// 48 and 49 are the constructed SEQUENCE and SET identifiers, 16 or 17 plus 32.
		/// </summary>
		internal void MarkAsSequence()
		{
			this.tagNumber = 48;
		}

		internal void MarkAsSet()
		{
			this.tagNumber = 49;
		}

		/// <summary>
		/// Writes the shortest two's-complement form: while the top nine bits are all zero or all
		/// one, the leading byte is redundant and is shifted out. So 5 becomes 05 and -1 becomes
		/// FF, while 200 stays at 00 C8 because the top bit of C8 would otherwise read as a sign.
		/// </summary>
		internal void WriteFixedIntegerBytes(int value, int tag)
		{
			uint mask = 4286578688u;
			int count = 4;
			while ((((long)value & (long)((ulong)mask)) == 0L || ((long)value & (long)((ulong)mask)) == (long)((ulong)mask)) && count > 1)
			{
				count--;
				value <<= 8;
			}
			try
			{
				WriteHeader(this.output, tag, count);
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
			mask = 4278190080u;
			while (count > 0)
			{
				this.output.Write((int)((byte)((value & (int)mask) >> 24)));
				value <<= 8;
				count--;
			}
		}

		/// <summary>
		/// Treats value as unsigned: a set top bit adds a 00 pad byte so the five-byte result stays
		/// positive, and only leading zero bytes are stripped; -1 is written as 00 FF FF FF FF.
		/// </summary>
		internal void WriteMinimalIntegerBytes(int value, int tag)
		{
			bool leadingZero = false;
			int count = 4;
			uint mask = 4278190080u;
			if (((value & (int)mask) >> 24 & 128) != 0)
			{
				leadingZero = true;
				count++;
			}
			mask = 4286578688u;
			while (((long)value & (long)((ulong)mask)) == 0L && count > 1)
			{
				count--;
				value <<= 8;
			}
			try
			{
				WriteHeader(this.output, tag, count);
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
			if (leadingZero)
			{
				this.output.Write(0);
				count--;
			}
			mask = 4278190080u;
			while (count > 0)
			{
				this.output.Write((int)((byte)((value & (int)mask) >> 24)));
				value <<= 8;
				count--;
			}
		}

		/// <summary>
		/// Always writes all eight bytes big-endian, plus a 00 pad when the top bit is set, so 1
		/// becomes 00 00 00 00 00 00 00 01. Each step emits the top byte of high and moves the top
		/// byte of low into it.
		/// </summary>
		internal void WriteLongBytes(long value, int tag)
		{
			bool leadingZero = false;
			int count = 8;
			uint low = (uint)value & uint.MaxValue;
			uint high = (uint)(value >> 32);
			uint mask = 4278190080u;
			if (((high & mask) >> 24 & 128U) != 0U)
			{
				leadingZero = true;
				count++;
			}
			try
			{
				WriteHeader(this.output, tag, count);
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
			if (leadingZero)
			{
				this.output.Write(0);
				count--;
			}
			while (count > 0)
			{
				this.output.Write((int)((byte)((high & mask) >> 24)));
				high = (high << 8 | (low & mask) >> 24);
				low <<= 8;
				count--;
			}
		}

		internal void WriteRawBytesWithTag(byte[] data, int tag)
		{
			if (data == null)
			{
				throw new ArchiveException(EncodeErrorCode, "Error encoding.");
			}
			try
			{
				WriteHeader(this.output, tag, data.Length);
				this.output.Write(data);
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
		}

		/// <summary>
		/// Applies the same rule as the reader: the leading unused-bits byte must be 0 to 7.
		/// </summary>
		internal void WriteBitStringBytes(byte[] data, int tag)
		{
			if (data == null || data.Length == 0 || data[0] > 7)
			{
				throw new ArchiveException(EncodeErrorCode, "Error encoding.");
			}
			this.WriteRawBytesWithTag(data, tag);
		}

		/// <summary>
		/// Resolves the string and writes the resulting address bytes; an unknown host becomes
		/// EncodeErrorCode.
		/// </summary>
		internal void WriteIPAddress(string address, int tag)
		{
			try
			{
				this.WriteRawBytesWithTag(DnsResolver.GetAddressBytes(DnsResolver.Resolve(address)), tag);
			}
			catch (HostUnknownException)
			{
				throw new ArchiveException(EncodeErrorCode, "Error encoding: IPAddress not known.");
			}
		}

		internal void WriteHeaderOnly(int tag)
		{
			try
			{
				WriteHeader(this.output, tag, 0);
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
		}

		/// <summary>
		/// The first two arcs share one value, 40 * first + second, so 1.2 becomes 42; fewer than
		/// two components give a single 0.
		/// </summary>
		private void WriteOidComponents(int[] components, int tag)
		{
			int count = components.Length;
			int i = 0;
			StreamBuffer encoded = new StreamBuffer();
			if (count >= 2)
			{
				encoded.Write(40 * components[0] + components[1]);
				i += 2;
			}
			else
			{
				encoded.Write(0);
				i++;
			}
			while (i < count)
			{
				uint value = (uint)components[i++];
				// Values below 127 fit in one byte with the continuation bit clear.
				if (value < 127u)
				{
					encoded.Write((long)value);
				}
				else
				{
					uint mask = 127u;
					int shift = 0;
					uint probe = 127u;
					int probeShift = 0;
					// Finds the highest seven-bit group that holds a set bit; the fifth probe is
					// truncated to the top four bits, and the next shift clears it, ending the
					// loop.
					while (probe != 0u)
					{
						if ((value & probe) != 0u)
						{
							mask = probe;
							shift = probeShift;
						}
						probe <<= 7;
						probeShift += 7;
					}
					while (mask != 127u)
					{
						// Shifting the four-bit top mask right gives only part of the next group,
						// so the full seven-bit mask for bits 21 to 27 is restored here.
						if (mask == 31457280u)
						{
							mask = 266338304u;
						}
						// Every group except the last carries the continuation bit 0x80, so 840
						// emits 86 and then 48.
						encoded.Write((long)((value & mask) >> shift | 128u));
						mask >>= 7;
						shift -= 7;
					}
					encoded.Write((long)(value & mask));
				}
			}
			byte[] bytes = encoded.ToArray();
			try
			{
				WriteHeader(this.output, tag, bytes.Length);
				this.output.Write(bytes);
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
		}

		/// <summary>
		/// Embeds another stream's output, wrapped in a definite-length header when that stream has
		/// a tagNumber, or as raw bytes when it has none.
		/// </summary>
		internal void WriteNestedStream(BerStream other)
		{
			try
			{
				if (other.tagNumber != 0)
				{
					WriteHeader(this.output, other.tagNumber, (int)other.output.GetLength());
				}
				this.output.Write(other.output.ToArray());
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
		}

		private static void WriteHeader(StreamAdapter2 stream, int tag, int length)
		{
			stream.Write(tag);
			BerStream.WriteLength(stream, length);
		}

		private static void WriteIndefiniteHeader(StreamAdapter2 stream, int tag)
		{
			stream.Write(tag);
			stream.Write(128);
		}

		/// <summary>
		/// Lengths below 128 use one byte; longer ones write 0x80 plus the count of significant
		/// bytes, then those bytes big-endian, so 300 becomes 82 01 2C.
		/// </summary>
		private static void WriteLength(StreamAdapter2 stream, int length)
		{
			if (length < 128)
			{
				stream.Write(length);
				return;
			}
			int count = 0;
			for (int i = 0; i < 4; i++)
			{
				if (length >> 8 * i != 0)
				{
					count = i + 1;
				}
			}
			stream.Write(count | 128);
			for (int i = count; i > 0; i--)
			{
				stream.Write((long)(uint)(length >> 8 * i - 8 & ByteMask));
			}
		}

		internal bool GetIsFinal()
		{
			bool result = this.IsFinal;
			return result;
		}

		internal int GetWrittenCount()
		{
			int result = this.WrittenCount;
			return result;
		}

		internal void SetIsFinal(bool isFinal)
		{
			this.IsFinal = isFinal;
		}

		internal bool GetNeedsPadding()
		{
			bool result = this.NeedsPadding;
			return result;
		}

		internal void SetNeedsPadding(bool needsPadding)
		{
			this.NeedsPadding = needsPadding;
		}

		/// <summary>
		/// With a tagNumber, the output is wrapped: in a definite header if IsFinal, otherwise in
		/// the tag and 0x80, with two trailing zero bytes only when NeedsPadding is set.
		/// WrittenCount grows by two in the indefinite case without padding; without a tagNumber
		/// the output is returned as is.
		/// </summary>
		internal byte[] FinalizeEncoding()
		{
			byte[] result;
			if (this.tagNumber != 0)
			{
				StreamBuffer encoded = new StreamBuffer();
				try
				{
					if (this.IsFinal)
					{
						BerStream.WriteHeader(encoded, this.tagNumber, (int)this.output.GetLength());
					}
					else
					{
						BerStream.WriteIndefiniteHeader(encoded, this.tagNumber);
						if (!this.NeedsPadding)
						{
							this.WrittenCount += 2;
						}
					}
					encoded.Write(this.output.ToArray());
					if (!this.IsFinal && this.NeedsPadding)
					{
						encoded.Write(new byte[2]);
					}
					result = encoded.ToArray();
				}
				catch (IOException ex)
				{
					throw new ArchiveException(ex);
				}
			}
			else
			{
				result = this.output.ToArray();
			}
			return result;
		}

		/// <summary>
		/// Raw output without any wrapping header.
		/// </summary>
		internal byte[] GetEncodedBytes()
		{
			byte[] result = this.output.ToArray();
			return result;
		}
	}
}
