/*
 * Defines an abstract base where every member is an empty virtual method, so a subclass overrides
 * only the callbacks it needs and calls to the rest do nothing.
 */
namespace QuadeRix {
	internal abstract class BusMessageHandler : IBlobReadEvents {
		public virtual void SendMessage(int code, string message) { }
		public virtual void SetHeader(string name, int index, string value) { }
		public virtual void ReportError(int code, string description) { }
		public virtual void NotifyStatus(int code, string message) { }
		public virtual void ProcessItems(string[] items) { }
		public virtual void ExecuteQuery(string query, string table, string filter, string[] columns,
		                       bool flag) { }
		public virtual void WriteBlob(byte[] data, string name, string contentType, bool[] flags) { }
		public virtual void LogMessage(string message) { }
		public virtual void WriteBytes(byte[] data) { }
		/// <summary>
		/// Unless overridden, the caller's buffer is left unchanged.
		/// </summary>
		public virtual void ReadBytes(byte[] buffer) { }
	}
}
