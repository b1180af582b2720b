/*
 * A session layer over SocketConnection that adds timeout bookkeeping, a stack of master threads,
 * a GUI-availability flag and recording of traffic to a script file. Settings arrive as
 * ConfigEntry objects through GetConfigValue, which reads or writes a named option and passes
 * unknown names to the base class. Timing works in two steps: UpdateLastTick stamps lastTickTime,
 * and WaitRemaining turns pollCount × timeoutMilliseconds past that stamp into a remaining wait
 * for WaitTimeout. Recording needs AsComparable or the RecordToFile option to put a file name in
 * base.host before StartRecording opens base.reader, which WriteRecordEntry then fills. Several
 * state changes run between paired CertificateStore4.SynchronizedRun calls on syncRoot.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace FenreNix
{

	internal class ExpectSession : SocketConnection
	{
		internal const int ModeClient = 0;
		internal const int ModeServer = 1;
		internal const int ModeInfo = 2;
		private static bool guiAvailableDefault;
		/// <summary>
		/// Labels indexed by ModeClient, ModeServer and ModeInfo (0, 1, 2); the static constructor
		/// fills them in that order.
		/// </summary>
		internal static string[] ModeNames;
		protected internal ConnectionState2 connectionState;
		/// <summary>
		/// Timeout length in units of timeoutMilliseconds; when it is zero, UpdateLastTick clears
		/// lastTickTime, so no deadline runs.
		/// </summary>
		protected internal int pollCount;
		/// <summary>
		/// Start of the current deadline, in the milliseconds given by ByteHelper.UnixTimeMillis,
		/// or 0 when no deadline is running; WaitRemaining treats 0 as its no-deadline case.
		/// </summary>
		protected internal long lastTickTime;
		/// <summary>
		/// When true, WaitForTick leaves lastTickTime alone, so the deadline counts from the first
		/// stamp instead of being pushed back by activity.
		/// </summary>
		protected internal bool absoluteTimeout;
		/// <summary>
		/// Unit multiplier for pollCount: 1000 (seconds) by default, and 1 when the
		/// TimeoutInMilliseconds option is set.
		/// </summary>
		protected internal int timeoutMilliseconds;
		protected internal Thread masterThread;
		/// <summary>
		/// Earlier masterThread values saved by SetMasterThread and restored last-in-first-out by
		/// PopMasterThread; the stack can hold null entries.
		/// </summary>
		private TrackedArrayList masterThreadStack;
		protected internal bool synchronizeEvents;
		private bool useMasterThread;
		private bool guiAvailable;
		private KeyAlgorithm.OperationState customEventQueueState = new KeyAlgorithm.OperationState();
		internal int bufferSize;
		internal TypedArrayList<int> lineHistory;
		internal string recordFileName;
		internal bool isRecording;
		internal int recordedCount;
		internal bool flushPending;
		internal byte[] outputBuffer;
		internal int bufferOffset;
		internal int bufferLimit;
		internal int bufferCapacity;
		internal int writeCount;
		internal bool hasPendingWrite;
		internal string lastWrittenText;
		internal byte[] inputBuffer;
		internal bool isClosed2;
		internal bool isPaused;
		internal int readCount;
		internal long startedAt;
		internal int dataLength;
		internal int dataOffset;
		internal bool eofReached;
		internal ILogWriter transport;
		internal ByteBuffer logWriter;
		internal char terminatorChar;
		internal int lineNumber;
		internal string promptText;
		internal int maxLineLength;
		internal int minLineLength;
		internal bool isEchoing;
		internal bool isBlocking;
		internal bool isWaiting;
		internal int retryCount;
		internal bool isDirty;
		internal bool isConnected;
		internal bool isReady;
		internal bool isAuthenticated;
		internal int tickCount;
		internal int versionNumber;
		internal int sessionId;
		internal IByteSink recorder;
		internal ExpectSession(object parent) : base(parent)
		{
			connectionState = null;
			pollCount = 0;
			lastTickTime = 0;
			absoluteTimeout = false;
			timeoutMilliseconds = 1000;
			masterThread = null;
			masterThreadStack = new TrackedArrayList();
			synchronizeEvents = false;
			useMasterThread = true;
			guiAvailable = false;
			customEventQueueState.IsSet = true;
			// host starts empty and reader null, so nothing is recorded until a file name is set
			// and StartRecording runs.
			base.host = "";
			base.reader = null;
			try
			{
				// Applies the static default (true), which SetBlocking keeps only when no
				// HttpContext is current; a CodecException here is ignored so construction still
				// completes.
				SetBlocking(guiAvailableDefault);
			}
			catch (CodecException)
			{
			}
		}
		protected internal void SetMasterThreadEnabled(bool @value)
		{
			useMasterThread = @value;
		}
		protected internal bool GetCodePage()
		{
			return useMasterThread;
		}
		protected internal void SetSynchronizeEvents(bool @value)
		{
			synchronizeEvents = @value;
		}
		protected internal bool IsSynchronizeEvents()
		{
			return synchronizeEvents;
		}
		internal void EnsureMasterThread()
		{
			if (useMasterThread)
			{
				SetMasterThread(NetUtil.GetCurrentThread());
			}
		}
		internal Thread GetMasterThread()
		{
			return masterThread;
		}
		/// <summary>
		/// The old value (even null) is pushed only when the thread actually changes, so repeated
		/// calls with the same thread add no entries. Example: null→A pushes null and A→B pushes A;
		/// two PopMasterThread calls then give A, then null.
		/// </summary>
		internal void SetMasterThread(Thread @value)
		{
			if (masterThread != @value)
			{
				masterThreadStack.AppendItem(masterThread);
				masterThread = @value;
			}
		}
		internal void PopMasterThread()
		{
			// An empty stack resets masterThread to null rather than failing.
			if (masterThreadStack.CountItems() > 0)
			{
				masterThread = (Thread) masterThreadStack.ItemAt(masterThreadStack.CountItems() - 1);
				masterThreadStack.RemoveIndex(masterThreadStack.CountItems() - 1);
				return;
			}
			masterThread = null;
		}
		/// <summary>
		/// Each recognised option has two modes: when entry.GetFlag() is true the current value is
		/// read and returned at once; otherwise the parsed entry value is stored and the method
		/// falls through to return an empty string. Names not matched here go to the base class.
		/// </summary>
		protected internal override string GetConfigValue(ConfigEntry entry)
		{
			string result;
			if (entry.Matches("AbsoluteTimeout"))
			{
				if (entry.GetFlag())
				{
					result = EntryContext.j<object, object>("", IsAbsoluteTimeout(), 331, 358);
					return result;
				}
				else
				{
					SetAbsoluteTimeout(entry.ParseBool());
					result = "";
				}
			}
			else
			{
				if (entry.Matches("UseMasterThread"))
				{
					if (entry.GetFlag())
					{
						result = EntryContext.j<object, object>("", GetCodePage(), 666, 695);
						return result;
					}
					SetMasterThreadEnabled(entry.ParseBool());
				}
				else
				{
					if (entry.Matches("SynchronizeEvents"))
					{
						if (entry.GetFlag())
						{
							result = EntryContext.j<object, object>("", IsSynchronizeEvents(), 910, 931);
							return result;
						}
						SetSynchronizeEvents(entry.ParseBool());
					}
					else
					{
						if (entry.Matches("TimeoutInMilliseconds"))
						{
							if (entry.GetFlag())
							{
								// Reads back true only when timeoutMilliseconds is 1, which
								// matches the 1-or-1000 choice stored below.
								result = EntryContext.j<object, object>("", timeoutMilliseconds == 1, 809, 772);
								return result;
							}
							// True switches pollCount to milliseconds and false switches it back
							// to seconds. Example: pollCount 5 gives a 5000 ms deadline with 1000,
							// or a 5 ms deadline with 1.
							timeoutMilliseconds = (entry.ParseBool() ? 1 : 1000);
						}
						else
						{
							if (entry.Matches("GuiAvailable"))
							{
								if (entry.GetFlag())
								{
									result = EntryContext.j<object, object>("", GetSyncRoot(), 460, 481);
									return result;
								}
								// SetBlocking may store false even when true is requested, so
								// reading GuiAvailable back can differ from what was written.
								SetBlocking(entry.ParseBool());
							}
							else
							{
								if (entry.Matches("RecordToFile"))
								{
									if (entry.GetFlag())
									{
										result = this.GetRecordPath();
										return result;
									}
									// Only stores the file name in base.host; nothing is opened
									// until StartRecording runs.
									this.AsComparable(entry.GetValueText());
								}
								else
								{
									if (entry.Matches("UseCustomAWTEventQueue"))
									{
										if (entry.GetFlag())
										{
											result = EntryContext.j<object, object>("", IsCustomEventQueue(), 592, 637);
											return result;
										}
										SetCustomEventQueue(entry.ParseBool());
									}
									else
									{
										result = base.GetConfigValue(entry);
										return result;
									}
								}
							}
						}
					}
				}
			}
			result = "";
			return result;
		}
		public virtual void SetAbsoluteTimeout(bool nowait)
		{
			absoluteTimeout = nowait;
		}
		public virtual bool IsAbsoluteTimeout()
		{
			return absoluteTimeout;
		}
		public void AsComparable(string fileName)
		{
			base.host = fileName;
		}
		public string GetRecordPath()
		{
			return base.host;
		}
		public virtual void SetPollCount(int timeout)
		{
			// WaitRemaining reads pollCount directly, so a change here shifts a running deadline
			// at once. Setting 0 stops the deadline only after UpdateLastTick next clears
			// lastTickTime. The second SynchronizedRun sits in finally, so it runs even if the
			// body throws.
			object syncLock = syncRoot;
			CertificateStore4.SynchronizedRun<object>(syncLock, 404, 'Ɖ');
			try
			{
				pollCount = timeout;
				NetUtil.Release(syncRoot);
			}
			finally
			{
				CertificateStore4.SynchronizedRun<object>(syncLock, 193, 'ß');
			}
		}
		public int GetPollCount()
		{
			return pollCount;
		}
		public bool IsCustomEventQueue()
		{
			return this.customEventQueueState.IsSet;
		}
		public void SetCustomEventQueue(bool custom)
		{
			this.customEventQueueState.IsSet = custom;
		}
		internal void Close()
		{
			// Under syncRoot: with synchronizeEvents on, records the calling thread as master (if
			// useMasterThread allows it), restarts the deadline and clears lastError.
			object syncLock = syncRoot;
			CertificateStore4.SynchronizedRun<object>(syncLock, 998, 'ϻ');
			try
			{
				if (synchronizeEvents)
				{
					EnsureMasterThread();
				}
				this.UpdateLastTick();
				lastError = null;
			}
			finally
			{
				CertificateStore4.SynchronizedRun<object>(syncLock, 224, 'þ');
			}
		}
		internal virtual void UpdateLastTick()
		{
			// A pollCount of 0 means no timeout, which WaitForTick and WaitRemaining see as
			// lastTickTime 0.
			if (pollCount == 0)
			{
				lastTickTime = 0L;
				return;
			}
			lastTickTime = ByteHelper.UnixTimeMillis();
		}
		public virtual void Interrupt()
		{
			RaiseInterrupted();
		}
		internal virtual void RaiseInterrupted()
		{
			// Interrupt and Release(true) both end up here, so disposing a session records the
			// same code-301 error as an explicit Interrupt.
			object syncLock = syncRoot;
			CertificateStore4.SynchronizedRun<object>(syncLock, 425, 'ƴ');
			try
			{
				SetException(new CodecException(301, "Interrupted."));
				NetUtil.Release(syncRoot);
			}
			finally
			{
				CertificateStore4.SynchronizedRun<object>(syncLock, 533, 'ȋ');
			}
		}
		/// <summary>
		/// Looks up System.Web.HttpContext by an assembly-qualified name built from parts of the
		/// runtime version. If the lookup yields a Type with a "Current" property, it returns that
		/// static property's value (null target and no index arguments); otherwise it returns null.
		/// </summary>
		private static object GetHttpContext()
		{
			Version runtimeVersion = SessionCookie.GetRuntimeVersion(278, 299);
			object contextType = CollectionHelper.O<string>(NativeHelpers.ConcatStrings(new object[]
			{
				"System.Web.HttpContext, System.Web, Version=",
				DsaPublicKeySpec.j<Version>(runtimeVersion, 362, 299),
				".",
				CertificateHelper.Co<Version>(runtimeVersion, 409, 'ƹ'),
				".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
			}, 'ſ', 295), 'ϟ', 914);
			object result;
			if (contextType is Type)
			{
				object currentProperty = DiagnosticsHelper.FindProperty<Type, string>(contextType as Type, "Current", 33, 36);
				if (currentProperty is PropertyInfo)
				{
					result = (currentProperty as PropertyInfo).GetValue(null, null);
					return result;
				}
			}
			result = null;
			return result;
		}
		private static object TryGetHttpContext()
		{
			object result;
			// Any exception from the lookup yields null, so callers only ever see null or a
			// context object.
			try
			{
				result = ExpectSession.GetHttpContext();
			}
			catch
			{
				result = null;
			}
			return result;
		}
		public override void Release(bool disposing)
		{
			if (disposing && !disposed)
			{
				RaiseInterrupted();
			}
		}
		public override void SetBlocking(bool available)
		{
			// GUI availability is stored as requested, but a true request survives only when
			// TryGetHttpContext returns null; inside a web request, where HttpContext.Current is
			// set, the flag becomes false.
			object syncLock = syncRoot;
			CertificateStore4.SynchronizedRun<object>(syncLock, 743, '˺');
			try
			{
				guiAvailable = available;
				if (available)
				{
					guiAvailable = (null == ExpectSession.TryGetHttpContext());
				}
			}
			finally
			{
				CertificateStore4.SynchronizedRun<object>(syncLock, 667, 'ʅ');
			}
		}
		public bool GetSyncRoot()
		{
			return guiAvailable;
		}
		public virtual void WaitForTick(int ticks)
		{
			// Activity pushes the deadline back to now only in relative mode and only while a
			// deadline is running; absolute mode keeps the first stamp.
			if (!absoluteTimeout && lastTickTime != 0L)
			{
				this.UpdateLastTick();
			}
		}
		public void GetCount()
		{
			WaitTimeout(50);
		}
		internal void WaitRemaining()
		{
			// Remaining time is lastTickTime + pollCount × timeoutMilliseconds − now. Example:
			// with stamp T, pollCount 5, unit 1000 and now T+4200, 800 is passed on; after T+5000
			// the value is negative and WaitTimeout throws. With no deadline (lastTickTime 0), a
			// fixed 100 is used.
			WaitTimeout((lastTickTime == 0L) ? 100 : (int) (lastTickTime + pollCount * timeoutMilliseconds - ByteHelper.UnixTimeMillis()));
		}
		internal virtual void WaitTimeout(int timeout)
		{
			object syncLock = syncRoot;
			CertificateStore4.SynchronizedRun<object>(syncLock, 683, 'ʶ');
			try
			{
				// A negative value means the deadline has passed and raises CodecException 201.
				// Zero skips the wait and only runs the ThrowPending checks.
				if (timeout < 0)
				{
					throw new CodecException(201, "Timeout.");
				}
				ThrowPending();
				if (guiAvailable)
				{
					if (TransformBase.IsMessageLoopActive(458, 503))
					{
						MessageFormat.N(655, '˰');
					}
				}
				if (timeout > 0)
				{
					// Positive values are capped at 20 ms, so one call hands ProcessItem at most
					// 20 ms however much time remains.
					NetUtil.ProcessItem(syncRoot, (timeout > 20) ? 20 : timeout);
				}
				// Running ThrowPending again after the wait means its check also covers the time
				// spent in ProcessItem.
				ThrowPending();
			}
			finally
			{
				Monitor.Exit(syncLock);
			}
		}
		internal void StartRecording()
		{
			// Any earlier recorder is closed first, so a restart never leaves two writers open.
			// base.host is opened only when its GetHeaderIndex is positive, and an IOException
			// becomes a CodecException with ErrorCode303.
			this.StopRecording();
			if (ConfigurationRecord.GetHeaderIndex<string>(base.host, 603, 593) > 0)
			{
				try
				{
					base.reader = new ByteWriter(base.host, true);
				}
				catch (System.IO.IOException)
				{
					throw new CodecException(ConnectionBase.ErrorCode303, "Error opening file to record.");
				}
			}
		}
		internal void StopRecording()
		{
			// Close failures are ignored and reader is always cleared in finally, so recording
			// counts as stopped even when the close failed.
			if (base.reader != null)
			{
				try
				{
					base.reader.Close();
				}
				catch (System.IO.IOException)
				{
				}
				finally
				{
					base.reader = null;
				}
			}
		}
		internal void WriteRecord(int type, byte[] buf)
		{
			this.WriteRecordRange(type, buf, 0, buf.Length);
		}
		internal void WriteRecordRange(int type, byte[] buf, int offset, int length)
		{
			this.WriteRecordEntry(type, buf, offset, length, "");
		}
		internal void WriteRecordEntry(int type, byte[] buf, int offset, int length, string name)
		{
			// Nothing is written without an open recorder, or when the range is empty and the name
			// check isn't positive. Type 0 writes an `expect -exact` line and type 1 a `send
			// -nonewline` line, each quoting the escaped range followed by the escaped name; other
			// types write nothing. An IOException becomes CodecException 304.
			if (base.reader == null || (length <= 0 && ConfigurationRecord.GetHeaderIndex<string>(name, 578, 584) <= 0))
			{
				return;
			}
			try
			{
				switch (type)
				{
				case 0:
				{
					base.reader.WriteAll(PemConverter.EncodeDefault("\r\nexpect -exact \""));
					this.WriteEscapedBytes(PemConverter.SafeSubArray(buf, offset, length));
					this.WriteEscapedBytes(PemConverter.EncodePlatformDefault(name));
					base.reader.WriteAll(PemConverter.EncodeDefault("\"\r\n"));
					break;
				}
				case 1:
				{
					base.reader.WriteAll(PemConverter.EncodeDefault("\r\nsend -nonewline \""));
					this.WriteEscapedBytes(PemConverter.SafeSubArray(buf, offset, length));
					this.WriteEscapedBytes(PemConverter.EncodePlatformDefault(name));
					base.reader.WriteAll(PemConverter.EncodeDefault("\"\r\n"));
					break;
				}
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodecException(304, "Error writing recorded data to file.");
			}
		}
		internal void WriteEscapedBytes(byte[] data)
		{
			try
			{
				// Bytes are written one at a time. CR, LF and the range ' ' to 'z' pass through,
				// with backslash, $, ", [ and ] prefixed by a backslash. Every other byte becomes
				// a backslash followed by three octal digits taken from bits 8–6, 5–3 and 2–0.
				int index = 0;
				while (index < data.Length)
				{
					char c = (char) data[index];
					bool printable;
					if (c == '\n' || c == '\r' || (c >= ' ' && c <= 'z'))
					{
						printable = true;
					}
					else
					{
						printable = false;
					}
					if (!printable)
					{
						// Example: 27 gives 0, 3, 3 → \033; 126 ('~', above 'z') gives 1, 7, 6 →
						// \176.
						int value = data[index];
						base.reader.WriteAll(PemConverter.EncodeDefault(NativeHelpers.ConcatStrings(new object[]
						{
							"\\",
							value >> 6 & 7,
							value >> 3 & 7,
							value & 7
						}, '/', 119)));
					}
					else
					{
						if (c == '\\' || c == '$' || c == '"' || c == '{' || c == '}' || c == '[' || c == ']')
						{
							base.reader.WriteAll(PemConverter.EncodeDefault("\\"));
						}
						base.reader.WriteByte(c);
					}
					index++;
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodecException(304, "Error writing recorded data to file.");
			}
		}
		static ExpectSession()
		{
			// Makes the SetBlocking call in each constructor request GUI availability by default.
			guiAvailableDefault = true;
			ModeNames = new string[]
			{
				"CLIENT",
				"SERVER",
				"INFO"
			};
		}
	}
}
