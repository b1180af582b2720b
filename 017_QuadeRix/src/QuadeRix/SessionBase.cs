using System;
using System.Runtime.ConstrainedExecution;
namespace QuadeRix
{
	/// <summary>
	/// Base for network sessions. It provides a synchronization object, error storage,
	/// configuration properties and methods to convert data types.
	/// </summary>
	internal class SessionBase : System.IDisposable
	{
		public const int CodeNone = 0;

		public const int CodeInvalidState = 508;

		public const int CodeTimeout = 201;

		public const int CodeNullSync = 202;

		public const int CodeNotConnected = 285;

		public const int CodeInterrupted = 301;

		public const int CodeRecordError = 303;

		public const int CodeWriteError = 304;

		public const int CodeReadError = 305;

		public const int CodeClosed = 306;

		public const int CodeUnsupported = 699;

		public const int CodeProtocol = 700;

		public const int CodeAborted = 702;

		public const int NoTimeout = -1;

		protected internal const int MaxBufferSize = 65536;

		public const string EmptyString = "";

		public const int CarriageReturnChar = 13;

		public const int LineFeedChar = 10;

		public const string CarriageReturn = "\r";

		public const string LineFeed = "\n";

		public const string NewLine = "\r\n";

		public const string ColonSeparator = ":";

		public const int ModeOne = 1;

		public const int ModeTwo = 2;

		public const int ModeThree = 3;

		public const int StateIdle = 0;

		public const int StateActive = 1;

		public const int StateWaiting = 2;

		public const int StateDone = 3;

		public const int KindZero = 0;

		public const int KindOne = 1;

		public const int KindTwo = 2;

		public const int KindThree = 3;

		public const int KindNone = 0;

		protected static bool isMonoRuntime;

		public static byte[] emptyBytes;

		public static char[] emptyChars;

		public static byte[] crLfBytesCr;

		public static byte[] lfBytes;

		public static byte[] crLfBytes;

		public static byte[] crLfBytesFull;

		public static string newLineText;

		public static byte[] newLineData;

		public static string backslashText;

		public static bool usePlatformSecurity;

		public static bool useFipsCompliant;

		public bool disposed;

		protected internal MailHeaderCodec timeoutWaiter;

		protected internal ConnectionException lastError;

		protected internal ConnectionException pendingError;

		protected internal bool isDisposed;

		protected internal object syncObject;

		internal TextBuffer3 charBuffer;

		internal int blockingMode;

		/// <summary>Returns whether the code runs on the Mono runtime.</summary>
		public static bool GetSignatureAlgorithm()
		{
			bool @out = isMonoRuntime;
			return @out;
		}

		static SessionBase()
		{
			isMonoRuntime = false;
			emptyBytes = new byte[0];
			emptyChars = new char[0];
			crLfBytesCr = new byte[1];
			lfBytes = new byte[1];
			crLfBytes = new byte[2];
			crLfBytesFull = new byte[4];
			usePlatformSecurity = true;
			useFipsCompliant = false;
			crLfBytesCr[0] = CarriageReturnChar;
			lfBytes[0] = LineFeedChar;
			crLfBytes[0] = CarriageReturnChar;
			crLfBytes[1] = LineFeedChar;
			crLfBytesFull[0] = CarriageReturnChar;
			crLfBytesFull[1] = LineFeedChar;
			crLfBytesFull[2] = CarriageReturnChar;
			crLfBytesFull[3] = LineFeedChar;
			newLineText = NewLine;
			newLineData = EncodingHelper.EncodeDefault(newLineText);
			backslashText = "\\";
			// Any exception thrown while reading this configuration section is swallowed, so a
			// failure here never stops the type initializer.
			try
			{
				Worksheet.RowColumnFormats.ReadConfigSection<string>("", 277, 'Ĵ');
			}
			catch (System.Exception)
			{
			}

			// Mono is detected by looking up the "Mono.Runtime" type; when it is found, the
			// platform security API is turned off by default.
			if ((object)XmlDecryptionHandler.ResolveType<string>("Mono.Runtime", 146, 238) != null)
			{
				isMonoRuntime = true;
				usePlatformSecurity = false;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="syncTarget">object to lock to in methods that can be invoked in two different threads.</param>
		protected internal SessionBase(object syncTarget)
		{
			disposed = false;
			timeoutWaiter = new MailHeaderCodec(false);
			lastError = null;
			pendingError = null;
			isDisposed = false;
			syncObject = null;
			// The sync object is set before anything else that locks, and a null target throws
			// with code 202.
			CloseConnection(syncTarget);
			// The initial charset mode comes from the platform default encoding: 1 for code page
			// 932, otherwise 0.
			SetTimeoutValue(GetDefaultEncoding());
		}

		~SessionBase()
		{
			try
			{
				// Exceptions are swallowed because an exception escaping a finalizer would end the
				// process.
				Dispose();
			}
			catch
			{
			}
		}

		///<summary>Disposes of this object</summary>
		public void Dispose()
		{
			try
			{
				// The flag passed in is true only on the first Dispose call, so derived cleanup
				// can tell a repeat call apart.
				DisposeManaged(!isDisposed);
			}
			finally
			{
				// Set in finally so the object counts as disposed even when derived cleanup
				// throws.
				isDisposed = true;
				MelmeTro.help.mft.pg_startoftpsendreceive_rst.ReleaseResource(this, 12, 74);
			}
		}

		///<summary>Clean up managed and unmanaged resources as needed in derived classes.</summary>
		/// <param name="disposing">Indicates whether the object has not been disposed yet.</param>
		public virtual void DisposeManaged(bool disposing)
		{
		}

		/// <summary>Returns the synchronization object.</summary>
		public object GetSyncObject()
		{
			object @out = syncObject;
			return @out;
		}

		/// <summary>Sets the synchronization object.</summary>
		/// <param name="value">Object to lock to.</param>
		public void CloseConnection(object value)
		{
			if (value == null)
			{
				throw new ConnectionException(CodeNullSync, "Synchronization object cannot be null.");
			}

			syncObject = value;
		}

		/// <summary>Returns 1 if the platform's default encoding uses code page 932, 0 otherwise.</summary>
		protected internal virtual int GetDefaultEncoding()
		{
			int @out;
			if (EncodingHelper.CreateDefaultEncoding().CodePage == 932)
			{
				@out = 1;
			}
			else
			{
				@out = 0;
			}

			return @out;
		}

		public virtual void SetMasterThread(bool value)
		{
		}

		public virtual bool IsMasterThread()
		{
			bool @out = false;
			return @out;
		}

		/// <summary>Sets the charset mode.</summary>
		public virtual void SetTimeoutValue(int value)
		{
			timeoutWaiter.SetMode(value);
		}

		/// <summary>Gets the charset mode.</summary>
		public virtual int GetTimeoutValue()
		{
			int @out = timeoutWaiter.GetFrameworkLabel();
			return @out;
		}

		/// <summary>Sets the charset.</summary>
		public virtual void SetCulture(string value)
		{
			timeoutWaiter.TryParseInt(value);
		}

		/// <summary>Gets the charset.</summary>
		public virtual string GetSigningCertificate()
		{
			string @out = timeoutWaiter.GetDefaultText();
			return @out;
		}

		/// <summary>Stores an exception that occurred, keeping the first one until it is thrown.</summary>
		/// <param name="value">The exception, or null to clear it.</param>
		public virtual void SetError(System.Exception value)
		{
			object lockTarget;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = syncObject, 'ƒ', 443);
			try
			{
				if (value == null)
				{
					lastError = null;
				}
				else if (lastError == null)
				{
					// Only the first error is kept; later errors are dropped until the stored one
					// is thrown or cleared. Non-connection exceptions are wrapped so callers
					// always get a ConnectionException.
					lastError = value is ConnectionException ? (ConnectionException)value : new ConnectionException(value);
				}
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockTarget, 'Ĥ', 291);
			}
		}

		/// <summary>Returns the stored exception, or null.</summary>
		protected internal ConnectionException GenerateKeyParameters()
		{
			ConnectionException @out = lastError;
			return @out;
		}

		/// <summary>Throws a stored exception, if any, and clears it.</summary>
		protected internal void ThrowPendingErrors()
		{
			object lockTarget;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockTarget = syncObject, 'ū', 322);
			try
			{
				// lastError is thrown ahead of pendingError. The finally clears the field while
				// the exception leaves, so each stored error is thrown only once. When both are
				// set, pendingError stays stored until the next call.
				if (lastError != null)
				{
					try
					{
						throw lastError;
					}
					finally
					{
						lastError = null;
					}
				}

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
			finally
			{
				ResponseWrapper.ReleaseLock<object>(lockTarget, 'á', 230);
			}
		}

		public void SetPendingError(ConnectionException value)
		{
			// Set without taking the lock, unlike SetError.
			pendingError = value;
		}

		/// <summary>Reads or writes a configuration property.</summary>
		/// <returns>The property's value when it is read, otherwise an empty string.</returns>
		protected internal virtual string ApplyConfigProperty(OptionSet option)
		{
			// Each branch reads the value when option.IsValueRequest() is true and writes it otherwise. A write
			// returns an empty string.
			if (option.Is("UsePlatformSecurityAPI"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)usePlatformSecurity, 150, 155);
				}

				usePlatformSecurity = option.AsBool();
			}
			else if (option.Is("UseManagedSecurityAPI"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)!usePlatformSecurity, 371, 382);
				}

				// The managed API flag is the inverse of the platform flag, so both names control
				// the same field; under Mono, which has no Windows security API (crypt32), the
				// managed API that the type's initializer chose stays.
				usePlatformSecurity = !option.AsBool() && !isMonoRuntime;
			}
			else if (option.Is("UseFIPSCompliantAPI"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)useFipsCompliant, 690, 703);
				}

				useFipsCompliant = option.AsBool();
				// The crypto provider is selected again straight away, so the FIPS setting applies
				// at once.
				CryptoProvider.SelectProvider(useFipsCompliant);
			}
			else if (option.Is("CryptoProvider"))
			{
				if (option.IsValueRequest())
				{
					return CryptoProvider.GetActiveProvider().GetProviderName();
				}

				CryptoProvider.ApplyProvider(option.AsString());
			}
			else if (option.Is("charset") || option.Is("encoding"))
			{
				if (option.IsValueRequest())
				{
					return GetSigningCertificate();
				}

				SetCulture(option.AsRawText());
			}
			else if (option.Is("charsetmode"))
			{
				if (option.IsValueRequest())
				{
					return (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetTimeoutValue(), 656, 669);
				}

				SetTimeoutValue(option.AsInt());
			}
			else
			{
				// Unknown names throw with code 202, the same code used for a null sync object.
				throw new ConnectionException(CodeNullSync, "Unknown config property name \"" + option.NameText() + "\".");
			}

			return "";
		}

		public string GetConfigValue(string value)
		{
			string @out = ApplyConfigProperty(new OptionSet(value));
			return @out;
		}

		/// <summary>Reports the result of an operation.</summary>
		/// <param name="error">The error, or null if the operation succeeded.</param>
		public void ReportResult(ConnectionException error)
		{
			if (error != null)
			{
				OnResult(error.ReadErrorCode(), error.Describe());
			}
			else
			{
				OnResult(0, "OK");
			}
		}

		public virtual void OnResult(int code, string text)
		{
		}

		public int AddSignedElementId(string text)
		{
			int @out = EncodeStream.GetStringLength<string>(text, 948, 899);
			return @out;
		}

		public virtual int CompareOrdinal(string first, string second)
		{
			int @out = RoutingFileService.CompareStrings<string, string>(first, second, System.StringComparison.Ordinal, 'ɾ', 'ɤ');
			return @out;
		}

		public virtual int CompareStrings(string first, string second)
		{
			// Both sides are passed through EncodeValue before the ordinal compare.
			int @out = CompareOrdinal(TransferEventsBase.EncodeValue<string>(first, 'Ȇ', 541), TransferEventsBase.EncodeValue<string>(second, 'ȁ', 538));
			return @out;
		}

		public virtual int CompareWithLength(string first, string second, int length)
		{
			// Each string is cut to at most length characters before the ordinal compare. For
			// example, "abcdef" against "abcxyz" with length 3 gives 0.
			int firstLength = MathHelper.ComputeMinimum(EncodeStream.GetStringLength<string>(first, 379, 332), length, 154, 156);
			int secondLength = MathHelper.ComputeMinimum(EncodeStream.GetStringLength<string>(second, 152, 175), length, 51, 53);
			int @out = CompareOrdinal(EncodingHelper.Substring(first, 0, firstLength), EncodingHelper.Substring(second, 0, secondLength));
			return @out;
		}

		/// <summary>Parses an integer value from the start of the passed String.</summary>
		/// <returns>The value, or 0 if none can be parsed.</returns>
		public int ParseInt(string text)
		{
			if (text == null || EncodeStream.GetStringLength<string>(text, 240, 199) == 0)
			{
				return 0;
			}

			int start = 0;
			// One leading sign is skipped so that the digit scan starts at the first digit.
			if (DotStuffedReader.CharAt<string>(text, 0, 'γ', 931) == '-')
			{
				start++;
			}
			else if (DotStuffedReader.CharAt<string>(text, 0, '̐', 768) == '+')
			{
				start++;
			}

			int end = start;
			// The scan stops at the first non-digit, so "12ab" gives 12 and "-7x" gives -7.
			while (end < EncodeStream.GetStringLength<string>(text, 302, 281)
				&& DotStuffedReader.CharAt<string>(text, end, 'Z', 74) >= '0'
				&& DotStuffedReader.CharAt<string>(text, end, 'é', 249) <= '9')
			{
				end++;
			}

			int @out;
			try
			{
				// The start is moved back over a '-' so that int.Parse sees the sign. A '+' stays
				// skipped.
				if (DotStuffedReader.CharAt<string>(text, 0, 'Ŗ', 326) == '-')
				{
					start--;
				}

				// Text with no digits, such as "-", or a number beyond the int range, makes Parse
				// throw, and the catch turns that into 0.
				@out = int.Parse(EncodingHelper.Substring(text, start, end));
			}
			catch (System.Exception)
			{
				@out = 0;
			}

			return @out;
		}

		public int ParseIntValue2(string text)
		{
			int @out = ParseInt(text);
			return @out;
		}

		/// <summary>Simply returns "1" or "0" for true or false respectively.</summary>
		public static string BoolToString(bool b)
		{
			// Config values are written as "1" or "0", not as "true" or "false".
			string @out = b ? "1" : "0";
			return @out;
		}

		/// <summary>Returns the integer as a String.</summary>
		public static string IntToString(int i)
		{
			string @out = (string)(object)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)i, 720, 733);
			return @out;
		}

		/// <summary>Returns the argument.</summary>
		public static string StringToString(string value)
		{
			string @out = value;
			return @out;
		}
	}
}
