using System;
using MelmeTro;
using System.Xml;

namespace QuadeRix {
	/// <summary>
	/// A growable character buffer.
	/// </summary>
	internal sealed class CharBuilder {
		internal sealed class ParseSlot {
			internal CodedException extra;
			internal ILogger node;
		}
		internal sealed class Storage {
			internal char[] chars;
			internal TextBuffer2 owner;
		}
		private AsyncResult.ReadState c;

		/// <summary>
		/// Constructor
		/// </summary>
		public CharBuilder() : this(16) {
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="i">Initial capacity of the character buffer.</param>
		public CharBuilder(int i) {
			c = new AsyncResult.ReadState();
			c.chars = null;
			c.index = 0;
			c.count = 0;
			c.chars = new char[i];
			c.count = i;
		}

		/// <summary>
		/// Called when the character buffer is full - resizes to either double the capacity,
		/// or to a upper limit of INT_MAX, whichever is smaller.
		/// </summary>
		private void Grow() {
			// Doubling past int.MaxValue overflows to a negative number, so the size is capped at
			// int.MaxValue instead.
			c.count = (c.count * 2) < 0 ? int.MaxValue : (c.count * 2);

			char[] nchar = new char[c.count];
			UtilityHelpers.CopyArray(c.chars, 0, nchar, 0, c.index);
			c.chars = nchar;
			return;
		}

		/// <summary>
		/// Adds a character to the character buffer.
		/// </summary>
		/// <param name="ch">the character to add.</param>
		public void Append(char ch) {
			// Growing right after a write keeps a free slot ready, so the buffer is never full at
			// the start of Append.
			c.chars[c.index++] = ch;
			if (c.index == c.count)
				Grow();
			return;
		}

		/// <summary>
		/// Determines the length of the currently held content.
		/// </summary>
		/// <returns>The length of the currently held content.</returns>
		public int Length {
			get {
				int _retval = c.index;
				return _retval;
			}
		}

		/// <summary>
		/// Clears the contents of the buffer.
		/// </summary>
		public void Clear() {
			// Only the length is reset; the array keeps its size and old characters.
			c.index = 0;
			return;
		}

		/// <summary>
		/// Converts the character buffer to a string object.
		/// </summary>
		/// <returns>the string representation of the character buffer.</returns>
		public override string ToString() {
			Object _retval = new String(c.chars, 0, c.index);

			return _retval as String;
		}

		/// <summary>
		/// Retrieves a section of the character buffer as a string.
		/// </summary>
		/// <param name="start">beginning index.</param>
		/// <param name="end">ending index.</param>
		/// <returns>a substring containing the requested section of the character buffer.</returns>
		public string Substring(int start, int end) {
			System.IComparable<string> _retval;
			// Out-of-range bounds are clamped, and an empty or reversed range gives an empty
			// string instead of an exception.
			if (start < 0)
				start = 0;
			if (end > c.index)
				end = c.index;
			if (end <= start)
				_retval = "";
			else
				_retval = new String(c.chars, start, end - start);
			return (string)_retval;
		}
	}
}
