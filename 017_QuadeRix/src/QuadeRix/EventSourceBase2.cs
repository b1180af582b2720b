/*
 * Supplies empty virtual notification methods for IConnectionLogSink subclasses to override, plus
 * a nested holder for an array of ushort codes.
 */
using QuadeRix;


namespace QuadeRix
{
	internal  abstract  class EventSourceBase2: IConnectionLogSink
	{
		public virtual void NotifyRecordUpdated(int record_index, string column_name)
		{
		}
		public virtual void NotifyBatchReceived(string sql, string crc, string[] args)
		{
		}
		protected  EventSourceBase2()
		{
		}
		internal sealed class CodeTable
		{
			internal ushort[] Codes;
			internal CodeTable()
			{
			}
		}
	}
}
