/*
 * Runs a line based command and reply exchange over the connection held by the ErrorHandler base.
 * Commands go out through SendFormattedLine, SendText and WriteChunk, which writes to a given
 * stream or calls SendRaw; WaitForResponse then clears responseText and waits until ProcessInput,
 * through ProcessPending, decodes the next terminated line into it. Received bytes stay in
 * inputBuffer until a full line exists. Bulk data is copied in chunks from dataStream or the file
 * at filePath, optionally dot-stuffed, with running totals reported via OnChunkReceived.
 */
namespace SmtpOpsu
{
	using System;
	using System.IO;
	using System.Net.Sockets;

	// Command/reply session for line oriented protocols such as SMTP.
	internal class MessageSession : ErrorHandler
	{
		/// <summary>
		/// Bytes received but not yet returned as a line; ProcessPending removes each consumed line
		/// together with its terminator.
		/// </summary>
		protected internal ByteBuffer inputBuffer;
		protected internal string responseText; // last input line
		/// <summary>
		/// When set, TransferFromPath sends this stream instead of filePath; SetFileName clears it
		/// for any non-empty name.
		/// </summary>
		protected internal StreamWrapper2 dataStream;
		protected internal string filePath;
		protected internal string outputFilePath;
		/// <summary>
		/// Chooses how WriteToFile handles an open failure: 0 throws, 1 reports it with
		/// ReportStatus, any other value ignores it.
		/// </summary>
		protected internal int errorMode;
		protected internal StreamWrapper2 streamHandle;
		private RandomAccessFile outputFile;
		protected internal int transferMode;
		internal long bytesReceived;
		protected internal ByteTableData[] channels;
		internal int expectedState;
		internal bool isCompleted;
		internal bool isClosing;
		internal string lastCommand;
		internal string currentHost;
		internal string pendingReply;
		internal string serverBanner;
		internal string userName;
		internal string password;
		internal string authMethod;
		internal int retryCount;
		internal nsoftware.BribeNexS.RSBEventListener progressTracker;
		internal string sessionId;
		internal string lastLine;
		internal bool isAuthenticated;
		internal ExtendedArrayList pendingCommands;
		internal string statusText;
		internal bool isEncrypted;
		internal string encodingName;

		protected internal static byte[] SpaceBytes = CertificateCodec.EncodeAscii(" ");
		protected internal static byte[] DashBytes = CertificateCodec.EncodeAscii("-");

		internal MessageSession(object owner, object config)
			: this(owner, (Socket)null, config)
		{
		}
		internal MessageSession(object owner, Socket socket, object config) : base(owner, socket, config)
		{
			inputBuffer = new ByteBuffer();
			responseText = null;
			dataStream = null;
			filePath = "";
			outputFilePath = "";
			errorMode = 0;
			streamHandle = null;
			outputFile = null;
			bytesReceived = 0;
			channels = new ByteTableData[]
			{
				new ByteTableData(),
				new ByteTableData()
			};
			expectedState = 0;
			SetRetries(60);
			SetSynchronizeEvents(true);
		}

		internal override void UpdateState()
		{
			SessionStatus = QuerySessionStatus();
			// A nonzero status from QuerySessionStatus is kept; only 0 is replaced, by 2 when the
			// protocol state equals expectedState and by 1 otherwise.
			if (SessionStatus == 0) { SessionStatus = GetProtocolState() == expectedState ? 2 : 1; }
		}

		public virtual void SetTransferMode(int mode)
		{
			transferMode = mode;
		}

		// Sets the file to send; a non-empty file name replaces the data stream.
		public void SetFileName(string fileName)
		{
			// A null name is stored as empty, and an empty name leaves any dataStream in place.
			filePath = CertificateCodec.NullToEmpty(fileName);

			if (LimitedStream.GetStringLength<string>(filePath, 924, 917) != 0)
			{
				dataStream = null;
			}
		}

		internal void FinishSending()
		{
			CompleteSend();
			SendStatus = 1;
		}

		// Sends a command with text and waits for the reply.
		internal void SendCommand(string command, string text)
		{
			SendFormattedLine(command, (string)null, text);
		}

		// Sends a command, optional argument and text, then waits for the reply.
		internal void SendFormattedLine(string command, string argument, string text)
		{
			// A null command sends nothing and only waits for the next reply line.
			if (command != null)
			{
				// The argument is joined with one space only when non-empty, and text follows
				// directly: "NOOP", "x", "\r\n" sends "NOOP x\r\n".
				if (argument != null && LimitedStream.GetStringLength<string>(argument, 753, 760) > 0)
				{
					command = SecurityContext.JoinStrings<string, string, string>(command, " ", argument, 690, '˦');
				}
				SendText(ContentTypeInfo.ConcatStrings<string, string>(command, text, 522, 560));
			}
			WaitForResponse();
		}

		internal void SendText(string text)
		{
			SendEncodedText(text, (StreamWrapper2)null);
		}

		internal void SendEncodedText(string text, StreamWrapper2 target)
		{
			WriteBytes(SyncLock.GetBytes(text), 1, target);
		}

		internal void WriteBytes(byte[] data, int mode, StreamWrapper2 target)
		{
			WriteChunk(data, 0, data.Length, mode, target);
		}

		internal void WriteChunk(byte[] data, int offset, int count, int mode, StreamWrapper2 target)
		{
			// With a target the chunk goes to that stream and, unless mode is 1 as it is for
			// command text, into the progress totals; an IOException becomes SmtpException 304.
			// Without a target, SendRaw sends it over the connection with the same mode.
			if (target != null)
			{
				try
				{
					target.WriteBuffer(data, offset, count);

					if (mode != 1)
					{
						OnChunkReceived(count, data);
					}
				}
				catch (IOException ex)
				{
					throw new SmtpException(304, CryptoHelper.GetExceptionMessage<Exception>(ex, 376, 287));
				}
			}
			// Send the data over the connection
			else
			{
				SendRaw(data, offset, count, mode);
			}
		}

		internal void Disconnect()
		{
			object syncRoot;
			// The teardown runs under SyncObject, released in finally even if closing throws; it
			// stops receiving and discards unread input before closing.
			LockGuard.EnterLock<object>(
				syncRoot = SyncObject,
				308, 324);
			try
			{
				if (IsActive()) { return; }
				SetReceiving(false);
				inputBuffer.Reset();
				CloseConnection(true, true);
			}
			finally
			{
				Pkcs12CertificateStore.ReleaseResources<object>(
					syncRoot,
					555, 631);
			}
		}

		// Returns the header block up to and including its final line break.
		protected internal static string GetHeaderBlock(string headers)
		{
			// Null or empty gives "". Otherwise a blank line is appended and the text is cut just
			// after the first line break of the first "\r\n\r\n": "A: 1" gives "A: 1\r\n", and a
			// trailing "\r" is completed rather than doubled.
			if (headers == null || LimitedStream.GetStringLength<string>(headers, 733, 724) == 0)
			{
				return "";
			}
			string text = headers.EndsWith("\r")
				? ContentTypeInfo.ConcatStrings<string, string>(headers, "\n\r\n", 165, 159)
				: ContentTypeInfo.ConcatStrings<string, string>(headers, "\r\n\r\n", 145, 171);
			int end = text.IndexOf("\r\n\r\n");
			return CertificateCodec.SubstringRange(text, 0, end + 2);
		}

		// Builds the response to a CRAM-MD5 challenge.
		internal byte[] ComputeDigestHex(byte[] challenge, string user, string secret)
		{
			MailCodec codec = new MailCodec(null, SyncObject);
			codec.Action = 1;
			codec.SetBase64LineBreak(false);
			codec.SetResult(challenge);
			codec.GetRetries();

			// The challenge is handed to a MailCodec, and its GetLastError output is hashed by an
			// Md5Hasher keyed with the secret's bytes.
			byte[] digest = new Md5Hasher(CertificateCodec.EncodeDefault(secret)).ComputeHash(codec.GetLastError());

			string hex = "";
			for (int i = 0; i < digest.Length; i++)
			{
				// Each byte is written as hex and padded to two digits, e.g. 10 gives "a" and then
				// "0a", so every byte yields two characters.
				string part = AttachmentPart.NormalizeText<string>(
					CertificateCodec.IntToHexString(digest[i] & 0xff),
					346, 375);
				hex = ContentTypeInfo.ConcatStrings<string, string>(hex,
					LimitedStream.GetStringLength<string>(part, 302, 295) == 1 ?
					ContentTypeInfo.ConcatStrings<string, string>("0", part, 72, 114) : part, 492, 470);
			}
			// "user hex" is passed back through the same codec, and its converted output is
			// returned.
			codec.SetPayload(
				CertificateCodec.EncodeDefault(SecurityContext.JoinStrings<string, string, string>(user,
				" ", hex, 263, 'œ')));
			codec.ThrowPendingErrors();
			return (byte[])codec.IsPlatformBypassed();
		}

		// Size of the data still to be sent, or 0 if it cannot be determined.
		protected internal long GetStreamLength()
		{
			// For a stream the size is length minus position, e.g. 1000 bytes read up to 400 gives
			// 600; an IOException there falls back to GetRemainingLength, and any other failure
			// yields 0.
			if (dataStream != null)
			{
				try
				{
					try
					{
						Stream stream = dataStream.BaseStream as Stream;
						return StreamMath.GetLength<Stream>(stream, 750, 757) - StreamMath.GetPosition<Stream>(stream, 716, 745);
					}
					catch (IOException)
					{
					}
					return dataStream.GetRemainingLength();
				}
				catch (Exception)
				{
					return 0;
				}
			}
			// With no stream, a named file must exist (otherwise SmtpException 303) and its full
			// length is returned; with neither, 0.
			if (filePath != null && LimitedStream.GetStringLength<string>(filePath, 279, 286) > 0)
			{
				FileEntry file = new FileEntry(filePath);
				if (!file.Exists()) { throw new SmtpException(303, "Specified file does not exist."); }
				return file.Length();
			}
			return 0;
		}

		protected internal virtual void WriteToFile(long position)
		{
			try
			{
				if (position == 0)
				{
					FileEntry file = new FileEntry(outputFilePath);
					if (file.Exists())
					{
						file.TryCreate();
					}
				}

				outputFile = new RandomAccessFile(outputFilePath, "w");
				outputFile.Seek(position);

				// Resuming truncates the file at position, so a 5000 byte file resumed at 2000 is
				// cut to 2000 and written from there.
				if (position > 0)
				{
					outputFile.SetLength(position);
				}
			}
			catch (IOException)
			{
				SmtpException error = new SmtpException(304,
					SecurityContext.JoinStrings<string, string, string>(
					"Cannot open/write file \"",
					outputFilePath, "\".", 744, 'ʼ'));
				switch (errorMode)
				{
					case 0:
						throw error;
					case 1:
						ReportStatus(error);
						break;
				}
			}
		}

		// Sends either the data stream or the named file.
		protected internal void TransferFromPath(string path, int mode, int stuffing, bool closeAfter, StreamWrapper2 target)
		{
			if (dataStream == null)
			{
				TransferFromFile(path, mode, stuffing, closeAfter, target);
			}
			else
			{
				TransferFromStream(dataStream, mode, stuffing, closeAfter, target);
			}
		}

		protected internal void TransferFromFile(string path, int mode, int stuffing, bool closeAfter, StreamWrapper2 target)
		{
			StreamWrapper2 stream = null;
			try
			{
				try
				{
					// The file is read through a buffered wrapper; an IOException that reaches
					// this catch becomes SmtpException 303 naming the path.
					stream = (StreamWrapper2)(Stream)new BufferedReadStream((Stream)new CharTableSecond(path));
					// Apply dot-stuffing when requested
					if (stuffing == 1)
					{
						stream = new DotStuffingStream(stream);
					}

					TransferFromStream(stream, mode, stuffing, closeAfter, target);
				}
				catch (IOException)
				{
					throw new SmtpException(303, SecurityContext.JoinStrings<string, string, string>("Cannot open file \"", path, "\".", 757, 'ʡ'));
				}
			}
			finally
			{
				// The empty catch also absorbs the failure when opening threw and stream is still
				// null.
				try
				{
					stream.Flush();
				}
				// Ignore errors if stream is not closeable
				catch (Exception)
				{
				}
			}
		}

		protected internal void TransferFromStream(StreamWrapper2 source, int mode, int stuffing, bool closeAfter, StreamWrapper2 target)
		{
			try
			{
				CopyStream(source, mode, target);
			}
			finally
			{
				// Runs even when copying fails: the source is flushed, with errors ignored, when
				// no dataStream is set or ShouldCloseStream() returns true.
				if (dataStream == null || ShouldCloseStream())
				{
					try { source.Flush(); }
					catch (Exception)
					{ }
				}
			}
		}

		private void CopyStream(StreamWrapper2 source, int mode, StreamWrapper2 target)
		{
			// Buffer size comes from GetReadBufferSize, with 65536 used when it returns 0.
			byte[] buffer = new byte[GetReadBufferSize() == 0 ? 65536 : GetReadBufferSize()];
			while (true)
			{
				int count;
				try
				{
					count = source.ReadRange(buffer, 0, buffer.Length);
				}
				catch (IOException ex)
				{
					throw new SmtpException(305, CryptoHelper.GetExceptionMessage<Exception>(
						ex, 198, 161));
				}
				// ReadRange returning -1 ends the loop; each chunk is forwarded through WriteChunk
				// before the next read, and a read IOException becomes SmtpException 305.
				if (count == -1) { break; }
				WriteChunk(buffer, 0, count, mode, target);
			}
		}

		// Takes a complete line from the buffered input, if there is one
		internal bool ReadPending()
		{
			bool found = ProcessPending(true);
			return found;
		}

		internal bool ProcessPending(bool consume)
		{
			// An empty terminator means no line can be found. With consume false this only reports
			// whether a full line is buffered; with true, "250 OK\r\nxx" sets responseText to "250
			// OK" and leaves "xx".
			int index = -1;
			int terminatorLength = 0;
			byte[] terminator = GetLineTerminator();
			if (0 < terminator.Length)
			{
				index = inputBuffer.IndexOf(terminator);
				terminatorLength = terminator.Length;
			}
			if (index != -1 && consume)
			{
				byte[] data = inputBuffer.GetBuffer();
				responseText = DecodeText(data, 0, index);
				inputBuffer.RemoveRange(0, index + terminatorLength);
			}
			bool found = index != -1;
			return found;
		}

		// Waits until a complete reply line has been received
		internal virtual void WaitForResponse()
		{
			ThrowPendingErrors();
			// responseText is cleared so the next line can be detected; a complete buffered line
			// is taken at once, otherwise receiving is enabled and ComputeAndWait repeats until
			// ProcessInput fills responseText or the connection goes inactive, which throws
			// PendingError or error 32000.
			responseText = null;
			if (inputBuffer.Count() <= 0 || !ReadPending())
			{
				SetReceiving(true);
				WaitWithTimeout(0);
				while (responseText == null)
				{
					if (!IsActive()) { throw PendingError == null ? new SmtpException(32000, "Connection closed.") : PendingError; }
					ComputeAndWait();
				}
			}
		}

		internal virtual void FlushOutput()
		{
			object syncRoot;
			// Same start as WaitForResponse but under SyncObject, and only one ComputeAndWait
			// round is made before receiving stops, so responseText may still be null afterwards.
			LockGuard.EnterLock<object>(syncRoot = SyncObject, 480, 400);
			try
			{
				ThrowPendingErrors();
				responseText = null;
				if (inputBuffer.Count() > 0 && ReadPending())
				{
					return;
				}
				SetReceiving(true);
				ComputeAndWait();
				SetReceiving(false);
			}
			finally
			{
				Pkcs12CertificateStore.ReleaseResources<object>(
					syncRoot,
					964, 920);
			}
		}

		protected internal virtual string DecodeText(byte[] data, int offset, int count)
		{
			string text = CertificateCodec.DecodeAsciiRange(data, offset, count);
			return text;
		}

		public override void ProcessInput(byte[] data, bool lineComplete)
		{
			// An empty buffer plus a complete line is decoded directly; otherwise the data is
			// buffered, a terminator is added for a complete line so ProcessPending can find it,
			// and receiving continues until a whole line exists. Receiving stops once responseText
			// is set.
			if (inputBuffer.Count() == 0 && lineComplete)
			{
				responseText = DecodeText(data, 0, data.Length);
			}
			else
			{
				inputBuffer.SetOrAppend(data);
				if (lineComplete)
				{
					inputBuffer.AppendText(CertificateCodec.DecodeDefault(GetLineTerminator()));
				}
				if (!ReadPending()) { return; }
			}
			SetReceiving(false);
		}

		// Notifications

		public override void OnChunkReceived(int count, byte[] data)
		{
			// Progress is ignored once PendingError is set; otherwise totals accumulate, e.g.
			// chunks of 65536 and 1000 bytes report positions 65536 and 66536.
			if (PendingError == null)
			{
				bytesReceived += count;
				OnBlockData(0, bytesReceived, data);
			}
		}

		/// <summary>
		/// Empty notification hooks for subclasses to override.
		/// </summary>
		public override void OnLine(int code, string text)
		{
		}

		public virtual void OnReply(int code, string text)
		{
		}

		public virtual void OnStatusChanged(int status)
		{
		}

		public virtual void OnBlock(int code, long position, byte[] data, int offset, int count)
		{
			// Forwards only the count bytes starting at offset.
			OnBlockData(code, position, CertificateCodec.SafeSlice(data, offset, count));
		}

		public virtual void OnBlockData(int code, long position, byte[] data)
		{
		}

		public virtual void OnCodeReceived(int code)
		{
		}
	}
}
