/*
 * Keeps a growable byte array plus a used length in the state struct and edits it in place: Set,
 * Append and Replace write bytes, Remove and Reset shrink the length, and ToArray and the string
 * methods read them back out. All writes that can outgrow the array go through Grow first, which
 * enlarges it by a quarter beyond the needed size. Search helpers (IndexOf, LastIndexOf, AreEqual)
 * are static over plain arrays, and the instance overloads pass state.y bounded by length. Text is
 * turned into bytes and back with the name held in state.h, which SetEncoding can replace.
 */
using System.Text;

namespace shared30q
{
	internal sealed class ByteBuffer
	{
		/// <summary>
		/// Count of bytes in use; state.y is usually longer, and bytes past this index are not
		/// content.
		/// </summary>
		private int length;
		private JR.K state;

		/// <summary>
		/// Sets the flag that Grow checks after it reallocates the array.
		/// </summary>
		public void s(bool collectOnGrow)
		{
			state.S = collectOnGrow;
		}

		internal ByteBuffer()
		{
			state.h = kn.L<Encoding>(TTs.q(), 'Ɲ', 'Ƣ') as string;
			state.S = false;
			// state.bpe of -1 tells Reset to keep whatever array has grown to.
			state.y = new byte[256];
			state.bpe = -1;
		}

		internal ByteBuffer(string text) : this(TTs.Xk(text))
		{
		}

		internal ByteBuffer(byte[] data)
			: this(data, 0, data.Length)
		{
		}

		internal ByteBuffer(byte[] data, int offset, int count)
		{
			state.h = kn.L<Encoding>(TTs.q(), 'ϕ', 'Ϫ') as string;
			state.S = false;
			// state.y is still null here, so Set always takes its else branch and builds a new
			// array.
			state.bpe = -1;
			Set(data, offset, count);
		}

		internal ByteBuffer(int capacity)
		{
			state.h = kn.L<Encoding>(TTs.q(), 'ƣ', 'Ɯ') as string;
			state.S = false;
			state.y = new byte[capacity];
			// Recording the capacity lets Reset drop a grown array and return to this size.
			state.bpe = capacity;
		}

		internal ByteBuffer SetEncoding(string encodingName)
		{
			state.h = encodingName;
			return this;
		}

		internal void Reset()
		{
			length = 0;
			// With a fixed capacity, an array grown past it is replaced by a fresh one of that
			// size; otherwise the array is kept and only length is cleared.
			if (state.bpe != -1 && state.y.Length != state.bpe)
			{
				state.y = new byte[state.bpe];
			}
		}

		internal ByteBuffer Set(byte[] data, int offset, int count)
		{
			// The array is reused only when strictly longer than count; an exact fit still gets a
			// new array from TTs.I.
			if (state.y != null && state.y.Length > count)
			{
				Tqx.G(data, offset, state.y, 0, count);
			}
			else
			{
				state.y = TTs.I(data, offset, count);
			}
			length = count;
			return this;
		}

		internal ByteBuffer Set(byte[] data, int count)
		{
			return Set(data, 0, count);
		}

		internal ByteBuffer Set(byte[] data)
		{
			return Set(data, data.Length);
		}

		internal ByteBuffer Set(string text)
		{
			return Set(TTs.IC(text, state.h));
		}

		internal ByteBuffer SetOrAppend(byte[] data)
		{
			return length == 0 ? Set(data) : Append(data);
		}

		internal ByteBuffer SetOrAppend(byte[] data, int start, int end)
		{
			// Set takes a count while Append takes an end index, so the same start and end give
			// the same bytes either way.
			return length == 0 ? Set(data, start, end - start) : Append(data, start, end);
		}

		internal ByteBuffer Append(ByteBuffer other)
		{
			Append(other.ToArray());
			return this;
		}

		internal ByteBuffer Append(string text)
		{
			return Append(TTs.IC(text, state.h));
		}

		internal ByteBuffer Append(byte[] data)
		{
			return Append(data, 0, data.Length);
		}

		internal ByteBuffer Append(byte[] data, int start, int end)
		{
			// A null array adds nothing and still returns this.
			if (data != null)
			{
				// For example, Append(data, 2, 5) adds the 3 bytes at indices 2 to 4, written from
				// position length onward.
				int count = end - start;
				Grow(count);
				Tqx.G(data, start, state.y, length, count);
				length += count;
			}
			return this;
		}

		internal ByteBuffer AppendInt(int value)
		{
			return Append(TTs.U(value));
		}

		internal ByteBuffer AppendInt(int value, int size)
		{
			return Append(TTs.q(value, size));
		}

		internal ByteBuffer AppendLong(long value)
		{
			return Append(TTs.IS(value, 8));
		}

		internal ByteBuffer Append(byte value)
		{
			Grow(1);
			state.y[length++] = value;
			return this;
		}

		internal ByteBuffer Remove(int start, int end)
		{
			// An invalid range leaves the buffer unchanged; with length 10, Remove(2, 5) moves
			// bytes 5 to 9 down to 2 to 6 and leaves length 7.
			if (0 <= start && start < end && end <= length)
			{
				Tqx.G(state.y, end, state.y, start, length - end);
				length -= end - start;
			}
			return this;
		}

		internal ByteBuffer RemoveFrom(int start)
		{
			return Remove(start, length);
		}

		internal ByteBuffer Replace(byte[] oldBytes, byte[] newBytes, int startIndex)
		{
			if (0 <= startIndex && startIndex < length)
			{
				while (true)
				{
					// The search is bounded by length, and an empty oldBytes gives -1, so the loop
					// ends at once.
					int index = IndexOf(oldBytes, startIndex);
					if (index == -1)
						break;
					int tailStart = index + oldBytes.Length;
					int newTailStart = index + newBytes.Length;
					int delta = newTailStart - tailStart;
					// Grow runs before the tail shift so the array fits a longer result; a
					// negative delta never grows it.
					Grow(delta);
					// Example: replacing 2 bytes with 3 at index 4 moves the tail from 6 to 7,
					// then writes the new bytes at 4 and adds 1 to length.
					Tqx.G(state.y, tailStart, state.y, newTailStart, length - tailStart);
					Tqx.G(newBytes, 0, state.y, index, newBytes.Length);
					// Resuming after the inserted bytes keeps newBytes from being matched again,
					// even when it contains oldBytes.
					startIndex = index + newBytes.Length;
					length += delta;
				}
			}
			return this;
		}

		internal ByteBuffer Replace(byte[] oldBytes, byte[] newBytes)
		{
			return Replace(oldBytes, newBytes, 0);
		}

		private void Grow(int count)
		{
			int required = length + count;
			if (state.y.Length < required)
			{
				// Adds a quarter for headroom: length 250 plus 10 needs 260, so the new array
				// holds 325.
				byte[] buffer = new byte[required + required / 4];
				Tqx.G(state.y, 0, buffer, 0, length);
				state.y = buffer;
				if (state.S)
				{
					Us.p(579, 541);
				}
			}
		}

		internal static bool StartsWith(byte[] data, byte[] prefix)
		{
			if (data.Length < prefix.Length) return false;
			for (int i = 0; i < prefix.Length; i++)
				if (data[i] != prefix[i]) return false;
			return true;
		}

		internal static bool EndsWith(byte[] data, byte[] suffix)
		{
			if (data.Length < suffix.Length) return false;
			for (int i = 1; i <= suffix.Length; i++)
				if (data[data.Length - i] != suffix[suffix.Length - i]) return false;
			return true;
		}

		internal static int IndexOf(byte[] data, byte[] pattern, int start)
		{
			return IndexOf(data, pattern, start, data.Length);
		}

		internal static int IndexOf(byte[] data, byte[] pattern, int start, int end)
		{
			// limit is one past the last start where the pattern still fits: end 10 and a 3-byte
			// pattern give starts up to 7.
			int limit = end - pattern.Length + 1;
			// An empty pattern never matches.
			if (pattern.Length == 0 || limit < 0) return -1;
			byte first = pattern[0];
			for (int i = start; i < limit; i++)
			{
				if (data[i] != first)
				{
					continue;
				}
				int k = 1;
				for (; k < pattern.Length; k++)
				{
					if (data[i + k] != pattern[k]) break;
				}
				if (k == pattern.Length) return i;
			}
			return -1;
		}

		internal static int IndexOf(byte[] data, byte[] pattern)
		{
			return IndexOf(data, pattern, 0, data.Length);
		}

		internal int IndexOf(byte[] pattern, int start)
		{
			return IndexOf(state.y, pattern, start, length);
		}

		internal int IndexOf(byte[] pattern, int start, int end)
		{
			return IndexOf(state.y, pattern, start, end);
		}

		internal int IndexOf(byte[] pattern)
		{
			return IndexOf(state.y, pattern, 0, length);
		}

		internal static int LastIndexOf(byte[] data, byte[] pattern, int start, int stop)
		{
			// start is the last index of the region; moving it back by pattern length minus one
			// makes the whole pattern fit, so index 9 with 3 bytes becomes 7.
			start -= pattern.Length - 1;
			if (start < 0) return -1;
			byte first = pattern[0];
			// stop is exclusive, so -1 lets the scan reach index 0.
			for (int i = start; i > stop; i--)
			{
				if (data[i] != first)
				{
					continue;
				}
				int k = 1;
				for (; k < pattern.Length; k++)
				{
					if (data[i + k] != pattern[k]) break;
				}
				if (k == pattern.Length) return i;
			}
			return -1;
		}

		internal static int LastIndexOf(byte[] data, byte[] pattern)
		{
			return LastIndexOf(data, pattern, data.Length - 1, -1);
		}

		internal int LastIndexOf(byte[] pattern, int start)
		{
			return LastIndexOf(state.y, pattern, start, -1);
		}

		internal int LastIndexOf(byte[] pattern)
		{
			return LastIndexOf(state.y, pattern, length - 1, -1);
		}

		internal byte GetByte(int index)
		{
			return state.y[index];
		}

		internal byte[] ToArray()
		{
			byte[] result = new byte[length];
			Tqx.G(state.y, 0, result, 0, length);
			return result;
		}

		internal byte[] ToArray(int start, int end)
		{
			byte[] result = new byte[end - start];
			Tqx.G(state.y, start, result, 0, end - start);
			return result;
		}

		internal byte[] ToArray(int start)
		{
			return ToArray(start, length);
		}

		internal int GetLength()
		{
			return length;
		}

		/// <summary>
		/// Returns the array held in state itself; only its first GetLength() bytes are content.
		/// </summary>
		internal byte[] GetBuffer()
		{
			return state.y;
		}

		internal static bool AreEqual(byte[] first, byte[] second)
		{
			// A null on either side gives false, even when both are null.
			if (first != null && second != null && first.Length == second.Length)
			{
				for (int i = 0; i < first.Length; i++)
				{
					if (first[i] != second[i])
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		internal static bool AreEqual(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
		{
			if (first != null && second != null)
			{
				// Negative offsets are clamped to 0 rather than rejected.
				if (firstOffset < 0)
				{
					firstOffset = 0;
				}
				if (secondOffset < 0)
				{
					secondOffset = 0;
				}
				// Both arrays must hold at least count bytes from each offset.
				if (first.Length - firstOffset < count || second.Length - secondOffset < count)
				{
					return false;
				}
				for (int i = 0; i < count; i++)
				{
					if (first[firstOffset + i] != second[secondOffset + i])
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the index of the first candidate with equal bytes; a null candidate never
		/// matches.
		/// </summary>
		internal static int FindEqual(byte[] value, byte[][] candidates)
		{
			for (int i = 0; i < candidates.Length; i++)
			{
				if (AreEqual(value, candidates[i]))
				{
					return i;
				}
			}
			return -1;
		}

		public string P()
		{
			// Unlike X, this passes no encoding name from state.h.
			return TTs.B(state.y, 0, length) as string;
		}

		public string oo(int start, int end)
		{
			// end is exclusive, as in ToArray(start, end).
			return TTs.J(state.y, start, end - start, state.h) as string;
		}

		public string X()
		{
			return TTs.J(state.y, 0, length, state.h) as string;
		}
	}
}
