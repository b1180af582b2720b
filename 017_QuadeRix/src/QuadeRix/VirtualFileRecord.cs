namespace QuadeRix
{
    /// <summary>
    /// Virtual file start and response record. The date and time are stored as two strings whose
    /// widths depend on level: 6+6 below level 2, 8+10 from level 2 on.
    /// </summary>
    internal sealed class VirtualFileRecord
    {
        internal static int ComputeMillisecondKey(ref System.DateTime time, int key1, char key2)
        {
            // ExcelDate.Second reads the seconds through this helper.
            return time.Second;
        }

        private string virtualFileName;
        private string fileId;
        private string originator;
        private string creator;
        private VirtualFileRecordState.FileRecordData record;

        public VirtualFileRecord()
        {
            this.Clear();
        }

        private void Clear()
        {
            virtualFileName = "";
            record.Date = "";
            record.Time = "";
            fileId = "";
            record.Destination = "";
            originator = "";
            record.UserData = new byte[0];
            record.ExtendedData = new byte[0];
            creator = "";
            record.ReasonText = "";
            record.ReasonCode = 0;
            record.Compressed = true;
        }

        public string GetVirtualFileName()
        {
            return virtualFileName;
        }

        public string BuildFileLabel(string format)
        {
            return VirtualFileHeader.FormatTimestamp(record.Date, record.Time, format);
        }

        public string GetFileId()
        {
            return fileId;
        }

        public string GetDestination()
        {
            return record.Destination;
        }

        public string GetOriginator()
        {
            return originator;
        }

        public byte[] GetPayloadBytes()
        {
            return record.UserData;
        }

        public string GetPayloadText()
        {
            string text;
            if (record.UserData.Length == 0)
            {
                text = "";
            }
            else
            {
                text = EncodingHelper.BytesToText(record.UserData);
            }
            return text;
        }

        public byte[] GetSecondaryPayload()
        {
            return record.ExtendedData;
        }

        public string GetSecondaryText()
        {
            string text;
            if (record.ExtendedData.Length == 0)
            {
                text = "";
            }
            else
            {
                text = EncodingHelper.BytesToText(record.ExtendedData);
            }
            return text;
        }

        public string GetCreator()
        {
            return creator;
        }

        public string GetReasonText()
        {
            return record.ReasonText;
        }

        public int GetReasonCode()
        {
            return record.ReasonCode;
        }

        public bool GetCompressFlag()
        {
            return record.Compressed;
        }

        public void SetVirtualFileName(string value)
        {
            virtualFileName = value;
        }

        /// <summary>
        /// Splits the timestamp at 6 characters below level 2 and at 8 from level 2 on, matching
        /// the widths written by BuildHeaderBytes and WriteVirtualFile.
        /// </summary>
        public void SetFileDateTime(string value, int level)
        {
            string timestamp = VirtualFileHeader.ParseTimestampPart(value, level);
            if (level < 2)
            {
                record.Date = EncodingHelper.Substring(timestamp, 0, 6);
                record.Time = EncodingHelper.SubstringFrom(timestamp, 6);
            }
            else
            {
                record.Date = EncodingHelper.Substring(timestamp, 0, 8);
                record.Time = EncodingHelper.SubstringFrom(timestamp, 8);
            }
        }

        public void SetFileId(string value)
        {
            fileId = value;
        }

        public void SetDestination(string value)
        {
            record.Destination = value;
        }

        public void SetOriginator(string value)
        {
            originator = value;
        }

        public void SetPayload(byte[] value)
        {
            record.UserData = value;
        }

        public void SetPayloadFromText(string value)
        {
            bool hasText = value != null && EncodeStream.GetStringLength<string>(value, 315, 268) != 0;
            if (!hasText)
            {
                record.UserData = new byte[0];
            }
            record.UserData = EncodingHelper.DecodeBase64ToBytes(value);
        }

        public void SetSecondaryPayload(byte[] value)
        {
            record.ExtendedData = value;
        }

        public void SetSecondaryFromText(string value)
        {
            bool hasText = value != null && EncodeStream.GetStringLength<string>(value, 14, 57) != 0;
            if (!hasText)
            {
                record.ExtendedData = new byte[0];
            }
            record.ExtendedData = EncodingHelper.DecodeBase64ToBytes(value);
        }

        public void SetCreator(string value)
        {
            creator = value;
        }

        /// <summary>
        /// Only the first non-empty reason text is kept; later calls are ignored until Clear runs.
        /// </summary>
        public void SetReasonText(string value)
        {
            bool hasReason = record.ReasonText != null && EncodeStream.GetStringLength<string>(record.ReasonText, 586, 637) != 0;
            if (!hasReason)
            {
                record.ReasonText = value;
            }
        }

        /// <summary>
        /// Like the reason text, a non-zero reason code is kept; later values are ignored.
        /// </summary>
        public void SetReasonCode(int value)
        {
            if (record.ReasonCode == 0)
            {
                record.ReasonCode = value;
            }
        }

        public void SetCompressFlag(bool value)
        {
            record.Compressed = value;
        }

        /// <summary>
        /// The bytes that get signed. The creator is included only when a reason code is set and
        /// the compress flag is true, so the signed content differs between start and response
        /// records.
        /// </summary>
        public byte[] BuildHeaderBytes(int level)
        {
            PacketBuffer header = new PacketBuffer(false);
            header.WriteBoundedString(virtualFileName, 26, "Virtual File Name");
            if (level < 2)
            {
                header.WriteBoundedString(record.Date, 6, "Virtual File Date");
                header.WriteBoundedString(record.Time, 6, "Virtual File Time");
            }
            else
            {
                header.WriteBoundedString(record.Date, 8, "Virtual File Date");
                header.WriteBoundedString(record.Time, 10, "Virtual File Time");
            }
            header.WriteBoundedString(record.Destination, 25, "Destination");
            header.WriteBoundedString(originator, 25, "Originator");
            if (record.ReasonCode != 0 && record.Compressed)
            {
                header.WriteBoundedString(creator, 25, "Creator");
            }
            header.WriteBytes(record.UserData);
            return header.GetBytes();
        }

        /// <summary>
        /// Below level 2 the date sits at 36 and time at 42; from level 2 on, at 30 and 38 with
        /// wider fields. Both layouts end at 48, where the file id starts.
        /// </summary>
        public void ParseVirtualFile(byte[] data, int offset, int level)
        {
            this.Clear();
            virtualFileName = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 1, 26), 892, 886);
            if (level < 2)
            {
                record.Date = EncodingHelper.DecodePlatformRange(data, offset + 36, 6);
                record.Time = EncodingHelper.DecodePlatformRange(data, offset + 42, 6);
            }
            else
            {
                record.Date = EncodingHelper.DecodePlatformRange(data, offset + 30, 8);
                record.Time = EncodingHelper.DecodePlatformRange(data, offset + 38, 10);
            }
            fileId = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 48, 8), 202, 192);
            record.Destination = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 56, 25), 955, 945);
            originator = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 81, 25), 952, 946);
            // Level 3 may carry a two-byte big-endian length, payload, then the same for a
            // signature. Any length running past the buffer leaves them empty instead of
            // throwing.
            if (level == 3 && HasRange(data, offset + 106, 2))
            {
                int payloadLength = PacketBuffer.ToInt16Big(data[offset + 106], data[offset + 107]);
                if (HasRange(data, offset + 108, payloadLength))
                {
                    record.UserData = EncodingHelper.SliceBytes(data, offset + 108, payloadLength);
                    int position = offset + 108 + payloadLength;
                    if (HasRange(data, position, 2))
                    {
                        int secondaryLength = PacketBuffer.ToInt16Big(data[position], data[position + 1]);
                        if (HasRange(data, position + 2, secondaryLength))
                        {
                            record.ExtendedData = EncodingHelper.SliceBytes(data, position + 2, secondaryLength);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Written as start &lt;= Length - length so that a large length cannot overflow the sum
        /// start + length.
        /// </summary>
        private static bool HasRange(byte[] data, int start, int length)
        {
            return data != null && start >= 0 && length >= 0 && start <= data.Length - length;
        }

        public void ParseLongFormat(byte[] data, int offset, int level)
        {
            this.Clear();
            virtualFileName = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 1, 26), 695, 701);
            record.Date = EncodingHelper.DecodePlatformRange(data, offset + 33, 8);
            record.Time = EncodingHelper.DecodePlatformRange(data, offset + 41, 10);
            record.Destination = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 51, 25), 165, 175);
            originator = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 76, 25), 370, 376);
            creator = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 101, 25), 116, 126);
            record.ReasonCode = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 126, 2), 113, 32);
            // A reason length larger than the data left is clamped to what remains, so a short
            // buffer gives a truncated reason rather than an exception.
            int reasonLength = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 128, 3), 790, 839);
            if (!HasRange(data, offset + 131, reasonLength))
            {
                reasonLength = System.Math.Max(0, System.Math.Min(reasonLength, data.Length - (offset + 131)));
            }
            record.ReasonText = EncodingHelper.DecodePlatformRange(data, offset + 131, reasonLength);
            // Optional blocks follow the reason text; their position moves with reasonLength, e.g.
            // a 10-byte reason puts the payload length at offset+141.
            if (level == 3 && HasRange(data, offset + 131 + reasonLength, 2))
            {
                int position = offset + 131 + reasonLength;
                int payloadLength = PacketBuffer.ToInt16Big(data[position], data[position + 1]);
                if (HasRange(data, position + 2, payloadLength))
                {
                    record.UserData = EncodingHelper.SliceBytes(data, position + 2, payloadLength);
                    position += 2 + payloadLength;
                    if (HasRange(data, position, 2))
                    {
                        int secondaryLength = PacketBuffer.ToInt16Big(data[position], data[position + 1]);
                        if (HasRange(data, position + 2, secondaryLength))
                        {
                            record.ExtendedData = EncodingHelper.SliceBytes(data, position + 2, secondaryLength);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destination and originator are swapped here: the header's originator becomes this
        /// record's destination, as fits a reply going back.
        /// </summary>
        public void ReadFromReader(VirtualFileHeader header)
        {
            virtualFileName = header.GetVirtualFileName();
            record.Date = header.GetFileDate();
            record.Time = header.GetFileTime();
            fileId = header.GetUserData();
            record.Destination = header.GetOriginator();
            originator = header.GetDestination();
            record.UserData = header.GetRecordBytes();
        }

        public void WriteVirtualFile(PacketBuffer packet, int level, CertificateRecord certificate, object owner, bool useStoredSignature)
        {
            packet.WriteText("E");
            packet.WriteBoundedString(virtualFileName, 26, "Virtual File Name");
            if (level < 2)
            {
                packet.WriteBoundedString("", 9, "Reserved");
                packet.WriteBoundedString(record.Date, 6, "Virtual File Date");
                packet.WriteBoundedString(record.Time, 6, "Virtual File Time");
            }
            else
            {
                packet.WriteBoundedString("", 3, "Reserved");
                packet.WriteBoundedString(record.Date, 8, "Virtual File Date");
                packet.WriteBoundedString(record.Time, 10, "Virtual File Time");
            }
            packet.WriteBoundedString("", 8, "User Data");
            packet.WriteBoundedString(record.Destination, 25, "Destination");
            packet.WriteBoundedString(originator, 25, "Originator");
            // At level 3, two length-prefixed blocks follow: payload then signature, each with a
            // two-byte big-endian length. Lengths above 65535 lose their high bits.
            if (level == 3)
            {
                if (useStoredSignature)
                {
                    byte[] payload = record.UserData;
                    byte[] signature = record.ExtendedData;
                    packet.WriteByteValue(payload.Length >> 8 & 255);
                    packet.WriteByteValue(payload.Length & 255);
                    packet.WriteBytes(payload);
                    packet.WriteByteValue(signature.Length >> 8 & 255);
                    packet.WriteByteValue(signature.Length & 255);
                    packet.WriteBytes(signature);
                }
                else if (certificate != null)
                {
                    byte[] payload = record.UserData;
                    // Signs the BuildHeaderBytes output without base64, headers or chain; the
                    // detached result is kept in record.ExtendedData so a later resend can reuse it.
                    SmimeMessage smime = new SmimeMessage(null, owner);
                    smime.SetApplyBase64(false);
                    smime.GetConfigValue("IncludeHeaders=false");
                    smime.GetConfigValue("IncludeInternalHeaders=false");
                    smime.SetSigningId(certificate);
                    smime.SetContent(BuildHeaderBytes(level));
                    smime.SetIncludeCertChain(false);
                    smime.SignMultipart();
                    byte[] signature = (byte[])smime.GetContent();
                    packet.WriteByteValue(payload.Length >> 8 & 255);
                    packet.WriteByteValue(payload.Length & 255);
                    packet.WriteBytes(payload);
                    packet.WriteByteValue(signature.Length >> 8 & 255);
                    packet.WriteByteValue(signature.Length & 255);
                    packet.WriteBytes(signature);
                    record.ExtendedData = signature;
                }
                else
                {
                    // Without a certificate, four zero bytes mean two empty blocks, and both
                    // stored buffers are cleared to match.
                    packet.WriteBytes(new byte[4]);
                    record.UserData = new byte[0];
                    record.ExtendedData = new byte[0];
                }
            }
            else
            {
                record.UserData = new byte[0];
                record.ExtendedData = new byte[0];
            }
        }

        public void WriteResponse(PacketBuffer packet, int level, CertificateRecord certificate, object owner, bool useStoredSignature)
        {
            // An empty creator defaults to the originator, and an empty reason text to the
            // standard text for the reason code, before any bytes are written.
            if (EncodeStream.GetStringLength<string>(creator, 185, 142) == 0)
            {
                creator = originator;
            }
            if (EncodeStream.GetStringLength<string>(record.ReasonText, 761, 718) == 0)
            {
                record.ReasonText = OdetteFtpHelper.GetSessionAbortText(record.ReasonCode);
            }
            byte[] reasonBytes = EncodingHelper.EncodeAsciiText(record.ReasonText);
            packet.WriteText("N");
            packet.WriteBoundedString(virtualFileName, 26, "Virtual File Name");
            if (level < 2)
            {
                packet.WriteBoundedString("", 9, "Reserved");
                packet.WriteBoundedString(record.Date, 6, "Virtual File Date");
                packet.WriteBoundedString(record.Time, 6, "Virtual File Time");
            }
            else
            {
                packet.WriteBoundedString("", 6, "Reserved");
                packet.WriteBoundedString(record.Date, 8, "Virtual File Date");
                packet.WriteBoundedString(record.Time, 10, "Virtual File Time");
            }
            packet.WriteBoundedString(record.Destination, 25, "Destination");
            packet.WriteBoundedString(originator, 25, "Originator");
            packet.WriteBoundedString(creator, 25, "Creator");
            packet.WriteNumericText((long)record.ReasonCode, 2, "Reason code");
            // The three-digit length counts ASCII-encoded bytes of the reason, not characters.
            packet.WriteNumericText((long)reasonBytes.Length, 3, "Reason text length");
            packet.WriteBytes(reasonBytes);
            if (level == 3)
            {
                if (useStoredSignature)
                {
                    byte[] payload = record.UserData;
                    byte[] signature = record.ExtendedData;
                    packet.WriteByteValue(payload.Length >> 8 & 255);
                    packet.WriteByteValue(payload.Length & 255);
                    packet.WriteBytes(payload);
                    packet.WriteByteValue(signature.Length >> 8 & 255);
                    packet.WriteByteValue(signature.Length & 255);
                    packet.WriteBytes(signature);
                }
                else if (certificate != null)
                {
                    byte[] payload = record.UserData;
                    SmimeMessage smime = new SmimeMessage(null, owner);
                    smime.SetApplyBase64(false);
                    smime.GetConfigValue("IncludeHeaders=false");
                    smime.GetConfigValue("IncludeInternalHeaders=false");
                    smime.SetSigningId(certificate);
                    smime.SetContent(BuildHeaderBytes(level));
                    smime.SetIncludeCertChain(false);
                    smime.SignMultipart();
                    byte[] signature = (byte[])smime.GetContent();
                    packet.WriteByteValue(payload.Length >> 8 & 255);
                    packet.WriteByteValue(payload.Length & 255);
                    packet.WriteBytes(payload);
                    packet.WriteByteValue(signature.Length >> 8 & 255);
                    packet.WriteByteValue(signature.Length & 255);
                    packet.WriteBytes(signature);
                    record.ExtendedData = signature;
                }
                else
                {
                    packet.WriteBytes(new byte[4]);
                    record.UserData = new byte[0];
                    record.ExtendedData = new byte[0];
                }
            }
            else
            {
                record.UserData = new byte[0];
                record.ExtendedData = new byte[0];
            }
        }
    }
}
