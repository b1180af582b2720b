namespace QuadeRix {
	/// <summary>
	/// Every handler has an empty body, so a subclass overrides only the notifications it cares
	/// about and the rest are ignored.
	/// </summary>
	internal abstract class BusEventSink2 : ISessionPayloadSink {
		public virtual void OnCodeMessage(int code, string message) {
		}
		public virtual void OnTaggedValue(string tag, int index, string value) {
		}
		public virtual void OnRecordUpdated(string value1, string value2, string value3, string value4, string value5, string value6) {
		}
		public virtual void OnErrorMessage(int code, string message) {
		}
		public virtual void OnIdentifierReceived(int id) {
		}
		public virtual void OnWarningMessage(int code, string message) {
		}
		public virtual void OnPairReceived(string name, string value) {
		}
		public virtual void OnFlagsReceived(string name, bool[] flags) {
		}
		public virtual void OnTextReceived(string name, string text) {
		}
		public virtual void OnRecordFlagged(string value1, string value2, string value3, string value4, string value5, bool flag) {
		}
		/// <summary>
		/// The data array and the flags array are handed over as received, so an override that
		/// keeps them past the call should copy them first.
		/// </summary>
		public virtual void OnBinaryPayload(byte[] data, string value1, string value2, string value3, bool[] flags) {
		}
		public virtual void OnNameReceived(string name) {
		}
		public virtual void OnCodeReceived(int code) {
		}
		public virtual void OnIndexedValue(string name, int index, string value) {
		}
		/// <summary>
		/// Offset is a long but length an int.
		/// </summary>
		public virtual void OnBlockReceived(int id, long offset, int length, byte[] data) {
		}
	}
	
}
