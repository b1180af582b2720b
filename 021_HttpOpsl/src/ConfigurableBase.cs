namespace HttpOpsl
{

using System;
using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Holds common synchronization data, error status and configuration of HttpOps calls. Resources allocated by this
	/// instance must be released by disposing it.
	/// </summary>
	internal class ConfigurableBase : System.IDisposable
	{
		/// <summary>
		/// True when running on the Mono runtime.
		/// </summary>
		protected static bool IsMono;

		/// <summary>
		/// Empty buffer used for resetting. Internal use.
		/// </summary>
		public static byte[] EmptyBytes;

		/// <summary>
		/// Empty buffer used for resetting. Internal use.
		/// </summary>
		public static char[] EmptyChars;

		/// <summary>
		/// Carriage return.
		/// </summary>
		public static byte[] CarriageReturnBytes;

		/// <summary>
		/// Line feed.
		/// </summary>
		public static byte[] LineFeedBytes;

		/// <summary>
		/// Carriage return and line feed.
		/// </summary>
		public static byte[] CrLfBytes;

		/// <summary>
		/// Header/body separator.
		/// </summary>
		public static byte[] DoubleCrLfBytes;

		/// <summary>
		/// Line separator.
		/// </summary>
		public static string NewLine;

		/// <summary>
		/// Line separator.
		/// </summary>
		public static byte[] NewLineBytes;

		/// <summary>
		/// File separator.
		/// </summary>
		public static string Backslash;

		/// <summary>
		/// Use of the platform security API.
		/// </summary>
		public static bool UsePlatformSecurityApi;

		/// <summary>
		/// FIPS mode.
		/// </summary>
		public static bool UseFipsCompliantApi;

		internal BracketList threadStack;
		internal string RecordFilePath;
		internal bool isLocked;
		internal int pendingCount;
		internal long startTicks;
		internal byte[] pendingBytes;
		internal bool isOpen;
		internal bool isClosed;
		internal int position;
		internal int length;
		internal bool isCompleted;
		internal bool isRunning;
		internal bool isEchoEnabled;
		internal BracketList outputStack;
		internal int exitCode;
		internal int retries;
		internal string prompt;
		internal string hostName;
		internal string userName;
		internal bool isBusy;
		internal string cipherName;
		internal X509Store certificateStore;
		internal OperationHandler output;
		internal int sequence;
		internal OperationHandler inputQueue;
		internal bool isPaused;
		internal bool isConnected;

		/// <summary>
		/// Returns true when running on the Mono runtime.
		/// </summary>
		public static bool GetIsMono()
		{
			bool result = IsMono;
			return result;
		}

		/// <summary>
		/// Returns true on a Win32 or compatible platform.
		/// </summary>
		public static bool IsWindowsPlatform()
		{
			PlatformID platform = Environment.OSVersion.Platform;
			// Win32S, Win32Windows and WinCE count as Windows too, so any non-NT Windows platform
			// also returns true.
			bool result = platform == PlatformID.Win32NT || platform == PlatformID.Win32S || platform == PlatformID.Win32Windows || platform == PlatformID.WinCE;
			return result;
		}

		/// <summary>
		/// Enables or disables use of the platform security API.
		/// </summary>
		public static void SetPlatformSecurityApi(bool enable)
		{
			if (enable)
			{
				string message = "The 'UsePlatformSecurityAPI' functionality is unavailable in current platform.";
				// Enabling is refused only on Mono away from Windows; disabling is always accepted
				// and never throws.
				if (GetIsMono() && !IsWindowsPlatform())
				{
					throw new HttpOpsException(702, message);
				}
			}
			// Reached only when the check passed or the flag is being cleared, so a failed enable
			// leaves the previous value unchanged.
			UsePlatformSecurityApi = enable;
		}

		static ConfigurableBase()
		{
			IsMono = false;
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			CarriageReturnBytes = new byte[1];
			LineFeedBytes = new byte[1];
			CrLfBytes = new byte[2];
			DoubleCrLfBytes = new byte[4];
			// Defaults to the platform API; the Mono check below may turn it off for non-Windows
			// hosts.
			UsePlatformSecurityApi = true;
			UseFipsCompliantApi = false;

			CarriageReturnBytes[0] = (byte)'\r';
			LineFeedBytes[0] = (byte)'\n';
			CrLfBytes[0] = (byte)'\r';
			CrLfBytes[1] = (byte)'\n';
			DoubleCrLfBytes[0] = (byte)'\r';
			DoubleCrLfBytes[1] = (byte)'\n';
			DoubleCrLfBytes[2] = (byte)'\r';
			DoubleCrLfBytes[3] = (byte)'\n';

			//line/file separators
			NewLine = "\r\n";
			// Derived from NewLine, so it must be assigned after NewLine; it holds the same two
			// bytes as CrLfBytes.
			NewLineBytes = CertificateCodec.EncodeUtf8(NewLine);
			Backslash = "\\";

			// Any failure here is swallowed so that type initialization still completes and the
			// Mono detection below still runs.
			try
			{
				LegacyKeyDecoder.GetConfigSection("MelmeTro.Platform.Platform, MelmeTro.System", 853, 889);
			}
			catch (System.Exception)
			{
			}
			// The Mono runtime exposes the type "Mono.Runtime"; on Microsoft .NET the lookup
			// returns null.
			if (Type.GetType("Mono.Runtime") != null)
			{
				IsMono = true;
				// On Mono the platform security API stays enabled only when the host is Windows.
				UsePlatformSecurityApi = IsWindowsPlatform();
			}
		}

		/// <summary>
		/// Forces the managed security implementation.
		/// </summary>
		public void SetUseManagedFallback(bool value)
		{
			useManagedFallback = value;
		}

		/// <summary>
		/// Returns true if the managed security implementation is used.
		/// </summary>
		public bool ShouldUseManagedFallback()
		{
			// The managed implementation is used when it is forced per instance or when the
			// platform API is off globally.
			bool result = useManagedFallback || !UsePlatformSecurityApi;
			return result;
		}

		public bool isVerbose = false;

		/// <summary>
		/// Character set settings.
		/// </summary>
		protected internal MimeHeaderCodec valueStore = new MimeHeaderCodec(false);

		/// <summary>
		/// Last error encountered by the instance.
		/// </summary>
		protected internal HttpOpsException lastError = null;

		/// <summary>
		/// Error provided by the security API.
		/// </summary>
		protected internal HttpOpsException pendingError = null;

		/// <summary>
		/// Disposed flag.
		/// </summary>
		protected internal bool isDisposed = false;

		/// <summary>
		/// Synchronization object.
		/// </summary>
		protected internal object syncRoot = null;

		protected internal bool useManagedFallback = false;

		/// <summary>
		/// Constructs the instance with the given synchronization object.
		/// </summary>
		/// <param name="syncObject">synchronization object; if null, results in exception being thrown</param>
		protected internal ConfigurableBase(object syncObject)
		{
			// Null is rejected before anything else runs, so every later lock (syncRoot) has an
			// object to lock on.
			SetSyncRoot(syncObject);
			// The initial charset mode comes from a virtual call, so an override runs before the
			// derived constructor body has set its own fields.
			SetTimeoutMilliseconds(GetCodePageFlag());
		}

		/// <summary>
		/// Automatically disposes underlying resources.
		/// </summary>
		~ConfigurableBase()
		{
			try
			{
				// A finalizer must not throw, so any failure from Dispose is dropped here.
				Dispose();
			}
			catch (System.Exception)
			{
				//Exception suppressed, nothing to do
			}
		}

		/// <summary>
		/// Frees allocated resources.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Passes true only on the first call; later calls pass false, so overrides can
				// skip work that is already done.
				ReleaseResources(!isDisposed);
			}
			finally
			{
				// Set in finally so the instance counts as disposed even when ReleaseResources
				// throws.
				isDisposed = true;
				// Once disposed, the finalizer must not run Dispose again.
				System.GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Frees or closes instance-associated underlying resources.
		/// </summary>
		public virtual void ReleaseResources(bool disposing)
		{
		}

		/// <summary>
		/// Saves synchronizing object.
		/// </summary>
		public void SetSyncRoot(object syncObject)
		{
			if (syncObject == null)
			{
				throw new HttpOpsException(202, "Synchronization object cannot be null.");
			}
			syncRoot = syncObject;
		}

		/// <summary>
		/// Depending on platform and its settings selects default charset mode.
		/// </summary>
		protected internal virtual int GetCodePageFlag()
		{
			int mode;
			// Mode 1 is chosen only when the reported code page is 932; every other code page
			// gives mode 0.
			if (CertificateCodec.GetUtf8Encoding().CodePage == 932)
			{
				mode = 1;
			}
			else
			{
				mode = 0;
			}
			return mode;
		}

		/// <summary>
		/// If true, allows operations causing use of GUI.
		/// </summary>
		public virtual void SetGuiAvailable(bool available)
		{
		}

		/// <summary>
		/// Returns true if operations causing use of GUI are allowed.
		/// </summary>
		public virtual bool IsGuiAvailable()
		{
			bool result = false;
			return result;
		}

		/// <summary>
		/// Sets the charset mode.
		/// </summary>
		public virtual void SetTimeoutMilliseconds(int mode)
		{
			valueStore.IntToText(mode);
		}

		/// <summary>
		/// Returns the charset mode.
		/// </summary>
		public virtual int GetTimeoutMilliseconds()
		{
			int result = valueStore.GetMode();
			return result;
		}

		/// <summary>
		/// Sets the charset.
		/// </summary>
		public virtual void SetEncodingName(string name)
		{
			valueStore.StringToBytes(name);
		}

		/// <summary>
		/// Gets the charset.
		/// </summary>
		public virtual string GetEncodingName()
		{
			string result = valueStore.GetUtf8Encoding();
			return result;
		}

		/// <summary>
		/// Saves the first failure passed as exception. A null argument clears the saved failure.
		/// </summary>
		public virtual void RecordException(System.Exception exception)
		{
			// The lock keeps the check of lastError and its assignment atomic against other
			// threads that record errors.
			lock (syncRoot)
			{
				if (exception == null)
				{
					lastError = null;
				}
				else if (lastError == null)
				{
					// Other exception types are wrapped so that lastError always holds an
					// HttpOpsException.
					lastError = exception is HttpOpsException ? (HttpOpsException)exception : new HttpOpsException(exception);
				}
			}
		}

		/// <summary>
		/// Returns the saved error.
		/// </summary>
		protected internal HttpOpsException GetLastError()
		{
			System.Exception error = lastError;
			return error as HttpOpsException;
		}

		/// <summary>
		/// If there is a saved error information, throw corresponding exception. Does nothing otherwise.
		/// If exception thrown, clears the error information.
		/// </summary>
		protected internal void ThrowPendingErrors()
		{
			lock (syncRoot)
			{
				// throw local error first
				if (lastError != null)
				{
					try
					{
						// The finally clears the field while the exception propagates, so each
						// saved error is thrown only once.
						throw lastError;
					}
					finally
					{
						lastError = null;
					}
				}

				// throw security API error after local failure cleared, if any
				if (pendingError != null)
				{
					try
					{
						throw pendingError;
					}
					finally
					{
						pendingError = null;
					}
				}
			}
		}

		/// <summary>
		/// Sets or queries a config property.
		/// </summary>
		protected internal virtual string ApplyConfigProperty(ParameterSet parameter)
		{
			string result = "";
			if (parameter.Matches("UsePlatformSecurityAPI"))
			{
				if (parameter.IsQuery())
				{
					result = "" + UsePlatformSecurityApi;
				}
				else
				{
					SetPlatformSecurityApi(parameter.GetBool());
				}
			}
			else if (parameter.Matches("UseInternalSecurityAPI") || parameter.Matches("UseManagedSecurityAPI"))
			{
				if (parameter.IsQuery())
				{
					// Both aliases report and set the inverse of UsePlatformSecurityApi.
					result = "" + !UsePlatformSecurityApi;
				}
				else
				{
					SetPlatformSecurityApi(!parameter.GetBool());
				}
			}
			else if (parameter.Matches("UseFIPSCompliantAPI"))
			{
				if (parameter.IsQuery())
				{
					result = "" + UseFipsCompliantApi;
				}
				else
				{
					UseFipsCompliantApi = parameter.GetBool();
					// The static flag and the crypto provider are updated together so that they
					// stay in agreement.
					CryptoProviderBase.SetFipsCompliant(UseFipsCompliantApi);
				}
			}
			else if (parameter.Matches("CryptoProvider"))
			{
				if (parameter.IsQuery())
				{
					result = CryptoProviderBase.GetProvider().GetName();
				}
				else
				{
					CryptoProviderBase.SetProvider(parameter.GetValue());
				}
			}
			else if (parameter.Matches("charset") || parameter.Matches("encoding"))
			{
				if (parameter.IsQuery())
				{
					result = GetEncodingName();
				}
				else
				{
					SetEncodingName(parameter.GetString());
				}
			}
			else if (parameter.Matches("charsetmode"))
			{
				if (parameter.IsQuery())
				{
					result = "" + GetTimeoutMilliseconds();
				}
				else
				{
					SetTimeoutMilliseconds(parameter.GetInt());
				}
			}
			else
			{
				// Names that match no branch fail here, so derived overrides must hand their own
				// unknown names to this method last.
				throw new HttpOpsException(202, "Unknown config property name \"" + parameter.GetName() + "\".");
			}
			return result;
		}

		/// <summary>
		/// Sets or queries a config property given as text.
		/// </summary>
		public string ConfigureProperty(string setting)
		{
			string result = this.ApplyConfigProperty(new ParameterSet(setting));
			return result;
		}

		/// <summary>
		/// Updates last error's content.
		/// </summary>
		public void ReportError(HttpOpsException error)
		{
			if (error != null)
			{
				OnError(error.ReadErrorCode(), error.ReadMessage());
			}
			else
			{
				OnError(0, "OK");
			}
		}

		/// <summary>
		/// Update last error's content. Virtual method.
		/// </summary>
		public virtual void OnError(int code, string message)
		{
		}

		/// <summary>
		/// Returns the length of the string.
		/// </summary>
		public int GetStringLength(string text)
		{
			int result = text.Length;
			return result;
		}

		/// <summary>
		/// Case-sensitive comparison of char strings.
		/// Sign represents lexicographic order.
		/// </summary>
		public virtual int CompareStrings(string first, string second)
		{
			int result = string.Compare(first, second, System.StringComparison.Ordinal);
			return result;
		}

		/// <summary>
		/// Case-insensitive comparison of char strings.
		/// Sign represents lexicographic order.
		/// </summary>
		public virtual int CompareNormalized(string first, string second)
		{
			// ToLower uses the current culture, so the result can vary with the thread culture; a
			// null argument throws.
			int result = CompareStrings(first.ToLower(), second.ToLower());
			return result;
		}

		/// <summary>
		/// Case-insensitive comparison of char substrings.
		/// Sign represents lexicographic order.
		/// </summary>
		public virtual int CompareSubstringIgnoreCase(string first, string second, int count)
		{
			// Each string is cut to at most count characters, e.g. "abcdef" and "abcxyz" with
			// count 3 both become "abc" and compare as 0.
			int length1 = Math.Min(first.Length, count);
			int length2 = Math.Min(second.Length, count);
			int result = CompareStrings(CertificateCodec.Substring(first.ToLower(), 0, length1), CertificateCodec.Substring(second.ToLower(), 0, length2));
			return result;
		}

		/// <summary>
		/// Compares case-sensitive char substrings.
		/// Sign represents lexicographic order.
		/// </summary>
		public virtual int CompareSubstring(string first, string second, int count)
		{
			int length1 = Math.Min(first.Length, count);
			int length2 = Math.Min(second.Length, count);
			int result = CompareStrings(CertificateCodec.Substring(first, 0, length1), CertificateCodec.Substring(second, 0, length2));
			return result;
		}
	}
}
