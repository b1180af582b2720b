namespace QuadeRix
{
	using System;
	using System.Collections;

	/// <summary>
	/// Client side of a TFTP transfer; transferState.Depth holds the running action (0 idle, 1 get,
	/// 2 put), Count the retry limit and Index the transfer mode.
	/// </summary>
	internal sealed class TftpClient : RssSession
	{
		private static readonly bool WaitForResponse = true;
		public const int DefaultBlockSizeLimit = 8000;
		public const int ErrorPacketTooLarge = 122;
		public const int ErrorWrongResponse = 123;
		public const int ErrorServerError = 124;
		public const int ErrorInvalidResponse = 125;
		public const int ErrorNoLocalFile = 126;
		public const int ErrorOpenLocalFile = 127;
		public const int ErrorWriteLocalFile = 128;
		public const int ErrorReadLocalFile = 129;
		public const int ErrorBusy = 130;
		public const int ErrorUnknownBlockSize = 131;
		public const int MaxBlockSizeLimit = 8127;
		private const string BlockSizeOption = "blksize";
		private const string RolloverOption = "rollover";
		private const int DefaultPort = 69;
		private const int ActionNone = 0;
		private const int ActionGet = 1;
		private const int ActionPut = 2;
		/// <summary>
		/// 65464 data bytes plus the 4-byte header gives BufferSize, 65468, so one full block
		/// always fits in either buffer.
		/// </summary>
		private const int MaxBlockSize = 65464;
		private const int MinBlockSize = 8;
		private const int DefaultBlockSize = 512;
		private const int HeaderLength = 4;
		private const int BufferSize = 65468;
		private const byte OpcodeReadRequest = 1;
		private const byte OpcodeWriteRequest = 2;
		private const byte OpcodeData = 3;
		private const byte OpcodeAck = 4;
		private const byte OpcodeError = 5;
		private const byte OpcodeOptionAck = 6;
		private const int DirectionPut = 0;
		private const int DirectionGet = 1;
		private BreakException.LoopState transferState;

		private int timeoutSeconds;

		private byte[] sendBuffer;

		private IBlobWriter eventSink;

		private bool closeStreamAfterTransfer;

		private int packetLength;

		private int receivedLength;

		private int pendingBlockSize;

		private string remoteFile;

		private int remotePort;

		private int lastOpcode;

		private int blockNumber;

		private int rolloverNumber;

		private bool sendRolloverOption;

		public TftpClient(object aa, object ac) : base(aa, ac)
		{
			this.transferState = new BreakException.LoopState();
			base.blockSize = 512;
			this.transferState.Depth = 0;
			base.uploadStream = null;
			base.downloadStream = null;
			this.closeStreamAfterTransfer = true;
			base.receiveBuffer = new byte[BufferSize];
			this.sendBuffer = new byte[BufferSize];
			this.packetLength = 0;
			this.receivedLength = 0;
			this.pendingBlockSize = 0;
			this.eventSink = null;
			base.localFile = "";
			this.remoteFile = "";
			this.transferState.Count = 3;
			this.remotePort = DefaultPort;
			this.timeoutSeconds = 5;
			base.responseReceived = false;
			this.lastOpcode = 0;
			this.blockNumber = 0;
			this.rolloverNumber = 0;
			this.sendRolloverOption = false;
			this.transferState.Index = 0;
			if (aa is IBlobWriter)
			{
				this.eventSink = (IBlobWriter) aa;
			}

			// This runs after timeoutSeconds is set to 5 and goes to the base class, so the
			// per-packet wait stays 5 seconds.
			this.SetTimeout(60);
		}

		/// <summary>
		/// Method to start a download operation.
		/// </summary>
		public void GetAttachments()
		{
			this.BeginAction(1);
		}

		/// <summary>
		/// Method to start an upload operation.
		/// </summary>
		public void GetAllowReconnect()
		{
			this.BeginAction(2);
		}

		/// <summary>
		/// Sets a stream to be used in subsequent download operations.
		/// With this method, the Tftp object does not automatically open a new file stream.
		/// The calling program is fully responsible for opening the stream; it is closed after the transfer only when CloseStreamAfterTransfer is set.
		/// </summary>
		/// <param name="aa">Open stream.</param>
		public void SetInputStream(StreamWrapper aa)
		{
			base.downloadStream = aa;
			if (aa != null)
			{
				base.localFile = "";
			}
		}

		/// <summary>
		/// Sets a stream to be used in subsequent upload operations.
		/// With this method, the Tftp object does not automatically open a new file stream.
		/// The calling program is fully responsible for opening the stream; it is closed after the transfer only when CloseStreamAfterTransfer is set.
		/// </summary>
		/// <param name="aa">Open stream.</param>
		public void SetOutputStream(StreamWrapper aa)
		{
			base.uploadStream = aa;
			if (aa != null)
			{
				base.localFile = "";
			}
		}

		protected internal override string ApplyConfigProperty(OptionSet aa)
		{
			IEnumerable ac;
			if (aa.IsNamed("CloseStreamAfterTransfer"))
			{
				if (!aa.IsQuery())
				{
					this.closeStreamAfterTransfer = aa.GetBoolValue();
					ac = "";
				}
				else
				{
					ac = global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.closeStreamAfterTransfer, 120, 117);
				}
			}
			else if (aa.IsNamed("TransferMode"))
			{
				if (aa.IsQuery())
				{
					ac = global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GetSigningCertificate(), 340, 345);
				}
				else
				{
					this.SetTransferMode(aa.GetIntValue());
					ac = "";
				}
			}
			else if (aa.IsNamed("BlockSize"))
			{
				if (aa.IsQuery())
				{
					ac = global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GetEncryptionType(), 499, 510);
				}
				else
				{
					this.SetBlockSize(aa.GetIntValue());
					ac = "";
				}
			}
			else if (aa.IsNamed("RollOverNumber"))
			{
				if (aa.IsQuery())
				{
					ac = global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GenerateKeyParameters(), 437, 440);
				}
				else
				{
					this.SetRolloverNumber(aa.GetIntValue());
					ac = "";
				}
			}
			else if (aa.IsNamed("SendRolloverOption"))
			{
				if (aa.IsQuery())
				{
					ac = global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.IsSendRolloverOption(), 64, 77);
				}
				else
				{
					this.SetSendRolloverOption(aa.GetBoolValue());
					ac = "";
				}
			}
			else
			{
				ac = base.ApplyConfigProperty(aa);
			}

			return ac as string;
		}

		/// <summary>
		/// Gets the name of the local file that corresponds to LocalFile.
		/// </summary>
		/// <returns>A string value containing the name of the local file.</returns>
		public string HasValidHeader()
		{
			IEnumerable aa = base.localFile;
			return (string) aa;
		}

		/// <summary>
		/// Sets the local file name. A non-empty name clears any streams set for transfers.
		/// </summary>
		/// <param name="aa">A string value containing the new local file name.</param>
		public void SetCulture(string aa)
		{
			base.localFile = EncodingHelper.NullToEmptyString(aa);
			if (EncodeStream.GetStringLength<string>(base.localFile, 144, 167) != 0)
			{
				base.downloadStream = null;
				base.uploadStream = null;
			}
		}

		/// <summary>
		/// The file to be transferred on the remote host.
		/// </summary>
		/// <param name="aa">string</param>
		public void SetResponseText(string aa)
		{
			this.remoteFile = aa != null ? aa : "";
		}

		/// <summary>
		/// Gets the remote file name.
		/// </summary>
		/// <returns>A string containing the name of the remote file.</returns>
		public string GetRemoteFile()
		{
			IEnumerable aa = this.remoteFile;
			return aa as string;
		}

		/// <summary>
		/// Sets the remote host.
		/// </summary>
		/// <param name="aa">Host name or IP address.</param>
		public void GetConfigValue(string aa)
		{
			this.SetRemoteHost(aa);
		}

		/// <summary>
		/// Gets the host to which the Tftp control is connected.
		/// </summary>
		/// <returns>A string value containing the host name or IP address.</returns>
		public string GetDontRoute()
		{
			ICloneable aa = this.GetRemoteHostName();
			return aa as string;
		}

		/// <summary>
		/// Sets the number of times an operation is attempted after timing out.
		/// </summary>
		/// <param name="aa">int</param>
		public void SetMaxPacketSize(int aa)
		{
			// Negative values are stored as 0, which makes SendAndAwait give up without resending.
			this.transferState.Count = aa > 0 ? aa : 0;
		}

		/// <summary>
		/// Gets the number of timeouts before aborting LocalFile-to/from-RemoteFile operation.
		/// </summary>
		/// <returns>The number of retries.</returns>
		public int ThrowPendingErrors()
		{
			return this.transferState.Count;
		}

		public void SetTimeout6(int aa)
		{
			this.timeoutSeconds = aa;
		}

		public int FindLinkLocalAddress()
		{
			return this.timeoutSeconds;
		}

		public void SetRemotePort2(int aa)
		{
			this.remotePort = aa;
		}

		/// <summary>
		/// Gets the connection port.
		/// </summary>
		/// <returns>An integer value containing the connection port.</returns>
		public int GetSyncObject()
		{
			return this.remotePort;
		}

		public int GetSigningCertificate()
		{
			return this.transferState.Index;
		}

		public void SetTransferMode(int aa)
		{
			this.transferState.Index = aa;
		}

		public bool GetAddressFamily()
		{
			return this.transferState.Depth == 0;
		}

		/// <summary>
		///  Uploads or downloads the specified file.
		/// </summary>
		/// <param name="aa">1 to download, 2 to upload, 0 to abort.</param>
		public void BeginAction(int aa)
		{
			this.RunAction(aa);
		}

		/// <summary>
		/// Indicates the current status of the control.
		/// </summary>
		/// <returns>The current action, 0 when idle.</returns>
		public int GetState()
		{
			return this.transferState.Depth;
		}

		/// <summary>
		/// Method to increment blocknum
		/// </summary>
		private void NextBlockNumber()
		{
			this.blockNumber++;
			// Block numbers are 16-bit on the wire; past 65535 the counter wraps to the rollover
			// number, 0 or 1.
			if (this.blockNumber > 65535)
			{
				this.blockNumber = this.GenerateKeyParameters();
			}
		}

		/// <summary>
		/// Standard method of downloading and uploading files and standard method to exit an operation in progress.
		/// </summary>
		/// <param name="aa">1 to download, 2 to upload, 0 to abort.</param>
		private void RunAction(int aa)
		{
			if (aa == 0)
			{
				this.AbortInternal();
			}
			else
			{
				// The busy check and the setting of Depth share one lock, so two callers cannot
				// both start a transfer.
				lock (((SessionBase)this).syncObject)
				{
					if (this.transferState.Depth != 0)
					{
						throw new ConnectionException(TftpClient.ErrorBusy, "Busy performing current action.");
					}

					this.CloseSession();
					this.transferState.Depth = aa;
				}

				// Always true here because aa 0 returned above; the port is reset so a fresh
				// server port can be learned.
				if (aa != 0)
				{
					this.SetLocalPort(0);
					this.SetRemotePort(this.remotePort);
					this.BoolToString(true);
				}

				object ac = null;
				object uploadSource = null;
				try
				{
					switch (aa)
					{
							case TftpClient.ActionGet : 
								if ((base.downloadStream == null))
								{
									if (base.localFile == "")
									{
										throw new ConnectionException(TftpClient.ErrorNoLocalFile, "A valid local file must be provided for put operations.");
									}

									try
									{
										ac = new BufferedStream((System.IO.Stream) new FileWriteStream(base.localFile));
									}
									catch (System.IO.IOException ad)
									{
										SystemException ae = ad;
										string af = "Cannot open local file: " + ConnectionException.GetExceptionText(ae);
										throw new ConnectionException(TftpClient.ErrorOpenLocalFile, af);
									}
								}
								else
								{
									ac = base.downloadStream;
								}

								// Clearing pendingBlockSize lets OnDataReceived accept the
								// server's new port from the first reply.
								this.pendingBlockSize = 0;
								// The first DATA packet of a download carries block 1, so it is
								// the number awaited after the request.
								this.blockNumber = 1;
								this.SendRequest(TftpClient.OpcodeReadRequest);
								if ((this.lastOpcode == TftpClient.OpcodeOptionAck))
								{
									// An option ack is acknowledged with block 0; SendAck then
									// moves the counter back to 1 for the first DATA.
									this.blockNumber = 0;
									this.SendAck(TftpClient.WaitForResponse);
								}

								if (this.lastOpcode != TftpClient.OpcodeData)
								{
									throw new ConnectionException(TftpClient.ErrorWrongResponse, "Wrong response from server.");
								}

								lock (((SessionBase)this).syncObject)
								{
									this.NotifyStart(TftpClient.DirectionGet);
									this.NotifyProgress(TftpClient.DirectionGet, 0, 0, SessionBase.emptyBytes);
								}

								while (true)
								{
									// Data length is the packet minus the 4-byte header; for
									// example a 516-byte packet with 512-byte blocks carries 512
									// bytes.
									int ag = this.receivedLength - 4;
									byte[] al;
									if (((ac as StreamWrapper) != null))
									{
										try
										{
											((StreamWrapper) ac).WriteBlock(base.receiveBuffer, 4, ag);
											al = SessionBase.emptyBytes;
										}
										catch (System.IO.IOException ah)
										{
											SystemException ai = ah;
											string aj = "Cannot write to local file: " + ConnectionException.GetExceptionText(ai);
											throw new ConnectionException(TftpClient.ErrorWriteLocalFile, aj);
										}
									}
									else
									{
										// With no stream the block is copied out so the progress
										// event can hand the data to the caller.
										al = new byte[ag];
										Buffer.BlockCopy(base.receiveBuffer, 4, al, 0, al.Length);
									}

									lock (((SessionBase)this).syncObject)
									{
										// Bytes so far count the full blocks before this one;
										// block 3 of 100 bytes with 512-byte blocks reports
										// 2*512+100 = 1124.
										this.NotifyProgress(TftpClient.DirectionGet, ((this.blockNumber - 1) * this.GetEncryptionType() + ag), 100, al);
									}

									// A block shorter than the block size, including an empty one,
									// ends the transfer; its final ack is sent without waiting.
									if (ag < this.GetEncryptionType())
									{
										this.SendAck(!TftpClient.WaitForResponse);
										break;
									}

									this.SendAck(TftpClient.WaitForResponse);
									if (this.lastOpcode != TftpClient.OpcodeData)
									{
										throw new ConnectionException(TftpClient.ErrorWrongResponse, "Wrong response from server.");
									}
								}

								lock (((SessionBase)this).syncObject)
								{
									this.NotifyComplete(TftpClient.DirectionGet);
								}

							break;
							case TftpClient.ActionPut : 
								long an = 0;
								if ((base.uploadStream == null))
								{
									if (base.localFile == "")
									{
										throw new ConnectionException(TftpClient.ErrorNoLocalFile, "A valid local file must be provided for put operations.");
									}

									try
									{
										uploadSource = new BufferedReadStream2((System.IO.Stream) new FileReadStream(base.localFile));
									}
									catch (System.IO.IOException ao)
									{
										SystemException ap = ao;
										string aq = "Cannot open local file: " + ConnectionException.GetExceptionText(ap);
										throw new ConnectionException(TftpClient.ErrorOpenLocalFile, aq);
									}
								}
								else
								{
									uploadSource = base.uploadStream;
								}

								try
								{
									// Any failure leaves the size at 0, and progress is then
									// reported as 100 percent.
									an = ((StreamWrapper) uploadSource).GetAvailable();
								}
								catch (Exception)
								{
								}

								this.pendingBlockSize = 0;
								this.blockNumber = 0;
								this.SendRequest(TftpClient.OpcodeWriteRequest);
								// The server must answer with an option ack or an ack for block 0,
								// read big-endian from bytes 2 and 3.
								if (!((this.lastOpcode == TftpClient.OpcodeOptionAck) || ((this.lastOpcode == TftpClient.OpcodeAck) && ((int) base.receiveBuffer[2] * 256 + base.receiveBuffer[3] == 0))))
								{
									throw new ConnectionException(TftpClient.ErrorInvalidResponse, "Invalid server response.");
								}

								lock (((SessionBase)this).syncObject)
								{
									this.NotifyStart(TftpClient.DirectionPut);
									this.NotifyProgress(TftpClient.DirectionPut, 0, 0, SessionBase.emptyBytes);
								}

								this.sendBuffer[0] = 0;
								this.sendBuffer[1] = TftpClient.OpcodeData;
								int au = this.GetEncryptionType();
								this.blockNumber = 1;

								// The loop ends after sending the first short block; a file whose
								// size is an exact multiple of the block size ends with an empty
								// block.
								while (au == this.GetEncryptionType())
								{
									this.sendBuffer[2] = (byte) (this.blockNumber / 256);
									this.sendBuffer[3] = (byte) (this.blockNumber % 256);
									try
									{
										au = 0;
										// Reads repeat until the block is full, since a single
										// read may return fewer bytes; -1 marks end of input.
										while (au != this.GetEncryptionType())
										{
											int av = ((StreamWrapper) uploadSource).ReadBlock(this.sendBuffer, 4 + au, this.GetEncryptionType() - au);
											if ((av == -1))
											{
												break;
											}

											au += av;
										}
									}
									catch (System.IO.IOException aw)
									{
										SystemException ax = aw;
										string ay = "Cannot read from local file: " + ConnectionException.GetExceptionText(ax);
										throw new ConnectionException(TftpClient.ErrorReadLocalFile, ay);
									}

									this.packetLength = 4 + au;

									this.SendAndAwait(TftpClient.WaitForResponse);
									if ((this.lastOpcode != TftpClient.OpcodeAck))
									{
										throw new ConnectionException(TftpClient.ErrorInvalidResponse, "Invalid server response.");
									}

									byte[] ba = new byte[au];
									Buffer.BlockCopy(this.sendBuffer, 4, ba, 0, ba.Length);
									lock (((SessionBase)this).syncObject)
									{
										long az = ((this.blockNumber - 1) * this.GetEncryptionType() + au);
										// Percent uses a 64-bit product so large files do not
										// overflow before dividing by the total size.
										this.NotifyProgress(TftpClient.DirectionPut, (int) az, an == 0 ? 100 : (int) (100L * az / an), ba);
										this.WaitForMilliseconds(1);
									}

									this.NextBlockNumber();
								}

								lock (((SessionBase)this).syncObject)
								{
									this.NotifyComplete(TftpClient.DirectionPut);
								}

							break;
					}
				}
				finally
				{
					// The download stream is flushed when the client opened it, or when streams
					// are to be closed after the transfer.
					if ((base.downloadStream == null || this.closeStreamAfterTransfer) && (ac as StreamWrapper) != null)
					{
						try
						{
							((StreamWrapper) ac).Flush();
						}
						catch (System.IO.IOException un)
						{
							SystemException vn = un;
							string wn = "Cannot write to local file: " + ConnectionException.GetExceptionText(vn);
							throw new ConnectionException(TftpClient.ErrorWriteLocalFile, wn);
						}
					}

					if ((base.uploadStream == null || this.closeStreamAfterTransfer) && (uploadSource as StreamWrapper) != null)
					{
						try
						{
							((StreamWrapper) uploadSource).Flush();
						}
						catch (System.IO.IOException)
						{
						}
					}

					// A stream the client opened itself is a System.IO.Stream, not a StreamWrapper,
					// so it is closed here.
					if (base.downloadStream == null && ac is IDisposable)
					{
						((IDisposable) ac).Dispose();
					}

					if (base.uploadStream == null && uploadSource is IDisposable)
					{
						((IDisposable) uploadSource).Dispose();
					}

					this.BoolToString(false);
					lock (((SessionBase)this).syncObject)
					{
						// Depth is cleared in finally, so any failure still returns the client to
						// idle and lets a new action start.
						this.transferState.Depth = TftpClient.ActionNone;
						((SessionBase)this).ThrowPendingErrors();
					}
				}
			}
		}

		/// <summary>
		/// Appends an option name and its value to the request packet.
		/// </summary>
		/// <param name="aa">Option name.</param>
		/// <param name="ac">Option value.</param>
		private void AppendOption(string aa, int ac)
		{
			byte[] ad = EncodingHelper.EncodeDefault(aa);
			Buffer.BlockCopy(ad, 0, this.sendBuffer, this.packetLength, ad.Length);
			this.packetLength += ad.Length;
			this.sendBuffer[this.packetLength++] = 0;
			string ae = global::MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(ac, "", 983, 986);
			ad = EncodingHelper.EncodeDefault(ae);
			Buffer.BlockCopy(ad, 0, this.sendBuffer, this.packetLength, ad.Length);
			this.packetLength += ad.Length;
			this.sendBuffer[this.packetLength++] = 0;
		}

		/// <summary>
		/// Builds a read or write request, sends it and waits for the response.
		/// </summary>
		/// <param name="aa">1 for a read request, 2 for a write request.</param>
		internal void SendRequest(byte aa)
		{
			// Request layout: 0, opcode, file name, 0, mode, 0, then optional name/value pairs
			// each ending in 0.
			this.packetLength = 0;
			this.sendBuffer[this.packetLength++] = 0;
			this.sendBuffer[this.packetLength++] = aa;
			byte[] ac = EncodingHelper.EncodeDefault(this.remoteFile);
			Buffer.BlockCopy(ac, 0, this.sendBuffer, this.packetLength, ac.Length);
			this.packetLength += ac.Length;
			this.sendBuffer[this.packetLength++] = 0;
			string ad = this.GetSigningCertificate() == 1 ? "netascii" : "octet";
			byte[] ae = EncodingHelper.EncodeDefault(ad);
			Buffer.BlockCopy(ae, 0, this.sendBuffer, this.packetLength, ae.Length);
			this.packetLength += ae.Length;
			this.sendBuffer[this.packetLength++] = 0;
			// The block size option is only sent when it differs from the default 512.
			if (512 != this.GetEncryptionType())
			{
				this.AppendOption(TftpClient.BlockSizeOption, this.GetEncryptionType());
			}

			if (this.IsSendRolloverOption())
			{
				this.AppendOption(TftpClient.RolloverOption, this.GenerateKeyParameters());
			}

			this.SendAndAwait(TftpClient.WaitForResponse);
			if (this.lastOpcode == TftpClient.OpcodeError)
			{
				int af = EncodingHelper.ReadBigEndianInt(base.receiveBuffer, 2, 2);
				string ag = "Server error. [" + af + "] ";
				// The message length drops the trailing zero byte of the error packet.
				ag = ag + EncodingHelper.DecodePlatformRange(base.receiveBuffer, 4, this.receivedLength - 4 - 1) + ".";
				throw new ConnectionException(TftpClient.ErrorServerError, ag);
			}
		}

		/// <summary>
		///Writes ACK packet to the host.
		/// </summary>
		/// <param name="aa">True to wait for a response.</param>
		internal void SendAck(bool aa)
		{
			this.packetLength = 0;
			this.sendBuffer[this.packetLength++] = 0;
			this.sendBuffer[this.packetLength++] = TftpClient.OpcodeAck;
			this.sendBuffer[this.packetLength++] = (byte) (this.blockNumber / 256);
			this.sendBuffer[this.packetLength++] = (byte) (this.blockNumber % 256);
			// The counter is advanced after the ack is written, so the next awaited DATA block is
			// one higher.
			this.NextBlockNumber();
			this.SendAndAwait(aa);
			bool ai = aa;
			if ( !ai )
			{
				return;
			}

			int ac;
			string ad;
			if ((this.lastOpcode == TftpClient.OpcodeError))
			{
				 ac = EncodingHelper.ReadBigEndianInt(base.receiveBuffer, 2, 2);
				 ad = "Server error. [" + ac + "] ";
				 ad = ad + EncodingHelper.DecodePlatformRange(base.receiveBuffer, 4, this.receivedLength - 4) + ".";
				 throw new ConnectionException(TftpClient.ErrorServerError, ad);
			}
		}

		/// <summary>
		/// Sends request to the host and waits for response.
		/// </summary>
		/// <param name="aa">Wait for ack.</param>
		internal void SendAndAwait(bool aa)
		{
			try
			{
				int ac = this.transferState.Count;
				base.responseReceived = false;
				this.SendData(this.sendBuffer, 0, this.packetLength);
				this.SetReceiving(TftpClient.WaitForResponse);
				if ((base.responseReceived))
				{
					this.WaitForMilliseconds(1);
				}

				if (!aa)
				{
					return;
				}

				// Each timeout period resends the last packet; after Count resends without an
				// answer a timeout error is thrown.
				long ad = UtilityHelpers.CurrentUnixMillis() + this.timeoutSeconds * 1000;

				while (!base.responseReceived && ac > 0)
				{
					((SessionBase)this).ThrowPendingErrors();
					lock (((SessionBase)this).syncObject)
					{
						this.WaitForMilliseconds((this.timeoutSeconds * 1000 + 1));
					}

					if ((UtilityHelpers.CurrentUnixMillis() >= ad))
					{
						this.SendData(this.sendBuffer, 0, this.packetLength);
						ad = UtilityHelpers.CurrentUnixMillis() + this.timeoutSeconds * 1000;
						ac--;
					}
				}

				if ((!base.responseReceived))
				{
					throw new ConnectionException(201, "Timeout.");
				}
			}
			finally
			{
				this.SetReceiving(!TftpClient.WaitForResponse);
			}
		}

		/// <summary>
		/// Processes responses from the host.
		/// </summary>
		/// <param name="aa">A TFTP data block.</param>
		/// <param name="ac">Source of the block.</param>
		/// <param name="ad">UDP port number.</param>
		public override void OnDataReceived(byte[] aa, string ac, int ad)
		{
			// Packets from any other host are ignored.
			if (!TextHelper2.Matches<string, string>(ac, this.GetRemoteHostName(), 954, 909))
			{
				return;
			}

			// Anything larger than header plus block size is rejected rather than copied into
			// receiveBuffer.
			if ((aa.Length > 4 + this.GetEncryptionType()))
			{
				this.OnResult(TftpClient.ErrorPacketTooLarge, "Packet too large.");
				return ;
			}

			// The first reply fixes the server's transfer port; later packets from another port
			// are dropped.
			if ((this.pendingBlockSize != ad))
			{
				if ((this.pendingBlockSize != 0))
				{
					return;
				}
				else
				{
					this.pendingBlockSize = ad;
					try 
					{
						this.SetRemotePort(this.pendingBlockSize);
					}
					catch (ConnectionException)
					{
					}
				}
			}
			
			this.receivedLength = aa.Length;
			Buffer.BlockCopy(aa, 0, base.receiveBuffer, 0, this.receivedLength);
			this.lastOpcode = EncodingHelper.ReadBigEndianInt(base.receiveBuffer, 0, 2);
			// Only an error, an option ack or a packet carrying the awaited block number counts as
			// the awaited response.
			base.responseReceived = this.lastOpcode == TftpClient.OpcodeError || this.blockNumber == EncodingHelper.ReadBigEndianInt(base.receiveBuffer, 2, 2) || this.lastOpcode == TftpClient.OpcodeOptionAck;
			if ((512 != this.GetEncryptionType()))
			{
				if ((this.lastOpcode == TftpClient.OpcodeOptionAck))
				{
					// The option name is read as 7 bytes from offset 2, and its value from offset
					// 10 for up to 5 digits.
					object af = EncodingHelper.DecodeRangeText(base.receiveBuffer, 2, 7);
					if (!EncodingHelper.EqualsIgnoreCaseText((string)af, TftpClient.BlockSizeOption))
					{
						this.OnResult(TftpClient.ErrorUnknownBlockSize, "Unknown blocksize ack package.");
						return ;
					}

					byte[] ag = new byte[5];
					int ah = 0;

					for (int ai = 0; ai < ag.Length; ai++)
					{
						if ((base.receiveBuffer[10 + ai] == 0))
						{
							break;
						}

						ah++;
						ag[ai] = base.receiveBuffer[10 + ai];
					}

					try
					{
						af = EncodingHelper.DecodeRangeText(ag, 0, ah);
						int aj = NumberParser.ParseIntValue<string>((string) af, 95, 14);
						// The server's agreed block size replaces the requested one and is
						// range-checked like a user setting.
						this.SetBlockSize(aj);
					}
					catch (Exception)
					{
						this.OnResult(TftpClient.ErrorUnknownBlockSize, "Unknown blocksize number.");
						return ;
					}
				}
			}
			
			if ((base.responseReceived))
			{
				this.SetReceiving(!TftpClient.WaitForResponse);
				// Wakes the thread waiting in SendAndAwait.
				NetworkHelper.ReleaseObject(((SessionBase)this).syncObject);
			}
		}

		public void NotifyStart(int aa)
		{
			if ((this.eventSink != null))
			{
				this.eventSink.RaiseEnd(aa);
			}
		}

		/// <summary>
		/// Reports the progress of a transfer.
		/// </summary>
		/// <param name="aa">The transfer direction, 1 when downloading, 0 when uploading.</param>
		/// <param name="ac">The number of bytes transferred so far.</param>
		/// <param name="ad">The percentage done.</param>
		/// <param name="ae">The data of the current block.</param>
		public void NotifyProgress(int aa, int ac, int ad, byte[] ae)
		{
			if ((this.eventSink != null))
			{
				this.eventSink.RaiseBlock(aa, ac, ad, ae);
			}
		}

		/// <summary>
		/// Reports the end of a transfer.
		/// </summary>
		/// <param name="aa">The transfer direction, 1 when downloading, 0 when uploading.</param>
		public void NotifyComplete(int aa)
		{
			if ((this.eventSink != null))
			{
				this.eventSink.RaiseStart(aa);
			}
		}

		/// <summary>
		/// Passes errors on to the event sink.
		/// </summary>
		/// <param name="aa">Error number.</param>
		/// <param name="ac">Error message</param>
		public override void OnResult(int aa, string ac)
		{
			if ((this.eventSink != null))
			{
				this.eventSink.RaiseStatusText(aa, ac);
			}
		}

		/// <summary>
		/// Gets the block size.
		/// </summary>
		/// <returns>An integer value containing the blocksize.</returns>
		public int GetEncryptionType()
		{
			return base.blockSize;
		}

		public void SetBlockSize(int aa)
		{
			if ((aa < TftpClient.MinBlockSize || aa > TftpClient.MaxBlockSize))
			{
				throw new ConnectionException("Block size must be between " + TftpClient.MinBlockSize + " and " + TftpClient.MaxBlockSize + " .");
			}

			base.blockSize = aa;
		}

		/// <summary>
		/// Gets the rollover number.
		/// </summary>
		/// <returns>An integer value containing the rollover number.</returns>
		public int GenerateKeyParameters()
		{
			return this.rolloverNumber;
		}

		/// <summary>
		/// Sets the rollover number.
		/// </summary>
		/// <param name="aa">An integer value containing the rollover number.</param>
		public void SetRolloverNumber(int aa)
		{
			// Only 0 or 1 is accepted, because block numbers wrap to this value.
			if ((aa != 0 & aa != 1))
			{
				throw new ConnectionException("RollOverNumber must be 1 or 0 ");
			}

			this.rolloverNumber = aa;
		}

		/// <summary>
		/// Gets whether the rollover option is sent with requests.
		/// </summary>
		/// <returns>A boolean value containing the setting.</returns>
		public bool IsSendRolloverOption()
		{
			return this.sendRolloverOption;
		}

		/// <summary>
		/// Sets whether the rollover option is sent with requests.
		/// </summary>
		/// <param name="aa">True to send the option.</param>
		public void SetSendRolloverOption(bool aa)
		{
			this.sendRolloverOption = aa;
		}
	}
}
