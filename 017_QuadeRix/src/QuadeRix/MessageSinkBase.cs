/*
 * Gives IPublicStreamSink an abstract base whose callbacks are all empty virtual methods, so a
 * derived sink overrides only the events it handles.
 */
namespace QuadeRix {
  #region Auxillary classes

  internal abstract class MessageSinkBase : IPublicStreamSink {
    public virtual void OnConnect(int statusCode, string description) {}

    public virtual void OnConnectionStatus(string connectionEvent, int statusCode, string description) {}

    public virtual void OnDisconnect(int statusCode, string description) {}

    public virtual void OnError(int errorCode, string description) {}

    public virtual void OnPrompt(string[] prompts) {}

    /// <summary>
    /// This base writes nothing into response, so without an override the caller gets the array
    /// back unchanged.
    /// </summary>
    public virtual void OnPasswordPrompt(string user, string instructions, string prompt, string[] response, bool echoResponse) {}

    /// <summary>
    /// Likewise, accept is left as the caller passed it unless overridden.
    /// </summary>
    public virtual void OnServerAuthentication(byte[] hostKey, string fingerprint, string keyAlgorithm, bool[] accept) {}

    public virtual void OnStatus(string message) {}

    public virtual void OnStderr(byte[] text) {}

    public virtual void OnStdout(byte[] text) {}
  }

  #endregion
}
