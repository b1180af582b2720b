/*
 * Carries command lines and file data over a socket client connection, collects incoming reply
 * bytes and writes downloaded data to a local stream or file. Outgoing commands go from
 * SendCommand through SetLabel, SendText and SendBytes, and GetTimeout then waits until a reply is
 * ready. Incoming bytes build up in Buffer through OnDataReceived, and TryReadReply moves the text
 * before the delimiter from GetProxyPreamble into ReceivedText, which is the value GetTimeout
 * waits on. Uploads read from InputStream or from a file in fixed-size chunks. Downloads use
 * OpenLocalFile, then WriteLocal, then CloseLocal, and LocalStream takes priority over the file
 * handle.
 */
using System;

using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U
{
	internal class TransferChannel : FirewallSocketClient
	{
		/// <summary>
		/// Received bytes that do not yet form a whole reply; TryReadReply removes each reply and
		/// its delimiter from the front.
		/// </summary>
		protected internal ByteBuffer Buffer;

		/// <summary>
		/// Most recent reply text; null means no reply has arrived yet, and GetTimeout loops while
		/// it stays null.
		/// </summary>
		protected internal string ReceivedText;

		/// <summary>
		/// When set, Upload sends from this stream instead of opening a file, and
		/// GetAbsoluteTimeout measures the bytes left in it.
		/// </summary>
		protected internal ChainedStream InputStream;

		/// <summary>
		/// Path whose file size GetAbsoluteTimeout reports when no InputStream is set.
		/// </summary>
		protected internal string LocalPath;

		/// <summary>
		/// Destination path that OpenLocalFile opens; setting a non-empty name through SetFileName
		/// clears LocalStream.
		/// </summary>
		protected internal string FileName;

		/// <summary>
		/// Used by OpenLocalFile on failure: 0 throws, 1 calls ReportError, and any other value
		/// ignores the error.
		/// </summary>
		protected internal int ErrorAction;

		/// <summary>
		/// Download target that WriteLocal prefers over the file held in localFile.
		/// </summary>
		protected internal ChainedStream LocalStream;

		protected internal int Direction;

		/// <summary>
		/// Running count raised by S only while LastError is null.
		/// </summary>
		internal long BytesWritten;

		protected internal ProgressTracker[] Blocks;

		internal int StatusCode;

		/// <summary>
		/// Its r member holds the RandomAccessFile opened by OpenLocalFile and is null when no file
		/// is open.
		/// </summary>
		private SMIMECryptProv.e localFile = new SMIMECryptProv.e();

		internal bool IsSecure;

		internal string Label;

		internal string Hint;

		internal bool OptionFlag1;

		internal bool OptionFlag2;

		internal string OptionText1;

		internal string OptionText2;

		internal string OptionText3;

		internal string OptionText4;

		internal string OptionText5;

		internal string OptionText6;

		internal string OptionText7;

		internal bool OptionFlag3;

		internal int OptionValue1;

		internal string OptionText8;

		internal string OptionText9;

		internal bool OptionFlag4;

		internal bool OptionFlag5;

		internal DigestAuth Authenticator;

		internal int OptionValue2;

		internal byte[] OptionBytes1;

		internal string OptionText10;

		internal string OptionText11;

		internal string OptionText12;

		internal ByteBuffer ExtraBuffer;

		internal IWriteCommands Commands;

		internal int OptionValue3;

		internal bool OptionFlag6;

		internal bool OptionFlag7;

		internal string OptionText13;

		internal int OptionValue4;

		internal bool OptionFlag8;

		internal string OptionText14;

		internal string OptionText15;

		internal string OptionText16;

		internal byte[] OptionBytes2;

		internal int OptionValue5;

		internal string OptionText17;

		internal ObjectList Items;

		internal bool OptionFlag9;

		internal string OptionText18;

		internal TransferChannel(object owner, object settings)
			: this(owner, null, settings)
		{
		}

		/// <summary>
		/// Clears all transfer state, creates two ProgressTrackers in Blocks, and sets a timeout of
		/// 60 with synchronized events.
		/// </summary>
		internal TransferChannel(object owner, System.Net.Sockets.Socket socket, object settings)
			: base(owner, socket, settings)
		{
			Buffer = new ByteBuffer();
			ReceivedText = null;
			InputStream = null;
			LocalPath = "";
			FileName = "";
			ErrorAction = 0;
			LocalStream = null;
			object trackers;
			localFile.r = null;
			BytesWritten = 0L;
			trackers = new ProgressTracker[2];
			((ProgressTracker[])trackers)[0] = new ProgressTracker();
			((ProgressTracker[])trackers)[1] = new ProgressTracker();
			Blocks = (ProgressTracker[])trackers;
			StatusCode = 0;
			SetTimeout(60);
			SetSynchronizeEvents(true);
		}

		internal override void SetIdleState()
		{
			connectMode = base.Z();
			bool idle = connectMode == 0;
			if (idle)
			{
				// Only a zero result from Z is replaced: the mode becomes 2 when the remote port
				// equals StatusCode and 1 otherwise.
				connectMode = ((GetRemotePort() == StatusCode) ? 2 : 1);
			}
		}

		public virtual void OnStateChanged(int state)
		{
			Direction = state;
		}

		public string GetFileName()
		{
			return FileName;
		}

		public void SetFileName(string fileName)
		{
			FileName = PemCodec.NullToEmptyString(fileName);
			// A non-empty name drops LocalStream, so later writes go to the named file. An empty
			// name leaves the stream in place.
			bool empty = HttpFileReceiver.GetStringLength(FileName, 489, 'Ƽ') == 0;
			if (!empty)
			{
				LocalStream = null;
			}
		}

		public void SetInputStream(ChainedStream stream)
		{
			InputStream = stream;
		}

		internal void PopThread()
		{
			// The reset runs first so that stage ends at 1.
			ResetStage();
			stage = 1;
		}

		internal void SendCommand(string command, string terminator)
		{
			SendCommand(command, null, terminator);
		}

		internal void SendCommand(string command, string argument, string terminator)
		{
			// A null command sends nothing, but GetTimeout still runs and waits for a reply.
			bool skip = command == null;
			if (!skip)
			{
				// The argument is added after a space only when it is non-null and non-empty, so
				// "CWD" with "docs" and terminator "\r\n" is sent as "CWD docs\r\n".
				if (!(skip = argument == null || HttpFileReceiver.GetStringLength(argument, 304, 'ť') <= 0))
				{
					command = StringJoiner2.K(command, " ", argument, 539, 527);
				}
				this.SetLabel(StringJoiner.JoinStrings(command, terminator, 402, 'Ǡ'));
			}
			GetTimeout();
		}

		internal void SendText(string text, int mode)
		{
			SendBytes(HeaderFormatter.s(text), mode);
		}

		internal void SetLabel(string text)
		{
			// Passes a null target, so the text goes to j instead of to a stream.
			SendText(text, (ChainedStream)null);
		}

		internal void SendText(string text, ChainedStream target)
		{
			SendBytes(HeaderFormatter.s(text), 1, target);
		}

		private void SendBytes(byte[] data, int mode)
		{
			SendBytes(data, 0, data.Length, mode, null);
		}

		internal void SendBytes(byte[] data, int mode, ChainedStream target)
		{
			SendBytes(data, 0, data.Length, mode, target);
		}

		internal void SendBytes(byte[] data, int offset, int count, int mode, ChainedStream target)
		{
			// With a target stream, bytes are written to it and counted through S unless mode is
			// 1. An IOException is rethrown as error 304. Without a target, the bytes go to j with
			// the same mode.
			if (target != null)
			{
				try
				{
					target.WriteBlock(data, offset, count);
					if (mode != 1)
					{
						this.S(count, data);
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new SftpException2(304, CRas.S<System.Exception>(ex, 237, 230));
				}
				return;
			}
			j(data, offset, count, mode);
		}

		internal void GetUseCustomEventQueue()
		{
			object syncRoot;
			// Everything runs under SyncRoot. A disconnected channel is left unchanged, and
			// otherwise Buffer is emptied before Connect so that stale bytes cannot be read as
			// part of a new reply.
			ArchiveSettings.EnterLock(syncRoot = SyncRoot, 281, 366);
			try
			{
				if (!IsConnected())
				{
					return;
				}
				gM(false);
				Buffer.Reset();
				Connect(true, true);
			}
			finally
			{
				NamedAddress.Unlock(syncRoot, 413, 498);
			}
		}

		protected internal static string ExtractHeader(string text)
		{
			if (text != null && HttpFileReceiver.GetStringLength(text, 984, '\u038D') != 0)
			{
				// The chosen terminator makes sure "\r\n\r\n" appears. The result keeps everything
				// up to and including the first CRLF of that sequence, so "A: 1\r\nB: 2" gives
				// index 10 and returns "A: 1\r\nB: 2\r\n", which is 12 characters.
				object terminated = ((!TcpConnection.EvaluateState(text, "\r", 982, 993)) ? StringJoiner.JoinStrings(text, "\r\n\r\n", 356, 'Ė') : StringJoiner.JoinStrings(text, "\n\r\n", 73, ';'));
				int length = ((string)terminated).IndexOf("\r\n\r\n");
				object header = PemCodec.Substring(terminated as string, 0, length + 2);
				return header as string;
			}
			return "";
		}

		internal byte[] ComputeDigest(byte[] data, string user, string key)
		{
			Base64Codec codec = new Base64Codec(null, SyncRoot);
			codec.afl = 1;
			codec.SetUseMasterThread(false);
			// Data goes through the codec first, and the HMAC-MD5, keyed with the UTF-8 bytes of
			// key, is computed over the codec's record output.
			codec.G(data);
			codec.GetTimeout();
			byte[] mac = new Md5Hmac(PemCodec.EncodeUtf8(key)).ComputeMac(codec.GetRecordFile());
			string hex = "";
			for (int i = 0; i < mac.Length; i++)
			{
				object digit = SetOfAttributeEntries.ReadEnvironmentVariable(PemCodec.IntToDecimalText(mac[i] & 0xFF), 429, 473);
				// A one-character result for a byte gets a leading "0", so every byte whose text
				// is at most two characters contributes exactly two.
				hex = StringJoiner.JoinStrings(hex, (HttpFileReceiver.GetStringLength(digit as string, 337, 'Ą') == 1) ? StringJoiner.JoinStrings("0", (string)digit, 141, 'ÿ') : ((string)digit), 548, 'ɖ');
			}
			// The text "user digits" goes back through the same codec, and the codec's output is
			// the return value.
			codec.V(PemCodec.EncodeUtf8(StringJoiner2.K(user, " ", hex, 892, 872)));
			codec.i();
			object result = codec.B();
			return result as byte[];
		}

		protected internal bool UpdateElapsed()
		{
			// True when a download target exists, either LocalStream or a non-empty FileName.
			bool hasTarget = LocalStream != null || HttpFileReceiver.GetStringLength(FileName, 172, 'ù') != 0;
			return hasTarget;
		}

		protected internal long GetAbsoluteTimeout()
		{
			long result;
			if (InputStream != null)
			{
				try
				{
					try
					{
						object inner = InputStream.InnerStream;
						// Bytes left = length minus position, so a stream of 1000 bytes at
						// position 200 gives 800. If that throws an IOException, GetSize is tried,
						// and any other exception gives 0.
						return Rc4Stubs.GetStreamLength(inner as System.IO.Stream, 565, 575) - SftpException.GetStreamPosition(inner as System.IO.Stream, 'Ą', 342);
					}
					catch (System.IO.IOException)
					{
					}
					result = InputStream.GetSize();
				}
				catch (Exception)
				{
					result = 0L;
				}
			}
			else if (LocalPath != null && HttpFileReceiver.GetStringLength(LocalPath, 310, 'ţ') > 0)
			{
				object file = new RemoteFile(LocalPath);
				if (!(file as RemoteFile).Exists())
				{
					// A missing LocalPath file is error 303. When neither source is set, the
					// result is 0.
					throw new SftpException2(303, "Specified file does not exist.");
				}
				result = ((RemoteFile)file).Size();
			}
			else
			{
				result = 0L;
			}
			return result;
		}

		protected internal virtual void OpenLocalFile(long position)
		{
			try
			{
				// Position 0 means a fresh download. A positive position resumes at that offset,
				// with both Seek and Reposition applied.
				if (position == 0)
				{
					RemoteFile file = new RemoteFile(FileName);
					if (file.Exists())
					{
						file.TryCreate();
					}
				}
				localFile.r = new RandomAccessFile(FileName, "w");
				localFile.r.Seek(position);
				if (position > 0)
				{
					localFile.r.Reposition(position);
				}
			}
			catch (System.IO.IOException)
			{
				SftpException2 error = new SftpException2(304, StringJoiner2.K("Cannot open/write file \"", FileName, "\".", 507, 495));
				switch (ErrorAction)
				{
				case 0:
					throw error;
				case 1:
					this.ReportError(error);
					break;
				}
			}
		}

		/// <summary>
		/// suffix must not be null, because its Length is read. When there is neither a stream nor
		/// an open file, nothing is written.
		/// </summary>
		protected internal void WriteLocal(byte[] data, int offset, int count, byte[] suffix)
		{
			if (LocalStream != null)
			{
				try
				{
					LocalStream.WriteBlock(data, offset, count);
					if (suffix.Length > 0)
					{
						LocalStream.Write(suffix);
					}
				}
				catch (System.IO.IOException)
				{
					// Closes the target before throwing so that a failed write does not leave it
					// open.
					CloseLocal();
					throw new SftpException2(304, "Cannot write to local stream.");
				}
			}
			else if (localFile.r != null)
			{
				try
				{
					localFile.r.WriteRange(data, offset, count);
					if (suffix.Length > 0)
					{
						localFile.r.Write(suffix);
					}
				}
				catch (System.IO.IOException)
				{
					CloseLocal();
					throw new SftpException2(304, StringJoiner2.K("Cannot write file \"", FileName, "\".", 785, 773));
				}
			}
		}

		protected internal void CloseLocal()
		{
			// The stream is flushed and released only when GetHostKeyAlgorithms returns true;
			// otherwise LocalStream stays set.
			if (LocalStream != null && GetHostKeyAlgorithms())
			{
				try
				{
					LocalStream.Flush();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					LocalStream = null;
				}
			}
			if (localFile.r != null)
			{
				try
				{
					// Close errors are ignored, and the handle is always cleared so a later
					// OpenLocalFile starts fresh.
					localFile.r.Close();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					localFile.r = null;
				}
			}
		}

		protected internal void Upload(string path, int mode, int kind, bool option, ChainedStream target)
		{
			if (InputStream == null)
			{
				UploadFile(path, mode, kind, option, target);
			}
			else
			{
				this.SendStream(InputStream, mode, kind, option, target);
			}
		}

		protected internal void UploadFile(string path, int mode, int kind, bool option, ChainedStream target)
		{
			ChainedStream source = null;
			try
			{
				// kind 1 adds a BufferedReadStream around the file stream.
				source = new WrappedStream(new FileBackedStream(path));
				if (kind == 1)
				{
					source = new BufferedReadStream(source);
				}
				this.SendStream(source, mode, kind, option, target);
			}
			catch (System.IO.IOException)
			{
				throw new SftpException2(303, StringJoiner2.K("Cannot open file \"", FileName, "\".", 135, 147));
			}
			finally
			{
				// If opening failed, source is null; the catch below also absorbs the resulting
				// exception from Flush.
				try
				{
					source.Flush();
				}
				catch (Exception)
				{
				}
			}
		}

		protected internal void SendStream(ChainedStream source, int mode, int kind, bool option, ChainedStream target)
		{
			try
			{
				CopyStream(source, mode, target);
			}
			finally
			{
				// The source is flushed when UploadFile created it or when GetHostKeyAlgorithms
				// returns true.
				if (InputStream == null || GetHostKeyAlgorithms())
				{
					try
					{
						source.Flush();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void CopyStream(ChainedStream source, int mode, ChainedStream target)
		{
			// Chunk size is the output buffer size, or 65536 when that is 0; if each read fills
			// the chunk, 150000 bytes go out as 65536, 65536 and 18928.
			byte[] chunk = new byte[this.GetOutBufferSize() == 0 ? 65536 : this.GetOutBufferSize()];
			while (true)
			{
				int read;
				try
				{
					read = source.ReadBlock(chunk, 0, chunk.Length);
				}
				catch (System.IO.IOException ex)
				{
					throw new SftpException2(305, CRas.S<System.Exception>(ex, 261, 270));
				}
				// Only -1 ends the loop, so a read that returns 0 just repeats. Read errors become
				// error 305.
				if (read == -1)
				{
					break;
				}
				SendBytes(chunk, 0, read, mode, target);
			}
		}

		internal bool GetReturnPath()
		{
			bool found = TryReadReply(true);
			return found;
		}

		internal bool TryReadReply(bool consume)
		{
			int index = -1;
			int delimiterLength = 0;
			byte[] delimiter = GetProxyPreamble();
			// An empty delimiter means no reply is ever found. When a 2-byte delimiter sits at
			// index 5, bytes 0 to 4 become ReceivedText and 7 bytes are removed.
			if (delimiter.Length > 0)
			{
				index = Buffer.IndexOf(delimiter);
				delimiterLength = delimiter.Length;
			}
			// With consume false, the method only reports whether a whole reply is waiting.
			if (index != -1 && consume)
			{
				Array array = Buffer.GetBuffer();
				ReceivedText = DecodeText((byte[])(object)array, 0, index);
				Buffer.RemoveRange(0, index + delimiterLength);
			}
			return index != -1;
		}

		internal virtual void GetTimeout()
		{
			((SftpConnectionBase)this).ThrowPendingErrors();
			ReceivedText = null;
			// A whole reply already in Buffer is taken without waiting. Otherwise the method waits
			// until ReceivedText is set and throws LastError, or error 32000, if the connection
			// drops.
			bool waiting = Buffer.Length() <= 0 || !this.GetReturnPath();
			if (!waiting)
			{
				return;
			}
			gM(true);
			WaitForTimeout(0);
			while (ReceivedText == null)
			{
				if (!IsConnected())
				{
					throw ((SftpConnectionBase)this).LastError ?? new SftpException2(32000, "Connection closed.");
				}
				UpdateRemainingTimeout();
			}
		}

		internal virtual void ReadPendingReply()
		{
			object syncRoot;
			// Makes one wait pass under the lock, so ReceivedText can still be null when it
			// returns.
			ArchiveSettings.EnterLock(syncRoot = SyncRoot, 472, 431);
			try
			{
				((SftpConnectionBase)this).ThrowPendingErrors();
				ReceivedText = null;
				if (Buffer.Length() > 0 && this.GetReturnPath())
				{
					return;
				}
				gM(true);
				UpdateRemainingTimeout();
				gM(false);
			}
			finally
			{
				NamedAddress.Unlock(syncRoot, 927, 1008);
			}
		}

		protected internal virtual string DecodeText(byte[] data, int offset, int count)
		{
			System.Collections.IEnumerable text = PemCodec.DecodeAsciiOrLatin1(data, offset, count);
			return ((object)text) as string;
		}

		public override void OnDataReceived(byte[] data, bool complete)
		{
			// An empty buffer with a complete chunk takes the whole chunk as the reply. Otherwise
			// the bytes are appended, and a complete chunk also gets the delimiter so its tail can
			// be parsed.
			if (Buffer.Length() == 0 && complete)
			{
				ReceivedText = DecodeText(data, 0, data.Length);
			}
			else
			{
				Buffer.SetOrAppend(data);
				if (complete)
				{
					Buffer.AppendText(PemCodec.BytesToUtf8Text(GetProxyPreamble()));
				}
				if (!this.GetReturnPath())
				{
					return;
				}
			}
			// Reached only after a reply has been taken.
			gM(false);
		}

		public override void S(int count, byte[] data)
		{
			// Reports the running total, not the chunk size, with direction 0.
			if (((SftpConnectionBase)this).LastError == null)
			{
				BytesWritten += count;
				OnDataChunk(0, BytesWritten, data);
			}
		}

		public override void WriteValue(int code, string message)
		{
		}

		public virtual void OnLog(int level, string message)
		{
		}

		public virtual void OnProgress(int percent)
		{
		}

		public virtual void OnDataChunk(int direction, long position, byte[] data, int offset, int count)
		{
			// Copies the slice and forwards it to the overload without offsets.
			OnDataChunk(direction, position, PemCodec.Slice(data, offset, count));
		}

		public virtual void OnDataChunk(int direction, long position, byte[] data)
		{
		}

		public virtual void OnComplete(int code)
		{
		}

		protected internal static byte[] SpaceBytes = PemCodec.EncodeAsciiOrLatin1(" ");

		protected internal static byte[] DashBytes = PemCodec.EncodeAsciiOrLatin1("-");
	}
}
