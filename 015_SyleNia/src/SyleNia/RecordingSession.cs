/*
 * A session that tracks a timeout deadline, a stack of master threads, a GUI-availability flag and
 * an optional Expect-style recording file. Named settings are read and written through
 * ApplyConfigProperty, and names it does not know go to the base handler. The deadline is
 * StartTicks plus TimeoutCount times TimeoutMilliseconds. UpdateStartTicks restarts it, and
 * ComputeRemaining and WaitFor turn it into short waits on SyncObject that rethrow errors recorded
 * by other threads. Once OpenRecordFile has opened the file named by HostName, RecordSend and its
 * variants write the traffic as "expect" and "send" lines.
 */
namespace SyleNia
{
	internal class RecordingSession : SocketSession
	{
		internal const int ModeClient = 0;
		internal const int ModeServer = 1;
		internal const int ModeInfo = 2;
		private static bool DefaultGuiAvailable;
		internal static string[] ModeNames;
		protected internal SessionState Owner;
		protected internal int TimeoutCount;
		protected internal long StartTicks;
		protected internal bool UseAbsoluteTimeout;
		/// <summary>
		/// Multiplier for TimeoutCount: 1000 makes each count a second, and 1 makes it a
		/// millisecond, as set by the TimeoutInMilliseconds property.
		/// </summary>
		protected internal int TimeoutMilliseconds;
		protected internal System.Threading.Thread MasterThread;
		/// <summary>
		/// Previous master threads, saved by SetMasterThread and restored by PopMasterThread.
		/// </summary>
		private ObjectList threadStack;
		protected internal bool SynchronizeEvents;
		private ArchiveFileStream recordFile;
		/// <summary>
		/// IsEncrypted backs the UseMasterThread property and IsFinished backs
		/// UseCustomAWTEventQueue.
		/// </summary>
		private ZipAesOutputStream.StreamFlags flags;
		internal int EventCount;
		internal char Delimiter;
		internal bool IsRecording;
		internal bool IsPaused;
		internal bool IsEnabled;
		internal bool IsLocked;
		internal int FirstIndex;
		internal int LastIndex;
		internal int CurrentIndex;
		internal string FileName;
		internal bool IsOpened;
		internal int RetryLimit;
		internal int ReadTimeout;
		internal int WriteTimeout;
		internal int PollInterval;
		internal bool IsStarted;
		internal ObjectStack2 Dispatcher;
		internal int ChunkStart;
		internal int ChunkEnd;
		internal int ChunkLength;
		internal string LastMessage;
		internal ByteBuffer EventQueue;
		internal int QueueCount;
		internal bool IsQueued;
		internal object QueueOwner;
		internal int QueueLimit;
		internal bool IsDraining;
		internal bool IsStopping;
		internal int StopCount;
		internal bool IsAborted;
		internal int AbortCode;
		internal int ErrorCode;
		internal string LastError;
		internal RecordingSession(object o) : base(o)
		{
			Owner = null;
			TimeoutCount = 0;
			StartTicks = (0);
			UseAbsoluteTimeout = false;
			TimeoutMilliseconds = 1000;
			MasterThread = null;
			threadStack = new ObjectList();
			SynchronizeEvents = false;
			flags.IsEncrypted = true;
			this.IsOpen = false;
			flags.IsFinished = true;
			HostName = "";
			recordFile = null;
			// DefaultGuiAvailable is already true here, so a new session marks the GUI available
			// only when no HttpContext.Current is found. An SslChainException from this call is
			// ignored.
			try
			{
				this.OnStateChanged(DefaultGuiAvailable);
			}
			catch (SslChainException)
			{
			}
		}
		protected internal void SetSecureFlag(bool o)
		{
			RecordingSession z = this;
			bool s = o;
			z.flags.IsEncrypted = s;
		}
		/// <summary>
		/// Hides the base RethrowPending and only reports the UseMasterThread flag. Code that must
		/// raise pending errors calls base.RethrowPending explicitly, as WaitFor does.
		/// </summary>
		protected internal new bool RethrowPending()
		{
			bool o = flags.IsEncrypted;
			return o;
		}
		protected internal void SetSyncFlag(bool o)
		{
			SynchronizeEvents = o;
		}
		protected internal new bool GetSyncObject()
		{
			bool o = SynchronizeEvents;
			return o;
		}
		/// <summary>
		/// Hides the base method. When UseMasterThread is on, it makes the calling thread the
		/// master thread.
		/// </summary>
		internal new void GetStringValue()
		{
			bool o = !flags.IsEncrypted;
			if (!o)
			{
				SetMasterThread(SystemHelpers2.GetCurrentThread());
			}
		}
		internal System.Threading.Thread GetMasterThread()
		{
			object o = MasterThread;
			return (o as System.Threading.Thread);
		}
		internal void SetMasterThread(System.Threading.Thread o)
		{
			// The previous value, even null, is pushed only when the thread actually changes, so
			// setting the same thread twice needs no extra pop. Example: starting from null,
			// setting A and then B leaves the stack as [null, A], and two pops restore A and then
			// null.
			bool s = (object)MasterThread == (object)o;
			if (!s)
			{
				threadStack.AddItem((object)MasterThread);
				MasterThread = o;
			}
		}
		internal void PopMasterThread()
		{
			// An empty stack resets the master thread to null instead of failing.
			bool o = threadStack.GetCount() <= 0;
			if (!o)
			{
				MasterThread = threadStack.GetItem(threadStack.GetCount() - 1) as System.Threading.Thread;
				threadStack.RemoveAtIndex(threadStack.GetCount() - 1);
			}
			else
			{
				MasterThread = null;
			}
		}
		/// <summary>
		/// On a get, each known name is answered as a string. On a set, the value is applied and ""
		/// is returned. Other names go to the base handler, which throws for names it does not know
		/// either.
		/// </summary>
		protected internal override string ApplyConfigProperty(ExtractOptions o)
		{
			object s;
			bool z = !o.IsNamed("AbsoluteTimeout");
			if (!z)
			{
				z = !o.IsGet();
				if (!z)
				{
					s = Deflate64Inflater.Concat<object, object>("", (object)GetAbsoluteTimeout(), 339, 329);
					return (string)s;
				}
				SetAbsoluteTimeout(o.GetBool());
			}
			else
			{
				z = !o.IsNamed("UseMasterThread");
				if (!z)
				{
					z = !o.IsGet();
					if (!z)
					{
						s = Deflate64Inflater.Concat<object, object>("", (object)RethrowPending(), 802, 824);
						return (string)s;
					}
					SetSecureFlag(o.GetBool());
				}
				else
				{
					z = !o.IsNamed("SynchronizeEvents");
					if (!z)
					{
						z = !o.IsGet();
						if (!z)
						{
							s = Deflate64Inflater.Concat<object, object>("", (object)GetSyncObject(), 989, 967);
							return (string)s;
						}
						SetSyncFlag(o.GetBool());
					}
					else
					{
						z = !o.IsNamed("TimeoutInMilliseconds");
						if (!z)
						{
							z = !o.IsGet();
							if (!z)
							{
								// The get reports whether the unit is milliseconds, not the
								// timeout itself. A set of true stores 1 and false stores 1000.
								s = Deflate64Inflater.Concat<object, object>("", (object)(TimeoutMilliseconds == 1), 287, 261);
								return (string)s;
							}
							TimeoutMilliseconds = o.GetBool() ? 1 : 1000;
						}
						else
						{
							z = !o.IsNamed("GuiAvailable");
							if (!z)
							{
								z = !o.IsGet();
								if (!z)
								{
									s = Deflate64Inflater.Concat<object, object>("", (object)IsGuiAvailable(), 594, 584);
									return (string)s;
								}
								this.OnStateChanged(o.GetBool());
							}
							else
							{
								z = !o.IsNamed("RecordToFile");
								if (!z)
								{
									z = !o.IsGet();
									if (!z)
									{
										// The record file name is kept in HostName.
										s = this.GetRecordFile();
										return (string)s;
									}
									SetRecordFile(o.GetString());
								}
								else
								{
									z = !o.IsNamed("UseCustomAWTEventQueue");
									if (!z)
									{
										z = !o.IsGet();
										if (!z)
										{
											s = Deflate64Inflater.Concat<object, object>("", (object)GetCustomEventQueue(), 391, 413);
											return (string)s;
										}
										SetCustomEventQueue(o.GetBool());
									}
									else
									{
										s = base.ApplyConfigProperty(o);
										return (string)s;
									}
								}
							}
						}
					}
				}
			}
			s = "";
			return (string)s;
		}
		public virtual void SetAbsoluteTimeout(bool o)
		{
			UseAbsoluteTimeout = o;
		}
		public virtual bool GetAbsoluteTimeout()
		{
			bool o = UseAbsoluteTimeout;
			return o;
		}
		public void SetRecordFile(string o)
		{
			HostName = o;
		}
		public string GetRecordFile()
		{
			var o = HostName;
			return (o as string);
		}
		public virtual void SetPosition(int o)
		{
			object s;
			// Changes the count under the SyncObject lock, the same lock ReleaseSession holds when
			// it reads the count to restart the deadline.
			RsaCipher.LockObject<object>(s = SyncObject, '˚', 'ʰ');
			try
			{
				TimeoutCount = o;
				SystemHelpers2.ValidateObject(SyncObject);
			}
			finally
			{
				MatchReader.ExitLock<object>(s, 568, 525);
			}
		}
		public int GetPosition()
		{
			int o = TimeoutCount;
			return o;
		}
		public bool GetCustomEventQueue()
		{
			bool o = flags.IsFinished;
			return o;
		}
		public void SetCustomEventQueue(bool o)
		{
			RecordingSession z = this;
			bool s = o;
			z.flags.IsFinished = s;
		}
		internal void ReleaseSession()
		{
			object o;
			RsaCipher.LockObject<object>(o = SyncObject, 'Ű', 'Ě');
			try
			{
				// Under the lock, the master thread is captured only when SynchronizeEvents is on.
				// Then the deadline restarts and any pending error is dropped, so an old failure
				// cannot surface in the next operation.
				bool s = !SynchronizeEvents;
				if (!s)
				{
					GetStringValue();
				}
				this.UpdateStartTicks();
				PendingError = null;
			}
			finally
			{
				MatchReader.ExitLock<object>(o, 767, 714);
			}
		}
		internal virtual void UpdateStartTicks()
		{
			// A TimeoutCount of 0 stores 0, which ComputeRemaining and OnTimeoutChanged treat as
			// having no deadline.
			StartTicks = TimeoutCount == 0 ? 0L : ArrayUtil.CurrentMillis();
		}
		public virtual void Interrupt()
		{
			this.InterruptWorker();
		}
		internal virtual void InterruptWorker()
		{
			object o;
			RsaCipher.LockObject<object>(o = SyncObject, 'Ǧ', 'ƌ');
			try
			{
				// RecordException keeps only the first pending error, so an interrupt does not
				// replace an earlier failure. The error is raised at the next RethrowPending, for
				// example inside WaitFor.
				RecordException(new SslChainException(InterruptedError, "Interrupted."));
				SystemHelpers2.ValidateObject(SyncObject);
			}
			finally
			{
				MatchReader.ExitLock<object>(o, 54, 3);
			}
		}
		/// <summary>
		/// Builds the assembly-qualified name of System.Web.HttpContext from the runtime's major
		/// and minor version and reads its static Current property. It returns null when the type
		/// or the property is not found.
		/// </summary>
		private object GetHttpContext()
		{
			System.Version o = DeflateStreamBase.GetRuntimeVersion(425, 479);
			object[] parts = new object[5];
			parts[0] = "System.Web.HttpContext, System.Web, Version=";
			parts[1] = Transcoder.GetMajor<System.Version>(o, 554, 'ɾ');
			parts[2] = ".";
			parts[3] = DsaParameterKeySpec.GetMinor<System.Version>(o, 'ʼ', 749);
			parts[4] = ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
			object s = ClientHelpers.JoinObjects(parts, 672, 718);
			object z = RsaPrivateSpec.FindType<string>(s as string, 'ω', 'υ');
			bool aa = (z as System.Type) == null;
			if (!aa)
			{
				var ab = ExtendedCertificatesAndCertificates.GetPropertyInfo<string, System.Type>(z as System.Type, "Current", 408, 390) as System.Reflection.PropertyInfo;
				aa = ab == null;
				if (!aa)
				{
					return ab.GetValue(null, null);
				}
			}
			return null;
		}
		private object TryGetHttpContext()
		{
			try
			{
				return GetHttpContext();
			}
			catch
			{
				return null;
			}
		}
		public override void OnDispose(bool o)
		{
			// Interrupts only on the first dispose, because Dispose passes false once IsStopped is
			// set.
			bool s = !o || IsStopped;
			if (!s)
			{
				this.InterruptWorker();
			}
		}
		public override void OnStateChanged(bool o)
		{
			object s;
			RsaCipher.LockObject<object>(s = SyncObject, 'ͽ', '̗');
			try
			{
				this.IsOpen = o;
				bool z = !o;
				if (!z)
				{
					// The GUI counts as available only outside a web request context, and a failed
					// lookup counts as no context.
					this.IsOpen = this.TryGetHttpContext() == null;
				}
			}
			finally
			{
				MatchReader.ExitLock<object>(s, 52, 1);
			}
		}
		public bool IsGuiAvailable()
		{
			bool o = this.IsOpen;
			return o;
		}
		public virtual void OnTimeoutChanged(int o)
		{
			// With an absolute timeout the deadline stays fixed from the start. Otherwise each
			// call pushes it forward, unless no deadline is running.
			bool s = UseAbsoluteTimeout || StartTicks == (0);
			if (!s)
			{
				this.UpdateStartTicks();
			}
		}
		public void WaitDefault()
		{
			WaitFor(50);
		}
		internal void ComputeRemaining()
		{
			// Example: StartTicks 10000, TimeoutCount 5, TimeoutMilliseconds 1000 and a current
			// time of 14000 leave 1000 ms. At 15001 the result is -1 and WaitFor throws the 201
			// timeout. With no deadline it waits 100.
			int o = StartTicks == (0) ? 100 : (int)((StartTicks + TimeoutCount * TimeoutMilliseconds) - ArrayUtil.CurrentMillis());
			WaitFor(o);
		}
		internal virtual void WaitFor(int o)
		{
			object s;
			RsaCipher.LockObject<object>(s = SyncObject, 'Á', '«');
			try
			{
				// A negative wait means the deadline has already passed.
				bool z = o >= 0;
				if (!z)
				{
					throw new SslChainException(201, "Timeout.");
				}
				// Errors recorded by other threads are raised both before and after the wait, so a
				// failure that arrives during the wait is not lost.
				base.RethrowPending();
				z = !this.IsOpen;
				if (!z)
				{
					// When the GUI is available and a message loop is running, messages are pumped
					// so the UI keeps responding during waits.
					if (DateHelper.IsMessageLoopRunning(843, 831))
						BitWriter.PumpMessages(1011, 987);
				}
				z = o <= 0;
				if (!z)
				{
					// The value passed is capped at 20; for example, a request of 1000 passes 20.
					SystemHelpers2.CheckValue(SyncObject, o > 20 ? 20 : o);
				}
				base.RethrowPending();
			}
			finally
			{
				System.Threading.Monitor.Exit(s);
			}
		}
		internal void OpenRecordFile()
		{
			// Any open file is closed first, and an empty HostName leaves recording off.
			this.CloseRecordFile();
			bool s = CharReader.GetStringLength<string>(HostName, 787, '͒') <= 0;
			if (!s)
			{
				try
				{
					// An IOException here is rethrown as error 303 (RecordFileOpenError).
					recordFile = new ArchiveFileStream(HostName, true);
				}
				catch (System.IO.IOException)
				{
					throw new SslChainException(303, "Error opening file to record.");
				}
			}
		}
		internal void CloseRecordFile()
		{
			bool s = recordFile == null;
			if (!s)
			{
				try
				{
					try
					{
						// Close errors are ignored and the field is cleared in every case, so a
						// failed close still stops recording.
						recordFile.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				finally
				{
					recordFile = null;
				}
			}
		}
		internal void RecordSend(int o, byte[] s)
		{
			this.RecordSendRange(o, s, 0, s.Length);
		}
		internal void RecordSendRange(int o, byte[] s, int z, int aa)
		{
			this.RecordSendText(o, s, z, aa, "");
		}
		internal void RecordSendText(int o, byte[] s, int z, int aa, string ab)
		{
			// Nothing is written when no file is open, or when both the byte range and the extra
			// text are empty.
			bool ah = recordFile == null || aa <= 0 && !(CharReader.GetStringLength<string>(ab, 113, '0') > 0);
			if (!ah)
			{
				try
				{
					int ai = o;
					// Mode 0 (ModeClient) becomes an "expect -exact" line and mode 1 (ModeServer)
					// becomes a "send -nonewline" line. Other modes, such as ModeInfo, write
					// nothing.
					switch (ai)
					{
					case 0:
						recordFile.Write(ByteArrayHelper.ToBytes("\r\nexpect -exact \""));
						// The selected bytes go first and the raw bytes of the extra text follow,
						// both escaped, inside one quoted string.
						WriteEscapedBytes(ByteArrayHelper.CopyRange(s, z, aa));
						WriteEscapedBytes(ByteArrayHelper.ToRawBytes(ab));
						recordFile.Write(ByteArrayHelper.ToBytes("\"\r\n"));
						break;
					case 1:
						recordFile.Write(ByteArrayHelper.ToBytes("\r\nsend -nonewline \""));
						WriteEscapedBytes(ByteArrayHelper.CopyRange(s, z, aa));
						WriteEscapedBytes(ByteArrayHelper.ToRawBytes(ab));
						recordFile.Write(ByteArrayHelper.ToBytes("\"\r\n"));
						break;
					}
				}
				catch (System.IO.IOException)
				{
					throw new SslChainException(304, "Error writing recorded data to file.");
				}
			}
		}
		internal void WriteEscapedBytes(byte[] o)
		{
			try
			{
				for (int s = 0; s < o.Length; s++)
				{
					char z = (char)o[s];
					// Bytes that are CR, LF or in the range ' ' to 'z' are written as themselves.
					// All others, including '{', '|', '}' and '~' (which lie above 'z'), become a
					// backslash followed by three octal digits.
					bool ah = z == '\n' || z == '\r' || (z >= ' ' && !(z > 'z'));
					if (!ah)
					{
						int aa = o[s];
						object[] ai = new object[4];
						ai[0] = "\\";
						// Example: byte 200 splits into 3, 1 and 0 and is written as \310, and
						// byte 27 becomes \033.
						ai[1] = aa >> 6 & 7;
						ai[2] = aa >> 3 & 7;
						ai[3] = aa & 7;
						object ab = ClientHelpers.JoinObjects(ai, 985, 951);
						recordFile.Write(ByteArrayHelper.ToBytes(ab as string));
					}
					else
					{
						// A backslash, '$', '"', '[' or ']' gets a backslash in front, so the
						// quoted Expect string reads it literally.
						ah = z != '\\' && z != '$' && z != '"' && z != '{' && z != '}' && z != '[' && z != ']';
						if (!ah)
						{
							recordFile.Write(ByteArrayHelper.ToBytes("\\"));
						}
						recordFile.Write(z);
					}
				}
			}
			catch (System.IO.IOException)
			{
				// Write failures become error 304 (RecordWriteError).
				throw new SslChainException(304, "Error writing recorded data to file.");
			}
		}
		static RecordingSession()
		{
			object o;
			AsnResolverElement.RegisterResolver();
			DefaultGuiAvailable = true;
			// The array indexes match ModeClient, ModeServer and ModeInfo.
			o = new string[3];
			(o as string[])[0] = "CLIENT";
			(o as string[])[1] = "SERVER";
			(o as string[])[2] = "INFO";
			ModeNames = o as string[];
		}
	}
}
