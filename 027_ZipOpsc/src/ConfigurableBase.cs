/*
 * Shared base for configurable objects. A static constructor fills process-wide byte constants and
 * platform flags. Each instance keeps a charset setting store and a lock object. Exceptions raised
 * elsewhere are parked with RecordException and thrown later by ThrowPendingErrors under the same
 * lock. Settings are read and written by name through GetConfigValue and the virtual
 * ApplyConfigProperty, which either reports the current value or applies a new one.
 */
using System;

namespace ZipOpsc {
	/// <summary>
	/// Base class for all configurable instances. Handles the configuration
	/// and provides basic exception support. Provides synchronization support
	/// for inheriting classes.
	/// </summary>
	internal class ConfigurableBase : IDisposable {
		/// <summary>
		/// Static, so a single value is shared by every instance in the process; the static
		/// constructor sets it on Mono.
		/// </summary>
		protected static bool IsMonoRuntime = false;

		public static byte[] EmptyBytes = new byte[0];
		public static char[] EmptyChars = new char[0];
		/// <summary>
		/// Filled in the static constructor with 13 and 10 (carriage return, line feed);
		/// DoubleCrLfBytes holds that pair twice.
		/// </summary>
		public static byte[] CarriageReturnByte = new byte[1];
		public static byte[] LineFeedByte = new byte[1];
		public static byte[] CrLfBytes = new byte[2];
		public static byte[] DoubleCrLfBytes = new byte[4];
		public static string NewLine;
		public static byte[] NewLineBytes;
		public static string BackslashText;

		/// <summary>
		/// Process-wide flags: the static constructor clears PlatformSecurityEnabled on Mono, and
		/// ApplyConfigProperty can change both flags at any time.
		/// </summary>
		public static bool PlatformSecurityEnabled = true;
		public static bool FipsCompliantEnabled = false;
		internal ObjectList Gate = null;
		internal string RecordFilePath = null;
		internal ConstantTableC Owner;
		internal string ThreadUICulture = null;

		static ConfigurableBase() {
			// Define static default values for everything
			CarriageReturnByte[0] = 13;
			LineFeedByte[0] = 10;
			CrLfBytes[0] = 13;
			CrLfBytes[1] = 10;
			DoubleCrLfBytes[0] = 13;
			DoubleCrLfBytes[1] = 10;
			DoubleCrLfBytes[2] = 13;
			DoubleCrLfBytes[3] = 10;

			NewLine = "\r\n";
			NewLineBytes = PemEncoding.EncodeDefault(NewLine);
			BackslashText = @"\";
			try {
				QuadeRix.Worksheet.RowColumnFormats.ReadConfigSection<string>("os.name", 567, (char)523);
			} catch (Exception) {
			}

			// Type.GetType returns null unless the Mono runtime type is present, so only on Mono
			// is the platform security API switched off by default.
			if (Type.GetType("Mono.Runtime") != null) {
				IsMonoRuntime = true;
				PlatformSecurityEnabled=false;
			}

		}

		public bool IsInitialized=false;

		protected internal CharsetConverter SettingsStore = new CharsetConverter(false);
		protected internal ZipException PendingException = null;
		protected internal ZipException PendingError = null;
		protected internal bool IsDisposed = false;
		protected internal object SyncRoot = null;

		/// <summary>
		/// The lock object is set before anything else because RecordException, ThrowPendingErrors
		/// and subclass members lock on it; a null throws ZipException 202.
		/// </summary>
		protected internal ConfigurableBase(object synch) {
			SetSyncRoot(synch);
			SetIntSetting(GetDefaultEncodingFlag());
		}

		/// <summary>
		/// Exceptions are swallowed because one escaping a finalizer would end the process.
		/// </summary>
		~ConfigurableBase() {
			try {
				Dispose();
			} catch {
			}
		}

		public void Dispose() {
			try {
				// DisposeCore gets true only on the first call, while IsDisposed is still false;
				// the finally marks the object disposed and stops finalization even if DisposeCore
				// throws.
				DisposeCore(!IsDisposed);
			} finally {
				IsDisposed = true;
				GC.SuppressFinalize(this);
			}
		}

		public virtual void DisposeCore(bool throwException) {
			// dummy
		}

		public void SetSyncRoot(object synch) {

			if (synch == null) {
				throw new ZipException(202, "Synchronization object cannot be null.");
			}

			SyncRoot = synch;
		}

		protected internal virtual int GetDefaultEncodingFlag() {
			// Returns 1 when the default encoding's code page is 932, otherwise 0; the constructor
			// passes it as the initial charset mode.
			return PemEncoding.DefaultEncoding().CodePage == 932 ? 1 : 0;
		}

		public virtual void SetGuiAvailable(bool value) {
		}

		public virtual bool IsGuiAvailable() {
			return false;
		}

		public virtual void SetIntSetting(int value) {
			SettingsStore.SetMode(value);
		}

		public virtual int GetIntSetting() {
			return SettingsStore.GetMode();
		}

		public virtual void SetStringSetting(string value) {
			SettingsStore.SplitCharset(value);
		}

		public virtual string GetStringSetting() {
			return (string)SettingsStore.GetQualifiedName();
		}

		public virtual void RecordException(Exception value) {
			lock (SyncRoot) {
				if (value == null) {
					PendingException = null;
				} else {
					// Only the first exception is kept until it is thrown or cleared with null, so
					// later errors do not replace it; any other exception type is wrapped in a
					// ZipException.
					if (PendingException == null) {
						PendingException = value is ZipException ? (ZipException)value : new ZipException(value);
					}
				}
			}
		}

		protected internal void ThrowPendingErrors() {
			lock (SyncRoot) {
				if (PendingException != null) {
					try {
						// At most one exception leaves per call: the finally clears the field as
						// the throw propagates, so the next call raises PendingError.
						throw PendingException;
					} finally {
						PendingException = null;
					}
				}

				if (PendingError != null) {
					try {
						throw PendingError;
					} finally {
						PendingError = null;
					}
				}
			}
		}

		/// <summary>
		/// When config.IsFlag() is true, the current value is returned as text and nothing changes;
		/// otherwise the value is applied and "" is returned. Unknown names throw ZipException 202.
		/// Example: setting "UseManagedSecurityAPI" to true stores false in
		/// PlatformSecurityEnabled, and a later query returns "True".
		/// </summary>
		protected internal virtual string ApplyConfigProperty(ConfigPropertyReader config) {
			if (config.MatchesName("UsePlatformSecurityAPI")) {
				if (config.IsFlag()) {
					return "" + PlatformSecurityEnabled;
				}
				PlatformSecurityEnabled = config.AsBool();
			} else if (config.MatchesName("UseManagedSecurityAPI")) {
				if (config.IsFlag()) {
					return "" + !PlatformSecurityEnabled;
				}
				PlatformSecurityEnabled = !config.AsBool();
			} else if (config.MatchesName("UseFIPSCompliantAPI")) {
				if (config.IsFlag()) {
					return "" + FipsCompliantEnabled;
				}
				FipsCompliantEnabled = config.AsBool();
				// Changing the FIPS flag re-selects the crypto provider at once.
				QuadeRix.CryptoProvider.SelectProvider(FipsCompliantEnabled);
			} else if (config.MatchesName("CryptoProvider")) {
				if (config.IsFlag()) {
					return QuadeRix.CryptoProvider.GetActiveProvider().GetProviderName();
				}
				QuadeRix.CryptoProvider.ApplyProvider(config.Value());
			} else if (config.MatchesName("charset") || config.MatchesName("encoding")) {
				if (config.IsFlag()) {
					return GetStringSetting();
				}
				SetStringSetting(config.Value());
			} else if (config.MatchesName("charsetmode")) {
				if (config.IsFlag()) {
					return "" + GetIntSetting();
				}
				SetIntSetting(config.AsInt());
			} else {
				throw new ZipException(202, "Unknown config property name \"" + config.Key() + "\".");
			}

			return "";
		}

		public string GetConfigValue(string name) {
			ConfigPropertyReader config = new ConfigPropertyReader(name);
			// ApplyConfigProperty is virtual, so a subclass sees the name first and passes names
			// it does not know down to this class.
			return (String)ApplyConfigProperty(config);
		}

		public virtual void WriteMessage(int v, string r) {
		}

		public virtual int CompareStrings(string s1, string s2) {
			return String.CompareOrdinal(s1, s2);
		}

		public virtual int CompareInvariant(string s1, string s2) {
			// Both strings are lowercased with the current culture before the culture-sensitive
			// CompareTo; a null argument throws NullReferenceException.
			return s1.ToLower().CompareTo(s2.ToLower());
		}

		public virtual int ComparePrefix(string s1, string s2, int n) {
			// Each length is clamped to n, so a string shorter than n passes its own length: for
			// "ab" with n 3, i is 2.
			int i = Math.Min(s1.Length, n);
			int j = Math.Min(s2.Length, n);

			int result = PemEncoding.SubstringRange(s1, 0, i).CompareTo(PemEncoding.SubstringRange(s2, 0, j));
			return result;
		}
	}
}
