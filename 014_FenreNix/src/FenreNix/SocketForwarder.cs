using System.Net.Sockets;

namespace FenreNix {
/// <summary>
/// Adapts connection callbacks to the owning ProxiedTcpClient; each override only forwards its
/// arguments, so all handling lives in the owner.
/// </summary>
internal sealed class SocketForwarder : TcpConnection {
	private ProxiedTcpClient owner;

	public SocketForwarder(ProxiedTcpClient owner, Socket socket, object state) : base(owner, socket, state) {
		this.owner = owner;
	}

	/// <summary>
	/// Called when a connect completes, with the error it failed with or null.
	/// </summary>
	public override void OnClosed(CodecException error) {
		owner.HandleProxyStep(error);
	}

	public override void OnDisconnected(CodecException error) {
		owner.HandleConnectFailure(error);
	}

	public override void OnDataReceived(byte[] data, bool complete) {
		owner.HandleIncomingData(data, complete);
	}

	public override void OnFault(CodecException error) {
		owner.HandleSendFailure(error);
	}

	public override void OnWritable() {
		owner.TryStartSsl();
	}

	public override void OnBytesSent(int count, byte[] data) {
		owner.OnEventData(count, data);
	}

	internal static string x<T>(T info, int seed, int salt) where T : System.IO.FileSystemInfo {
		return info.FullName;
	}
}
}
