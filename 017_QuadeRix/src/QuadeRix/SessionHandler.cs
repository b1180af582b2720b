namespace QuadeRix {
/// <summary>
/// Abstract with only empty virtual handlers, so subclasses override just the events they need and
/// the rest are ignored.
/// </summary>
internal abstract class SessionHandler : IBlobCollector {
public virtual void OnSessionOpen(string id, string name, string info) {
}
public virtual void OnMessage(string message) {
}
public virtual void OnStatusChanged(int code, string description) {
}
public virtual void OnError(string message) {
}
public virtual void OnDataReceived(string name, string data) {
}
/// <summary>
/// The default discards the data and flags.
/// </summary>
public virtual void OnBinaryReceived(byte[] data, string name, string contentType, string encoding, bool[] flags) {
}
public virtual void OnClosed(string reason) {
}
protected SessionHandler() {
}

	internal static int CollectState<T0, T1>(T0 list, T1 item, int key1, int key2) where T0 : System.Collections.ArrayList
	{
		return list.Add(item);
	}

	internal static int AddToList<T0, T1>(T0 list, T1 item, int key1, int key2) where T0 : System.Collections.ArrayList
	{
		return list.Add(item);
	}
}
}
