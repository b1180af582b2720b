using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SmtpOpsu
{
	/// <summary>
	/// TLS over the SMTP connection (STARTTLS or implicit) through .NET's SslStream, as the
	/// connection's ISecureStream: SslStream's records go out on the socket as they are written;
	/// the bytes the socket brings in are fed in (FeedEncrypted), decrypted by a reader thread and
	/// read back as plain text (HasPendingData, ReadPlaintext); what the session sends goes in
	/// records (SendRecord). The server certificate goes to the logger (RaiseDataEvent: DER,
	/// subject, issuer, status, verdict), whose answer accepts it or not.
	/// </summary>
	internal sealed class SslStreamLayer : Stream, ISecureStream
	{
		private readonly Socket socket;
		private readonly object gate = new object();
		private SslStream ssl;
		private LogWriter logger;
		private string host = "";
		private byte[] inbound = new byte[0];
		private MemoryStream plain = new MemoryStream();
		private int plainRead;
		private bool waiting;
		private bool closed;
		private object context;

		internal SslStreamLayer(Socket socket)
		{
			this.socket = socket;
		}

		/// <summary>Runs the client handshake (the caller's thread waits for the server's records), then starts the reader.</summary>
		public void StartHandshake(RecordWriter writer)
		{
			ssl = new SslStream(this, true, Validate);
			ssl.AuthenticateAsClient(host, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
			Thread reader = new Thread(ReadRecords) { IsBackground = true };
			reader.Start();
		}

		private bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			bool[] accept = { errors == SslPolicyErrors.None };
			if (logger != null && certificate != null)
			{
				logger.RaiseDataEvent(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer, errors.ToString(), accept);
			}
			return accept[0];
		}

		// Decrypts what comes in until the connection ends; the plain text waits for ReadPlaintext.
		private void ReadRecords()
		{
			byte[] buffer = new byte[16384];
			try
			{
				int read;
				while ((read = ssl.Read(buffer, 0, buffer.Length)) > 0)
				{
					lock (gate)
					{
						plain.Write(buffer, 0, read);
					}
				}
			}
			catch (Exception)
			{
			}
			lock (gate)
			{
				closed = true;
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>
		/// Takes bytes from the socket; once the handshake is done, returns when the reader has
		/// used them all (the plain text of the complete records is then there).
		/// </summary>
		public void FeedEncrypted(byte[] buffer, int offset, int count)
		{
			lock (gate)
			{
				byte[] joined = new byte[inbound.Length + count];
				Array.Copy(inbound, joined, inbound.Length);
				Array.Copy(buffer, offset, joined, inbound.Length, count);
				inbound = joined;
				Monitor.PulseAll(gate);
				DateTime limit = DateTime.UtcNow.AddSeconds(30);
				while (ssl != null && ssl.IsAuthenticated && !closed && (inbound.Length > 0 || !waiting) && DateTime.UtcNow < limit)
				{
					Monitor.Wait(gate, 100);
				}
			}
		}

		public bool HasPendingData()
		{
			lock (gate)
			{
				return plain.Length > plainRead;
			}
		}

		public int ReadPlaintext(byte[] buffer, int offset, int count)
		{
			lock (gate)
			{
				int read = (int)Math.Min(count, plain.Length - plainRead);
				Array.Copy(plain.GetBuffer(), plainRead, buffer, offset, read);
				plainRead += read;
				if (plainRead == plain.Length)
				{
					plain.SetLength(0);
					plainRead = 0;
				}
				return read;
			}
		}

		public void SendRecord(byte[] buffer, int offset, int count, int flags)
		{
			ssl.Write(buffer, offset, count);
			ssl.Flush();
		}

		public void TrySendShutdown()
		{
			lock (gate)
			{
				closed = true;
				Monitor.PulseAll(gate);
			}
		}

		public object GetContext() { return context; }
		public object GetSecurityContext() { return ssl; }
		public void SetTargetHost(string host) { this.host = host; }
		public void SetTargetName(string name) { }
		public void SetVerifyPeer(bool verify) { }
		public void SetCertificateProvider(Certificate certificate) { }
		public void SetContext(object context) { this.context = context; }
		public void SetProtocolFlags(int flags) { }
		public void SetIgnored(EntryCache cache) { }
		public void SetInitialized(bool initialized) { }
		public void SetCheckRevocation(bool check) { }
		public void SetLogger(LogWriter logger) { this.logger = logger; }
		public void SetRenegotiationAllowed(bool allowed) { }

		// The transport under SslStream: its records go straight out on the socket; it reads what
		// FeedEncrypted brought, waiting for more (and telling FeedEncrypted it waits).
		public override int Read(byte[] buffer, int offset, int count)
		{
			lock (gate)
			{
				while (inbound.Length == 0 && !closed)
				{
					waiting = true;
					Monitor.PulseAll(gate);
					Monitor.Wait(gate, 1000);
					// A socket closed by the connection ends the reader.
					closed |= !socket.Connected;
				}
				waiting = false;
				int read = Math.Min(count, inbound.Length);
				Array.Copy(inbound, 0, buffer, offset, read);
				byte[] rest = new byte[inbound.Length - read];
				Array.Copy(inbound, read, rest, 0, rest.Length);
				inbound = rest;
				return read;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int sent = socket.Send(buffer, offset, count, SocketFlags.None);
				offset += sent;
				count -= sent;
			}
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
