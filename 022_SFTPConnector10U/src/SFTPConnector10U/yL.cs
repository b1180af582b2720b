/*
 * Reads and writes ASN.1 BER elements: tag and length headers, INTEGER, NULL, OBJECT IDENTIFIER
 * and octet-string contents, and nested constructed values. A decoding Asn1Reader walks a byte
 * array with Position bounded by Limit. ReadHeader fills Tag, Length and the indefinite and
 * end-marker flags, a Read method then consumes the contents, and CreateChild, Unwrap or
 * GetSubReader descend into nested elements. An encoding Asn1Reader, made with no arguments,
 * appends headers and contents to its body buffer; nested encoders are added with WriteChild, or
 * turned into an EncodedValue by BuildEncoded and added with WriteEncoded, with ExtraLength
 * carried upward to choose indefinite-length wrapping. Errors are raised as SftpException2 with
 * numeric codes, 446 for malformed input and 447 for running out of data.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SFTPConnector10U
{
	internal sealed class Asn1Reader
	{
        protected internal byte[] Data = SftpConnectionBase.EmptyBytes;     //encoding or decoding data
        protected internal int Position = 0;                //parsing current index
        private int lastIndex = 0;                          //last parsed index
        private int lastCount = 0;                          //count of last found objects
        protected internal int Limit = 0;                   //end of readable content
        protected internal int Tag = 0;                     //tag
        protected internal int Length = 0;                  //tag length
        protected internal bool IsIndefinite = false;       //indefinite length form
        protected internal bool IsPrimitive = false;        //parent uses indefinite length form
        protected internal bool IsEndMarker = false;        //end-of-contents marker
        private int encodeTag = 0;                          //tag used to encode

        private StreamBuffer body = null;                   //encoding buffer
        protected internal Asn1Reader Parent = null;        //parent decoder
        /// <summary>
        /// When false, BuildEncoded writes the tagged element in indefinite form (0x80 length byte
        /// plus trailing 00 00) even if ExtraLength is zero.
        /// </summary>
        internal bool UseDefiniteLength = true;
        /// <summary>
        /// Set by WriteEncoded when an appended value carries a positive ExtraLength; a positive
        /// value makes BuildEncoded use the indefinite form and pass the value up, plus 2, in its
        /// result.
        /// </summary>
        internal int ExtraLength = 0;

        /// <summary>
        /// Reader for a nested element over the same array; IsPrimitive copies the parent's
        /// indefinite flag so SkipEndMarker knows to step over a 00 00 marker and report its
        /// position back to Parent.
        /// </summary>
        internal Asn1Reader(byte[] data, int classTag, Asn1Reader parent)
        {
            Data = data;
            encodeTag = classTag;
            IsPrimitive = parent.IsIndefinite;
            Limit = data.Length;
            Parent = parent;
        }
        /// <summary>
        /// The class tag is kept as encodeTag; GetSubReader passes the tag of the element it
        /// extracted.
        /// </summary>
        internal Asn1Reader(byte[] data, int classTag)
        {
            Data = data;
            encodeTag = classTag;
            Limit = data.Length;
        }
        internal Asn1Reader(byte[] data)
        {
            Data = data;
            Limit = data.Length;
        }
        /// <summary>
        /// Only this constructor creates body, so the Write methods, WriteChild and BuildEncoded
        /// need an instance built this way.
        /// </summary>
        internal Asn1Reader()
        {
            body = new StreamBuffer();
        }
        internal int GetTag()
        {
            return Tag;
        }
        internal bool IsAtEnd()
        {
            return !this.HasMoreElements();
        }
        /// <summary>
        /// Peeks the next header without consuming it: Position, Length and Tag are restored
        /// afterwards. A code 447 error while reading the header counts as no more elements; other
        /// errors propagate.
        /// </summary>
        protected internal bool HasMoreElements()
        {
            int l_saveindex = Position;
            int l_savetaglength = Length;
            int l_savetag = Tag;
            bool l_val;

            try
            {
                if (Position < Limit)
                {
                    this.ReadHeader();
                    if (IsEndMarker)
                    {
                        l_val = false;
                    }
                    else if (IsPrimitive)
                    {
                        l_val = true;
                    }
                    else
                    {
                        // Otherwise the element counts only if its whole content lies within Data,
                        // e.g. Position 10 and Length 5 need a Data.Length of at least 15.
                        l_val = Position + Length - 1 < Data.Length;
                    }
                }
                else
                {
                    l_val = false;
                }
            }
            catch (SftpException2 eb)
            {
                if (eb.GetCode() == 447)
                {
                    l_val = false;
                }
                else
                {
                    throw eb;
                }
            }

            Position = l_saveindex;
            Length = l_savetaglength;
            Tag = l_savetag;
            return l_val;
        }
        /// <summary>
        /// Replaces Data with the contents of the next element, so later reads run inside it from
        /// offset 0; the SkipElements cache is reset because its offsets refer to the old array.
        /// </summary>
        internal void Unwrap()
        {
            this.ReadHeader();
            //do we have enough data?
            if (Position + Length > Data.Length)
            {
                throw new SftpException2(447, "No more data.");
            }
            byte[] l_data = new byte[Length];
            //adjust the array
            NetworkHelpers.CopyArray(Data, Position, l_data, 0, Length);
            Data = l_data;
            Limit = Length;
            //reset index
            Position = lastIndex = lastCount = 0;
        }
        /// <summary>
        /// Each int is masked to 32 bits as a long so negative values print as unsigned, e.g. -1
        /// becomes 4294967295.
        /// </summary>
        internal static string OidToString(int[] l_value)
        {
            StringBuilder l_current = new StringBuilder();
            int l_len = l_value.Length;
            for (int i = 0; i < l_len; i++)
            {
                l_current.Append(4294967295L & l_value[i]);
                if (i < l_len - 1)
                {
                    l_current.Append('.');
                }
            }
            return l_current.ToString();
        }
        /// <summary>
        /// The element at index l_tag is read first, so Tag then holds that element's tag and
        /// becomes the new reader's class tag.
        /// </summary>
        internal Asn1Reader GetSubReader(int l_tag)
        {
            return new Asn1Reader(ReadBytesAt(l_tag), Tag);
        }
        /// <summary>
        /// Decodes a two's-complement INTEGER of up to four significant bytes; longer encodings are
        /// accepted only if the extra leading bytes are zero, otherwise code 446.
        /// </summary>
        internal int ReadInt32()
        {
            this.ReadHeader();
            if (Length > 4)
            {
                for (int l = 0; l < Length - 4; l++)
                {
                    if (ReadByte() != 0)
                    {
                        throw new SftpException2(446, "Error decoding.");
                    }
                }
            }
            // The sign comes from the high bit of the first remaining byte and is shifted out as
            // bytes arrive: 02 01 FF gives -1, 02 02 00 80 gives 128.
            int l_sign = (PeekByte() & 0x80) != 0 ? -1 : 0;
            // Reads at most four bytes; when Length exceeds 4 the loop starts at Length-4,
            // matching the zero bytes already consumed.
            for (int l = Length > 4 ? Length - 4 : 0; l < Length; l++)
            {
                l_sign = (l_sign << 8) | ReadByte();
            }
            return l_sign;
        }
        /// <summary>
        /// Moves to the zero-based element l_tag via SkipElements and returns its content bytes.
        /// </summary>
        internal byte[] ReadBytesAt(int l_tag)
        {
            SkipElements(l_tag);
            return ReadBytes();
        }
        /// <summary>
        /// Consumes the header and returns a reader over the same array starting at the contents; a
        /// definite length bounds it with Limit, an indefinite one leaves Limit at the array end so
        /// the end marker stops it. This reader's Position stays at the start of the contents until
        /// SkipEndMarker on the child copies the child's position back.
        /// </summary>
        protected internal Asn1Reader CreateChild()
        {
            this.ReadHeader();
            Asn1Reader l_result = new Asn1Reader(Data, Tag, this);
            l_result.Position = Position;
            if (!IsIndefinite)
            {
                l_result.Limit = Position + Length;
            }
            return l_result;
        }
        /// <summary>
        /// The child must have reached its end (IsAtEnd), otherwise code 446. In an indefinite
        /// parent it steps over the two-byte 00 00 marker, then hands its position to Parent so
        /// parsing continues after this element.
        /// </summary>
        protected internal void SkipEndMarker()
        {
            if (!this.IsAtEnd())
            {
                throw new SftpException2(446, "Error decoding.");
            }
            if (IsPrimitive)
            {
                Position += 2;
            }
            if (Parent != null)
            {
                Parent.Position = Position;
            }
        }
        /// <summary>
        /// Definite length copies the contents and advances past them; an indefinite (constructed)
        /// string is rebuilt by concatenating the contents of its nested segments.
        /// </summary>
        internal byte[] ReadBytes()
        {
            this.ReadHeader();
            byte[] l_res;
            if (!IsIndefinite)
            {
                if (Position + Length > Data.Length)
                {
                    throw new SftpException2(447, "No more data.");
                }
                l_res = new byte[Length];
                NetworkHelpers.CopyArray(Data, Position, l_res, 0, Length);
                Position += Length;
            }
            else
            {
                if ((Tag | 32) == 0)
                {
                    throw new SftpException2(446, "Error decoding.");
                }
                // Rewinds over the tag and 0x80 length byte just read so CreateChild can parse the
                // same header and start the child at the first segment.
                Position -= 2;
                Asn1Reader l_child = this.CreateChild();
                ByteBuffer l_buffer = new ByteBuffer();
                while (!l_child.IsAtEnd())
                {
                    l_buffer.Append(l_child.ReadBytes());
                }
                // Moves this reader past the segments and the end-of-contents marker.
                l_child.SkipEndMarker();
                l_res = l_buffer.ToArray();
            }
            return l_res;
        }
        internal int[] ReadOidValues(int l_tag)
        {
            SkipElements(l_tag);
            return DecodeOidComponents();
        }
        internal string ReadOid()
        {
            return OidToString(DecodeOidComponents());
        }
        /// <summary>
        /// Decodes OBJECT IDENTIFIER contents as base-128 subidentifiers, high bit meaning more
        /// bytes follow. Slot 0 stays free so the first subidentifier can be split into two arcs at
        /// the end. Empty contents are rejected with code 446.
        /// </summary>
        internal int[] DecodeOidComponents()
        {
            int l_lynum;
            int l_k = 1;
            int[] l_longyArray = new int[255];
            this.ReadHeader();
            if (Length == 0)
            {
                throw new SftpException2(446, "Error decoding.");
            }
            int l_octetCount = Length;
            int l_subid;
            while (l_octetCount > 0)
            {
                l_subid = 0;
                do
                {
                    l_lynum = ReadByte();
                    // 4261412864 is 0xFE000000: if any of the top seven bits are set, shifting
                    // left by seven more would overflow an int.
                    if ((l_subid & 4261412864L) != 0L)
                    {
                        throw new SftpException2(446, "Error decoding: subidentifier too loong.");
                    }
                    l_subid = (l_subid << 7) + (l_lynum & ~0x80);
                    l_octetCount--;
                }
                while ((l_lynum & 0x80) != 0);
                // At most 254 subidentifiers fit, since slot 0 is reserved.
                if (l_k == 255)
                {
                    throw new SftpException2(446, "Error decoding: MaxObjID value (" + 255 + ") has been reached.");
                }
                l_longyArray[l_k++] = l_subid;
            }
            int[] l_newlongyArray = new int[l_k];
            NetworkHelpers.CopyArray(l_longyArray, 0, l_newlongyArray, 0, l_k);
            // The first subidentifier packs two arcs as 40*a+b, with a=2 for any value of 80 or
            // more. Example: bytes 2A 86 48 give 42 and 840, so the result is 1.2.840.
            int l_ret = l_newlongyArray[1];
            l_newlongyArray[0] = (l_ret >= 80) ? 2 : l_ret / 40;
            l_newlongyArray[1] = (l_ret >= 80) ? l_ret - 80 : l_ret % 40;
            return l_newlongyArray;
        }
        internal string ReadOidAt(int l_tag)
        {
            return OidToString(ReadOidValues(l_tag));
        }
        /// <summary>
        /// Only a zero length is accepted; the tag is not checked.
        /// </summary>
        internal void ReadNull()
        {
            this.ReadHeader();
            //should be length 0
            if (Length != 0)
            {
                throw new SftpException2(446, "Error decoding: malformed NULL.");
            }
        }
        /// <summary>
        /// Tags in the multi-byte high-tag-number form (low five bits all set) are rejected with
        /// code 305.
        /// </summary>
        internal void ReadHeader()
        {
            //retrieve tag from index
            Tag = ReadByte();
            if ((Tag & 0x1f) == 0x1f)
            {
                //high tag form not supported
                throw new SftpException2(305, "Unsupported version.");
            }
            ReadLength();
        }
        /// <summary>
        /// Parses a BER length. Short form is one byte below 0x80; long form 0x81 to 0x84 gives the
        /// count of big-endian length bytes, e.g. 82 01 00 is 256; 0x80 alone marks indefinite
        /// length and returns without setting Length.
        /// </summary>
        internal void ReadLength()
        {
            int l_m = ReadByte();
            // An end-of-contents marker is a zero tag and zero length byte; this test also ignores
            // bit 0x20 in both.
            IsEndMarker = (Tag & ~0x20) == 0 && (l_m & ~0x20) == 0;
            if (IsEndMarker)
            {
                return;
            }
            if ((l_m & 0x80) > 0)
            {
                l_m = (byte)(l_m & ~0x80);
                IsIndefinite = (l_m == 0);
                if (IsIndefinite)
                {
                    return;
                }
                // More than four length bytes would overflow an int, so code 446.
                if (l_m > 4)
                {
                    throw new SftpException2(446, "Error decoding.");
                }
                Length = 0;
                for (int l_i = 0; l_i < l_m; l_i++)
                {
                    Length = (Length << 8) | ReadByte();
                }
            }
            else
            {
                IsIndefinite = false;
                Length = l_m;
            }
        }
        /// <summary>
        /// Both this and ReadByte throw code 447 at Limit, which is what HasMoreElements treats as
        /// the end.
        /// </summary>
        protected internal int PeekByte()
        {
            if (Position >= Limit)
            {
                throw new SftpException2(447, "No more data.");
            }
            return Data[Position] & 0xff;
        }
        internal int GetPosition()
        {
            return Position;
        }
        internal int ReadByte()
        {
            if (Position >= Limit)
            {
                throw new SftpException2(447, "No more data.");
            }
            return Data[Position++] & 0xff;
        }
        /// <summary>
        /// Positions the reader at the start of the zero-based element l_subelements by skipping
        /// whole elements. lastIndex and lastCount remember where the previous call stopped, so
        /// moving forward only skips the new elements: after SkipElements(2), SkipElements(3) skips
        /// one. Each skip adds Length to Position, so elements are taken as definite-length.
        /// </summary>
        internal void SkipElements(int l_subelements)
        {
            //restart from the beginning when going back
            if (l_subelements < lastCount)
            {
                lastCount = lastIndex = 0;
            }
            Position = lastIndex;
            for (; lastCount < l_subelements; lastCount++)
            {
                this.ReadHeader();
                Position += Length;
            }
            lastIndex = Position;
        }
        /// <summary>
        /// Splits a dotted OID string at every run of non-digit characters and parses each digit
        /// run, e.g. "1.2.840" gives {1, 2, 840}; an empty string gives an empty array.
        /// </summary>
        internal static int[] ParseOid(string l_strdotoid)
        {
            int[] l_longs = new int[255];
            int l_k = 0;
            int l_pos = 0;
            int l_last = 0;
            int l_dlen = l_strdotoid.Length;
            while (l_last < l_dlen)
            {
                for (l_pos = l_last; l_pos < l_dlen && !char.IsDigit(l_strdotoid[l_pos]); l_pos++)
                {
                }
                for (l_last = l_pos; l_last < l_dlen && char.IsDigit(l_strdotoid[l_last]); l_last++)
                {
                }
                if (l_pos != l_last)
                {
                    l_longs[l_k++] = (int)long.Parse(PemCodec.Substring(l_strdotoid, l_pos, l_last));
                }
            }
            int[] l_newlongs = new int[l_k];
            NetworkHelpers.CopyArray(l_longs, 0, l_newlongs, 0, l_k);
            return l_newlongs;
        }
        /// <summary>
        /// Sets the tag that BuildEncoded and WriteChild wrap around this encoder's body.
        /// </summary>
        internal void SetOffset(int l_tag)
        {
            encodeTag = l_tag;
        }
        /// <summary>
        /// If the appended value carries an ExtraLength, this encoder's ExtraLength becomes that
        /// value plus the body length before the append, which later switches BuildEncoded to
        /// indefinite form.
        /// </summary>
        internal void WriteEncoded(EncodedValue l_tlv)
        {
            if (l_tlv.ExtraLength > 0)
            {
                ExtraLength = l_tlv.ExtraLength + (int)body.GetLength();
            }
            try
            {
                body.Write(l_tlv.Bytes);
            }
            catch (IOException e)
            {
                throw new SftpException2((Exception)e);
            }
        }
        internal void WriteRaw(byte[] l_b)
        {
            try
            {
                body.Write(l_b);
            }
            catch (IOException e)
            {
                throw new SftpException2((Exception)e);
            }
        }
        internal void WriteInteger(int l_x)
        {
            WriteInteger(l_x, 2);
        }
        internal void WriteNull()
        {
            WriteEmpty(5);
        }
        internal void WriteOid(string l_x, int l_tag)
        {
            WriteOidComponents(ParseOid(l_x), l_tag);
        }
        internal void WriteOid(string l_oidValue)
        {
            WriteOidComponents(ParseOid(l_oidValue), 6);
        }
        /// <summary>
        /// 48 is 0x30, the constructed SEQUENCE tag.
        /// </summary>
        internal void SetSequence()
        {
            encodeTag = 48;
        }
        /// <summary>
        /// Writes the shortest two's-complement encoding. Starting from four bytes, the top byte is
        /// dropped while the top nine bits are all 0 or all 1, keeping at least one byte. Examples
        /// with tag 2: 127 gives 02 01 7F, 128 gives 02 02 00 80, -1 gives 02 01 FF.
        /// </summary>
        internal void WriteInteger(int l_x, int l_tag)
        {
            uint l_by = 0xFF800000u;
            int l_i = 4;
            while ((((uint)l_x & l_by) == 0 || ((uint)l_x & l_by) == l_by) && l_i > 1)
            {
                l_i--;
                l_x <<= 8;
            }
            try
            {
                WriteHeader(body, l_tag, l_i);
            }
            catch (IOException e)
            {
                throw new SftpException2((Exception)e);
            }
            // Emits l_i bytes, each taken from the top of the shifted value.
            l_by = 0xFF000000u;
            for (; l_i > 0; l_i--)
            {
                body.Write((int)(byte)(((uint)l_x & l_by) >> 24));
                l_x <<= 8;
            }
        }
        /// <summary>
        /// Null is rejected with code 445; an empty array gives a zero-length element.
        /// </summary>
        internal void WriteBytes(byte[] l_x, int l_tag)
        {
            if (l_x == null)
            {
                throw new SftpException2(445, "Error encoding.");
            }
            try
            {
                WriteHeader(body, l_tag, l_x.Length);
                body.Write(l_x);
            }
            catch (IOException e)
            {
                throw new SftpException2((Exception)e);
            }
        }
        /// <summary>
        /// Rejects null, empty input and any array whose first byte is above 7 with code 445, then
        /// writes it like WriteBytes.
        /// </summary>
        internal void WriteUnsigned(byte[] x, int xmlTag)
        {
            if (x == null || x.Length == 0 || x[0] > 0x7)
            {
                throw new SftpException2(445, "Error encoding.");
            }
            this.WriteBytes(x, xmlTag);
        }
        /// <summary>
        /// Tag with length 0 and no contents; WriteNull uses tag 5.
        /// </summary>
        internal void WriteEmpty(int l_tag)
        {
            try
            {
                WriteHeader(body, l_tag, 0);
            }
            catch (IOException e)
            {
                throw new SftpException2((Exception)e);
            }
        }
        /// <summary>
        /// Encodes into a temporary buffer first because the header needs the finished content
        /// length.
        /// </summary>
        private void WriteOidComponents(int[] l_longyOID, int l_tag)
        {
            int l_longysCount = l_longyOID.Length;
            int i = 0;
            StreamBuffer l_oidData = new StreamBuffer();
            // With fewer than two components a single zero byte is written for the first
            // subidentifier.
            if (l_longysCount < 2)
            {
                l_oidData.Write(0);
                i += 1;
            }
            else
            {
                //first two components share one value
                l_oidData.Write(40 * l_longyOID[0] + l_longyOID[1]);
                i += 2;
            }
            while (i < l_longysCount)
            {
                uint l_value = (uint)l_longyOID[i++];
                // Values below 127 take one byte; 127 itself goes through the loop below and also
                // comes out as one byte.
                if (l_value < 127u)
                {
                    l_oidData.Write((long)l_value);
                    continue;
                }
                /*
                Encoding a binary integer as a descending sequence of
                7-bit integers in octets, most significant octet first.
                */
                uint l_mask = 127u;
                int l_shiftamount = 0;
                uint l_newbytemask = 127u;
                int l_shiftnewamount = 0;
                // Finds the highest 7-bit group with any bit set; l_mask and l_shiftamount end on
                // it, and the loop stops once the mask shifts out of 32 bits.
                while (l_newbytemask != 0)
                {
                    if ((l_value & l_newbytemask) != 0)
                    {
                        l_mask = l_newbytemask;
                        l_shiftamount = l_shiftnewamount;
                    }
                    l_newbytemask <<= 7;
                    l_shiftnewamount += 7;
                }
                while (l_mask != 127u)
                {
                    // The topmost group holds only bits 28 to 31, so its mask 0xF0000000 shifted
                    // right by seven covers just four bits of the next group; it is widened to the
                    // full seven bits here.
                    if (l_mask == 0x01E00000u)
                    {
                        l_mask = 0x0FE00000u;
                    }
                    l_oidData.Write((long)(((l_value & l_mask) >> l_shiftamount) | 0x80u));
                    l_mask >>= 7;
                    l_shiftamount -= 7;
                }
                // The last group goes out without the continuation bit. Example: 840 gives 86 48.
                l_oidData.Write((long)(l_value & l_mask));
            }
            byte[] l_tmpOid = l_oidData.ToArray2();
            try
            {
                WriteHeader(body, l_tag, l_tmpOid.Length);
                body.Write(l_tmpOid);
            }
            catch (IOException e)
            {
                throw new SftpException2((Exception)e);
            }
        }
        /// <summary>
        /// With a nonzero encodeTag the child's body gets a definite-length header of that tag;
        /// otherwise the body is copied in untagged.
        /// </summary>
        internal void WriteChild(Asn1Reader l_child)
        {
            try
            {
                if (l_child.encodeTag != 0)
                {
                    WriteHeader(body, l_child.encodeTag, (int)l_child.body.GetLength());
                }
                body.Write(l_child.body.ToArray2());
            }
            catch (IOException e)
            {
                throw new SftpException2((Exception)e);
            }
        }
        private static void WriteHeader(ChainedStream l_b, int l_tag, int l_value)
        {
            l_b.Write(l_tag);
            WriteLengthBytes(l_b, l_value);
        }
        /// <summary>
        /// The matching 00 00 end-of-contents bytes are appended in BuildEncoded.
        /// </summary>
        private static void WriteIndefiniteHeader(ChainedStream l_b, int l_tag)
        {
            l_b.Write(l_tag);
            l_b.Write(0x80);
        }
        /// <summary>
        /// Short form below 0x80; otherwise the byte count is one more than the index of the
        /// highest nonzero byte, e.g. 300 (0x012C) becomes 82 01 2C.
        /// </summary>
        private static void WriteLengthBytes(ChainedStream l_b, int l_n)
        {
            if (l_n < 0x80)
            {
                l_b.Write(l_n);
                return;
            }
            /*
            * Construct as many bytes as necessary to represent the
            * length.
            *
            * There will never be more than four (since that's all
            * it takes to represent up to MAX_INT).
            */
            int l_count = 0;
            for (int l_i = 0; l_i < 4; l_i++)
            {
                if (l_n >> (8 * l_i) != 0)
                {
                    l_count = l_i + 1;
                }
            }
            l_b.Write(l_count | 0x80);
            for (int l_i = l_count; l_i > 0; l_i--)
            {
                l_b.Write((long)(((uint)l_n >> (8 * l_i - 8)) & 255u));
            }
        }
        internal void SetUseDefiniteLength(bool l_value)
        {
            UseDefiniteLength = l_value;
        }
        // encoded data
        internal byte[] GetEncodedBytes()
        {
            EncodedValue l_tlv = BuildEncoded();
            return l_tlv.Bytes;
        }
        /// <summary>
        /// With a nonzero encodeTag the body is wrapped in a definite header or, when ExtraLength
        /// is positive or UseDefiniteLength is false, in an indefinite header with ExtraLength + 2
        /// recorded in the result. With encodeTag zero the body and ExtraLength pass through so an
        /// outer encoder can wrap them.
        /// </summary>
        internal EncodedValue BuildEncoded()
        {
            EncodedValue l_tlv = new EncodedValue();
            if (encodeTag != 0)
            {
                StreamBuffer l_b = new StreamBuffer();
                try
                {
                    if (!(ExtraLength <= 0 && UseDefiniteLength))
                    {
                        WriteIndefiniteHeader(l_b, encodeTag);
                        l_tlv.ExtraLength = ExtraLength + 2;
                    }
                    else
                    {
                        WriteHeader(l_b, encodeTag, (int)body.GetLength());
                    }
                    l_b.Write(body.ToArray2());
                    // ExtraLength 0 with UseDefiniteLength false gives 2 here, so the 00 00
                    // end-of-contents marker is appended.
                    if (l_tlv.ExtraLength != 0)
                    {
                        l_b.Write(new byte[2]);
                    }
                    l_tlv.Bytes = l_b.ToArray2();
                }
                catch (IOException e)
                {
                    throw new SftpException2((Exception)e);
                }
            }
            else
            {
                l_tlv.Bytes = body.ToArray2();
                l_tlv.ExtraLength = ExtraLength;
            }
            return l_tlv;
        }
        internal sealed class PatternMatchState
        {
            internal System.Text.RegularExpressions.MatchCollection f_matches;
            internal System.Text.RegularExpressions.Match f_match;
            internal int f_last;
            internal int f_pos;
            internal string f_lastvalue;

            internal PatternMatchState() { }
        }
    }
	/// <summary>
	/// Result of BuildEncoded: the encoded bytes plus ExtraLength, which WriteEncoded reads to
	/// decide whether the enclosing element must use indefinite length.
	/// </summary>
	internal sealed class EncodedValue
	{
		internal byte[] Bytes;
        internal int ExtraLength = 0;
        public EncodedValue() { }
        /// <summary>
        /// Stores l_objectToAdd at l_index only when l_key XOR l_value equals 65;
        /// ObjectList.SetItem passes 95 and 30, whose XOR is 65, so the store happens there.
        /// </summary>
        internal static void SetItem<T0, T1>(T1 l_vector, int l_index, T0 l_objectToAdd, int l_key, int l_value) where T1 : ArrayList
        {
			if (((l_value ^ l_key) - 65) == 0)
			{
				l_vector[l_index] = l_objectToAdd;
			}
        }
    }
	internal sealed class ObjectList : ArrayList
	{
		public ObjectList()
		{
		}
		public ObjectList(ICollection c)
            : base(c)
		{
		}
		public ObjectList(int c)
            : base(c)
		{
		}
		internal int GetCount()
		{
            return Count;
        }
		/// <summary>
		/// Truncates to rangeEnd items or pads with null entries until Count reaches it.
		/// </summary>
		internal void SetSize(int rangeEnd)
		{
			if (rangeEnd < Count)
			{
                RemoveRange(rangeEnd, Count - rangeEnd);
            }
			else
			{
				while (rangeEnd > Count)
				{
					Add(null);
				}
			}
		}
		internal void InsertAt(object o, int index)
		{
            Insert(index, o);
		}
		internal void AddItem(object o)
		{
            Add(o);
		}
		internal void AddAll(ICollection c)
		{
            AddRange(c);
		}
		internal void InsertAt(int index, object o)
		{
			InsertAt(o, index);
		}
		/// <summary>
		/// The index must already exist, as with the ArrayList indexer.
		/// </summary>
		internal void SetItem(object o, int index)
		{
            EncodedValue.SetItem<object, ArrayList>(this, index, o, 95, 30);
		}
		/// <summary>
		/// Returns the last item without removing it; an empty list throws a plain Exception.
		/// </summary>
		internal object PeekLast()
		{
            if (Count == 0)
			{
				throw new Exception();
			}
            return this[Count - 1];
		}
		internal bool IsEmptyList()
		{
            return Count == 0;
		}
		internal object GetItemAt(int index)
		{
            return this[index];
		}
		internal object GetElementAt(int index)
		{
            return this[index];
		}
		/// <summary>
		/// Removes the first occurrence of obj when present, using a second IndexOf lookup, and
		/// returns whether it was found.
		/// </summary>
		internal bool ContainsItem(object obj)
		{
            int index = IndexOf(obj);
            bool found = index != -1;
			if (found)
			{
                RemoveAt(IndexOf(obj));
			}
			return found;
		}
		internal void RemoveItemAt(int index)
		{
            RemoveAt(index);
		}
		/// <summary>
		/// Formats as [a, b, c]; a null item adds nothing between its separators.
		/// </summary>
		public override string ToString()
		{
            StringBuilder l_sb = new StringBuilder();
            l_sb.Append('[');
			for (int i = 0; i < Count; ++i)
			{
				if (i > 0)
				{
                    l_sb.Append(", ");
				}
                l_sb.Append(this[i]);
			}
            l_sb.Append(']');
            return l_sb.ToString();
		}
		/// <summary>
		/// The new list holds the same item references.
		/// </summary>
		public override object Clone()
		{
            return new ObjectList(this);
		}
        /// <summary>
        /// Returns null unless l_key XOR l_check equals 110; otherwise formats l_value with
        /// l_format cast to a format string.
        /// </summary>
        internal static string FormatInt32<T0>(ref int l_value, T0 l_format, short l_key, short l_check) where T0 : class
        {
            if (((l_key ^ l_check) - 110) != 0)
            {
                return null;
            }
            return l_value.ToString((string)(object)l_format);
        }
        /// <summary>
        /// Returns default(DateTime) unless l_key XOR l_check equals 114; otherwise the
        /// certificate's NotBefore.
        /// </summary>
        internal static DateTime GetNotBefore<T0>(T0 l_certificate, int l_key, int l_check) where T0 : X509Certificate2
        {
            if (((l_key ^ l_check) - 114) != 0)
            {
                return default(DateTime);
            }
            return l_certificate.NotBefore;
        }
    }
}
