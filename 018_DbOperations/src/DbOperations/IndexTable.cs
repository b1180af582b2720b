using System.Collections;

namespace DbOperations
{
	/// <summary>
	/// A table of named values, such as the parameters an operation reads from its inputs.
	/// </summary>
	public class IndexTable : Hashtable
	{
		public object GetValue(object key)
		{
			return this[key];
		}

		public void SetValue(object key, object value)
		{
			this[key] = value;
		}

		public RowEnumerator EnumerateKeys()
		{
			return new RowEnumerator(Keys.GetEnumerator());
		}
	}
}
