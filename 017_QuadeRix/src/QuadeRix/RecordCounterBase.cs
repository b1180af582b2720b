namespace QuadeRix
{
	/// <summary>
	/// Default implementation of the record counter callbacks that does nothing.
	/// </summary>
	internal abstract class RecordCounterBase : IRecordCounter
	{
		/// <summary>
		/// Empty bodies let a subclass override only the notifications it needs.
		/// </summary>
		public virtual void ReportCount(int index, string text)
		{
		}

		public virtual void ReportData(int index, string text, byte[] data)
		{
		}

		public virtual void ReportTotal(int index)
		{
		}

		/// <summary>
		/// Plain holder for an entry table and its count; nothing here keeps Count matching the
		/// table.
		/// </summary>
		internal sealed class CacheSettings
		{
			internal ObjectTable Entries;
			internal int Count;
			internal ObjectTable P { get { return Entries; } set { Entries = value; } }
			internal int H { get { return Count; } set { Count = value; } }
		}
	}
}
