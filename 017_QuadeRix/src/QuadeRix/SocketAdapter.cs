using System.Net.Sockets;

namespace QuadeRix
{
	internal sealed class SocketAdapter : ProxyClient
	{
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
	}
}
