using System;

namespace QuadeRix
{
internal class TransferConnection : ProxyClient
{

	protected internal const int StateIdle3 = 0;

	protected internal const int StateBusy = 1;

	protected internal ByteBuffer5 ReceiveBuffer;

	protected internal String ResponseText = null;
	protected internal StreamWrapper LocalStream;

	protected internal String LocalFilePath = "";

	protected internal String TargetFilePath = "";

	protected internal int OnErrorAction = 0;

	protected internal StreamWrapper OutputStream;

	protected internal int Phase;

	internal long BytesReceived = 0;

	protected internal TransferBase[] Chunks = new TransferBase[2];

	protected internal LocalFileTransfer localTransfer;

	protected internal bool modeZ;

	internal int ExpectedReply = StateIdle3;
	internal String Banner;
	internal String LastError;
	internal MultiFormatCodec Codec;
	internal bool IsEncrypted;
	internal bool IsClosed;
	internal String AuthUser;

	internal String AuthPassword;

	internal String AuthDomain;

	internal String AuthToken;

	internal bool IsPaused;

	internal bool IsCancelled;

	internal bool IsAborted;

	internal String HeaderName;

	internal String HeaderValue;

	internal bool IsReading;

	internal bool IsWriting;

	internal bool IsFlushed;

	internal bool IsReady;

	internal DigestCredentials ReadSignal;

	internal DigestCredentials WriteSignal;

	internal String SubjectLine;

	internal String GreetingLine;

	internal String QueryText;

	internal String ReplyText;

	internal ByteBuffer5 SendBuffer;

	internal ByteBuffer5 ReadBuffer;

	internal IFileWriteSink StateMachine;

	internal int RetryCount;

	internal int RetryLimit;

	internal int ReadTimeout;

	internal byte[] ScratchBytes;

	internal ByteBuffer5 PendingBuffer;

	internal int ChunkSize;

	internal bool IsBinary;

	internal System.Reflection.PropertyInfo ProgressProperty;
	protected internal static byte[] SpaceBytes = EncodingHelper.EncodePlatformText(" ");

	protected internal static byte[] DashBytes = EncodingHelper.EncodePlatformText("-");
	internal int TotalBytes;

	internal int ReadBytes;

	internal int WrittenBytes;

	internal int PendingBytes;

	internal int SkippedBytes;

	internal bool IsCompressed;

	internal bool IsChunked;

	internal String ContentType;

	internal String ContentEncoding;

	internal String CurrentName;

	internal String LastStatus;

	internal String CommandText;

	internal SessionHeader CertificateInfo;

	internal VirtualFileRecord CredentialStore;
	internal String Scheme;

	internal int LineCount;

	internal int LineIndex;

	internal String Prefix;

	internal String Suffix;

	internal LocalFileTransfer Reporter;

	internal int BlockSize;

	internal String[] HeaderLines;

	internal String Separator;

	internal String Locale;

	internal bool IsMultipart;

	internal String BoundaryText;

	internal String Preamble;

	internal int StartOffset = 0;

	internal int EndOffset;

	internal int SeekOffset;

	internal String Filename;

	internal ListingPatternParser Timer;

	internal bool IsDisposed;

	internal String Description;

	internal int StatusCode;

	internal String Caption;

	internal String Footer;

	internal String Url;

	internal int TotalSize;

	internal String Origin;

	internal String Target;

	internal bool IsVerified;

	internal String Greeting;

	internal String Response;

	internal String Request;

	internal int ThreadCount;

	internal int ThreadLimit;

	internal int FrameCount;

	internal int FrameSize;

	internal int FrameIndex;

	internal int FrameLimit;

	internal int FrameOffset;

	internal int Generation;

	internal int Attempts;

	internal int Retries;

	internal int Failures;

	internal int Successes;

	internal int Timeouts;

	internal int Skips;

	internal int Hits;

	internal int Misses;

	internal int Checksum = 0;

	internal XmlParser ProgressHandlerRef;

	internal String Nickname;

	internal String Realm;

	internal String Salt;

	internal int ErrorCode;

	internal String Sender;

	internal String Recipient;

	internal int Priority;

	internal int Weight;

	internal String Channel;

	internal bool IsEnabled;

	internal String Alias;

	internal String Label = null;

	internal String Note;

	internal String Tag;
	internal TransferConnection(Object aa, Object ac) : this(aa, null, ac)
	{
	}
	internal TransferConnection(Object aa, System.Net.Sockets.Socket ac, Object ad) : base(aa, ac, ad)
	{
		ReceiveBuffer = new ByteBuffer5();
		sslProtocolHandler = null;
		BytesReceived = 0;
		Chunks[0] = new TransferBase();
		Chunks[1] = new TransferBase();

		ExpectedReply = StateIdle3;
		SetTimeout(60);
		SetAutoJapanese(true);
	}

	internal static String DecodeString(String aa, String ac)
	{
		return EncodingHelper.ReadHeaderValue(aa, ac);
	}

	internal override void UpdateState()
	{
		negotiationMode = GetStartMode();
		if (negotiationMode == 0)
		{
			// When GetStartMode() gives no mode, the mode is 2 only if GetPortNumber() equals the reply code expected
			// for this command, and 1 otherwise.
			negotiationMode = GetPortNumber() == ExpectedReply ? 2 : 1;
		}
	}

	public int GetAttachments()
	{
		return Phase;
	}

	public virtual void SetPhase(int aa)
	{
		Phase = aa;
	}

	public String GetResponseText()
	{
		return ResponseText == null ? "" : ResponseText;
	}

	public String GetTargetFilePath()
	{
		return TargetFilePath;
	}

	public void SetTargetFilePath(String aa)
	{
		TargetFilePath = EncodingHelper.NullToEmptyString(aa);
		// A non-empty target path replaces any output stream, so the file path wins when both have
		// been set.
		if (EncodeStream.GetStringLength<String>(TargetFilePath, 633, 590) != 0)
		{
			OutputStream = null;
		}
	}

	public StreamWrapper GetOutputStream()
	{
		return OutputStream;
	}

	public void SetOutputStream(StreamWrapper aa)
	{
		OutputStream = aa;
	}

	public String GetLocalFilePath()
	{
		return LocalFilePath;
	}

	public void SetLocalFilePath(String aa)
	{
		LocalFilePath = EncodingHelper.NullToEmptyString(aa);
		// A non-empty local path clears the local stream in the same way.
		if (EncodeStream.GetStringLength<String>(LocalFilePath, 981, 994) != 0)
		{
			LocalStream = null;
		}
	}

	public StreamWrapper GetSignatureAlgorithm()
	{
		return LocalStream;
	}

	public void SetLocalStream(StreamWrapper aa)
	{
		LocalStream = aa;
	}

	internal void MarkComplete()
	{
		BeginOperation();
		connectRetryCount = 1;
	}

	internal void SendBytes(byte[] aa)
	{
		QueueBytes(aa, 1);
		AwaitResponse();
	}

	internal void SendFormatted(String aa, String ac)
	{
		SendTemplated(aa, null, ac);
	}

	internal void SendTemplated(String aa, String ac, String ad)
	{

		if (aa != null)
		{
			// The argument is only added, after a single space, when it is non-null and non-empty;
			// ad is the line terminator.
			if (ac != null && EncodeStream.GetStringLength<String>(ac, 118, 65) > 0)
			{
				aa = aa + " " + ac;
			}
			StringToString(aa + ad);
		}
		AwaitResponse();
	}

	internal void SendStringWithCode(String aa, int ac)
	{
		QueueBytes(timeoutWaiter.EncodeString(aa), ac);
	}

	internal void StringToString(String aa)
	{
		SendStringFrom(aa, null);
	}

	internal void SendStringFrom(String aa, StreamWrapper ac)
	{
		WriteFromStream(timeoutWaiter.EncodeString(aa), 1, ac);
	}

	internal void SendRaw(byte[] aa)
	{
		QueueBytes(aa, 1);
	}

	private void QueueBytes(byte[] aa, int ac)
	{
		WriteChunk(aa, 0, aa.Length, ac, null);
	}

	internal void WriteFromStream(byte[] aa, int ac, StreamWrapper ad)
	{
		WriteChunk(aa, 0, aa.Length, ac, ad);
	}

	internal void WriteChunk(byte[] aa, int ac, int ad, int ae, StreamWrapper af)
	{
		if (af != null)
		{
			try
			{
				af.WriteBlock(aa, ac, ad);
				// Progress is only reported for writes to the local stream when the code is not 1,
				// so command text is never counted as transferred data.
				if (ae != 1)
				{
					OnBlockReceived(ad, aa);
				}
			}
			catch (System.IO.IOException ai)
			{
				System.IO.IOException aj = ai;
				throw new ConnectionException(304, ExceptionMessageReader.GetExceptionMessage<Exception>(aj, 120, 43));
			}
		}
		else
		{
			SendRawRange(aa, ac, ad, ae);
		}
	}

	internal void GenerateKeyParameters()
	{
		lock (syncObject)
		{
			// Nothing is reset while IsSessionConnected() reports the connection still active.
			if (IsSessionConnected())
			{
				return;
			}
			SetAcceptingData(false);
			ReceiveBuffer.ResetCapacity();
			SwitchConnection(true, true);
		}
	}

	internal void IsDeliveryMode()
	{

		lock (syncObject)
		{
			SetAcceptingData(true);

			do
			{
				WaitRemaining();
			}
			while (IsSessionConnected());
		}
	}

	protected internal static String AddSignedElementId(String aa)
	{
		if (aa == null || EncodeStream.GetStringLength<String>(aa, 229, 210) == 0)
		{
			return "";
		}

		// A string ending in "\r" gets "\n\r\n" so its trailing CR becomes part of the terminator;
		// otherwise "\r\n\r\n" is appended. Either way at least one blank-line terminator exists,
		// so the IndexOf below never returns -1.
		String aoo = MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<String, String>(aa, "\r", 1004, 'ϱ') ? aa + "\n\r\n" : aa + "\r\n\r\n";

		int ab = aoo.IndexOf("\r\n\r\n", StringComparison.Ordinal);
		// Keeps text up to the first blank line plus one CRLF. Example: "A\r\nB" becomes
		// "A\r\nB\r\n\r\n", the match is at 4, and the result is "A\r\nB\r\n" (6 chars).
		return aoo.Substring(0, (ab) + (2));
	}

	internal byte[] ComputeSignature(byte[] aa, String ac, String ad)
	{

		MultiFormatCodec db = new MultiFormatCodec(null, syncObject);
		db.Mode = 1;
		db.SetBase64LineBreak(false);
		db.SetOutputBytes(aa);
		db.GetSyncObject();
		byte[] gx = (new HmacMd5Hasher(EncodingHelper.EncodeDefault(ad))).ComputeHash(db.GetInputBytes());
		String mb = "";
		// Each hash byte becomes two hex digits; single-digit values are left-padded with "0", so
		// 0x0A gives "0a" and the digest string is always twice the hash length.
		for (int i = 0; i < gx.Length; i++)
		{
			String oo = TransferEventsBase.EncodeValue<String>(EncodingHelper.FormatHexInt((gx[i] & 0xff)), '\u00DD', 198);
			if (EncodeStream.GetStringLength<String>(oo, 648, 703) == 1)
			{
				mb += "0";
			}
			mb += oo;
		}
		// The answer is built as "<ac> <hex digest>" and encoded back through the same codec,
		// after the challenge in aa was decoded with the keyed hash taken over the decoded bytes
		// and the key ad.
		db.SetInputBytes(EncodingHelper.EncodeDefault(ac + " " + mb));
		db.GetTimeoutValue();
		return db.GetOutputBytes();
	}

	protected internal bool HasPendingWrite()
	{

		return ((OutputStream != null || EncodeStream.GetStringLength<String>(TargetFilePath, 412, 427) != 0));
	}

	protected internal long GetFileSize()
	{

		if (LocalStream != null)
		{
			try
			{
				try
				{
					System.IDisposable sz = LocalStream.baseStream;
					// Remaining bytes are length minus position, so a resumed stream sends only
					// from its current position. If the stream cannot seek, GetAvailable() is used
					// instead; any other failure gives 0.
					return MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<System.IO.Stream>(sz as System.IO.Stream, 819, '̝') -
						AtanFunction.StreamPosition<System.IO.Stream>(sz as System.IO.Stream, 974, 'Χ');
				}
				catch (System.IO.IOException ah)
				{
				}
				return LocalStream.GetAvailable();
			}
			catch (Exception aj)
			{
				return 0;
			}
		}

		if (LocalFilePath != null && EncodeStream.GetStringLength<String>(LocalFilePath, 704, 759) > 0)
		{
			FileWrapper gf = new FileWrapper(LocalFilePath);
			if (!gf.Exists())
			{
				// A named local file that does not exist is an error, whereas having neither a
				// stream nor a path gives a size of 0.
				throw new ConnectionException(SessionBase.CodeRecordError, "Specified file does not exist.");
			}
			return gf.Length;
		}

		return 0;
	}

	protected internal virtual void OpenTargetFile(long aa)
	{
		try
		{
			// Offset 0 means a fresh download, so an existing file is removed first. A non-zero
			// offset keeps the file and resumes writing at that position.
			if (aa == 0)
			{
				FileWrapper gf = new FileWrapper(TargetFilePath);
				if (gf.Exists())
					gf.TryRemove();
			}

			sslProtocolHandler = new RandomAccessFile(TargetFilePath, "w");
			sslProtocolHandler.Seek(aa);
			if (aa > 0)
			{
				sslProtocolHandler.SeekSafe(aa);
			}
		}
		catch (System.IO.IOException ai)
		{
			ConnectionException aj = new ConnectionException(304, "Cannot open/write file \"" + TargetFilePath + "\".");
			// Action 0 rethrows the error, action 1 passes it to k(), and any other value ignores
			// the failure and leaves no file open.
			switch (OnErrorAction)
			{
				case 0:
					throw aj;
				case 1:
					ReportResult(aj);
					break;
			}
		}
	}

	protected internal void WriteBlock(byte[] aa, byte[] ac)
	{
		WriteChunkWithTail(aa, 0, aa.Length, ac);
	}

	protected internal void WriteChunkWithTail(byte[] aa, int ac, int ad, byte[] ae)
	{

		if (OutputStream != null)
		{
			try
			{
				OutputStream.WriteBlock(aa, ac, ad);
				// ae is a tail appended after each block and must not be null; an empty array
				// means no tail.
				if (ae.Length > 0)
				{
					OutputStream.Write(ae);
				}
			}
			catch (System.IO.IOException ai)
			{
				// Streams are closed before the error is thrown, so a failed write never leaves
				// the target file open.
				CloseStreams();
				throw new ConnectionException(304, "Cannot write to local stream.");
			}
		}
		else if (sslProtocolHandler != null)
		{
			try
			{
				sslProtocolHandler.WriteRange(aa, ac, ad);
				if (ae.Length > 0)
				{
					sslProtocolHandler.Write(ae);
				}
			}
			catch (System.IO.IOException ai)
			{
				CloseStreams();
				throw new ConnectionException(304, "Cannot write file \"" + TargetFilePath + "\".");
			}
		}
	}

	protected internal void CloseStreams()
	{
		// The output stream is only flushed and released when HasValidHeader() holds; otherwise it
		// stays assigned. The file handle is always closed.
		if (OutputStream != null && HasValidHeader())
		{
			try
			{
				OutputStream.Flush();
			}
			catch (System.IO.IOException na)
			{
			}
			finally
			{
				OutputStream = null;
			}
		}
		if (sslProtocolHandler != null)
		{
			try
			{
				sslProtocolHandler.Close();
			}
			catch (System.IO.IOException aj)
			{
			}
			finally
			{
				sslProtocolHandler = null;
			}
		}
	}

	protected internal void WriteFileRange(String aa, int ac, int ad, bool ae)
	{
		WriteFileRangeTo(aa, ac, ad, ae, null);
	}

	protected internal void WriteFileRangeTo(String aa, int ac, int ad, bool ae, StreamWrapper af)
	{
		if (LocalStream == null)
		{
			OpenAndWriteFile(aa, ac, ad, ae, af);
		}
		else
		{
			WriteStreamFinal(LocalStream, ac, ad, ae, af);
		}
	}

	protected internal void WriteFile(String aa, int ac, int ad, bool ae)
	{
		OpenAndWriteFile(aa, ac, ad, ae, null);
	}

	protected internal void OpenAndWriteFile(String aa, int ac, int ad, bool ae, StreamWrapper af)
	{
		StreamWrapper bd = null;
		try
		{
			bd = new BufferedReadStream2(new FileReadStream(aa));
			// Mode 1 wraps the file in a DotStuffedReader before it is sent.
			if (ad == 1)
			{
				bd = new DotStuffedReader(bd);
			}
			WriteStreamFinal(bd, ac, ad, ae, af);
		}
		catch (System.IO.IOException bj)
		{
			throw new ConnectionException(SessionBase.CodeRecordError, "Cannot open file \"" + aa + "\".");
		}
		finally
		{
			try
			{
				// If the FileReadStream constructor throws, bd is still null; the catch below
				// absorbs the resulting exception.
				bd.Flush();
			}
			catch (Exception nb)
			{
			}
		}
	}

	protected internal void WriteStreamRange(StreamWrapper aa, int ac, int ad, bool ae)
	{
		WriteStreamFinal(aa, ac, ad, ae, null);
	}

	protected internal void WriteStreamFinal(StreamWrapper aa, int ac, int ad, bool ae, StreamWrapper af)
	{
		try
		{
			PumpStream(aa, ac, af);
		}
		finally
		{
			// A stream opened here (LocalStream null) is always flushed. A caller-supplied
			// LocalStream is flushed only when HasValidHeader() holds.
			if (LocalStream == null || HasValidHeader())
			{
				try
				{
					aa.Flush();
				}
				catch (Exception na)
				{
				}
			}
		}
	}

	private void PumpStream(StreamWrapper aa, int ac, StreamWrapper ad)
	{
		// A GetOutBufferLength() of 0 means no configured block size, so SessionBase.MaxBufferSize is used
		// instead.
		byte[] bl = new byte[GetOutBufferLength() == 0 ? SessionBase.MaxBufferSize : GetOutBufferLength()];
		while(true) {
			int be;
			try
			{
				be = aa.ReadBlock(bl, 0, bl.Length);
			}
			catch (System.IO.IOException af)
			{
				System.IO.IOException ag = af;
				throw new ConnectionException(SessionBase.CodeReadError, ExceptionMessageReader.GetExceptionMessage<Exception>(ag, 78, 29));
			}
			// A read result of -1 marks end of input; any other count, including 0, is forwarded.
			if (be == -1)
			{
				break;
			}
			WriteChunk(bl, 0, be, ac, ad);
		}
	}

	internal bool TryReadLine()
	{
		return TryExtractLine(true);
	}

	internal bool TryExtractLine(bool aa)
	{
		int ac = -1;
		int ad = 0;
		// GetLineEnd() supplies the line terminator. With an empty terminator no line is ever found, and
		// the method returns false.
		byte[] be = GetLineEnd();
		if (be.Length > 0)
		{
			ac = ReceiveBuffer.FindInContent(be);
			ad = be.Length;
		}
		if (ac != -1 && aa)
		{
			Object af = ReceiveBuffer.GetBuffer();
			ResponseText = DecodeBytes((byte[])af, 0, ac);
			// Removes the line and its terminator, so the next call starts at the following line.
			ReceiveBuffer.RemoveRange(0, ac + ad);
		}
		return ac != -1;
	}

	internal virtual void AwaitResponse()
	{
		ThrowPendingErrors();
		ResponseText = null;
		// A complete line already buffered is consumed without waiting. Otherwise the loop runs
		// until OnDataReceived sets ResponseText, and it throws the stored error (or "Connection
		// closed.") once IsSessionConnected() reports the connection gone.
		if (ReceiveBuffer.Length() <= 0 || TryReadLine() == false)
		{
			SetAcceptingData(true);
			WaitForMilliseconds(0);
			while (ResponseText == null)
			{
				if (!IsSessionConnected())
				{
					throw lastError == null ? new ConnectionException(ProxyClient.ErrConnectionClosed, "Connection closed.") : lastError;
				}
				WaitRemaining();
			}
		}
	}

	internal virtual void GetHashAlgorithm()
	{

		lock (syncObject)
		{
			ThrowPendingErrors();
			ResponseText = null;
			if (ReceiveBuffer.Length() > 0)
			{
				if (TryReadLine() == true)
				{
					return;
				}
			}
			SetAcceptingData(true);
			WaitRemaining();
			SetAcceptingData(false);
		}
	}

	protected internal virtual String DecodeBytes(byte[] aa, int ac, int ad)
	{
		return EncodingHelper.DecodePlatformRange(aa, ac, ad);
	}

	public override void OnDataReceived(byte[] aa, bool ac)
	{
		// With an empty buffer and a final chunk, the whole chunk becomes the response and no
		// terminator search is done.
		if (ReceiveBuffer.Length() == 0 && ac)
		{
			ResponseText = DecodeBytes(aa, 0, aa.Length);
		}
		else
		{
			ReceiveBuffer.SetOrAppend(aa);
			if (ac)
				ReceiveBuffer.AppendText(EncodingHelper.DecodeBytesToText(GetLineEnd()));
			// Without a complete line the receive wait stays armed; SetAcceptingData(false) runs only once
			// ResponseText has been set.
			if (!TryReadLine())
			{
				return;
			}
		}
		SetAcceptingData(false);
	}

	public override void OnBlockReceived(int aa, byte[] ac)
	{
		// Once an error has been recorded, further blocks are neither counted nor reported.
		if (lastError == null)
		{
			BytesReceived += aa;
			OnDataBlock(0, BytesReceived, ac);
		}
	}

	internal static int ComputePercent(long aa, long ac)
	{
		// Returns -1 when the count exceeds the total. Example: 50 of 200 gives 25. A total of 0
		// with a count of 0 counts as complete.
		return aa <= ac ? (ac == 0 ? 100 : (int)((aa * 100) / ac)) : -1;
	}

	public override void OnResult(int aa, String ac)
	{
	}

	public virtual void OnMessage(int aa, String ac)
	{
	}

	public virtual void OnProgress(int aa)
	{
	}

	public virtual void OnRangeReceived(int aa, long ac, byte[] ad, int ae, int af)
	{
		OnDataBlock(aa, ac, EncodingHelper.SliceBytes(ad, ae, af));
	}

	public virtual void OnDataBlock(int aa, long ac, byte[] ad)
	{
	}

	public virtual void OnFinished(int aa)
	{
	}
}
}
