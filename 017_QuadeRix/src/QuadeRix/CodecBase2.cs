/*
 * CipherRunner stores connection, socket, firewall and certificate settings, and has helpers that
 * turn a symmetric algorithm, key and IV into a decryptor. CodecBase2 builds on it with four jobs:
 * it keeps a timeout deadline, it keeps a stack of "master" threads, it reads and writes named
 * configuration properties, and it runs a wait step that can pump GUI messages. It can also record
 * traffic to a file as Expect-style expect/send lines. Before an operation, GetCompressionLevel
 * resets the deadline; WaitForEvents then feeds the remaining time to OnSocketTimeout, which
 * throws once that time is negative; NotifyTransfer pushes the deadline forward unless the timeout
 * is absolute. CodecBase holds shared line-ending constants and platform strings, and NodeBase2 is
 * a cloneable holder of XML tree navigation state.
 */
namespace QuadeRix
{
	using global::System;
	using global::System.ComponentModel;
	using global::System.IO;
	using global::System.Reflection;
	using global::System.Text;

	internal class CipherRunner : ProviderBase, global::System.IDisposable
	{
		// The decryptor helper the OpenPGP packets, the key codecs and the decrypting streams call
		// under these names (their encrypting sides call BlockDigest128.CreateTransform).
		internal static global::System.Security.Cryptography.ICryptoTransform x<T0>(T0 algorithm, byte[] key, byte[] iv, char marker, int seed) where T0 : global::System.Security.Cryptography.SymmetricAlgorithm
		{
			// The marker and seed arguments are ignored; the result is always the algorithm's
			// decryptor for the given key and IV.
			return algorithm.CreateDecryptor(key, iv);
		}

		internal static global::System.Security.Cryptography.ICryptoTransform CreateTransform<T0>(T0 algorithm, byte[] key, byte[] iv, char marker, int seed) where T0 : global::System.Security.Cryptography.SymmetricAlgorithm
		{
			// Despite its name this returns a decryptor, exactly as x does; marker and seed are
			// not used.
			return algorithm.CreateDecryptor(key, iv);
		}

		/// <summary>
		/// When true, ApplyMasterThread records the calling thread as master; SetSilent and
		/// GetSourcePath write and read it.
		/// </summary>
		internal bool useMasterThread;

		/// <summary>
		/// Set only through SetExtendedFlag; when true, OnSocketTimeout may pump GUI messages while
		/// it waits.
		/// </summary>
		internal bool guiAvailable;

		internal string recordFile;

		internal ArchiveWriter2 recorder;

		internal int localPort;

		internal global::System.Net.Sockets.Socket socket;

		internal string localHost;

		internal int remotePort;

		internal object userState;

		internal string remoteHost;

		internal int connectTimeout;

		internal bool isConnected;

		internal int bytesAvailable;

		internal byte[] receiveBuffer;

		internal int receiveOffset;

		internal bool isListening;

		internal bool keepAlive;

		internal bool linger;

		internal bool noDelay;

		internal byte[] sendBuffer;

		internal int sendOffset;

		internal int sendLength;

		internal bool isSending;

		internal int bufferSize;

		internal bool useIPv6;

		internal int socketState;

		internal IStreamSession session;

		internal bool acceptData;

		internal bool isClosing;

		internal global::System.Threading.WaitCallback readCallback;

		internal global::System.Threading.WaitCallback writeCallback;

		internal int maxLineLength;

		internal int lineOffset;

		internal int lingerTime;

		internal string eol;

		internal string firewallHost;

		internal string firewallUser;
		// The settings CertificateManager keeps on its base: store type, validity days, key bits,
		// comment of its public keys (CertComment), comment (SetComment) and X, cleared with them.
		internal int q;
		internal int J;
		internal int L;
		internal string P;
		internal string E;
		internal string X;

		protected internal CipherRunner(object owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Exceptions are swallowed here because an exception escaping a finalizer ends the
		/// process.
		/// </summary>
		~CipherRunner()
		{
			try
			{
				Dispose();
			}
			catch
			{
			}
		}

		public void Dispose()
		{
			try
			{
				// The first call passes true; because isDirty is set in the finally block, every
				// later call, including the one from the finalizer, passes false.
				Dispose4(!isDirty);
			}
			finally
			{
				isDirty = true;
				MelmeTro.help.mft.pg_startoftpsendreceive_rst.ReleaseResource(this, 989, 923);
			}
		}

		/// <summary>
		/// Does nothing here; CodecBase2 overrides it to interrupt a pending operation.
		/// </summary>
		public virtual void Dispose4(bool disposing)
		{
		}

		internal static System.Security.Cryptography.ICryptoTransform CreateDecryptor<T0>(T0 algorithm, byte[] key, byte[] iv, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			// Same behaviour as x and CreateTransform: key1 and key2 are ignored.
			return algorithm.CreateDecryptor(key, iv);
		}
	}

	internal class CodecBase2 : CipherRunner
	{
		internal const int LogTypeClient = 0;

		internal const int LogTypeServer = 1;

		internal const int LogTypeInfo = 2;

		/// <summary>
		/// Stays true after static construction; every instance passes it to SetExtendedFlag, so
		/// GUI pumping starts on unless a web request context is found.
		/// </summary>
		private static bool detectGui;

		/// <summary>
		/// The order matches LogTypeClient, LogTypeServer and LogTypeInfo, so those constants index
		/// it.
		/// </summary>
		internal static string[] LogTypeNames;

		protected internal TimeoutHandle timeoutHandle;

		/// <summary>
		/// Counted in timeoutUnit steps; 0 disables the deadline in Restart and WaitForEvents.
		/// </summary>
		protected internal int timeout;

		/// <summary>
		/// The ArrayUtil.A() value taken when the current wait window started, or 0 when there is
		/// no timeout.
		/// </summary>
		protected internal long deadline;

		protected internal bool absoluteTimeout;

		/// <summary>
		/// 1000 by default and 1 when TimeoutInMilliseconds is set, so timeout * timeoutUnit is the
		/// window length; 30 with 1000 gives 30000.
		/// </summary>
		protected internal int timeoutUnit;

		protected internal global::System.Threading.Thread masterThread;

		/// <summary>
		/// Holds earlier master threads, last in first out, for PopMasterThread to restore.
		/// </summary>
		private UntypedList threadStack;

		protected internal bool synchronizeEvents;

		/// <summary>
		/// Only stored and reported through the UseCustomAWTEventQueue property.
		/// </summary>
		private bool useCustomEventQueue;

		internal int status;

		internal TypedList<string> pendingLines;

		internal CharBuffer textBuffer;

		internal bool textMode;

		internal string lastLine;

		internal bool R;

		internal int readCount;

		internal int writeCount;

		internal int maxLength;

		internal bool B;

		internal string encodingName;

		internal bool echo;

		internal bool u;

		internal int retries;

		internal long bytesSent;

		internal long bytesReceived;

		internal int blockSize;

		internal bool binaryMode;

		internal int readOffset;

		internal int uy;

		internal byte[] M;

		internal int writeOffset;

		internal int uq;

		internal bool i;

		internal bool pendingWrite;

		internal int readTimeout;

		internal int writeTimeout;

		internal bool closed;

		internal bool aborted;

		internal ISegmentWriter y;

		internal bool logging;

		internal int logLevel;

		internal string logFile;

		internal global::nsoftware.Sys.Internal.Public.SecHandle securityHandle;

		internal CodecBase2(object owner)
			: base(owner)
		{
			timeoutHandle = null;
			timeout = 0;
			deadline = 0L;
			absoluteTimeout = false;
			timeoutUnit = 1000;
			masterThread = null;
			threadStack = new UntypedList();
			synchronizeEvents = false;
			useMasterThread = true;
			guiAvailable = false;
			useCustomEventQueue = true;
			recordFile = "";
			recorder = null;
			// A ProtocolException from GUI detection is swallowed so construction still succeeds;
			// guiAvailable keeps whatever value it had reached.
			try
			{
				SetExtendedFlag(detectGui);
			}
			catch (ProtocolException)
			{
			}
		}

		protected internal void SetSilent(bool value)
		{
			useMasterThread = value;
		}

		protected internal bool GetSourcePath()
		{
			bool value = useMasterThread;
			return value;
		}

		protected internal void EnableBuffer(bool value)
		{
			synchronizeEvents = value;
		}

		protected internal bool Finish()
		{
			bool value = synchronizeEvents;
			return value;
		}

		internal void ApplyMasterThread()
		{
			bool skip = !useMasterThread;
			if (!skip)
			{
				PushMasterThread(NetworkHelpers.GetCurrentThread());
			}
		}

		internal global::System.Threading.Thread GetResultChildren()
		{
			global::System.Threading.Thread thread = masterThread;
			return thread;
		}

		/// <summary>
		/// Nothing is pushed when the thread is already master, so repeated calls from one thread
		/// do not grow the stack.
		/// </summary>
		internal void PushMasterThread(global::System.Threading.Thread thread)
		{
			bool same = masterThread == thread;
			if (!same)
			{
				// The first push stores the initial null; from an empty start, pushing T1 and then
				// popping leaves masterThread null again.
				threadStack.Push(masterThread);
				masterThread = thread;
			}
		}

		internal void PopMasterThread()
		{
			bool empty = threadStack.CountItems() <= 0;
			if (!empty)
			{
				masterThread = (global::System.Threading.Thread)threadStack.GetAt(threadStack.CountItems() - 1);
				threadStack.RemoveIndex(threadStack.CountItems() - 1);
			}
			else
			{
				// Popping an empty stack clears the master thread instead of failing.
				masterThread = null;
			}
		}

		/// <summary>
		/// For each known name, reader.q() being true means the current value is returned as a
		/// string; otherwise the new value from reader.F() or reader.m() is stored and "" is
		/// returned. Unknown names go to the base class.
		/// </summary>
		protected internal override string ParseConfigProperty(ConfigReader reader)
		{
			if (reader.q("AbsoluteTimeout"))
			{
				if (reader.q())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetLastError(), 754, 767) as string;
				}
				SetBaseFlag(reader.F());
			}
			else if (reader.q("UseMasterThread"))
			{
				if (reader.q())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetSourcePath(), 644, 649) as string;
				}
				SetSilent(reader.F());
			}
			else if (reader.q("SynchronizeEvents"))
			{
				if (reader.q())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", Finish(), 1011, 1022) as string;
				}
				EnableBuffer(reader.F());
			}
			else if (reader.q("TimeoutInMilliseconds"))
			{
				if (reader.q())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", timeoutUnit == 1, 677, 680) as string;
				}
				// A true value makes timeout count milliseconds and a false one makes it count
				// seconds; a query answers whether the unit is 1.
				timeoutUnit = reader.F() ? 1 : 1000;
			}
			else if (reader.q("GuiAvailable"))
			{
				if (reader.q())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", IsGuiAvailable(), 307, 318) as string;
				}
				SetExtendedFlag(reader.F());
			}
			else if (reader.q("RecordToFile"))
			{
				if (reader.q())
				{
					// The record path is returned as it is, without the boolean-to-string
					// conversion used by the other properties.
					return this.GetBaseFlag();
				}
				this.SetRecordFile(reader.m());
			}
			else if (reader.q("UseCustomAWTEventQueue"))
			{
				if (reader.q())
				{
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetUseCustomEventQueue(), 706, 719) as string;
				}
				SetAutoCreate(reader.F());
			}
			else
			{
				return base.ParseConfigProperty(reader);
			}
			return "";
		}

		public virtual void SetBaseFlag(bool value)
		{
			absoluteTimeout = value;
		}

		public virtual bool GetLastError()
		{
			bool value = absoluteTimeout;
			return value;
		}

		public void SetRecordFile(string value)
		{
			recordFile = value;
		}

		public string GetBaseFlag()
		{
			string value = recordFile;
			return value;
		}

		/// <summary>
		/// Sets the timeout under the same syncRoot lock that the wait loop in OnSocketTimeout
		/// holds.
		/// </summary>
		public virtual void OnStateChanged(int value)
		{
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncRoot, '5', 28);
			try
			{
				timeout = value;
				NetworkHelpers.Release(syncRoot);
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockObject, 'ɾ', 633);
			}
		}

		public int IsMono()
		{
			int value = timeout;
			return value;
		}

		public bool GetUseCustomEventQueue()
		{
			bool value = useCustomEventQueue;
			return value;
		}

		public void SetAutoCreate(bool value)
		{
			useCustomEventQueue = value;
		}

		/// <summary>
		/// Runs before an operation under the lock: it registers the calling thread as master only
		/// when synchronizeEvents is set (and useMasterThread allows it), restarts the deadline,
		/// and clears lastError4.
		/// </summary>
		internal void GetCompressionLevel()
		{
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncRoot, 'ʽ', 660);
			try
			{
				bool skip = !synchronizeEvents;
				if (!skip)
				{
					ApplyMasterThread();
				}
				Restart();
				lastError4 = null;
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockObject, 'Ǟ', 473);
			}
		}

		internal virtual void Restart()
		{
			// With timeout 0 the deadline stays 0, which WaitForEvents and NotifyTransfer read as
			// "no timeout".
			deadline = timeout == 0 ? 0L : ArrayUtil.A();
		}

		public virtual void OnAbort()
		{
			Interrupt();
		}

		internal virtual void Interrupt()
		{
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncRoot, '̦', 783);
			try
			{
				// The interruption is stored as the last error rather than thrown here.
				SetLastError(new ProtocolException(ProviderBase.ErrorInvalidState, "Interrupted."));
				NetworkHelpers.Release(syncRoot);
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockObject, 'Ȏ', 521);
			}
		}

		private object GetHttpContext()
		{
			// Builds the assembly-qualified name of System.Web.HttpContext from two parts of the
			// runtime version. It then reads the static Current property by reflection, giving
			// null when the type or property is missing or no request is active.
			global::System.Version version = CmsDecryptor2.GetEnvironmentVersion(470, 'Ǝ');
			object[] parts = new object[5];
			parts[0] = "System.Web.HttpContext, System.Web, Version=";
			parts[1] = FieldInfoEncoder.N<global::System.Version>(version, 445, 507);
			parts[2] = ".";
			parts[3] = FindFunction.b<global::System.Version>(version, 'ǎ', 'Ơ');
			parts[4] = ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
			string typeName = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 316, 'ſ');
			global::System.Type type = XmlDecryptionHandler.ResolveType<string>(typeName, 415, 483) as global::System.Type;
			if (type != null)
			{
				PropertyInfo property = type.GetProperty("Current") as PropertyInfo;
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
				// Any failure counts as "no web context", which leaves GUI pumping enabled in
				// SetExtendedFlag.
				return GetHttpContext();
			}
			catch
			{
				return null;
			}
		}

		public override void Dispose4(bool disposing)
		{
			// Only an explicit first Dispose interrupts; the isDirty check also blocks a direct
			// second call.
			bool skip = !disposing || isDirty;
			if (!skip)
			{
				Interrupt();
			}
		}

		public override void SetExtendedFlag(bool value)
		{
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncRoot, 'Ƣ', 395);
			try
			{
				guiAvailable = value;
				bool skip = !value;
				if (!skip)
				{
					// Turning the flag on only holds when no HttpContext.Current exists, so code
					// running inside a web request never pumps GUI messages.
					guiAvailable = TryGetHttpContext() == null;
				}
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockObject, '˝', 730);
			}
		}

		public bool IsGuiAvailable()
		{
			bool value = guiAvailable;
			return value;
		}

		public virtual void NotifyTransfer(int count)
		{
			// This gives a sliding timeout: each transfer restarts the window unless
			// absoluteTimeout is set or no timeout is active. The count is not used.
			bool skip = absoluteTimeout || deadline == 0L;
			if (!skip)
			{
				Restart();
			}
		}

		public void DoEvents()
		{
			OnSocketTimeout(50);
		}

		internal void WaitForEvents()
		{
			// Example: timeout 30, timeoutUnit 1000, deadline 5000 and A() at 34000 give 5000 +
			// 30000 - 34000 = 1000 left. Once that goes negative, OnSocketTimeout throws a timeout
			// error; with no deadline, each call waits 100.
			int remaining = deadline == 0L ? 100 : (int)(deadline + timeout * timeoutUnit - ArrayUtil.A());
			OnSocketTimeout(remaining);
		}

		internal virtual void OnSocketTimeout(int wait)
		{
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = syncRoot, '®', 135);
			try
			{
				// A negative remaining wait means the deadline has passed, which is reported as
				// error 201.
				bool valid = wait >= 0;
				if (!valid)
				{
					throw new ProtocolException(201, "Timeout.");
				}
				// Pending errors are checked both before and after the wait, so an error raised
				// during the wait surfaces on this same call.
				this.ThrowPendingErrors();
				bool skip = !guiAvailable;
				if (!skip)
				{
					skip = !TbsEncoder.IsMessageLoop(64, 83);
					if (!skip)
					{
						ConnectionForwarder.PumpEvents(128, 190);
					}
				}
				skip = wait <= 0;
				if (!skip)
				{
					// Each wait is capped at 20, so callers looping on WaitForEvents re-check
					// errors and GUI messages at least that often. A wait of 0 does not sleep at
					// all.
					NetworkHelpers.Reserve(syncRoot, wait > 20 ? 20 : wait);
				}
				this.ThrowPendingErrors();
			}
			finally
			{
				global::System.Threading.Monitor.Exit(lockObject);
			}
		}

		internal void StartRecording()
		{
			// Any open recorder is closed first, and an empty path turns recording off.
			StopRecording();
			bool skip = EncodeStream.GetStringLength<string>(recordFile, 182, 129) <= 0;
			if (!skip)
			{
				try
				{
					recorder = new ArchiveWriter2(recordFile, true);
				}
				catch (IOException)
				{
					// A file that cannot be opened is reported as an invalid parameter.
					throw new ProtocolException(ProviderBase.ErrorInvalidParameter, "Error opening file to record.");
				}
			}
		}

		internal void StopRecording()
		{
			bool skip = recorder == null;
			if (!skip)
			{
				try
				{
					try
					{
						recorder.CloseStream();
					}
					catch (IOException)
					{
					}
				}
				finally
				{
					// Cleared in finally so later RecordData calls skip writing even when closing
					// failed.
					recorder = null;
				}
			}
		}

		internal void RecordBytes(int direction, byte[] data)
		{
			TraceData(direction, data, 0, data.Length);
		}

		internal void TraceData(int direction, byte[] data, int offset, int length)
		{
			RecordData(direction, data, offset, length, "");
		}

		internal void RecordData(int direction, byte[] data, int offset, int length, string suffix)
		{
			// Nothing is written without a recorder, or when there are no bytes and the suffix is
			// empty.
			bool skip = recorder == null || length <= 0 && !(EncodeStream.GetStringLength<string>(suffix, 38, 17) > 0);
			if (!skip)
			{
				try
				{
					switch (direction)
					{
					// Direction 0 is written as an expect line and direction 1 as a send line;
					// other values write nothing. Each entry starts with CRLF and is wrapped in
					// double quotes.
					case 0:
						recorder.uOW(DataCodec.EncodeDefault("\r\nexpect -exact \""));
						WriteEscaped(DataCodec.SliceBytes(data, offset, length));
						WriteEscaped(DataCodec.EncodeAsciiOrLatin1(suffix));
						recorder.uOW(DataCodec.EncodeDefault("\"\r\n"));
						break;
					case 1:
						recorder.uOW(DataCodec.EncodeDefault("\r\nsend -nonewline \""));
						WriteEscaped(DataCodec.SliceBytes(data, offset, length));
						WriteEscaped(DataCodec.EncodeAsciiOrLatin1(suffix));
						recorder.uOW(DataCodec.EncodeDefault("\"\r\n"));
						break;
					}
				}
				catch (IOException)
				{
					throw new ProtocolException(304, "Error writing recorded data to file.");
				}
			}
		}

		internal void WriteEscaped(byte[] data)
		{
			try
			{
				for (int index = 0; index < data.Length; index++)
				{
					char ch = (char)data[index];
					// Bytes outside space through 'z', except CR and LF, are written as a
					// backslash and three octal digits. For example, 27 becomes \033 and '|' (124)
					// becomes \174.
					bool printable = ch == '\n' || ch == '\r' || ch >= ' ' && !(ch > 'z');
					if (!printable)
					{
						int code = data[index];
						object[] parts = new object[4];
						parts[0] = "\\";
						parts[1] = code >> 6 & 7;
						parts[2] = code >> 3 & 7;
						parts[3] = code & 7;
						string escaped = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 748, 'ʯ');
						recorder.uOW(DataCodec.EncodeDefault(escaped));
					}
					else
					{
						// Backslash, $, double quote, braces and square brackets get a leading
						// backslash, so $ is written as \$ and the quoted string reads them
						// literally.
						bool plain = ch != '\\' && ch != '$' && ch != '"' && ch != '{' && ch != '}' && ch != '[' && !(ch == ']');
						if (!plain)
						{
							recorder.uOW(DataCodec.EncodeDefault("\\"));
						}
						recorder.WriteIntByte(ch);
					}
				}
			}
			catch (IOException)
			{
				throw new ProtocolException(304, "Error writing recorded data to file.");
			}
		}

		static CodecBase2()
		{
			// Runs once per type, before any instance constructor reads detectGui.
			detectGui = true;
			global::System.Array names = new string[3];
			(names as string[])[0] = "CLIENT";
			((string[])names)[1] = "SERVER";
			((string[])names)[2] = "INFO";
			LogTypeNames = names as string[];
		}
	}

	/// <summary>
	/// Carries an integer value plus a flag that starts false; the constructor sets only the value.
	/// </summary>
	internal sealed class TimeoutHandle
	{
		internal int Value;

		internal bool IsSet = false;

		internal TimeoutHandle(int value)
		{
			Value = value;
		}
	}

	internal class CodecBase
	{
		public const string Empty = "";

		public const char CR = '\r';

		public const char LF = '\n';

		public const char Space = ' ';

		public const char Tab = '\t';

		public const char Colon = ':';

		public const byte CRByte = 13;

		public const byte LFByte = 10;

		public const byte SpaceByte = 32;

		public const byte TabByte = 9;

		public const byte ColonByte = 58;

		public const string CRString = "\r";

		public const string LFString = "\n";

		public const string ColonString = ":";

		public const string CRLF = "\r\n";

		public const string Backslash = "\\";

		public static byte[] jfq;

		public static char[] EmptyChars;

		public static byte[] CRBytes;

		public static byte[] LFBytes;

		public static byte[] c;

		public static byte[] J;

		public static byte[] t;

		public static byte[] DoubleCRLFBytes;

		public static string Platform;

		public static byte[] PlatformBytes;

		public static string PlatformId;

		internal int statusCode;

		internal bool isActive;

		internal string statusText;

		internal bool isPending;

		public static string GetNamespaceUri()
		{
			global::System.IComparable text = HmacSha256.GetErrorText(229, 228);
			return (string)text;
		}

		public static string GetFirstChild()
		{
			// The result is "DN" followed by one part of the runtime version; it becomes
			// PlatformId.
			object text = string.Concat((object)"DN", (object)FieldInfoEncoder.N<global::System.Version>(CmsDecryptor2.GetEnvironmentVersion(54, 'n'), 523, 589));
			return text as string;
		}

		public static string GetPort()
		{
			string text = ".NET 2.0";
			return text;
		}

		public static int GetProxyServer()
		{
			// The major number of the operating system version.
			int major = SqlFunction.y<global::System.OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(22, 43), 721, 680).Major;
			return major;
		}

		static CodecBase()
		{
			jfq = new byte[0];
			EmptyChars = new char[0];
			object bytes = new byte[1];
			(bytes as byte[])[0] = 13;
			CRBytes = (byte[])bytes;
			bytes = new byte[1];
			(bytes as byte[])[0] = 10;
			LFBytes = (byte[])bytes;
			bytes = new byte[1];
			(bytes as byte[])[0] = 32;
			c = (byte[])bytes;
			bytes = new byte[1];
			(bytes as byte[])[0] = 9;
			J = (byte[])bytes;
			bytes = new byte[2];
			(bytes as byte[])[0] = 13;
			(bytes as byte[])[1] = 10;
			t = bytes as byte[];
			DoubleCRLFBytes = new byte[] { 13, 10, 13, 10 };
			// Platform must be set before PlatformBytes, which encodes it.
			Platform = GetNamespaceUri();
			PlatformBytes = DataCodec.EncodeDefault(Platform);
			PlatformId = GetFirstChild();
			// Any exception is swallowed so the type initializer cannot fail, since a failing
			// initializer would make every later use of CodecBase throw
			// TypeInitializationException.
			try
			{
				Worksheet.RowColumnFormats.ReadConfigSection<string>("", 293, 'Ą');
			}
			catch (global::System.Exception)
			{
			}
		}
	}

	/// <summary>
	/// Holds XML tree navigation state (root, current and parent nodes, depth, names, attributes
	/// and text) for subclasses.
	/// </summary>
	internal abstract class NodeBase2 : CodecBase, global::System.ICloneable
	{
		internal TreeNode2 rootNode;

		internal TreeNode2 currentNode;

		internal string xpath;

		internal XPathNode parentElement;

		internal XPathNode currentElement;

		internal XPathNode lastElement;

		internal XPathNode rootElement;

		internal int depth;

		internal string nodeName;

		internal string nodeNamespace;

		internal string nodePrefix;

		internal UntypedList attributeList;

		internal bool isBuilt;

		internal string textValue;

		internal string outerXml;

		internal string innerText;

		internal string subTree;

		internal int childCount;

		// The parent and previous sibling of a tree node.
		internal TreeNode2 ParentNode;

		internal NodeBase2 PreviousSibling;

		public virtual object Clone()
		{
			// The copy is shallow: node and list references such as rootNode and attributeList are
			// shared with the original.
			object copy = MemberwiseClone();
			return copy;
		}

		public override bool Equals(object obj)
		{
			// CodecBase does not override Equals, so equality is reference identity, matching the
			// hash code below.
			bool result = base.Equals(obj);
			return result;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}

		protected NodeBase2()
		{
		}
	}
}
