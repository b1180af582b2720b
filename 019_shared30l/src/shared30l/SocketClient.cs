using System.IO;
using System.Net.Sockets;
using System.Text;

namespace shared30l
{
	class SocketClient : SocketControl
	{
		// How to handle local file exceptions
		protected internal const int ModeNone = 0;

		protected internal const int ModeFile = 1;

		protected internal int Progress;

		internal SocketClient(object owner, object state) : this(owner, null, state)
		{
		}

		protected internal ByteBuffer ReceiveBuffer = new ByteBuffer();

		protected internal string Response = null
			;

		protected internal ByteStream InputStream = null;

		protected internal string Host = ""
			;

		protected internal string FilePath = ""
			;

		protected internal int OnWriteError = 0;

		protected internal ByteStream OutputStream = null;

		private RandomAccessFile localFile = null;

		internal long BytesReceived = 0L;

		protected internal ProgressTracker[] Chunks = new[] { new ProgressTracker(), new ProgressTracker() };

		internal int EmptyState = 0;

		internal SocketClient(object owner, Socket socket, object state) : base(owner, socket, state)
		{
			this.SetAttempts(60);
			this.SetSynchronizeEvents(true);
		}

		internal static string EncodeText(string text, string charset)
		{
			string result = ArraySlicer.EncodeText(text, charset);
			return result;
		}

		internal override void UpdateRestartMode()
		{
			restartModeValue = base.WaitRemaining();
			if (restartModeValue == 0)
			{
				// If the base wait reports 0, the mode is 2 when the remote port equals EmptyState
				// and 1 otherwise.
				restartModeValue = GetRemotePort() == EmptyState ? 2 : 1;
			}
		}

		public int GetUseMasterThread()
		{
			int result = this.Progress;
			return result;
		}

		public virtual void SetProgress(int value)
		{
			this.Progress = value;
		}

		public string GetSynchronizeEvents()
		{
			string result = Response != null ? Response : ""
				;
			return result;
		}

		public string AttachCurrentThread()
		{
			string result = FilePath;
			return result;
		}

		public void SetFilePath(string path)
		{
			FilePath = ArraySlicer.Normalize(path);
			// Setting a non-empty file path drops any output stream, so the two download targets
			// do not compete.
			if (StringChecks.GetLength(FilePath, 776, 875) != 0)
			{
				OutputStream = null;
			}
		}

		public ByteStream GetMasterThread()
		{
			ByteStream result = OutputStream;
			return result;
		}

		public void SetOutput(ByteStream stream)
		{
			OutputStream = stream;
		}

		public string PopMasterThread()
		{
			string result = Host;
			return result;
		}

		public void SetHost(string host)
		{
			Host = ArraySlicer.Normalize(host);
			// Setting a non-empty Host drops any InputStream, so uploads read from the path
			// instead.
			if (StringChecks.GetLength(Host, 347, 312) != 0)
			{
				InputStream = null;
			}
		}

		public ByteStream GetAbsoluteTimeout()
		{
			ByteStream result = InputStream;
			return result;
		}

		public void SetInput(ByteStream stream)
		{
			InputStream = stream;
		}

		internal void GetRecordFile()
		{
			ClearPending();
			sslHandshakeState = 1;
		}

		internal void SendBytes2(byte[] data)
		{
			this.Send(data, 1);
			StopRecording();
		}

		internal void SendRequest(string command, string lineEnd)
		{
			this.SendFormatted(command, null, lineEnd);
		}

		internal void SendFormatted(string command, string argument, string lineEnd)
		{
			if (command != null)
			{
				if (argument != null && StringChecks.GetLength(argument, 568, 603) > 0)
				{
					command = RandomSource.JoinParts(command, " ", argument, 797, 872);
				}
				this.SendLineText(CryptoParameters.ConcatStrings(command, lineEnd, 368, 367));
			}
			StopRecording();
		}

		internal void SendString(string text, int mode)
		{
			this.Send(AsciiEncoding.GetBytes(text), mode);
		}

		internal void SendLineText(string text)
		{
			this.SendTo(text, null);
		}

		internal void SendTo(string text, ByteStream output)
		{
			this.SendStream(AsciiEncoding.GetBytes(text), 1, output);
		}

		internal void SendData(byte[] data)
		{
			this.Send(data, 1);
		}

		void Send(byte[] data, int mode)
		{
			this.WriteChunk(data, 0, data.Length, mode, null);
		}

		internal void SendStream(byte[] data, int mode, ByteStream output)
		{
			this.WriteChunk(data, 0, data.Length, mode, output);
		}

		internal void WriteChunk(byte[] data, int offset, int count, int mode, ByteStream output)
		{
			if (output != null)
			{
				try
				{
					output.WriteBytesRange(data, offset, count);
					// Binary progress fires only for modes other than 1, the mode used for command
					// text.
					if (mode != 1)
					{
						this.FireBinary(count, data);
					}
				}
				catch (IOException ex)
				{
					throw new ServiceException(CryptoProviderBase.ErrorBadKeySize, ResultCache.ExceptionMessage(ex, 144, 157));
				}
			}
			else
			{
				base.ReceiveWithTimeout(data, offset, count, mode);
			}
		}

		internal void GetUseCustomEventQueue()
		{
			lock (syncObject)
			{
				if (IsConnected())
				{
					return;
				}
				this.SetUseBlocking(false);
				ReceiveBuffer.Reset();
				this.ChangeState(true, true);
			}
		}

		internal void Finish()
		{
			lock (syncObject)
			{
				this.SetUseBlocking(true);
				do
				{
					((ExpectSession)this).WaitRemaining();
				}
				while (IsConnected());
			}
		}

		protected internal static string ExtractHeaders(string text)
		{
			string terminated;
			int end;
			string result;
			if (text == null || StringChecks.GetLength(text, 683, 712) == 0)
			{
				result = CryptoProviderBase.emptyString
					;
			}
			else
			{
				// Appends a blank-line terminator so IndexOf always finds a match, even when the
				// input has none. A text ending in "\r" gets "\n\r\n", so a dangling CR completes
				// the pair instead of doubling it.
				terminated = StringChecks.EndsWith(text, "\r", 445, 473) ? CryptoParameters.ConcatStrings(text, "\n\r\n", 764, 739) : CryptoParameters.ConcatStrings(text, "\r\n\r\n", 312, 295);
				end = terminated.IndexOf("\r\n\r\n");
				// Keeps the final CRLF of the last header line but drops the empty line after it;
				// "A: 1" becomes "A: 1\r\n".
				result = StringSlicer.Substring(terminated, 0, end + 2);
			}
			return result;
		}

		internal byte[] EncryptBody(byte[] challenge, string user, string password)
		{
			ContentCodec codec = new ContentCodec(null, syncObject);
			codec.encodingMode = 1;
			codec.SetUseLineBreaksFlag(false);
			codec.SetEncodedData(challenge);
			codec.Decode();
			byte[] digest = new HmacMd5(ArraySlicer.ToBytes(password)).ComputeMac(codec.GetDecodedData());
			string hex = CryptoProviderBase.emptyString
				;
			for (int i = 0; i < digest.Length; i++)
			{
				// Pads each byte to two hex digits, so 0x0a yields "0a" and not "a", which keeps
				// the digest text at two characters per byte.
				string part = EncodedSettingsSequence.TransformText(ArraySlicer.ToHexString(digest[i] & 0xff), 444, 456);
				hex = CryptoParameters.ConcatStrings(hex, StringChecks.GetLength(part, 816, 851) == 1 ? CryptoParameters.ConcatStrings("0", part, 462, 465) : part, 970, 981);
			}
			// The answer is the user name, one space, then the hex HMAC-MD5 of the decoded
			// challenge keyed with the password. This text is then encoded with the same codec
			// settings used to decode the challenge.
			codec.SetHmacKeyBytes(ArraySlicer.ToBytes(RandomSource.JoinParts(user, " ", hex, 329, 316)));
			codec.Encode();
			return codec.GetEncodedData();
		}

		protected internal bool RaiseInterrupt()
		{
			// True when a download has a destination, either a stream or a file path.
			bool result = OutputStream != null || StringChecks.GetLength(FilePath, 872, 779) != 0;
			return result;
		}

		protected internal virtual void OpenLocalFile(long offset)
		{
			ServiceException error;
			try
			{
				// A fresh download (offset 0) replaces any existing file. A resumed one keeps the
				// bytes before the offset and cuts off anything after it.
				if (offset == 0L && FileSystemCheck(FilePath))
				{
					ArchiveStream.DeletePath(FilePath, 640, 647);
				}
				localFile = new RandomAccessFile(FilePath, "w");
				localFile.SeekTo(offset);
				if (offset > 0L)
				{
					localFile.SetLength(offset);
				}
			}
			catch (IOException)
			{
				error = new ServiceException(CryptoProviderBase.ErrorBadKeySize, RandomSource.JoinParts("Cannot open/write file \"", FilePath, "\".", 412, 489));
				// OnWriteError 0 rethrows the error. 1 only reports it and leaves localFile null.
				// Other values drop the error silently.
				switch (OnWriteError)
				{
					case 0:
					{
						throw error;
					}

					case 1:
					{
						this.ReportError(error);
						break;
					}
				}
			}
		}

		private static bool FileSystemCheck(string path)
		{
			return RecordList.FileExists(path, 461, 428);
		}

		protected internal void WriteBody(byte[] data, byte[] suffix)
		{
			this.WriteToOutput(data, 0, data.Length, suffix);
		}

		protected internal void WriteToOutput(byte[] data, int offset, int count, byte[] suffix)
		{
			if (OutputStream != null)
			{
				try
				{
					OutputStream.WriteBytesRange(data, offset, count);
					if (suffix.Length > 0)
					{
						OutputStream.WriteBytes(suffix);
					}
				}
				catch (IOException)
				{
					// Releases the stream or file before throwing, so a failed write does not keep
					// the handle open.
					WaitRemaining();
					throw new ServiceException(CryptoProviderBase.ErrorBadKeySize, "Cannot write to local stream.");
				}
			}
			else if (localFile != null)
			{
				try
				{
					localFile.Write(data, offset, count);
					if (suffix.Length > 0)
					{
						localFile.WriteAll(suffix);
					}
				}
				catch (IOException)
				{
					WaitRemaining();
					throw new ServiceException(CryptoProviderBase.ErrorBadKeySize, RandomSource.JoinParts("Cannot write file \"", FilePath, "\".", 717, 696));
				}
			}
		}

		protected internal void WaitRemaining()
		{
			// The output stream is closed only when the base class asks for it. Otherwise it is
			// left open for the caller who owns it.
			if (OutputStream != null && base.GetRecordFile())
			{
				try
				{
					OutputStream.Close();
				}
				catch (IOException)
				{
				}
				finally
				{
					OutputStream = null;
				}
			}
			if (localFile != null)
			{
				try
				{
					localFile.Flush();
				}
				catch (IOException)
				{
				}
				finally
				{
					// localFile is flushed and then dropped, not closed.
					localFile = null;
				}
			}
		}

		protected internal void ReceiveFile(string path, int mode, int format, bool flag)
		{
			this.ReceiveToInput(path, mode, format, flag, null);
		}

		protected internal void ReceiveToInput(string path, int mode, int format, bool flag, ByteStream output)
		{
			if (InputStream == null)
			{
				this.ReceiveFromFile(path, mode, format, flag, output);
			}
			else
			{
				this.ReceiveStreamed(InputStream, mode, format, flag, output);
			}
		}

		protected internal void ReceiveToPath(string path, int mode, int format, bool flag)
		{
			this.ReceiveFromFile(path, mode, format, flag, null);
		}

		protected internal void ReceiveFromFile(string path, int mode, int format, bool flag, ByteStream output)
		{
			ByteStream source = null;
			try
			{
				try
				{
					source = new FileDataSource(path);
					if (format == 1)
					{
						// With format 1 the file goes through a DotStuffReader before being sent.
						source = new DotStuffReader(source);
					}
					this.ReceiveStreamed(source, mode, format, flag, output);
				}
				catch (IOException)
				{
					// The message names FilePath, not the path that failed to open.
					throw new ServiceException(CryptoProviderBase.ErrorBadPadding, RandomSource.JoinParts("Cannot open file \"", FilePath, "\".", 856, 813))
						;
				}
			}
			finally
			{
				try
				{
					// If the FileDataSource constructor threw, source is still null here, and the
					// resulting exception is swallowed by the empty catch.
					source.Close();
				}
				catch (System.Exception)
				{
				}
			}
		}

		protected internal void ReceiveFromStream(ByteStream source, int mode, int format, bool flag)
		{
			this.ReceiveStreamed(source, mode, format, flag, null);
		}

		protected internal void ReceiveStreamed(ByteStream source, int mode, int format, bool flag, ByteStream output)
		{
			try
			{
				this.CopyStream(source, mode, output);
			}
			finally
			{
				// Streams this class opened itself are always closed. A caller-supplied
				// InputStream is closed only when the base class asks for it.
				if (InputStream == null || base.GetRecordFile())
				{
					try
					{
						source.Close();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}

		void CopyStream(ByteStream source, int mode, ByteStream output)
		{
			byte[] buffer = new byte[GetOutBufferSize()];
			while (true)
			{
				int read;
				try
				{
					read = source.ReadRange(buffer, 0, buffer.Length);
				}
				catch (IOException ex)
				{
					throw new ServiceException(CryptoProviderBase.ErrorBadBlockSize, ResultCache.ExceptionMessage(ex, 439, 442));
				}
				// -1 marks the end of the source. Zero-length reads loop again.
				if (read == -1)
				{
					break;
				}
				this.WriteChunk(buffer, 0, read, mode, output);
			}
		}

		internal bool StartRecording()
		{
			bool result = this.ExtractResponse(true);
			return result;
		}

		internal bool ExtractResponse(bool take)
		{
			int index = -1;
			int length = 0;
			// The send buffer holds the line terminator. When it is empty, no reply can ever be
			// split off here.
			byte[] terminator = GetSendBuffer();
			byte[] buffer;
			if (terminator.Length > 0)
			{
				index = ReceiveBuffer.Find(terminator);
				length = terminator.Length;
			}
			if (index != -1 && take)
			{
				buffer = ReceiveBuffer.GetBuffer();
				Response = this.ReceiveInternal(buffer, 0, index);
				// Removes the line together with its terminator, so the next search starts at the
				// following reply.
				ReceiveBuffer.RemoveRange(0, index + length);
			}
			return index != -1;
		}

		internal virtual void StopRecording()
		{
			((CryptoProviderBase)this).ThrowPendingErrors();
			Response = null;
			// A complete line already buffered is taken without waiting. Otherwise the method
			// blocks until FireData supplies a Response or the connection drops.
			if (ReceiveBuffer.CountBytes() <= 0 || !StartRecording())
			{
				this.SetUseBlocking(true);
				this.WaitFor(0);
				while (Response == null)
				{
					if (!IsConnected())
					{
						// When the connection closes, the last recorded error is preferred over
						// the generic code 32000.
						throw lastError == null ? new ServiceException(32000, "Connection closed.")
							: lastError;
					}
					((ExpectSession)this).WaitRemaining();
				}
			}
		}

		internal virtual void ResetHandshake()
		{
			lock (syncObject)
			{
				((CryptoProviderBase)this).ThrowPendingErrors();
				Response = null;
				if (ReceiveBuffer.CountBytes() > 0 && StartRecording())
				{
					return;
				}
				this.SetUseBlocking(true);
				((ExpectSession)this).WaitRemaining();
				this.SetUseBlocking(false);
			}
		}

		protected internal virtual string ReceiveInternal(byte[] data, int offset, int count)
		{
			string result = ArraySlicer.GetString(data, offset, count);
			return result;
		}

		public override void FireData(byte[] data, bool endOfLine)
		{
			// Fast path: a whole line with nothing buffered becomes the Response directly, without
			// copying it into the buffer.
			if (ReceiveBuffer.CountBytes() == 0 && endOfLine)
			{
				Response = this.ReceiveInternal(data, 0, data.Length);
			}
			else
			{
				ReceiveBuffer.Store(data);
				if (endOfLine)
				{
					// Puts the terminator back so that ExtractResponse can find where the line
					// ends.
					ReceiveBuffer.AppendString(ArraySlicer.ToText(GetSendBuffer()));
				}
				// Blocking stays on until a complete line is available.
				if (!StartRecording())
				{
					return;
				}
			}
			this.SetUseBlocking(false);
		}

		public override void FireBinary(int count, byte[] data)
		{
			if (lastError == null)
			{
				// Bytes are counted only while no error is pending, so progress stops at the first
				// failure.
				BytesReceived += count;
				OnChunk(0, BytesReceived, data);
			}
		}

		internal static int ComputePercent(long done, long total)
		{
			// Returns -1 when the total is 0 or the done count exceeds the total. For example, 50
			// of 200 gives 25. The multiplication by 100 overflows only when done is near
			// long.MaxValue / 100.
			int percent = done <= total && total != 0L ? (int)(done * 100L / total) : -1;
			return percent;
		}

		public override void OnError(int code, string description)
		{
		}

		public virtual void OnStatus(int code, string description)
		{
		}

		public virtual void OnPhase(int phase)
		{
		}

		public virtual void OnProgress(int phase, long position, byte[] data, int offset, int count)
		{
			this.OnChunk(phase, position, ArraySlicer.Slice(data, offset, count));
		}

		public virtual void OnChunk(int phase, long position, byte[] data)
		{
		}

		public virtual void OnFinish(int code)
		{
		}

		protected internal static byte[] SpaceBytes = ArraySlicer.GetBytes(" ");

		protected internal static byte[] DashBytes = ArraySlicer.GetBytes("-");
	}
}
