using System.Collections;

namespace DbOperations
{
	/// <summary>
	/// Walks the keys of an IndexTable.
	/// </summary>
	public class RowEnumerator
	{
		private IEnumerator keys;

		public RowEnumerator(IEnumerator keys)
		{
			this.keys = keys;
		}

		public bool MoveNext()
		{
			return keys.MoveNext();
		}

		public object CurrentKey()
		{
			return keys.Current;
		}
	}
}
