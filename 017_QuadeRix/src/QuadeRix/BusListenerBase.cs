namespace QuadeRix {
/// <summary>
/// Abstract base whose handlers are all empty virtuals, so a subclass overrides only the notices it
/// needs and every other notice is silently ignored.
/// </summary>
abstract class BusListenerBase : ISessionErrorSink {
virtual public void OnStatusChanged(int code, string message) {

}

virtual public void OnErrorReported(string source, int code, string message) {

}

virtual public void OnWarningReported(int code, string message) {

}

virtual public void OnTimeout(int seconds) {

}

virtual public void OnInfoReceived(int level, string message) {

}

virtual public void OnPropertySet(string name, string value) {

}

/// <summary>
/// The flags array arrives as given; nothing here checks it for null or length.
/// </summary>
virtual public void OnFlagsUpdated(string name, bool[] flags) {

}

virtual public void OnRecordWritten(string key, string field, string type, string text, string value, bool flag) {

}

virtual public void OnBinaryReceived(byte[] data, string name, string type, string info, bool[] flags) {

}

virtual public void OnNameResolved(string name) {

}

virtual public void OnCodeReceived(int code) {

}

virtual public void OnRequestFailed(string request, int code, string message) {

}

virtual public void OnProgressUpdated(int percent, long bytes, int total) {

}

}

}
