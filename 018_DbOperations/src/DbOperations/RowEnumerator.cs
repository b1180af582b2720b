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

		internal static bool j(char value, int reserved1, int reserved2)
		{
			return char.IsLetter(value);
		}

		internal static System.Data.Common.DbProviderFactory b<T0>(T0 invariantName, int reserved1, int reserved2) where T0 : class
		{
			return System.Data.Common.DbProviderFactories.GetFactory((string)(object)invariantName);
		}

		internal static System.Text.StringBuilder d(System.Text.StringBuilder builder, char[] value, int reserved1, int reserved2)
		{
			return builder.Append(value);
		}
	}
}
