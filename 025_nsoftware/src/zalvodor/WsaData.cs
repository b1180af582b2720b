/*
 * WsaData lays out the Winsock WSADATA record that WSAStartup fills, as byte offsets into a
 * StructBase buffer. Each offset is the previous offset plus the previous field's width, so
 * changing one width shifts every later field and StructSize. Each property reads or writes its
 * field at its offset through the StructBase helpers.
 */
namespace zalvodor
{
    using System;
    using System.ComponentModel;
    using nsoftware.Sys.Internal.Public;

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class WsaData : StructBase
    {
        private static readonly int VersionOffset = 0;
        private static readonly int HighVersionOffset = VersionOffset + 2;
        private static readonly int DescriptionOffset = HighVersionOffset + 2;
        /// <summary>
        /// The description and system-status fields are character arrays of 257 and 129 elements,
        /// each scaled by CHAR_WIDTH so the layout follows the character width that StructBase
        /// uses.
        /// </summary>
        private static readonly int SystemStatusOffset = DescriptionOffset + StructBase.CHAR_WIDTH * 257;
        private static readonly int MaxSocketsOffset = SystemStatusOffset + StructBase.CHAR_WIDTH * 129;
        private static readonly int MaxUdpDatagramOffset = MaxSocketsOffset + 2;
        private static readonly int VendorInfoOffset = MaxUdpDatagramOffset + 2;
        /// <summary>
        /// No padding is added, so the size is the plain sum. If CHAR_WIDTH is 1 and PTR_SIZE is 4,
        /// the offsets run 0, 2, 4, 261, 390, 392, 394 and the size is 398.
        /// </summary>
        private static readonly int StructSize = VendorInfoOffset + StructBase.PTR_SIZE;

        /// <summary>
        /// Overrides StructBase's Size with the summed layout size.
        /// </summary>
        protected override int Size
        {
            get { return StructSize; }
        }

        internal short Version
        {
            get { return this.ReadInt16(VersionOffset); }
            set { this.WriteInt16(VersionOffset, value); }
        }

        internal short HighVersion
        {
            get { return this.ReadInt16(HighVersionOffset); }
            set { this.WriteInt16(HighVersionOffset, value); }
        }

        internal string Description
        {
            get { return ReadCString(DescriptionOffset, MAX_STRING_LENGTH); }
            set { WriteCString(DescriptionOffset, value, MAX_STRING_LENGTH); }
        }

        internal string SystemStatus
        {
            get { return ReadCString(SystemStatusOffset, MAX_STRING_LENGTH); }
            set { WriteCString(SystemStatusOffset, value, MAX_STRING_LENGTH); }
        }

        internal short MaxSockets
        {
            get { return this.ReadInt16(MaxSocketsOffset); }
            set { this.WriteInt16(MaxSocketsOffset, value); }
        }

        internal short MaxUdpDatagram
        {
            get { return this.ReadInt16(MaxUdpDatagramOffset); }
            set { this.WriteInt16(MaxUdpDatagramOffset, value); }
        }

        internal IntPtr VendorInfo
        {
            // The last field is PTR_SIZE wide, so StructSize changes with that width, and no field
            // follows it.
            get { return this.ReadIntPtr(VendorInfoOffset); }
            set { this.WriteIntPtr(VendorInfoOffset, value); }
        }
    }
}
