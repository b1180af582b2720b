/*
 * Holds the shared constants, runtime flags and per-connection state of a provider: numeric error
 * codes, CR/LF text and byte forms, a lock object, a character-set setting and the current error.
 * The static constructor fills the byte arrays and decides whether the platform security API is
 * used. Each instance must get a non-null synchronization object, because error handling locks on
 * it. Errors are recorded with SetLastError or SetPendingError and later raised in that order by
 * ThrowPendingErrors. Text configuration goes through GetConfigValue, which dispatches on the
 * property name in ParseConfigProperty.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal class ProviderBase
	{
		public const int SuccessCode = 0;

		public const int ErrorConnectionLost = 508;

		public const int ErrorBadHandshake = 201;

		public const int ErrorNullSyncObject = 202;

		public const int ErrorUnknownOption = 285;

		public const int ErrorInvalidState = 301;

		public const int ErrorInvalidParameter = 303;

		public const int ErrorTimeout = 304;

		public const int ErrorAuthFailed = 305;

		public const int ErrorCancelled = 306;

		public const int ErrorNotSupported = 699;

		public const int ErrorDataTruncated = 700;

		public const int ErrorProtocol = 702;

		public const int ErrorUnknown = -1;

		/// <summary>
		/// 1 &lt;&lt; 16, that is 65536 bytes.
		/// </summary>
		protected internal const int MaxBufferSize = (1 << 16);

		/// <summary>
		/// NULL string definition.
		/// </summary>
		public const string EmptyString = "";

		/// <summary>
		/// Carriage return (CR) control code value.
		/// </summary>
		public const int CarriageReturnCode = 13;

		/// <summary>
		/// Newline (LF) control code value.
		/// </summary>
		public const int LineFeedCode = (char) 10;

		/// <summary>
		/// Character string consisting of a carriage return character.
		/// </summary>
		public const string CarriageReturn = "\r";

		/// <summary>
		/// Character string consisting of a linefeed character.
		/// </summary>
		public const string LineFeed = "\n";

		/// <summary>
		/// Character string consisting of carriage return, linefeed
		/// in sequence. This is a composite of CarriageReturn + LineFeed.
		/// </summary>
		public const string NewLineText = "\r\n";

		/// <summary>
		/// Normal colon character string.
		/// </summary>
		public const string ColonText = ":"; /* Single colon           */

		public const int ReadModeFirst = 1;

		public const int ReadModeSecond = 2;

		public const int ReadModeThird = 3;

		public const int ModeZero = 0;

		public const int ModeOne = 1;

		public const int ModeTwo = 2;

		public const int ModeThree = 3;

		public const int KindZero = 0;

		public const int KindOne = 1;

		public const int KindTwo = 2;

		public const int KindThree = 3;

		public const int KindNone = 0;

		protected static bool IsMonoRuntime;
		public static byte[] EmptyBytes;
		public static char[] EmptyChars;
		public static byte[] CarriageReturnBytes;
		public static byte[] LineFeedBytes;
		public static byte[] CrLfBytes;
		public static byte[] DoubleCrLfBytes;
		public static string NewLine;
		public static byte[] NewLineBytes;
		public static string BackslashText;
		public static bool UsePlatformSecurityApi;
		public static bool UseManagedSecurityApi;

		internal NodeAttribute resultCodeHolder;
		internal TextBuilder connectionHolder;
		internal string lastMessage;
		internal int lastCountA;
		internal int lastCountB;

		public static bool IsMono()
		{
			bool result = IsMonoRuntime;
			return result;
		}

		/// <summary>
		/// Runs once before any static member is used, so the byte arrays and NewLine are ready for
		/// every instance.
		/// </summary>
		static ProviderBase()
		{
			IsMonoRuntime = false;
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			CarriageReturnBytes = new byte[1];
			LineFeedBytes = new byte[1];
			CrLfBytes = new byte[2];
			DoubleCrLfBytes = new byte[4];
			// Defaults to the platform API; the Mono check below can turn it off again.
			UsePlatformSecurityApi = true;
			UseManagedSecurityApi = false;
			CarriageReturnBytes[0] = (byte)CarriageReturnCode;
			LineFeedBytes[0] = (byte)LineFeedCode;
			CrLfBytes[0] = (byte)CarriageReturnCode;
			CrLfBytes[1] = (byte)LineFeedCode;
			DoubleCrLfBytes[0] = (byte)CarriageReturnCode;
			DoubleCrLfBytes[1] = (byte)LineFeedCode;
			DoubleCrLfBytes[2] = (byte)CarriageReturnCode;
			DoubleCrLfBytes[3] = (byte)LineFeedCode;
			NewLine = NewLineText;

			NewLineBytes = DataCodec.EncodeDefault(NewLine);

			BackslashText = "\\";

			try
			{
				Worksheet.RowColumnFormats.ReadConfigSection<string>("", 227, 'Â');
			}
			catch (System.Exception)
			{
			}
			// Type.GetType returns a non-null type only when the Mono runtime is loaded, and there
			// the platform security API is switched off.
			if (Type.GetType("Mono.Runtime") != null)
			{
				IsMonoRuntime = true;
				UsePlatformSecurityApi = false;
			}

		}

		public bool ShouldRetry = false;

		// Common attributes
		protected internal MimeEncodedWordCodec settings = new MimeEncodedWordCodec(false);

		// Current error object
		protected internal ProtocolException lastError4 = null;

		protected internal ProtocolException pendingError = null;
		protected internal bool isDirty = false;

		// Synchronization object
		protected internal object syncRoot = null;

		/// <summary>
		/// SetSyncRoot runs first, so a null lock object throws before the charset mode is applied.
		/// </summary>
		protected internal ProviderBase(object _obj)
		{
			SetSyncRoot(_obj);
			// The initial charset mode is derived from the default encoding's code page rather
			// than passed in.
			this.SetIntSetting(GetCodePageFlag());
		}

		public object GetSyncRoot()
		{
			return syncRoot;
		}
		public void SetSyncRoot(object _obj)
		{
			// Validate not null
			if (_obj == null)
			{
				throw new ProtocolException(ErrorNullSyncObject, "Synchronization object cannot be null.");
			}
			syncRoot = _obj;
		}
		protected internal virtual int GetCodePageFlag()
		{
			// Yields 1 when the default encoding is code page 932 and 0 for any other code page.
			int val = DataCodec.DefaultEncoding().CodePage == 932 ? 1 : 0;
			return val;
		}
		public virtual void SetExtendedFlag(bool newVal)
		{
		}
		public virtual void SetIntSetting(int newCharsetMode)
		{
			settings.SetMode(newCharsetMode);
		}
		public virtual int GetIntSetting()
		{
			int result = settings.GetMode();

			return result;
		}
		public virtual void SetStringSetting(string newValue)
		{
			settings.SetFromPath(newValue);
		}
		public virtual string GetStringSetting()
		{
			object ret = settings.GetCombined();
			// The "as" cast gives null when the combined value is not a string.
			return ret as string;
		}
		/// <summary>Sets current error status</summary>
		public virtual void SetLastError(System.Exception newObj)
		{
			// Locks on the object set by SetSyncRoot, which the constructor guarantees is not
			// null.
			lock (syncRoot)
			{
				if (newObj == null)
				{
					// Clear existing error
					lastError4 = null;
				}
				else
				{
					// Only the first error is kept; later errors are dropped until a null argument
					// clears the slot. Any exception that is not a ProtocolException is wrapped in
					// one.
					if (lastError4 == null)
					{
						// Set new error
						lastError4 = (newObj as ProtocolException) != null ? (ProtocolException) newObj : new ProtocolException(newObj);
					}
				}
			}
		}
		/// <summary>Gets current error status</summary>
		protected internal ProtocolException GetLastError()
		{
			ProtocolException Result = (ProtocolException)lastError4;
			return Result;
		}
		protected internal void ThrowPendingErrors()
		{
			// Throws at most one error per call: when lastError4 is set it is thrown and cleared
			// in the finally block, and pendingError stays for the next call.
			lock (syncRoot)
			{
				if (lastError4 != null)
				{
					try
					{
						throw ((ProtocolException)lastError4);
					}
					finally
					{
						lastError4 = null;
					}
				}
				if (pendingError != null)
				{
					try
					{
						throw ((ProtocolException)pendingError);
					}
					finally
					{
						pendingError = null;
					}
				}
			}
		}
		/// <summary>
		/// Stored without the lock, unlike SetLastError.
		/// </summary>
		public void SetPendingError(ProtocolException _value)
		{
			pendingError = _value;
		}
		/// <summary>
		/// Each branch matches a property name. When the argument-free q() returns true, the
		/// current value is returned as text; otherwise the value read from encArgs is stored and
		/// "" is returned. A name that matches no branch throws a ProtocolException.
		/// </summary>
		protected internal virtual string ParseConfigProperty(ConfigReader encArgs)
		{
			if (encArgs.q("UsePlatformSecurityAPI"))
			{
				if (!encArgs.q())
				{
					UsePlatformSecurityApi = encArgs.F();
				}
				else
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", UsePlatformSecurityApi, 426, 423);
			}
			else
			{
                if (encArgs.q("UseManagedSecurityAPI"))
                {
                    if (!encArgs.q())
                    {
                        // Both property names write the one field UsePlatformSecurityApi, with
                        // this one inverted. Setting UseManagedSecurityAPI to true therefore turns
                        // the platform API off, and UseManagedSecurityApi itself is left
                        // unchanged.
                        UsePlatformSecurityApi = !encArgs.F();
                    }
                    else
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", !UsePlatformSecurityApi, 769, 780);
                }
                else if (encArgs.q("charset") || encArgs.q("encoding"))
                {
                    if (!encArgs.q())
                    {
                        SetStringSetting(encArgs.m());
                    }
                    else
                        return GetStringSetting();
                }
                else if (encArgs.q("charsetmode"))
                {
                    if (!encArgs.q())
                    {
                        this.SetIntSetting(encArgs.D());
                    }
                    else
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetIntSetting(), 778, 775);
                }
                else
                {
                    throw new ProtocolException(ErrorNullSyncObject, "Unknown config property name \"" + encArgs.n() + "\".");
                }
            }

            return "";
        }

        public string GetConfigValue(string s)
        {
            return ParseConfigProperty(new ConfigReader(s));
        }

        /// <summary>
        /// A null exception is reported as code 0 with the text "OK".
        /// </summary>
        public void ReportException(ProtocolException e)
        {
            if (e != null)
            {
                OnError(e.GetErrorCode(), e.GetErrorMessage());
            }
            else
            {
                OnError(0, "OK");
            }
        }
        /// <summary>
        /// Does nothing here; it is the hook that ReportException calls for every report.
        /// </summary>
        public virtual void OnError(int destCode, string results)
        {
        }
        public int GetStringLength(string s)
        {
            int po = EncodeStream.GetStringLength<string>(s, 926, 937);
            return po;
        }
        public virtual int CompareIgnoreCase(string x, string y)
        {
            int uu = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(x, y, 678, '˚');
            return uu;
        }
        public virtual int CompareStrings(string x, string y)
        {
            int N = TransferEventsBase.EncodeValue<string>(x, 'Ȉ', 531).CompareTo(TransferEventsBase.EncodeValue<string>(y, 'Ǖ', 462));
            return N;
        }
        public virtual int CompareStringsLength(string x, string y, int length)
        {
            int cX = MathHelper.ComputeMinimum(EncodeStream.GetStringLength<string>(x, 953, 910), length, 877, 875);
            int cY = MathHelper.ComputeMinimum(EncodeStream.GetStringLength<string>(y, 577, 630), length, 789, 787);
            int N = (DataCodec.SubstringRange(x, 0, cX)).CompareTo(DataCodec.SubstringRange(y, 0, cY));
            return N;
        }
        /// <summary>
        /// Null or empty input gives 0. An optional leading sign is skipped, and i then moves past
        /// the run of digits that follows, stopping at the first other character.
        /// </summary>
        public int TryParseInt(string s)
        {
            if (s == null || EncodeStream.GetStringLength<string>(s, 433, 390) == 0)
                return 0;
            int i = 0, start = 0;
            if ('-' == DotStuffedReader.CharAt<string>(s, 0, '͂', 850))
                i++;
            else if ('+' == DotStuffedReader.CharAt<string>(s, 0, 'Ĳ', 290))
                i++;
            start = i;
            while (i < EncodeStream.GetStringLength<string>(s, 937, 926))
            {
                if (DotStuffedReader.CharAt<string>(s, i, 'ƽ', 429) < '0' || DotStuffedReader.CharAt<string>(s, i, 'Ą', 276) > '9')
                    break;
                i++;
            }
            try
            {
                // Moving start back puts a leading '-' into the parsed text, while a '+' stays
                // excluded. For "-42abc": i stops at 3 and start drops from 1 to 0, so "-42" is
                // parsed and -42 is returned.
                if ('-' == DotStuffedReader.CharAt<string>(s, 0, 'β', 930))
                    start--;
                int result = int.Parse(DataCodec.SubstringRange(s, start, i));
                return result;
            }
            catch (System.Exception)
            {
                return 0;
            }
        }
        public int ParseInteger(string s)
        {
            int po = TryParseInt(s);
            return po;
        }
        /// <summary>
        /// Booleans become the digit strings "1" and "0", not "True" and "False".
        /// </summary>
        public static string BoolToString(bool _value)
        {
            string Result = _value ? "1" : "0";
            return Result;
        }
        public static string IntToString(int _value)
        {
            return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", _value, 205, 192);
        }
        public static string AsString(string _value)
        {
            string Result = _value;
            return Result;
        }
    }
}
