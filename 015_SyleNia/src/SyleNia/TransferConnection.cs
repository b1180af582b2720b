/*
 * Moves data over a socket connection for a command-and-response session, sending text commands
 * and files and then waiting for a reply line. Outgoing bytes go through WriteRange, either to a
 * caller-supplied stream or to the base connection. Incoming bytes collect in ReceiveBuffer2 until
 * the delimiter from GetBuffer is found, and ResponseText then holds the decoded line. A local
 * target is either localStream or a file path opened through fileWriter, and a source is either
 * SourceStream or sourceFile. Setting a non-empty path clears the matching stream. Callers use the
 * lock held on SyncObject by the receive and wait methods.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace SyleNia {

internal class TransferConnection : SocketControl {
	protected internal const int StateNone = 0;

	protected internal const int StateActive = 1;

	protected internal static byte[] SpaceBytes;

	protected internal static byte[] DashBytes;

	protected internal ByteBuffer ReceiveBuffer2;

	protected internal string ResponseText;

	protected internal ByteStream SourceStream;

	protected internal string sourceFile;

	protected internal string targetFile;

	protected internal int errorAction;

	protected internal ByteStream localStream;

	private FileWriter fileWriter;

	protected internal int transferredCount;

	internal long totalWritten;

	/// <summary>
	/// Created with two trackers in the constructor, so index 0 and index 1 are always present.
	/// </summary>
	protected internal ProgressTracker[] segments;

	/// <summary>
	/// Compared with the remote port in ResolveWaitMode to choose between wait modes 2 and 1.
	/// </summary>
	internal int expectedCode;

	internal int intOption1;

	internal int intOption2;

	internal bool flagOption1;

	internal bool flagOption2;

	internal string textOption1;

	internal bool flagOption3;

	internal int intOption3;

	internal string textOption2;

	internal string textOption3;

	internal string textOption4;

	internal string textOption5;

	internal string textOption6;

	internal string textOption7;

	internal string textOption8;

	internal string textOption9;

	internal bool flagOption4;

	internal string textOption10;

	internal string textOption11;

	internal string textOption12;

	internal string textOption13;

	internal string textOption14;

	internal string textOption15;

	internal string textOption16;

	internal string textOption17;

	internal ByteBuffer sourceBuffer;

	internal IRecordSink stateTracker;

	internal Inflater codec;

	internal int intOption4;

	internal TransferConnection(object parent, object syncObject) : this(parent, (Socket)null, syncObject) {
	}

	/// <summary>
	/// Passing a null socket, as the two-argument constructor does, leaves the socket to the base
	/// class. Both path fields start as empty strings rather than null, so the length checks in the
	/// setters and HasPendingData work before any path is set.
	/// </summary>
	internal TransferConnection(object parent, Socket socket, object syncObject) : base(parent, socket, syncObject) {
		ReceiveBuffer2 = new ByteBuffer();
		ResponseText = null;
		SourceStream = null;
		sourceFile = "";
		targetFile = "";

		errorAction = 0;
		localStream = null;
		fileWriter = null;
		totalWritten = 0L;
		ProgressTracker[] trackers = new ProgressTracker[2];
		trackers[0] = new ProgressTracker();
		trackers[1] = new ProgressTracker();

		segments = trackers;
		this.expectedCode = 0;
		SetPosition(60);
		SetSyncFlag(true);
	}

	internal static string LookupSetting(string name, string defaultValue) {
		return ByteArrayHelper.g(name, defaultValue) as string;
	}

	internal override void ResolveWaitMode() {
		// A nonzero idle timeout is used as the wait mode directly. Only zero falls back to the
		// port test: 2 when the remote port equals expectedCode, otherwise 1.
		waitMode = GetIdleTimeout();
		if (waitMode == 0) {
			waitMode = GetRemotePort() == this.expectedCode ? 2 : 1;
		}
	}

	public int IsMonoRuntime() {
		return transferredCount;
	}

	public virtual void SetTransferredCount(int count) {
		transferredCount = count;
	}

	public string GetSyncObject() {
		return ResponseText != null ? ResponseText : "";
	}

	public string GetCodePageFlag() {
		return targetFile;
	}

	/// <summary>
	/// A non-empty target path clears localStream, so a later write goes to the file and not to a
	/// stream set before.
	/// </summary>
	public void SetTargetFile(string path) {
		targetFile = ByteArrayHelper.N(path);
		if (CharReader.GetStringLength<string>(targetFile, 901, 'τ') != 0) {
			localStream = null;
		}
	}

	public ByteStream GetResultCount() {
		return localStream;
	}

	public void SetLocalStream(ByteStream stream) {
		localStream = stream;
	}

	public string GetStringValue() {
		return sourceFile;
	}

	/// <summary>
	/// As with the target, a non-empty source path drops SourceStream, so SendFileTo reads from the
	/// file.
	/// </summary>
	public void SetSourceFile(string path) {
		sourceFile = ByteArrayHelper.N(path);
		if (CharReader.GetStringLength<string>(sourceFile, 984, 'Ι') != 0) {
			SourceStream = null;
		}
	}

	public ByteStream RethrowPending() {
		return SourceStream;
	}

	public void SetSourceStream(ByteStream stream) {
		SourceStream = stream;
	}

	internal void CompleteWrite() {
		ResetPendingState();
		sslStage = 1;
	}

	/// <summary>
	/// Sends the bytes with mode 1 and then blocks in WaitForResponse until a reply line arrives or
	/// the connection closes.
	/// </summary>
	internal void WriteBytes(byte[] data) {
		WriteAll(data, 1);
		WaitForResponse();
	}

	internal void SendText(string command, string lineEnd) {
		SendFormattedText(command, (string)null, lineEnd);
	}

	/// <summary>
	/// The argument is appended after a space only when it is non-empty. With a null command
	/// nothing is sent, but the method still waits for a response, which lets a caller read a reply
	/// that is already due.
	/// </summary>
	internal void SendFormattedText(string command, string argument, string lineEnd) {
		if (command != null) {
			if (argument != null && CharReader.GetStringLength<string>(argument, 572, 'ɽ') > 0) {
				command = WideKeyCipher.ConcatThree<string, string, string>(command, " ", argument, 830, 'ͱ');
			}
			WriteText(DsaKeyBase.JoinStrings<string, string>(command, lineEnd, 498, 'ǆ'));
		}
		WaitForResponse();
	}

	internal void WriteString(string text, int mode) {
		WriteAll(EncodingProvider.A(text), mode);
	}

	internal void WriteText(string text) {
		WriteTextTo(text, null);
	}

	internal void WriteTextTo(string text, ByteStream target) {
		WriteBytesTo(EncodingProvider.A(text), 1, target);
	}

	internal void WriteBuffer2(byte[] data) {
		WriteAll(data, 1);
	}

	private void WriteAll(byte[] data, int mode) {
		WriteRange(data, 0, data.Length, mode, (ByteStream)null);
	}

	internal void WriteBytesTo(byte[] data, int mode, ByteStream target) {
		WriteRange(data, 0, data.Length, mode, target);
	}

	/// <summary>
	/// With a target stream, the bytes go only to that stream. Modes other than 1 also raise a read
	/// event so progress counts them, and an IOException becomes error 304. Without a target, the
	/// base connection's E sends them.
	/// </summary>
	internal void WriteRange(byte[] data, int offset, int count, int mode, ByteStream target) {
		if (target != null) {
			try {
				target.e(data, offset, count);

				if (mode != 1) {
					RaiseReadEvent(count, data);
				}
			} catch (IOException ex) {
				throw new SslChainException(304, ExceptionCodec.GetExceptionMessage<Exception>(ex, '·', 132));
			}
		} else {
			E(data, offset, count, mode);
		}
	}

	/// <summary>
	/// Returns at once if the connection is already up. Otherwise it clears buffered input before
	/// Transition so bytes left from an earlier exchange cannot be taken as a new reply.
	/// </summary>
	internal void ReceiveAll() {
		object syncObject;
		RsaCipher.LockObject<object>(syncObject = SyncObject, 'Ţ', 'Ĉ');
		try {
			if (IsConnected2()) {
				return;
			}
			SetEventsEnabled(false);
			ReceiveBuffer2.Reset();
			Transition(true, true);
		} finally {
			MatchReader.ExitLock<object>(syncObject, 483, 470);
		}
	}

	/// <summary>
	/// Pumps ComputeRemaining with events on until the connection reports it is no longer
	/// connected.
	/// </summary>
	internal void ReceiveUntilDone() {
		object syncObject;
		RsaCipher.LockObject<object>(syncObject = SyncObject, '·', 'ϭ');
		try {
			SetEventsEnabled(true);
			do {
				ComputeRemaining();
			} while (IsConnected2());
		} finally {
			MatchReader.ExitLock<object>(syncObject, 801, 788);
		}
	}

	/// <summary>
	/// Adds a blank-line terminator so IndexOf always finds one. A response already ending in "\r"
	/// gets "\n\r\n", so the existing "\r" becomes part of the match. The slice ends two characters
	/// past the match, keeping the last header's line break. Empty or null input gives "".
	/// </summary>
	protected internal static string ExtractHeader(string response) {
		if (response == null || CharReader.GetStringLength<string>(response, 214, '\u0097') == 0) {
			return "";
		}
		string text = Rc4Stubs.EndsWithValue<string, string>(response, "\r", 594, 524) ? DsaKeyBase.JoinStrings<string, string>(response, "\n\r\n", 415, 'ƫ') : DsaKeyBase.JoinStrings<string, string>(response, "\r\n\r\n", 413, 'Ʃ');
		int end = text.IndexOf("\r\n\r\n");
		return TextCodec.Slice(text, 0, end + 2);
	}

	/// <summary>
	/// Runs the challenge through a DigestComputer, computes an HMAC-MD5 of the result keyed with
	/// the password, and turns the hash into lowercase hex. Then it feeds "user hex" back into the
	/// digest and returns its output.
	/// </summary>
	internal byte[] ComputeDigest(byte[] challenge, string user, string password) {
		DigestComputer digest = new DigestComputer(null, SyncObject);
		digest.aN = 1;
		digest.Uc(false);
		digest.m(challenge);
		digest.A();
		byte[] hash = new Md5HmacKey(ByteArrayHelper.xE(password)).ComputeHash(digest.V());
		string hex = "";
		for (int i = 0; i < hash.Length; i++) {
			// Each byte is masked to 0..255 and formatted. A single-digit result gets a leading
			// zero, so a byte of 10 becomes "0a" and every byte gives two characters.
			string part = Win32ServiceMonitor.NormalizeDirectory<string>(ByteArrayHelper.xJ(hash[i] & 255), 103, 97);
			hex = DsaKeyBase.JoinStrings<string, string>(hex, CharReader.GetStringLength<string>(part, 63, '~') == 1 ? DsaKeyBase.JoinStrings<string, string>("0", part, 456, 'Ǽ') : part, 167, '\u0093');
		}
		digest.V(ByteArrayHelper.xE(WideKeyCipher.ConcatThree<string, string, string>(user, " ", hex, 130, 'Í')));

		digest.g();
		return (byte[])digest.b();
	}

	/// <summary>
	/// True when output has somewhere to go: a local stream or a non-empty target path.
	/// </summary>
	protected internal bool HasPendingData() {
		return localStream != null || CharReader.GetStringLength<string>(targetFile, 147, 'Ò') != 0;
	}

	/// <summary>
	/// For a stream source this gives the bytes left to read: length 1000 at position 400 gives
	/// 600. If that throws an IOException, it falls back to the stream's own r(), and any other
	/// failure gives 0. For a path it gives the file length and throws 303 if the file is missing,
	/// and with neither it gives 0.
	/// </summary>
	protected internal long GetSourceLength() {
		if (SourceStream != null) {
			try {
				try {
					Stream stream = SourceStream.C as Stream;
					return RandomHelper.GetStreamLength<Stream>(stream, 855, '̃') - SessionSettings.GetStreamPosition<Stream>(stream, 919, 920);
				} catch (IOException) {
				}
				return SourceStream.r();
			} catch (Exception) {
				return 0L;
			}
		}
		if (sourceFile != null && CharReader.GetStringLength<string>(sourceFile, 835, '̂') > 0) {
			FileHandle file = new FileHandle(sourceFile);

			if (!file.Exists()) {
				throw new SslChainException(303, "Specified file does not exist.");
			}
			return file.Length;
		}
		return 0L;
	}

	/// <summary>
	/// An offset of 0 deletes any existing file so the transfer starts fresh. A positive offset
	/// moves the writer there to resume. On an open failure, errorAction 0 throws, 1 reports the
	/// error and continues, and any other value ignores it, leaving fileWriter as set before the
	/// failure.
	/// </summary>
	protected internal virtual void OpenTargetFile(long offset) {
		try {
			if (offset == 0L && NameSequence.FileExists<string>(targetFile, 'ʛ', '˃')) {
				MenuStripSequence.DeleteFile<string>(targetFile, 486, 472);
			}

			fileWriter = new FileWriter(targetFile, "w");

			fileWriter.A(offset);
			if (offset > 0L) {
				fileWriter.P(offset);
			}
		} catch (IOException) {
			SslChainException error = new SslChainException(304, WideKeyCipher.ConcatThree<string, string, string>("Cannot open/write file \"", targetFile, "\".", 232, '§'));
			switch (errorAction) {
				case 0:
					throw error;
				case 1:
					ReportError(error);
					break;
			}
		}
	}

	protected internal void WriteData(byte[] data, byte[] trailer) {
		WriteDataRange(data, 0, data.Length, trailer);
	}

	/// <summary>
	/// localStream takes priority over fileWriter. When neither is set the data is dropped. A write
	/// failure closes both outputs before throwing 304, so a later call does not write to a
	/// half-failed target.
	/// </summary>
	protected internal void WriteDataRange(byte[] data, int offset, int count, byte[] trailer) {
		if (localStream != null) {
			try {
				localStream.e(data, offset, count);

				if (trailer.Length > 0) {
					localStream.eC(trailer);
				}
			} catch (IOException) {
				CloseStreams();
				throw new SslChainException(304, "Cannot write to local stream.");
			}
		} else if (fileWriter != null) {
			try {
				fileWriter.H(data, offset, count);

				if (trailer.Length > 0) {
					fileWriter.m(trailer);
				}
			} catch (IOException) {
				CloseStreams();
				throw new SslChainException(304, WideKeyCipher.ConcatThree<string, string, string>("Cannot write file \"", targetFile, "\".", 871, '̨'));
			}
		}
	}

	/// <summary>
	/// localStream is closed and released only when GetCloseStreamAfterTransfer allows it, so a
	/// caller's stream can stay open for reuse. The file writer is always closed. IOExceptions from
	/// closing are swallowed, and the fields are nulled either way.
	/// </summary>
	protected internal void CloseStreams() {
		if (localStream != null && GetCloseStreamAfterTransfer()) {
			try {
				try {
					localStream.b();
				} catch (IOException) {
				}
			} finally {
				localStream = null;
			}
		}

		if (fileWriter != null) {
			try {
				try {
					fileWriter.D();
				} catch (IOException) {
				}
			} finally {
				fileWriter = null;
			}
		}
	}

	protected internal void SendFile(string path, int mode, int encoding, bool flag) {
		SendFileTo(path, mode, encoding, flag, null);
	}

	/// <summary>
	/// An assigned SourceStream takes priority over the path argument.
	/// </summary>
	protected internal void SendFileTo(string path, int mode, int encoding, bool flag, ByteStream target) {
		if (SourceStream == null) {
			SendFileStream(path, mode, encoding, flag, target);
		} else {
			SendStreamTo(SourceStream, mode, encoding, flag, target);
		}
	}

	protected internal void SendFileOpen(string path, int mode, int encoding, bool flag) {
		SendFileStream(path, mode, encoding, flag, (ByteStream)null);
	}

	/// <summary>
	/// Encoding 1 wraps the file in a DotStuffingReader before sending. Any IOException during
	/// sending, not just during opening, is reported as error 303 with the path.
	/// </summary>
	protected internal void SendFileStream(string path, int mode, int encoding, bool flag, ByteStream target) {
		ByteStream stream = null;
		try {
			try {
				stream = new FileStreamWrapper(path);
				if (encoding == 1) {
					stream = new DotStuffingReader(stream);
				}
				SendStreamTo(stream, mode, encoding, flag, target);
			} catch (IOException) {
				throw new SslChainException(303, WideKeyCipher.ConcatThree<string, string, string>("Cannot open file \"", path, "\".", 902, 'ω'));
			}
		} finally {
			try {
				stream.b();
			} catch (Exception) {
			}
		}
	}

	protected internal void SendStream(ByteStream stream, int mode, int encoding, bool flag) {
		SendStreamTo(stream, mode, encoding, flag, null);
	}

	protected internal void SendStreamTo(ByteStream stream, int mode, int encoding, bool flag, ByteStream target) {
		try {
			CopyStream(stream, mode, target);
		} finally {
			// Streams the class opened itself are always closed. A caller's SourceStream is closed
			// only when the close-after-transfer setting is on.
			if (SourceStream == null || GetCloseStreamAfterTransfer()) {
				try {
					stream.b();
				} catch (Exception) {
				}
			}
		}
	}

	/// <summary>
	/// Reads chunks sized by GetOutBufferSize until the source returns -1. A read of 0 is still
	/// passed on, and a read failure becomes error 305.
	/// </summary>
	private void CopyStream(ByteStream stream, int mode, ByteStream target) {
		byte[] buffer = new byte[GetOutBufferSize()];
		while (true) {
			int read;
			try {
				read = stream.K(buffer, 0, buffer.Length);
			} catch (IOException ex) {
				throw new SslChainException(305, ExceptionCodec.GetExceptionMessage<Exception>(ex, 'Κ', 937));
			}
			if (read == -1) {
				break;
			}
			WriteRange(buffer, 0, read, mode, target);
		}
	}

	internal bool ReadResponse() {
		return TryParseResponse(true);
	}

	/// <summary>
	/// An empty delimiter means no match is possible. On a match with consume set, the bytes before
	/// the delimiter become ResponseText, and those bytes plus the delimiter leave the buffer. For
	/// example, a 2-byte delimiter found at index 6 decodes bytes 0–5 and removes 8 bytes. With
	/// consume false it only reports whether a full line is buffered.
	/// </summary>
	internal bool TryParseResponse(bool consume) {
		int index = -1;
		int delimiterLength = 0;
		byte[] delimiter = GetBuffer();
		if (delimiter.Length > 0) {
			index = ReceiveBuffer2.Find(delimiter);
			delimiterLength = delimiter.Length;
		}
		if (index != -1 && consume) {
			ResponseText = DecodeText(ReceiveBuffer2.GetBuffer(), 0, index);
			ReceiveBuffer2.RemoveRange(0, index + delimiterLength);
		}
		return index != -1;
	}

	/// <summary>
	/// Clearing ResponseText first makes the loop wait for a new reply. A line already in the
	/// buffer is taken without touching the socket. Otherwise the loop pumps input until
	/// RaiseDataEvent sets ResponseText, and a dropped connection throws the pending error or
	/// 32000.
	/// </summary>
	internal virtual void WaitForResponse() {
		((SessionBase)this).RethrowPending();
		ResponseText = null;
		if (ReceiveBuffer2.GetLength() <= 0 || !ReadResponse()) {
			SetEventsEnabled(true);
			WaitFor(0);
			while (ResponseText == null) {
				if (!IsConnected2()) {
					throw PendingError == null ? new SslChainException(32000, "Connection closed.") : PendingError;
				}
				ComputeRemaining();
			}
		}
	}

	/// <summary>
	/// Makes at most one receive pass, so ResponseText may still be null on return, and callers
	/// must check it.
	/// </summary>
	internal virtual void WaitForResponseOnce() {
		object syncObject;
		RsaCipher.LockObject<object>(syncObject = SyncObject, 'Ϻ', 'ΐ');
		try {
			((SessionBase)this).RethrowPending();
			ResponseText = null;
			if (ReceiveBuffer2.GetLength() > 0 && ReadResponse()) {
				return;
			}
			SetEventsEnabled(true);
			ComputeRemaining();
			SetEventsEnabled(false);
		} finally {
			MatchReader.ExitLock<object>(syncObject, 241, 196);
		}
	}

	protected internal virtual string DecodeText(byte[] data, int offset, int count) {
		return ByteArrayHelper.Z(data, offset, count) as string;
	}

	/// <summary>
	/// A complete chunk with nothing buffered is a whole reply and skips the buffer. Otherwise the
	/// chunk is appended, and a complete chunk also gets the delimiter so ReadResponse can find its
	/// end. Events are turned off only once a reply is set, which ends the receive loops.
	/// </summary>
	public override void RaiseDataEvent(byte[] data, bool complete) {
		if (ReceiveBuffer2.GetLength() == 0 && complete) {
			ResponseText = DecodeText(data, 0, data.Length);
		} else {
			ReceiveBuffer2.StoreOrAppend(data);
			if (complete) {
				ReceiveBuffer2.AppendText(ByteArrayHelper.xc(GetBuffer()));
			}
			if (!ReadResponse()) {
				return;
			}
		}
		SetEventsEnabled(false);
	}

	/// <summary>
	/// Bytes are not counted after an error is pending. Progress reports the running total with
	/// direction 0.
	/// </summary>
	public override void RaiseReadEvent(int count, byte[] data) {
		if (PendingError == null) {
			totalWritten += count;
			OnChunkReceived(0, totalWritten, data);
		}
	}

	/// <summary>
	/// Returns -1 when done is larger than total. For example, 50 of 200 gives 25. A total of 0
	/// with done 0 gives 100.
	/// </summary>
	internal static int ComputePercent(long done, long total) {
		return done <= total ? (total == 0 ? 100 : (int)(done * 100L / total)) : -1;
	}

	public override void OnStatus(int code, string description) {
	}

	public virtual void OnMessage(int code, string text) {
	}

	public virtual void OnProgress(int percent) {
	}

	/// <summary>
	/// Passes only the count bytes starting at offset on to OnChunkReceived.
	/// </summary>
	public virtual void OnChunk(int direction, long bytesTransferred, byte[] buffer, int offset, int count) {
		OnChunkReceived(direction, bytesTransferred, ByteArrayHelper.y(buffer, offset, count));
	}

	public virtual void OnChunkReceived(int direction, long bytesTransferred, byte[] data) {
	}

	public virtual void OnCode(int code) {
	}

	/// <summary>
	/// Registers the resolver and caches the single-byte space and dash arrays once for all
	/// instances.
	/// </summary>
	static TransferConnection() {
		AsnResolverElement.RegisterResolver();
		SpaceBytes = ByteArrayHelper.xR(" ");
		DashBytes = ByteArrayHelper.xR("-");
	}
}
}
