/*
 * Holds the timing, thread and recording state of an expect-style session on top of
 * CryptoProviderBase. Waits go through WaitFor, which checks for stored errors before and after
 * each pause. The deadline is StartTime plus Attempts times TimeoutMs, and ThrowPendingErrors
 * restarts it. Settings are read or changed by key in ConfigureFromQuery. When a record file is
 * open, data can be logged as expect and send lines with special bytes escaped.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace shared30l
{
	internal class ExpectSession : CryptoProviderBase
	{
		internal const int ResultOk          = 0;
		internal const int ResultFailure     = 1;
		internal const int ResultInterrupted = 2;

		protected internal SessionHelpers Codec = null;
		protected internal int Attempts = 0;
		protected internal long StartTime = 0;
		protected internal bool AbsoluteTimeout = false;
		protected internal int TimeoutMs = 1000;
		protected internal Thread MasterThread = null;
		/// <summary>
		/// Holds earlier master threads; PopMasterThread restores the last one, or null when the
		/// list is empty.
		/// </summary>
		private StringList _masterThreads = new StringList();
		protected internal bool SynchronizeEvents = false;
		private bool _useMasterThread = true;
		private bool _guiAvailable = false;
		private bool _useCustomEventQueue = true;
		private string _recordFile = emptyString;
		private PsFile _recordFileHandle = null;

		/// <summary>
		/// Sets the GUI flag from globalDll and ignores a ServiceException thrown while doing so.
		/// </summary>
		internal ExpectSession(object obj) : base(obj)
		{
			try {
				ReleaseCore(globalDll);
			}
			catch(ServiceException) {
			}
		}

		protected internal void SetUseMasterThread(bool b) {
			_useMasterThread = b;
		}
		protected internal bool GetUseMasterThread() {
			return _useMasterThread;
		}
		protected internal void SetSynchronizeEvents(bool b) {
			SynchronizeEvents = b;
		}
		protected internal bool GetSynchronizeEvents() {
			return SynchronizeEvents;
		}
		internal void AttachCurrentThread() {
			if (_useMasterThread) {
				SetMasterThread(NetworkHelper.CurrentThread());
			}
		}
		internal Thread GetMasterThread() {
			return MasterThread;
		}
		internal void SetMasterThread(Thread t) {
			if (MasterThread != t) {
				// Runs only when the thread changes, so setting the same thread again leaves the
				// list alone.
				_masterThreads.Remove(MasterThread);

				MasterThread = t;
			}
		}
		internal void PopMasterThread() {
			if (_masterThreads.Count() > 0) {
				MasterThread = (Thread)_masterThreads.Get(_masterThreads.Count() - 1);
				_masterThreads.RemoveAt(_masterThreads.Count() - 1);
			}
			else {
				MasterThread = null;
			}
		}

		protected internal override string ConfigureFromQuery(KeyValueSetting setting) {
			if (setting.MatchesKey("AbsoluteTimeout")) {
				// A bare key is a query and returns the current value as a string; a key with a
				// value sets it and the method returns emptyString.
				if (setting.IsKeyOnly()) {
					return ODataQueryWriter.ConcatValues(emptyString, GetAbsoluteTimeout(), 412, 388);
				}
				SetAbsoluteTimeout(setting.ParseBool());
			}
			else if (setting.MatchesKey("UseMasterThread")) {
				if (setting.IsKeyOnly()) {
					return ODataQueryWriter.ConcatValues(emptyString, GetUseMasterThread(), 100, 124);
				}
				SetUseMasterThread(setting.ParseBool());
			}
			else if (setting.MatchesKey("SynchronizeEvents")) {
				if (setting.IsKeyOnly()) {
					return ODataQueryWriter.ConcatValues(emptyString, GetSynchronizeEvents(), 294, 318);
				}
				SetSynchronizeEvents(setting.ParseBool());
			}
			else if (setting.MatchesKey("TimeoutInMilliseconds")) {
				if (setting.IsKeyOnly()) {
					// A true value sets TimeoutMs to 1 and false sets it to 1000, so the query
					// reports whether TimeoutMs is 1.
					return ODataQueryWriter.ConcatValues(emptyString, TimeoutMs == 1, 788, 780);
				}
				TimeoutMs = setting.ParseBool() ? 1 : 1000;
			}
			else if (setting.MatchesKey("GuiAvailable")) {
				if (setting.IsKeyOnly()) {
					return ODataQueryWriter.ConcatValues(emptyString, GetCharset(), 278, 270);
				}
				ReleaseCore(setting.ParseBool());
			}
			else if (setting.MatchesKey("RecordToFile")) {
				if (setting.IsKeyOnly()) {
					// Returns the stored name only; the file is opened later by StartRecording.
					return GetRecordFile();
				}
				SetRecordFile(setting.GetRawValue());
			}
			else if (setting.MatchesKey("UseCustomAWTEventQueue")) {
				if (setting.IsKeyOnly()) {
					return ODataQueryWriter.ConcatValues("", GetUseCustomEventQueue(), 515, 539);
				}
				SetUseCustomEventQueue(setting.ParseBool());
			}
			else {
				// Keys not handled here go to the base class.
				return base.ConfigureFromQuery(setting);
			}
			return emptyString;
		}
		public virtual void SetAbsoluteTimeout(bool b) {
			AbsoluteTimeout = b;
		}
		public virtual bool GetAbsoluteTimeout() {
			return AbsoluteTimeout;
		}
		public void SetRecordFile(String fname) {
			_recordFile = fname;
		}
		public String GetRecordFile() {
			return _recordFile;
		}

		public virtual void SetAttempts(int i) {
			// Attempts is changed under syncObject, the same lock that WaitFor and Finish use.
			lock(syncObject) {
				Attempts = i;
				NetworkHelper.DisposeObject(syncObject);
			}
		}
		public int IsMonoRuntime() {
			return Attempts;
		}
		public bool GetUseCustomEventQueue() {
			return _useCustomEventQueue;
		}
		public void SetUseCustomEventQueue(bool b) {
			_useCustomEventQueue = b;
		}

		/// <summary>
		/// With SynchronizeEvents on, the calling thread becomes master if master threads are in
		/// use. Then the timer restarts and lastError is cleared, all under the lock.
		/// </summary>
		internal void Finish() {
			lock(syncObject) {
				if (SynchronizeEvents) {
					AttachCurrentThread();
				}
				ThrowPendingErrors();
				lastError = null;
			}
		}

		internal virtual void ThrowPendingErrors()
		{
			// With Attempts at 0, StartTime stays 0, so WaitRemaining falls back to 100 ms and
			// CheckTimeout does nothing.
			StartTime = (Attempts == 0) ? 0 : BufferCopier.getCurrentTimeMs();
		}

		public virtual void Interrupt()
		{
			RaiseInterrupt();
		}

		internal virtual void RaiseInterrupt()
		{
			lock(syncObject) {
				// Stores the error instead of throwing it; a later WaitFor raises it through
				// base.ThrowPendingErrors.
				SetLastError(new ServiceException(ErrorBadHandle, "Interrupted."));
				NetworkHelper.DisposeObject(syncObject);
			}
		}

		/// <summary>
		/// Builds the name of System.Web.HttpContext from the runtime's major and minor version. It
		/// finds that type and reads its static Current property, returning null when the type or
		/// property is not found.
		/// </summary>
		private Object getNetHttpContext()
		{
			Version version = DsaKeySpec.GetRuntimeVersion(840, 812);
			object[] parts = new object[5];
			parts[0] = "System.Web.HttpContext, System.Web, Version=";
			parts[1] = EventBridge.GetMajorVersion(version, 105, 107);
			parts[2] = ".";
			parts[3] = LocalAddressHelper.GetMinorVersion(version, 602, 531);
			parts[4] = ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
			string typeName = ObjectConcatenator.ConcatObjects(parts, 453, 435);
			Type contextType = DsaPrivateParams.FindType(typeName, 869, 844);
			if (contextType != null) {
				PropertyInfo current = StreamHelpers.FindProperty(contextType, "Current", 886, 887);
				if (current != null) {
					return current.GetValue(null, null);
				}
			}
			return null;
		}

		private Object get_Net_HttpContext()
		{
			try {
				return getNetHttpContext();
			}
			catch {
				return null;
			}
		}

		public override void DisposeCore(bool disposing)
		{
			// Disposing records an interrupt, so a waiting caller sees an error.
			if (disposing && !disposed) {
				RaiseInterrupt();
			}
		}

		public override void ReleaseCore(bool b)
		{
			lock (syncObject) {
				_guiAvailable = b;

				if (b) {
					// With true, the flag stays set only when no current HTTP context is found.
					_guiAvailable = get_Net_HttpContext() == null;
				}
			}
		}

		public bool GetCharset()
		{
			return _guiAvailable;
		}

		public virtual void CheckTimeout(int n)
		{
			// With a relative timeout, each check restarts the deadline; with AbsoluteTimeout on,
			// StartTime is left as it is.
			if (!AbsoluteTimeout && StartTime != 0) {
				ThrowPendingErrors();
			}
		}

		public void GetCodePageMode()
		{
			WaitFor(50);
		}

		internal void WaitRemaining()
		{
			// Example: StartTime 10000, Attempts 3, TimeoutMs 1000 and now 12500 give 500 ms. If
			// now is past 13000 the result is negative and WaitFor throws.
			int waitTime = ((StartTime == 0) ? (100) :
							(int)(StartTime + Attempts*TimeoutMs - BufferCopier.getCurrentTimeMs()));
			WaitFor(waitTime);
		}

		internal virtual void WaitFor(int timeout_in_milliseconds)
		{
			lock(syncObject) {
				// A negative time means the deadline has passed and gives ServiceException 201.
				if (timeout_in_milliseconds < 0) {
					throw new ServiceException(201, "Timeout.");
				}
				base.ThrowPendingErrors();
				if (_guiAvailable && MelmeTro.MIRORELControlBuilder.IsInteractive(763, 702)) {
					RestrictDirective.PumpOrCollect(827, 868);
				}
				// Each call passes at most 20 ms to ProcessCount, so a wait of 500 still hands
				// over 20.
				if (timeout_in_milliseconds > 0)
					NetworkHelper.ProcessCount(syncObject, timeout_in_milliseconds > 20 ?
									 20 : timeout_in_milliseconds);
				base.ThrowPendingErrors();
			}
		}

		internal void StartRecording()
		{
			// Any file that is already open is closed first, so only one handle is held.
			StopRecording();
			if (StringChecks.GetLength(_recordFile, 803, 832) > 0) {
				try {
					_recordFileHandle = new PsFile(_recordFile,true);
				}
				catch(IOException) {
					throw new ServiceException(ErrorBadPadding,"Error opening file to record.");
				}
			}
		}

		internal void StopRecording()
		{
			if (_recordFileHandle != null) {
				try {
					_recordFileHandle.flush();
					_recordFileHandle.close();
				}
				catch(IOException) {
					// ignore error
				}
				finally {
					// The handle is cleared even if the flush or close fails.
					_recordFileHandle = null;
				}
			}
		}
  
		internal void RecordBytes(int type, byte[] aBytes)
		{
			RecordBytesRange(type,aBytes,0,aBytes.Length);
		}

		internal void RecordBytesRange(int type, byte[] aBytes, int offset, int size)
		{
			RecordExchange(type,aBytes,offset,size,"");
		}
  
		internal void RecordExchange(int type, byte[] aBytes, int offset, int size, String errCond)
		{
			// Writes only when a file is open and there are data bytes or an error text. ResultOk
			// writes an expect line and ResultFailure a send line; any other type writes nothing.
			if ((_recordFileHandle != null) && ((size > 0) || (StringChecks.GetLength(errCond, 750, 653) > 0))) {
				try {
					switch (type) {
						case ResultOk:
							_recordFileHandle.writeFile(ArraySlicer.GetBytes("\r\nexpect -exact \""));
							WriteEscaped(ArraySlicer.CopyRange(aBytes, offset, size));
							WriteEscaped(ArraySlicer.GetTextBytes(errCond));
							_recordFileHandle.writeFile(ArraySlicer.GetBytes("\"\r\n"));
							break;
						case ResultFailure:
							_recordFileHandle.writeFile(ArraySlicer.GetBytes("\r\nsend -nonewline \""));
							WriteEscaped(ArraySlicer.CopyRange(aBytes, offset, size));
							WriteEscaped(ArraySlicer.GetTextBytes(errCond));
							_recordFileHandle.writeFile(ArraySlicer.GetBytes("\"\r\n"));
							break;
					}
				}
				catch(IOException) {
					throw new ServiceException(ErrorBadKeySize,"Error writing recorded data to file.");
				}
			}
		}

		internal void WriteEscaped(byte[] bytes)
		{
			try {
				for (int i = 0; i < bytes.Length; i++)
				{
					char c = (char)bytes[i];
					// Newline, carriage return and bytes from space to 'z' are written as they
					// are. Of these, backslash, $, quote and square brackets get a leading
					// backslash.
					if (((c == '\n') || (c == '\r')) || (c >= ' ' && c <= 'z')) {
						if ((c == '\\') || (c == '$') || (c == '\"') || (c == '{') || (c == '}')
							 || (c == '[') || (c == ']')) {
							_recordFileHandle.writeFile(ArraySlicer.GetBytes("\\"));
						}
						_recordFileHandle.writeFile(c);
					}
					else {
						int code = bytes[i];
						object[] parts = new object[4];
						parts[0] = "\\";
						// Other bytes become a backslash and three octal digits. For example, 200
						// gives 3, 1 and 0, which is \310.
						parts[1] = (code >> 6) & 7;
						parts[2] = (code >> 3) & 7;
						parts[3] = code & 7;
						String spot = ObjectConcatenator.ConcatObjects(parts, 400, 486);
						_recordFileHandle.writeFile(ArraySlicer.GetBytes(spot));
					}
				}
			}
			catch(IOException) {
				throw new ServiceException(ErrorBadKeySize,"Error writing recorded data to file.");
			}
		}

		/// <summary>
		/// Passed to ReleaseCore by the constructor, so a new session tries to enable the GUI flag.
		/// </summary>
		private static bool globalDll = true;
		internal static string[] ChannelNames = new string[] { "CLIENT", "SERVER", "INFO" };
	}

}
