/*
 * Manages a pooled character buffer and the views used to read it. Matcher is a position in a
 * CharBuffer, and the other view types read fixed layouts at that position. RecordPointer reads
 * 6-unit records: a tag short, a length short and a 64-bit link. ListNode and ErrorText read
 * 12-unit slots: a value, a next link and a count. SlabAllocator carves 12-unit slots from one
 * buffer into size classes, keeps free blocks on per-class lists headed by detached ListNodes, and
 * falls back to a head, end and tail region when a list is empty. InitBuckets must run after
 * Reserve, because it reads memory and baseCell.
 */
namespace EltaFen {

/// <summary>
/// Reads one 6-unit record field in place: a short at offset, a second short at offset + 1, and a
/// 64-bit link starting at offset + 2.
/// </summary>
internal sealed class FieldCursor {
	private CharBuffer store;
	internal int offset;

	public FieldCursor(CharBuffer buffer, int position) {
		store = buffer;
		offset = position;
	}

	public FieldCursor Clone() {
		return new FieldCursor(store, offset);
	}

	public short ReadShort() {
		short value = (short)store.ReadChar(offset);
		return value;
	}

	public void WriteShort(short value) {
		store.WriteChar(offset, (char) value);
	}

	public short ReadNextShort() {
		short value = (short)store.ReadChar(offset + 1);
		return value;
	}

	public void WriteNextShort(short value) {
		store.WriteChar(offset + 1, (char) value);
	}

	public void AddToNextShort(short value) {
		WriteNextShort((short) (ReadNextShort() + value));
	}

	/// <summary>
	/// A stored position of 0 means no link, so offset 0 can never be used as a link target.
	/// </summary>
	public Matcher ReadLink() {
		int position = (int)store.ReadInt64(offset + 2);
		if (position == 0) {
			return null;
		}
		return new Matcher(store, position);
	}

	public void WriteLink(Matcher link) {
		store.WriteInt64(offset + 2, link == null ? 0 : link.GetOffset());
	}

	public RecordPointer AsRecord() {
		Matcher record = new RecordPointer(store, offset);
		return record as RecordPointer;
	}
}

/// <summary>
/// Holds a detached copy of one record field. RecordPointer uses it as its backing store when bgw.t
/// is set.
/// </summary>
internal sealed class RecordValue {
	public Matcher Link;
	public short Tag;
	public short Length;

	public RecordValue() { }

	/// <summary>
	/// Reads the link at offset + 2, the tag at offset and the length at offset + 1 in one step.
	/// </summary>
	public RecordValue(FieldCursor cursor) { Link = cursor.ReadLink(); Tag = cursor.ReadShort(); Length = cursor.ReadNextShort(); }

	public RecordValue Clone() {
		RecordValue copy = new RecordValue();
		copy.Tag = Tag;
		copy.Length = Length;
		// The link is re-wrapped at the same position, so moving the copy's Matcher leaves the
		// original's offset unchanged.
		copy.Link = Link == null ? null : Link.Clone();
		return copy;
	}

	internal sealed class SharedState {
		internal ObjectList Buffer;
		internal TextBuffer Owner;
		internal OperationInfo Tracker;

		internal SharedState() {
		}
	}
}

/// <summary>
/// Pairs a buffer with an offset. The static As* helpers wrap that same position in another view
/// type without copying any data.
/// </summary>
internal class Matcher {
	public CharBuffer store;
	public int offset;
	internal FieldCursor cursor;

	public Matcher(CharBuffer buffer, int position) {
		store = buffer;
		offset = position;
	}

	public int GetOffset() {
		return offset;
	}

	public void SetOffset(int position) {
		offset = position;
	}

	public void Advance(int count) {
		offset += count;
	}

	public char ReadChar() {
		char value = store.ReadChar(offset);
		return value;
	}

	public void WriteChar(char value) {
		store.WriteChar(offset, value);
	}

	public Matcher Clone() {
		return new Matcher(store, offset);
	}

	public static NodeCursor AsCell(Matcher source) {
		return new NodeCursor(source.store, source.offset);
	}

	public static ErrorText AsValue(Matcher source) {
		return new ErrorText(source.store, source.offset);
	}

	/// <summary>
	/// Only this conversion accepts null; the other As* helpers dereference source directly.
	/// </summary>
	public static RecordPointer AsRecordPointer(Matcher source) {
		if (source == null) {
			return null;
		}
		return new RecordPointer(source.store, source.offset);
	}

	public static ListNode AsSlot(Matcher source) {
		return new ListNode(source.store, source.offset);
	}
}

internal sealed partial class RecordPointer : Matcher {
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	internal struct Header {
		internal SolviTiaor Info;
	}

	private RecordValue record;

	/// <summary>
	/// Detached mode: all reads and writes go to the supplied RecordValue, and no buffer or cursor
	/// is used.
	/// </summary>
	public RecordPointer(RecordValue value) : base(null, -1) {
		bgw = new JarManifestWriter.ReservedMarker();
		cursor = null;
		record = value;
		bgw.t = true;
		store = null;
	}

	/// <summary>
	/// Buffer mode: the cursor starts at the record's own position, so field access reads the
	/// buffer directly.
	/// </summary>
	public RecordPointer(CharBuffer buffer, int position) : base(buffer, position) {
		bgw = new JarManifestWriter.ReservedMarker();
		cursor = new FieldCursor(buffer, position);
	}

	/// <summary>
	/// Records are 6 units wide, so field 2 of a record at offset 100 starts at 112.
	/// </summary>
	public FieldCursor FieldAt(int index) {
		return new FieldCursor(store, offset + index * 6);
	}

	/// <summary>
	/// Copies all three parts of source into field index of this record.
	/// </summary>
	public void CopyRecordField(int index, FieldCursor source) {
		FieldCursor target = new FieldCursor(store, offset + index * 6);
		target.WriteNextShort(source.ReadNextShort());
		target.WriteShort(source.ReadShort());
		target.WriteLink(source.ReadLink());
	}

	/// <summary>
	/// Each accessor below checks bgw.t first, so the same call reads the RecordValue in detached
	/// mode or the buffer in buffer mode.
	/// </summary>
	public short GetTag() {
		if (bgw.t) {
			return record.Tag;
		}
		return cursor.ReadShort();
	}

	public void SetTag(short value) {
		if (bgw.t) {
			record.Tag = value;
		} else {
			cursor.WriteShort(value);
		}
	}

	public short GetLength() {
		if (bgw.t) {
			return record.Length;
		}
		return cursor.ReadNextShort();
	}

	public short SetLength(short value) {
		if (bgw.t) {
			record.Length = value;
		} else {
			cursor.WriteNextShort(value);
		}
		return value;
	}

	/// <summary>
	/// The sum is cast back to short, so any result above 32767 wraps around to a negative value.
	/// </summary>
	public void AddLength(short value) {
		SetLength((short)(GetLength() + value));
	}

	public RecordValue Snapshot() {
		if (bgw.t) {
			return record.Clone();
		}
		return new RecordValue(cursor);
	}

	/// <summary>
	/// Only the link reference is stored, so this record and the value then share the same Matcher
	/// object.
	/// </summary>
	public void Restore(RecordValue value) {
		if (bgw.t) {
			record.Length = value.Length; record.Tag = value.Tag; record.Link = value.Link;
		} else {
			cursor.WriteNextShort(value.Length); cursor.WriteShort(value.Tag); cursor.WriteLink(value.Link);
		}
	}

	public Matcher GetLink() {
		if (bgw.t) {
			return record.Link;
		}
		return cursor.ReadLink();
	}

	public Matcher SetLink(Matcher link) {
		if (bgw.t) {
			record.Link = link;
		} else {
			cursor.WriteLink(link);
		}
		return link;
	}

	/// <summary>
	/// Moves this pointer forward by one record and retargets the cursor, creating the cursor if
	/// there is none. It returns the same object, not a copy.
	/// </summary>
	public RecordPointer Next() {
		offset += 6;
		if (cursor == null) {
			cursor = new FieldCursor(store, offset);
		} else {
			cursor.offset = offset;
		}
		return this;
	}

	/// <summary>
	/// Moves this same pointer back by one record, to offset - 6, and builds a new cursor there. It
	/// returns this object.
	/// </summary>
	public new RecordPointer Clone() {
		offset -= 6;
		cursor = new FieldCursor(store, offset);
		return this;
	}

	public void Skip(int count) {
		offset += count * 6;
		if (cursor != null) {
			cursor.offset = offset;
		}
	}

	public FieldCursor GetCursor() {
		return cursor;
	}

	/// <summary>
	/// Both copies share the same RecordValue, so in detached mode a write through one is seen
	/// through the other.
	/// </summary>
	public RecordPointer Duplicate() {
		RecordPointer copy = new RecordPointer(store, offset);
		copy.record = record;
		copy.bgw.t = bgw.t;
		return copy;
	}

	/// <summary>
	/// Returns a pointer count records away from this one; count 3 from offset 60 gives 78.
	/// </summary>
	public RecordPointer OffsetBy(int count) {
		RecordPointer copy = new RecordPointer(store, offset + count * 6);
		copy.record = record;
		copy.bgw.t = bgw.t;
		return copy;
	}

	public static Matcher ToPointer(RecordPointer pointer) {
		return new Matcher(pointer.store, pointer.offset);
	}
}

internal sealed class SocketIo {
	public long counter;
	public long total;
	public long mark;

	public SocketIo() {
	}
}

/// <summary>
/// sizes[c] is the slot count of class c. bucketIndex[words - 1] gives the class chosen for a
/// request of words slots, from 1 to 128. Memory is split into three regions. head grows up toward
/// end, end shrinks down toward head, and tail grows down toward state.Sink.bge.
/// </summary>
internal sealed class SlabAllocator {
	public short[] sizes;
	public short[] bucketIndex;
	public CharBuffer memory;
	public long pendingSlots;
	public Matcher baseCell;
	public Matcher tail;
	public Matcher head;
	public Matcher end;
	public ListNode[] buckets;
	private DeflaterBase.StateHolder state;

	public SlabAllocator(ValueHolder sink) {
		state = new DeflaterBase.StateHolder();
		state.Level = 0;
		this.sizes = new short[ClassCount];
		bucketIndex = new short[128];
		buckets = new ListNode[ClassCount];
		state.Sink = sink;
	}

	private void ReleaseMemory() {
		if (state.Level > 0) {
			state.Level = 0;
			if (memory != null) {
				memory = null;
			}
		}
	}

	/// <summary>
	/// Each slot takes 12 units and the result is masked to 32 bits; 3 slots give 36.
	/// </summary>
	private long ByteSize(int slots) {
		long bytes = 4294967295L & (8 * slots + 4 * slots);
		return bytes;
	}

	/// <summary>
	/// Keeps the first sizes[to] slots of block and returns the rest to the free lists. If no class
	/// matches the remainder exactly, the next smaller class takes one piece and the rest goes to
	/// its own class.
	/// </summary>
	private void SplitBlock(Matcher block, int from, int to) {
		int remaining = this.sizes[from] - this.sizes[to];
		Matcher rest = block.Clone();
		rest.SetOffset((int)(block.GetOffset() + ByteSize(this.sizes[to])));
		int index = bucketIndex[remaining - 1];
		if (this.sizes[index] != remaining) {
			index = index - 1;
			int part = this.sizes[index];
			buckets[index].PushHead(rest, part);
			rest.Advance((int)ByteSize(part));
			remaining -= part;
		}
		buckets[bucketIndex[remaining - 1]].PushHead(rest, remaining);
	}

	/// <summary>
	/// Starts from state.Level and subtracts the end-minus-head gap, the tail-minus-bge gap and the
	/// bytes held on every free list.
	/// </summary>
	public long ComputeFreeBytes() {
		long free = state.Level - (end.offset - head.offset) - (tail.offset - state.Sink.bge.offset);
		for (long index = 0; index < ClassCount; index++) {
			free -= SlotAlignment * this.sizes[(int)index] * buckets[(int)index].GetValue();
		}
		return free;
	}

	/// <summary>
	/// Empties every class list into one chain. Each block is merged with the blocks that follow it
	/// while they carry the 0xFFFF free marker, and a merged block's count is set to 0 so it is
	/// skipped later. The chain is then redistributed: pieces of 128 slots go to the last class,
	/// and the rest is split to fit the classes.
	/// </summary>
	private void RebuildFreeLists() {
		ErrorText pending = (ErrorText)memory.CreateView();
		if (head.GetOffset() != end.GetOffset()) {
			head.WriteChar('\0');
		}
		ErrorText last = new ErrorText(pending.store, pending.address);
		last.SetNext(null);

		for (int index = 0; index < ClassCount; index++) {
			while (buckets[index].HasNext()) {
				ErrorText block = Matcher.AsValue(buckets[index].PopHead());
				if (block.GetCount() == 0L) {
					continue;
				}
				int start = block.address;
				while (true) {
					// start stays fixed while the count grows, so each pass looks just past the
					// merged run. A 2-slot block at A checks A + 24, and after it absorbs 3 slots
					// it checks A + 60.
					ErrorText following = new ErrorText(block.store, (int)(start + block.GetCount() * 12L));
					if ((following.GetValue() & 65535L) != 65535L) {
						break;
					}
					block.SetCount(block.GetCount() + following.GetCount());
					following.SetCount(0L);
				}
				last.InsertAfter(block);
				last = new ErrorText(block.store, block.address);
			}
		}

		while (pending.HasNext()) {
			ErrorText block = Matcher.AsValue(pending.PopHead());
			int count = (int)block.GetCount();
			if (count == 0) {
				continue;
			}
			while (count > 128) {
				buckets[ClassCount - 1].PushHead(ErrorText.AsPointer(block), 128);
				count -= 128;
				block = new ErrorText(block.store, block.AdvanceBy(128));
			}
			int index = bucketIndex[count - 1];
			if (this.sizes[index] != count) {
				index = index - 1;
				int part = count - this.sizes[index];
				ErrorText rest = new ErrorText(block.store, block.address);
				rest.AdvanceBy(count - part);
				buckets[part - 1].PushHead(ListNode.ToBlock(rest), part);
			}
			buckets[index].PushHead(ListNode.ToBlock(block), this.sizes[index]);
		}
		// Allows 8192 allocations from the tail region before AllocateFromLarger rebuilds the
		// lists again.
		pendingSlots = 8192;
	}

	public void InitBuckets() {
		for (int index = 0; index < buckets.Length; index++) {
			buckets[index] = new ListNode();
		}

		state.Sink.bge = baseCell.Clone();

		end = new Matcher(memory, baseCell.GetOffset() + state.Level);

		// Gives about seven eighths of the pool to the tail region, rounded down to a multiple of
		// 12. With 1 MiB, 1048576 / 8 / 12 = 10922, and 12 * 10922 * 7 = 917448.
		int reserved = SlotAlignment * (state.Level / 8 / SlotAlignment * 7);
		tail = new Matcher(memory, end.GetOffset() - reserved);

		head = tail.Clone();
		// Zero forces a list rebuild the first time AllocateFromLarger runs.
		pendingSlots = 0;
	}

	/// <summary>
	/// Allocates a pool of the given size in megabytes.
	/// </summary>
	public bool Reserve(int megabytes) {
		// The buffer is reallocated only when the size changes, and the method returns true in
		// every case.
		int bytes = megabytes << 20;
		if (state.Level != bytes) {
			ReleaseMemory();
			memory = new CharBuffer(bytes);
			baseCell = new Matcher(memory, CharBuffer.Offset);
			state.Level = bytes;
		}
		return true;
	}

	/// <summary>
	/// Looks first in the requested class, after a rebuild if one is due. Then it takes the first
	/// non-empty larger class and splits the block. As a last resort it carves downward from tail,
	/// and it returns null once the gap to bge is no bigger than the request.
	/// </summary>
	private Matcher AllocateFromLarger(int sizeClass) {
		int index = sizeClass;
		if (pendingSlots == 0) {
			RebuildFreeLists();
			if (buckets[index].HasNext()) {
				return buckets[index].PopHead();
			}
		}

		do {
			if ((index = index + 1) == ClassCount) {
				pendingSlots--;
				int bytes = (int) ByteSize(this.sizes[sizeClass]);
				if ((tail.GetOffset() - state.Sink.bge.GetOffset()) <= bytes) {
					return null;
				}
				tail.Advance(-bytes);
				return tail.Clone();
			}
		} while (!buckets[index].HasNext());

		Matcher block = buckets[index].PopHead();
		this.SplitBlock(block, index, sizeClass);
		return block;
	}

	/// <summary>
	/// Takes a free block of the class first, then bumps head. If the bump passes end, it is undone
	/// and the request goes to AllocateFromLarger.
	/// </summary>
	public Matcher TakeBucketBlock(int words) {
		int index = bucketIndex[words - 1];
		if (buckets[index].HasNext()) {
			return buckets[index].PopHead();
		}
		Matcher block = head.Clone();
		head.Advance((int) ByteSize(this.sizes[index]));
		if (head.GetOffset() > end.GetOffset()) {
			head.Advance((int) (-ByteSize(this.sizes[index])));
			return AllocateFromLarger(index);
		}
		return block;
	}

	/// <summary>
	/// Hands out one 12-unit slot, first by moving end down toward head, then from class 0, then
	/// from larger classes.
	/// </summary>
	public Matcher ExtendEnd() {
		if (end.GetOffset() != head.GetOffset()) {
			end.Advance(-SlotAlignment);
			return end.Clone();
		}
		if (buckets[0].HasNext()) {
			return buckets[0].PopHead();
		}
		return AllocateFromLarger(0);
	}

	/// <summary>
	/// Copies whole 12-unit slots as three 64-bit words at +0, +4 and +8. The do/while means count
	/// must be at least 1.
	/// </summary>
	private void CopyCells(Matcher target, Matcher source, int count) {
		CharBuffer buffer = source.store;
		int to = target.offset;
		int from = source.offset;
		do {
			buffer.WriteInt64(to, buffer.ReadInt64(from));
			buffer.WriteInt64(to + 4, buffer.ReadInt64(from + 4));
			buffer.WriteInt64(to + 8, buffer.ReadInt64(from + 8));

			to += 12;
			from += 12;
		} while ((count = count - 1) != 0);
	}

	/// <summary>
	/// If words and words + 1 fall in the same class, the block already has room and is returned as
	/// it is. Otherwise the contents move to a larger block. If that allocation fails, null is
	/// returned and the old block is kept.
	/// </summary>
	public Matcher GrowBlock(Matcher block, int words) {
		int current = bucketIndex[words - 1];
		int next = bucketIndex[words - 1 + 1];
		if (current == next) {
			return block;
		}
		Matcher target = TakeBucketBlock(words + 1);
		if (target != null) {
			CopyCells(target, block, words);
			buckets[current].PushHead(block, words);
		}
		return target;
	}

	/// <summary>
	/// When a free block of the new class is available, the data moves there and the old block is
	/// freed at its full class size. Otherwise the old block is split in place.
	/// </summary>
	public Matcher MergeBlocks(Matcher block, int oldWords, int newWords) {
		int from = bucketIndex[oldWords - 1];
		int to = bucketIndex[newWords - 1];
		if (from == to) {
			return block;
		}
		if (buckets[to].HasNext()) {
			Matcher target = buckets[to].PopHead();
			CopyCells(target, block, newWords);
			buckets[from].PushHead(block, this.sizes[from]);
			return target;
		}
		this.SplitBlock(block, from, to);
		return block;
	}

	public void ReturnBlock(Matcher block, int words) {
		int index = bucketIndex[words - 1];
		buckets[index].PushHead(block, this.sizes[index]);
	}

	/// <summary>
	/// A slot freed exactly at tail is marked free and handed back by moving tail up one slot. Any
	/// other slot joins the class 0 list.
	/// </summary>
	public void ReleaseBlock(Matcher block) {
		if (block.offset == tail.offset) {
			block.store.WriteInt64(block.offset, 4294967295L);
			tail.Advance(SlotAlignment);
		} else {
			buckets[0].PushHead(block, 1);
		}
	}

	/// <summary>
	/// Moves tail up past each run of free-marked blocks and counts them per class, zeroing their
	/// values. It then removes that many zero-valued nodes from each class list and lowers the
	/// list's count.
	/// </summary>
	public void CoalesceFreeBlocks() {
		int[] counts = new int[ClassCount];
		ListNode node = Matcher.AsSlot(tail.Clone());
		while ((node.GetValue() & 65535L) == 65535L) {
			ErrorText block = Matcher.AsValue(ListNode.ToBlock(node));
			ErrorText next = new ErrorText(block.store, block.address);
			next.AdvanceBy((int)next.GetCount());
			tail.SetOffset(next.address);
			counts[bucketIndex[(int)(block.GetCount() - 1L)]]++;
			block.SetValue(0L);
			node = Matcher.AsSlot(tail.Clone());
		}

		for (int index = 0; index < ClassCount; index++) {
			node = buckets[index];
			while (counts[index] != 0) {
				while (node.GetNext().GetValue() == 0L) {
					node.RemoveNext();
					buckets[index].SetValue(buckets[index].GetValue() - 1L);
					if ((counts[index] = counts[index] - 1) == 0) {
						break;
					}
				}
				node = node.GetNext();
			}
		}
	}

	public Matcher ResizeBlock(Matcher block, int words) {
		int index = bucketIndex[words - 1];
		// This applies only to blocks within 16384 units above tail that lie no higher than the
		// first free block of their class. That free block is read without a null check, so the
		// list must not be empty.
		if (block.offset <= tail.offset + 16384 && !(block.offset > buckets[index].GetNext().address)) {
			Matcher target = buckets[index].PopHead();
			CopyCells(target, block, words);
			words = this.sizes[index];
			if (block.offset == tail.offset) {
				tail.Advance((int)ByteSize(words));
			} else {
				buckets[index].PushHead(block, words);
			}
			return target;
		}
		return block;
	}

	public static int BaseClasses = 4, SmallClasses = 4, MediumClasses = 4;
	/// <summary>
	/// Integer division gives (131 - 4 - 8 - 12) / 4 = 26, so ClassCount is 38.
	/// </summary>
	public static int LargeClasses = (131 - BaseClasses - 2 * SmallClasses - 3 * MediumClasses) / 4;
	public static int SlotAlignment = 12, ClassCount = BaseClasses + SmallClasses + MediumClasses + LargeClasses;
}

/// <summary>
/// A node with no store is a detached list head: its value field counts the entries and its next
/// link is held in memory. A node with a store reads its value at address and its next link at
/// address + 4.
/// </summary>
internal class ListNode {
	internal CharBuffer store;
	internal int address;
	private long localValue;
	internal ErrorText owner;
	private TableLookup.OwnerHolder detachedNext = new TableLookup.OwnerHolder();

	public ListNode() {
		this.store = null;
	}

	public ListNode(CharBuffer buffer, int position) {
		this.store = buffer;
		address = position;
	}

	public long GetValue() {
		if (this.store == null) {
			return localValue;
		}
		return this.store.ReadInt64(address);
	}

	public void SetValue(long value) {
		if (this.store == null) {
			localValue = value;
		} else {
			this.store.WriteInt64(address, value);
		}
	}

	public ListNode GetNext() {
		if (this.store == null) {
			return this.detachedNext.Owner;
		}
		int next = (int) this.store.ReadInt64(address + 4);
		if (next == 0) {
			return null;
		}
		return new ListNode(this.store, next);
	}

	public void SetNext(ListNode next) {
		if (this.store == null) {
			this.detachedNext.Owner = next;
		} else {
			this.store.WriteInt64(address + 4, next == null ? 0 : next.address);
		}
	}

	public bool HasNext() {
		return GetNext() != null;
	}

	public void InsertAfter(ListNode node) {
		node.SetNext(GetNext());
		SetNext(node);
	}

	public void RemoveNext() {
		SetNext(GetNext().GetNext());
	}

	/// <summary>
	/// The list must be non-empty; the first node is unlinked and the head's count drops by one.
	/// </summary>
	public Matcher PopHead() {
		ListNode first = GetNext();
		this.RemoveNext();
		SetValue(GetValue() - 1L);
		return ToBlock(first);
	}

	public static Matcher ToBlock(ListNode node) {
		return new Matcher(node.store, node.address);
	}

	/// <summary>
	/// Links block right after this head, stamps it with the 0xFFFFFFFF free marker and its slot
	/// count, and raises the head's count.
	/// </summary>
	public void PushHead(Matcher block, int count) {
		ErrorText node = Matcher.AsValue(block);
		this.InsertAfter(node);
		node.SetValue(4294967295L);
		node.SetCount(count);
		SetValue(GetValue() + 1L);
	}
}

/// <summary>
/// Adds the slot count stored at address + 8, or held in memory when the node is detached.
/// </summary>
internal sealed class ErrorText : ListNode {
	private TimeStampInfo.TimeStampValue localCount = new TimeStampInfo.TimeStampValue();

	public ErrorText(CharBuffer buffer, int position) : base(buffer, position) {}

	public ErrorText() { }

	public long GetCount() {
		if (this.store == null) {
			return localCount.Ticks;
		}
		return this.store.ReadInt64(address + 8);
	}

	public void SetCount(long count) {
		if (this.store == null) {
			localCount.Ticks = count;
		} else {
			this.store.WriteInt64(address + 8, count);
		}
	}

	public static Matcher AsPointer(ErrorText node) {
		return new Matcher(node.store, node.address);
	}

	/// <summary>
	/// Moves this node forward by count 12-unit slots and returns the new address.
	/// </summary>
	public int AdvanceBy(int count) {
		address += count * 12;
		return address;
	}
}
}
