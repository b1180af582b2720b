using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// Generic stack backed by an untyped ArrayList, so value types are boxed and each read casts
	/// back to T.
	/// </summary>
	public class GenericStack<T>
	{
		public void Push(T item)
		{
			SessionHandler.CollectState<ArrayList, object>(this.items, item, 695, 722);
			this.count++;
		}

		public T Pop()
		{
			T result = (T)ListItemGetter.x<ArrayList>(this.items, this.count - 1, 'a', 80);
			BusException.RemoveItemAt<ArrayList>(this.items, this.count - 1, 'ƴ', 'ǲ');
			this.count--;
			return result;
		}

		public int Count()
		{
			return this.count;
		}

		public T Peek()
		{
			return (T)ListItemGetter.x<ArrayList>(this.items, this.count - 1, 'ʐ', 673);
		}

		public T GetAt(int index)
		{
			T result = (T)ListItemGetter.x<ArrayList>(this.items, index, '\u009E', 175);
			return result;
		}

		public void SetAt(T item, int index)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this.items, index, item, 'Ǣ', 'Ɔ');
		}

		public void ReplaceAt(int index, T item)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this.items, index, item, '͢', '̆');
		}

		public void Clear()
		{
			ListClearer.ClearList<ArrayList>(this.items, 'Ȃ', 'ɑ');
			this.count = 0;
		}

		/// <summary>
		/// Reads the list's own count rather than the counter that Count() returns.
		/// </summary>
		public bool IsEmpty()
		{
			return Pop3Connection.CountItems<ArrayList>(this.items, 713, 'ʅ') == 0;
		}

		private ArrayList items = new ArrayList();

		private int count = 0;
	}
}
