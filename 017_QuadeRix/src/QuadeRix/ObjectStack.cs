using System;
using System.Collections;
using System.Globalization;

namespace QuadeRix
{
	/// <summary>
	/// Stack over an ArrayList whose depth is kept in a separate counter rather than read from the
	/// list.
	/// </summary>
	internal sealed class ObjectStack
	{
		public ObjectStack()
		{
			this.state = new MacData.MacState();
			this.items = new ArrayList();
			this.state.Count = 0;
		}

		public void Push(object item)
		{
			SessionHandler.CollectState<ArrayList, object>(this.items, item, 55, 82);
			this.state.Count = this.state.Count + 1;
		}

		/// <summary>
		/// Popping an empty stack asks for index -1, which throws before the counter changes.
		/// </summary>
		public object Pop()
		{
			object result = ListItemGetter.x<ArrayList>(this.items, this.state.Count - 1, '͟', 878);
			BusException.RemoveItemAt<ArrayList>(this.items, this.state.Count - 1, 'Ð', '\u0096');
			this.state.Count--;
			return result;
		}

		public int Depth()
		{
			return this.state.Count;
		}

		public object Peek()
		{
			return ListItemGetter.x<ArrayList>(this.items, this.state.Count - 1, '¹', 136);
		}

		public object GetItemAt(int index)
		{
			object result = ListItemGetter.x<ArrayList>(this.items, index, '̅', 820);
			return result;
		}

		public void SetItemAt(object item, int index)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this.items, index, item, 'ș', 'ɽ');
		}

		public object PeekAt(int index)
		{
			object result = ListItemGetter.x<ArrayList>(this.items, index, 'ɶ', 583);
			return result;
		}

		public void ReplaceAt(int index, object item)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this.items, index, item, '̸', '͜');
		}

		/// <summary>
		/// Empties the list but leaves the depth counter unchanged, so after this Depth no longer
		/// matches the item count.
		/// </summary>
		public void Clear()
		{
			ListClearer.ClearList<ArrayList>(this.items, '̉', '͚');
		}

		/// <summary>
		/// On the path that calls long.TryParse, result is written even when parsing fails. Only
		/// the keys choose which path runs.
		/// </summary>
		internal static bool TryParseNumber<TProvider, TText>(TText text, NumberStyles style, TProvider provider, ref long result, short key1, char key2) where TProvider : IFormatProvider where TText : class
		{
			int[] table = ConnectionInfo2.Table;
			byte[] bytes = MelmeTro.src.switchPort_rst.ResourceBytes;
			char[] chars = MelmeTro.ExcelportOps.WebStart.ScratchChars;
			bool parsed = false;
			int attempt = 0;
			int state = 6;
			while (true)
			{
				switch (state)
				{
				case 0:
					state = chars[357] - chars[301];
					break;
				case 2:
					return parsed;
				case 3:
				case 4:
					state = 2;
					break;
				case 7:
				case 10:
					parsed = true;
					state = table[271] - 51328;
					break;
				case 8:
					parsed = long.TryParse((string)(object)text, style, provider, out result);
					state = bytes[192] / 7;
					break;
				case 9:
					state = ((((key1 ^ key2) - 69) ^ attempt) == 0) ? 8 : 10;
					break;
				default:
					attempt = 0;
					state = 9;
					break;
				}
			}
		}

		private ArrayList items;

		private MacData.MacState state;

		internal sealed class ScanState
		{
			internal ScanState()
			{
			}

			internal byte[] Bytes;

			internal int Position;

			internal bool Completed;
		}

		// The short names its callers use.

		public int E() { return Depth(); }

		public object A(int index) { return GetItemAt(index); }

		public object A() { return Peek(); }

		public void P(object item) { Push(item); }

		public object P() { return Pop(); }
	}
}
