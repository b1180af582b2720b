/*
 * A socket-level session layer over SessionBase that adds connection fields and disposal. Dispose
 * runs the OnDispose hook with true on the first call and then marks the session stopped. The
 * finalizer calls Dispose and swallows any exception. Small static helpers wrap int.Parse,
 * certificate export and setting a service installer's user name.
 */
namespace SyleNia
{
	internal class SocketSession : SessionBase, System.IDisposable
	{
		internal bool IsOpen;
		internal string HostName;
		internal int PortNumber;
		internal System.Net.Sockets.Socket Socket;
		internal object ConnectState;
		internal System.Net.IPAddress RemoteAddress;
		internal object ReceiveState;
		internal bool IsConnected;
		internal int BytesSent;
		internal bool IsReading;
		internal bool IsWriting;
		internal int BytesReceived;
		internal bool IsSecure;
		internal bool IsAuthenticated;
		internal bool IsDisposed;
		internal byte[] ReceiveBuffer;
		internal int ReceiveLength;
		internal int ReceiveOffset;
		internal int SendOffset;
		internal bool IsSending;
		internal int SendLength;
		internal bool IsFlushing;
		internal bool IsRunning;
		internal IStreamProcessor ReadCallbackState;
		internal byte[] WriteBuffer;
		internal System.AsyncCallback ReadCallback;
		internal System.Threading.WaitCallback ConnectCallback;
		internal System.Threading.WaitCallback SendCallback;
		internal System.Threading.WaitCallback CloseCallback;
		internal RecordingSession WorkerState;
		internal X509Certificate3 ReadState;
		internal int ErrorCount;
		internal int RetryCount;
		internal string ServerBanner;
		internal string UserName;
		internal string PassPhrase;
		internal byte[] PendingBytes;
		internal IFileOperations Reader;
		protected internal SocketSession(object b) : base(b)
		{
		}
		~SocketSession()
		{
			try
			{
				// Exceptions are swallowed because one escaping a finalizer would end the process.
				Dispose();
			}
			catch
			{
			}
		}
		public void Dispose()
		{
			try
			{
				// Passes true only on the first call. IsStopped is set in finally even if
				// OnDispose throws, so later calls, including the one from the finalizer, pass
				// false.
				OnDispose(!IsStopped);
			}
			finally
			{
				IsStopped = true;
				AesKeyMaterial.Dispose<object>(this, 395, 403);
			}
		}
		public virtual void OnDispose(bool b)
		{
		}
		static SocketSession()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static int ParseNumber<T0>(T0 b, System.Globalization.NumberStyles o, int s, int v) where T0 : class
		{
			// int.Parse throws on null, malformed or out-of-range text. Unlike ParseIntValue,
			// there is no fallback to 0 here.
			int z = int.Parse((string)(object)b, o);
			return z;
		}
		internal static byte[] ExportCertificate<T0>(T0 b, System.Security.Cryptography.X509Certificates.X509ContentType o, short s, char v) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate
		{
			byte[] z = b.Export(o);
			return z;
		}
		internal static void SetUsername<T0, T1>(T1 b, T0 o, int s, int v) where T0 : class where T1 : System.ServiceProcess.ServiceProcessInstaller
		{
			b.Username = (string)(object)o;
		}
	}
}
