using System.Runtime.InteropServices;

namespace QuadeRix
{
    /// <summary>
    /// Session start record: holds the fields read from or written to one fixed-width record and
    /// keeps the single-letter flags and numeric codes in wire form.
    /// </summary>
    internal sealed class SessionHeader
    {
        private const int VALUE000 = 0;
        private const int VALUE001 = 1;
        private const int VALUE002 = 2;
        private const int VALUE003 = 1;
        private const int VALUE004 = 2;
        private const int VALUE005 = 4;
        private const int VALUE006 = 5;
        private string remoteSsid;
        private string remotePassword;
        private string userData;
        private string specialLogic;
        private string capabilities;
        private string confirmFlag;
        private int creditCount;
        private byte[] terminator;
        private ConnectAsyncResult.ConnectionDetails details = new ConnectAsyncResult.ConnectionDetails();

        public SessionHeader()
        {
            Reset();
        }

        public void Reset()
        {
            remoteSsid = "";
            remotePassword = "";
            userData = "";
            details.host = "Y";
            details.name = "N";
            specialLogic = "N";
            capabilities = "B";
            confirmFlag = "N";
            details.port = 1;
            details.timeout = 2048;
            creditCount = 99;
            // Reset restores the defaults a fresh header writes: buffer size 2048, credit 99,
            // capabilities "B" (both directions), confirm flag "N".
            terminator = SessionBase.crLfBytesCr;
        }

        public string GetRemoteSsid()
        {
            return remoteSsid;
        }

        public string GetRemotePassword()
        {
            return remotePassword;
        }

        public string GetHeaderCode()
        {
            return details.host;
        }

        public string GetHeaderLabel()
        {
            return details.name;
        }

        public string GetConfirmFlag()
        {
            return confirmFlag;
        }

        public string GetCapabilities()
        {
            return capabilities;
        }

        public string GetUserData()
        {
            return userData;
        }

        /// <summary>
        /// Maps the capability letter to 0 (B), 1 (S) or 2 (R); any other letter, including empty,
        /// reads as 0, the same as "B".
        /// </summary>
        public int GetCapabilityCode()
        {
            int code;
            if (EncodingHelper.EqualsIgnoreCaseText(capabilities, "B"))
            {
                code = 0;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(capabilities, "S"))
            {
                code = 1;
            }
            else if (EncodingHelper.EqualsIgnoreCaseText(capabilities, "R"))
            {
                code = 2;
            }
            else
            {
                code = 0;
            }
            return code;
        }

        public int GetDataBufferSize()
        {
            return details.timeout;
        }

        public int GetCreditCount()
        {
            return creditCount;
        }

        /// <summary>
        /// Maps the stored level 1, 2, 4, 5 to 0..3. Any unknown level maps to 3, so the highest
        /// known level is the fallback, not the lowest.
        /// </summary>
        public int GetPacketType()
        {
            int packetType;
            switch (details.port)
            {
                case 1:
                    packetType = 0;
                    break;
                case 2:
                    packetType = 1;
                    break;
                case 4:
                    packetType = 2;
                    break;
                case 5:
                    packetType = 3;
                    break;
                default:
                    packetType = 3;
                    break;
            }
            return packetType;
        }

        public bool IsConfirmed()
        {
            return IsYes(confirmFlag);
        }

        public void SetRemoteSsid(string value)
        {
            remoteSsid = value;
        }

        public void SetRemotePassword(string value)
        {
            remotePassword = value;
        }

        public void SetHeaderCode(string value)
        {
            details.host = value;
        }

        public void SetConfirmFlag(string value)
        {
            confirmFlag = value;
        }

        public void SetCapabilities(string value)
        {
            capabilities = value;
        }

        public void SetUserData(string value)
        {
            userData = value;
        }

        /// <summary>
        /// Inverse of GetCapabilityCode; an out-of-range code stores "B", so a round trip of 7
        /// returns 0.
        /// </summary>
        public void SetCapabilityCode(int value)
        {
            if (value == 0)
            {
                capabilities = "B";
            }
            else if (value == 2)
            {
                capabilities = "R";
            }
            else if (value == 1)
            {
                capabilities = "S";
            }
            else
            {
                capabilities = "B";
            }
        }

        public void SetDataBufferSize(int value)
        {
            details.timeout = value;
        }

        public void SetCreditCount(int value)
        {
            creditCount = value;
        }

        /// <summary>
        /// Inverse of GetPacketType; codes above 3 or below 0 store level 5.
        /// </summary>
        public void SetPacketType(int value)
        {
            switch (value)
            {
                case 0:
                    details.port = 1;
                    break;
                case 1:
                    details.port = 2;
                    break;
                case 2:
                    details.port = 4;
                    break;
                case 3:
                    details.port = 5;
                    break;
                default:
                    details.port = 5;
                    break;
            }
        }

        public void SetConfirmFromBool(bool value)
        {
            confirmFlag = ToFlag(value);
        }

        private bool IsYes(string value)
        {
            return EncodingHelper.EqualsIgnoreCaseText(value, "Y");
        }

        private string ToFlag(bool value)
        {
            return value ? "Y" : "N";
        }

        /// <summary>
        /// True only when the level is 5 or above and the flag reads "Y"; at lower levels the flag
        /// is never written, so it is ignored.
        /// </summary>
        public bool IsFullyConfirmed()
        {
            return details.port >= 5 && IsYes(confirmFlag);
        }

        /// <summary>
        /// Fields sit at fixed offsets after a one-byte record code at offset: level 1, id 2..26,
        /// password 27..34, buffer 35..39, capability 40, then three one-byte flags 41..43, credit
        /// 44..46. Reset runs first so the flag keeps "N" when the level is below 5.
        /// </summary>
        public void ParseRecord(byte[] data, int offset)
        {
            Reset();
            details.port = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 1, 1), 880, 801);
            remoteSsid = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 2, 25), 607, 597);
            remotePassword = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 27, 8), 473, 467);
            details.timeout = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 35, 5), 662, 711);
            capabilities = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 40, 1), 61, 55);
            details.name = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 41, 1), 748, 742);
            details.host = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 42, 1), 782, 772);
            specialLogic = EnumParser.TrimText<string>(EncodingHelper.DecodePlatformRange(data, offset + 43, 1), 574, 564);
            creditCount = NumberParser.ParseIntValue<string>(EncodingHelper.DecodePlatformRange(data, offset + 44, 3), 9, 88);
            // The confirm byte at 47 exists only from level 5 on; offsets 48..51 are reserved and
            // skipped.
            if (details.port >= 5)
            {
                confirmFlag = EncodingHelper.DecodePlatformRange(data, offset + 47, 1).Trim();
            }
            // User data at 52..59 and one terminator byte at 60; the record therefore spans 61
            // bytes from offset.
            userData = EncodingHelper.DecodePlatformRange(data, offset + 52, 8).Trim();
            terminator = EncodingHelper.SliceBytes(data, offset + 60, 1);
        }

        /// <summary>
        /// Writes the same layout ParseRecord reads, so the field widths here and the offsets there
        /// must change together.
        /// </summary>
        public void WriteRecord(PacketBuffer packet)
        {
            packet.WriteText("X");
            packet.WriteText(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)details.port, 671, 658));
            packet.WriteBoundedString(remoteSsid, 25, "Remote SSID code");
            packet.WriteBoundedString(remotePassword, 8, "Remote Password");
            packet.WriteNumericText((long)details.timeout, 5, "Data Exchange Buffer Size");
            packet.WriteBoundedString(capabilities, 1, "Send/Receive Capabilities");
            packet.WriteText(details.name);
            packet.WriteText(details.host);
            packet.WriteText(specialLogic);
            packet.WriteNumericText((long)creditCount, 3, "Credit");
            // Below level 5 the confirm byte and the four reserved bytes are written as five
            // blanks, keeping the user data at the same position.
            if (details.port < 5)
            {
                packet.WriteBoundedString("", 5, "Reserved");
            }
            else
            {
                packet.WriteText(IsFullyConfirmed() ? "Y" : "N");
                packet.WriteBoundedString("", 4, "Reserved");
            }
            packet.WriteBoundedString(userData, 8, "User Data");
            packet.WriteBytes(terminator);
        }

        public bool IsSendCapable()
        {
            return EncodingHelper.EqualsIgnoreCaseText(capabilities, "B") || EncodingHelper.EqualsIgnoreCaseText(capabilities, "S");
        }

        public bool IsReceiveCapable()
        {
            return EncodingHelper.EqualsIgnoreCaseText(capabilities, "B") || EncodingHelper.EqualsIgnoreCaseText(capabilities, "R");
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ThreadHolder
        {
            internal System.Threading.Thread[] Threads;
        }
    }
}
