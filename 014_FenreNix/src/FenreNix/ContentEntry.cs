/*
 * Reads and writes a position for a record either as a 32-bit value eight bytes past H in D, or in
 * the linked entry's Ticks when D is null, and steps H across 12-byte records.
 */
namespace FenreNix {
    internal sealed class ContentEntry : ConstantTableAu {
        private ContentEntry linked;
        private ContentInfoCollection.ValueEntry entry;
        public ContentEntry(MemoryBuffer buffer, int offset) : base(buffer, offset) {
        }
        public ContentEntry() {
        }
        public long GetPosition() {
            bool hasBuffer = !(D == null);
            long position;
            if (hasBuffer) {
                // The value is read as an unsigned 32-bit number at H plus 8 and widened to long.
                position = D.ReadUInt32(H + 8);
            } else {
                position = entry.Ticks;
            }
            return position;
        }
        public void SetPosition(long position) {
            bool hasBuffer = !(D == null);
            if (!hasBuffer) {
                // With no D, the position lives in the entry's Ticks.
                entry.Ticks = position;
            } else {
                D.WriteUInt32(H + 8, position);
            }
        }
        public static AttributeWriter AsView(ContentEntry cursor) {
            AttributeWriter view = new AttributeWriter(cursor.D, cursor.H);
            return view;
        }
        public int Advance(int count) {
            // Each step is 12 bytes, so a count of 2 moves H forward by 24; the new H is returned.
            H += count * 12;
            int offset = H;
            return offset;
        }
    }
}
