using System.Collections.Generic;

namespace QuadeRix
{
	/// <summary>
	/// The list of strings that headers, query values, paths and cursors are kept in. Numbers
	/// set with P are held as their text and read back with k.
	/// </summary>
	internal class StringList
	{
		private readonly List<string> items = new List<string>();

		public int S()
		{
			return items.Count;
		}

		public int Count()
		{
			return items.Count;
		}

		public int GetCount()
		{
			return items.Count;
		}

		public string G(int index)
		{
			return items[index];
		}

		public string Get(int index)
		{
			return items[index];
		}

		public string GetItem(int index)
		{
			return items[index];
		}

		public int T(int index)
		{
			return items[index] == null ? 0 : items[index].Length;
		}

		public int GetItemLength(int index)
		{
			return T(index);
		}

		public int k(int index)
		{
			return int.Parse(items[index]);
		}

		public void q(string value)
		{
			items.Add(value);
		}

		public void y(string value)
		{
			items.Add(value);
		}

		public void y(long value)
		{
			items.Add(value.ToString());
		}

		public void Add(string value)
		{
			items.Add(value);
		}

		public void o(string value, int length)
		{
			items.Add(value.Substring(0, length));
		}

		public void AddRange(string value, int length)
		{
			o(value, length);
		}

		/// <summary>Appends the text to the last item.</summary>
		public void E(string value)
		{
			items[items.Count - 1] += value;
		}

		public void H(int index, string value)
		{
			items[index] = value;
		}

		public void SetAt(int index, string value)
		{
			items[index] = value;
		}

		public void P(int index, int value)
		{
			items[index] = value.ToString();
		}

		/// <summary>Sets the number of items, adding empty ones or dropping the last.</summary>
		public void c(int count)
		{
			while (items.Count < count)
			{
				items.Add(null);
			}
			if (items.Count > count)
			{
				items.RemoveRange(count, items.Count - count);
			}
		}

		public int b(string value)
		{
			return items.IndexOf(value);
		}

		public int IndexOf(string value)
		{
			return items.IndexOf(value);
		}

		public void F(int index)
		{
			items.RemoveAt(index);
		}

		public void L()
		{
			items.RemoveAt(items.Count - 1);
		}

		public void w()
		{
			items.Clear();
		}

		public void Clear()
		{
			items.Clear();
		}
	}
}
