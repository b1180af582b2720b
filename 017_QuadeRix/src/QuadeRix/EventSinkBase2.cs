/*
 * Gives IConnectionNotifier implementers a base whose callbacks do nothing, so subclasses override
 * only the events they need.
 */
using QuadeRix;


namespace QuadeRix
{
	internal  abstract  class EventSinkBase2: IConnectionNotifier
	{
		public virtual void OnRecordUpdated(int record_index, string column_name)
		{
		}
		public virtual void OnBatchReceived(string sql, string[] args)
		{
		}
		public virtual void OnStatusChanged(string response)
		{
		}
		protected  EventSinkBase2()
		{
		}
	}
}
