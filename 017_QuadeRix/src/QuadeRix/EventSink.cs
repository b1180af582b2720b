/*
 * Supplies a base receiver for marker events in which every handler has an empty body, so a
 * derived class overrides only the callbacks it needs and all other events are ignored.
 */
namespace QuadeRix {
		internal abstract class EventSink : IMarkerWriter {
				public virtual void OnMessage(int code , string text) {
				}

				public virtual void OnRecord(string text, int code, string detail) {
				}

				public virtual void OnError(int index , string text) {
				}

				public virtual void OnCount(int code) {
				}

				public virtual void OnWarning(int slot , string text) {
				}

				public virtual void OnDetail(string first, string second, string third, string fourth) {
				}

				public virtual void OnAttribute(string first , string second) {
				}

				public virtual void OnPair(string name , string text) {
				}

				/// <summary>
				/// The base body never reads the array, so a null or empty flags argument is
				/// harmless unless an override uses it.
				/// </summary>
				public virtual void OnFlags(string name, bool[] flags) {
				}

				public virtual void OnColumnDefinition(string first, string second, string third, string fourth, string fifth, bool flag) {
				}

				public virtual void OnBlob(byte[] payload, string first, string second, string third, bool[] flags) {
				}

				public virtual void OnTableName(string name) {
				}

				public virtual void OnResultCount(int code) {
				}

				public virtual void OnField(string label , int number, string text) {
				}

				public virtual void OnChunk(int id , long offset, int length, byte[] data) {
				}

				/// <summary>
				/// Protected, so only derived classes can call it.
				/// </summary>
				protected EventSink() {
				}
		}
}
