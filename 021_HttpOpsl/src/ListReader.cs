/*
 * Hands out the elements of an ArrayList one per NextObject call by advancing a cursor index, and
 * throws EndOfSequenceException when no list is set or it is used up.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace HttpOpsl {
	internal class ListReader {
		private ArrayList items;
		private ListCursor.CursorState cursor;
		internal string Delimiters;
		/// <summary>
		/// Highest character in Delimiters; StringTokenizer compares against it before searching
		/// Delimiters.
		/// </summary>
		internal char LargestDelimiter;

		internal ListReader() {
			int start = 0;
			cursor.index = start;
			items = null;
		}

		public virtual object NextObject() {
			object returnValue;
			if (items == null || cursor.index >= items.Count) {
				throw new EndOfSequenceException();
			}
			ArrayList list = items;
			returnValue = list[cursor.index];
			cursor.index = cursor.index + 1;
			return returnValue;
		}

		public virtual bool HasNext() {
			return items != null && cursor.index < items.Count ? true : false;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ReaderEntry {
			internal StreamAdapter Item;
			internal bool IsValid;
		}
	}
}
