/*
 * Provides a do-nothing base for session payload callbacks: every method is virtual with an empty
 * body, so a subclass overrides only the callbacks it cares about and the rest drop their
 * arguments.
 */
namespace QuadeRix {
	/// <summary>
	/// Abstract, although it declares no abstract members, so it is only used through a subclass.
	/// </summary>
	internal abstract class BusEventSink2 : ISessionPayloadSink {
		public virtual void OnStatus(int code, string message) {
		}
		public virtual void OnNotification(string tag, int index, string value) {
		}
		public virtual void OnHeaders(string value1, string value2, string value3, string value4, string value5, string value6) {
		}
		public virtual void OnError(int code, string message) {
		}
		public virtual void OnCode(int id) {
		}
		public virtual void OnWarning(int code, string message) {
		}
		public virtual void OnPair(string name, string value) {
		}
		public virtual void OnFlags(string name, bool[] flags) {
		}
		public virtual void OnNamedValue(string name, string text) {
		}
		public virtual void OnRecord(string value1, string value2, string value3, string value4, string value5, bool flag) {
		}
		public virtual void OnBinaryData(byte[] data, string value1, string value2, string value3, bool[] flags) {
		}
		public virtual void OnMessage(string name) {
		}
		public virtual void OnCount(int code) {
		}
		public virtual void OnEntry(string name, int index, string value) {
		}
		/// <summary>
		/// Unlike this default, an override gets the arguments unchecked and must handle a null or
		/// short array itself.
		/// </summary>
		public virtual void OnChunk(int id, long offset, int length, byte[] data) {
		}
	}
	
}
