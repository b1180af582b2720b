using System.Collections;

namespace DbOperations
{
	/// <summary>
	/// Walks the names of a ProviderRegistry.
	/// </summary>
	public class ParamCursor
	{
		private IEnumerator keys;

		public ParamCursor(IEnumerator keys)
		{
			this.keys = keys;
		}

		public bool MoveNext()
		{
			return keys.MoveNext();
		}

		public object GetCurrent()
		{
			return keys.Current;
		}
	}
}
