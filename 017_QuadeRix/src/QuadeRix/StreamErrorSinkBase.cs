/*
 * Provides empty virtual bodies for the IStreamErrorSink callbacks covering session, batch, blob
 * and message events. A subclass can then override only the notifications it handles and inherit
 * no-op behaviour for the rest.
 */
namespace QuadeRix {
  internal abstract class StreamErrorSinkBase : IStreamErrorSink  {

    virtual public void OnSessionStarted(int id, string text) {}
    virtual public void OnSessionRenamed(string name, int id, string text) {}
    virtual public void OnSessionClosed(int id, string text) {}
    virtual public void OnSessionFlagged(int id, string text) {}
    virtual public void OnSessionPair(string first, string second) {}
    virtual public void OnBatchOpened(string name, string first, string second, string[]
                           items, bool flag) {}
    virtual public void OnBlobBatch(byte[] data, string name, string text, bool[]
                           flags) {}
    virtual public void OnMessage(string message) {}
  }
}
