using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// A stack of parser states.
	/// </summary>
	internal sealed class ScopeStack {
		private const int STACKSIZE = 16;

		private int capacity, onCounter;

		private ServerEntry.Offsets contents = new ServerEntry.Offsets();

		/// <summary>
		/// Remove all elements from the stack.
		/// </summary>
		public void Clear() {
			onCounter = 0;
			return;
		}

		/// <summary>
		/// Pushes a new state to the stack.
		/// </summary>
		/// <param name="a">the state to be added to the stack.</param>
		public void Push(int a) {
			int[] xcontents = contents.Values;
			xcontents[onCounter++] = a;

			// The array grows as soon as it is full, so the next Push always has a free slot: 16,
			// then 32 after the 16th push.
			if (onCounter == capacity) {
				capacity <<= 1;
				int[] omcontents = new int[capacity];
				UtilityHelpers.CopyArray(contents.Values, 0, omcontents, 0, onCounter);
				contents.Values = omcontents;
			}
			return;
		}

		/// <summary>
		/// Pops a state off the stack.
		/// </summary>
		/// <returns>The state value.</returns>
		public int Pop() {
			// No empty check: popping an empty stack reads index -1 and throws
			// IndexOutOfRangeException.
			return  contents.Values[--onCounter];
		}

		/// <summary>
		/// Checks the last state on the stack.
		/// </summary>
		/// <returns>The last state value.</returns>
		public int Peek() {
			return contents.Values[onCounter - 1];
		}

		/// <summary>
		/// Checks the number of states on the stack.
		/// </summary>
		/// <returns> The number of states contained within the stack.</returns>
		public int Count() {
			int _retval = onCounter;
			return _retval;
		}

		/// <summary>
		/// Specifies the initial capacity of the stack.
		/// </summary>
		public ScopeStack() {
			contents.Values = new int [STACKSIZE];
			capacity = STACKSIZE;
			onCounter = 0;
		}
	}
}
