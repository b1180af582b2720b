/*
 * Shared protocol constants, a shallow-cloneable session base and a channel session that tracks
 * timeouts, thread ownership, GUI availability and an optional Expect-style recording of traffic.
 * ChannelSession serialises its state changes on SyncRoot and measures deadlines from StartTicks
 * in Unix milliseconds. Callers restart the clock through Reset or UpdateElapsed, then poll
 * UpdateRemainingTimeout. That method throws a timeout once the deadline passes and otherwise
 * waits in short slices. Recording goes through the stream in base.Credentials: OpenRecordFile
 * creates it, RecordData and WriteRecordedBytes write escaped text to it, and CloseRecordFile
 * releases it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using nsoftware.Sys.Internal.Public;


namespace SFTPConnector10U {
    /// <summary>
    /// Holds instance fields inherited by every session type, plus static line-ending and byte
    /// constants. The static constructor builds those constants once per application domain.
    /// </summary>
    internal class ProtocolConstants {
        internal Int32 Position;
        internal Byte[] Buffer;
        internal Byte[] Data;
        internal String Host;
        internal String Path;
        internal String UserName;
        internal String Secret;
        internal Boolean IsOpen;
        internal Int32 Length;
        internal Boolean IsActive;
        public static Byte[] EmptyBytes;
        public static Char[] EmptyChars;
        public static String CarriageReturn;
        public static String LineFeed;
        public static String Colon;
        public static String LineBreak;
        public static Byte[] CrBytes;
        public static Byte[] LfBytes;
        public static Byte[] SpaceBytes;
        public static Byte[] TabBytes;
        public static Byte[] CrLfBytes;
        public static Byte[] DoubleCrLfBytes;
        public static String Banner;
        public static Byte[] BannerBytes;
        public static String ProductTag;
        /// <summary>
        /// Returns the banner string that the static constructor caches in Banner and encodes into
        /// BannerBytes.
        /// </summary>
        public static string GetBanner() {
            object banner;
            banner = ContentInfosSerializer.GetLocalHostName(354, 348);
            return ((string)banner);
        }
        /// <summary>
        /// Builds the product tag by prefixing "DN" to a value derived from the runtime version
        /// object.
        /// </summary>
        public static string GetProductTag() {
            object tag;
            tag = string.Concat((object)"DN", (object)SystemNTLM.H<System.Version>(SignedDataContent2.GetRuntimeVersion('ɬ', 579), 911, 'ϋ'));
            return (tag as System.String);
        }
        public static int GetOsMajorVersion() {
            int major = Kerberos.p<System.OperatingSystem>(TypeHelpers.GetOperatingSystem(180, 130), 'ǆ', 496).Major;
            return major;
        }
        /// <summary>
        /// Fills the shared constants in order, because LineBreak needs CarriageReturn and
        /// LineFeed, and BannerBytes needs Banner. The byte arrays hold CR (13), LF (10), space
        /// (32), tab (9), CRLF and a blank-line CRLFCRLF.
        /// </summary>
        static ProtocolConstants() {
            EmptyBytes = new Byte[0];
            EmptyChars = new Char[0];
            CarriageReturn = RandomSource.JoinValues<Object, Object>("", (object)'\r', 'ɭ', 564);
            LineFeed = RandomSource.JoinValues<Object, Object>("", (object)'\n', '×', 142);
            Colon = RandomSource.JoinValues<Object, Object>("", (object)':', 'Ä', 157);
            LineBreak = (StringJoiner.JoinStrings<String, String>(CarriageReturn, LineFeed, 236, '\u009E'));
            CrBytes = (new Byte[] { 13 });
            LfBytes = (new Byte[] { 10 });
            SpaceBytes = (new Byte[] { 32 });
            TabBytes = (new Byte[] { 9 });
            CrLfBytes = (new Byte[] { 13, 10 });
            DoubleCrLfBytes = (new Byte[] { 13, 10, 13, 10 });
            Banner = (GetBanner());
            BannerBytes = (PemCodec.EncodeUtf8(Banner));
            ProductTag = (GetProductTag());
            // Any exception from reading the configuration section is swallowed, so it cannot make
            // type initialisation fail.
            try {
                System.Configuration.ConfigurationSettings.GetConfig("");
            }
            catch (System.Exception) {
            }
        }
    }
    /// <summary>
    /// Abstract base for sessions, carrying connection, credential, key and channel fields that
    /// derived classes fill in.
    /// </summary>
    internal abstract class SessionBase : ProtocolConstants, System.ICloneable {
        internal Int32 Handle;
        internal Connection Connection;
        internal MimeEncoder2 Transport;
        internal String HostName;
        internal String Buffer;
        internal String Port;
        internal ChainedStream Encoding;
        internal String UserLogin;
        internal String Passphrase;
        internal Boolean IsConnected;
        internal String Fingerprint;
        internal String Proxy;
        internal Byte[] Key;
        internal Byte[] Certificate2;
        internal String Domain;
        internal Int32 Retries;
        internal HostConfig Auth;
        internal Boolean IsSecure;
        internal Boolean IsClosed;
        internal String Subsystem;
        internal Int32 WindowSize;
        internal String Command;
        internal String Prompt;
        internal String Result;
        internal String Label;
        internal String VersionText;
        internal Int32 Flags;
        internal String Root;
        internal RemoteNode Reader;
        internal RemoteNode Writer;
        internal RemoteNode Stream;
        internal Int32 Offset;
        internal String Mode;
        internal Int32 Status;
        internal Byte[] Signature;
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so array and object fields such as Key, Signature
        /// and the RemoteNode references stay shared between the original and the clone.
        /// </summary>
        public virtual object Clone() {
            object copy;
            copy = (base.MemberwiseClone());
            return copy;
        }
        /// <summary>
        /// Neither this class nor ProtocolConstants overrides Equals, so this is reference equality
        /// from object. GetHashCode below stays consistent with it.
        /// </summary>
        public override bool Equals(object obj) {
            bool equal;
            equal = (base.Equals(obj));
            return equal;
        }
        public override int GetHashCode() {
            int hash;
            hash = (base.GetHashCode());
            return hash;
        }
        /// <summary>
        /// Always returns null, typed as string.
        /// </summary>
        public virtual string GetNullString() {
            System.ICloneable value = (null);return ((string)(object)value);
        }
        public virtual void CopyFrom(SessionBase other) {
        }
        protected SessionBase() {
        }
        /// <summary>
        /// Parses value as a date only when seed XOR key equals 34. Otherwise it returns
        /// default(DateTime), which is 0001-01-01 00:00:00. Inside that branch a null value gives
        /// DateTime.Parse a null string.
        /// </summary>
        internal static System.DateTime ParseDate<T0>(T0 value, int key, char seed)
            where T0 : class {
            DateTime result = default(DateTime);
            if (((seed ^ key) - 34) == 0) {
                result = (DateTime.Parse(((string)(object)value)));
            }
            return result;
        }
    }
    /// <summary>
    /// Session that adds timeout bookkeeping, a stack of owning threads, GUI and web-context
    /// detection, configuration keys and traffic recording on top of SftpConnectionBase.
    /// </summary>
    internal class ChannelSession : SftpConnectionBase {
        private static Boolean defaultGuiAvailable;
        internal static string[] LogLevelNames;
        protected internal ReflectionHelpers ChannelOwner;
        protected internal int TimeoutMs;
        protected internal long StartTicks;
        protected internal Boolean IsTimedOut;
        protected internal int MillisPerUnit;
        protected internal System.Threading.Thread CurrentThread;
        protected internal Boolean SyncEventsEnabled;
        private Boolean guiAvailable;
        private String threadUICulture;
        private PB.SessionOptions options;
        internal Boolean IsMasterThread;
        internal Boolean IsRecording;
        internal Boolean IsLogging;
        internal String RecordPath;
        internal String RecordFileName;
        internal String Pattern;
        internal String Prefix;
        internal String Suffix;
        internal Byte[] Payload;
        internal Boolean IsStarted;
        internal String RemoteAddress;
        internal Int32 RetryCount;
        internal Certificate ReadQueue;
        internal Certificate WriteQueue;
        internal Certificate ErrorQueue;
        internal Certificate EventQueue;
        internal Int32 SequenceNumber;
        internal Int32 BufferSize;
        internal Boolean IsAborted;
        internal String ServerBanner;
        internal String ServerVersion;
        internal String ClientVersion;
        internal String KeyExchange;
        internal String CipherName;
        internal String MacName;
        internal String CompressionName;
        internal String HostKey;
        internal String SessionId;
        internal String AuthMethod;
        internal Boolean IsEncrypted;
        internal Boolean IsRecordingEnabled;
        internal String LastLine;
        internal String PromptText;
        internal Boolean IsVerbose;
        internal Boolean IsRunning;
        internal ObjectList Listener;
        internal Boolean IsSuspended;
        internal int Progress;
        internal int Attempts;
        internal Boolean IsPaused;
        internal Boolean IsFlushed;
        internal Int32 ExitCode;
        internal Certificate Logger;
        internal Int32 LineNumber;
        internal Boolean IsEof;
        internal Boolean IsReady;
        internal ILineSink Formatter;
        internal Int32 Indent;
        internal Boolean IsDirty;
        internal long Deadline;
        internal Int32 Counter;
        internal String Tag;
        internal ChainedStream CallbackHandler;
        internal HashDigest SessionParser;
        internal Boolean IsCanceled;
        internal Boolean IsCompleted;
        internal Int32 Cursor;
        internal Byte[] Scratch;
        internal Object State;
        /// <summary>
        /// Defaults are no timeout (TimeoutMs 0), seconds as the unit (MillisPerUnit 1000), no
        /// absolute timeout, synchronised events off, and both option flags on. HostName, which
        /// holds the record path, starts empty.
        /// </summary>
        internal ChannelSession(System.Object props) : base(props) {
            options = (new PB.SessionOptions());
            ChannelOwner = (null);
            this.TimeoutMs = (0);
            StartTicks = (0L);
            IsTimedOut = (false);
            MillisPerUnit = (1000);
            this.CurrentThread = (null);
            base.Logger = (new ObjectList());
            SyncEventsEnabled = (false);
            options.I = (true);
            guiAvailable = (false);
            options.Y = (true);
            base.HostName = ("");
            base.Credentials = (null);
            LogPrefix = ("");
            threadUICulture = ("");
            // GUI availability is true when GetSyncContext returns a non-null value. If that
            // lookup throws, the static default (true) is used instead, and an SftpException2 from
            // either OnStateChanged call is swallowed.
            try {
                try {
                    OnStateChanged(!(MelmeTro.SftpconnectorOps.AppSetTask.GetSyncContext('ǻ', 399) == null));
                    return;
                }
                catch (System.Exception) {
                }
                OnStateChanged(defaultGuiAvailable);
            }
            catch (SftpException2) {
            }
        }
        protected internal void SetUseMasterThread(bool v) {
            options.I = (v);
        }
        protected internal bool GetUseMasterThread() {
            bool value;
            value = (options.I);
            return value;
        }
        protected internal void SetSynchronizeEvents(bool v) {
            this.SyncEventsEnabled = (v);
        }
        protected internal bool GetSynchronizeEvents() {
            bool value;
            value = (this.SyncEventsEnabled);
            return value;
        }
        /// <summary>
        /// When options.I (UseMasterThread) is on, this passes the result of MimeTypeTable.u to
        /// SetThread. Reset calls it only when SynchronizeEvents is enabled.
        /// </summary>
        internal void ReleaseThreadIfUnused() {
            if (options.I)
                {
                SetThread(MimeTypeTable.u());
                }
        }
        /// <summary>
        /// Pushes the current thread onto the list in base.Logger before replacing it, so PopThread
        /// can restore it. Passing the same thread again pushes nothing, which keeps repeated calls
        /// from growing the stack.
        /// </summary>
        internal void SetThread(System.Threading.Thread v) {
            if ((object)this.CurrentThread == (object)v) {
                return;
            }
            base.Logger.H((object)this.CurrentThread);
            this.CurrentThread = (v);
        }
        /// <summary>
        /// Restores the most recently pushed thread and removes it from the stack. An empty stack
        /// leaves CurrentThread null.
        /// </summary>
        internal void PopThread() {
            if (base.Logger.GetCount() > 0) {
                this.CurrentThread = ((System.Threading.Thread)base.Logger.GetItemAt(base.Logger.GetCount() - 1));
                base.Logger.RemoveItemAt(base.Logger.GetCount() - 1);
            }
            else {
                this.CurrentThread = (null);
            }
        }
        public string GetLabel() {
            object value;
            value = (LogPrefix);
            return (value as string);
        }
        public void SetLabel(string v) {
            LogPrefix = (v);
        }
        public string GetThreadCulture() {
            object value;
            value = (threadUICulture);
            return (value as string);
        }
        public void SetThreadUICulture(string v) {
            threadUICulture = (v);
        }
        /// <summary>
        /// Handles one configuration key. When props.V() is true, the current value is returned as
        /// a string. Otherwise the value is set from props.n() (booleans) or props.a() (strings),
        /// and an empty string is returned. Keys not matched here fall through to the base class.
        /// </summary>
        protected internal override String ApplyConfig(ConfigEntry props) {
            if (props.u("AbsoluteTimeout")) {
                if (props.V())
                    {
                    return RandomSource.JoinValues<object, object>("", (object)GetAbsoluteTimeout(), 'ς', 923);
                    }
                this.SetAbsoluteTimeout(props.n());
            }
            else if (props.u("UseMasterThread")) {
                if (props.V())
                    {
                    return RandomSource.JoinValues<object, object>("", (object)this.GetUseMasterThread(), '\u0015', 76);
                    }
                this.SetUseMasterThread(props.n());
            }
            else if (props.u("SynchronizeEvents")) {
                if (props.V())
                    {
                    return RandomSource.JoinValues<object, object>("", (object)this.GetSynchronizeEvents(), 'o', 54);
                    }
                this.SetSynchronizeEvents(props.n());
            }
            else if (props.u("TimeoutInMilliseconds")) {
                if (props.V())
                    {
                    // Reports true only when the unit is milliseconds. Setting it switches
                    // MillisPerUnit between 1 and 1000: a timeout of 5 means 5 ms when the flag is
                    // set and 5000 ms when it is not.
                    return RandomSource.JoinValues<object, object>("", (object)(MillisPerUnit == 1), 'ȿ', 614);
                    }
                this.MillisPerUnit = (props.n() ? 1 : 1000);
            }
            else if (props.u("GuiAvailable")) {
                if (props.V())
                    {
                    // Reading GuiAvailable returns the effective flag from CanRetry, which can be
                    // false even after setting true if a web context was found.
                    return RandomSource.JoinValues<object, object>("", (object)this.CanRetry(), '¤', 253);
                    }
                OnStateChanged(props.n());
            }
            else if (props.u("RecordToFile")) {
                if (props.V())
                    {
                    return this.GetRecordFile();
                    }
                this.SetRecordFile(props.a());
            }
            else if (props.u("UseCustomAWTEventQueue")) {
                if (props.V())
                    {
                    return RandomSource.JoinValues<object, object>("", (object)this.GetUseCustomEventQueue(), '̡', 888);
                    }
                this.SetUseCustomEventQueue(props.n());
            }
            else if (props.u("ThreadCulture")) {
                // ThreadCulture is stored in LogPrefix through SetLabel and GetLabel, not in
                // threadUICulture.
                if (props.V())
                    {
                    return this.GetLabel();
                    }
                this.SetLabel(props.a());
            }
            else if (props.u("ThreadUICulture")) {
                if (props.V())
                    {
                    return this.GetThreadCulture();
                    }
                SetThreadUICulture(props.a());
            }
            else {
                return base.ApplyConfig(props);
            }
            return "";
        }
        /// <summary>
        /// With an absolute timeout set, UpdateTimestamp no longer restarts the clock, so the
        /// deadline counts from the last Reset or UpdateElapsed regardless of activity.
        /// </summary>
        public virtual void SetAbsoluteTimeout(bool v) {
            this.IsTimedOut = (v);
        }
        public virtual bool GetAbsoluteTimeout() {
            bool value;
            value = (this.IsTimedOut);
            return value;
        }
        /// <summary>
        /// The record file path shares the HostName field; OpenRecordFile reads it from there.
        /// </summary>
        public void SetRecordFile(string v) {
            base.HostName = (v);
        }
        public string GetRecordFile() {
            object value;
            value = (base.HostName);
            return (value as string);
        }
        /// <summary>
        /// Changes the timeout under the SyncRoot lock, then calls MimeTypeTable.B on that same
        /// lock object while it is still held. The new value applies only after the next
        /// UpdateElapsed restarts the clock.
        /// </summary>
        public virtual void SetTimeout(int v) {
            object syncObj;
            ArchiveSettings.EnterLock<Object>(syncObj = SyncRoot, 637, 522);try{
                this.TimeoutMs = (v);
                MimeTypeTable.B(SyncRoot);
            }
            finally {
                NamedAddress.Unlock<Object>(syncObj, 974, 929);}
        }
        public int GetTimeout() {
            int value;
            value = (this.TimeoutMs);
            return value;
        }
        public bool GetUseCustomEventQueue() {
            bool value;
            value = (options.Y);
            return value;
        }
        public void SetUseCustomEventQueue(bool v) {
            options.Y = (v);
        }
        /// <summary>
        /// Prepares for a new operation under the lock. It re-records the thread when events are
        /// synchronised, restarts the timeout clock from now, and clears LastError so an earlier
        /// error is not reported again.
        /// </summary>
        internal void Reset() {
            object syncObj;
            ArchiveSettings.EnterLock<Object>(syncObj = SyncRoot, 155, 236);try{
                if (SyncEventsEnabled)
                {
                ReleaseThreadIfUnused();
                }
                UpdateElapsed();
                base.LastError = (null);
            }
            finally {
                NamedAddress.Unlock<Object>(syncObj, 349, 306);}
        }
        /// <summary>
        /// A zero TimeoutMs stores 0 as StartTicks. UpdateRemainingTimeout and UpdateTimestamp
        /// treat that 0 as "no timeout running".
        /// </summary>
        internal virtual void UpdateElapsed() {
            StartTicks = (this.TimeoutMs == 0 ? 0L : NetworkHelpers.GetUnixTimeMilliseconds());
        }
        public virtual void Interrupt() {
            SignalInterrupt();
        }
        /// <summary>
        /// Stores error 301 "Interrupted." via SetError under the lock, then calls MimeTypeTable.B
        /// on SyncRoot. WaitForTimeout checks pending errors on both sides of its wait.
        /// </summary>
        internal virtual void SignalInterrupt() {
            object syncObj;
            ArchiveSettings.EnterLock<Object>(syncObj = SyncRoot, 972, 955);try{
                this.SetError(new SftpException2(301, "Interrupted."));
                MimeTypeTable.B(SyncRoot);
            }
            finally {
                NamedAddress.Unlock<Object>(syncObj, 422, 457);}
        }
        /// <summary>
        /// Builds the assembly-qualified name of System.Web.HttpContext, using version numbers
        /// taken from the runtime version object. It resolves that type and reads its static
        /// Current property through reflection. If the type or property cannot be found, it returns
        /// null.
        /// </summary>
        private Object GetHttpContext() {
            object runtimeVersion = SignedDataContent2.GetRuntimeVersion('ķ', 280);
            object typeName = SftpConnectorException.JoinToString(new object[] { "System.Web.HttpContext, System.Web, Version=", (object)SystemNTLM.H<System.Version>(runtimeVersion as System.Version, 292, 'Š'), ".", (object)Rc4RandomGenerator.L<System.Version>((System.Version)runtimeVersion, 399, 393), ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" }, 782, 838);
            Type type = TypeHelpers.ResolveType<string>(typeName as string, 752, 'ˊ') as Type;
            if (type != null) {
                PropertyInfo pinfo = LicenseManager.FindProperty<Type, string>(type, "Current", 'Ⱦ', 558) as PropertyInfo;
                if (pinfo != null) {
                    return pinfo.GetValue((object)null, (object[])null);
                }
            }
            return null;
        }
        /// <summary>
        /// Any failure during the reflection lookup counts as "no web context" and gives null.
        /// </summary>
        private Object TryGetHttpContext() {
            try {
                return GetHttpContext();
            }
            catch {
                return null;
            }
        }
        /// <summary>
        /// On disposal with v true, and only if not already disposed, signals an interrupt so a
        /// pending wait stops.
        /// </summary>
        public override void DisposeResources(bool v) {
            if (v && !base.IsDisposed) {
                SignalInterrupt();
            }
        }
        static ChannelSession() {
            defaultGuiAvailable = (true);
            LogLevelNames = new string[] { "CLIENT", "SERVER", "INFO" };
        }
        /// <summary>
        /// Stores the requested flag under the lock, but a request for true is kept only when no
        /// current HttpContext exists. Inside a web request GUI handling therefore stays off.
        /// </summary>
        public override void OnStateChanged(bool v) {
            object syncObj;
            ArchiveSettings.EnterLock<Object>(syncObj = SyncRoot, 267, 380);try{
                guiAvailable = (v);
                if (v) {
                    guiAvailable = (TryGetHttpContext() == null);
                }
            }
            finally {
                NamedAddress.Unlock<Object>(syncObj, 315, 340);}
        }
        public override bool CanRetry() {
            bool value;
            value = (guiAvailable);
            return value;
        }
        /// <summary>
        /// Restarts the timeout window on activity, unless the timeout is absolute or no timeout is
        /// running.
        /// </summary>
        public virtual void UpdateTimestamp(int v) {
            if (IsTimedOut || StartTicks == 0L) {
                return;
            }
            UpdateElapsed();
        }
        /// <summary>
        /// Remaining time is StartTicks + TimeoutMs * MillisPerUnit - now. For example, a 30 s
        /// timeout started 29 500 ms ago gives 500, and one started 30 100 ms ago gives -100, which
        /// throws. With no timeout running, 100 is passed, so it can never time out.
        /// </summary>
        internal void UpdateRemainingTimeout() {
            int time = (StartTicks == 0L ? 100 : (int)(StartTicks + this.TimeoutMs * MillisPerUnit - NetworkHelpers.GetUnixTimeMilliseconds()));
            WaitForTimeout(time);
        }
        /// <summary>
        /// Under the lock, a negative value throws error 201 "Timeout.". Otherwise pending errors
        /// are checked, queued GUI events are processed when a message loop runs, and
        /// MimeTypeTable.F receives at most 20 (500 becomes 20, 7 stays 7), so callers loop.
        /// Pending errors are checked again afterwards.
        /// </summary>
        internal virtual void WaitForTimeout(int v) {
            object syncObj;
            ArchiveSettings.EnterLock<Object>(syncObj = SyncRoot, 522, 637);try{
                if (v < 0)
                    {
                    throw (new SftpException2(201, "Timeout."));
                    }
                base.ThrowPendingErrors();
                if (guiAvailable && PartnerConfigOperation.IsMessageLoopRunning(460, 'Ɔ'))
                    {
                    HmacRipemd160.ProcessEvents(963, 946);
                    }
                if (v > 0)
                    {
                    MimeTypeTable.F(SyncRoot, ((v > 20) ? 20 : v));
                    }
                base.ThrowPendingErrors();
            }
            finally {
                Monitor.Exit(syncObj);}
        }
        /// <summary>
        /// Closes any open recording first, then opens a new one only when the record path is
        /// non-empty. An IOException becomes error 303.
        /// </summary>
        internal void OpenRecordFile() {
            CloseRecordFile();
            if (HttpFileReceiver.GetStringLength<string>(base.HostName, 227, '¶') > 0)
                {
                try {
                    base.Credentials = (new Credentials(base.HostName, true));
                }
                catch (System.IO.IOException) {
                    throw (new SftpException2(303, "Error opening file to record."));
                }
                }
        }
        /// <summary>
        /// Flushes and closes the recording and ignores IO errors. The finally block clears the
        /// reference even when closing fails, so a later OpenRecordFile starts fresh.
        /// </summary>
        internal void CloseRecordFile() {
            if (base.Credentials != null)
                {
                try {
                    try {
                        base.Credentials.Flush();
                        base.Credentials.Close();
                    }
                    catch (System.IO.IOException) {
                    }
                }
                finally {
                    base.Credentials = (null);
                }
                }
        }
        internal void RecordSend(int v, Byte[] b, int o, int f) {
            this.RecordData(v, b, o, f, "");
        }
        /// <summary>
        /// Nothing is written without an open recording, or when there are no bytes (f &lt;= 0) and
        /// no extra text in a. Mode 0 writes an `expect -exact "..."` line and mode 1 a `send
        /// -nonewline "..."` line, each followed by the quoted bytes from b[o..o+f) and then the
        /// text in a. Any other mode writes nothing.
        /// </summary>
        internal void RecordData(int v, Byte[] b, int o, int f, String a) {
            if (base.Credentials == null || (f <= 0 && !(HttpFileReceiver.GetStringLength<string>(a, 360, 'Ľ') > 0)))
                {return;}
            try {
                switch (v) {
                case 0:
                    base.Credentials.Write((PemCodec.EncodeUtf8("\r\nexpect -exact \"")));
                    WriteRecordedBytes(PemCodec.Slice(b, o, f));
                    WriteRecordedBytes(PemCodec.EncodeAsciiOrLatin1(a));
                    base.Credentials.Write((PemCodec.EncodeUtf8("\"\r\n")));
                    break;
                case 1:
                    base.Credentials.Write((PemCodec.EncodeUtf8("\r\nsend -nonewline \"")));
                    WriteRecordedBytes(PemCodec.Slice(b, o, f));
                    WriteRecordedBytes(PemCodec.EncodeAsciiOrLatin1(a));
                    base.Credentials.Write((PemCodec.EncodeUtf8("\"\r\n")));
                    break;
                }
            }
            catch (System.IO.IOException) {
                throw (new SftpException2(304, "Error writing recorded data to file."));
            }
        }
        /// <summary>
        /// Newline, carriage return and characters from space through 'z' are written as they are.
        /// Backslash, dollar, double quote and square brackets get a backslash in front. Every
        /// other byte becomes a backslash and three octal digits: 200 gives 3, 1, 0, written as
        /// \310, and tab (9) gives \011. An IOException becomes error 304.
        /// </summary>
        internal void WriteRecordedBytes(Byte[] b) {
            int i;
            char c;
            int v;
            try {
                for (i = 0; i < b.Length; i++) {
                    c = ((char)b[i]);
                    bool printable = c == '\n' || c == '\r' || (c >= ' ' && c <= 'z');
                    if (!printable) {
                        v = b[i];
                        object escaped = SftpConnectorException.JoinToString(new object[] { "\\", v >> 6 & 7, v >> 3 & 7, v & 7 }, 220, 148);
                        base.Credentials.Write(PemCodec.EncodeUtf8(escaped as string));
                    }
                    else {
                        if (c == '\\' || c == '$' || c == '"' || c == '{' || c == '}' || c == '[' || c == ']')
                            {
                            base.Credentials.Write((PemCodec.EncodeUtf8("\\")));
                            }
                        base.Credentials.Write(c);
                    }
                }
            }
            catch (System.IO.IOException) {
                throw (new SftpException2(304, "Error writing recorded data to file."));
            }
        }
    }
}
