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
		void ISessionPayloadSink.OnStatus(int code, string message) { OnCodeMessage(code, message); }
		void ISessionPayloadSink.OnNotification(string name, int code, string message) { OnTaggedValue(name, code, message); }
		void ISessionPayloadSink.OnHeaders(string name, string type, string value, string description, string source, string target) { OnRecordUpdated(name, type, value, description, source, target); }
		void ISessionPayloadSink.OnError(int code, string message) { OnErrorMessage(code, message); }
		void ISessionPayloadSink.OnCode(int value) { OnIdentifierReceived(value); }
		void ISessionPayloadSink.OnWarning(int code, string message) { OnWarningMessage(code, message); }
		void ISessionPayloadSink.OnPair(string name, string value) { OnPairReceived(name, value); }
		void ISessionPayloadSink.OnFlags(string name, bool[] flags) { OnFlagsReceived(name, flags); }
		void ISessionPayloadSink.OnNamedValue(string name, string value) { OnTextReceived(name, value); }
		void ISessionPayloadSink.OnRecord(string name, string type, string value, string source, string target, bool flag) { OnRecordFlagged(name, type, value, source, target, flag); }
		void ISessionPayloadSink.OnBinaryData(byte[] data, string name, string type, string description, bool[] flags) { OnBinaryPayload(data, name, type, description, flags); }
		void ISessionPayloadSink.OnMessage(string text) { OnNameReceived(text); }
		void ISessionPayloadSink.OnCount(int value) { OnCodeReceived(value); }
		void ISessionPayloadSink.OnEntry(string name, int code, string message) { OnIndexedValue(name, code, message); }
		void ISessionPayloadSink.OnChunk(int index, long offset, int length, byte[] data) { OnBlockReceived(index, offset, length, data); }
	}
	
}
