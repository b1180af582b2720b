using System;

namespace shared30l
{
	/// <summary>
	/// An encoder/decoder for the Basic Encoding Rules (BER).
	/// This class serves as a coding basis for ASN.1 structures.
	/// </summary>
	internal sealed class AsnStream
	{
		/// <summary>encoding error
		/// </summary>
		public const int EncodingErrorCode = 445;
		/// <summary>decoding error
		/// </summary>
		public const int DecodingErrorCode = 446;
		/// <summary>no more data
		/// </summary>
		public const int EndOfDataCode = 447;
		/// <summary>unsupported version
		/// </summary>
		public const int UnsupportedVersionCode = 305;
		/// <summary>
		/// Universal tags as defined in ITU-T Rec.X.680 (07/2002) Ch.8.2.2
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
		/// <summary> Universal type</summary>
		public const int UniversalClass = 0;
		/// <summary>Application type</summary>
		public const int ApplicationClass = 64;
		/// <summary>context-specific type</summary>
		public const int ContextSpecificClass = 128;
		/// <summary>private type</summary>
		public const int PrivateClass = 192;
		/// <summary> primitive type
		/// </summary>
		public const int PrimitiveFlag = 0;
		/// <summary>constructed type
		/// </summary>
		public const int ConstructedFlag = 32;
		/// <summary>flag the length octet to be long form</summary>
		public const int LongFormFlag = 128;
		public const int TagEscape = 30;
		/// <summary> Mask to extract the tag number</summary>
		public const int TagNumberMask = 31;
		/// <summary> The highest bit of an octet</summary>
		public const int HighBit = 128;
		internal const int NoValue = -1;
		/// <summary> A mask to get a byte
		/// </summary>
		internal const int ByteMask = 255;
		/// <summary>maximum number of content octets of an int
		/// </summary>
		private const int MaxIntegerOctets = 4;
		/// <summary>number of octets of an IP address
		/// </summary>
		private const int IpAddressOctets = 4;
		/// <summary>number of content octets of a long
		/// </summary>
		private const int MaxLongOctets = 8;
		/// <summary>BER encoded byte array
		/// </summary>
		protected internal byte[] Buffer = CryptoProviderBase.emptyBytes;
		/// <summary>read position of current message
		/// </summary>
		protected internal int Position = 0;
		/// <summary>start of data of current object
		/// </summary>
		private int objectStart = 0;
		/// <summary>number of objects already skipped
		/// </summary>
		private int seekIndex = 0;
		/// <summary>total length of message
		/// </summary>
		protected internal int Limit = 0;
		/// <summary>identifier octet of the current object
		/// </summary>
		protected internal int Header = 0;
		/// <summary>stored length of contents
		/// </summary>
		protected internal int ContentLength = 0;
		/// <summary> indicates if length is indefinite form - if true it is</summary>
		protected internal bool IsIndefinite = false;
		/// <summary> indicates if the enclosing length is indefinite form - if true it is</summary>
		protected internal bool IsParentIndefinite = false;
		/// <summary>indicates if the end-of-contents octets were read - if true they were</summary>
		protected internal bool IsEndOfContents = false;
		/// <summary>tag of the BER
		/// </summary>
		private int tag = 0;
		/// <summary>needed for encoding
		/// </summary>
		private MemoryBuffer encoder = null;
		/// <summary> The enclosing message used for decoding
		/// </summary>
		protected internal AsnStream Parent = null;
		/// <summary> A stream for decoding</summary>
		protected internal ByteStream Source = null;
		/// <summary> Another stream for decoding</summary>
		protected internal ByteStream SecondarySource = null;
		/// <summary>Encodes lengths in definite form.
		/// </summary>
		internal bool definiteMode = true;
		/// <summary>Appends end-of-contents octets to indefinite-length encodings.
		/// </summary>
		internal bool IsNullTerminated = false;
		/// <summary>contains the size of the message to be sent
		/// </summary>
		internal int BytesWritten = 0;

		/// <summary> Constructs a BER according to the data specified. The parameters
		/// specified will only be assigned.
		///
		/// </summary>
		/// <param name="contents">contents of the BER
		/// </param>
		/// <param name="type">type of the BER
		/// </param>
		/// <param name="parent">a prototype for getting values to be assigned
		/// </param>
		internal AsnStream(byte[] contents, int type, AsnStream parent)
		{
			Buffer = contents;
			this.tag = type;
			IsParentIndefinite = parent.IsIndefinite;
			this.Limit = contents.Length;
			Parent = parent;
		}
		internal AsnStream(byte[] contents, int type)
		{
			Buffer = contents;
			this.tag = type;
			this.Limit = contents.Length;
		}
		internal AsnStream(byte[] contents)
		{
			Buffer = contents;
			this.Limit = contents.Length;
		}
		internal AsnStream(ByteStream source, int type, AsnStream parent)
		{
			Source = source;
			this.tag = type;
			IsParentIndefinite = parent.IsIndefinite;
			Parent = parent;
			this.Limit = parent.Limit;
		}
		internal AsnStream(ByteStream source, ByteStream secondarySource, int type, AsnStream parent)
		{
			Source = source;
			this.tag = type;
			IsParentIndefinite = parent.IsIndefinite;
			Parent = parent;
			SecondarySource = secondarySource;
			this.Limit = parent.Limit;
		}
		internal AsnStream(ByteStream source, int type)
		{
			Source = source;
			this.tag = type;
			this.Limit = source.Available();
		}
		internal AsnStream(ByteStream source)
		{
			Source = source;
			this.Limit = source.Available();
		}
		internal AsnStream(ByteStream source, ByteStream secondarySource)
		{
			Source = source;
			SecondarySource = secondarySource;
			this.Limit = source.Available();
		}
		/// <summary> Reinitializes the current BER to an empty state.
		/// </summary>
		internal void Reset()
		{
			encoder = new MemoryBuffer();
			Buffer = CryptoProviderBase.emptyBytes;
			this.tag = 0;
			Parent = null;
			Source = null;
			SecondarySource = null;
			this.Position = 0;
			this.objectStart = 0;
			this.seekIndex = 0;
			this.Limit = 0;
			this.Header = 0;
			this.ContentLength = 0;
		}
		/// <summary> Returns the type of the BER as an int.
		///
		/// </summary>
		/// <returns> type of the BER
		/// </returns>
		internal int GetTag()
		{
			return this.tag;
		}
		/// <summary> Returns the identifier octet read last.
		///
		/// </summary>
		/// <returns> identifier octet of the current object
		/// </returns>
		internal int GetHeader()
		{
			return this.Header;
		}
		/// <summary> Returns whether current BER consists of an inputstream.
		///
		/// </summary>
		/// <returns> inputstream?
		/// </returns>
		internal bool HasSource()
		{
			return Source != null;
		}
		/// <summary> Returns whether current BER has a second stream.
		///
		/// </summary>
		/// <returns> second stream?
		/// </returns>
		internal bool HasSecondarySource()
		{
			return SecondarySource != null;
		}
		/// <summary> Returns the stream of the BER if any.
		///
		/// </summary>
		/// <returns> stream of BER
		/// </returns>
		internal ByteStream GetSource()
		{
			return Source;
		}
		/// <summary> Sets an inputstream to be associated with the BER object.
		///
		/// </summary>
		/// <param name="stream">the inputstream to be associated with the BER
		///
		/// </param>
		internal void SetSource(ByteStream stream)
		{
			Source = stream;
			this.Limit = stream.Available();
		}
		/// <summary> Returns the second stream of the object if available.
		///
		/// </summary>
		/// <returns> second stream
		///
		/// </returns>
		internal ByteStream GetSecondarySource()
		{
			return SecondarySource;
		}
		/// <summary> Sets a second stream to be associated with the BER object.
		///
		/// </summary>
		/// <param name="stream">the second stream
		/// </param>
		internal void SetSecondarySource(ByteStream stream)
		{
			SecondarySource = stream;
		}
		/// <summary> Appends bytes to the buffer used for decoding.
		///
		/// </summary>
		internal void AppendBuffer(byte[] data)
		{
			byte[] previous;
			if (data == null)
			{
				data = new byte[0];
			}
			previous = Buffer;
			// Limit grows by the appended length; a null argument appends nothing.
			this.Limit += data.Length;
			Buffer = new byte[this.Limit];
			BufferCopier.Copy(previous, 0, Buffer, 0, previous.Length);
			BufferCopier.Copy(data, 0, Buffer, previous.Length, data.Length);
		}
		/// <summary>Indicates if there are no more data in current BER used for decoding.
		///
		/// </summary>
		/// <returns> no more data available?
		///
		/// </returns>
		internal bool IsAtEnd()
		{
			return !HasMoreData();
		}
		/// <summary> Indicates if there are more data in current BER used for constructed
		/// decoding.
		///
		/// </summary>
		/// <returns> more data available?
		/// </returns>
		protected internal bool HasMoreData()
		{
			// Reading ahead must not move the cursor, so position, length and header are saved and
			// restored after the probe.
			int savedPosition = this.Position;
			int savedLength = this.ContentLength;
			int savedHeader = this.Header;
			bool result;
			try
			{
				// Buffer-backed streams end at Limit; stream-backed ones probe by reading a
				// header.
				if (Source == null && this.Position >= this.Limit)
				{
					result = false;
				}
				else
				{
					ReadHeader();
					if (IsEndOfContents)
					{
						result = false;
					}
					else if (IsParentIndefinite)
					{
						result = true;
					}
					else if (Source == null)
					{
						// True when the announced contents end inside the buffer, e.g. Position
						// 10, length 5 needs a buffer of at least 15.
						result = this.Position + this.ContentLength - 1 < Buffer.Length;
					}
					else
					{
						result = this.Position + this.ContentLength - 1 < this.Limit;
					}
					if (Source != null)
					{
						try
						{
							Source.SeekRelative(savedPosition - this.Position);
						}
						catch (System.Exception e)
						{
							throw new ServiceException(e);
						}
					}
				}
			}
			catch (ServiceException e)
			{
				// Running out of data while probing means no more objects; other decoding errors
				// still propagate.
				if (e.GetErrorCode() == EndOfDataCode)
				{
					result = false;
				}
				else
				{
					throw e;
				}
			}
			this.Position = savedPosition;
			this.ContentLength = savedLength;
			this.Header = savedHeader;
			return result;
		}
		/// <summary> Removes all bytes already gone through. Should only be used for
		/// InputStreams and Sockets.
		///
		/// </summary>
		internal void DiscardConsumed()
		{
			// Drops the consumed octets so that Position 0 becomes the first unread octet.
			this.Limit -= this.Position;
			byte[] previous = Buffer;
			Buffer = new byte[this.Limit];
			BufferCopier.Copy(previous, this.Position, Buffer, 0, this.Limit);
			this.Position = 0;
		}
		/// <summary> Keeps only the contents of the current object. New position
		/// will then point to 0.
		///
		/// </summary>
		internal void TrimToContent()
		{
			ReadHeader();
			byte[] content;
			if (this.Position + this.ContentLength > Buffer.Length)
			{
				throw new ServiceException(EndOfDataCode, "No more data.");
			}
			content = new byte[this.ContentLength];
			BufferCopier.Copy(Buffer, this.Position, content, 0, this.ContentLength);
			Buffer = content;
			this.Limit = this.ContentLength;
			// After trimming, the skip cursor restarts at the start of the new contents.
			this.Position = this.objectStart = this.seekIndex = 0;
		}
		/// <summary> Transforms array of integers to a dotted notation string.
		///
		/// </summary>
		/// <param name="values">the value to be transformed
		///
		/// </param>
		/// <returns> string in dotted notation
		///
		/// </returns>
		internal static string OidToString(int[] values)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			int count = values.Length;
			for (int index = 0; index < count; index++)
			{
				// Each id is printed as unsigned 32-bit, so negative ints show as large values.
				Attribute.AppendNumber(text, 4294967295L & values[index], 558, 565);
				if (index < count - 1)
				{
					AttributeMap.AppendChar(text, '.', 459, 432);
				}
			}
			return text.ToString();
		}
		/// <summary> Extracts rest of BER from current position out of buffer.
		///
		/// </summary>
		/// <returns> rest of BER starting at current position from buffer
		///
		/// </returns>
		internal AsnStream TryReadSubStream()
		{
			return HasMoreData() ? new AsnStream(ReadContentBytes(), this.Header) : null;
		}
		/// <summary> Extracts complete BER from buffer.
		///
		/// </summary>
		/// <returns> complete BER from buffer.
		///
		/// </returns>
		internal AsnStream GetSubStream()
		{
			return new AsnStream(ReadContentBytes(), this.Header);
		}
		/// <summary>
		/// Extracts complete constructed BER from buffer.
		/// </summary>
		/// <param name="index"> the number of objects to skip
		/// </param>
		/// <returns> complete BER from buffer with correct identifier.</returns>
		internal AsnStream ReadSubStream(int index)
		{
			return new AsnStream(ReadBytes(index), this.Header);
		}
		/// <summary> Extracts the next BER from current position out of buffer.
		///
		/// </summary>
		/// <param name="index">the number of objects to skip
		///
		/// </param>
		/// <returns> BER if available
		///
		/// </returns>
		internal AsnStream ReadOptionalSubStream(int index)
		{
			SkipBytes(index);
			AsnStream result;
			if (Source != null || this.Position < Buffer.Length)
			{
				result = new AsnStream(ReadContentBytes(), this.Header);
			}
			else
			{
				result = null;
			}
			return result;
		}
		/// <summary> Extracts the next BER from a certain position out of buffer and
		/// interprets this BER as an int.
		///
		/// </summary>
		/// <param name="index">the number of objects to skip
		///
		/// </param>
		/// <returns> value of the BER
		///
		/// </returns>
		internal int ReadSkippedInt(int index)
		{
			SkipBytes(index);
			return this.ReadInt();
		}
		/// <summary> Tries to read out an int from the current position.
		///
		/// </summary>
		/// <returns> value of the int
		///
		/// </returns>
		internal int ReadInt()
		{
			ReadHeader();
			// Four content octets is the most an int can hold.
			if (this.ContentLength > 4)
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			// Starting from -1 when the first content octet has its high bit set sign-extends the
			// value, so FF decodes to -1 and 00 FF to 255.
			int value = (PeekByte() & AsnStream.LongFormFlag) != 0 ? -1 : 0;
			for (int index = 0; index < this.ContentLength; index++)
			{
				value = value << 8 | ReadByte();
			}
			return value;
		}
		/// <summary> Extracts the next BER from a certain position out of buffer and
		/// interprets this BER as an unsigned int.
		///
		/// </summary>
		/// <param name="index"> the number of objects to skip
		///
		/// </param>
		/// <returns> value of the long
		///
		/// </returns>
		internal long ReadUnsignedInt(int index)
		{
			SkipBytes(index);
			ReadHeader();
			int first = PeekByte();
			// Five octets are allowed only with a leading zero octet that keeps a value with the
			// high bit set positive, e.g. 00 FF FF FF FF gives 4294967295.
			if (!(this.ContentLength <= 5 && (this.ContentLength != 5 || first == 0)))
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			int value = (first & AsnStream.LongFormFlag) != 0 ? -1 : 0;
			for (int position = 0; position < this.ContentLength; position++)
			{
				value = value << 8 | ReadByte();
			}
			// Masking to 32 bits returns the unsigned reading of the accumulated int.
			return value & 4294967295L;
		}
		/// <summary> Extracts the next BER from a certain position out of buffer and
		/// interprets this BER as a long.
		///
		/// </summary>
		/// <param name="index">the number of objects to skip
		///
		/// </param>
		/// <returns> value of the BER
		///
		/// </returns>
		internal long ReadLong(int index)
		{
			SkipBytes(index);
			ReadHeader();
			int first = PeekByte();
			// Same rule as for unsigned ints: nine octets only when the first is a zero padding
			// octet.
			if (!(this.ContentLength <= 9 && (this.ContentLength != 9 || first == 0)))
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			long value = (first & AsnStream.LongFormFlag) != 0 ? -1L : 0L;
			for (int position = 0; position < this.ContentLength; position++)
			{
				value = value << 8 | ReadByte();
			}
			return value;
		}
		/// <summary>
		/// Extracts the next BER returning the fetched bytes from a certain position out of buffer.
		/// </summary>
		/// <param name="index"> the number of objects to skip</param>
		/// <returns> value of the BER</returns>
		internal byte[] ReadBytes(int index)
		{
			SkipBytes(index);
			return ReadContentBytes();
		}
		/// <summary>
		/// Creates a BER reading the constructed object at the current position.
		/// </summary>
		/// <returns> BER from the current position.</returns>
		protected internal AsnStream Duplicate()
		{
			ReadHeader();
			AsnStream copy;
			if (Source == null)
			{
				copy = new AsnStream(Buffer, this.Header, this);
			}
			else
			{
				copy = new AsnStream(Source, SecondarySource, this.Header, this);
			}
			// The copy continues from the contents of the current object; for definite length its
			// Limit stops at the end of those contents.
			copy.Position = this.Position;
			if (!IsIndefinite)
			{
				copy.Limit = this.Position + this.ContentLength;
			}
			return copy;
		}
		/// <summary> Reads the end of the current object.
		///
		/// </summary>
		/// <exception cref="ServiceException">if message not readable
		///
		/// </exception>
		protected internal void ReadEndOfContents()
		{
			if (!this.IsAtEnd())
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			// Only an enclosing indefinite-length object is closed by two zero octets.
			if (IsParentIndefinite)
			{
				// skip the two zero octets of the end-of-contents marker
				this.Position += 2;
				if (Source != null)
				{
					try
					{
						this.ReadSourceByte();
						this.ReadSourceByte();
					}
					catch (System.Exception e)
					{
						throw new ServiceException(e);
					}
				}
			}
			if (Parent != null)
			{
				// Hands the advanced position back so the enclosing reader resumes after this
				// object.
				Parent.Position = this.Position;
			}
		}
		protected internal int ReadSourceByte()
		{
			try
			{
				return Source.ReadByte();
			}
			catch (System.Exception e)
			{
				throw new ServiceException(e);
			}
		}
		/// <summary> Extracts the contents of a BER encoding skipping the identifier and
		/// length octets from current position.
		///
		/// </summary>
		/// <returns> BER contents starting on first differing byte
		///
		/// </returns>
		/// <exception cref="ServiceException">if message is not readable
		///
		/// </exception>
		internal byte[] ReadContentBytes()
		{
			ReadHeader();
			if (!IsIndefinite)
			{
				if (this.Position + this.ContentLength > (Source != null ? this.Limit : Buffer.Length))
				{
					throw new ServiceException(EndOfDataCode, "No more data.");
				}
				byte[] content = new byte[this.ContentLength];
				if (Source != null)
				{
					for (int index = 0; index < this.ContentLength; index++)
					{
						try
						{
							content[index] = (byte) this.ReadSourceByte();
						}
						catch (System.Exception e)
						{
							throw new ServiceException(e);
						}
					}
				}
				else
				{
					BufferCopier.Copy(Buffer, this.Position, content, 0, this.ContentLength);
				}
				this.Position += this.ContentLength;
				return content;
			}
			// Indefinite length is valid only for constructed encodings; a primitive one is
			// rejected.
			if ((this.Header & AsnStream.ConstructedFlag) == 0)
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			// step back over the identifier and length octets
			this.Position -= 2;
			if (Source != null)
			{
				try
				{
					Source.SeekRelative(-2L);
				}
				catch (System.Exception e)
				{
					throw new ServiceException(e);
				}
			}
			// The segments inside the indefinite form are concatenated in order until the
			// end-of-contents marker.
			AsnStream inner = Duplicate();
			ByteBuffer collected = new ByteBuffer();
			while (!inner.IsAtEnd())
			{
				collected.AppendBytes(inner.ReadContentBytes());
			}
			// Consuming the end-of-contents marker also moves this stream's position past the
			// whole object.
			inner.ReadEndOfContents();
			return collected.ToArray();
		}
		/// <summary> Extracts the next IPAddress from a certain position in this buffer as a string.
		///
		/// </summary>
		/// <returns> value as IP address as string
		///
		/// </returns>
		internal string ReadIpAddress()
		{
			byte[] octets = ReadContentBytes();
			if (octets.Length != 4)
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			object[] parts = new object[] { octets[0] & AsnStream.ByteMask, ".", octets[1] & AsnStream.ByteMask, ".", octets[2] & AsnStream.ByteMask, ".", octets[3] & AsnStream.ByteMask };
			return ObjectConcatenator.ConcatObjects(parts, 933, 979);
		}
		/// <summary> Extracts the next IPAddres from a certain position in this buffer as a string.
		///
		/// </summary>
		/// <param name="index">the number of objects to skip
		///
		/// </param>
		/// <returns> value as IP address as string
		///
		/// </returns>
		internal string ReadIpAddressOfLength(int index)
		{
			byte[] octets = ReadBytes(index);
			if (octets.Length != 4)
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			object[] parts = new object[] { octets[0] & AsnStream.ByteMask, ".", octets[1] & AsnStream.ByteMask, ".", octets[2] & AsnStream.ByteMask, ".", octets[3] & AsnStream.ByteMask };
			return ObjectConcatenator.ConcatObjects(parts, 647, 753);
		}
		/// <summary> Extracts the next bitstring from a certain position in this buffer.
		/// The first octet holds the number of unused bits.
		///
		/// </summary>
		/// <returns> value of the bitstring
		///
		/// </returns>
		internal byte[] ReadBitString()
		{
			byte[] content = ReadContentBytes();
			// First octet counts unused trailing bits and must be 0 to 7; an empty bit string is
			// rejected.
			if (this.ContentLength == 0 || content[0] > 7)
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			return content;
		}
		/// <summary> Extracts the next dotted notation string from a certain position in
		/// this buffer as an int[].
		///
		/// </summary>
		/// <returns> value as dotted notation int[]
		///
		/// </returns>
		internal int[] ReadOidOfLength(int index)
		{
			SkipBytes(index);
			return ReadOid();
		}
		/// <summary> Extracts the next dotted notation string from a certain position in
		/// this buffer as a dotted string
		///
		/// </summary>
		/// <returns> value as dotted notation string
		/// </returns>
		internal string ReadOidString()
		{
			return OidToString(ReadOid());
		}
		/// <summary> Fetch BER as dotted notation. Needed for instance for OID.
		///
		/// </summary>
		/// <returns>  value as dotted notation int[]
		///
		/// </returns>
		internal int[] ReadOid()
		{
			int value;
			int count = 1;
			// At most 255 entries; index 0 is left free for splitting the first subidentifier.
			int[] ids = new int[AsnStream.ByteMask];
			ReadHeader();
			if (this.ContentLength == 0)
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding.");
			}
			int remaining = this.ContentLength;
			while (remaining > 0)
			{
				value = 0;
				int octet;
				do
				{
					octet = ReadByte();
					// Refuses a further 7-bit shift once the top seven bits are in use, so the
					// value stays within 32 bits.
					if ((value & 0xFE000000L) != 0L)
					{
						throw new ServiceException(DecodingErrorCode, "Error decoding: subidentifier too loong.");
					}
					// Seven payload bits per octet, high bit set on all but the last, e.g. 86 48
					// gives 6*128+72 = 840.
					value = (value << 7) + (octet & ~ AsnStream.LongFormFlag);
					remaining--;
				}
				while ((octet & AsnStream.LongFormFlag) != 0);
				if (count == AsnStream.ByteMask)
				{
					throw new ServiceException(DecodingErrorCode, AsyncResult.ConcatValues("Error decoding: MaxObjID value (", (object) AsnStream.ByteMask, ") has been reached.", 1014, 989));
				}
				ids[count++] = value;
			}
			int[] result = new int[count];
			BufferCopier.Copy(ids, 0, result, 0, count);
			// The first subidentifier packs two arcs as 40*X+Y, e.g. 43 gives 1.3.
			value = result[1];
			result[0] = (value >= 80) ? 2 : value / 40;
			result[1] = (value >= 80) ? value - 80 : value % 40;
			return result;
		}
		/// <summary> Extracts the next rel obj id dotted notation string from a certain position in this buffer.
		///
		/// </summary>
		/// <param name="index">the number of objects to skip
		///
		/// </param>
		/// <returns> value as dotted notation string
		///
		/// </returns>
		internal string ReadOidStringOfLength(int index)
		{
			return OidToString(ReadOidOfLength(index));
		}
		/// <summary> Fetches a placeholder for NULL.
		/// </summary>
		internal void ReadNull()
		{
			ReadHeader();
			if (this.ContentLength != 0)
			{
				throw new ServiceException(DecodingErrorCode, "Error decoding: malformed NULL.");
			}
		}
		/// <summary> Skips objects and returns the next byte without consuming it.
		///
		/// </summary>
		/// <param name="index">the number of objects to skip
		///
		/// </param>
		/// <returns> next byte as int
		///
		/// </returns>
		internal int ReadRawIntOfLength(int index)
		{
			SkipBytes(index);
			return PeekByte();
		}
		/// <summary> Fetches the next byte as an int from a certain position or -1 if
		/// there is an error.
		///
		/// </summary>
		/// <returns> one element as int or -1 if an error happened
		///
		/// </returns>
		internal int TryReadRawInt()
		{
			try
			{
				return PeekByte();
			}
			catch (ServiceException)
			{
				return -1;
			}
		}
		/// <summary> Extracts datatype and length of the length field out of current position.
		/// The number of length bytes is also considered.
		///
		/// </summary>
		/// <exception cref="ServiceException">if message is corrupted
		///
		/// </exception>
		internal void ReadHeader()
		{
			this.Header = ReadByte();
			// Tag number 31 in the low five bits marks the multi-octet tag form, which is not
			// supported here.
			if ((this.Header & AsnStream.TagNumberMask) == AsnStream.TagNumberMask)
			{
				throw new ServiceException(UnsupportedVersionCode, "Unsupported version.");
			}
			ReadLength();
		}
		/// <summary> Extracts the length of contents from a certain position in this buffer.
		/// </summary>
		/// <exception cref="ServiceException">if message is corrupted
		///
		/// </exception>
		internal void ReadLength()
		{
			// Consumes one octet; a zero identifier and zero length, ignoring the constructed bit,
			// is read as the end-of-contents marker and leaves ContentLength unchanged.
			int length = ReadByte();
			IsEndOfContents = (this.Header & ~ AsnStream.ConstructedFlag) == 0 && (length & ~ AsnStream.ConstructedFlag) == 0;
			if (IsEndOfContents)
			{
				return ;
			}
			if ((length & AsnStream.LongFormFlag) > 0)
			{
				// Low seven bits count the length octets that follow; zero means indefinite
				// length, so ContentLength keeps its previous value.
				length = (byte) (length & (~ AsnStream.LongFormFlag));
				IsIndefinite = length == 0;
				if (IsIndefinite)
				{
					return ;
				}
				// More than four length octets cannot fit an int and are rejected.
				if (length > 4)
				{
					throw new ServiceException(DecodingErrorCode, "Error decoding.");
				}
				this.ContentLength = 0;
				for (int index = 0; index < length; index++)
				{
					// Length octets are big-endian, e.g. 82 01 F4 gives 0x01F4 = 500.
					this.ContentLength = this.ContentLength << 8 | ReadByte();
				}
			}
			else
			{
				IsIndefinite = false;
				this.ContentLength = length;
			}
		}
		/// <summary> Returns the next element as an int without consuming it.
		///
		/// </summary>
		/// <returns> one element as int
		///
		/// </returns>
		/// <exception cref="ServiceException">if message is corrupted
		///
		/// </exception>
		protected internal int PeekByte()
		{
			int value;
			if (Source != null)
			{
				try
				{
					// Peeks on a stream by reading one octet and seeking back one.
					int octet = this.ReadSourceByte() & AsnStream.ByteMask;
					Source.SeekRelative(-1L);
					value = octet;
				}
				catch (System.Exception)
				{
					try
					{
						value = this.ReadSourceByte() & AsnStream.ByteMask;
					}
					catch (System.Exception)
					{
						throw new ServiceException(EndOfDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (this.Position >= this.Limit)
				{
					throw new ServiceException(EndOfDataCode, "No more data.");
				}
				value = Buffer[this.Position] & AsnStream.ByteMask;
			}
			return value;
		}
		/// <summary> Returns the current position.
		///
		/// </summary>
		/// <returns> the current position as int
		///
		/// </returns>
		internal int GetPosition()
		{
			return this.Position;
		}
		/// <summary> Extracts the next element as an int from a certain position.
		///
		/// </summary>
		/// <returns> one element as int
		///
		/// </returns>
		/// <exception cref="ServiceException">if message is corrupted
		///
		/// </exception>
		internal int ReadByte()
		{
			int value;
			if (Source != null)
			{
				try
				{
					// Position counts consumed octets for stream sources too, so limit checks work
					// for both kinds of input.
					this.Position++;
					value = this.ReadSourceByte() & AsnStream.ByteMask;
				}
				catch (System.Exception)
				{
					try
					{
						value = this.ReadSourceByte() & AsnStream.ByteMask;
					}
					catch (System.Exception)
					{
						throw new ServiceException(EndOfDataCode, "No more data.");
					}
				}
			}
			else
			{
				if (this.Position >= this.Limit)
				{
					throw new ServiceException(EndOfDataCode, "No more data.");
				}
				value = Buffer[this.Position++] & AsnStream.ByteMask;
			}
			return value;
		}
		/// <summary> Seeks a specific element.
		///
		/// </summary>
		/// <param name="count">number of offsets from the current position
		///
		/// </param>
		/// <exception cref="ServiceException">if being out of range
		/// </exception>
		internal void SkipBytes(int count)
		{
			if (Source != null)
			{
				try
				{
					Source.SeekRelative(count);
				}
				catch (System.Exception e)
				{
					throw new ServiceException(e);
				}
				this.Position += count;
			}
			else
			{
				// Skipping counts whole objects from the start of the buffer; going back to a
				// lower count restarts from the beginning.
				if (count < this.seekIndex)
				{
					this.seekIndex = this.objectStart = 0;
				}
				this.Position = this.objectStart;
				while (this.seekIndex < count)
				{
					ReadHeader();
					// Jumps over the contents, so only definite-length objects can be skipped this
					// way.
					this.Position += this.ContentLength;
					this.seekIndex++;
				}
				// Remembers where the last skip ended so a later larger count resumes from here.
				this.objectStart = this.Position;
			}
		}
		/// <summary>Constructs an empty BER for encoding.
		/// </summary>
		internal AsnStream()
		{
			encoder = new MemoryBuffer();
		}
		internal static int[] ParseOid(string text)
		{
			int[] ids = new int[AsnStream.ByteMask];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = StringChecks.GetLength(text, AsnStream.TagNumberMask, 124);
			while (end < length)
			{
				start = end;
				while (start < length && !ColumnInfo.IsIdentifierChar(Asn1Object.GetCharAt(text, start, 699, 695), 503, 425))
				{
					start++;
				}
				end = start;
				while (end < length && ColumnInfo.IsIdentifierChar(Asn1Object.GetCharAt(text, end, 37, 41), 78, AsnStream.TagSequence))
				{
					end++;
				}
				if (start != end)
				{
					// Each run of identifier characters becomes one arc; anything else in between
					// acts as a separator.
					ids[count++] = (int) DsaAlgorithm.ParseAsLong(AttributeNameMatcher.Substring(text, start, end), 398, 468);
				}
			}
			int[] result = new int[count];
			BufferCopier.Copy(ids, 0, result, 0, count);
			return result;
		}
		internal void SetTag(int type)
		{
			this.tag = type;
		}
		internal void WriteRaw(byte[] data, bool definite, int count, bool nullTerminated)
		{
			try
			{
				// Once definite mode is switched off it stays off, and the null-terminated setting
				// is fixed by that first switch.
				if (definiteMode)
				{
					definiteMode = definite;
					IsNullTerminated = nullTerminated;
				}
				encoder.WriteBytes(data);
				// The count passed in is added as given and is not taken from the data length.
				this.BytesWritten += count;
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
		}
		internal void WriteOctetString(byte[] data)
		{
			this.WriteRawBytes(data, 4);
		}
		internal void WriteInteger(int value)
		{
			this.WriteIntegerValue(value, 2);
		}
		internal void WriteIntegerCompact(int value)
		{
			WriteLengthedInteger(value, 2);
		}
		internal void WriteLongInteger(long value)
		{
			WriteLongValue(value, 2);
		}
		internal void WriteBoolean(bool value, int type)
		{
			try
			{
				WriteTagAndLength((ByteStream) encoder, type, 1);
				// True is written as the octet FF and false as 00.
				encoder.WriteInt(value ? AsnStream.ByteMask : 0);
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
		}
		internal void WriteBooleanDefault(bool value)
		{
			this.WriteBoolean(value, 1);
		}
		internal void WriteIntegerTagged(int value, int type)
		{
			this.WriteIntegerValue(value, type);
		}
		internal void WriteEnumerated(int value)
		{
			WriteLengthedInteger(value, AsnStream.TagEnumerated);
		}
		internal void WriteBytesTagged(byte[] data, int type)
		{
			this.WriteRawBytes(data, type);
		}
		internal void WriteOctets(byte[] data)
		{
			this.WriteRawBytes(data, 4);
		}
		internal void WriteIpAddressOctets(string address)
		{
			this.WriteIpAddress(address, 4);
		}
		internal void WriteNullValue()
		{
			// Writes the identifier and a zero length with no contents.
			WriteLengthPrefix(5);
		}
		internal void WriteObjectIdentifierTagged(string oid, int type)
		{
			// The type argument is written as the tag of the encoded object identifier.
			WriteOid(ParseOid(oid), type);
		}
		internal void WriteObjectIdentifier(string oid)
		{
			WriteOid(ParseOid(oid), 6);
		}
		internal void SetSequenceTag()
		{
			// 48 is SEQUENCE with the constructed bit set; 49 below is SET the same way.
			this.tag = 48;
		}
		internal void SetSetTag()
		{
			this.tag = 49;
		}
		internal void WriteIntegerValue(int value, int type)
		{
			// While the top nine bits are all zero or all one, the leading octet only repeats the
			// sign and can be dropped, e.g. 127 needs one octet and 128 needs two.
			uint mask = 0xFF800000;
			int octets = AsnStream.MaxIntegerOctets;
			// drop leading octets that only repeat the sign bit
			while (((value & (long) mask) == 0L || (value & (long) mask) == mask) && octets > 1)
			{
				octets--;
				// Shifting left keeps the next significant octet in the top byte for the output
				// loop.
				value <<= 8;
			}
			try
			{
				WriteTagAndLength((ByteStream) encoder, type, octets);
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
			mask = 0xFF000000;
			while (octets > 0)
			{
				encoder.WriteInt((byte) ((value & mask) >> 24));
				value <<= 8;
				octets--;
			}
		}
		internal void WriteLengthedInteger(int value, int type)
		{
			bool extraOctet = false;
			int octets = AsnStream.MaxIntegerOctets;
			// Check if first byte fulfills rules:
			// a set high bit needs a leading zero octet
			uint mask = 0xFF000000;
			// A value whose top octet has the high bit set gets a leading zero octet so it is read
			// back as positive.
			if (((value & (int) mask) >> 24 & AsnStream.LongFormFlag) != 0)
			{
				extraOctet = true;
				octets++;
			}
			// calculate length of contents
			mask = 0xFF800000;
			// Trims only zero leading octets, so negative values always keep four content octets.
			while ((value & (long) mask) == 0L && octets > 1)
			{
				octets--;
				value <<= 8;
			}
			try
			{
				// Entry tag
				WriteTagAndLength((ByteStream) encoder, type, octets);
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
			// add extra octet if necessary
			if (extraOctet)
			{
				encoder.WriteInt(0);
				octets--;
			}
			//Append content octet(s)
			mask = 0xFF000000;
			while (octets > 0)
			{
				encoder.WriteInt((byte) ((value & (int) mask) >> 24));
				value <<= 8;
				octets--;
			}
		}
		internal void WriteLongValue(long value, int type)
		{
			bool extraOctet = false;
			int octets = AsnStream.MaxLongOctets;
			// lsword
			uint low = (uint) value & uint.MaxValue;
			// msword
			uint high = (uint) (value >> 32);
			uint mask = 0xFF000000;
			// check pos or neg rule
			if (((high & mask) >> 24 & 128u) != 0u)
			{
				extraOctet = true;
				octets++;
			}
			try
			{
				// Entry tag and length
				WriteTagAndLength((ByteStream) encoder, type, octets);
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
			if (extraOctet)
			{
				encoder.WriteInt(0);
				octets--;
			}
			//Append content octet(s)
			while (octets > 0)
			{
				encoder.WriteInt((byte) ((high & mask) >> 24));
				high = high << 8 | ((low & mask) >> 24);
				low <<= 8;
				octets--;
			}
		}
		internal void WriteRawBytes(byte[] data, int type)
		{
			if (data == null)
			{
				throw new ServiceException(EncodingErrorCode, "Error encoding.");
			}
			try
			{
				WriteTagAndLength((ByteStream) encoder, type, data.Length);
				encoder.WriteBytes(data);
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
		}
		/// <summary> Appends a bitstring BER to the end of this buffer and leaves the
		/// pointer unchanged.
		///
		/// </summary>
		/// <param name="data">the bitstring whose first octet holds the number of unused bits
		///
		/// </param>
		/// <param name="type"> tag of the end BER
		///
		/// </param>
		/// <exception cref="ServiceException">coding wasn't possible
		///
		/// </exception>
		internal void WriteBitStringBytes(byte[] data, int type)
		{
			if (data == null || data.Length == 0 || data[0] > 7)
			{
				throw new ServiceException(EncodingErrorCode, "Error encoding.");
			}
			this.WriteRawBytes(data, type);
		}
		internal void WriteIpAddress(string address, int type)
		{
			try
			{
				this.WriteRawBytes(IpAddressUtils.ToBytes(IpAddressUtils.ParseIpAddress(address)), type);
			}
			catch (HostUnknownException)
			{
				throw new ServiceException(EncodingErrorCode, "Error encoding: IPAddress not known.");
			}
		}
		internal void WriteLengthPrefix(int type)
		{
			try
			{
				AsnStream.WriteTagAndLength((ByteStream) encoder, type, 0);
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
		}
		/// <summary> Appends the object identifier BER to the end of this
		/// buffer and leaves the pointer unchanged.
		///
		/// </summary>
		/// <param name="ids">array of a dot notation string to encode
		///
		/// </param>
		/// <param name="type">tag of the end BER
		///
		/// </param>
		/// <exception cref="ServiceException">coding wasn't possible
		/// </exception>
		private void WriteOid(int[] ids, int type)
		{
			int count = ids.Length;
			int index = 0;
			MemoryBuffer content = new MemoryBuffer();
			if (count < 2)
			{
				content.WriteInt(0);
				index++;
			}
			else
			{
				// The first two arcs share one octet as 40*X+Y, e.g. 1.3 gives 43; a single arc is
				// written as a zero octet instead.
				content.WriteInt(40 * ids[0] + ids[1]);
				index += 2;
			}
			while (index < count)
			{
				uint id = (uint) ids[index++];
				// Values below 127 fit one octet without a continuation bit.
				if (id < 127u)
				{
					content.WriteLong((long) id);
				}
				else
				{
					// find the highest 7-bit group holding a set bit
					uint highMask = 127u;
					int highShift = 0;
					uint probe = 127u;
					int probeShift = 0;
					while (probe != 0u)
					{
						if ((id & probe) != 0u)
						{
							highMask = probe;
							highShift = probeShift;
						}
						probe <<= 7;
						probeShift += 7;
					}
					while (highMask != 127u)
					{
						// restore the bits lost when the topmost mask was shifted
						if (highMask == 0x1E00000u)
						{
							highMask = 0xFE00000u;
						}
						// Every group except the last carries the 0x80 continuation bit.
						content.WriteLong((long) (((id & highMask) >> highShift) | 128u));
						highMask >>= 7;
						highShift -= 7;
					}
					content.WriteLong((long) (id & highMask));
				}
			}
			byte[] encoded = content.ToByteArray();
			try
			{
				// tag
				// content
				AsnStream.WriteTagAndLength((ByteStream) encoder, type, encoded.Length);
				encoder.WriteBytes(encoded);
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
		}
		internal void WriteSubStream(AsnStream inner)
		{
			try
			{
				// A tag of zero appends the inner contents without an identifier or length of
				// their own.
				if (inner.tag != 0)
				{
					AsnStream.WriteTagAndLength((ByteStream) encoder, inner.tag, (int) inner.encoder.GetLength());
				}
				encoder.WriteBytes(inner.encoder.ToByteArray());
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException((System.Exception) e);
			}
		}

		/// <summary> The next methods -- WriteTagAndLength, WriteIndefiniteTag, WriteLength
		/// are the crucial methods when encoding. They handle the tags
		/// and the length, which determines the BER encoding used.
		///
		/// </summary>
		/// <param name="stream">buffer to work with
		///
		/// </param>
		/// <param name="type">type of the objectTag
		///
		/// </param>
		/// <param name="length">length of the contents
		/// </param>
		private static void WriteTagAndLength(ByteStream stream, int type, int length)
		{
			stream.WriteInt(type);
			WriteLength(stream, length);
		}
		private static void WriteIndefiniteTag(ByteStream stream, int type)
		{
			stream.WriteInt(type);
			// 0x80 with no length octets marks indefinite length.
			stream.WriteInt(AsnStream.LongFormFlag);
		}
		private static void WriteLength(ByteStream stream, int length)
		{
			// Below 128 the length fits one octet; otherwise the first octet gives the count of
			// big-endian length octets, e.g. 300 gives 82 01 2C.
			if (length < AsnStream.LongFormFlag)
			{
				stream.WriteInt(length);
			}
			else
			{
				int octets = 0;
				for (int index = 0; index < 4; index++)
				{
					if ((length >> (8 * index)) != 0)
					{
						octets = index + 1;
					}
				}
				stream.WriteInt(octets | AsnStream.LongFormFlag);
				for (int index = octets; index > 0; index--)
				{
					stream.WriteLong((long) (uint) ((length >> (8 * index - 8)) & AsnStream.ByteMask));
				}
			}
		}
		/// <summary> Returns true if lengths are encoded in definite form.
		///
		/// </summary>
		/// <returns> the definite-length setting.
		///
		/// </returns>
		internal bool GetDefiniteMode()
		{
			return definiteMode;
		}
		/// <summary>Returns the number of bytes counted as written so far.
		/// </summary>
		internal int GetBytesWritten()
		{
			return this.BytesWritten;
		}
		internal void SetDefiniteMode(bool definite)
		{
			definiteMode = definite;
		}
		internal bool GetNullTerminated()
		{
			return IsNullTerminated;
		}
		internal void SetNullTerminated(bool nullTerminated)
		{
			IsNullTerminated = nullTerminated;
		}
		/// <summary> Get an encoding of all queued data.
		///
		/// </summary>
		/// <returns> Encoded packet.
		///
		/// </returns>
		internal byte[] BuildBytes()
		{
			byte[] result;
			// With no tag set, the contents are returned bare.
			if (this.tag != 0)
			{
				MemoryBuffer output = new MemoryBuffer();
				try
				{
					if (definiteMode)
					{
						WriteTagAndLength((ByteStream) output, this.tag, (int) encoder.GetLength());
					}
					else
					{
						WriteIndefiniteTag((ByteStream) output, this.tag);
						if (!IsNullTerminated)
						{
							// Without the marker written, two octets are still counted for the
							// end-of-contents expected later.
							this.BytesWritten += 2;
						}
					}
					output.WriteBytes(encoder.ToByteArray());
					// end-of-contents octets for an indefinite-length encoding
					if (!definiteMode && IsNullTerminated)
					{
						// Two zero octets close the indefinite-length encoding.
						output.WriteBytes(new byte[2]);
					}
					result = output.ToByteArray();
				}
				catch (System.IO.IOException e)
				{
					throw new ServiceException((System.Exception) e);
				}
			}
			else
			{
				result = encoder.ToByteArray();
			}
			return result;
		}
		/// <summary> Returns the encoded contents without tag and length.
		/// </summary>
		internal byte[] GetRawBytes()
		{
			return encoder.ToByteArray();
		}
	}
}
