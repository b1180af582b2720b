/*
 * Decodes the data section of one DNS resource record, held inside a larger message byte array,
 * into field values as bytes of text. A static table indexed by type code gives each supported
 * type its mnemonic and its ordered field names. Callers pick a field with SetFieldIndex or by
 * name, and ParseFields walks the data from dataOffset up to that field, leaving its text in the
 * buffer in state.Info. That buffer doubles as a cache: parsing happens only while it is empty, so
 * every change of field must empty it first. Domain names are read by following compression
 * pointers back through the whole message.
 */
namespace QuadeRix {
    internal sealed class DnsRecord : EdiNodeBase {
        public const int TypeA = 1;
        public const int TypeNs = 2;
        public const int TypeMd = 3;
        public const int TypeMf = 4;
        public const int TypeCname = 5;
        public const int TypeSoa = 6;
        public const int TypeMb = 7;
        public const int TypeMg = 8;
        public const int TypeMr = 9;
        public const int TypeNull = 10;
        public const int TypeWks = 11;
        public const int TypePtr = 12;
        public const int TypeHinfo = 13;
        public const int TypeMinfo = 14;
        public const int TypeMx = 15;
        public const int TypeTxt = 16;
        public const int TypeRp = 17;
        public const int TypeAfsdb = 18;
        public const int TypeX25 = 19;
        public const int TypeIsdn = 20;
        public const int TypeRt = 21;
        public const int TypeAaaa = 28;
        public const int TypeSrv = 33;
        public const int TypeNaptr = 35;
        public const int TypeCert = 37;
        public const int TypeA6 = 38;
        public const int TypeDname = 39;
        public const int ExtendedTypeStart = 100;
        public const int TypeAxfr = 252;
        public const int TypeTableSize = 256;
        /// <summary>
        /// Indexed directly by type code; slots with no entry stay null, which IsKnownType reads as
        /// an unsupported type.
        /// </summary>
        private static RecordType[] recordTypes;
        /// <summary>
        /// The whole message rather than just this record, because compression pointers inside
        /// names may point anywhere earlier in it.
        /// </summary>
        private byte[] message;
        /// <summary>
        /// Index in message where this record's data begins; every walk in ParseFields starts here.
        /// </summary>
        private int dataOffset;
        /// <summary>
        /// Stored and returned by GetRecordLength only; the parsing bounds use dataSize instead.
        /// </summary>
        private int recordLength;
        /// <summary>
        /// Length of the record data; it bounds the WKS bitmap loop and the CERT certificate bytes.
        /// </summary>
        private int dataSize;
        /// <summary>
        /// Index holds the selected field, Label the owner name, Count the type code and Info the
        /// buffer that caches the parsed field.
        /// </summary>
        private CodecHelper.ProbeResult state;
        /// <summary>
        /// Fills the table once, before first use; field names are listed in the order the data
        /// stores them, which is the order ParseFields reads them.
        /// </summary>
        static DnsRecord() {
            // 256 slots let any code from 0 to 255 be looked up directly; 0 and every code without
            // an entry below stay null.
            recordTypes = new RecordType[TypeTableSize];
            for (int i = 0; i < TypeTableSize; i++) {
                recordTypes[i] = null;
            }
            recordTypes[TypeA] = new RecordType("A", new string[] { "ADDRESS" });
            recordTypes[TypeNs] = new RecordType("NS", new string[] { "DNAME" });
            recordTypes[TypeMd] = new RecordType("MD", new string[] { "MADNAME" });
            recordTypes[TypeMf] = new RecordType("MF", new string[] { "MADNAME" });
            recordTypes[TypeCname] = new RecordType("CNAME", new string[] { "CNAME" });
            recordTypes[TypeSoa] = new RecordType("SOA", new string[] {
                "MNAME",
                "RNAME",
                "SERIAL",
                "REFRESH",
                "RETRY",
                "EXPIRE",
                "MINIMUM"
            });
            recordTypes[TypeMb] = new RecordType("MB", new string[] { "MADNAME" });
            recordTypes[TypeMg] = new RecordType("MG", new string[] { "MGMNAME" });
            recordTypes[TypeMr] = new RecordType("MR", new string[] { "NEWNAME" });
            // NULL is listed with zero fields, so SetFieldIndex rejects every index for it, and
            // ParseFields has no case for code 10.
            recordTypes[TypeNull] = new RecordType("NULL", new string[0]);
            recordTypes[TypeWks] = new RecordType("WKS", new string[] {
                "ADDRESS",
                "PROTOCOL",
                "SERVICEMAP"
            });
            recordTypes[TypePtr] = new RecordType("PTR", new string[] { "PTRDNAME" });
            recordTypes[TypeHinfo] = new RecordType("HINFO", new string[] {
                "CPU",
                "OS"
            });
            recordTypes[TypeMinfo] = new RecordType("MINFO", new string[] {
                "RMAILBX",
                "EMAILBX"
            });
            recordTypes[TypeMx] = new RecordType("MX", new string[] {
                "PREFERENCE",
                "EXCHANGE"
            });
            recordTypes[TypeTxt] = new RecordType("TXT", new string[] { "TXT" });
            recordTypes[TypeRp] = new RecordType("RP", new string[] {
                "MBOXDNAME",
                "TXTDNAME"
            });
            recordTypes[TypeAfsdb] = new RecordType("AFSDB", new string[] {
                "SUBTYPE",
                "HOSTNAME"
            });
            recordTypes[TypeX25] = new RecordType("X25", new string[] { "PSDNADDRESS" });
            recordTypes[TypeIsdn] = new RecordType("ISDN", new string[] { "ISDNADDRESS" });
            recordTypes[TypeRt] = new RecordType("RT", new string[] {
                "PREFERENCE",
                "INTERMEDIATE"
            });
            recordTypes[TypeAaaa] = new RecordType("AAAA", new string[] { "ADDRESS" });
            recordTypes[TypeSrv] = new RecordType("SRV", new string[] {
                "PRIORITY",
                "WEIGHT",
                "PORT",
                "TARGET"
            });
            recordTypes[TypeNaptr] = new RecordType("NAPTR", new string[] {
                "ORDER",
                "PRIORITY",
                "FLAGS",
                "SERVICES",
                "REGEXP",
                "REPLACEMENT"
            });
            recordTypes[TypeCert] = new RecordType("CERT", new string[] {
                "TYPE",
                "KEYTAG",
                "ALGORITHM",
                "CERTIFICATE"
            });
            recordTypes[TypeA6] = new RecordType("A6", new string[] {
                "PREFIX_LEN",
                "ADDRESS_SUFFIX",
                "PREFIX_NAME"
            });
            recordTypes[TypeDname] = new RecordType("DNAME", new string[] { "DNAME" });
        }
        public DnsRecord() {
            // -1 means no field is selected yet; an index that matches none of the early stops in
            // ParseFields makes the walk run through to the type's last field.
            state.Index = -1;
            message = null;
            dataOffset = 0;
            state.Label = "";
            recordLength = 0;
            state.Count = 0;
            dataSize = 0;
            state.Info = new ByteBuffer5();
        }
        /// <summary>
        /// offset and size locate the record data inside data; typeCode picks both the table entry
        /// and the parsing case.
        /// </summary>
        public DnsRecord(byte[] data, int offset, int size, string ownerName, int length, int typeCode) {
            state.Index = -1;
            message = null;
            dataOffset = 0;
            state.Label = "";
            recordLength = 0;
            state.Count = 0;
            dataSize = 0;
            state.Info = new ByteBuffer5();
            message = data;
            dataOffset = offset;
            state.Label = ownerName;
            recordLength = length;
            state.Count = typeCode;
            dataSize = size;
        }
        public byte[] GetRawData() {
            byte[] data = message;
            return data;
        }
        public string GetOwnerName() {
            string name = state.Label;
            return name;
        }
        private bool IsKnownType() {
            // Rejects codes of 0 and below, codes of 256 and up, and codes without a table entry,
            // so later table lookups stay in range.
            bool known = state.Count > 0 && state.Count < TypeTableSize && recordTypes[state.Count] != null;
            return known;
        }
        public int GetLookupText() {
            // For example, an MX record (15) gives 2 and an unknown code gives 0.
            int count = IsKnownType() ? recordTypes[state.Count].FieldCount : 0;
            return count;
        }
        public int GetOsMajorVersion() {
            int index = state.Index;
            return index;
        }
        public void SetFieldIndex(int index) {
            // Fails for every index when the type is unknown or has no fields, since the upper
            // bound is then 0.
            bool valid = index >= 0 && index < GetLookupText();
            if (!valid) {
                throw new ConnectionException(221, "Field index out of range.");
            }
            // Only a real change empties the buffer; selecting the same field again keeps the
            // cached text, so repeated reads do not reparse.
            bool same = state.Index == index;
            if (!same) {
                state.Index = index;
                state.Info.ResetCapacity();
            }
        }
        public string GetCurrentFieldName() {
            string name = IsKnownType() ? recordTypes[state.Count].FieldNames[state.Index] : "";
            return name;
        }
        public int GetRecordLength() {
            int length = recordLength;
            return length;
        }
        public int GetTypeCode() {
            int code = state.Count;
            return code;
        }
        public string GetTypeName() {
            string name = IsKnownType() ? recordTypes[state.Count].Name : "";
            return name;
        }
        public byte[] GetCurrentFieldBytes() {
            // Returns the cached text when the buffer is not empty; otherwise it parses the
            // selected field.
            byte[] value = ParseFields(state.Index);
            return value;
        }
        public byte[] GetFieldBytesByName(string name) {
            // Matching ignores case, so "exchange" finds the MX field EXCHANGE.
            string[] names = recordTypes[state.Count].FieldNames;
            for (int i = 0; i < names.Length; i++) {
                if (EncodingHelper.EqualsIgnoreCaseText(name, names[i])) {
                    // Emptying before parsing forces a fresh parse for field i. Emptying
                    // afterwards stops field i's text from being served later as the selected
                    // field's cached value.
                    state.Info.ResetCapacity();
                    byte[] value = ParseFields(i);
                    state.Info.ResetCapacity();
                    return value;
                }
            }
            throw new ConnectionException(221, "No such field exists for this record type.");
        }
        /// <summary>
        /// Fields sit one after another, so each case reads the data from its start and stops as
        /// soon as field index is complete. Each multi-field case empties the buffer before a new
        /// field, so only the requested field is left. With a non-empty buffer the walk is skipped
        /// and index is ignored, which is why selecting a different field must empty the buffer
        /// first.
        /// </summary>
        public byte[] ParseFields(int index) {
            if (state.Info.Length() == 0) {
                int position = dataOffset;
                switch (state.Count) {
                // A: four bytes, each turned to text by ToStringOf and joined with dots.
                case 1:
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 274, 287))).AppendByte((byte)'.');
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 79, 66))).AppendByte((byte)'.');
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 335, 322))).AppendByte((byte)'.');
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 795, 790)));
                    break;
                // Types whose only field is a single domain name.
                case 2:
                case 3:
                case 4:
                case 5:
                case 7:
                case 8:
                case 9:
                case 12:
                case 39:
                    position = ReadName(message, position, state.Info);
                    break;
                // AAAA: sixteen bytes read as eight 16-bit words, with the first run of zero words
                // shortened to "::". Trace for 2001, 0db8 and six zero words: the first two words
                // are each written with a following ":", the first zero word finds a trailing ":"
                // and adds one more, and later zero words see "::" at the end and add nothing,
                // giving the two words followed by "::".
                case 28: {
                    byte[] colon = EncodingHelper.EncodeDefault(":");
                    byte[] doubleColon = EncodingHelper.EncodeDefault("::");
                    int end = position + 16;
                    bool compressed = false;
                    while (position < end) {
                        // If only "::" has been written when four bytes remain, the first twelve
                        // bytes were all zero, and the last four are written as a dotted quad
                        // after the "::".
                        if (position == end - 4 && state.Info.Length() == 2) {
                            state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 922, 919))).AppendByte((byte)'.');
                            state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 400, 413))).AppendByte((byte)'.');
                            state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 9, 4))).AppendByte((byte)'.');
                            state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 604, 593)));
                        }
                        else if (EncodingHelper.ReadBigEndianRange(message, position, 2) == 0 && (!compressed || state.Info.LastIndexOfContent(doubleColon) == state.Info.Length() - 2)) {
                            compressed = true;
                            if (state.Info.Length() == 0) {
                                state.Info.Append(doubleColon);
                            }
                            else if (state.Info.LastIndexOfContent(doubleColon) != state.Info.Length() - 2) {
                                if (state.Info.LastIndexOfContent(colon) == state.Info.Length() - 1) {
                                    state.Info.Append(colon);
                                }
                                else {
                                    state.Info.Append(doubleColon);
                                }
                            }
                        }
                        else {
                            int word = EncodingHelper.ReadBigEndianRange(message, position, 2);
                            state.Info.AppendText(EncodingHelper.FormatHexInt(word));
                            // No colon is added after the last word, so the text never ends in a
                            // single ":".
                            if (position < end - 2) {
                                state.Info.Append(colon);
                            }
                        }
                        position += 2;
                    }
                    break;
                }
                // SOA: two names, then SERIAL, REFRESH, RETRY, EXPIRE and MINIMUM as 32-bit
                // big-endian numbers. For index 2 the walk reads past both names, empties the
                // buffer and stops after the serial.
                case 6:
                    position = ReadName(message, position, state.Info);
                    if (index == 0) {
                        break;
                    }
                    position = ReadName(message, position, state.Info);
                    if (index == 1) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 4), 371, 382)));
                    position += 4;
                    if (index == 2) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 4), 90, 87)));
                    position += 4;
                    if (index == 3) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 4), 568, 565)));
                    position += 4;
                    if (index == 4) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 4), 166, 171)));
                    position += 4;
                    if (index == 5) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 4), 822, 827)));
                    position += 4;
                    break;
                // TXT, X25 and ISDN: one character string, a length byte followed by that many
                // bytes; only the first string is read.
                case 16:
                case 19:
                case 20:
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.SliceBytes(message, position + 1, message[position] & 255));
                    position += message[position] + 1;
                    break;
                // HINFO: two character strings, CPU and then OS.
                case 13:
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.SliceBytes(message, position + 1, message[position] & 255));
                    position += (message[position] & 255) + 1;
                    if (index == 0) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.SliceBytes(message, position + 1, message[position] & 255));
                    position += (message[position] & 255) + 1;
                    break;
                // MINFO and RP: two domain names; ReadName empties the buffer before it reads the
                // second.
                case 14:
                case 17:
                    position = ReadName(message, position, state.Info);
                    if (index == 0) {
                        break;
                    }
                    position = ReadName(message, position, state.Info);
                    break;
                // MX, AFSDB and RT: a 16-bit number, then a domain name.
                case 15:
                case 18:
                case 21:
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 934, 939)));
                    position += 2;
                    if (index == 0) {
                        break;
                    }
                    position = ReadName(message, position, state.Info);
                    break;
                // WKS: an IPv4 address, a protocol byte, then a bitmap running to the end of the
                // data in which each set bit names a port.
                case 11: {
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 986, 983))).AppendByte((byte)'.');
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 851, 862))).AppendByte((byte)'.');
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 798, 787))).AppendByte((byte)'.');
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 646, 651)));
                    if (index == 0) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message[position++] & 255, 46, 35)));
                    if (index == 1) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    byte mask = 128;
                    int port = 0;
                    // Bits are read most significant first and port counts every bit, so a first
                    // bitmap byte of 0x41 yields ports 1 and 7, each turned to text by ToStringOf
                    // and separated by a space.
                    for (; position < dataOffset + dataSize; position++) {
                        for (int bit = 0; bit < 8; bit++) {
                            if ((message[position] & mask >> bit) != 0) {
                                if (state.Info.Length() > 0) {
                                    state.Info.AppendByte((byte)' ');
                                }
                                state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", port, 84, 89)));
                            }
                            port++;
                        }
                    }
                    break;
                }
                // SRV: PRIORITY, WEIGHT and PORT as 16-bit numbers, then the TARGET name.
                case 33:
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 940, 929)));
                    position += 2;
                    if (index == 0) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 511, 498)));
                    position += 2;
                    if (index == 1) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 6, 11)));
                    position += 2;
                    if (index == 2) {
                        break;
                    }
                    position = ReadName(message, position, state.Info);
                    break;
                // NAPTR: ORDER and PRIORITY as 16-bit numbers, then FLAGS, SERVICES and REGEXP as
                // character strings, then the REPLACEMENT name.
                case 35:
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 624, 637)));
                    position += 2;
                    if (index == 0) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 336, 349)));
                    position += 2;
                    if (index == 1) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.SliceBytes(message, position + 1, message[position] & 255));
                    position += (message[position] & 255) + 1;
                    if (index == 2) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.SliceBytes(message, position + 1, message[position] & 255));
                    position += (message[position] & 255) + 1;
                    if (index == 3) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.SliceBytes(message, position + 1, message[position] & 255));
                    position += (message[position] & 255) + 1;
                    if (index == 4) {
                        break;
                    }
                    position = ReadName(message, position, state.Info);
                    break;
                // CERT: TYPE and KEYTAG as 16-bit numbers, ALGORITHM as one byte, then the
                // certificate.
                case 37:
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 485, 488)));
                    position += 2;
                    if (index == 0) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 2), 358, 363)));
                    position += 2;
                    if (index == 1) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", EncodingHelper.ReadBigEndianRange(message, position, 1), 914, 927)));
                    position++;
                    if (index == 2) {
                        break;
                    }
                    state.Info.ResetCapacity();
                    // The three fields before it take 5 bytes, so the certificate runs from here
                    // for dataSize - 5 bytes, up to the end of the record data.
                    state.Info.AppendRange(message, position, position + dataSize - 5);
                    break;
                // A6: a prefix length byte, then an address suffix just long enough to hold the
                // remaining 128 - prefix length bits, then the prefix name.
                case 38: {
                    int prefixLength = EncodingHelper.ReadBigEndianRange(message, position, 1);
                    state.Info.ResetCapacity();
                    state.Info.Append(EncodingHelper.EncodeDefault(prefixLength.ToString()));
                    if (index == 0) {
                        break;
                    }
                    position++;
                    state.Info.ResetCapacity();
                    // The suffix byte count rounds the remaining bits up: prefix 64 gives (64 + 7)
                    // / 8 = 8 bytes, prefix 0 gives 16 and prefix 128 gives 0.
                    state.Info.Append(EncodingHelper.EncodeDefault(string.Concat("", EncodingHelper.DecodePlatformRange(message, position, (128 - prefixLength + 7) / 8))));
                    if (index == 1) {
                        break;
                    }
                    ReadName(message, position + (128 - prefixLength + 7) / 8, state.Info);
                    break;
                }
                // Also reached for NULL, whose table entry has no parsing case.
                default:
                    throw new ConnectionException(223, "Unknown record type (can't parse fields).");
                }
            }
            // The caller gets a copy, and the buffer stays filled as the cache for later calls.
            byte[] value = state.Info.ToArray();
            return value;
        }
        /// <summary>
        /// For the CERT certificate field (type 37, index 3) the bytes go through ProcessWithMode
        /// before DecodeBytesToText; every other field is decoded directly.
        /// </summary>
        public string GetFrameworkLabel() {
            byte[] value = ParseFields(state.Index);
            string text;
            bool isCertificate = state.Count == 37 && state.Index == 3;
            if (isCertificate) {
                text = EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, value));
            }
            else {
                text = EncodingHelper.DecodeBytesToText(value);
            }
            return text;
        }
        /// <summary>
        /// Empties the buffer, reads one full name and returns the index just past it, where the
        /// next field starts.
        /// </summary>
        private static int ReadName(byte[] data, int offset, ByteBuffer5 buffer) {
            buffer.ResetCapacity();
            int next = AppendName(data, offset, buffer, true);
            return next;
        }
        /// <summary>
        /// Labels are appended with dots between them. A zero byte ends the name, a byte with
        /// either of the top two bits set starts a two-byte compression pointer, and any other byte
        /// is a label length. next records where the name ends in the original data; it is fixed at
        /// the first terminator, pointer or bound failure and is not moved by later jumps.
        /// </summary>
        private static int AppendName(byte[] data, int offset, ByteBuffer5 buffer, bool followLabels) {
            int next = -1;
            int position = offset;
            int limit = offset;
            while (true) {
                // A start or jump outside the array ends the name, with next then pointing to the
                // end of data.
                if (position >= data.Length || position < 0) {
                    if (next < 0) {
                        next = data.Length;
                    }
                    break;
                }
                if (data[position] == 0) {
                    if (next < 0) {
                        next = position + 1;
                    }
                    break;
                }
                if ((data[position] & 192) != 0) {
                    if (position + 1 >= data.Length) {
                        if (next < 0) {
                            next = data.Length;
                        }
                        break;
                    }
                    // The low six bits of the first byte and the whole second byte form a 14-bit
                    // offset into data; for example, C0 0C gives 12.
                    int pointer = 256 * (data[position] & 63) + data[position + 1];
                    if (next < 0) {
                        next = position + 2;
                    }
                    // Compression pointers refer to earlier occurrences only.
                    if (pointer >= limit) {
                        break;
                    }
                    // For bytes 03 77 77 77 C0 0C starting at 20, the label www is appended,
                    // pointer 12 is below the limit 20 so reading goes on at 12, and next stays
                    // 26.
                    limit = pointer;
                    position = pointer;
                    continue;
                }
                int end = position + 1 + data[position];
                if (end > data.Length) {
                    if (next < 0) {
                        next = data.Length;
                    }
                    break;
                }
                if (buffer.Length() > 0) {
                    buffer.AppendByte((byte)'.');
                }
                buffer.AppendRange(data, position + 1, end);
                position = end;
                // ReadName passes true, so names are read in full rather than stopping after one
                // label.
                if (!followLabels) {
                    if (next < 0) {
                        next = end;
                    }
                    break;
                }
            }
            return next;
        }
        /// <summary>
        /// MemberwiseClone shares the message array; the copy's state gets a new ByteBuffer5, so it
        /// starts with nothing cached.
        /// </summary>
        public override object Clone() {
            DnsRecord copy = (DnsRecord)MemberwiseClone();
            copy.state.Info = new ByteBuffer5();
            return copy;
        }
    }
}
