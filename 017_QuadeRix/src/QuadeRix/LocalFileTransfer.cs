using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Data channel for one transfer: sends a local stream, receives into a stream, or feeds
	/// listing lines to the client.
	/// </summary>
	internal sealed class LocalFileTransfer : SocketServer
	{
		private long offset;
		private StreamWrapper sourceStream;
		private bool followFile;
		private StreamWrapper targetStream;
		private bool waitForConnection;
		private string partialLine;
		private int idleTimeout;

		public LocalFileTransfer(FtpClient2 client, object lockObject) : base(lockObject)
		{
			base.Options = null;
			offset = 0L;
			State = 0;
			sourceStream = null;
			targetStream = null;
			waitForConnection = false;
			base.Status = null;
			partialLine = null;
			followFile = false;
			idleTimeout = 1;
			base.Options = client;
			// Overwrite stays on until a stage or compression turns it off.
			SetOverwriteFlag(true);
			SetImportance(SessionBase.MaxBufferSize);
		}

		public void GenerateKeyParameters()
		{
			SetCloseStream(base.Options.GenerateKeyParameters());
			if (base.Options.GetResponseText())
				SetSessionObject(((ProxyClient)base.Options).HasPendingWrite());
			SetAutoRetry(base.Options.GetLocalFilePath());
			if (!EncodingHelper.IsNullOrEmpty(base.Options.localHost))
				SetLocalHost(base.Options.GetLocalHost());
			SetAcceptingData(false);
			waitForConnection = true;
			// Unlike Start, this connects outward at once instead of waiting for the server to
			// dial in.
			SwitchConnection(true, false);
		}

		public override void Start(bool listen)
		{
			SetCloseStream(base.Options.GenerateKeyParameters());
			if (base.Options.GetResponseText())
				SetSessionObject(((ProxyClient)base.Options).HasPendingWrite());
			SetAutoRetry(base.Options.GetLocalFilePath());
			SetLocalHost(base.Options.GetLocalHost());
			SetAcceptingData(false);
			if (listen)
			{
				waitForConnection = true;
			}
			base.Start(listen);
		}

		public void HasPendingWrite()
		{
			waitForConnection = false;
		}

		public override void SetTimeout(int timeout)
		{
			base.SetTimeout(timeout);
		}

		public void SetSource(StreamWrapper stream)
		{
			sourceStream = stream;
		}

		public void SetReader(StreamWrapper stream)
		{
			targetStream = stream;
		}

		public void SetOffset(long value)
		{
			offset = value;
		}

		public override void SetError(Exception error)
		{
			if (error != null)
				base.Options.SetError(error);
		}

		public int GetTimeoutValue()
		{
			return State;
		}

		/// <summary>
		/// Stages 1 to 3 carry raw bytes, so no line terminator is used; stages 4 to 6 are listings
		/// split on CR LF.
		/// </summary>
		public void SetStage(int stage)
		{
			State = stage;
			switch (stage)
			{
				case 1:
				case 2:
				case 3:
					{
						SetOverwriteFlag(false);
						this.SetLineEnd(SessionBase.emptyBytes);
						break;
					}
				case 4:
				case 5:
				case 6:
					{
						this.SetLineEnd(SessionBase.crLfBytes);
						SetOverwriteFlag(true);
						break;
					}
			}
		}

		public void SetProgress(bool compress, int level)
		{
			if (compress)
			{
				base.Status = new DeflateCodec();
				// Maps a 0 to 9 level onto 0 to 6, truncating: level 9 gives 6, level 5 gives 3.
				base.Status.SetCompressionLevel((int)(level / 9d * 6d));
				SetOverwriteFlag(false);
				this.SetLineEnd(SessionBase.emptyBytes);
				// A fragment left from uncompressed text must not be joined to decompressed
				// output.
				partialLine = null;
			}
			else
			{
				if (base.Status != null)
				{
					// Flushed before dropping so buffered codec state is not lost.
					base.Status.Flush();
					base.Status = null;
				}
			}
		}

		public bool GetSigningCertificate()
		{
			return followFile;
		}

		public void SetConnected(bool value)
		{
			followFile = value;
		}

		public int GetSignatureAlgorithm()
		{
			return idleTimeout;
		}

		public void SetBlockSize(int value)
		{
			idleTimeout = value;
		}

		/// <summary>
		/// With compression, chunk borders can split a line, so the unfinished last piece is kept
		/// in partialLine and prefixed to the next chunk's first line.
		/// </summary>
		private void ProcessListingData(byte[] data, int kind)
		{
			string text = base.Options.timeoutWaiter.DecodeBytes(data);
			if (base.Status != null)
			{
				string[] lines = EncodingHelper.SplitTextDefault(text, SessionBase.NewLine);
				for (int i = 0; i < lines.Length; i++)
				{
					// The last piece counts as complete only when the chunk ends with a newline.
					if (i == lines.Length - 1 && !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(text, SessionBase.NewLine, 434, 'Ư'))
					{
						partialLine = lines[i];
					}
					else
					{
						if (i == 0 && partialLine != null)
						{
							lines[i] = PathAndCryptoSupport.JoinPaths<string, string>(partialLine, lines[i], 49, 22);
							partialLine = null;
						}
						base.Options.ParseListingLine(lines[i], kind);
					}
				}
			}
			else
			{
				base.Options.ParseListingLine(text, kind);
			}
		}

		protected internal override bool HasFreeSlot()
		{
			return !this.IsSessionConnected();
		}

		protected internal override bool HandleConnection(Socket socket)
		{
			string address = NetworkHelper.GetRemoteAddressText(socket);
			// The socket's own address is used unless it matches one configured address and not
			// the other while the proxy flag is set; then the configured address replaces it.
			bool useRemoteAddress = !TextHelper2.Matches<string, string>(address, base.Options.GetRemoteIp(), 101, 82) || TextHelper2.Matches<string, string>(address, base.Options.GetRemoteHostText(), 657, 678) || !base.Options.GetResponseText();
			if (useRemoteAddress)
			{
				SetHeaderText(address);
			}
			else
			{
				SetHeaderText(base.Options.GetRemoteHostText());
			}
			SetPortNumber(NetworkHelper.GetRemotePort(socket));
			StopCore(false);
			this.TakeSocket(socket);
			SwitchConnection(true, false);
			return true;
		}

		public override void OnError(int code, string description)
		{
			// While still expecting an inbound connection, events are pumped until the socket
			// closes or the connection arrives.
			while (waitForConnection && this.IsSessionConnected())
			{
				this.WaitShort();
			}
			if (!this.IsSessionConnected())
			{
				if (code != 0)
					State = 0;
				return;
			}
			// One retry only: the counter is set to 2 before retrying so this branch does not
			// repeat.
			if (this.GetStartMode() == 2 && connectRetryCount == 0)
			{
				connectRetryCount = 2;
				this.BeginSslWithTimeout(0);
				return;
			}
			if (base.Options == null)
				return;
			// Only stage 2 uploads; any other stage just reports progress and waits for data.
			if (State != 2)
			{
				base.Options.OnProgress(1);
				SetAcceptingData(true);
				return;
			}
			try
			{
				base.Options.OnProgress(0);
				// A zero size from GetOutBufferLength falls back to the maximum buffer size.
				byte[] buffer = new byte[this.GetOutBufferLength() == 0 ? SessionBase.MaxBufferSize : this.GetOutBufferLength()];
				int read = 0;
				object deadline = new DateTimeHelper().AddHours(idleTimeout);
				bool keepWaiting;
				do
				{
					while ((read = sourceStream.ReadBlock(buffer, 0, buffer.Length)) > 0)
					{
						if (!this.IsSessionConnected())
							break;
						if (base.Status != null)
						{
							// The compressed array replaces buffer, so the next read uses that
							// array's length as its read size.
							buffer = base.Status.CompressRange(buffer, 0, read);
							SendRawRange(buffer, 0, buffer.Length, 3);
						}
						else
							SendRawRange(buffer, 0, read, 3);
						offset += read;
						// When following a file, -1 is reported because the final size is unknown.
						base.Options.OnDataBlock(0, followFile ? -1L : offset, SessionBase.emptyBytes);
						deadline = new DateTimeHelper().AddHours(idleTimeout);
					}
					// On end of stream a followed file is polled again until idleTimeout hours
					// pass with no new data; each read of data resets that deadline.
					keepWaiting = followFile && read <= 0 && (deadline as DateTimeHelper).CompareTo2(DateTimeHelper.Create()) > 0;
					if (keepWaiting)
					{
						base.Options.WaitShort();
					}
				}
				while (keepWaiting);
			}
			catch (IOException ex)
			{
				string message = PathAndCryptoSupport.JoinPaths<string, string>("Could not read LocalFile: ", ConnectionException.GetExceptionText(ex), 15, 40);
				base.Options.SetError(new ConnectionException(SessionBase.CodeRecordError, message));
			}
			catch (Exception)
			{
			}
			finally
			{
				// Completion and close always run so the client is never left waiting for an
				// upload that stopped.
				base.Options.OnFinished(0);
				SwitchConnection(false, false);
			}
		}

		public override void OnClosed(int code, string description)
		{
			if (State != 2)
				base.Options.OnFinished(1);
			if (base.Status != null)
			{
				base.Status.Flush();
				base.Status = null;
			}
			State = 0;
		}

		public override void OnDataReceived(byte[] data, bool isLast)
		{
			if (base.Status != null)
			{
				// Offset counts decompressed bytes, not bytes on the wire.
				data = base.Status.Decompress(data, 0, data.Length);
			}
			offset += data.Length;
			switch (State)
			{
				case 3:
					{
						try
						{
							targetStream.WriteBlock(data, 0, data.Length);
							base.Options.OnDataBlock(1, offset, SessionBase.emptyBytes);
						}
						catch (IOException ex)
						{
							string message = PathAndCryptoSupport.JoinPaths<string, string>("Can't write to LocalFile: ", ConnectionException.GetExceptionText(ex), 1014, 977);
							// Thrown instead of reported so the receive is aborted rather than
							// carrying on with a broken target.
							throw new ConnectionException(304, message);
						}
						break;
					}
				case 1:
					{
						base.Options.OnDataBlock(1, offset, data);
						break;
					}
				case 4:
				case 5:
				case 6:
					{
						ProcessListingData(data, State);
						break;
					}
			}
		}

		public override void OnResult(int code, string description)
		{
			base.Options.OnResult(code, PathAndCryptoSupport.JoinPaths<string, string>("[DI] ", description, 491, 460));
		}

		public override void CheckTimeout(int code)
		{
			base.Options.CheckTimeout(code);
			base.CheckTimeout(code);
		}

		public override void OnMessage(string message)
		{
			base.Options.OnMessage(PathAndCryptoSupport.JoinPaths<string, string>("[DI] ", message, 162, 133));
		}

		internal sealed class HashState
		{
			internal HashAlgorithm Hasher;

			internal HashState()
			{
			}
		}

		internal sealed class ResultState
		{
			internal Rc4RandomGenerator Result;

			internal ResultState()
			{
			}
		}
	}
}
