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
	/// The secure channel of a connection under managed security, run by the framework's SslStream:
	/// bytes from the network come in through WriteChunk, records go out to the sink through
	/// WriteRegion, plaintext is handed to the sink through ReadBlock (what it does not take waits
	/// for ReadChunk). The presented certificate goes to the connection's WriteHeader, which decides
	/// whether it is accepted; the end of the handshake goes to its HandleSslResult.
	/// </summary>
	internal sealed class Os : IStreamWriter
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
		private Queue<byte[]> received = new Queue<byte[]>();
		private byte[] pending = new byte[0];

		public Os(bool clientMode) {
			this.clientMode = clientMode;
		}

		public bool IsReady() {
			return pending.Length > 0;
		}

		public int ReadChunk(byte[] buffer, int offset, int count) {
			lock (this) {
				count = Math.Min(count, pending.Length);
				Array.Copy(pending, 0, buffer, offset, count);
				byte[] rest = new byte[pending.Length - count];
				Array.Copy(pending, count, rest, 0, rest.Length);
				pending = rest;
				return count;
			}
		}

		/// <summary>
		/// A zero count means the remote end closed the socket.
		/// </summary>
		public void WriteChunk(byte[] buffer, int offset, int count) {
			byte[] data = new byte[count];
			Array.Copy(buffer, offset, data, 0, count);
			lock (received) {
				received.Enqueue(data);
				Monitor.PulseAll(received);
			}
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
			stream.Write(buffer, offset, count);
			if (mode == 2) {
				byte[] plain = new byte[count];
				Array.Copy(buffer, offset, plain, 0, count);
				sink.Consume(plain);
			} else if (mode == 3) {
				sink.Consume(null);
			}
		}

		public object GetState() {
			return null;
		}

		/// <summary>
		/// Attaching a sink starts the handshake on a thread of its own, which then reads the
		/// plaintext until the peer closes.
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
		/// The protocol flags of the security provider: 0x30 SSL 3, 0xC0 TLS 1.0, 0x300 TLS 1.1,
		/// 0xC00 TLS 1.2; none set allows the TLS versions.
		/// </summary>
		private SslProtocols GetProtocols() {
			SslProtocols result = SslProtocols.None;
			if ((protocols & 0x30) != 0) result |= SslProtocols.Ssl3;
			if ((protocols & 0xC0) != 0) result |= SslProtocols.Tls;
			if ((protocols & 0x300) != 0) result |= SslProtocols.Tls11;
			if ((protocols & 0xC00) != 0) result |= SslProtocols.Tls12;
			return result == SslProtocols.None ? SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 : result;
		}

		private void Run() {
			try {
				eventTarget.AddHeader("Starting secure channel handshake.");
				if (clientMode) {
					stream.AuthenticateAsClient(hostName, null, GetProtocols(), false);
				} else {
					stream.AuthenticateAsServer(new X509Certificate2(certificate.GetRawData(), certificate.GetStorePassword(), X509KeyStorageFlags.Exportable), verifyPeer, GetProtocols(), false);
				}
				ready = true;
				NotifyHandshakeResult(null);
			} catch (Exception ex) {
				NotifyHandshakeResult(ex is CodecException ? (CodecException)ex : new CodecException(ex, 276, ex.Message));
				return;
			}
			try {
				byte[] buffer = new byte[16384];
				int count;
				while ((count = stream.Read(buffer, 0, buffer.Length)) > 0) {
					lock (this) {
						byte[] all = new byte[pending.Length + count];
						Array.Copy(pending, all, pending.Length);
						Array.Copy(buffer, 0, all, pending.Length, count);
						int consumed = sink.ReadBlock(all, 0, all.Length);
						pending = new byte[all.Length - consumed];
						Array.Copy(all, consumed, pending, 0, pending.Length);
					}
				}
				eventTarget.AddHeader("Remote end signaled end of session.");
			} catch (Exception ex) {
				sink.Attach(new CodecException(ex));
			}
			sink.SetPaused(true);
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
		/// The network side of the SslStream: reads wait for bytes from WriteChunk, writes go to
		/// the sink.
		/// </summary>
		private sealed class Transport : Stream
		{
			private Os owner;
			private byte[] current = new byte[0];
			private int index;

			internal Transport(Os owner) {
				this.owner = owner;
			}

			public override int Read(byte[] buffer, int offset, int count) {
				if (index == current.Length) {
					lock (owner.received) {
						while (owner.received.Count == 0) {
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
