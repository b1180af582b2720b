/*
 * Reads and writes ASN.1 BER/DER tag-length-value data. A reader wraps a byte array bounded by
 * Position and DataLength, and ReadHeader parses a one-byte tag and a short, long or indefinite
 * length. The Read methods, SeekTo, Fork and SkipElement walk elements; Fork gives a child reader
 * sharing Data, and SkipElement moves the parent past that child. A writer built with the
 * parameterless constructor appends elements to the StreamBuffer in state.Parent, and EncodeResult
 * wraps them in the tag held in state.Length. Once a payload with an indefinite header is written
 * through WriteEncoded, ConsumedBytes makes this writer emit an indefinite header too.
 */
using System.Text;
using System.IO;

namespace AS2Connector34y
{
    internal sealed class DerCodec
    {
        /// <summary>
        /// Bytes being read; reads stop at DataLength, which Fork may set below Data.Length for a
        /// definite-length child.
        /// </summary>
        protected internal byte[] Data = ComponentBase.EmptyBytes;

        protected internal int Position = 0;

        /// <summary>
        /// Index of the element that starts at state.Position, kept by SeekTo so forward seeks
        /// resume from there instead of rescanning from the start.
        /// </summary>
        private int itemIndex = 0;

        protected internal int DataLength = 0;

        protected internal int Tag = 0;

        protected internal int ContentLength = 0;

        protected internal bool IsIndefinite = false;

        /// <summary>
        /// Taken from the parent's IsIndefinite when forked; SkipElement then steps over the two
        /// end-of-contents bytes before handing Position back.
        /// </summary>
        protected internal bool IsNested = false;

        /// <summary>
        /// True when ReadLength saw a zero tag and a zero length byte (bit 0x20 of each ignored),
        /// the end-of-contents marker.
        /// </summary>
        protected internal bool IsEndMarker = false;

        protected internal DerCodec Parent = null;

        /// <summary>
        /// When false, EncodeResult writes an indefinite-length header and a trailing end marker
        /// instead of a definite length.
        /// </summary>
        internal bool UseLengthPrefix = true;

        /// <summary>
        /// Set by WriteEncoded; any positive value forces EncodeResult into the indefinite form and
        /// is carried into its HeaderLength.
        /// </summary>
        internal int ConsumedBytes = 0;

        internal static char[] HexDigits;

        private EndOfSequenceException.ParserState state;

        /// <summary>
        /// Child reader made by Fork: it shares the parent's array and takes IsNested from the
        /// header the parent just read; state.Length keeps the tag for later encoding.
        /// </summary>
        internal DerCodec(byte[] bytes, int tag, DerCodec parent)
        {
            this.state = new EndOfSequenceException.ParserState();
            this.Data = bytes;
            this.state.Length = tag;
            this.IsNested = parent.IsIndefinite;
            this.DataLength = bytes.Length;
            this.Parent = parent;
        }

        internal DerCodec(byte[] bytes, int tag)
        {
            this.state = new EndOfSequenceException.ParserState();
            object c = null;
            this.state.Parent = (StreamBuffer)c;
            this.Data = bytes;
            this.state.Length = tag;
            this.DataLength = bytes.Length;
        }

        internal DerCodec(byte[] bytes)
        {
            this.state = new EndOfSequenceException.ParserState();
            object c = null;
            this.state.Parent = (StreamBuffer)c;
            this.Data = bytes;
            this.DataLength = bytes.Length;
        }

        internal int GetTag()
        {
            return this.Tag;
        }

        internal bool AtEnd()
        {
            return !this.HasRemaining();
        }

        /// <summary>
        /// Peeks the next header, then restores Position, ContentLength and Tag so nothing is
        /// consumed; IsIndefinite and IsEndMarker keep the values the peeked header set.
        /// </summary>
        protected internal bool HasRemaining()
        {
            int position = this.Position;
            int contentLength = this.ContentLength;
            int tag = this.Tag;
            bool result;
            try
            {
                if (this.Position < this.DataLength)
                {
                    this.ReadHeader();
                    if (this.IsEndMarker)
                    {
                        result = false;
                    }
                    else if (this.IsNested)
                    {
                        result = true;
                    }
                    else
                    {
                        // For a definite length this is true only if the content fits in Data;
                        // e.g. Position 2 after the header, ContentLength 3 and Data.Length 5
                        // gives 4 < 5.
                        result = (this.Position + this.ContentLength - 1 < this.Data.Length);
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch (ConnectorException2 ex)
            {
                // Running out of bytes (code 447) while peeking means no more elements; any other
                // decoding error propagates.
                if (ex.GetCode() != 447)
                {
                    throw;
                }
                result = false;
            }
            this.Position = position;
            this.ContentLength = contentLength;
            this.Tag = tag;
            return result;
        }

        /// <summary>
        /// Replaces Data with the content of the next element, so later SeekTo calls count its
        /// children from index 0; throws 447 if the content runs past the array.
        /// </summary>
        internal void TrimToContent()
        {
            this.ReadHeader();
            if (this.Position + this.ContentLength <= this.Data.Length)
            {
                byte[] array = new byte[this.ContentLength];
                TimeUtilities.CopyArray(this.Data, this.Position, array, 0, this.ContentLength);
                this.Data = array;
                this.DataLength = this.ContentLength;
                DerCodec seek = this;
                seek.state.Position = 0;
                this.itemIndex = 0;
                this.Position = 0;
                return;
            }
            throw new ConnectorException2(447, "No more data.");
        }

        internal static string FormatOid(int[] values)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int count = values.Length;
            for (int i = 0; i < count; i++)
            {
                // Each value is masked to its unsigned 32-bit form first, so -1 becomes
                // 4294967295; the '.' separator is passed only between values.
                ExtensionsEncoder.K<StringBuilder>(stringBuilder, 4294967295L & (long)values[i], 'ʙ', 672);
                if (i < count - 1)
                {
                    EdiElementNode2.o<StringBuilder>(stringBuilder, '.', 'Ƈ', 410);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Copies the content of the index-th element into a new reader whose state.Length is the
        /// Tag that ReadBytes has just read from that element.
        /// </summary>
        internal DerCodec SubReader(int index)
        {
            object obj = new DerCodec(this.ReadBytes(index), this.Tag);
            return (DerCodec)obj;
        }

        /// <summary>
        /// Decodes a two's-complement integer of up to four significant bytes; longer contents are
        /// accepted only if every extra leading byte is zero, else 446.
        /// </summary>
        internal int ReadInteger()
        {
            this.ReadHeader();
            int result;
            if (this.ContentLength > 4)
            {
                for (int num = 0; num < this.ContentLength - 4; num++)
                {
                    if (this.ReadByte() != 0)
                    {
                        throw new ConnectorException2(446, "Error decoding.");
                    }
                }
            }
            // The sign comes from the first kept byte; content FF 7F gives -1, then (-1 << 8) |
            // 0xFF = -1, then (-1 << 8) | 0x7F = -129.
            int num2 = ((this.PeekByte() & 128) != 0) ? -1 : 0;
            for (int num = 0; num < this.ContentLength && num < 4; num++)
            {
                num2 = ((num2 << 8) | this.ReadByte());
            }
            result = num2;
            return result;
        }

        /// <summary>
        /// Positions on the index-th element of the current level via SeekTo and returns its
        /// content bytes.
        /// </summary>
        internal byte[] ReadBytes(int index)
        {
            this.SeekTo(index);
            object obj = this.ReadOctets();
            return (byte[])obj;
        }

        /// <summary>
        /// Reads a header and returns a reader positioned on its content. A definite child stops at
        /// the content end through DataLength; an indefinite child can read to the end of Data and
        /// relies on its end marker.
        /// </summary>
        protected internal DerCodec Fork()
        {
            this.ReadHeader();
            object obj = null;
            obj = new DerCodec(this.Data, this.Tag, this);
            (obj as DerCodec).Position = this.Position;
            if (!this.IsIndefinite)
            {
                (obj as DerCodec).DataLength = this.Position + this.ContentLength;
            }
            object forked = (DerCodec)obj;
            return (DerCodec)forked;
        }

        /// <summary>
        /// Called on a forked reader after all its elements are read. It throws 446 if any remain,
        /// skips the two end-of-contents bytes for an indefinite child, and copies Position back so
        /// the parent resumes after the element.
        /// </summary>
        protected internal void SkipElement()
        {
            if (this.AtEnd())
            {
                if (this.IsNested)
                {
                    this.Position += 2;
                }
                if (this.Parent != null)
                {
                    this.Parent.Position = this.Position;
                    return;
                }
            }
            else
            {
                throw new ConnectorException2(446, "Error decoding.");
            }
        }

        /// <summary>
        /// Returns the content of the next element and advances past it; a definite content running
        /// past the array throws 447.
        /// </summary>
        internal byte[] ReadOctets()
        {
            this.ReadHeader();
            if (!this.IsIndefinite)
            {
                if (this.Position + this.ContentLength > this.Data.Length)
                {
                    throw new ConnectorException2(447, "No more data.");
                }
                object octets = new byte[this.ContentLength];
                TimeUtilities.CopyArray(this.Data, this.Position, octets as byte[], 0, this.ContentLength);
                this.Position += this.ContentLength;
                return (octets as byte[]);
            }
            else
            {
                if ((this.Tag | 32) != 0)
                {
                    // An indefinite header read here is exactly two bytes (one tag byte and 0x80),
                    // so stepping back two lets Fork reread it; inner elements' octets are then
                    // concatenated, recursing into nested indefinite pieces.
                    this.Position -= 2;
                    object obj = this.Fork();
                    object obj2 = new ByteBuffer();
                    while (!(obj as DerCodec).AtEnd())
                    {
                        (obj2 as ByteBuffer).Append((obj as DerCodec).ReadOctets());
                    }
                    (obj as DerCodec).SkipElement();
                    return (obj2 as ByteBuffer).ToArray();
                }
                throw new ConnectorException2(446, "Error decoding.");
            }
        }

        internal int[] ReadOidAt(int index)
        {
            this.SeekTo(index);
            object obj = this.ReadOid();
            return (int[])obj;
        }

        internal string ReadOidString()
        {
            return DerCodec.FormatOid(this.ReadOid());
        }

        /// <summary>
        /// Decodes base-128 subidentifiers into slots from index 1, leaving slot 0 free so the
        /// first subidentifier can be split into two arcs.
        /// </summary>
        internal int[] ReadOid()
        {
            int count = 1;
            int[] array = new int[255];
            this.ReadHeader();
            if (this.ContentLength != 0)
            {
                int remaining = this.ContentLength;
                while (remaining > 0)
                {
                    int value = 0;
                    int current;
                    do
                    {
                        current = this.ReadByte();
                        // Rejects the value if any of its top seven bits are set, since the next
                        // shift left by seven would lose them.
                        if (((long)value & 4261412864L) != 0L)
                        {
                            throw new ConnectorException2(446, "Error decoding: subidentifier too loong.");
                        }
                        // current & -129 clears the continuation bit 0x80; bytes 86 48 give 6,
                        // then (6 << 7) + 0x48 = 840.
                        value = ((value << 7) + (current & -129));
                        remaining--;
                    }
                    while ((current & 128) != 0);
                    // Slots 1 to 254 hold subidentifiers, so a 255th one throws 446.
                    if (count == 255)
                    {
                        throw new ConnectorException2(446, "Error decoding: MaxObjID value (" + 255 + ") has been reached.");
                    }
                    array[count++] = value;
                }
                object result = new int[count];
                TimeUtilities.CopyArray(array, 0, result as int[], 0, count);
                // A first subidentifier below 80 splits as first / 40 and first % 40, so 42 gives
                // 1 and 2; 80 or more gives arc 2 and first - 80.
                int first = ((int[])result)[1];
                ((int[])result)[0] = (first >= 80) ? 2 : first / 40;
                ((int[])result)[1] = (first >= 80) ? first - 80 : first % 40;
                return (result as int[]);
            }
            throw new ConnectorException2(446, "Error decoding.");
        }

        internal string ReadOidStringAt(int index)
        {
            return DerCodec.FormatOid(this.ReadOidAt(index));
        }

        internal void ReadNull()
        {
            this.ReadHeader();
            if (this.ContentLength != 0)
            {
                throw new ConnectorException2(446, "Error decoding: malformed NULL.");
            }
        }

        /// <summary>
        /// Reads the tag byte; the high-tag-number form (low five bits all set) is rejected with
        /// 305.
        /// </summary>
        internal void ReadHeader()
        {
            this.Tag = this.ReadByte();
            if (((int)this.Tag & 31) == 31)
            {
                throw new ConnectorException2(305, "Unsupported version.");
            }
            this.ReadLength();
        }

        internal void ReadLength()
        {
            // A byte below 0x80 is the length itself, 0x80 alone means indefinite, and 0x81 to
            // 0x84 announce one to four big-endian length bytes, e.g. 82 01 2C gives 300. More
            // than four throws 446. For an end marker no length field changes.
            int num = this.ReadByte();
            this.IsEndMarker = ((this.Tag & -33) == 0 && (num & -33) == 0);
            if (!this.IsEndMarker)
            {
                if ((num & 128) > 0)
                {
                    if ((num &= -129) != 0)
                    {
                        this.IsIndefinite = false;
                        if (num > 4)
                        {
                            throw new ConnectorException2(446, "Error decoding.");
                        }
                        this.ContentLength = 0;
                        for (int num2 = 0; num2 < num; num2++)
                        {
                            this.ContentLength = (this.ContentLength << 8 | this.ReadByte());
                        }
                    }
                    else
                    {
                        this.IsIndefinite = true;
                    }
                }
                else
                {
                    this.IsIndefinite = false;
                    this.ContentLength = num;
                }
            }
        }

        /// <summary>
        /// Returns the next byte as 0 to 255 without advancing; past DataLength it throws 447,
        /// which HasRemaining treats as end of data.
        /// </summary>
        protected internal int PeekByte()
        {
            int result;
            if (this.Position < this.DataLength)
            {
                result = ((int)this.Data[this.Position] & 255);
            }
            else
            {
                throw new ConnectorException2(447, "No more data.");
            }
            return result;
        }

        internal int GetPosition()
        {
            return this.Position;
        }

        /// <summary>
        /// Returns the next byte as 0 to 255 and advances; past DataLength it throws 447.
        /// </summary>
        internal int ReadByte()
        {
            int result;
            if (this.Position < this.DataLength)
            {
                result = ((int)this.Data[this.Position++] & 255);
            }
            else
            {
                throw new ConnectorException2(447, "No more data.");
            }
            return result;
        }

        /// <summary>
        /// Moves to the index-th element by skipping whole elements from the cached start in
        /// state.Position; seeking backwards first resets to element 0 at offset 0. E.g. after
        /// SeekTo(1), SeekTo(3) skips only elements 1 and 2.
        /// </summary>
        internal void SeekTo(int index)
        {
            if (index < this.itemIndex)
            {
                DerCodec seek = this;
                seek.state.Position = 0;
                this.itemIndex = 0;
            }
            this.Position = this.state.Position;
            while (this.itemIndex < index)
            {
                this.ReadHeader();
                // Skipping adds ContentLength, so each skipped element needs a definite length.
                this.Position += this.ContentLength;
                this.itemIndex++;
            }
            DerCodec seek2 = this;
            seek2.state.Position = this.Position;
        }

        /// <summary>
        /// Writer constructor: output goes to a fresh StreamBuffer in state.Parent, which the Write
        /// methods append to and EncodeResult wraps.
        /// </summary>
        internal DerCodec()
        {
            this.state = new EndOfSequenceException.ParserState();
            object c = null;
            this.state.Parent = (StreamBuffer)c;
            object c2 = new StreamBuffer();
            this.state.Parent = (StreamBuffer)c2;
        }

        /// <summary>
        /// Collects each run of characters that RootNode.IsDigitChar accepts as one value and skips
        /// everything between runs; the 255-slot buffer bounds how many values fit.
        /// </summary>
        internal static int[] ParseOid(string text)
        {
            object values = new int[255];
            int count = 0;
            int start = 0;
            int end = 0;
            int length = HashDeriveBytes.GetStringLength<string>(text, 'I', 'Z');
            while (end < length)
            {
                start = end;
                while (start < length && !RootNode.IsDigitChar(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, start, 'Ȓ', 550), 'Ÿ', 'ď'))
                {
                    start++;
                }
                end = start;
                while (end < length && RootNode.IsDigitChar(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, end, 'K', 127), 'ě', 'Ŭ'))
                {
                    end++;
                }
                if (start != end)
                {
                    ((int[])values)[count++] = (int)EdiBuilder.ParseLong<string>(CertificateCodec.SliceString(text, start, end), 386, 'Ɔ');
                }
            }
            object result = new int[count];
            TimeUtilities.CopyArray((int[])values, 0, (int[])result, 0, count);
            return (result as int[]);
        }

        /// <summary>
        /// Sets the tag that EncodeResult and CopyFrom put in front of this writer's content; 0
        /// means no tag.
        /// </summary>
        internal void SetMarker(int tag)
        {
            this.state.Length = tag;
        }

        /// <summary>
        /// Records where an indefinite payload ends in this writer's output: its HeaderLength plus
        /// the bytes already written. A positive ConsumedBytes later switches this writer's
        /// EncodeResult to the indefinite form.
        /// </summary>
        internal void WriteEncoded(EncodedPayload payload)
        {
            if (payload.HeaderLength > 0)
            {
                this.ConsumedBytes = payload.HeaderLength + (int)this.state.Parent.GetLength();
            }
            try
            {
                this.state.Parent.Write(payload.Bytes);
            }
            catch (IOException ex)
            {
                throw new ConnectorException2(ex);
            }
        }

        internal void WriteBytes(byte[] bytes)
        {
            try
            {
                this.state.Parent.Write(bytes);
            }
            catch (IOException ex)
            {
                throw new ConnectorException2(ex);
            }
        }

        /// <summary>
        /// Writes value as an element with tag 2, using the minimal two's-complement bytes chosen
        /// by WriteLength.
        /// </summary>
        internal void WriteTag(int value)
        {
            this.WriteLength(value, 2);
        }

        internal void WriteNullValue()
        {
            this.WriteTagOnly(5);
        }

        internal void WriteOidWithTag(string oid, int tag)
        {
            int[] a = DerCodec.ParseOid(oid);
            this.WriteOidValues(a, tag);
        }

        internal void WriteOid(string oid)
        {
            int[] a = DerCodec.ParseOid(oid);
            this.WriteOidValues(a, 6);
        }

        internal void BeginSequence()
        {
            this.state.Length = 48;
        }

        /// <summary>
        /// Drops leading bytes while the top nine bits are all 0 or all 1, so the dropped byte
        /// would only repeat the sign; at least one byte stays. E.g. 5 gives 05, 128 gives 00 80
        /// and -1 gives FF.
        /// </summary>
        internal void WriteLength(int value, int tag)
        {
            uint num = 4286578688u;
            int num2 = 4;
            while ((((long)value & (long)((ulong)num)) == 0L || ((long)value & (long)((ulong)num)) == (long)((ulong)num)) && num2 > 1)
            {
                num2--;
                value <<= 8;
            }
            try
            {
                DerCodec.WriteTagAndLength(this.state.Parent, tag, num2);
            }
            catch (IOException ex)
            {
                throw new ConnectorException2(ex);
            }
            num = 4278190080u;
            while (num2 > 0)
            {
                // Emits the kept bytes from the top, each shifted into the high byte before being
                // taken.
                this.state.Parent.Write((int)(byte)(((long)value & (long)((ulong)num)) >> 24));
                value <<= 8;
                num2--;
            }
        }

        internal void WriteTaggedBytes(byte[] bytes, int tag)
        {
            if (bytes != null)
            {
                try
                {
                    DerCodec.WriteTagAndLength(this.state.Parent, tag, bytes.Length);
                    this.state.Parent.Write(bytes);
                    return;
                }
                catch (IOException ex)
                {
                    throw new ConnectorException2(ex);
                }
            }
            throw new ConnectorException2(445, "Error encoding.");
        }

        /// <summary>
        /// Rejects null or empty input and a first byte above 7 with 445 before writing.
        /// </summary>
        internal void WriteTagged(byte[] bytes, int tag)
        {
            if (bytes == null || bytes.Length == 0 || bytes[0] > 7)
            {
                throw new ConnectorException2(445, "Error encoding.");
            }
            this.WriteTaggedBytes(bytes, tag);
        }

        /// <summary>
        /// Writes the tag with a zero length and no content, as WriteNullValue does with tag 5.
        /// </summary>
        internal void WriteTagOnly(int tag)
        {
            try
            {
                DerCodec.WriteTagAndLength(this.state.Parent, tag, 0);
                return;
            }
            catch (IOException ex)
            {
                throw new ConnectorException2(ex);
            }
        }

        /// <summary>
        /// Encodes OID arcs. The first two combine as 40 * first + second, and fewer than two
        /// values give a single 0. Each later arc is written in base-128 groups, most significant
        /// first, with 0x80 set on all but the last.
        /// </summary>
        private void WriteOidValues(int[] values, int tag)
        {
            object obj = new StreamBuffer();
            int num = values.Length;
            int num2 = 0;
            if (num < 2)
            {
                ((StreamBuffer)obj).Write(0);
                num2 = 1;
            }
            else
            {
                ((StreamBuffer)obj).Write(40 * values[0] + values[1]);
                num2 = 2;
            }
            while (num2 < num)
            {
                uint num3 = (uint)values[num2++];
                if (0u <= num3 && num3 < 127u)
                {
                    ((StreamBuffer)obj).Write((long)num3);
                }
                else
                {
                    // Finds the highest 7-bit group with any bit set: num4 is its mask and num5
                    // its shift. For 840 this is the group at shift 7, so it writes 86 and then
                    // 48.
                    uint num4 = 127u;
                    uint num5 = 0u;
                    uint num6 = 127u;
                    uint num7 = 0u;
                    while (num6 != 0u)
                    {
                        if ((num3 & num6) != 0u)
                        {
                            num4 = num6;
                            num5 = num7;
                        }
                        num6 <<= 7;
                        num7 += 7u;
                    }
                    while (num4 != 127u)
                    {
                        // The top group's mask, 127 << 28, keeps only four bits in a uint, so
                        // shifting it down gives 0x01E00000; it is widened to the full group mask
                        // 0x0FE00000.
                        if (num4 == 31457280u)
                        {
                            num4 = 266338304u;
                        }
                        ((StreamBuffer)obj).Write((long)((num3 & num4) >> (int)num5 | 128u));
                        num4 >>= 7;
                        num5 -= 7u;
                    }
                    ((StreamBuffer)obj).Write((long)(num3 & num4));
                }
            }
            object encoded = ((StreamBuffer)obj).ToByteArray();
            try
            {
                DerCodec.WriteTagAndLength(this.state.Parent, tag, (encoded as byte[]).Length);
                this.state.Parent.Write(encoded as byte[]);
            }
            catch (IOException ex)
            {
                throw new ConnectorException2(ex);
            }
        }

        /// <summary>
        /// Appends another writer's content, prefixed with its tag and definite length when it has
        /// a tag; unlike WriteEncoded, this never sets ConsumedBytes.
        /// </summary>
        internal void CopyFrom(DerCodec other)
        {
            try
            {
                if (other.state.Length != 0)
                {
                    DerCodec.WriteTagAndLength(this.state.Parent, other.state.Length, (int)other.state.Parent.GetLength());
                }
                this.state.Parent.Write(other.state.Parent.ToByteArray());
            }
            catch (IOException ex)
            {
                throw new ConnectorException2(ex);
            }
        }

        private static void WriteTagAndLength(EdiStream stream, int tag, int length)
        {
            stream.Write(tag);
            DerCodec.WriteLengthValue(stream, length);
        }

        /// <summary>
        /// Writes the tag followed by 0x80; EncodeResult closes this form with two zero bytes.
        /// </summary>
        private static void WriteIndefiniteHeader(EdiStream stream, int tag)
        {
            stream.Write(tag);
            stream.Write(128);
        }

        /// <summary>
        /// Uses the short form below 128; otherwise writes 0x80 plus the count of significant
        /// bytes, then those bytes big-endian, so 300 gives 82 01 2C.
        /// </summary>
        private static void WriteLengthValue(EdiStream stream, int length)
        {
            if (length < 128)
            {
                stream.Write(length);
                return;
            }
            int num = 0;
            for (int num2 = 0; num2 < 4; num2++)
            {
                if (length >> 8 * num2 != 0)
                {
                    num = num2 + 1;
                }
            }
            stream.Write(num | 128);
            for (int i = num; i > 0; i--)
            {
                stream.Write((long)(length >> 8 * i - 8 & 255u));
            }
        }

        internal void SetDefinite(bool value)
        {
            this.UseLengthPrefix = value;
        }

        internal byte[] GetBytes()
        {
            object obj = this.EncodeResult();
            return ((EncodedPayload)obj).Bytes as byte[];
        }

        /// <summary>
        /// With a tag set, this produces the tagged element. It uses the indefinite form with
        /// HeaderLength = ConsumedBytes + 2 after a nested indefinite payload or
        /// SetDefinite(false); otherwise it uses a definite length and HeaderLength 0. Without a
        /// tag, it returns the raw content and passes ConsumedBytes through.
        /// </summary>
        internal EncodedPayload EncodeResult()
        {
            object obj = new EncodedPayload();
            if (this.state.Length != 0)
            {
                StreamBuffer buffer = new StreamBuffer();
                try
                {
                    if (this.ConsumedBytes > 0 || !this.UseLengthPrefix)
                    {
                        DerCodec.WriteIndefiniteHeader(buffer, this.state.Length);
                        (obj as EncodedPayload).HeaderLength = this.ConsumedBytes + 2;
                    }
                    else
                    {
                        DerCodec.WriteTagAndLength(buffer, this.state.Length, (int)this.state.Parent.GetLength());
                    }
                    buffer.Write(this.state.Parent.ToByteArray());
                    // A nonzero HeaderLength marks the indefinite form, which must end with the
                    // two-byte end-of-contents marker.
                    if ((obj as EncodedPayload).HeaderLength != 0)
                    {
                        buffer.Write(new byte[2]);
                    }
                    (obj as EncodedPayload).Bytes = buffer.ToByteArray();
                }
                catch (IOException ex)
                {
                    throw new ConnectorException2(ex);
                }
            }
            else
            {
                (obj as EncodedPayload).Bytes = this.state.Parent.ToByteArray();
                (obj as EncodedPayload).HeaderLength = this.ConsumedBytes;
            }
            return (obj as EncodedPayload);
        }
    }
}
