using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace FenreNix
{
	/// <summary>
	/// The secure channel of a connection under managed security, run by the framework's SslStream
	/// on a thread of its own. Bytes from the network come in through WriteChunk, which returns once
	/// that thread has used all it can of them; the records it wrote meanwhile, the end of the
	/// handshake and the plaintext it recovered are then handed on, on the caller's thread, as the
	/// provider's channel does: records to the sink through WriteRegion, the handshake result to the
	/// connection's HandleSslResult, plaintext through the sink's ReadBlock (what it does not take
	/// waits for ReadChunk). The presented certificate goes to the connection's WriteHeader, which
	/// decides whether it is accepted.
	/// </summary>
	internal sealed class SslStreamChannel : IStreamWriter
	{
		private bool clientMode;
		private bool verifyPeer;
		private int protocols;
		private string hostName = "";
		private Certificate certificate;
		private IHeaderWriter eventTarget;
		private IByteSink sink;
		private SslStream stream;
		private bool ready;
		private bool handshakeDone;
		private bool handshakeReported;
		private CodecException handshakeError;
		private bool finished;
		private bool waiting;
		private Queue<byte[]> received = new Queue<byte[]>();
		private Queue<byte[]> outgoing;
		private int deferring;
		private byte[] pending = new byte[0];

		public SslStreamChannel(bool clientMode) {
			this.clientMode = clientMode;
		}

		public bool IsReady() {
			lock (received) {
				return pending.Length > 0;
			}
		}

		public int ReadChunk(byte[] buffer, int offset, int count) {
			lock (received) {
				count = Math.Min(count, pending.Length);
				Array.Copy(pending, 0, buffer, offset, count);
				byte[] rest = new byte[pending.Length - count];
				Array.Copy(pending, count, rest, 0, rest.Length);
				pending = rest;
				return count;
			}
		}

		public void WriteChunk(byte[] buffer, int offset, int count) {
			byte[] data = new byte[count];
			Array.Copy(buffer, offset, data, 0, count);
			lock (received) {
				Defer();
				received.Enqueue(data);
				waiting = false;
				Monitor.PulseAll(received);
				while (!finished && !(waiting && received.Count == 0)) {
					Monitor.Wait(received);
				}
			}
			HandOn();
		}

		/// <summary>
		/// Mode 2 hands the sink a copy of the plaintext, mode 3 signals it with null.
		/// </summary>
		public void WriteFrame(byte[] buffer, int offset, int count, int mode) {
			if (!ready) {
				// Data cannot be sent during a handshake: the would-block code tells the caller to
				// retry later.
				throw new SocketException(10035);
			}
			lock (received) {
				Defer();
			}
			try {
				stream.Write(buffer, offset, count);
			} finally {
				HandOn();
			}
			if (mode == 2) {
				byte[] plain = new byte[count];
				Array.Copy(buffer, offset, plain, 0, count);
				sink.Consume(plain);
			} else if (mode == 3) {
				sink.Consume(null);
			}
		}

		/// <summary>
		/// From here until HandOn the stream's records wait for the calling thread, which may hold
		/// the connection's lock that the sink takes.
		/// </summary>
		private void Defer() {
			if (deferring++ == 0) {
				outgoing = new Queue<byte[]>();
			}
		}

		/// <summary>
		/// Hands on, on the calling thread, what the stream's thread left: the records to send,
		/// the end of the handshake once, and the plaintext the sink takes.
		/// </summary>
		private void HandOn() {
			Queue<byte[]> records;
			bool report;
			lock (received) {
				records = outgoing;
				outgoing = --deferring > 0 ? new Queue<byte[]>() : null;
				report = handshakeDone && !handshakeReported;
				handshakeReported |= report;
			}
			foreach (byte[] record in records) {
				sink.WriteRegion(record, 0, record.Length, 1, record.Length);
			}
			if (report) {
				NotifyHandshakeResult(handshakeError);
			}
			lock (received) {
				if (pending.Length > 0) {
					int consumed = sink.ReadBlock(pending, 0, pending.Length);
					byte[] rest = new byte[pending.Length - consumed];
					Array.Copy(pending, consumed, rest, 0, rest.Length);
					pending = rest;
				}
			}
			if (finished && ready && pending.Length == 0) {
				sink.SetPaused(true);
			}
		}

		public object GetState() {
			return null;
		}

		/// <summary>
		/// Attaching a sink starts the handshake on the stream's thread; the client's first
		/// message goes out at once.
		/// </summary>
		public void SetSink(IByteSink value) {
			sink = value;
			ready = false;
			stream = new SslStream(new Transport(this), false, ValidatePeer);
			new Thread(Run) { IsBackground = true }.Start();
		}

		public void Touch(string name) {
		}

		public void Tag(string name) {
			hostName = name;
		}

		public void SetFlag(bool value) {
			verifyPeer = value;
		}

		public void SetRoute(Certificate value) {
			certificate = value;
		}

		public void SetContext(object context) {
		}

		public void SetLimit(int limit) {
			protocols = limit;
		}

		public void SetPolicy(EntryCache cache) {
		}

		public void SetEnabled(bool enabled) {
		}

		public void SetHeader(IHeaderWriter writer) {
			eventTarget = writer;
		}

		public void Clear() {
			if (stream != null) {
				stream.Close();
			}
		}

		/// <summary>
		/// The protocol flags of the security provider: 0xC0 TLS 1.0, 0x300 TLS 1.1, 0xC00 TLS 1.2.
		/// The TLS 1.0 flag without the later ones stands for TLS as a whole, as it did before
		/// those versions had flags; SSL 2 and 3 are not offered.
		/// </summary>
		private SslProtocols GetProtocols() {
			SslProtocols result = SslProtocols.None;
			if ((protocols & 0xC0) != 0) {
				result |= (protocols & 0xF00) == 0 ? SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 : SslProtocols.Tls;
			}
			if ((protocols & 0x300) != 0) {
				result |= SslProtocols.Tls11;
			}
			if ((protocols & 0xC00) != 0) {
				result |= SslProtocols.Tls12;
			}
			return result == SslProtocols.None ? SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 : result;
		}

		/// <summary>
		/// The server's certificate with its key: from the user's (0) or the machine's (1) store
		/// of that name by subject, from a PFX file (2) or PFX bytes (3).
		/// </summary>
		private X509Certificate2 GetServerCertificate() {
			byte[] store = certificate.GetStoreName();
			switch (certificate.GetStoreType()) {
				case 0:
				case 1:
					X509Store system = new X509Store(PemConverter.DecodeDefault(store), certificate.GetStoreType() == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
					system.Open(OpenFlags.ReadOnly);
					try {
						return system.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certificate.GetSubject(), false)[0];
					} finally {
						system.Close();
					}
				case 2:
					return new X509Certificate2(PemConverter.DecodeDefault(store), certificate.GetStorePassword(), X509KeyStorageFlags.Exportable);
				default:
					return new X509Certificate2(store, certificate.GetStorePassword(), X509KeyStorageFlags.Exportable);
			}
		}

		/// <summary>
		/// The stream's thread: the handshake, then the plaintext until the peer ends the session.
		/// </summary>
		private void Run() {
			try {
				eventTarget.AddHeader("Starting secure channel handshake.");
				if (clientMode) {
					stream.AuthenticateAsClient(hostName, null, GetProtocols(), false);
				} else {
					stream.AuthenticateAsServer(GetServerCertificate(), verifyPeer, GetProtocols(), false);
				}
				ready = true;
			} catch (Exception ex) {
				handshakeError = ex is CodecException ? (CodecException)ex : new CodecException(ex, 276, ex.Message);
			}
			lock (received) {
				handshakeDone = true;
			}
			try {
				byte[] buffer = new byte[16384];
				int count;
				while (ready && (count = stream.Read(buffer, 0, buffer.Length)) > 0) {
					lock (received) {
						byte[] all = new byte[pending.Length + count];
						Array.Copy(pending, all, pending.Length);
						Array.Copy(buffer, 0, all, pending.Length, count);
						pending = all;
					}
				}
			} catch (Exception) {
			}
			lock (received) {
				finished = true;
				Monitor.PulseAll(received);
			}
		}

		private void NotifyHandshakeResult(CodecException error) {
			ProxiedTcpClient client = eventTarget as ProxiedTcpClient;
			if (client != null) {
				client.HandleSslResult(error);
			}
			sink.Pause();
		}

		/// <summary>
		/// Hands the presented certificate with its verdict to the connection, which may accept it
		/// in spite of errors; an unaccepted one ends the handshake.
		/// </summary>
		private bool ValidatePeer(object sender, X509Certificate peer, X509Chain chain, SslPolicyErrors errors) {
			if (peer == null) {
				return !verifyPeer;
			}
			bool[] accept = new bool[] { errors == SslPolicyErrors.None };
			string status = errors == SslPolicyErrors.None ? "OK" : errors.ToString();
			eventTarget.WriteHeader(peer.GetRawCertData(), peer.Subject, peer.Issuer, status, accept);
			return accept[0];
		}

		/// <summary>
		/// The network side of the SslStream: a read waits for bytes from WriteChunk (and tells
		/// WriteChunk that all it gave is used), a write goes to the sink, or waits for the caller
		/// of WriteChunk or WriteFrame to send it.
		/// </summary>
		private sealed class Transport : Stream
		{
			private SslStreamChannel owner;
			private byte[] current = new byte[0];
			private int index;

			internal Transport(SslStreamChannel owner) {
				this.owner = owner;
			}

			public override int Read(byte[] buffer, int offset, int count) {
				if (index == current.Length) {
					lock (owner.received) {
						while (owner.received.Count == 0) {
							owner.waiting = true;
							Monitor.PulseAll(owner.received);
							Monitor.Wait(owner.received);
						}
						current = owner.received.Dequeue();
						index = 0;
					}
				}
				count = Math.Min(count, current.Length - index);
				Array.Copy(current, index, buffer, offset, count);
				index += count;
				return count;
			}

			public override void Write(byte[] buffer, int offset, int count) {
				lock (owner.received) {
					if (owner.outgoing != null) {
						byte[] record = new byte[count];
						Array.Copy(buffer, offset, record, 0, count);
						owner.outgoing.Enqueue(record);
						return;
					}
				}
				owner.sink.WriteRegion(buffer, offset, count, 1, count);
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
}
