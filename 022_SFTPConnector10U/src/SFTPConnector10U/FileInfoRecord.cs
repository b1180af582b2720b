/*
 * Holds one file's attribute set and converts it to and from a PacketBuffer, choosing the fields
 * by a presence bitmask and a protocol version number. The reading constructor first sets every
 * field to a default, then reads the mask, then a mode byte for version 4 and up, then each field
 * whose bit is set, in the fixed order that the version requires. Write sends the same order, but
 * first trims the mask to the bits that version may carry. Reader and writer must stay in step
 * field by field, because one missing or extra read shifts every later value in the packet.
 */
namespace SFTPConnector10U
{
    using System;

    internal sealed class FileInfoRecord
    {
        /// <summary>
        /// Bitmask of which fields follow on the wire. For example, 1 is size, 4 is permissions, 8
        /// is access time, 0x100 adds an extra 32-bit value after each time, and 0x80000000 adds
        /// extension pairs.
        /// </summary>
        internal int presenceFlags;
        /// <summary>
        /// Read as a byte only for version 4 and up. It defaults to 1, and its bit 2 marks the
        /// record as encrypted.
        /// </summary>
        internal int mode;
        /// <summary>
        /// Derived and never written: it comes from mode bit 2 for version 4 and up, and from
        /// permissions bit 0x4000 below version 4.
        /// </summary>
        internal bool isEncrypted;
        internal long size;
        /// <summary>
        /// Read only for version 6 with bit 0x400. None of Write's masks include 0x400, so this
        /// value is never sent.
        /// </summary>
        internal long changedTime;
        /// <summary>
        /// Below version 4 it is built from a 32-bit number on the wire; from version 4 it is read
        /// and written as a string.
        /// </summary>
        internal string owner;
        internal string group;
        internal int permissions;
        internal long accessTime;
        /// <summary>
        /// Extra 32-bit value that follows the access time when bit 0x100 is set.
        /// </summary>
        internal int accessTimeExt;
        internal long modifiedTime;
        internal int modifiedTimeExt;
        internal long createdTime;
        /// <summary>
        /// Write sends this under bit 0x100, but the reading constructor discards the matching wire
        /// value, so after a read it stays 0.
        /// </summary>
        internal int createdTimeExt;
        internal string checksum;
        internal int userId;
        internal int groupId;
        internal int attributes;
        internal string extraData;
        internal int blockId;
        internal string extraText;
        /// <summary>
        /// Top bit of presenceFlags. When it is set, the record ends with a count and that many
        /// string pairs, which the reader skips.
        /// </summary>
        public static readonly uint extensionMask = 0x80000000;
        /// <summary>
        /// Wire times are multiplied by this on read and divided by it on write. A wire value of
        /// 1700 becomes 1700000 in memory, and a stored 1700999 writes back as 1700.
        /// </summary>
        public static readonly long timeScale = 1000L;
        /// <summary>
        /// Empty record with no presence bits. Write on it emits only the zero mask, plus the mode
        /// byte for version 4 and up.
        /// </summary>
        internal FileInfoRecord()
        {
            this.presenceFlags = 0;
            this.mode = 1;
            this.isEncrypted = false;
            this.size = 0L;
            this.changedTime = 0L;
            this.owner = "";
            this.group = "";
            this.permissions = 0;
            this.accessTime = 0L;
            this.accessTimeExt = 0;
            this.modifiedTime = 0L;
            this.modifiedTimeExt = 0;
            this.createdTime = 0L;
            this.createdTimeExt = 0;
            this.checksum = "";
            this.userId = 0;
            this.groupId = 0;
            this.attributes = 0;
            this.extraData = "";
            this.blockId = 0;
            this.extraText = "";
        }

        /// <summary>
        /// Parses one attribute block starting at the packet's current read position. Bits that do
        /// not apply to the given version are ignored, so the same flags can mean different layouts
        /// in different versions.
        /// </summary>
        internal FileInfoRecord(PacketBuffer packet, int version)
        {
            this.presenceFlags = 0;
            this.mode = 1;
            this.isEncrypted = false;
            this.size = 0L;
            this.changedTime = 0L;
            this.owner = "";
            this.group = "";
            this.permissions = 0;
            this.accessTime = 0L;
            this.accessTimeExt = 0;
            this.modifiedTime = 0L;
            this.modifiedTimeExt = 0;
            this.createdTime = 0L;
            this.createdTimeExt = 0;
            this.checksum = "";
            this.userId = 0;
            this.groupId = 0;
            this.attributes = 0;
            this.extraData = "";
            this.blockId = 0;
            this.extraText = "";
            // Must be read first, because every later read depends on these bits.
            this.presenceFlags = packet.ReadUInt32();
            if (version >= 4)
            {
                this.mode = packet.ReadByte();
                this.isEncrypted = (this.mode & 2) == 2;
            }
            if ((this.presenceFlags & 1) == 1)
            {
                this.size = packet.ReadUInt64();
            }
            if ((version >= 6) && ((this.presenceFlags & 0x400) == 0x400))
            {
                this.changedTime = packet.ReadUInt64();
            }
            // Below version 4, owner and group arrive as two 32-bit numbers under bit 2 and are
            // turned into strings through RandomSource.JoinValues. From version 4 they arrive as
            // two strings under bit 0x80.
            if (version < 4)
            {
                if ((this.presenceFlags & 2) == 2)
                {
                    this.owner = RandomSource.JoinValues<object, object>("", packet.ReadUInt32(), '̡', 0x378);
                    this.group = RandomSource.JoinValues<object, object>("", packet.ReadUInt32(), 'ϭ', 0x3b4);
                }
            }
            else if ((this.presenceFlags & 0x80) == 0x80)
            {
                this.owner = packet.ReadBigNumber();
                this.group = packet.ReadBigNumber();
            }
            if ((this.presenceFlags & 4) == 4)
            {
                this.permissions = packet.ReadUInt32();
                if (version < 4)
                {
                    // Only the old layout takes the encrypted flag from permissions; newer
                    // versions already set it from the mode byte.
                    this.isEncrypted = (this.permissions & 0x4000) == 0x4000;
                }
            }
            // Below version 4, bit 8 carries two 32-bit times, stored into accessTime and
            // createdTime. From version 4, each time is 64-bit under its own bit (8, 0x10 or
            // 0x20), with an optional extra value under 0x100.
            if (version < 4)
            {
                if ((this.presenceFlags & 8) == 8)
                {
                    this.accessTime = packet.ReadUInt32() * timeScale;
                    this.createdTime = packet.ReadUInt32() * timeScale;
                }
            }
            else
            {
                if ((this.presenceFlags & 8) == 8)
                {
                    this.accessTime = packet.ReadUInt64() * timeScale;
                    if ((this.presenceFlags & 0x100) == 0x100)
                    {
                        this.accessTimeExt = packet.ReadUInt32();
                    }
                }
                if ((this.presenceFlags & 0x10) == 0x10)
                {
                    this.modifiedTime = packet.ReadUInt64() * timeScale;
                    if ((this.presenceFlags & 0x100) == 0x100)
                    {
                        this.modifiedTimeExt = packet.ReadUInt32();
                    }
                }
                if ((this.presenceFlags & 0x20) == 0x20)
                {
                    this.createdTime = packet.ReadUInt64() * timeScale;
                    if ((this.presenceFlags & 0x100) == 0x100)
                    {
                        // This value is read only to advance the packet; it is not kept.
                        packet.ReadUInt32();
                    }
                }
                // The bit 0x8000 time and its extra value are read only to keep the read position
                // aligned; nothing is stored.
                if ((this.presenceFlags & 0x8000) == 0x8000)
                {
                    packet.ReadUInt64();
                    if ((this.presenceFlags & 0x100) == 0x100)
                    {
                        packet.ReadUInt32();
                    }
                }
            }
            if ((version >= 4) && ((this.presenceFlags & 0x40) == 0x40))
            {
                this.checksum = packet.ReadBigNumber();
            }
            // The user ID needs version 5 and up; the group ID after it is present only from
            // version 6.
            if ((version >= 5) && ((this.presenceFlags & 0x200) == 0x200))
            {
                this.userId = packet.ReadUInt32();
                if (version >= 6)
                {
                    this.groupId = packet.ReadUInt32();
                }
            }
            if (version >= 6)
            {
                if ((this.presenceFlags & 0x800) == 0x800)
                {
                    this.attributes = packet.ReadByte();
                }
                if ((this.presenceFlags & 0x1000) == 0x1000)
                {
                    this.extraData = packet.ReadBigNumber();
                }
                if ((this.presenceFlags & 0x2000) == 0x2000)
                {
                    this.blockId = packet.ReadUInt32();
                }
                if ((this.presenceFlags & 0x4000) == 0x4000)
                {
                    this.extraText = packet.ReadBigNumber();
                }
            }
            // presenceFlags is widened to long with sign extension, so a negative flags value
            // still matches. For example, -2147483648 becomes 0xFFFFFFFF80000000, and masking it
            // with 0x80000000 gives 0x80000000.
            if ((this.presenceFlags & ((long) extensionMask)) == ((long) extensionMask))
            {
                // Each extension is a pair of strings. Both are read and dropped so that the
                // packet ends up positioned after the block.
                int num = packet.ReadUInt32();
                for (int i = 0; i < num; i++)
                {
                    packet.ReadBigNumber();
                    packet.ReadBigNumber();
                }
            }
        }

        /// <summary>
        /// Serializes in the order the reading constructor expects, but only for the bits the
        /// version mask allows. The extension block and changedTime are never written.
        /// </summary>
        public void Write(PacketBuffer packet, int version)
        {
            int num;
            // Trims the mask to the bits each version can carry. For example, flags 0x1F with
            // version 4 give 0x1F & 0x1FD = 0x1D, dropping bit 2, while version 3 keeps 0x1F & 15
            // = 0x0F.
            if (version >= 6)
            {
                num = this.presenceFlags & 0x7bfd;
            }
            else if (version >= 5)
            {
                num = this.presenceFlags & 0x3fd;
            }
            else if (version >= 4)
            {
                num = this.presenceFlags & 0x1fd;
            }
            else
            {
                num = this.presenceFlags & 15;
            }
            // The trimmed mask is written and drives every check below, so a reader never sees a
            // bit without its data.
            packet.WriteUInt32(num);
            if (version >= 4)
            {
                packet.AppendByteInt(this.mode);
            }
            if ((num & 1) == 1)
            {
                packet.WriteUInt64(this.size);
            }
            if (version < 4)
            {
                if ((num & 2) == 2)
                {
                    // When GetStringLength reports zero, owner or group is set to "0". This
                    // changes the record's own fields, not just the output.
                    if (HttpFileReceiver.GetStringLength<string>(this.owner, 0x35, '`') == 0)
                    {
                        this.owner = "0";
                    }
                    if (HttpFileReceiver.GetStringLength<string>(this.group, 470, 'ƃ') == 0)
                    {
                        this.group = "0";
                    }
                    // If ParseInt throws, the catch writes 0 so that the number of fields stays
                    // fixed.
                    try
                    {
                        packet.WriteUInt32(ValueHolder.ParseInt<string>(this.owner, 0x164, 0x133));
                    }
                    catch (Exception)
                    {
                        packet.WriteUInt32(0);
                    }
                    try
                    {
                        packet.WriteUInt32(ValueHolder.ParseInt<string>(this.group, 0x244, 0x213));
                    }
                    catch (Exception)
                    {
                        packet.WriteUInt32(0);
                    }
                }
            }
            else if ((num & 0x80) == 0x80)
            {
                packet.WriteString(this.owner);
                packet.WriteString(this.group);
            }
            if ((num & 4) == 4)
            {
                packet.WriteUInt32(this.permissions);
            }
            if (version >= 4)
            {
                if ((num & 8) == 8)
                {
                    // Integer division truncates, dropping the part of the stored time below
                    // timeScale.
                    packet.WriteUInt64(this.accessTime / timeScale);
                    if ((num & 0x100) == 0x100)
                    {
                        packet.WriteUInt32(this.accessTimeExt);
                    }
                }
                if ((num & 0x10) == 0x10)
                {
                    packet.WriteUInt64(this.modifiedTime / timeScale);
                    if ((num & 0x100) == 0x100)
                    {
                        packet.WriteUInt32(this.modifiedTimeExt);
                    }
                }
                if ((num & 0x20) == 0x20)
                {
                    packet.WriteUInt64(this.createdTime / timeScale);
                    if ((num & 0x100) == 0x100)
                    {
                        packet.WriteUInt32(this.createdTimeExt);
                    }
                }
            }
            else if ((num & 8) == 8)
            {
                // The old layout sends two 32-bit slots holding accessTime and createdTime,
                // matching the order in which the reader fills them.
                packet.WriteUInt32((int) (this.accessTime / timeScale));
                packet.WriteUInt32((int) (this.createdTime / timeScale));
            }
            if ((version >= 4) && ((num & 0x40) == 0x40))
            {
                packet.WriteString(this.checksum);
            }
            if ((version >= 5) && ((num & 0x200) == 0x200))
            {
                packet.WriteUInt32(this.userId);
                if (version >= 6)
                {
                    packet.WriteUInt32(this.groupId);
                }
            }
            if (version >= 6)
            {
                if ((num & 0x800) == 0x800)
                {
                    packet.AppendByteInt(this.attributes);
                }
                if ((num & 0x1000) == 0x1000)
                {
                    packet.WriteString(this.extraData);
                }
                if ((num & 0x2000) == 0x2000)
                {
                    packet.WriteUInt32(this.blockId);
                }
                if ((num & 0x4000) == 0x4000)
                {
                    packet.WriteString(this.extraText);
                }
            }
        }

        /// <summary>
        /// Replaces the whole mask; Write still trims it by version.
        /// </summary>
        public void SetFlags(int flags)
        {
            this.presenceFlags = flags;
        }

        public void SetMode(int value)
        {
            this.mode = value;
        }

        /// <summary>
        /// Returns the value in scaled units, which is the wire value times timeScale.
        /// </summary>
        public long GetCreatedTime()
        {
            long num = this.createdTime;
            return num;
        }
    }
}
