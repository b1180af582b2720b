/*
 * Buffers incoming connection data in ReadBuffer and splits it into lines at the delimiter
 * returned by GetReceiveBuffer, exposing each line through PendingLine. Outgoing bytes go through
 * WriteChunk, either to the base socket send or to a given ByteSink, and file or stream sources
 * are copied into it block by block. Received payload goes to LocalStream or, when none is set, to
 * a file opened by WriteFile and written by WriteSegment, and CloseStreams releases both.
 * ReceiveLine clears PendingLine and waits until ParseBuffer or OnDataReceived sets it, so the
 * callback and the waiting loop share ReadBuffer and PendingLine. The synchronized methods bracket
 * their work with paired SynchronizedRun calls on syncRoot, the second one in a finally block.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using Sys = System;

namespace FenreNix
{
	internal class BufferedConnection : ProxiedTcpClient
	{
		protected internal const int FlagNone = 0;

		protected internal const int FlagFlush = 1;

		/// <summary>
		/// Holds received bytes not yet split into lines; ParseBuffer removes each consumed line
		/// and its delimiter from the front.
		/// </summary>
		protected internal ByteBuffer ReadBuffer = new ByteBuffer();

		/// <summary>
		/// Null while a line is still awaited; ReceiveLine loops until ParseBuffer or
		/// OnDataReceived sets it.
		/// </summary>
		protected internal string PendingLine = null;

		/// <summary>
		/// When set, takes priority over FilePath in ReadFileWith and WaitRemaining.
		/// </summary>
		protected internal ByteSink SourceStream = null;

		protected internal string FilePath = "";

		protected internal string OutputPath = "";

		/// <summary>
		/// Read by WriteFile on an open failure: 0 rethrows, 1 passes the error to ReportError, and
		/// any other value ignores it.
		/// </summary>
		protected internal int ErrorMode = 0;

		/// <summary>
		/// When set, takes priority over the file opened by WriteFile in WriteSegment.
		/// </summary>
		protected internal ByteSink LocalStream = null;

		protected internal int Timeout = 0;

		/// <summary>
		/// Running total increased by OnEventData, and only while lastError is null.
		/// </summary>
		internal long BytesReceived = 0;

		protected internal ProgressTracker[] Segments = {new ProgressTracker(), new ProgressTracker()};

		internal int ExpectedState = 0;

		/// <summary>
		/// Its O member holds the file opened by WriteFile; null means no file is open, and
		/// WriteSegment then skips file output.
		/// </summary>
		private ByteSink.StreamState fileOutput = new ByteSink.StreamState();

		internal int RetryCount;

		internal int MaxRetries;

		internal bool IsFinished;

		internal string HostName;

		internal string UserName;

		internal int ReceiveLimit;

		internal string AuthToken;

		internal string ClientId;

		internal string SessionKey;

		internal bool IsSecure;

		internal int SendLimit;

		internal string ContentType;

		internal string Location;

		internal bool IsBusy;

		internal string HeaderName;

		internal string HeaderValue;

		internal string Boundary;

		internal string Charset;

		internal int ChunkSize;

		internal byte[] RawData;

		internal string Protocol;

		internal string RequestLine;

		internal string ResponseLine;

		internal TrackedArrayList Options;

		internal ByteBuffer WriteBuffer;

		internal int WriteCount;

		internal Inflater Progress;

		internal int ReadCount;

		internal bool IsClosed;

		protected internal static byte[] SpaceBytes = PemConverter.EncodePlatformDefault(" ");

		protected internal static byte[] DashBytes = PemConverter.EncodePlatformDefault("-");

		internal BufferedConnection(object owner, object settings) : this(owner, (Socket)null, settings)
		{
		}

		internal BufferedConnection(object owner, Socket socket, object settings) : base(owner, socket, settings)
		{
			SetPollCount(60);
			SetSynchronizeEvents(true);
		}

		internal static string CombineText(string first, string second)
		{
			string result = PemConverter.ReadNextLine(first, second);
			return result;
		}

		/// <summary>
		/// Keeps a nonzero mode from GetConnectMode; for 0 it picks 2 when the remote port equals
		/// ExpectedState and 1 otherwise, e.g. ExpectedState 990 with remote port 990 gives 2.
		/// </summary>
		internal override void ResolveConnectMode()
		{
			this.connectMode = GetConnectMode();
			if (this.connectMode == 0)
			{
				this.connectMode = GetRemotePort() == ExpectedState ? 2 : 1;
			}
		}

		public int IsSynchronizeEvents()
		{
			int value = Timeout;
			return value;
		}

		public virtual void SetTimeout(int value)
		{
			Timeout = value;
		}

		public string GetPendingLine()
		{
			string line = PendingLine != null ? (string) PendingLine : "";
			return line;
		}

		public string PopMasterThread()
		{
			object path = OutputPath;
			return (string) path;
		}

		/// <summary>
		/// Null becomes the empty string, and a nonzero check on the new path drops LocalStream, so
		/// WriteSegment no longer routes data to it.
		/// </summary>
		public void SetOutputPath(string path)
		{
			OutputPath = PemConverter.NullToEmptyString(path);
			if (ConfigurationRecord.GetHeaderIndex(OutputPath, 473, 467) != 0)
			{
				LocalStream = null;
			}
		}

		public ByteSink GetLocalStream()
		{
			object stream = LocalStream;
			return stream as ByteSink;
		}

		public void SetLocalStream(ByteSink stream)
		{
			LocalStream = stream;
		}

		public string UpdateLastTick()
		{
			string path = FilePath;
			return path;
		}

		/// <summary>
		/// Null becomes the empty string, and a nonzero check on the new path drops SourceStream,
		/// so reads and WaitRemaining fall back to the path.
		/// </summary>
		public void SetFilePath(string path)
		{
			FilePath = PemConverter.NullToEmptyString(path);
			if (ConfigurationRecord.GetHeaderIndex(FilePath, 794, 784) != 0)
			{
				SourceStream = null;
			}
		}

		public ByteSink GetCount()
		{
			object stream = SourceStream;
			return stream as ByteSink;
		}

		public void SetSourceStream(ByteSink stream)
		{
			SourceStream = stream;
		}

		internal void FlushPending()
		{
			ClearPendingState();
			this.handshakeState = 1;
		}

		/// <summary>
		/// Sends the bytes with flags 1, then blocks in ReceiveLine for the reply line.
		/// </summary>
		internal void WriteAndFinish(byte[] data)
		{
			WriteBlock(data, 1);
			this.ReceiveLine();
		}

		internal void SendLine(string command, string terminator)
		{
			SendFormatted(command, (string)null, terminator);
		}

		/// <summary>
		/// The argument is joined after a space only when the check on it is positive, and the
		/// terminator is then appended before sending. ReceiveLine runs even when command is null,
		/// so a null command only waits for a line.
		/// </summary>
		internal void SendFormatted(string command, string argument, string terminator)
		{
			if (command != null)
			{
				if (argument != null && ConfigurationRecord.GetHeaderIndex(argument, 916, 926) > 0)
				{
					command = RsaRawKey.ConcatStrings(command, " ", argument, '\u01B8', 419);
				}
				SetText(MessageFormat.x(command, terminator, '\u024A', '\u025E'));
			}
			this.ReceiveLine();
		}

		internal void WriteText(string text, int flags)
		{
			WriteBlock(gn.r(text), flags);
		}

		internal void SetText(string text)
		{
			WriteStringTo(text, (ByteSink)null);
		}

		internal void WriteStringTo(string text, ByteSink target)
		{
			WriteBlockTo(gn.r(text), 1, target);
		}

		internal void WriteEscapedBytes(byte[] data)
		{
			WriteBlock(data, 1);
		}

		private void WriteBlock(byte[] data, int flags)
		{
			WriteChunk(data, 0, data.Length, flags, (ByteSink)null);
		}

		internal void WriteBlockTo(byte[] data, int flags, ByteSink target)
		{
			WriteChunk(data, 0, data.Length, flags, target);
		}

		/// <summary>
		/// With a target, bytes go to that sink, and a flags value other than 1 also reports the
		/// count through OnEventData; an IOException becomes CodecException 304. Without a target,
		/// the flags pass through to the socket send.
		/// </summary>
		internal void WriteChunk(byte[] data, int offset, int count, int flags, ByteSink target)
		{
			if (target != null)
			{
				try
				{
					target.a(data, offset, count);
					if (flags != 1)
					{
						OnEventData(count, data);
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new CodecException(304, NativeHelpers.GetExceptionMessage(ex, '\u03F2', '\u03B1'));
				}
			}
			else
			{
				base.SendWithChunkSize(data, offset, count, flags);
			}
		}

		/// <summary>
		/// Returns early when not connected; otherwise it turns blocking off and discards buffered
		/// bytes before ConnectInternal runs.
		/// </summary>
		internal void ReceiveAll()
		{
			object syncObject;
			CertificateStore4.SynchronizedRun(syncObject = syncRoot, 8, '\u0015');
			try
			{
				if (!IsConnected())
				{
					return;
				}
				SetBlockingState(false);
				ReadBuffer.Reset();
				ConnectInternal(true, true);
			}
			finally
			{
				CertificateStore4.SynchronizedRun(syncObject, 508, '\u01E2');
			}
		}

		/// <summary>
		/// Turns blocking on and keeps calling base.WaitRemaining until IsConnected reports false.
		/// </summary>
		internal void ReceiveLoop()
		{
			object syncObject;
			CertificateStore4.SynchronizedRun(syncObject = syncRoot, 356, '\u0179');
			try
			{
				SetBlockingState(true);
				bool connected;
				do
				{
					base.WaitRemaining();
					connected = IsConnected();
				} while (connected);
			}
			finally
			{
				CertificateStore4.SynchronizedRun(syncObject, 441, '\u01A7');
			}
		}

		/// <summary>
		/// Returns "" for null or when the check is 0. Otherwise it appends a terminator so the
		/// text always contains CRLFCRLF (text ending in "\r" only needs "\n\r\n"), then cuts at
		/// the first CRLFCRLF, keeping its first CRLF. Example: "A\r\nB" becomes "A\r\nB\r\n\r\n",
		/// the match is at 4, and the first 6 chars "A\r\nB\r\n" are returned.
		/// </summary>
		protected internal static string ParseIntSafe(string text)
		{
			string terminated;
			int end;
			object result;
			if (text == null || ConfigurationRecord.GetHeaderIndex(text, 829, 823) == 0)
			{
				result = "";
			}
			else
			{
				terminated = SetOfAttributeValues.ValueEndsWith(text, "\r", 819, '\u030A') ? MessageFormat.x(text, "\n\r\n", '\u036D', '\u0379') : MessageFormat.x(text, "\r\n\r\n", '\u00C1', '\u00D5');
				end = terminated.IndexOf("\r\n\r\n");
				result = TextConverter.Substring(terminated, 0, end + 2);
			}
			return (string) result;
		}

		/// <summary>
		/// Runs the challenge through a TextCodec, then keys Md5Hmac with the secret and computes a
		/// MAC over the codec result. Each MAC byte is turned to text via IntToDecimalString and
		/// NormalizeText, prefixed with "0" when the check on it returns 1, and concatenated. "user
		/// digest" is then encoded, run through the codec, and its result is returned as bytes.
		/// </summary>
		internal byte[] SignPayload(byte[] challenge, string user, string secret)
		{
			TextCodec codec = new TextCodec(null, syncRoot);
			codec.format = 1;
			codec.aF(false);
			codec.g(challenge);
			codec.GetLastError();
			byte[] mac = new Md5Hmac(PemConverter.EncodeDefault(secret)).ComputeMac(codec.IsCustomEventQueue());
			string digest = "";
			for (int index = 0; index < mac.Length; index++)
			{
				string part = SignerInfoHandler.NormalizeText(PemConverter.IntToDecimalString(mac[index] & 255), 948, 1006);
				digest = MessageFormat.x(digest, ConfigurationRecord.GetHeaderIndex(part, 518, 524) == 1 ? MessageFormat.x("0", part, '\u0346', '\u0352') : part, '\u008D', '\u0099');
			}
			codec.SetInputBytes(PemConverter.EncodeDefault(RsaRawKey.ConcatStrings(user, " ", digest, '\u035D', 838)));
			codec.StartDecode();
			object result = codec.GetRecordPath();
			return result as byte[];
		}

		/// <summary>
		/// True when received data has a destination: a local stream, or an output path whose check
		/// is nonzero.
		/// </summary>
		protected internal bool EnsureMasterThread()
		{
			bool hasTarget = LocalStream != null || ConfigurationRecord.GetHeaderIndex(OutputPath, 8, 2) != 0;
			return hasTarget;
		}

		/// <summary>
		/// For a source stream, returns the difference of two GetStreamLength results; an
		/// IOException falls back to SourceStream.q(), and any other failure gives 0. Otherwise it
		/// returns the size of FilePath when its check is positive, throwing ErrorCode303 if the
		/// file is missing, and 0 when there is no path.
		/// </summary>
		protected internal long WaitRemaining()
		{
			long remaining;
			if (SourceStream != null)
			{
				try
				{
					try
					{
						Stream stream = SourceStream.o;
						remaining = PrivateKeySpec.GetStreamLength(stream, 780, 829) - PrivateKeySpec.GetStreamLength(stream, 101, 87);
					}
					catch (System.IO.IOException)
					{
						remaining = SourceStream.q();
					}
				}
				catch (Sys.Exception)
				{
					remaining = 0;
				}
			}
			else
			{
				if (FilePath != null && ConfigurationRecord.GetHeaderIndex(FilePath, 335, 325) > 0)
				{
					FileHandle file = new FileHandle(FilePath);
					if (!file.Exists())
					{
						throw new CodecException(ConnectionBase.ErrorCode303, "Specified file does not exist.");
					}
					remaining = file.Length;
				}
				else
				{
					remaining = 0;
				}
			}
			return remaining;
		}

		/// <summary>
		/// At offset 0, an existing file is deleted first when the ExceptionSwallower check holds.
		/// The file is then opened with "w" and given the offset, and a positive offset is passed
		/// once more.
		/// </summary>
		protected internal virtual void WriteFile(long offset)
		{
			object error;
			try
			{
				if (offset == 0 && ExceptionSwallower.y(OutputPath, 933, 968))
				{
					NodeBase.DeleteTemporaryFile(OutputPath, 123, 35);
				}
				fileOutput.O = new EntryContext(OutputPath, "w");
				fileOutput.O.A(offset);
				if (offset > 0)
				{
					fileOutput.O.e(offset);
				}
			}
			catch (System.IO.IOException)
			{
				error = new CodecException(304, RsaRawKey.ConcatStrings("Cannot open/write file \"", OutputPath, "\".", '\u03B7', 940));
				switch (ErrorMode)
				{
					case 0:
						throw (CodecException) (error);
					case 1:
						ReportError((CodecException) (error));
						break;
				}
			}
		}

		protected internal void WriteAll(byte[] data, byte[] trailer)
		{
			WriteSegment(data, 0, data.Length, trailer);
		}

		/// <summary>
		/// Writes to LocalStream first, else to the open file, else nowhere. The trailer is written
		/// only when non-empty but must not be null, since its Length is read. On an IOException
		/// both outputs are closed before CodecException 304 is thrown.
		/// </summary>
		protected internal void WriteSegment(byte[] data, int offset, int count, byte[] trailer)
		{
			if (LocalStream != null)
			{
				try
				{
					LocalStream.a(data, offset, count);
					if (trailer.Length > 0)
					{
						LocalStream.R(trailer);
					}
				}
				catch (System.IO.IOException)
				{
					CloseStreams();
					throw new CodecException(304, "Cannot write to local stream.");
				}
			}
			else
			{
				if (fileOutput.O != null)
				{
					try
					{
						fileOutput.O.l(data, offset, count);
						if (trailer.Length > 0)
						{
							fileOutput.O.s(trailer);
						}
					}
					catch (System.IO.IOException)
					{
						CloseStreams();
						throw new CodecException(304, RsaRawKey.ConcatStrings("Cannot write file \"", OutputPath, "\".", '\u0315', 782));
					}
				}
			}
		}

		/// <summary>
		/// LocalStream is released only when GetCloseStreamAfterTransfer is true; otherwise the
		/// caller keeps it. Close errors are ignored, and the reference is nulled in finally either
		/// way.
		/// </summary>
		protected internal void CloseStreams()
		{
			if (LocalStream != null && GetCloseStreamAfterTransfer())
			{
				try
				{
					try
					{
						LocalStream.n();
					}
					catch (System.IO.IOException)
					{
					}
				}
				finally
				{
					LocalStream = null;
				}
			}
			if (fileOutput.O != null)
			{
				try
				{
					try
					{
						fileOutput.O.e();
					}
					catch (System.IO.IOException)
					{
					}
				}
				finally
				{
					fileOutput.O = null;
				}
			}
		}

		protected internal void ReadFile(string path, int flags, int mode, bool closeAfter)
		{
			ReadFileWith(path, flags, mode, closeAfter, (ByteSink)null);
		}

		protected internal void ReadFileWith(string path, int flags, int mode, bool closeAfter, ByteSink target)
		{
			if (SourceStream == null)
			{
				OpenFileAndRead(path, flags, mode, closeAfter, target);
			}
			else
			{
				ReadFromStreamWith(SourceStream, flags, mode, closeAfter, target);
			}
		}

		protected internal void OpenAndRead(string path, int flags, int mode, bool closeAfter)
		{
			OpenFileAndRead(path, flags, mode, closeAfter, (ByteSink)null);
		}

		/// <summary>
		/// Mode 1 wraps the file reader in MessageFormat before copying. An IOException becomes
		/// ErrorCode303. The finally block closes the reader and ignores any failure, including a
		/// null reader when opening failed.
		/// </summary>
		protected internal void OpenFileAndRead(string path, int flags, int mode, bool closeAfter, ByteSink target)
		{
			object stream = null;
			try
			{
				stream = new DeflateReader(path);
				if (mode == 1)
				{
					stream = new MessageFormat(stream as ByteSink);
				}
				ReadFromStreamWith(stream as ByteSink, flags, mode, closeAfter, target);
			}
			catch (System.IO.IOException)
			{
				throw new CodecException(ConnectionBase.ErrorCode303, RsaRawKey.ConcatStrings("Cannot open file \"", path, "\".", '\u0352', 841));
			}
			finally
			{
				try
				{
					(stream as ByteSink).n();
				}
				catch (Sys.Exception)
				{
				}
			}
		}

		protected internal void ReadFromStream(ByteSink source, int flags, int mode, bool closeAfter)
		{
			ReadFromStreamWith(source, flags, mode, closeAfter, (ByteSink)null);
		}

		/// <summary>
		/// The source is closed afterwards unless the SourceStream field is set and
		/// close-after-transfer is off; the check looks at the field, not at the source argument.
		/// </summary>
		protected internal void ReadFromStreamWith(ByteSink source, int flags, int mode, bool closeAfter, ByteSink target)
		{
			try
			{
				CopyStream(source, flags, target);
			}
			finally
			{
				if (!(SourceStream != null && !GetCloseStreamAfterTransfer()))
				{
					try
					{
						source.n();
					}
					catch (Sys.Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// The buffer is sized by GetOutBufferSize, and reading stops at -1. Each block read goes
		/// through WriteChunk, and a read IOException becomes CodecException 305.
		/// </summary>
		private void CopyStream(ByteSink source, int flags, ByteSink target)
		{
			byte[] buffer = new byte[GetOutBufferSize()];
			while (true)
			{
				int read;
				try
				{
					read = source.k(buffer, 0, buffer.Length);
				}
				catch (System.IO.IOException ex)
				{
					throw new CodecException(305, NativeHelpers.GetExceptionMessage(ex, '\u0355', '\u0316'));
				}
				if (read == -1)
				{
					break;
				}
				WriteChunk(buffer, 0, read, flags, target);
			}
		}

		internal bool StopRecording()
		{
			bool found = ParseBuffer(true);
			return found;
		}

		/// <summary>
		/// An empty delimiter is never found. With consume set, the bytes before the delimiter
		/// become PendingLine and the line plus delimiter are removed. Example: buffer "OK\r\nX"
		/// with delimiter "\r\n" gives index 2 and PendingLine "OK", removes 4 bytes and leaves
		/// "X".
		/// </summary>
		internal bool ParseBuffer(bool consume)
		{
			int index = -1;
			int delimiterLength = 0;
			byte[] delimiter = GetReceiveBuffer();
			if (delimiter.Length > 0)
			{
				index = ReadBuffer.Find(delimiter);
				delimiterLength = delimiter.Length;
			}
			if (index != -1 && consume)
			{
				object buffer = ReadBuffer.GetBuffer();
				PendingLine = DecodeText(buffer as byte[], 0, index);
				ReadBuffer.RemoveRange(0, index + delimiterLength);
			}
			bool found = index != -1;
			return found;
		}

		/// <summary>
		/// A pending error is thrown first. A line already in the buffer returns at once; otherwise
		/// it blocks until a line arrives. On disconnect it throws lastError, or
		/// ErrorConnectionClosed when lastError is null.
		/// </summary>
		internal virtual void ReceiveLine()
		{
			ThrowPending();
			PendingLine = null;
			if (ReadBuffer.GetLength() > 0 && StopRecording())
			{
				return;
			}
			SetBlockingState(true);
			WaitTimeout(0);
			while (PendingLine == null)
			{
				if (!IsConnected())
				{
					throw lastError == null ? new CodecException(ProxiedTcpClient.ErrorConnectionClosed, "Connection closed.") : lastError;
				}
				base.WaitRemaining();
			}
		}

		/// <summary>
		/// Waits only once, so it can return with PendingLine still null; blocking is turned off
		/// again afterwards.
		/// </summary>
		internal virtual void ReceiveLineSynced()
		{
			object syncObject;
			CertificateStore4.SynchronizedRun(syncObject = syncRoot, 608, '\u027D');
			try
			{
				ThrowPending();
				PendingLine = null;
				if (ReadBuffer.GetLength() > 0)
				{
					if (StopRecording())
					{
						return;
					}
				}
				SetBlockingState(true);
				base.WaitRemaining();
				SetBlockingState(false);
			}
			finally
			{
				CertificateStore4.SynchronizedRun(syncObject, 219, '\u00C5');
			}
		}

		protected internal virtual string DecodeText(byte[] data, int offset, int count)
		{
			string text = PemConverter.DecodePlatformRange(data, offset, count);
			return text as string;
		}

		/// <summary>
		/// When the buffer is empty and the data is complete, the whole data becomes the line
		/// without a delimiter search. Otherwise the data is appended, and complete data also gets
		/// the delimiter text so ParseBuffer can find it. Blocking is turned off only after a line
		/// is set.
		/// </summary>
		public override void OnDataReceived(byte[] data, bool complete)
		{
			if (ReadBuffer.GetLength() == 0 && complete)
			{
				PendingLine = DecodeText(data, 0, data.Length);
			}
			else
			{
				ReadBuffer.AssignOrAppend(data);
				if (complete)
				{
					ReadBuffer.AppendString(PemConverter.DecodeDefault(GetReceiveBuffer()));
				}
				if (!StopRecording())
				{
					return;
				}
			}
			SetBlockingState(false);
		}

		public override void OnEventData(int count, byte[] data)
		{
			if (lastError == null)
			{
				BytesReceived += count;
				OnBlock(0, BytesReceived, data);
			}
		}

		/// <summary>
		/// Integer division truncates: 1 of 3 gives 33 and 999 of 1000 gives 99, so 100 comes only
		/// when done equals total.
		/// </summary>
		internal static int ComputePercent(long done, long total)
		{
			// A done count above total yields -1 rather than a percentage over 100. A total of
			// zero with done zero counts as complete. Example: 250 of 1000 gives 25.
			int percent = done <= total ? (total == 0 ? 100 : (int)(done * 100 / total)) : -1;
			return percent;
		}

		public override void OnError(int code, string description)
		{
		}


		public virtual void OnMessage(int code, string message)
		{
		}


		public virtual void OnProgress(int percent)
		{
		}


		/// <summary>
		/// Copies the range via SafeSubArray and forwards it to OnBlock; the empty virtual handlers
		/// here do nothing unless overridden.
		/// </summary>
		public virtual void OnChunk(int direction, long position, byte[] data, int offset, int count)
		{
			OnBlock(direction, position, PemConverter.SafeSubArray(data, offset, count));
		}

		public virtual void OnBlock(int direction, long position, byte[] data)
		{
		}


		public virtual void OnComplete(int direction)
		{
		}
	}
}
