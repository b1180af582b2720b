/*
 * Manages the timing, thread and recording state of a scripted protocol session, and reads and
 * writes its settings by name through ApplyConfig. The timeout is kept as a start timestamp plus
 * Retries units of TimeoutScale milliseconds. ComputeAndWait turns what remains into a wait that
 * runs under SyncObject in slices of at most 20 ms, with pending errors checked around each slice.
 * Sent and received bytes can be recorded as a Tcl Expect script, to a file and/or to an in-memory
 * buffer. Whether Windows Forms events are pumped during waits depends on a GUI flag that is
 * forced off when an ASP.NET HttpContext is present.
 */
namespace SmtpOpsu {
    using System;
    using System.IO;
    using System.Net.NetworkInformation;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;

    internal class ExpectSession : CodecBase {
        /// <summary>
        /// Holds the threads that PushThread displaced, so PopThread can restore them in last-in,
        /// first-out order.
        /// </summary>
        private ExtendedArrayList threadStack;
        /// <summary>
        /// When true, WaitWithTimeout pumps the Windows Forms message queue; SetLegacyFlag keeps it
        /// true only outside an HttpContext.
        /// </summary>
        private bool guiAvailable;
        private string threadCulture;
        private string threadUICulture;
        protected internal object Transport;
        /// <summary>
        /// Timeout length in units of TimeoutScale; zero makes UpdateStartTicks store 0, which
        /// ComputeAndWait treats as no deadline.
        /// </summary>
        protected internal int Retries;
        /// <summary>
        /// Millisecond timestamp the timeout counts from, or 0 when no timeout is active.
        /// </summary>
        protected internal long StartTicks;
        protected internal bool AbsoluteTimeout;
        /// <summary>
        /// Milliseconds per Retries unit: 1000 by default, or 1 when TimeoutInMilliseconds is set.
        /// </summary>
        protected internal int TimeoutScale;
        protected internal int StartCounter;
        protected internal long LastTicks;
        protected internal Thread CurrentThread;
        protected internal bool SynchronizeEvents;
        private bool useMasterThread;
        private bool useCustomEventQueue;
        private FileWriteStream recordStream;
        private string RecordFile;
        /// <summary>
        /// In-memory recording sink, non-null only while RecordToString is on.
        /// </summary>
        protected internal ByteBuffer RecordBuffer;
        internal bool IsRunning;
        internal int ExitCode;
        internal int MaxLength;
        internal NtlmAuthenticator2 Options;
        internal bool IsClosed;
        internal string PromptText;
        internal bool IsEchoEnabled;
        internal byte[] PendingBytes;
        internal string ErrorText;
        internal int ReadCount;
        internal byte[] ReceiveBuffer;
        internal bool IsLogging;
        internal bool IsDisposed2;
        internal object LockObject;
        internal object SyncRoot;
        internal string LastCommand;
        internal string ExpectPattern;
        internal string Hostname;
        internal Certificate Handler;
        internal int Port;
        internal bool IsConnected;
        internal bool IsSecure;
        internal bool IsVerbose;
        internal ByteBuffer PendingBuffer;
        internal bool IsAsync;
        internal bool HasPendingInput;
        internal bool IsTimedOut;
        internal string ServerBanner;
        internal object LastResult;
        internal object ErrorInfo;
        internal Certificate FallbackHandler;
        internal int BufferLength;
        internal MimePart Monitor;
        internal int LineNumber;
        private static bool defaultGuiAvailable = true;
        internal static string[] Modes = new string[] { "CLIENT", "SERVER", "INFO" };
        /// <summary>
        /// Starts with a 1000 ms timeout unit, a master thread in use and no recording, then sets
        /// the GUI flag from the synchronization-context probe.
        /// </summary>
        internal ExpectSession(object owner) : base(owner) {
            this.threadStack = new ExtendedArrayList();
            this.Transport = null;
            this.Retries = 0;
            this.StartTicks = 0;
            this.AbsoluteTimeout = false;
            this.TimeoutScale = 1000;
            this.StartCounter = 0;
            this.LastTicks = 0;
            this.CurrentThread = null;
            this.SynchronizeEvents = false;
            this.useMasterThread = true;
            this.guiAvailable = false;
            this.useCustomEventQueue = true;
            this.RecordFile = "";
            this.recordStream = null;
            this.RecordBuffer = null;
            this.threadCulture = "";
            this.threadUICulture = "";
            try {
                try {
                    // A non-null context means a GUI flag of true; the return skips the fallback
                    // below, which runs only if the probe throws.
                    this.SetLegacyFlag(!(DotStuffingStream.CurrentSyncContext(42, '\x0014') == null));
                    return;
                } catch (Exception) {
                }
                this.SetLegacyFlag(ExpectSession.defaultGuiAvailable);
            } catch (SmtpException) {
            }
        }
        protected internal void SetUseMasterThread(bool value) {
            this.useMasterThread = value;
        }
        protected internal bool GetUseMasterThread() {
            return this.useMasterThread;
        }
        protected internal void SetSynchronizeEvents(bool value) {
            this.SynchronizeEvents = value;
        }
        protected internal bool IsWindowsPlatform() {
            return this.SynchronizeEvents;
        }
        /// <summary>
        /// Despite its name, this makes a new thread current through PushThread when
        /// UseMasterThread is on, and otherwise does nothing.
        /// </summary>
        internal void IsMonoRuntime() {
            if (this.useMasterThread) {
                this.PushThread(NetHelper.CreateThread());
            }
        }
        /// <summary>
        /// Pushing the thread that is already current does nothing, so one PopThread undoes exactly
        /// one effective push. The previous value is pushed even when null.
        /// </summary>
        internal void PushThread(Thread thread) {
            if (this.CurrentThread != thread) {
                this.threadStack.AddItem(this.CurrentThread);
                this.CurrentThread = thread;
            }
        }
        /// <summary>
        /// Restores the most recently displaced thread; with an empty stack, CurrentThread becomes
        /// null.
        /// </summary>
        internal void PopThread() {
            if (this.threadStack.GetSize() > 0) {
                this.CurrentThread = (Thread)this.threadStack.GetAt(this.threadStack.GetSize() - 1);
                this.threadStack.RemoveAtIndex(this.threadStack.GetSize() - 1);
            }
            else {
                this.CurrentThread = null;
            }
        }
        public string GetThreadCulture() {
            return this.threadCulture;
        }
        public void SetThreadCulture(string value) {
            this.threadCulture = value;
        }
        public string GetEncodingMode() {
            return this.threadUICulture;
        }
        public void SetThreadUICulture(string value) {
            this.threadUICulture = value;
        }
        /// <summary>
        /// A bare setting, one with no value, is a query and returns the current value as text.
        /// Otherwise the value is applied and "" is returned. Names not matched here go to the base
        /// class, whose result is returned unchanged.
        /// </summary>
        protected internal override string ApplyConfig(ConfigSource setting) {
            if (setting.NameEquals("AbsoluteTimeout")) {
                if (setting.IsBare()) {
                    return TextBuilder.Concat<object, object>("", (object)GetAbsoluteTimeout(), 573, 'ȣ');
                }
                this.SetAbsoluteTimeout(setting.AsBool());
            }
            else if (setting.NameEquals("UseMasterThread")) {
                if (setting.IsBare()) {
                    return TextBuilder.Concat<object, object>("", (object)this.GetUseMasterThread(), 316, 'Ģ');
                }
                this.SetUseMasterThread(setting.AsBool());
            }
            else if (setting.NameEquals("SynchronizeEvents")) {
                if (setting.IsBare()) {
                    return TextBuilder.Concat<object, object>("", (object)this.IsWindowsPlatform(), 768, '̞');
                }
                this.SetSynchronizeEvents(setting.AsBool());
            }
            else if (setting.NameEquals("TimeoutInMilliseconds")) {
                if (setting.IsBare()) {
                    return TextBuilder.Concat<object, object>("", (object)(this.TimeoutScale == 1), 60, '"');
                }
                // A true value switches the Retries unit to milliseconds; any other value reverts
                // it to seconds, so a Retries of 30 means 30 ms or 30 s.
                this.TimeoutScale = setting.AsBool() ? 1 : 1000;
            }
            else if (setting.NameEquals("GuiAvailable")) {
                if (setting.IsBare()) {
                    return TextBuilder.Concat<object, object>("", (object)CanReuse(), 263, 'ę');
                }
                // Goes through SetLegacyFlag, so asking for true still gives false inside an
                // HttpContext.
                this.SetLegacyFlag(setting.AsBool());
            }
            else if (setting.NameEquals("RecordToFile")) {
                if (setting.IsBare()) {
                    return this.ThrowPendingErrors();
                }
                this.SetRecordFile(setting.GetValueText());
            }
            else if (setting.NameEquals("RecordToString")) {
                if (setting.IsBare()) {
                    // The query decodes everything recorded since the last StartRecording, or
                    // returns "" when string recording is off.
                    return (this.RecordBuffer == null ? "" : CertificateCodec.DecodeDefault(this.RecordBuffer.ToArray()));
                }
                // Only "on", in any letter case, enables string recording, and each time it makes
                // a fresh buffer, dropping earlier content; any other value turns it off.
                if (CertificateCodec.EqualsIgnoreCase(setting.GetValueText(), "on")) {
                    this.RecordBuffer = new ByteBuffer();
                }
                else {
                    this.RecordBuffer = null;
                }
            }
            else if (setting.NameEquals("UseCustomAWTEventQueue")) {
                if (setting.IsBare()) {
                    return TextBuilder.Concat<object, object>("", (object)GetUseCustomEventQueue(), 305, 'į');
                }
                this.SetUseCustomEventQueue(setting.AsBool());
            }
            else if (setting.NameEquals("ThreadCulture")) {
                if (setting.IsBare()) {
                    return this.GetThreadCulture();
                }
                this.SetThreadCulture(setting.GetValueText());
            }
            else if (setting.NameEquals("ThreadUICulture")) {
                if (setting.IsBare()) {
                    return this.GetEncodingMode();
                }
                this.SetThreadUICulture(setting.GetValueText());
            }
            else {
                return base.ApplyConfig(setting);
            }
            return "";
        }
        public virtual void SetAbsoluteTimeout(bool value) {
            this.AbsoluteTimeout = value;
        }
        public virtual bool GetAbsoluteTimeout() {
            return this.AbsoluteTimeout;
        }
        public void SetRecordFile(string value) {
            this.RecordFile = value;
        }
        public string ThrowPendingErrors() {
            return this.RecordFile;
        }
        public virtual void SetRetries(int value) {
            lock (this.SyncObject) {
                this.Retries = value;
                NetHelper.Release(this.SyncObject);
            }
        }
        public int GetRetries() {
            return this.Retries;
        }
        public bool GetUseCustomEventQueue() {
            return this.useCustomEventQueue;
        }
        public void SetUseCustomEventQueue(bool value) {
            this.useCustomEventQueue = value;
        }
        /// <summary>
        /// Prepares a new operation under the lock: it may push a master thread, restarts both
        /// timestamps so the deadline is measured from now, and clears any error left from before.
        /// </summary>
        internal void ResetSession() {
            lock (this.SyncObject) {
                if (this.SynchronizeEvents) {
                    this.IsMonoRuntime();
                }
                this.UpdateStartTicks();
                this.PendingError = null;
            }
        }
        /// <summary>
        /// Also refreshes LastTicks. With Retries at 0 the start stays 0, so ComputeAndWait uses a
        /// fixed 100 ms wait and never reaches a negative timeout.
        /// </summary>
        internal virtual void UpdateStartTicks() {
            this.UpdateLastTicks();
            this.StartTicks = this.Retries == 0 ? 0 : SystemUtil.GetUnixTimeMillis();
        }
        /// <summary>
        /// LastTicks is stamped only when StartCounter is non-zero; otherwise it is kept at 0.
        /// </summary>
        internal virtual void UpdateLastTicks() {
            this.LastTicks = this.StartCounter == 0 ? 0 : SystemUtil.GetUnixTimeMillis();
        }
        public virtual void Interrupt() {
            this.ThrowInterrupted();
        }
        /// <summary>
        /// Records error 301 through SetError while holding SyncObject, and then calls
        /// NetHelper.Release on it.
        /// </summary>
        internal virtual void ThrowInterrupted() {
            lock (this.SyncObject) {
                this.SetError(new SmtpException(301, "Interrupted."));
                NetHelper.Release(this.SyncObject);
            }
        }
        /// <summary>
        /// Builds the assembly-qualified name of System.Web.HttpContext from the runtime's major
        /// and minor version, resolves the type, and reads its static Current property by
        /// reflection. It returns null when the type or the property cannot be found.
        /// </summary>
        private object GetHttpContext() {
            object runtimeVersion = ProtocolVersion.GetRuntimeVersion(1017, 942);
            Object[] typeNameParts = {
                "System.Web.HttpContext, System.Web, Version=", ElGamalAlgorithm.GetVersionMajor<Version>((Version)runtimeVersion
                , 1008, 'Ϻ'), ".", FileReference.GetVersionMinor<Version>((
                Version)runtimeVersion, 965, 920), ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
            };
            object type = ProtocolVersion.ResolveType<string>(ContextHelper.ConcatStrings(typeNameParts, 513, 540), '̥', 802);
            if (type != null) {
                object property = AddressParser.FindProperty<Type, string>((Type) type, "Current", 717, 'ʖ');
                if (property is PropertyInfo) {
                    return ((PropertyInfo) property).GetValue(null, null);
                }
            }
            return null;
        }
        /// <summary>
        /// Any exception from the reflection lookup counts as having no HttpContext.
        /// </summary>
        private object TryGetHttpContext() {
            try {
                return this.GetHttpContext();
            } catch {
            }
            return null;
        }
        /// <summary>
        /// Interrupts only when called with disposing true and the object already marked disposed.
        /// </summary>
        public override void DisposeResources(bool disposing) {
            if (disposing && this.IsDisposed) {
                this.ThrowInterrupted();
            }
        }
        /// <summary>
        /// A requested true survives only when no HttpContext is found, so code running inside an
        /// ASP.NET request never pumps Windows Forms events. A requested false is stored as it is.
        /// </summary>
        public override void SetLegacyFlag(bool value) {
            lock (this.SyncObject) {
                this.guiAvailable = value;
                if (value) {
                    this.guiAvailable = this.TryGetHttpContext() == null;
                }
            }
        }
        public override bool CanReuse() {
            return this.guiAvailable;
        }
        /// <summary>
        /// The argument is ignored. Unless AbsoluteTimeout is set, an active deadline is restarted
        /// from now, so the timeout counts idle time rather than total time.
        /// </summary>
        public virtual void RefreshTimestamps(int value) {
            this.UpdateLastTicks();
            if (!this.AbsoluteTimeout && this.StartTicks != 0) {
                this.UpdateStartTicks();
            }
        }
        /// <summary>
        /// Example: StartTicks 10000, Retries 5 and TimeoutScale 1000 give a deadline of 15000; at
        /// 14950 the timeout is 50, and at 15001 it is -1, which makes WaitWithTimeout throw.
        /// </summary>
        internal void ComputeAndWait() {
            int timeout = this.StartTicks == 0 ? 100 : (int) (this.StartTicks + this.Retries * this.TimeoutScale - SystemUtil.GetUnixTimeMillis());
            this.WaitWithTimeout(timeout);
        }
        /// <summary>
        /// A negative timeout throws error 201 before anything else. Otherwise pending errors are
        /// checked, Windows Forms events are processed if the GUI flag is on and a message loop is
        /// running, and errors are checked again after the wait.
        /// </summary>
        internal virtual void WaitWithTimeout(int timeout) {
            lock (this.SyncObject) {
                if (timeout < 0) {
                    throw new SmtpException(201, "Timeout.");
                }
                base.ThrowPendingErrors();
                if (this.guiAvailable) {
                    if (System.Windows.Forms.Application.MessageLoop) {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                if (timeout > 0) {
                    // A zero timeout skips this call; larger values are cut to 20 ms, so a 500 ms
                    // timeout becomes a 20 ms slice.
                    NetHelper.ValidateArgument(this.SyncObject, timeout > 20 ? 20 : (int) timeout);
                }
                base.ThrowPendingErrors();
            }
        }
        /// <summary>
        /// Ends any earlier file recording first. A file is opened only when RecordFile is
        /// non-empty, and an IOException while opening becomes error 303. An existing string buffer
        /// is reset, not replaced.
        /// </summary>
        internal void StartRecording() {
            this.StopRecording();
            if (LimitedStream.GetStringLength<string>(this.RecordFile, 244, 253) > 0) {
                try {
                    this.recordStream = new FileWriteStream(this.RecordFile, true, FileShare.ReadWrite);
                }
                catch (IOException) {
                    throw new SmtpException(303, "Error opening file to record.");
                }
            }
            if (this.RecordBuffer != null) {
                this.RecordBuffer.Reset();
            }
        }
        /// <summary>
        /// Flush failures are ignored, and the field is cleared in finally so a later
        /// StartRecording always begins with no file sink.
        /// </summary>
        internal void StopRecording() {
            if (this.recordStream != null) {
                try {
                    this.recordStream.Flush();
                }
                catch (IOException) {
                }
                finally {
                    this.recordStream = null;
                }
            }
        }
        /// <summary>
        /// The same bytes go to each sink that is active; a file write failure becomes error 304
        /// and is thrown before the buffer is appended.
        /// </summary>
        internal void WriteRecording(byte[] data) {
            if (this.recordStream != null) {
                try {
                    this.recordStream.Write(data);
                }
                catch (IOException) {
                    throw new SmtpException(304, "Error writing recorded data to file.");
                }
            }
            if (this.RecordBuffer != null) {
                this.RecordBuffer.Append(data);
            }
        }
        internal void RecordExchange(int mode, byte[] data, int offset, int count) {
            this.RecordExpectExchange(mode, data, offset, count, "");
        }
        /// <summary>
        /// Writes nothing when neither sink is active, or when both the slice and the suffix are
        /// empty. Mode 0 writes received bytes as an expect -exact line and mode 1 writes sent
        /// bytes as a send -nonewline line; other modes write nothing. The suffix is escaped and
        /// placed inside the same quoted string as the data.
        /// </summary>
        internal void RecordExpectExchange(int mode, byte[] data, int offset, int count, string suffix) {
            if (!(this.recordStream == null && this.RecordBuffer == null) && (count > 0 || LimitedStream.GetStringLength<string>(suffix, 92, 85) > 0)) {
                switch (mode) {
                    case 0:
                        this.WriteRecording(CertificateCodec.EncodeDefault("\r\nexpect -exact \""));
                        this.WriteTclEscaped(CertificateCodec.SafeSlice(data, offset, count));
                        this.WriteTclEscaped(CertificateCodec.EncodeAscii(suffix));
                        this.WriteRecording(CertificateCodec.EncodeDefault("\"\r\n"));
                        break;
                    case 1:
                        this.WriteRecording(CertificateCodec.EncodeDefault("\r\nsend -nonewline \""));
                        this.WriteTclEscaped(CertificateCodec.SafeSlice(data, offset, count));
                        this.WriteTclEscaped(CertificateCodec.EncodeAscii(suffix));
                        this.WriteRecording(CertificateCodec.EncodeDefault("\"\r\n"));
                        break;
                }
            }
        }
        /// <summary>
        /// Bytes outside CR, LF and space to 'z' are written as a backslash and three octal digits;
        /// for example, tab (9) becomes \011 and byte 200 becomes \310 (3, 1, 0). Backslash,
        /// dollar, double quote and square brackets get a backslash before them so that Tcl reads
        /// them literally.
        /// </summary>
        internal void WriteTclEscaped(byte[] data) {
            byte[] single = new byte[1];
            for (int index = 0; index < data.Length; index++) {
                char ch = (char) data[index];
                if (!(ch == '\n' || ch == '\r' || (ch >= ' ' && ch <= 'z'))) {
                    int code = (int) data[index];
                    this.WriteRecording(CertificateCodec.EncodeDefault(ContextHelper.ConcatStrings(new Object[] {"\\", code >> 6 & 7, code >> 3 & 7, code & 7}, 602, 583)));
                }
                else {
                    if (ch == '\\' || ch == '$' || ch == '"' || ch == '{' || ch == '}' || ch == '[' || ch == ']') {
                        this.WriteRecording(CertificateCodec.EncodeDefault("\\"));
                    }
                    single[0] = (byte) data[index];
                    this.WriteRecording(single);
                }
            }
        }
    }
}
