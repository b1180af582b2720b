namespace QuadeRix {
		/// <summary>
		/// Every handler has an empty body, so a subclass overrides only the notifications it cares
		/// about and the rest are silently dropped. The class adds no members of its own for
		/// IMarkerWriter.
		/// </summary>
		internal abstract class EventSink : IMarkerWriter {
				public virtual void OnCodeText(int code , string text) {
				}

				public virtual void OnTextAndCode(string text, int code, string detail) {
				}

				public virtual void OnIndexedText(int index , string text) {
				}

				public virtual void OnCodeRemoved(int code) {
				}

				public virtual void OnSlotText(int slot , string text) {
				}

				public virtual void OnFourTexts(string first, string second, string third, string fourth) {
				}

				public virtual void OnPairText(string first , string second) {
				}

				public virtual void OnNamedText(string name , string text) {
				}

				public virtual void OnFlagsUpdated(string name, bool[] flags) {
				}

				public virtual void OnRecordUpdated(string first, string second, string third, string fourth, string fifth, bool flag) {
				}

				public virtual void OnPayloadReceived(byte[] payload, string first, string second, string third, bool[] flags) {
				}

				public virtual void OnNameReceived(string name) {
				}

				public virtual void OnCodeReceived(int code) {
				}

				public virtual void OnLabelledNumber(string label , int number, string text) {
				}

				/// <summary>
				/// No check links offset and length to the size of data.
				/// </summary>
				public virtual void OnBlobReceived(int id , long offset, int length, byte[] data) {
				}

				/// <summary>
				/// Protected, so only subclasses can create an instance.
				/// </summary>
				protected EventSink() {
				}
		}
}
