/*
 * Provides a do-nothing base for record event sinks: every callback is an empty virtual method, so
 * a derived listener overrides only the events it handles.
 */
using MelmeTro;

namespace QuadeRix{
	/// <summary>
	/// Being abstract, it cannot be instantiated directly even though no member is abstract; any
	/// handler left unoverridden silently ignores its event.
	/// </summary>
	internal abstract class EventListenerBase : IRecordEventSink{
		public virtual void OnStatusMessage(string message, int level, string source){}
		public virtual void OnProgress(int progress){}
		public virtual void OnWarning(int code, string message){}
		public virtual void OnColumnValue(string name, string value){}
		public virtual void OnParametersSet(string name, string value, string[] values){}
		public virtual void OnTableChanged(string first, string second, string third){}
		public virtual void OnSchemaChanged(string first, string second, string third){}
		public virtual void OnRowInserted(string first, string second, string third, string fourth, string fifth, long id){}
		public virtual void OnRowUpdated(string first, long id, string second, string third, string fourth, string fifth, string sixth, string seventh, string eighth){}
		public virtual void OnIndexed(int index, string name){}
		public virtual void OnBatchCompleted(long count, int status){}
		public virtual void OnCatalogLoaded(string name, string value){}
		public virtual void OnTransactionStarted(string first, string second, string third){}
		public virtual void OnBlobReceived(byte[] data, string first, string second, string third, bool[] flags){}
		public virtual void OnConnectionOpened(string name){}
		public virtual void OnConnectionClosed(int code){}
		public virtual void OnQueryStarted(string query){}
		public virtual void OnQueryCompleted(int code, long count, int status, string message){}
		public virtual void OnTimeout(string name, int timeout){}
		/// <summary>
		/// Only derived classes can call this constructor, and it does no setup, so there is no
		/// shared state for overrides to depend on.
		/// </summary>
		protected EventListenerBase(){}
	}
}
