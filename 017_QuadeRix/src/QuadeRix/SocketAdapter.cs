/*
 * SocketAdapter is a ProxyClient that either takes an existing Socket or passes none. Apart from
 * its constructors it only renames base members: each public method forwards straight to one base
 * call, so its behaviour, state and errors are those of that call.
 */
using System.Net.Sockets;

namespace QuadeRix
{
	internal sealed class SocketAdapter : ProxyClient
	{
	    /// <summary>
	    /// Delegates to the socket constructor with a null Socket; owner and config reach the base
	    /// unchanged.
	    /// </summary>
	    public SocketAdapter(object owner, object config) : this(owner, (Socket) null, config)
		{
		}
	
	    public SocketAdapter(object owner, Socket socket, object config) : base(owner, socket, config)
		{
		}

		// The component's certificate (SSL client certificate) and accepted server certificate.
		public CertificateRecord GetCertificate() { return GetSslCertificate(); }
		public void SetCertificate(CertificateRecord certificate) { SetSslCertificate(certificate); }
		public CertificateRecord GetAcceptServerCertificate() { return GetTrustedCertificate(); }
		public void SetAcceptServerCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }

		// The connection's settings and actions under the names SecureTransport calls them (in the
		// order of its wrappers and of the defaults its constructor sets).
		public bool IsOpen() { return GetAcceptData(); }
		public void SetNoDelay(bool value) { SetAcceptData(value); }
		public int GetConnectTimeout() { return GetBytesSent(); }
		public bool IsSecure() { return IsConnected(); }
		public void SetSecure(bool value) { SetConnectionActive(value); }
		/// <summary>
		/// Sends the data at once through Send; nothing is stored for a later read.
		/// </summary>
		public void SetWriteBytes(byte[] data) { Send(data); }
		public byte[] GetReadBytes() { return GetEol(); }
		/// <summary>
		/// Forwards to SetEol; GetReadBytes returns the same setting through GetEol.
		/// </summary>
		public void SetDataToSend(byte[] eol) { SetEol(eol); }
		public bool IsLogging() { return GetTcpKeepAlive(); }
		public void SetLogging(bool value) { SetTcpKeepAlive(value); }
		public bool IsCompressing() { return GetLinger(); }
		public void SetCompression(bool value) { SetLinger(value); }
		public string GetLocalAddress() { return GetRemoteHost(); }
		public int GetBindPort() { return GetRemotePort(); }
		public void SetBindPort(int port) { SetRemotePort(port); }
		public int GetStartMode() { return GetSslStartMode(); }
		/// <summary>
		/// Opens a connection through Connect(host, port) rather than storing a value.
		/// </summary>
		public void SetConfigValue(string host, int port) { Connect(host, port); }
		public void Reset() { Disconnect(); }
		public string GetVersionText() { return ReceiveLine(); }
		/// <summary>
		/// The text is encoded with EncodingHelper.EncodeDefault before Send, so the bytes sent
		/// depend on that helper's default encoding.
		/// </summary>
		public void SendText(string text) { Send(EncodingHelper.EncodeDefault(text)); }
		public void SetReceiveStream(StreamWrapper stream) { SetOutputStream(stream); }
		/// <summary>
		/// Starts SSL through StartSsl.
		/// </summary>
		public void ProcessEvents() { StartSsl(); }
	}
}
