/*
 * Manages a heap of 12-byte units stored one byte per char in a MemoryBuffer, together with a
 * reader over a file, a byte stream or a byte array. SlabAllocator splits the buffer at
 * reserveEnd. Tier-sized blocks are bumped upward from there by cursor, and single units are taken
 * downward from limit. Freed blocks go onto per-tier singly linked lists made of FreeNode views
 * into the buffer. When a tier list and the bump space are both empty, Refill splits a larger free
 * block, periodically runs Reclaim to coalesce neighbours, and finally borrows space below
 * reserveEnd down toward host.ahx. Reserve must run before Initialize, and Initialize before any
 * allocation, because Initialize builds the list heads and positions from origin and capacity.
 */
using System;

namespace SyleNia {
    /// <summary>
    /// Sizes are counted in units from 1 to 128: tierOffsets gives each tier's unit count and
    /// sizeToTier[n - 1] gives the tier used for n units, and every allocation path reads sizes
    /// through these two tables.
    /// </summary>
    internal sealed class SlabAllocator {

        /// <summary>
        /// Replaced by Reserve whenever the requested size changes, so positions taken from the
        /// previous buffer no longer refer to Storage.
        /// </summary>
        public MemoryBuffer Storage;

        /// <summary>
        /// Its ahx position is set to origin by Initialize, and Refill and ComputeFreeBytes measure
        /// the gap from it up to reserveEnd.
        /// </summary>
        BlockHost host;

        // Sizes in bytes
        int capacity = 0;

        public static int TierZeroCount = 4;
        public static int TierOneCount = 4;
        public static int TierTwoCount = 4;
        /// <summary>
        /// Static fields initialize in textual order, so this sees the three counts above: (131 - 4
        /// - 8 - 12) / 4 = 107 / 4 = 26 with integer division, making TierTotal 38.
        /// </summary>
        public static int TierThreeCount = (131 - TierZeroCount - 2 * TierOneCount - 3 * TierTwoCount) / 4;
        /// <summary>
        /// ByteSize, CopyBlocks, Reclaim and MemoryBuffer's spare slots all use the same 12
        /// directly, so changing this alone would desynchronize them.
        /// </summary>
        public static int BlockStride = 12;

        /// <summary>
        /// Declared after TierThreeCount for the same ordering reason; placed earlier it would read
        /// zero.
        /// </summary>
        public static int TierTotal = TierZeroCount + TierOneCount + TierTwoCount + TierThreeCount;

        // Index-to-size mapping
        public short[] tierOffsets = new short[TierTotal];

        // Size-to-index mapping
        public short[] sizeToTier = new short[128];

        /// <summary>
        /// Each head is a detached FreeNode created by Initialize whose value counts pushes minus
        /// pops, which ComputeFreeBytes relies on.
        /// </summary>
        public FreeNode[] tierLists = new FreeNode[TierTotal];

        /// <summary>
        /// Countdown of carvings below reserveEnd; Refill runs Reclaim when it finds zero, and
        /// Reclaim resets it to 8192.
        /// </summary>
        public long pendingRefills;

        /// <summary>
        /// Address of Storage's first byte, equal to MemoryBuffer.addressBias.
        /// </summary>
        public BufferPosition origin;

        /// <summary>
        /// Moves down when Refill borrows below it and up when Release, ShrinkBlock or Compact free
        /// the block sitting exactly on it.
        /// </summary>
        public BufferPosition reserveEnd;
        /// <summary>
        /// Bump pointer for tier-sized blocks, starting at reserveEnd and moving up.
        /// </summary>
        public BufferPosition cursor;
        /// <summary>
        /// Top of the block area; TakeNext lowers it one unit at a time, and bump space is
        /// exhausted once it meets cursor.
        /// </summary>
        public BufferPosition limit;

        public SlabAllocator(BlockHost c) {
            host = c;
        }

        /// <summary>
        /// With capacity already zero the Storage reference is left untouched.
        /// </summary>
        private void ReleaseStorage() {
            bool c = capacity <= 0;
            if (c) {
                return;
            }
            capacity = 0;

            c = Storage == null;
            if (c) {
                return;
            }
            Storage = null;
        }

        /// <summary>
        /// Converts units to bytes as 8c + 4c masked to 32 bits; for example 3 units give 36 bytes.
        /// </summary>
        private long ByteSize(int c) {
            long d = (0xffffffffL & ((8 * c) + (4 * c)));
            return d;
        }

        /// <summary>
        /// Keeps the first tierOffsets[e] units of the tier-d block at c in use and pushes the
        /// remainder onto free lists, as one piece when it is itself a tier size and as two
        /// otherwise. With hypothetical tier sizes 10 and 3, the 7-unit remainder starts 36 bytes
        /// past c. Tier d must hold more units than tier e, or sizeToTier is indexed below zero.
        /// </summary>
        private void SplitBlock(BufferPosition c, int d, int e) 
        {

            int f, h;

            int it = tierOffsets[d] - tierOffsets[e];

            // Cloning leaves the caller's c pointing at the kept head while k is moved to the
            // remainder.
            Object k = c.Clone();                   
            ((BufferPosition) k).SetPosition((int) (c.GetPosition() + ByteSize(tierOffsets[e])));

            // When sizeToTier's pick for the remainder has a different size, the tier just below
            // it takes the first piece and what is left goes to the tier chosen for the smaller
            // remainder.
            if (tierOffsets[sizeToTier[it - 1]] != it) {
                h = tierOffsets[f = sizeToTier[it - 1] - 1];
                tierLists[f].PushRef((BufferPosition) k, h);
                ((BufferPosition) k).Advance((int) ByteSize(h));
                it -= h;
            }
            tierLists[sizeToTier[(it - 1)]].PushRef((BufferPosition) k, it);
        }

        /// <summary>
        /// Subtracts from capacity the untouched gap between cursor and limit, the gap between
        /// host.ahx and reserveEnd, and every tier's listed blocks at 12 bytes per unit; the result
        /// is space neither unbumped nor held on a free list.
        /// </summary>
        public long ComputeFreeBytes() {
            long c;
            long d = capacity - (limit.Position - cursor.Position) - (reserveEnd.Position - host.ahx.Position);
            for (c = 0; c < TierTotal; c++) {
                d -= (BlockStride * tierOffsets[(int) c]) * tierLists[(int) ((int) c)].ReadValue();
            }

            long e = d;
            return e;
        }

        /// <summary>
        /// Coalesces in two passes. First it empties every tier list, merges each block with the
        /// run of marked cells directly after it, and appends it to a scratch list. Then it cuts
        /// each merged run into 128-unit and tier-sized pieces and pushes them back. Absorbed cells
        /// get value zero so they are skipped when popped later.
        /// </summary>
        private void Reclaim() 
        {
            int c, d, e;
            // The scratch head lives in Storage's first spare slot past capacity, so it never
            // overlaps an allocatable block.
            FreeNode f = Storage.CreateHandle();
            Object h;
            // A zero char at the cursor makes that cell fail the 0xffff test, so merging stops at
            // the start of the unbumped gap.
            bool r = cursor.GetPosition() == limit.GetPosition();
            if (!r) {
                cursor.WriteChar('\0');
            }
            // i is the scratch list's tail; clearing its link empties the list before appending.
            FreeNode i = new BufferHandle(((BufferHandle) f).buffer, ((Object)f as BufferHandle).offset);
            ((BufferHandle)i).SetNextNode(null);        


            for (c = 0; c < TierTotal; c++) {
                while (tierLists[c].HasNext()) {

                    Object k, l;
                    int n, o;

                    l = tierLists[c].PopRef();
                    h = BufferPosition.ToHandleView((BufferPosition) l);
                    // Zero marks a block already absorbed into a lower neighbour.
                    if (((BufferHandle) h).ReadValue() == 0) {
                        continue;
                    }


                    // n stays at h's start while h's value grows, so each probe lands just past
                    // the span merged so far; a 3-unit block at n first probes n + 36.
                    for (n = ((BufferHandle) h).offset; true; ) {
                        o = (int) (n + (((BufferHandle) h).ReadValue() * 12));
                        k = new BufferHandle(((BufferHandle) h).buffer, o);
                        if ((((FreeNode)((Object)k as BufferHandle)).ReadValue() & 0xffffL) != 0xffffL) {
                            break;
                        }
                        ((BufferHandle) h).W(((BufferHandle) h).ReadValue() + ((BufferHandle) k).ReadValue());
                        ((BufferHandle) k).W(0);
                    }
                    ((Object)i as BufferHandle).InsertNode((FreeNode) h);

                    // Moving the tail keeps the scratch list in pop order.
                    i = new BufferHandle(((BufferHandle) h).buffer, ((BufferHandle) h).offset);
                }
            }

            // Second pass: each merged run is redistributed by its total size in units.
            while (((BufferHandle) f).HasNext()) {
                h = BufferPosition.ToHandleView(((Object)f as BufferHandle).PopRef());
                e = (int) ((BufferHandle) h).ReadValue();
                if (e == 0) {
                    continue;
                }

                // Runs longer than 128 units are cut into 128-unit pieces for the last tier; 300
                // units yield two pieces and leave 44.
                for(; e > 128; h = new BufferHandle(((BufferHandle) h).buffer, ((BufferHandle) h).g(128))) {

                    tierLists[TierTotal - 1].PushRef(BufferHandle.V((BufferHandle) h), 128);
                    e -= 128;
                }
                FreeNode u;
                // A remainder that is not a tier size goes to the tier below sizeToTier's pick,
                // and the d leftover units are pushed on tierLists[d - 1] with size d.
                if (tierOffsets[c = sizeToTier[e - 1]] != e) {
                    d = e - tierOffsets[c = c - 1];
                    u = new BufferHandle(((BufferHandle) h).buffer, ((BufferHandle) h).offset);
                    ((BufferHandle)(u)).g(e - d);
                    tierLists[d - 1].PushRef(FreeNode.ToRef((FreeNode)((Object)u as BufferHandle)), d);
                }
                tierLists[c].PushRef(FreeNode.ToRef((FreeNode)((BufferHandle) h)), (int) tierOffsets[c]);
            }
            // Allows 8192 more carvings below reserveEnd before the next reclaim.
            this.pendingRefills = 8192;
        }

        /// <summary>
        /// Requires Reserve to have set Storage, origin and capacity. Puts seven eighths of
        /// capacity, rounded down to whole units, between reserveEnd and limit: for 1 MiB, 1048576
        /// / 8 / 12 = 10922, times 7 is 76454 units or 917448 bytes. pendingRefills starts at zero,
        /// so the first Refill reclaims.
        /// </summary>
        public void Initialize()
        {
            // Fresh detached heads discard any earlier lists and counts.
            for(int i = 0; i < tierLists.Length; ++i) {
                tierLists[i] = new FreeNode();
            }

            host.ahx = origin.Clone();

            limit = new BufferPosition(Storage, origin.GetPosition() + capacity);

            int c = BlockStride * ((capacity / 8 / BlockStride) * 7);
            reserveEnd = new BufferPosition(Storage, limit.GetPosition() - c);

            cursor = reserveEnd.Clone();
            pendingRefills = 0;
        }

        /// <summary>
        /// Takes a size in MiB (2 gives 2 &lt;&lt; 20 = 2097152 bytes) and keeps the buffer if the
        /// size is unchanged; otherwise Storage is replaced and Initialize must run again. Both
        /// paths return true.
        /// </summary>
        public bool Reserve(int c) {
            int size = c << 20;

            if (capacity == size) {
                return true;
            }

            ReleaseStorage();
            Storage = new MemoryBuffer(size);
            origin = new BufferPosition(Storage, MemoryBuffer.addressBias);
            capacity = size;

            return true;
        }

        /// <summary>
        /// Supplies a tier-c block when its list and the bump space are empty. The order is: the
        /// same list after a due reclaim, then a split of the next larger non-empty tier, then
        /// space carved below reserveEnd. It returns null when none works.
        /// </summary>
        private BufferPosition Refill(int c) {
            int d = c;


            // After Reclaim the requested tier is retried before larger tiers are searched.
            if (pendingRefills == 0) {
                Reclaim();

                if (tierLists[d].HasNext()) {
                    return tierLists[d].PopRef();
                }
            }

            Object e, f;
            do {
                // Reaching TierTotal means no larger tier has a free block; the block is carved
                // below reserveEnd only if more than its byte size remains above host.ahx.
                if (++d == TierTotal) {
                    pendingRefills--;
                    d = (int) ByteSize(tierOffsets[c]);
                    if (reserveEnd.GetPosition() - host.ahx.GetPosition() > d) {
                        reserveEnd.Advance(-d);
                        return reserveEnd.Clone();
                    }
                    return null;
                }
            } while (!tierLists[d].HasNext());

            // The larger block's head serves tier c and SplitBlock frees its tail.
            e = tierLists[d].PopRef();
            SplitBlock((BufferPosition) e, d, c);
            f = (BufferPosition) e;
            return (BufferPosition) f;
        }

        /// <summary>
        /// c is a size in units from 1 to 128, rounded to its tier via sizeToTier; the tier list is
        /// tried first, then bumping cursor, then Refill, which may yield null.
        /// </summary>
        public BufferPosition AcquireFromTier(int c) {
            int d = sizeToTier[c - 1];

            if (tierLists[d].HasNext()) {
                return tierLists[d].PopRef();
            }
            Object e;

            e = cursor.Clone();
            cursor.Advance((int) ByteSize(tierOffsets[d]));
            // The bump is undone when it passes limit, so cursor never enters the single-unit
            // space above it.
            if (cursor.GetPosition() <= limit.GetPosition()) {
                return (BufferPosition) e;
            }

            cursor.Advance((int)(-ByteSize(tierOffsets[d])));
            Object f = Refill(d);
            return (BufferPosition) f;
        }

        /// <summary>
        /// Single units come from the top, moving limit down 12 bytes and returning the unit at the
        /// new limit; only once limit meets cursor does it use the tier 0 list and then Refill(0).
        /// </summary>
        public BufferPosition TakeNext() {
            bool d = limit.GetPosition() != cursor.GetPosition();
            Object c;
            if (d) {
                limit.Advance(-BlockStride);
                return limit.Clone() as BufferPosition;
            }

            if (tierLists[0].HasNext()) {
                return tierLists[0].PopRef();
            }
            c = Refill(0);
            return (BufferPosition) c;
        }
        
        /// <summary>
        /// Copies e units from d to c as three 32-bit words each, through d's buffer; the body runs
        /// before the count is tested, so e must be at least 1.
        /// </summary>
        private void CopyBlocks(BufferPosition c, BufferPosition d, int e) {

            object f = d.Buffer;
            int h = c.Position;
            int i = d.Position;
            bool k;

            do {

                ((MemoryBuffer) f).WriteUInt32(h, ((MemoryBuffer) f).ReadUInt32(i));
                ((MemoryBuffer) f).WriteUInt32(h + 4, ((MemoryBuffer) f).ReadUInt32(i + 4));
                ((MemoryBuffer) f).WriteUInt32(h + 8, ((MemoryBuffer) f).ReadUInt32(i + 8));
                h += 12; 
                i += 12;
                k = ((e = e - 1) != 0);
            } while (k);
        }

        /// <summary>
        /// Moves a d-unit block into a fresh d + 1 unit block only when that size falls in a new
        /// tier; otherwise c already has room and is returned. On success the old block is freed
        /// with size d; if AcquireFromTier gives null, null is returned and c stays in use. d must
        /// be below 128, since sizeToTier is indexed at d.
        /// </summary>
        public BufferPosition GrowBlock(BufferPosition c, int d) {

            int e = sizeToTier[d - 1];
            int f = sizeToTier[(d - 1) + 1];
            Object h;
            Object i;

            if (e == f) {
                return (BufferPosition) c;
            }

            h = AcquireFromTier(d + 1);
            if ((BufferPosition)h != null) {
                CopyBlocks((BufferPosition) h, c, d);
                tierLists[e].PushRef(c, d);
            }
            i = (BufferPosition) h;
            return (BufferPosition) i;
        }

        /// <summary>
        /// Resizes a block from d to e units, where e falls in a lower tier than d, as SplitBlock
        /// requires; within one tier c is returned as is.
        /// </summary>
        public BufferPosition MergeBlocks(BufferPosition c, int d, int e) {

            int f = sizeToTier[d - 1];
            int h = sizeToTier[e - 1];

            Object i, k;

            if (f == h) {
                k = c;
                return (BufferPosition) k;
            }
            // A free block of the smaller tier receives the first e units and c is freed at its
            // full tier size; otherwise c is split in place.
            if (tierLists[h].HasNext()) {
                i = tierLists[h].PopRef();

                CopyBlocks((BufferPosition) i, c, e);
                tierLists[f].PushRef(c, (int) tierOffsets[f]);

                k = (BufferPosition) i;
                return (BufferPosition) k;
            }

            SplitBlock(c, f, h);
            k = c;
            return (BufferPosition) k;
        }

        /// <summary>
        /// Records the tier's full size on the list rather than d.
        /// </summary>
        public void ReturnToTier(BufferPosition c, int d) {
            int e = sizeToTier[d - 1];
            tierLists[e].PushRef(c, (int) tierOffsets[e]);
        }

        /// <summary>
        /// A unit exactly at reserveEnd is marked all ones and reserveEnd steps up past it; any
        /// other goes onto tier 0 with size 1.
        /// </summary>
        public void Release(BufferPosition c) {
            if (c.Position != reserveEnd.Position) {
                tierLists[0].PushRef(c, 1);
            } else {
                c.Buffer.WriteUInt32(c.Position, 0xffffffffL);
                reserveEnd.Advance(BlockStride);
            }
        }

        /// <summary>
        /// Advances reserveEnd over consecutive cells there whose low 16 bits read 0xffff, counting
        /// them per tier and zeroing their value, then unlinks zeroed nodes from each tier list and
        /// lowers its count.
        /// </summary>
        public void Compact() {
            Object c;
            int[] d = new int[TierTotal];
            while (true) {
                c = BufferPosition.ToWriterView(reserveEnd.Clone());
                if ((((FreeNode) c).ReadValue() & 0xffffL) != 0xffffL) {
                    break;
                }
                FreeNode e = BufferPosition.ToHandleView(FreeNode.ToRef((FreeNode) c));
                Object f = new BufferHandle(((BufferHandle) e).buffer, ((BufferHandle) e).offset);
                ((BufferHandle) f).g((int) ((BufferHandle) f).ReadValue());
                reserveEnd.SetPosition(((BufferHandle) f).offset);
                // These counts tell the unlink pass how many zeroed nodes to find in each list.
                d[sizeToTier[(int) ((FreeNode) e).ReadValue() - 1]]++;
                ((BufferHandle) e).WriteValue(0);
            }
            for(int h = 0; h < TierTotal; h++) {
                // Tiers with a zero count are not walked, and each walk ends once its count is
                // used up.
                for(c = tierLists[h]; d[h] != 0; c = ((FreeNode) c).NextNode()) {
                    while (((FreeNode) c).NextNode().ReadValue() == 0) {
                        ((FreeNode) c).RemoveNode();
                        tierLists[h].WriteValue(tierLists[h].ReadValue() - 1);
                        if (--d[h] == 0) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a d-unit block into the first free block of its tier, when c lies no more than
        /// 16384 bytes above reserveEnd and not above that free block; otherwise c is returned
        /// unchanged.
        /// </summary>
        public BufferPosition ShrinkBlock(BufferPosition c, int d) {
            int e = sizeToTier[d - 1];
            bool i;
            Object f, h;

            // If c is inside the window, the tier list must be non-empty, since its first node's
            // offset is read.
            if (c.Position > (reserveEnd.Position + 16384) ||
                c.Position > tierLists[e].NextNode().offset) {
                h = c;
                return (BufferPosition) h;
            }

            f = tierLists[e].PopRef();
            CopyBlocks((BufferPosition) f, c, d);
            // d becomes the full tier size, so the freed space is counted whole, either by raising
            // reserveEnd when c sat on it or by listing c.
            d = tierOffsets[e];
            i = (c.Position != reserveEnd.Position);
            if (!i) {
                reserveEnd.Advance((int) ByteSize(d));
            } else {
                tierLists[e].PushRef(c, d);
            }
            h = (BufferPosition) f;
            return (BufferPosition) h;
        }
    }


    /// <summary>
    /// A list node viewed at an offset in a MemoryBuffer: the 4 bytes at offset hold its value and
    /// the next 4 bytes the next node's offset, with 0 ending the list. With no buffer it is a
    /// detached head whose value and link live in the detached object. Lists are LIFO because
    /// PushRef inserts right after the head.
    /// </summary>
    internal class FreeNode {

        internal MemoryBuffer buffer;

        internal int offset;

        internal BufferHandle ownerHandle;

        private DsaKey.DsaKeyPart detached = new DsaKey.DsaKeyPart();

        public FreeNode() {
            buffer = null;
        }

        public FreeNode(MemoryBuffer a, int b) {
            buffer = a;
            offset = b;
        }

        public long ReadValue() {
            long a;

            bool b = (buffer == null);
            if (b) {
                a = detached.Offset;
            } else {
                a = buffer.ReadUInt32(offset);
            }
            return a;
        }

        public void WriteValue(long a) {
            if (buffer == null) {
                detached.Offset = a;
            } else {
                buffer.WriteUInt32(offset, a);
            }
        }

        /// <summary>
        /// A new FreeNode view is built on each call, so two calls never return the same object.
        /// </summary>
        public FreeNode NextNode() {
            int a;
            Object b;
            bool d = (buffer == null);

            if (d) {
                b = detached.Source;
            } else {
                a = (int) buffer.ReadUInt32(offset + 4);
                if (a == 0) {
                    b = null;
                } else {
                    b = new FreeNode(buffer, a);
                }
            }
            return (FreeNode) b;
        }

        public void SetNextNode(FreeNode a) 
        {
            bool b = (buffer == null);
            if (b) {
                detached.Source = a;
            } else {
                // Null is stored as offset 0.
                buffer.WriteUInt32(offset + 4, a == null ? 0 : a.offset);
            }
        }

        public bool HasNext() {
            bool a = (NextNode() != null);
            return a;
        }

        /// <summary>
        /// a must take the old successor before this node's link is overwritten, or the rest of the
        /// list is lost.
        /// </summary>
        public void InsertNode(FreeNode a) {
            a.SetNextNode(NextNode());
            SetNextNode(a);
        }

        public void RemoveNode() {
            SetNextNode(NextNode().NextNode());
        }

        /// <summary>
        /// Unlinks the first node after this head and lowers the count; callers test HasNext first,
        /// as on an empty list NextNode is null.
        /// </summary>
        public BufferPosition PopRef() {
            Object a = NextNode();
            RemoveNode();
            WriteValue(ReadValue() - 1);
            Object b = ToRef((FreeNode) a);
            return (BufferPosition) b;
        }

        public static BufferPosition ToRef(FreeNode a) {
            Object b = new BufferPosition(a.buffer, a.offset);
            return (BufferPosition) b;
        }

        /// <summary>
        /// Inserts a after the head, writes all ones into its value before calling W with size b,
        /// then raises the head's count.
        /// </summary>
        public void PushRef(BufferPosition a, int b) {
            Object d = BufferPosition.ToHandleView(a);
            InsertNode((FreeNode) ((BufferHandle) d));
            ((BufferHandle) d).WriteValue(0xffffffffL);
            ((BufferHandle) d).W(b);

            WriteValue(ReadValue() + 1);
        }
    }

    /// <summary>
    /// Linked cell like FreeNode, except its next offset is the 4 bytes at Offset itself; without a
    /// buffer the link lives in the next field, and the parameterless constructor gives Offset -1.
    /// </summary>
    internal sealed class BufferCell {
        public int Offset;

        private BufferCell next;
        private DsaKey.DsaSeedInfo link = new DsaKey.DsaSeedInfo();

        public BufferCell(MemoryBuffer a, int b) {
            link.Seed = a;
            Offset = b;
        }

        public BufferCell() {
            Offset = -1;
        }

        public BufferCell Successor() {
            long a;
            Object b;

            if (link.Seed == null) {
                b = next;
            } else {
                a = link.Seed.ReadUInt32(Offset);
                if (a == 0) {
                    b = null;
                } else {
                    b = new BufferCell(link.Seed, (int) a);
                }
            }
            return (BufferCell) b;
        }

        public void SetSuccessor(BufferCell a) {

            if (link.Seed == null) {
                next = a;
            } else {
                link.Seed.WriteUInt32(Offset, a == null ? 0 : a.Offset);
            }

        }

        public static BufferPosition ToRef(BufferCell a) {
            Object b = new BufferPosition(a.link.Seed, a.Offset);
            return (BufferPosition) b;
        }
    }


    /// <summary>
    /// Keeps one byte per char and maps address p to index p - addressBias. The array has 24 chars
    /// beyond the requested length, giving two spare 12-byte slots for CreateHandle and CreateRef.
    /// </summary>
    internal sealed class MemoryBuffer {
        private char[] chars;
        private int length;
        public static int addressBias = 0x530040;



        public MemoryBuffer(int b) {
            chars = new char[b + 12 + 12];
            length = b;
        }

        /// <summary>
        /// First spare slot, at address length + addressBias.
        /// </summary>
        public BufferHandle CreateHandle() {
            Object b = new BufferHandle(this, length + addressBias);
            return (BufferHandle) b;
        }

        /// <summary>
        /// Second spare slot, 12 bytes after the first.
        /// </summary>
        public BufferPosition CreateRef() {
            Object b = new BufferPosition(this, length + addressBias + 12);
            return (BufferPosition) b;
        }

        public char[] ReadChars(int b, int c) {
            Object d = new char[c];
            int e;

            for (e = 0; e < c; e++) {
                ((char[]) d)[e] = chars[b + e - addressBias];
            }

            Object f;
            f = (char[]) d;
            return f as char[];
        }

        public void WriteChars(int b, char[] c) {

            int d;

            for (d = 0; d < c.Length; d++) {
                chars[b + d - addressBias] = c[d];
            }
        }

        public char ReadChar(int b) {
            char c = chars[b - addressBias];
            return c;
        }

        public void WriteChar(int b, char c) {
            chars[b - addressBias] = c;
        }

        /// <summary>
        /// Little-endian: the char at b is the low byte. The shifts run in int, so a top byte of
        /// 0x80 or more gives a negative sum, and the 0xffffffffL mask restores the unsigned value.
        /// </summary>
        public long ReadUInt32(int b) {
            char c = ReadChar(b);
            char d = ReadChar(b + 1);
            char e = ReadChar(b + 2);
            char f = ReadChar(b + 3);
            long h = 0xffffffffL & ((f << 24) + (e << 16) + (d << 8) + c);
            return h;
        }

        /// <summary>
        /// Stores the low 32 bits low byte first, so 0x11223344 is written as 0x44, 0x33, 0x22,
        /// 0x11.
        /// </summary>
        public void WriteUInt32(int b, long c) {
            char d, e, f, h;

            d = (char) ((c >> 24) & 0xffL);
            e = (char) ((c >> 16) & 0xffL);
            f = (char) ((c >> 8) & 0xffL);
            h = (char) (c & 0xffL);

            WriteChar(b, h);
            WriteChar(b + 1, f);
            WriteChar(b + 2, e);
            WriteChar(b + 3, d);
        }

        /// <summary>
        /// Same little-endian layout over two chars.
        /// </summary>
        public int ReadUInt16(int b) {
            char c = ReadChar(b);
            char d = ReadChar(b + 1);
            int e = 0xffff & ((d << 8) + c);
            return e;
        }

        public void WriteUInt16(int b, int c) {
            char d = (char) ((c >> 8) & 0xff);
            char e = (char) (c & 0xff);
            WriteChar(b, e);
            WriteChar(b + 1, d);
        }

        /// <summary>
        /// Copies d bytes from c to b from the lowest address up; if b lies above c and the ranges
        /// overlap, later reads see bytes already copied.
        /// </summary>
        public void CopyRange(BufferPosition b, BufferPosition c, int d) {
            int e = c.GetPosition();
            int f = b.GetPosition();

            int h;
            for (h = 0; h < d; h++) {
                chars[f + h - addressBias] = chars[e + h - addressBias];
            }
        }
    }



    /// <summary>
    /// Reads from one source: a FileWriter, a ByteStream or a byte array, checked in that order by
    /// every method. Writing, SkipForward and SetLength need a file and throw IOException
    /// otherwise. For a ByteStream the position is tracked in streamPosition.
    /// </summary>
    internal sealed class DataStream {

        // Byte array input source
        private byte[] buffer {
            get {
                return state.K;
            }
            set {
                state.K = value;
            }
        }
        private long streamPosition {
            get {
                return state.e;
            }
            set {
                state.e = value;
            }
        }
        /// <summary>
        /// Holds the values behind buffer and streamPosition in its K and e fields.
        /// </summary>
        private SinkWriteStream.Placeholder state = new SinkWriteStream.Placeholder();

        private FileWriter file;

        // The current read position in the byte array
        private int position;

        private ByteStream stream;

        /// <summary>
        /// Each constructor clears all sources and sets exactly one.
        /// </summary>
        public DataStream(string b, string c) {
            buffer = null;
            file = null;
            position = 0;
            stream = null;
            streamPosition = 0;
            file = new FileWriter(b, c);
        }

        public DataStream(FileHandle b, string c) {
            file = null;
            buffer = null;
            position = 0;
            stream = null;
            streamPosition = 0;
            file = new FileWriter(b, c);
        }

        public DataStream(byte[] b) {
            file = null;
            buffer = null;
            position = 0;
            stream = null;
            streamPosition = 0;
            // The array kept is the one ByteArrayHelper.I returns for b.
            buffer = (Object)ByteArrayHelper.I(b) as byte[];
        }

        public DataStream(ByteStream b) {
            file = null;
            buffer = null;
            position = 0;
            stream = null;
            streamPosition = 0;

            stream = b;
        }

        public DataStream(FileWriter b) {
            file = null;
            buffer = null;
            position = 0;
            stream = null;
            streamPosition = 0;

            file = b;
        }

        public bool IsFileBacked() {
            bool b = (file != null);
            return b;
        }

        /// <summary>
        /// Throws IOException for array- or stream-backed instances.
        /// </summary>
        public FileWriter GetFile() {
            Object b;

            if (file == null) {
                throw new System.IO.IOException("Not a RandomAccessFile!");
            }

            b = file;
            return (FileWriter) b;
        }

        /// <summary>
        /// The array path throws past the end; the stream path passes on J's result and advances
        /// streamPosition only when it is non-negative.
        /// </summary>
        public int ReadUnsignedByte() {
            int b;

            if (file != null) {
                b = file.I();
            } else {
                if (stream != null) {
                    b = stream.J();
                    if (b >= 0) {
                        streamPosition++;
                    }
                } else {
                    if (position >= buffer.Length) {
                        throw new System.IO.IOException("Byte array index out of bounds.");
                    }
                    b = buffer[position++] & 0xff;
                }
            }
            return b;
        }

        /// <summary>
        /// The array path returns -1 at the end and otherwise clamps d: length 10, position 7 and d
        /// 5 copy 3 bytes and return 3.
        /// </summary>
        public int ReadInto(byte[] b, int c, int d) {
            int f;

            if (file != null) {
                f = file.t(b, c, d);
            } else {
                if (stream != null) {
                    f = stream.K(b, c, d);
                    if (f > 0) {
                        streamPosition += f;
                    }
                } else {
                    if (position >= buffer.Length) {
                        f = -1;
                    } else {
                        if (d > buffer.Length - position) {
                            d = buffer.Length - position;
                        }
                        ArrayUtil.p(buffer, position, b, c, d);

                        position += d;
                        f = d;
                    }
                }
            }
            return f;
        }

        public int Read(byte[] b) {
            int c = ReadInto(b, 0, b.Length);
            return c;
        }

        /// <summary>
        /// The array path clamps like ReadInto; the stream path adds b to streamPosition before
        /// calling eK.
        /// </summary>
        public int SkipBytes(int b) {
            int c;

            if (file != null) {
                c = file.Q(b);
                return c;
            }

            if (stream != null) {
                streamPosition += b;
                c = (int) stream.eK(b);
            } else {
                if (position >= buffer.Length) {
                    c = -1;
                } else {
                    if (b > buffer.Length - position) {
                        b = buffer.Length - position;
                    }
                    position += b;
                    c = b;
                }
            }
            return c;
        }

        public void SkipForward(int b) {
            if (file != null) {
                file.V(b);
            } else {
                throw new System.IO.IOException();
            }
        }

        public void WriteAll(byte[] b) {
            if (file != null) {
                file.m(b);
            } else {
                throw new System.IO.IOException();
            }
        }

        public void WriteRange(byte[] b, int c, int d) {
            if (file != null) {
                file.H(b, c, d);
            } else {
                throw new System.IO.IOException();
            }
        }

        public long GetPosition() {
            long b;

            if (file != null) {
                b = file.Q();
            } else {
                if (stream != null) {
                    b = streamPosition;
                } else {
                    b = position;
                }
            }
            return b;
        }

        /// <summary>
        /// For a stream it moves back by streamPosition and then forward by b through eK; the array
        /// path accepts 0 through the array length inclusive.
        /// </summary>
        public void SeekTo(long b) {

            if (file != null) {
                file.A(b);
            } else {
                if (stream != null) {
                    stream.eK(-streamPosition);
                    stream.eK(b);
                    streamPosition = b;
                } else {
                    if (b >= 0 && b <= buffer.Length) {
                        position = (int) b;
                    } else {
                        throw new System.IO.IOException("Array index out of bounds.");
                    }
                }
            }
        }

        /// <summary>
        /// For a stream, the current position plus what r reports.
        /// </summary>
        public long Length {
            get {
                long b;

                if (file != null) {
                    b = file.o;
                } else {
                    if (stream != null) {
                        b = streamPosition + stream.r();
                    } else {
                        b = buffer.Length;
                    }
                }
                return b;
            }
        }

        public void SetLength(long b) {

            if (file != null) {
                file.P(b);
            } else {
                throw new System.IO.IOException();
            }
        }


        public void Flush() {
            if (file != null) {
                file.D();
            }
        }


        /// <summary>
        /// Unlike ReadUnsignedByte, the stream path throws at the end of input instead of returning
        /// a negative value.
        /// </summary>
        public byte ReadByteValue() {
            byte b;

            if (file != null) {
                b = file.Co();
            } else {
                if (stream != null) {
                    int value = stream.J();
                    if (value < 0) {
                        throw new System.IO.IOException("End of input reached.");
                    }
                    streamPosition++;
                    b = (byte) value;
                } else {
                    if (position == buffer.Length) {
                        throw new System.IO.IOException("End of input reached.");
                    }

                    b = buffer[position++];
                }
            }
            return b;
        }
    }
}
