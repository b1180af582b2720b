/*
 * Reads and writes a 64-bit offset, stored 8 bytes past the current index in the shared source or
 * in a local field when there is no source, and steps the index forward in units of 12.
 */
namespace ZipOpsc
{
    using System;

    internal sealed class ZipCursor : CursorBase
    {
        /// <summary>
        /// Holds the offset only while Source is null.
        /// </summary>
        private long F;

        public ZipCursor(CursorSource spanReader, int count) : base(spanReader, count)
        {
        }

        public ZipCursor() : base()
        {
        }

        public long GetOffset()
        {
            return Source != null ? Source.ReadInt64(base.Index + 8) : this.F;
        }

        public void SetOffset(long value)
        {
            if (Source != null)
            {
                Source.WriteInt64(base.Index + 8, value);
            }
            else
            {
                this.F = value;
            }
        }

        public static CursorView CreateView(ZipCursor span)
        {
            return new CursorView(span.Source, span.Index);
        }

        public int Advance(int v)
        {
            // Each step is 12, so Advance(2) from index 0 moves to 24 and returns 24.
            base.Index += v * 12;
            return base.Index;
        }
    }
}
