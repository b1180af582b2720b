namespace QuadeRix {
/// <summary>
/// Abstract base whose handlers are all empty virtuals, so a subclass overrides only the notices it
/// needs and every other notice is silently ignored.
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

/// <summary>
/// The flags array arrives as given; nothing here checks it for null or length.
/// </summary>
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

virtual public void OnProgress(int percent, long bytes, int total) {

}

    void ISessionErrorSink.OnStatus(int code, string message) { OnStatusChanged(code, message); }
    void ISessionErrorSink.OnNotification(string name, int code, string message) { OnErrorReported(name, code, message); }
    void ISessionErrorSink.OnError(int code, string message) { OnWarningReported(code, message); }
    void ISessionErrorSink.OnCode(int value) { OnTimeout(value); }
    void ISessionErrorSink.OnWarning(int code, string message) { OnInfoReceived(code, message); }
    void ISessionErrorSink.OnPair(string name, string value) { OnPropertySet(name, value); }
    void ISessionErrorSink.OnFlags(string name, bool[] flags) { OnFlagsUpdated(name, flags); }
    void ISessionErrorSink.OnRecord(string name, string type, string value, string source, string target, bool flag) { OnRecordWritten(name, type, value, source, target, flag); }
    void ISessionErrorSink.OnBinaryData(byte[] data, string name, string type, string description, bool[] flags) { OnBinaryReceived(data, name, type, description, flags); }
    void ISessionErrorSink.OnMessage(string text) { OnNameResolved(text); }
    void ISessionErrorSink.OnCount(int value) { OnCodeReceived(value); }
    void ISessionErrorSink.OnEntry(string name, int code, string message) { OnRequestFailed(name, code, message); }
    void ISessionErrorSink.OnProgress(int index, long offset, int length) { OnProgressUpdated(index, offset, length); }
}

}
