namespace HttpOpsl
{

using System;
using System.IO;
using System.Reflection;
using System.Threading;

	/// <summary>
	/// Incorporates infrastructure shared by separate <code>HttpOps</code> object instances.
	/// </summary>
	internal class TimedSession : ConfigurableBase
	{
		/// <summary>
		/// GUI availability used when it cannot be detected.
		/// </summary>
		private static bool defaultGuiAvailable;

		internal static string[] ModeNames;

		protected internal NetworkHelpers2 listener;
		protected internal int waitSlots;
		protected internal long startTimestamp;
		protected internal bool useAbsoluteTimeout;
		protected internal int timeoutUnit;
		protected internal int unitCount;
		protected internal long lastTimestamp;

		/// <summary>
		/// Master thread, if chosen.
		/// </summary>
		protected internal Thread masterThread;

		/// <summary>
		/// Synchronize events flag.
		/// </summary>
		protected internal bool synchronizeEvents;

		private bool guiAvailable;

		/// <summary>
		/// File receiving recorded data.
		/// </summary>
		private FileWriteStream recordWriter;

		/// <summary>
		/// Buffer receiving recorded data.
		/// </summary>
		protected internal ByteBuffer recorder;

		/// <summary>
		/// Thread UI culture string.
		/// </summary>
		private string uiCulture;

		private TransformBase.Options options;

		internal int exitStatus;
		internal bool isRecording;
		internal byte[] recordedBytes;
		internal int expectCount;
		internal bool isDebug;
		internal bool isWaiting;
		internal string expectScript;
		internal string scriptPrefix;
		internal ByteBuffer sendRecorder;
		internal bool isTracing;
		internal bool isLogging;
		internal bool isInterruptible;
		internal object lockObject;
		internal StoreCertificate sessionCallback;
		internal object stateObject;
		internal string sendCommand;
		internal string expectPrefix;
		internal string responseText;
		internal string sendText;
		internal bool isCancelled;
		internal bool isReady;
		internal bool isEnabled;
		internal string errorText;
		internal string promptText;
		internal string inputText;
		internal System.Text.StringBuilder outputBuilder;
		internal bool isTimedOut;
		internal StreamAdapter logger;
		internal ConnectionOptions connectionOptions;
		internal bool isBlocking;
		internal bool isSilent;
		internal bool isSpawned;
		internal bool isLogged;
		internal string hostAddress;
		internal string proxyHost;
		internal bool isProxyEnabled;
		internal object contextObject;

		internal TimedSession(object syncObject) : base(syncObject)
		{
			listener = null;
			waitSlots = 0;
			startTimestamp = 0L;
			useAbsoluteTimeout = false;
			// Defaults to 1000, so timeout values are counted in seconds; the
			// TimeoutInMilliseconds setting switches the unit to 1.
			timeoutUnit = 1000;
			unitCount = 0;
			lastTimestamp = 0L;
			masterThread = null;
			threadStack = new BracketList();
			synchronizeEvents = false;
			options.isEnabled = true;
			guiAvailable = false;
			options.isSet = true;
			RecordFilePath = "";
			recordWriter = null;
			recorder = null;
			options.name = "";
			uiCulture = "";
			// The outer catch absorbs HttpOpsException from SetGuiAvailable itself, so
			// construction never fails on GUI detection.
			try
			{
				try
				{
					this.SetGuiAvailable(OptionalFieldsEncoder.CurrentSyncContext(280, 300) != null);
					// The return skips the fallback below once detection has succeeded.
					return;
				}
				catch (System.Exception)
				{
				}
				// Reached only when detection threw; the static default, which is true, is used
				// instead.
				this.SetGuiAvailable(defaultGuiAvailable);
			}
			catch (HttpOpsException)
			{
			}
		}

		/// <summary>
		/// Sets master thread option.
		/// </summary>
		protected internal void SetMasterThread(bool value)
		{
			this.options.isEnabled = value;
		}

		/// <summary>
		/// Returns master thread option.
		/// </summary>
		protected internal bool IsMasterThread()
		{
			bool result = options.isEnabled;
			return result;
		}

		/// <summary>
		/// Sets synchronize events flag.
		/// </summary>
		protected internal void SetSynchronizeEvents(bool value)
		{
			this.synchronizeEvents = value;
		}

		/// <summary>
		/// Returns synchronize events flag.
		/// </summary>
		protected internal bool IsSynchronizeEvents()
		{
			bool result = synchronizeEvents;
			return result;
		}

		/// <summary>
		/// Use calling thread as master thread if the option is set.
		/// </summary>
		internal void AttachCurrentThread()
		{
			if (options.isEnabled)
			{
				PushThread(NetworkHelpers.GetThread());
			}
		}

		/// <summary>
		/// Sets master thread, saving the previous one.
		/// </summary>
		internal void PushThread(Thread thread)
		{
			// Pushing the current master thread again is a no-op, so the stack does not grow on
			// repeated attaches from the same thread.
			if (masterThread != thread)
			{
				threadStack.AddItem(masterThread);
				masterThread = thread;
			}
		}

		/// <summary>
		/// Restore master thread to previous in a callstack.
		/// </summary>
		internal void PopThread()
		{
			if (threadStack.GetCount() > 0)
			{
				// LIFO restore: the last saved thread becomes master again, then its entry is
				// removed.
				masterThread = (Thread)threadStack.ElementAt(threadStack.GetCount() - 1);
				threadStack.RemoveAt(threadStack.GetCount() - 1);
			}
			else
			{
				// An empty stack clears the master thread rather than throwing.
				masterThread = null;
			}
		}

		/// <summary>
		/// Returns thread culture string.
		/// </summary>
		public new string ShouldUseManagedFallback()
		{
			string result = options.name;
			return result;
		}

		/// <summary>
		/// Sets thread culture string.
		/// </summary>
		public void SetThreadCulture(string culture)
		{
			this.options.name = culture;
		}

		/// <summary>
		/// Returns thread UI culture string.
		/// </summary>
		public string GetThreadUICulture()
		{
			string result = uiCulture;
			return result;
		}

		/// <summary>
		/// Sets thread UI culture string.
		/// </summary>
		public void SetThreadUICulture(string culture)
		{
			uiCulture = culture;
		}

		/// <summary>
		/// Sets or queries instance properties.
		/// </summary>
		protected internal override string ApplyConfigProperty(ParameterSet parameter)
		{
			string result = "";
			if (parameter.Matches("AbsoluteTimeout"))
			{
				if (parameter.IsQuery())
				{
					result = "" + IsAbsoluteTimeout();
				}
				else
				{
					this.SetUseAbsoluteTimeout(parameter.GetBool());
				}
			}
			else if (parameter.Matches("UseMasterThread"))
			{
				if (parameter.IsQuery())
				{
					result = "" + IsMasterThread();
				}
				else
				{
					SetMasterThread(parameter.GetBool());
				}
			}
			else if (parameter.Matches("SynchronizeEvents"))
			{
				if (parameter.IsQuery())
				{
					result = "" + IsSynchronizeEvents();
				}
				else
				{
					SetSynchronizeEvents(parameter.GetBool());
				}
			}
			else if (parameter.Matches("TimeoutInMilliseconds"))
			{
				if (parameter.IsQuery())
				{
					// Reports true only when the unit is 1 ms; setting false restores the unit of
					// 1000 ms.
					result = "" + (timeoutUnit == 1);
				}
				else
				{
					timeoutUnit = parameter.GetBool() ? 1 : 1000;
				}
			}
			else if (parameter.Matches("GuiAvailable"))
			{
				if (parameter.IsQuery())
				{
					result = "" + this.IsGuiAvailable();
				}
				else
				{
					this.SetGuiAvailable(parameter.GetBool());
				}
			}
			else if (parameter.Matches("RecordToFile"))
			{
				if (parameter.IsQuery())
				{
					result = GetEncodingName();
				}
				else
				{
					SetRecordFilePath(parameter.GetString());
				}
			}
			else if (parameter.Matches("RecordToString"))
			{
				if (parameter.IsQuery())
				{
					// Reports the recorded session as UTF-8 text, or an empty string while buffer
					// recording is off.
					result = recorder == null ? "" : CertificateCodec.DecodeUtf8(recorder.ToArray());
				}
				else if (CertificateCodec.EqualsIgnoreCase(parameter.GetValue(), "on"))
				{
					recorder = new ByteBuffer();
				}
				else
				{
					recorder = null;
				}
			}
			else if (parameter.Matches("UseCustomAWTEventQueue"))
			{
				if (parameter.IsQuery())
				{
					result = "" + IsCustomAwtQueue();
				}
				else
				{
					this.SetUseCustomAwtQueue(parameter.GetBool());
				}
			}
			else if (parameter.Matches("ThreadCulture"))
			{
				if (parameter.IsQuery())
				{
					result = ShouldUseManagedFallback();
				}
				else
				{
					SetThreadCulture(parameter.GetString());
				}
			}
			else if (parameter.Matches("ThreadUICulture"))
			{
				if (parameter.IsQuery())
				{
					result = this.GetThreadUICulture();
				}
				else
				{
					SetThreadUICulture(parameter.GetString());
				}
			}
			else
			{
				result = base.ApplyConfigProperty(parameter);
			}
			return result;
		}

		/// <summary>
		/// Sets absolute timeout flag.
		/// </summary>
		public virtual void SetUseAbsoluteTimeout(bool value)
		{
			this.useAbsoluteTimeout = value;
		}

		/// <summary>
		/// Returns absolute timeout flag.
		/// </summary>
		public virtual bool IsAbsoluteTimeout()
		{
			bool result = useAbsoluteTimeout;
			return result;
		}

		/// <summary>
		/// Sets path of the file to record to.
		/// </summary>
		public void SetRecordFilePath(string path)
		{
			RecordFilePath = path;
		}

		/// <summary>
		/// Returns path of the file to record to.
		/// </summary>
		public new string GetEncodingName()
		{
			string result = RecordFilePath;
			return result;
		}

		/// <summary>
		/// Sets timeout.
		/// </summary>
		public virtual void SetWaitSlots(int value)
		{
			lock (syncRoot)
			{
				waitSlots = value;
				NetworkHelpers.EnsureNotNull(syncRoot);
			}
		}

		/// <summary>
		/// Returns timeout.
		/// </summary>
		public new int GetCodePageFlag()
		{
			int result = waitSlots;
			return result;
		}

		/// <summary>
		/// Returns custom event queue option.
		/// </summary>
		public bool IsCustomAwtQueue()
		{
			bool result = options.isSet;
			return result;
		}

		/// <summary>
		/// Sets custom event queue option.
		/// </summary>
		public void SetUseCustomAwtQueue(bool value)
		{
			this.options.isSet = value;
		}

		/// <summary>
		/// Prepares the instance for a new operation.
		/// </summary>
		internal void Finish()
		{
			lock (syncRoot)
			{
				if (synchronizeEvents)
				{
					AttachCurrentThread();
				}
				StartTimer();
				lastError = null;
			}
		}

		/// <summary>
		/// Resets both timers.
		/// </summary>
		internal virtual void StartTimer()
		{
			ThrowPendingErrors();
			// Zero marks "no operation timeout", and WaitRemaining then treats the wait as
			// unbounded.
			startTimestamp = waitSlots == 0 ? 0L : DateTimeUtility.GetUnixTimeMilliseconds();
		}

		/// <summary>
		/// Resets the inactivity timer.
		/// </summary>
		internal new virtual void ThrowPendingErrors()
		{
			lastTimestamp = unitCount == 0 ? 0L : DateTimeUtility.GetUnixTimeMilliseconds();
		}

		/// <summary>
		/// Interrupts the pending operation.
		/// </summary>
		public virtual void Interrupt()
		{
			this.IsWindowsPlatform();
		}

		/// <summary>
		/// Saves an interruption error and wakes waiting threads.
		/// </summary>
		internal new virtual void IsWindowsPlatform()
		{
			lock (syncRoot)
			{
				RecordException(new HttpOpsException(301, "Interrupted."));
				NetworkHelpers.EnsureNotNull(syncRoot);
			}
		}

		/// <summary>
		/// Returns the current web request context, if any.
		/// </summary>
		private object GetHttpContext()
		{
			Version version = Environment.Version;
			string typeName = string.Concat(new object[] { "System.Web.HttpContext, System.Web, Version=", version.Major, ".", version.Minor, ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" });
			Type type = Type.GetType(typeName);
			if (type != null)
			{
				PropertyInfo property = type.GetProperty("Current");
				if (property != null)
				{
					return property.GetValue(null, null);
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

		public override void ReleaseResources(bool disposing)
		{
			if (disposing && !isDisposed)
			{
				this.IsWindowsPlatform();
			}
		}

		/// <summary>
		/// If true, allows operations causing use of GUI, unless running in a web request.
		/// </summary>
		public override void SetGuiAvailable(bool available)
		{
			lock (syncRoot)
			{
				guiAvailable = available;
				if (available)
				{
					// Even when requested, the GUI stays unavailable while a web request context
					// exists.
					guiAvailable = TryGetHttpContext() == null;
				}
			}
		}

		public override bool IsGuiAvailable()
		{
			bool result = guiAvailable;
			return result;
		}

		/// <summary>
		/// Resets the inactivity timer and, unless the timeout is absolute, the operation timer.
		/// </summary>
		public virtual void UpdateTimeout(int count)
		{
			ThrowPendingErrors();
			// With an absolute timeout, activity does not extend the operation deadline.
			if (!useAbsoluteTimeout && startTimestamp != 0L)
			{
				StartTimer();
			}
		}

		/// <summary>
		/// Waits for the remaining time of the operation.
		/// </summary>
		internal void WaitRemaining()
		{
			// Deadline = start + slots * unit. Example: start 10000, 5 slots, unit 1000 gives
			// 15000; at time 14990, 10 ms remain. With no timer, a fixed 100 ms is used.
			int remaining = startTimestamp == 0L ? 100 : (int)(startTimestamp + waitSlots * timeoutUnit - DateTimeUtility.GetUnixTimeMilliseconds());
			this.WaitForTimeout(remaining);
		}

		/// <summary>
		/// Waits a short interval, throwing on timeout or pending error.
		/// </summary>
		internal virtual void WaitForTimeout(int remaining)
		{
			lock (syncRoot)
			{
				if (remaining < 0)
				{
					// A negative remainder means the deadline has passed; zero still checks errors
					// once without waiting.
					throw new HttpOpsException(201, "Timeout.");
				}
				// Saved errors are raised both before and after the wait, so an interruption
				// during the wait surfaces at once.
				base.ThrowPendingErrors();
				if (guiAvailable && FeedbackEncryptor.IsEnvironmentReady('ˑ', 729))
				{
					RegistryReader.PumpMessages('ȡ', 'ɧ');
				}
				if (remaining > 0)
				{
					// Each wait lasts at most 20 ms, so callers loop and re-check errors and GUI
					// messages often.
					NetworkHelpers.EnsureNotNullWithCode(syncRoot, remaining > 20 ? 20 : remaining);
				}
				base.ThrowPendingErrors();
			}
		}

		/// <summary>
		/// Opens the record file and resets the record buffer.
		/// </summary>
		internal void StartRecording()
		{
			// Any file that is already open is closed first, so only one writer is ever held.
			StopRecording();
			if (RecordFilePath.Length > 0)
			{
				try
				{
					// The file is opened with FileShare.ReadWrite so other readers can follow the
					// recording while it is written.
					recordWriter = new FileWriteStream(RecordFilePath, true, FileShare.ReadWrite);
				}
				catch (IOException)
				{
					throw new HttpOpsException(303, "Error opening file to record.");
				}
			}
			if (recorder != null)
			{
				recorder.Reset();
			}
		}

		/// <summary>
		/// Closes the record file.
		/// </summary>
		internal void StopRecording()
		{
			if (recordWriter != null)
			{
				try
				{
					try
					{
						// Close errors are ignored, and the writer is dropped in any case so
						// recording stops.
						recordWriter.CloseStream();
					}
					catch (IOException)
					{
					}
				}
				finally
				{
					recordWriter = null;
				}
			}
		}

		/// <summary>
		/// Writes bytes to the record file and buffer.
		/// </summary>
		internal void WriteRecordedBytes(byte[] data)
		{
			if (recordWriter != null)
			{
				try
				{
					recordWriter.WriteBytes(data);
				}
				catch (IOException)
				{
					throw new HttpOpsException(304, "Error writing recorded data to file.");
				}
			}
			if (recorder != null)
			{
				recorder.AppendAll(data);
			}
		}

		/// <summary>
		/// Records transferred data.
		/// </summary>
		internal void SendBytes(int direction, byte[] data, int offset, int count)
		{
			WriteSendCommand(direction, data, offset, count, "");
		}

		/// <summary>
		/// Records transferred data as an expect or send command.
		/// </summary>
		internal void WriteSendCommand(int direction, byte[] data, int offset, int count, string suffix)
		{
			// Nothing is written when no recording target is set or when there is neither data nor
			// a suffix.
			if ((recordWriter != null || recorder != null) && (count > 0 || suffix.Length > 0))
			{
				switch (direction)
				{
					// Direction 0 writes incoming data as an expect line, 1 writes outgoing data
					// as a send line, and any other value is ignored.
					case 0:
						WriteRecordedBytes(CertificateCodec.EncodeUtf8("\r\nexpect -exact \""));
						WriteEscapedBytes(CertificateCodec.Slice(data, offset, count));
						WriteEscapedBytes(CertificateCodec.EncodeAsciiOrLatin1(suffix));
						WriteRecordedBytes(CertificateCodec.EncodeUtf8("\"\r\n"));
						break;
					case 1:
						WriteRecordedBytes(CertificateCodec.EncodeUtf8("\r\nsend -nonewline \""));
						WriteEscapedBytes(CertificateCodec.Slice(data, offset, count));
						WriteEscapedBytes(CertificateCodec.EncodeAsciiOrLatin1(suffix));
						WriteRecordedBytes(CertificateCodec.EncodeUtf8("\"\r\n"));
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Writes data in expect-recognizable format.
		/// </summary>
		internal void WriteEscapedBytes(byte[] data)
		{
			byte[] single = new byte[1];
			for (int i = 0; i < data.Length; i++)
			{
				bool isPrintable = false;
				char c = (char)data[i];
				switch (c)
				{
					case '\n':
					case '\r':
					{
						isPrintable = true;
						break;
					}
				}
				// Printable range is space through 'z'; bytes above 'z', such as '{', '|', '}' and
				// '~', are written as octal.
				if (c >= ' ' && c <= 'z')
				{
					isPrintable = true;
				}
				if (!isPrintable)
				{
					int ch = data[i];
					// Three octal digits, e.g. byte 0x1B (27) becomes "\033" and byte 255 becomes
					// "\377".
					WriteRecordedBytes(CertificateCodec.EncodeUtf8(string.Concat(new object[] { "\\", (ch >> 6) & 7, (ch >> 3) & 7, ch & 7 })));
				}
				else
				{
					// These characters have special meaning in Tcl quoted strings, so they get a
					// backslash prefix; '{', '}' never get here because they are above 'z'.
					if (c == '\\' || c == '$' || c == '"' || c == '{' || c == '}' || c == '[' || c == ']')
					{
						WriteRecordedBytes(CertificateCodec.EncodeUtf8("\\"));
					}
					single[0] = data[i];
					WriteRecordedBytes(single);
				}
			}
		}

		static TimedSession()
		{
			defaultGuiAvailable = true;
			ModeNames = new string[] { "CLIENT", "SERVER", "INFO" };
		}
	}
}
