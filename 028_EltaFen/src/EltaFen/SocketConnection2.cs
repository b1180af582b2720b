/*
 * Implements a line-oriented socket client on top of FirewallTcpClient. Outgoing commands and data
 * pass through WriteChunk, which writes either to a given stream or to the base socket. Incoming
 * bytes collect in ReadBuffer until the terminator from GetInputData appears. The text before that
 * terminator then becomes ResponseText, which IsRunning and ReceiveOnce wait on. Transfer data
 * goes to LocalStream or to a file opened by OpenWriter, and must later be released by
 * CloseStreams. Outgoing transfer data comes from Sink or from a named file.
 */
#region Using

using System;
using EltaFen;

#endregion

namespace EltaFen
{
	#region SocketConnection2

	internal class SocketConnection2 : FirewallTcpClient
	{

		#region Protected constants

		/// <summary>Errors are thrown.</summary>
		protected internal const int ErrorModeThrow = 0;
		/// <summary>Errors are reported.</summary>
		protected internal const int ErrorModeCallback = 1;

		#endregion
		#region Fields

		/// <summary>Received data waiting for a complete response.</summary>
		protected internal ByteBuffer3 ReadBuffer;
		/// <summary>Last complete response.</summary>
		protected internal string ResponseText;
		/// <summary>
		/// Source for outgoing transfers; when non-null, TransferFileTo reads from it instead of
		/// opening a file, and SetAddress clears it whenever a non-empty address is set.
		/// </summary>
		protected internal StreamAdapter2 Sink;
		protected internal string Address;
		/// <summary>Local file name.</summary>
		protected internal string FilePath;
		/// <summary>Determins how to handle exceptions.</summary>
		protected internal int ErrorMode;
		/// <summary>Local stream used for GET operation.</summary>
		protected internal StreamAdapter2 LocalStream;
		/// <summary>Local file used for GET operation.</summary>
		private RandomAccessFile localFile;
		/// <summary>
		/// Read and written only by GetTimeout and SetTimeout2; the constructor's SetTimeout(60) is
		/// a different method.
		/// </summary>
		protected internal int Timeout;
		/// <summary>Number of bytes received.</summary>
		internal long BytesReceived;
		/// <summary>
		/// The constructor fills this with exactly two BufferChunk instances.
		/// </summary>
		protected internal BufferChunk[] Chunks;
		internal int IdleState;
		internal int ChunkSize;
		internal int BlockSize;
		internal bool IsOpen;
		internal string SecondaryHost;
		internal string Account;
		internal CodecStream Compressor;
		internal bool IsConnected3;
		internal bool IsCompressed;
		internal string UserName;
		internal string Password;
		internal string Domain;
		internal bool UseTls;
		internal int Port;
		internal string Realm;
		internal string Command;
		internal bool AllowRetry;
		internal string Verb;
		internal string Prefix;
		internal string Suffix;
		internal string Subject;
		internal string Signature;
		internal int MaxRetries;
		internal int RetryCount;
		internal string Charset;
		internal string Header;
		internal ByteBuffer3 WriteBuffer;
		internal int Flags;

		/// <summary>
		/// Single-character byte arrays encoded once with the ASCII-or-Latin-1 helper and shared by
		/// all instances.
		/// </summary>
		protected internal static byte[] SpaceBytes = CertificateCodec.EncodeAsciiOrLatin1Bytes(" ");
		protected internal static byte[] DashBytes = CertificateCodec.EncodeAsciiOrLatin1Bytes("-");

		#endregion

		#region Constructors

		/// <summary>
		/// Delegates with a null socket, so everything else is set up by the three-argument
		/// constructor.
		/// </summary>
		internal SocketConnection2(object EventHandler, object DebugHandler)
			: this(EventHandler, null, DebugHandler)
		{
		}

		/// <summary>
		/// Starts in ErrorModeThrow with no local file or stream, a zero byte count and empty path
		/// and address strings, then enables synchronized events.
		/// </summary>
		internal SocketConnection2(object EventHandler, System.Net.Sockets.Socket Socket, object DebugHandler)
			: base(EventHandler, Socket, DebugHandler)
		{
			this.ReadBuffer = new ByteBuffer3();
			this.ResponseText = null;
			this.Sink = null;
			this.Address = "";
			this.FilePath = "";
			this.ErrorMode = ErrorModeThrow;
			this.LocalStream = null;
			this.localFile = null;
			this.BytesReceived = 0L;
			BufferChunk[] array = new BufferChunk[2];
			array[0] = new BufferChunk();
			array[1] = new BufferChunk();
			this.Chunks = array;
			this.IdleState = 0;
			this.SetTimeout(60);
			this.SetSynchronizeEvents(true);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns the value of the given header.
		/// </summary>
		internal static string LookupValue(string text, string name)
		{
			string result = CertificateCodec.FindHeaderValue(text, name);
			return result;
		}
		/// <summary>
		/// Process new socket events.
		/// </summary>
		internal override void UpdateStatus()
		{
			// When GetTimeout2 yields 0, the strategy falls back to 2 if the remote port equals
			// IdleState and to 1 otherwise; for example, a port of 0 with the default IdleState of
			// 0 gives 2.
			this.connectStrategy = this.GetTimeout2();
			if (this.connectStrategy == 0) {
				this.connectStrategy = this.GetRemotePort() == this.IdleState ? 2 : 1;
			}
		}
		public int GetTimeout()
		{
			int timeout = this.Timeout;
			return timeout;
		}
		public virtual void SetTimeout2(int value)
		{
			this.Timeout = value;
		}
		public string GetResponseText()
		{
			// Maps a missing response to "", so callers never receive null.
			string result = this.ResponseText != null ? this.ResponseText : "";
			return result;
		}
		public string GetFilePath()
		{
			string result = this.FilePath;
			return result;
		}
		public void SetFilePath(string value)
		{
			// Null becomes "", and a non-empty path drops LocalStream, because WriteBytes prefers
			// LocalStream over the file.
			this.FilePath = CertificateCodec.NullToEmptyText(value);
			if (this.FilePath.Length != 0) {
				this.LocalStream = null;
			}
		}
		public StreamAdapter2 GetLocalStream()
		{
			StreamAdapter2 result = this.LocalStream;
			return result;
		}
		public void SetLocalStream(StreamAdapter2 value)
		{
			this.LocalStream = value;
		}
		public string GetAddress()
		{
			string result = this.Address;
			return result;
		}
		public void SetAddress(string value)
		{
			// Null becomes "", and a non-empty address detaches Sink so that file-based sending is
			// used.
			this.Address = CertificateCodec.NullToEmptyText(value);
			if (this.Address.Length != 0) {
				this.Sink = null;
			}
		}
		public StreamAdapter2 GetSink()
		{
			StreamAdapter2 result = this.Sink;
			return result;
		}
		public void SetSink(StreamAdapter2 value)
		{
			this.Sink = value;
		}
		internal void FinishSend()
		{
			this.CloseConnection();
			this.handshakeState = 1;
		}
		internal void WriteAndFlush(byte[] data)
		{
			// Sends the bytes in mode 1, then blocks in IsRunning until a full response has
			// arrived.
			this.SendBytes(data, 1);
			this.IsRunning();
		}
		internal void SendCommand(string line, string terminator)
		{
			this.SendCommandWithParameter(line, null, terminator);
		}
		internal void SendCommandWithParameter(string line, string postline, string terminator)
		{
			// A null line sends nothing but still waits for a response. For example, "USER", "x"
			// and "\r\n" send "USER x\r\n", while an empty postline adds no space.
			if (line != null) {
				if (postline != null && postline.Length > 0) {
					line = line + " " + postline;
				}
				this.SendString(line + terminator);
			}
			this.IsRunning();
		}
		internal void SendEncodedText(string text, int tmode)
		{
			this.SendBytes(EncodingHelper.G(text), tmode);
		}
		internal void SendString(string text)
		{
			this.SendStringTo(text, null);
		}
		internal void SendStringTo(string text, StreamAdapter2 tb)
		{
			this.SendBufferTo(EncodingHelper.G(text), 1, tb);
		}
		internal void SendRaw(byte[] data)
		{
			this.SendBytes(data, 1);
		}
		private void SendBytes(byte[] data, int tmode)
		{
			this.WriteChunk(data, 0, data.Length, tmode, null);
		}
		internal void SendBufferTo(byte[] data, int tmode, StreamAdapter2 tb)
		{
			this.WriteChunk(data, 0, data.Length, tmode, tb);
		}
		internal void WriteChunk(byte[] data, int offset, int len, int tmode, StreamAdapter2 tb)
		{
			// With a target stream, the bytes go there, progress is reported only when tmode is
			// not 1, and an IOException becomes ArchiveException 304; without one, the base G
			// sends them.
			if (tb != null) {
				try {
					tb.WriteBytes(data, offset, len);
					if (tmode != 1) {
						this.OnProgress(len, data);
					}
				} catch (System.IO.IOException e) {
					throw new ArchiveException(304, ErrorText.l<System.Exception>(e, 'Ɉ', 583));
				}
			} else {
				this.G(data, offset, len, tmode);
			}
		}
		internal void FinishReceive()
		{
			lock (this.SyncRoot) {
				if (this.IsConnected()) {
					return;
				}
				// Returns early while still connected; otherwise it stops reading and discards
				// unconsumed bytes before calling the base h.
				this.SetReadEnabled(false);
				this.ReadBuffer.Reset();
				base.h(true, true);
			}
		}
		internal void ReceiveAll()
		{
			lock (this.SyncRoot) {
				// Keeps waiting under SyncRoot until IsConnected turns false.
				this.SetReadEnabled(true);
				bool boolean_variable;
				do {
					this.WaitRemaining();
					boolean_variable = this.IsConnected();
				} while (boolean_variable);
			}
		}
		/// <summary>
		/// Returns the header part of a message, up to the blank line.
		/// </summary>
		protected internal static string ExtractBody(string s)
		{
			string result;
			if (s == null || s.Length == 0) {
				result = "";
			} else {
				// One of two suffixes, chosen by Matcher.R, is appended so that IndexOf always
				// finds a blank line; the result keeps the first CRLF. Example: "A: b\r\n\r\nbody"
				// gives an index of 4 and returns "A: b\r\n".
				string text = Matcher.R<string, string>(s, "\r", 570, 527) ? s + "\n\r\n" : s + "\r\n\r\n";
				int num = text.IndexOf("\r\n\r\n");
				result = ByteConverter.SubstringRange(text, 0, num + 2);
			}
			return result;
		}
		internal byte[] ComputeSignature(byte[] challenge, string user, string secret)
		{
			// The challenge is fed through a fresh CodecStream, and the resulting bytes are keyed
			// with secret in Md5Hmac. Each MAC byte's text is lowercased and left-padded to two
			// characters. The string "user hex" is then fed back through the codec, whose output
			// is returned.
			CodecStream codec = new CodecStream(null, this.SyncRoot);
			codec.Operation = 1;
			codec.py(false);
			codec.r(challenge);
			codec.Q();
			byte[] mac = new Md5Hmac(CertificateCodec.EncodeDefaultBytes(secret)).ComputeMac(codec.b());
			string res = "";
			for (int i = 0; i < mac.Length; i++) {
				string hex = CertificateCodec.IntToPaddedText(mac[i] & 255).ToLower();
				res = res + (hex.Length == 1 ? "0" + hex : hex);
			}
			codec.O(CertificateCodec.EncodeDefaultBytes(user + " " + res));
			codec.F();
			return codec.ThrowPendingErrors();
		}
		protected internal bool HasPendingData()
		{
			// True when either a local stream or a file path is set as the download target.
			bool boolean_variable = this.LocalStream != null || this.FilePath.Length != 0;
			return boolean_variable;
		}
		/// <summary>
		/// Open the file for GET.
		/// </summary>
		protected internal virtual void OpenWriter(long offset)
		{
			System.Exception ex;
			try {
				// At offset 0 an existing file is first handled by FileSystemHelper.F. Otherwise
				// the file is cut to offset, so that resumed data replaces everything after it;
				// for example, offset 1000 truncates to 1000 bytes and writing starts there.
				if (offset == 0L && DataEnvelope.FileExists<string>(this.FilePath, 'Ś', 379)) {
					FileSystemHelper.F<string>(this.FilePath, 171, 244);
				}
				this.localFile = new RandomAccessFile(this.FilePath, "w");
				this.localFile.Seek(offset);
				if (offset > 0L) {
					this.localFile.SetLength(offset);
				}
			} catch (System.IO.IOException) {
				// ErrorMode decides whether the open failure is thrown or passed to ReportError,
				// in which case the method returns normally.
				ex = new ArchiveException(304, "Cannot open/write file \"" + this.FilePath + "\".");
				switch (this.ErrorMode) {
				case ErrorModeThrow:
					throw (ArchiveException)ex;
				case ErrorModeCallback:
					this.ReportError(ex as ArchiveException);
					break;
				}
			}
		}
		/// <summary>
		/// Write to the local file or output stream.
		/// </summary>
		protected internal void WriteWithTrailer(byte[] data, byte[] terminator)
		{
			this.WriteBytes(data, 0, data.Length, terminator);
		}
		/// <summary>
		/// Write to the local file or output stream.
		/// </summary>
		protected internal void WriteBytes(byte[] data, int offset, int count, byte[] terminator)
		{
			// LocalStream takes precedence over the file, and an empty terminator array adds
			// nothing after the data. A write failure closes both targets before ArchiveException
			// 304 is thrown; with neither target set, the data is dropped.
			if (this.LocalStream != null) {
				try {
					this.LocalStream.WriteBytes(data, offset, count);
					if (terminator.Length > 0) {
						this.LocalStream.Write(terminator);
					}
				} catch (System.IO.IOException) {
					this.CloseStreams();
					throw new ArchiveException(304, "Cannot write to local stream.");
				}
			} else {
				if (this.localFile != null) {
					try {
						this.localFile.WriteRange(data, offset, count);
						if (terminator.Length > 0) {
							this.localFile.WriteBytes(terminator);
						}
					} catch (System.IO.IOException) {
						this.CloseStreams();
						throw new ArchiveException(304, "Cannot write file \"" + this.FilePath + "\".");
					}
				}
			}
		}
		/// <summary>
		/// Close the file being used by GET.
		/// </summary>
		protected internal void CloseStreams()
		{
			// LocalStream is closed and cleared only when G() is true; close errors are ignored,
			// and the references are cleared in finally blocks.
			if (this.LocalStream != null && this.G()) {
				try {
					try {
						this.LocalStream.Close();
					} catch (System.IO.IOException) {
					}
				} finally {
					this.LocalStream = null;
				}
			}
			if (this.localFile != null) {
				try {
					try {
						this.localFile.Close();
					} catch (System.IO.IOException) {
					}
				} finally {
					this.localFile = null;
				}
			}
		}
		protected internal void TransferFile(string remoteFile, int len, int tmode, bool fAppend)
		{
			this.TransferFileTo(remoteFile, len, tmode, fAppend, null);
		}
		protected internal void TransferFileTo(string remoteFile, int len, int tmode, bool fAppend, StreamAdapter2 uStream)
		{
			// Sink takes priority; otherwise remoteFile names a local file to open and send.
			if (this.Sink == null) {
				this.OpenAndSendFile(remoteFile, len, tmode, fAppend, uStream);
			} else {
				this.SendFromStream(this.Sink, len, tmode, fAppend, uStream);
			}
		}
		protected internal void SendFile(string remoteFile, int len, int tmode, bool fAppend)
		{
			this.OpenAndSendFile(remoteFile, len, tmode, fAppend, null);
		}
		protected internal void OpenAndSendFile(string remoteFile, int len, int tmode, bool fAppend, StreamAdapter2 uStream)
		{
			StreamAdapter2 input = null;
			try {
				try {
					input = new FileReaderStream(remoteFile);
					// Mode 1 wraps the file in DotStuffingStream. Failure to open maps to
					// ArchiveException 303.
					if (tmode == 1) {
						input = new DotStuffingStream(input);
					}
					this.SendFromStream(input, len, tmode, fAppend, uStream);
				} catch (System.IO.IOException) {
					throw new ArchiveException(303, "Cannot open file \"" + remoteFile + "\".");
				}
			} finally {
				try {
					input.Close();
				} catch (System.Exception) {
				}
			}
		}
		protected internal void SendStream(StreamAdapter2 f, int len, int tmode, bool fAppend)
		{
			this.SendFromStream(f, len, tmode, fAppend, null);
		}
		protected internal void SendFromStream(StreamAdapter2 fb, int len, int ttp, bool appnd, StreamAdapter2 fstrm)
		{
			try {
				this.SendBlocks(fb, len, fstrm);
			} finally {
				// The source is closed when no Sink is set or when G() is true, so a caller's Sink
				// otherwise stays open.
				if (this.Sink == null || this.G()) {
					try {
						fb.Close();
					} catch (System.Exception) {
					}
				}
			}
		}
		private void SendBlocks(StreamAdapter2 fb, int tmode, StreamAdapter2 fstrm)
		{
			// Reads chunks of the base output buffer size until Read returns -1. Each chunk goes
			// to WriteChunk, and a read IOException becomes ArchiveException 305.
			byte[] dt = new byte[this.GetOutBufferSize()];
			while (true) {
				int count;
				try {
					count = fb.Read(dt, 0, dt.Length);
				} catch (System.IO.IOException x) {
					throw new ArchiveException(305, ErrorText.l<System.Exception>(x, 'Ù', 214));
				}
				if (count == -1) {
					break;
				}
				this.WriteChunk(dt, 0, count, tmode, fstrm);
			}
		}
		internal bool GetRemoteHost()
		{
			bool result = this.TryReadBuffer(true);
			return result;
		}
		internal bool TryReadBuffer(bool consume)
		{
			// An empty terminator means no response can be found. Example: buffer "220 ok\r\nX"
			// with "\r\n" gives index 6, so ResponseText becomes "220 ok" and 8 bytes are removed,
			// leaving "X".
			int index = -1;
			int length = 0;
			byte[] terminator = this.GetInputData();
			if (terminator.Length > 0) {
				index = this.ReadBuffer.IndexOfAll(terminator);
				length = terminator.Length;
			}
			if (index != -1 && consume) {
				byte[] buffer = this.ReadBuffer.GetBuffer();
				this.ResponseText = this.DecodeBytes(buffer, 0, index);
				this.ReadBuffer.RemoveRange(0, index + length);
			}
			return index != -1;
		}
		/// <summary>
		/// Waits for a complete response.
		/// </summary>
		internal virtual void IsRunning()
		{
			// Pending errors surface first, and buffered data is checked before waiting. A lost
			// connection throws PrimaryError if one is set, or otherwise "Connection closed."
			this.ThrowPendingErrors();
			this.ResponseText = null;
			if (this.ReadBuffer.GetLength() <= 0 || !this.GetRemoteHost()) {
				this.SetReadEnabled(true);
				this.WaitFor(0);
				while (this.ResponseText == null) {
					if (!this.IsConnected()) {
						throw this.PrimaryError == null ? new ArchiveException(ip, "Connection closed.") : this.PrimaryError;
					}
					this.WaitRemaining();
				}
			}
		}
		internal virtual void ReceiveOnce()
		{
			lock (this.SyncRoot) {
				this.ThrowPendingErrors();
				this.ResponseText = null;
				// Performs only one wait, so unlike IsRunning, ResponseText may still be null
				// afterwards.
				if (this.ReadBuffer.GetLength() > 0 && this.GetRemoteHost()) {
					return;
				}
				this.SetReadEnabled(true);
				this.WaitRemaining();
				this.SetReadEnabled(false);
			}
		}
		protected internal virtual string DecodeBytes(byte[] data, int offset, int count)
		{
			string result = CertificateCodec.DecodeAsciiOrLatin1Range(data, offset, count);
			return result;
		}
		public override void OnDataReceived(byte[] data, bool complete)
		{
			// When the buffer is empty and the chunk is complete, the whole chunk is the response.
			// Otherwise the chunk is appended, and on completion the terminator text is appended
			// too, so the search always succeeds. Reading stops only once a response has been
			// extracted.
			if (this.ReadBuffer.GetLength() == 0 && complete) {
				this.ResponseText = this.DecodeBytes(data, 0, data.Length);
			} else {
				this.ReadBuffer.AppendOrAssign(data);
				if (complete) {
					this.ReadBuffer.AppendString(CertificateCodec.DecodeDefaultText(this.GetInputData()));
				}
				if (!this.GetRemoteHost()) {
					return;
				}
			}
			this.SetReadEnabled(false);
		}
		public override void OnProgress(int count, byte[] data)
		{
			// After PrimaryError is set, progress is neither counted nor reported; BytesReceived
			// is a running total across calls.
			if (this.PrimaryError == null) {
				this.BytesReceived += count;
				this.OnData(0, this.BytesReceived, data);
			}
		}
		internal static int ComputePercent(long done, long total)
		{
			// Yields -1 when done exceeds total. A zero total with zero done counts as complete.
			// Example: done 250, total 1000 gives 25.
			int result = done <= total ? (total == 0 ? 100 : (int)(done * 100L / total)) : -1;
			return result;
		}
		/// <summary>
		/// Empty hooks that subclasses may override.
		/// </summary>
		public override void OnMessage(int code, string text)
		{
		}
		public virtual void OnNotice(int code, string text)
		{
		}
		public virtual void OnReset(int code)
		{
		}
		public virtual void OnChunk(int direction, long total, byte[] data, int offset, int count)
		{
			// Copies the slice first, so OnData receives an array of exactly count bytes.
			this.OnData(direction, total, CertificateCodec.CopyBytesRange(data, offset, count));
		}
		public virtual void OnData(int direction, long total, byte[] data)
		{
		}
		public virtual void OnClosed(int code)
		{
		}
		#endregion

	}

	#endregion

}
