/*
 * Implements every IPublicRouteNotifier callback as an empty virtual method, so a connector
 * subclass overrides only the notifications it handles and any it leaves alone are dropped without
 * effect.
 */
namespace QuadeRix {
  /// <summary>
  /// Abstract though it declares no abstract members, so it cannot be instantiated directly, only
  /// subclassed.
  /// </summary>
  internal abstract class ConnectorBase2:IPublicRouteNotifier {
    public virtual void OnErrorReceived(int code, string message) {}

    public virtual void OnWarningReceived(int code, string message) {}

    public virtual void OnProgressChanged(int progress) {}

    public virtual void OnInfoReceived(int code, string message) {}

    public virtual void OnRecordUpdated(string name, string value) {}

    public virtual void OnFlagsUpdated(string name, bool[] flags) {}

    public virtual void OnDocumentRetrieved(string id, string name, string path, string type, string content
      , bool complete) {}

    public virtual void OnBinaryDataReceived(byte[] data, string name, string type, string encoding, bool[] flags) {}

    public virtual void OnStatusReceived(string status) {}

    public virtual void OnCodeReceived(int code) {}

    public virtual void OnPacketReceived(int id, long offset, int length, byte[] data) {}
  }
}
