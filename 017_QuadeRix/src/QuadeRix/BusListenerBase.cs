/*
 * Supplies empty virtual handlers for bus callbacks, so a subclass overrides only the events it
 * needs and every other call is silently ignored.
 */
namespace QuadeRix {
/// <summary>
/// Abstract, so a concrete subclass must be created before it can be passed anywhere as an
/// ISessionErrorSink.
/// </summary>
abstract class BusListenerBase : ISessionErrorSink {
virtual public void OnStatus(int code, string message) {

}

virtual public void OnNotification(string source, int code, string message) {

}

virtual public void OnError(int code, string message) {

}

virtual public void OnCode(int seconds) {

}

virtual public void OnWarning(int level, string message) {

}

virtual public void OnPair(string name, string value) {

}

virtual public void OnFlags(string name, bool[] flags) {

}

virtual public void OnRecord(string key, string field, string type, string text, string value, bool flag) {

}

virtual public void OnBinaryData(byte[] data, string name, string type, string info, bool[] flags) {

}

virtual public void OnMessage(string name) {

}

virtual public void OnCount(int code) {

}

virtual public void OnEntry(string request, int code, string message) {

}

/// <summary>
/// Like every other handler here, the default drops the progress figures, so a subclass that tracks
/// progress must override this.
/// </summary>
virtual public void OnProgress(int percent, long bytes, int total) {

}

}

}
