namespace QuadeRix	 {
	/// <summary>
	/// Every callback is an empty virtual, so a subclass overrides only the notifications it
	/// handles and all others are silently dropped.
	/// </summary>
	abstract class ResultHandlerBase : IRecordStreamSink {

		public virtual void OnStatusMessage(string message, int code, string detail)
		{
		}
		public virtual void OnErrorCode(int code)
		{
		}
		public virtual void OnFieldValue(int index, string value)
		{
		}
		public virtual void OnTextValue(string name, string value)
		{
		}
		public virtual void OnListValues(string id, string name, string[] values)
		{
		}
		public virtual void OnIndexedValue(int index, string value, int type)
		{
		}
		public virtual void OnRowValue(int index, string value)
		{
		}
		public virtual void OnLargeCount(long count, int flags)
		{
		}
		public virtual void OnKeyValue(string key, string value)
		{
		}
		public virtual void OnRecordFields(string first, string second, string third)
		{
		}
		public virtual void OnBinaryPayload(byte[] payload, string id, string secondaryId, string actionId, bool[] nullMap)
		{
		}
		public virtual void OnTextMessage(string text)
		{
		}
		public virtual void OnCountReceived(int count)
		{
		}
		public virtual void OnWarning(string message)
		{
		}
		/// <summary>
		/// Called once per block; isLast marks the final block of a transfer.
		/// </summary>
		public virtual void OnBlockReceived(int index, long progress, int percentDone, byte[] block, bool isLast)
		{
		}
		public virtual void OnNamedNumber(string name, int value)
		{
		}

		/// <summary>
		/// Protected because the type is abstract and only reachable through a subclass.
		/// </summary>
		protected ResultHandlerBase()
		{
		}
	}
}
