using System;
using System.Reflection;
using System.Threading;
using System.Runtime.ConstrainedExecution;
namespace QuadeRix
{
	/// <summary>Session that adds timeouts, master thread handling, blocking waits
	/// and recording of exchanged data to an expect-style script file.
	/// </summary>
	internal class ExpectSession : SessionBase
	{
		internal const int ModeClient = 0;

		internal const int ModeServer = 1;

		internal const int ModeInfo = 2;

		private static bool defaultGuiAvailable;
		internal static string[] ModeNames;

		protected internal TimeoutHandle timeoutTimer;
		protected internal int timeoutSeconds;
		protected internal long startTicks;
		protected internal bool absoluteTimeout;
		protected internal int timeoutMilliseconds;
		protected internal System.Threading.Thread masterThread;
		protected internal bool synchronizeEvents;

		private string recordFileName;
		private FileWriteStream recordStream;
		private string threadCulture;
		private FormDataPart.SavedState settings;

		internal int readOffset2;
		internal int writeOffset;
		internal bool guiAvailable;
		internal int bufferLength;
		internal bool recordToFile;
		internal byte[] receiveBuffer;
		internal StreamWrapper transport;
		internal int matchIndex;
		internal byte[] sendBuffer;
		internal string pattern;
		internal string response;
		internal byte[] d;
		internal bool n;
		internal bool g;
		internal bool a;
		internal bool p;
		internal bool e;
		internal bool O;
		internal bool w;
		internal bool i;
		internal bool v;
		internal bool E;
		internal byte[] K;
		internal MimeMessage x;
		internal RnifMessage U;
		internal TextBuffer2 q;
		internal TextBuffer2 D;

		static ExpectSession()
		{
			defaultGuiAvailable = true;
			ModeNames = new string[] { "CLIENT", "SERVER", "INFO" };
		}

		internal ExpectSession(object syncTarget) : base(syncTarget)
		{
			settings = new FormDataPart.SavedState();
			timeoutTimer = null;
			timeoutSeconds = 0;
			startTicks = 0L;
			absoluteTimeout = false;
			timeoutMilliseconds = 1000;
			masterThread = null;
			settings.attachments = new ElementList();
			synchronizeEvents = false;
			settings.isEmpty = true;
			settings.isPlain = false;
			settings.isHtml = true;
			// An empty record file name means nothing is recorded. See StartRecording.
			recordFileName = "";
			recordStream = null;
			threadCulture = "";
			settings.label = "";
			// The outer catch ignores a ConnectionException from SetMasterThread so that
			// construction still completes.
			try
			{
				try
				{
					// The GUI flag is true when a sync context is found. If the lookup throws, the
					// static default is used.
					SetMasterThread(MelmeTro.includes.oftpPortSettingsForm_rst.FindSyncContext(990, 1001) != null);
				}
				catch (System.Exception)
				{
					SetMasterThread(defaultGuiAvailable);
				}
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>Sets whether the master thread is used.</summary>
		protected internal void SetPrintEnabled(bool value)
		{
			settings.isEmpty = value;
		}

		/// <summary>Returns whether the master thread is used.</summary>
		protected internal new bool GetSignatureAlgorithm()
		{
			bool @out = settings.isEmpty;
			return @out;
		}

		/// <summary>Sets whether events are synchronized.</summary>
		protected internal void SetAutoJapanese(bool value)
		{
			synchronizeEvents = value;
		}

		/// <summary>Returns whether events are synchronized.</summary>
		protected internal bool GetSigningCertificate2()
		{
			bool @out = synchronizeEvents;
			return @out;
		}

		/// <summary>Makes the current worker thread the master thread if the master thread is used.</summary>
		internal void GetAttachments()
		{
			if (settings.isEmpty)
			{
				PushMasterThread(NetworkHelper.CreateWorkerThread());
			}
		}

		internal System.Threading.Thread HasValidHeader()
		{
			System.Threading.Thread @out = masterThread;
			return @out;
		}

		/// <summary>Sets the master thread, keeping the previous one to be restored later.</summary>
		internal void PushMasterThread(System.Threading.Thread thread)
		{
			// The old master thread is pushed only when it changes, so ThrowPendingErrors pops
			// back to the right one. A null previous thread is pushed too.
			if ((object)masterThread != (object)thread)
			{
				settings.attachments.AddItem(masterThread);
				masterThread = thread;
			}
		}

		/// <summary>Restores the previous master thread.</summary>
		internal new void ThrowPendingErrors()
		{
			// When the stack is empty, the master thread is cleared.
			if (settings.attachments.GetCount() > 0)
			{
				masterThread = (System.Threading.Thread)settings.attachments.GetAt(settings.attachments.GetCount() - 1);
				settings.attachments.RemoveAtIndex(settings.attachments.GetCount() - 1);
			}
			else
			{
				masterThread = null;
			}
		}

		/// <summary>Gets the thread culture.</summary>
		public new string GetTimeoutValue()
		{
			string @out = threadCulture;
			return @out;
		}

		/// <summary>Sets the thread culture.</summary>
		public void WriteString(string value)
		{
			threadCulture = value;
		}

		/// <summary>Gets the thread UI culture.</summary>
		public string GetEncryptionType()
		{
			string @out = settings.label;
			return @out;
		}

		/// <summary>Sets the thread UI culture.</summary>
		public void EnsureParentDirectory(string value)
		{
			settings.label = value;
		}

		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			if (option.Is("AbsoluteTimeout"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsDeliveryMode(), 553, 548);
				}

				SetColumnStrIncluded(option.AsBool());
			}
			else if (option.Is("UseMasterThread"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetSignatureAlgorithm(), 737, 748);
				}

				SetPrintEnabled(option.AsBool());
			}
			else if (option.Is("SynchronizeEvents"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetSigningCertificate2(), 886, 891);
				}

				SetAutoJapanese(option.AsBool());
			}
			else if (option.Is("TimeoutInMilliseconds"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)(timeoutMilliseconds == 1), 693, 696);
				}

				// timeoutMilliseconds is the multiplier applied to timeoutSeconds. 1 means the
				// value is read as milliseconds, 1000 as seconds.
				timeoutMilliseconds = option.AsBool() ? 1 : 1000;
			}
			else if (option.Is("GuiAvailable"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsMasterThread(), 683, 678);
				}

				SetMasterThread(option.AsBool());
			}
			else if (option.Is("RecordToFile"))
			{
				if (option.IsValueRequest())
				{
					return GetHashAlgorithm();
				}

				SetResponseText(option.AsRawText());
			}
			else if (option.Is("UseCustomAWTEventQueue"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)UseCustomEventQueue(), 799, 786);
				}

				SetCloseStream(option.AsBool());
			}
			else if (option.Is("ThreadCulture"))
			{
				if (option.IsValueRequest())
				{
					return GetTimeoutValue();
				}

				WriteString(option.AsRawText());
			}
			else if (option.Is("ThreadUICulture"))
			{
				if (option.IsValueRequest())
				{
					return GetEncryptionType();
				}

				EnsureParentDirectory(option.AsRawText());
			}
			else
			{
				// Names not handled here fall through to the base settings.
				return base.ApplyConfigProperty(option);
			}

			return "";
		}

		/// <summary>Sets whether the timeout is absolute.</summary>
		public virtual void SetColumnStrIncluded(bool value)
		{
			absoluteTimeout = value;
		}

		/// <summary>Returns whether the timeout is absolute.</summary>
		public virtual bool IsDeliveryMode()
		{
			bool @out = absoluteTimeout;
			return @out;
		}

		/// <summary>Sets the name of the file to record to.</summary>
		public void SetResponseText(string value)
		{
			recordFileName = value;
		}

		/// <summary>Gets the name of the file to record to.</summary>
		public string GetHashAlgorithm()
		{
			string @out = recordFileName;
			return @out;
		}

		/// <summary>Sets the timeout and wakes up waiting threads.</summary>
		public virtual void SetTimeout(int value)
		{
			object lockTarget;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = syncObject, '˭', 708);
			try
			{
				timeoutSeconds = value;
				// Waiting threads are woken so that they pick up the new timeout at once.
				NetworkHelper.ReleaseObject(syncObject);
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockTarget, '#', 36);
			}
		}

		public int GetTimeoutSeconds()
		{
			int @out = timeoutSeconds;
			return @out;
		}

		public bool UseCustomEventQueue()
		{
			bool @out = settings.isHtml;
			return @out;
		}

		public void SetCloseStream(bool value)
		{
			settings.isHtml = value;
		}

		/// <summary>Prepares a new operation: sets the master thread if events are synchronized,
		/// restarts the timeout and clears the stored error.</summary>
		internal void CloseSession()
		{
			object lockTarget;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = syncObject, 'ĺ', 275);
			try
			{
				if (synchronizeEvents)
				{
					GetAttachments();
				}

				UpdateTimestamp();
				// Clears only lastError. A pendingError stays in place.
				lastError = null;
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockTarget, 'ː', 727);
			}
		}

		/// <summary>Records the start time of the timeout, or 0 if there is no timeout.</summary>
		internal virtual void UpdateTimestamp()
		{
			// 0 is the marker for no timeout. WaitRemaining and CheckTimeout rely on it.
			startTicks = timeoutSeconds == 0 ? 0L : UtilityHelpers.CurrentUnixMillis();
		}

		/// <summary>Aborts a blocking operation.</summary>
		public virtual void Abort()
		{
			AbortInternal();
		}

		/// <summary>Stores an "Interrupted." error with code 301 and wakes up waiting threads.</summary>
		internal virtual void AbortInternal()
		{
			object lockTarget;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = syncObject, 'ȴ', 541);
			try
			{
				SetError(new ConnectionException(CodeInterrupted, "Interrupted."));
				// Waiting threads are woken so they see the Interrupted error on their next check.
				NetworkHelper.ReleaseObject(syncObject);
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockTarget, 'Ō', 331);
			}
		}

		/// <summary>Gets the current HttpContext of System.Web, or null.</summary>
		private object GetHttpContext()
		{
			object version = CmsDecryptor2.GetEnvironmentVersion(103, '?');
			object[] parts = new object[5];
			// The System.Web type name is built from the running framework's major and minor
			// version.
			parts[0] = "System.Web.HttpContext, System.Web, Version=";
			parts[1] = FieldInfoEncoder.N<System.Version>((System.Version)version, 187, 253);
			parts[2] = ".";
			parts[3] = FindFunction.b<System.Version>(version as System.Version, 'Ϛ', 'δ');
			parts[4] = ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
			string typeName = (object)MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 25, 'Z') as string;
			System.Type contextType = (object)XmlDecryptionHandler.ResolveType<string>(typeName, 149, 233) as System.Type;
			if (contextType != null)
			{
				System.Reflection.PropertyInfo current = (object)XmlOutputWriter.FindProperty<string, System.Type>(contextType, "Current", 734, 'ʅ') as System.Reflection.PropertyInfo;
				if (current != null)
				{
					return current.GetValue(null, null);
				}
			}

			return null;
		}

		/// <summary>Gets the current HttpContext, or null if there is none or it cannot be read.</summary>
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

		/// <param name="disposing">Indicates whether the object has not been disposed yet.</param>
		public override void DisposeManaged(bool disposing)
		{
			// Aborts only on the first dispose, so threads blocked in a wait are released.
			if (disposing && !isDisposed)
			{
				AbortInternal();
			}
		}

		/// <summary>Sets whether a GUI is available; it is not when running inside a web request.</summary>
		public override void SetMasterThread(bool value)
		{
			object lockTarget;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = syncObject, 'ͅ', 876);
			try
			{
				settings.isPlain = value;
				if (value)
				{
					// Inside a web request the GUI is treated as unavailable even when true is
					// requested.
					settings.isPlain = TryGetHttpContext() == null;
				}
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockTarget, 'ƫ', 428);
			}
		}

		public override bool IsMasterThread()
		{
			bool @out = settings.isPlain;
			return @out;
		}

		/// <summary>Restarts the timeout unless it is absolute or there is none.</summary>
		public virtual void CheckTimeout(int value)
		{
			// With a relative timeout, each call restarts the clock. With an absolute timeout, or
			// with no timeout running, it does nothing.
			if (!absoluteTimeout && startTicks != 0L)
			{
				UpdateTimestamp();
			}
		}

		/// <summary>Waits 50ms.</summary>
		public void WaitShort()
		{
			WaitForMilliseconds(50);
		}

		/// <summary>Waits for the rest of the timeout, or 100ms if there is none.</summary>
		internal void WaitRemaining()
		{
			// For example, start 10000, timeoutSeconds 5 and multiplier 1000 at time 14000 give
			// 1000 ms. A negative result means the deadline has passed, and WaitForMilliseconds
			// throws Timeout.
			int remaining = startTicks == 0L ? 100 : (int)(startTicks + timeoutSeconds * timeoutMilliseconds - UtilityHelpers.CurrentUnixMillis());
			WaitForMilliseconds(remaining);
		}

		/// <summary>Waits up to 20ms at a time, throwing stored errors before and after.</summary>
		internal virtual void WaitForMilliseconds(int milliseconds)
		{
			object lockTarget;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = syncObject, 'Ǯ', 455);
			try
			{
				// A negative value means the deadline has been missed, so this throws code 201.
				if (milliseconds < 0)
				{
					throw new ConnectionException(CodeTimeout, "Timeout.");
				}

				// base.ThrowPendingErrors is called on purpose here, since the version in this
				// class pops the master thread instead.
				base.ThrowPendingErrors();

				// Events are pumped only when a GUI is available and the check returns true.
				if (settings.isPlain && TbsEncoder.IsMessageLoop(136, 155))
				{
					ConnectionForwarder.PumpEvents(1011, 973);
				}

				if (milliseconds > 0)
				{
					// A single wait lasts at most 20 ms, so callers poll. 0 skips the wait but
					// still checks for errors.
					NetworkHelper.ReleaseObjectTimed(syncObject, milliseconds > 20 ? 20 : milliseconds);
				}

				// Checked again so that an abort raised during the wait is thrown right away.
				base.ThrowPendingErrors();
			}
			finally
			{
				System.Threading.Monitor.Exit(lockTarget);
			}
		}

		/// <summary>Opens the record file, if one is set.</summary>
		internal void StartRecording()
		{
			// Any earlier record stream is flushed, closed and dropped first, so only one is ever active.
			StopRecording();

			if (EncodeStream.GetStringLength<string>(recordFileName, 654, 697) > 0)
			{
				try
				{
					// The file is opened with the true flag, which FileWriteStream receives as its
					// second argument.
					recordStream = new FileWriteStream(recordFileName, true);
				}
				catch (System.IO.IOException)
				{
					throw new ConnectionException(CodeRecordError, "Error opening file to record.");
				}
			}
		}

		internal void StopRecording()
		{
			if (recordStream != null)
			{
				try
				{
					try
					{
						recordStream.Flush();
						recordStream.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				finally
				{
					// The reference is dropped even when the flush or close fails. Flush and
					// close errors are ignored.
					recordStream = null;
				}
			}
		}

		internal void RecordData(int kind, byte[] data)
		{
			RecordData(kind, data, 0, data.Length);
		}

		internal void RecordData(int kind, byte[] data, int offset, int count)
		{
			RecordCommand(kind, data, offset, count, "");
		}

		/// <summary>Writes an expect (kind 0) or send (kind 1) command with the data to the record file.</summary>
		internal void RecordCommand(int kind, byte[] data, int offset, int count, string text)
		{
			// Nothing is written when recording is off or when there is neither data nor text.
			if (recordStream == null || (count <= 0 && EncodeStream.GetStringLength<string>(text, 500, 451) <= 0))
			{
				return;
			}

			try
			{
				// Kinds other than 0 and 1 write nothing.
				switch (kind)
				{
					case 0:
						recordStream.Write(EncodingHelper.EncodeDefault("\r\nexpect -exact \""));
						SendRaw(EncodingHelper.SliceBytes(data, offset, count));
						SendRaw(EncodingHelper.EncodePlatformText(text));
						recordStream.Write(EncodingHelper.EncodeDefault("\"\r\n"));
						break;
					case 1:
						recordStream.Write(EncodingHelper.EncodeDefault("\r\nsend -nonewline \""));
						SendRaw(EncodingHelper.SliceBytes(data, offset, count));
						SendRaw(EncodingHelper.EncodePlatformText(text));
						recordStream.Write(EncodingHelper.EncodeDefault("\"\r\n"));
						break;
				}
			}
			catch (System.IO.IOException)
			{
				throw new ConnectionException(CodeWriteError, "Error writing recorded data to file.");
			}
		}

		/// <summary>Writes the bytes to the record file, escaping special characters
		/// and writing unprintable bytes as octal escapes.</summary>
		internal void SendRaw(byte[] data)
		{
			try
			{
				for (int index = 0; index < data.Length; index++)
				{
					char value = (char)data[index];
					// Printable means CR, LF or the range from space to 'z'. This leaves out '{',
					// '|', '}', '~' and bytes above 127, which are written as escapes.
					bool printable = value == '\n' || value == '\r' || (value >= ' ' && value <= 'z');

					if (!printable)
					{
						int code = data[index];
						// A three-digit octal escape. For example, byte 200 becomes "\310" (3, 1,
						// 0).
						object[] parts = new object[] { "\\", code >> 6 & 7, code >> 3 & 7, code & 7 };
						string escaped = (object)MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 946, 'ϱ') as string;
						recordStream.Write(EncodingHelper.EncodeDefault(escaped));
					}
					else
					{
						// These characters are special inside a quoted script string, so a
						// backslash is written before each one.
						if (value == '\\' || value == '$' || value == '"' || value == '{' || value == '}' || value == '[' || value == ']')
						{
							recordStream.Write(EncodingHelper.EncodeDefault("\\"));
						}

						recordStream.Write(value);
					}
				}
			}
			catch (System.IO.IOException)
			{
				throw new ConnectionException(CodeWriteError, "Error writing recorded data to file.");
			}
		}

	}
}
