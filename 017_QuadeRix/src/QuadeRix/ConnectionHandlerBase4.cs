/*
 * Gives IFieldSink implementers an abstract base whose handlers all do nothing, so a subclass
 * overrides only the events it needs.
 */
using System;

namespace QuadeRix {
	internal abstract class ConnectionHandlerBase4 : IFieldSink {
		public virtual void HandleMessage(string EventType, int Key, string PropName) {
		}

		public virtual void HandleResponse(string MemberId, String MemberEmail, Boolean IsProtected, long BytesTransferred, string Status) {
		}

		public virtual void HandleCode(int MessageId) {
		}

		public virtual void HandleText(int CartIndex, string PID) {
		}

		public virtual void HandleLabel(int CartIndex, string PID) {
		}

		public virtual void HandleState(int Index) {
		}

		public virtual void HandleData(int Index, long BytesTransferred, int PercentDone, Byte[] Data) {
		}

		/// <summary>
		/// Protected, so only a subclass can create one.
		/// </summary>
		protected ConnectionHandlerBase4() {
		}
	}
}
