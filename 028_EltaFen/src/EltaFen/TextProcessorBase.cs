using System;
using System.Threading;

namespace EltaFen
{
	/// <summary>
	/// Base class providing error reporting, charset settings and string helpers.
	/// </summary>
	internal class TextProcessorBase
	{
		#region Members.

		internal int ByteCount;

		internal char Separator = (char)0;

		internal bool FlagPending = false;

		internal ConfigAttribute Reader = null;

		internal string Label = null;

		internal bool Closed;

		internal int Offset;

		#endregion

		#region Constructors.

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="syncRoot">Thread access synchronization object.</param>
		protected internal TextProcessorBase(object syncRoot)
		{
			// Initialize synchronization object.
			SetSyncRoot(syncRoot);

			// The stored int starts at 1 on hosts whose default code page is 932, otherwise at 0.
			// SetSyncRoot runs first so a null root fails before any state is set.
			SetStoredInt(IsShiftJisCodePage());
		}

		#endregion

		#region Methods.

		/// <summary>
		/// Thread access synchronization object.
		/// </summary>
		public object GetSyncRoot()
		{
		    return SyncRoot;
        }
 
		/// <summary>
		/// Configures thread access object.
		/// </summary>
		/// <param name="syncRoot">Synchronization object; must not be null.</param>
		public void SetSyncRoot(object syncRoot)
		{
			if (syncRoot == null)
			{
                // Every SetError and ThrowPendingErrors call locks on this object, so it may not
                // be null.
                throw new ArchiveException(CodeNullArgument, "Synchronization object cannot be null.");
			}

			SyncRoot = syncRoot;
		}

		/// <summary>
		/// Detects whether the host default code page is 932.
		/// </summary>
		/// <returns>1 for code page 932, otherwise 0.</returns>
		protected internal virtual int IsShiftJisCodePage()
		{
            // Code page 932 is Shift-JIS.
            if (CertificateCodec.DefaultEncoding().CodePage == 932)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		public virtual void SetFlagValue(bool auto)
		{
		}

		public virtual void SetStoredInt(int charsetMode)
		{
			Store.E(charsetMode);
		}

		public virtual int GetStoredInt()
		{
			return Store.p();
		}

		public virtual void SetStoredString(string charsetStr)
		{
			Store.w(charsetStr);
		}

		public virtual string GetStoredString()
		{
			return (string)Store.i();
		}

		/// <summary>
		/// Configures the thread most recent exception object.
		/// </summary>
		/// <param name="e">Most recent exception object, or null, if no exception occured.</param>
		public virtual void SetError(Exception e)
		{
			object syncRoot = SyncRoot;
			Monitor.Enter(syncRoot);

			try
			{
				// Passing null clears the pending primary error.
				if(e == null)
				{
					PrimaryError = null;
				}
				else
				{
					// Is first raised exception?
					if(PrimaryError == null)
					{
						// Other exception types are wrapped, so PrimaryError is always an
						// ArchiveException.
						PrimaryError = e is ArchiveException ? (ArchiveException)e : new ArchiveException(e);
					}
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Detects the thread most recent exception object.
		/// </summary>
		/// <returns>Thread most recent exception object, or null, if no exception occured.</returns>
		protected internal ArchiveException GetError()
		{
			return PrimaryError as ArchiveException;
		}

		/// <summary>
		/// Throws and clears the pending exception objects.
		/// </summary>
		protected internal void ThrowPendingErrors()
		{
			object syncRoot = SyncRoot;
			Monitor.Enter(syncRoot);
			try
			{
				// The inner finally clears the field before the exception leaves, so each error is
				// thrown at most once. If a primary error is thrown, any secondary error stays
				// pending for the next call.
				if(PrimaryError != null)
				{
					try
					{
						throw PrimaryError;
					}
					finally
					{
						PrimaryError = null;
					}
				}

				if(SecondaryError != null)
				{
					try
					{
						throw SecondaryError;
					}
					finally
					{
						SecondaryError = null;
					}
				}
			}
			finally
			{
				// The lock is released even while a pending error is propagating.
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Configures the thread most recent validation exception object.
		/// </summary>
		/// <param name="e">Most recent validation exception object, or null, if no exception occured.</param>
		public void SetSecondaryError(ArchiveException e)
		{
            // This setter takes no lock, unlike SetError.
            SecondaryError = e;
		}

		/// <summary>
		/// Reads or writes a config property.
		/// </summary>
		/// <param name="config">Property to process.</param>
		protected internal virtual string ParseConfigProperty(SettingParser config)
		{
			// When IsEnabled is true the property is read and its current value returned.
			// Otherwise the property is written and the method returns an empty string.
			if (config.MatchesName("UsePlatformSecurityAPI"))
			{
				if(config.IsEnabled())
				{
                    return PlatformSecurity.ToString();
				}
				else
				{
					PlatformSecurity = config.GetBoolean();
				}
			}
			else if (config.MatchesName("UseManagedSecurityAPI"))
			{
				if(config.IsEnabled())
				{
                    // UseManagedSecurityAPI is the inverse view of the same PlatformSecurity flag.
                    return (!PlatformSecurity).ToString();
                }
				else
				{
					// PlatformSecurity is static, so setting it here affects every instance.
					PlatformSecurity = !config.GetBoolean();
				}
			}
			else if (config.MatchesName("charset") || config.MatchesName("encoding"))
			{
				if(config.IsEnabled())
				{
					return GetStoredString();
				}
				else
				{
					SetStoredString(config.GetValueText());
				}

			}
			else if (config.MatchesName("charsetmode"))
			{
				if(config.IsEnabled())
				{
					return GetStoredInt().ToString();
				}
				else
				{
					SetStoredInt(config.GetInt32());
				}
			}
			else
			{
                // Unrecognised names fail with CodeNullArgument.
                throw new ArchiveException(CodeNullArgument, "Unknown config property name \"" + config.GetName() + "\".");
			}

			return string.Empty;
		}

		/// <summary>
		/// Processes a config string.
		/// </summary>
		/// <param name="configName">Config name. This is case-sensitive.</param>
		/// <returns>Current config value.</returns>
		public string ParseConfigString(string configName)
		{
			return ParseConfigProperty(new SettingParser(configName));
		}

		/// <summary>
		/// Raises a preconfigured exception.
		/// </summary>
		/// <param name="e">Most recent exception object, or null, if no exception occured.</param>
		public void ReportError(ArchiveException e)
		{
			if(e != null)
			{
				// A null exception is reported as code 0 with text "OK".
				OnErrorReported(e.E(), e.v());
			}
			else
			{
				OnErrorReported(0, "OK");
			}
		}

		/// <summary>
		/// Reports any exceptional event.
		/// </summary>
		/// <param name="resultCode">Result code.</param>
		/// <param name="resultString">Result text.</param>
		public virtual void OnErrorReported(int resultCode, string resultString)
		{
		}
        
		public int IndexOfEquals(string cString)
		{
            return ConnectionBase.MeasureLength<string>(cString, 61, ')');
		}

		public virtual int SaveComparison(string x, string y)
		{
			return MelmeTro.FeedOps.Save.CompareValues<string, string>(x, y, 38, '\u001E');
		}
		
		/// <summary>
		/// Compares the specified string objects ignoring case and returns an integer that indicates their relative position in the sort order.
		/// </summary>
		/// <param name="x">String x.</param>
		/// <param name="y">String y.</param>
		/// <returns>Negative integer, Zero, or Positive integer as the specified string x is less than, equal to, or greater than y.</returns>
		public virtual int CompareStrings(string x, string y)
		{
			// x and y must not be null. ToLower uses the current culture, so the order can differ
			// between hosts.
			return x.ToLower().CompareTo(y.ToLower());
		}

		/// <summary>
		/// Compares the specified string objects and returns an integer that indicates their relative position in the sort order.
		/// </summary>
		/// <param name="x">String x.</param>
		/// <param name="y">String y.</param>
		/// <param name="count">Maximum string length to compare.</param>
		/// <returns>Negative integer, Zero, or Positive integer as the specified string x is less than, equal to, or greater than y.</returns>
		public virtual int CompareLengthLimited(string x, string y, int count)
		{
			// Each string is clipped to at most count characters before comparing.
			int x2 = Math.Min(ConnectionBase.MeasureLength<string>(x, 385, 'ƕ'), count);
			int y2 = Math.Min(ConnectionBase.MeasureLength<string>(y, 695, 'ʣ'), count);

			// String comparison
			return CertificateCodec.TextRange(x, 0, x2).CompareTo(CertificateCodec.TextRange(y, 0, y2));
		}

		/// <summary>
		/// Converts the specified string to an decimal number.
		/// </summary>
		/// <param name="s">Decimal number string to be converted.</param>
		/// <returns>Decimal number (e.g. 012042 - 12042), or 0 if it cannot be parsed.</returns>
		public int TryParseInt(string s)
		{
            int result;
            int offset;
	        int end;
	        
	        // Null or empty input yields 0.
	        if (s == null || ConnectionBase.MeasureLength<string>(s, 478, 'Ǌ') == 0)
            {
	            result = 0;
	        }
	        else
		    {
                offset = 0;
                end = 0;

                // A leading '+' or '-' is skipped while scanning for digits.
                if ('-' == s[0])
                {
                    offset++;
                }
                else if ('+' == s[0])
                {
                    offset++;
                }
                
                // end stops at the first non-digit, so trailing text such as "12ab" is ignored.
                for (end = offset; end < ConnectionBase.MeasureLength<string>(s, 298, 'ľ'); end++)
                {
                    if (s[end] < '0' || s[end] > '9')
                    {
                        break;
                    }
                }

				try
				{					
					// Signed?
                    if ('-' == s[0])
                    {
                        // Only '-' is put back into the parsed range; a '+' stays excluded. For
                        // example, "-0120x" parses as -120.
                        offset--;  // Re-adjust the offset to include '-'
                    }
                    // If the range has no digits (such as "-" alone) or exceeds the int range,
                    // int.Parse throws and the result is 0.
                    result = int.Parse(CertificateCodec.TextRange(s, offset, end));
                }
                catch (System.Exception)
                {
					// Digit expected.
                    result = 0;
				}

			}
		    return result;
        }

        /// <summary>
		/// Converts the specified string to an decimal number.
		/// </summary>
		/// <param name="s">Decimal number string to be converted.</param>
		/// <returns>Decimal number (e.g. 012042 - 12042).</returns>
		public int ParseInt(string s)
		{
			// Invalid input gives 0 here too, the same as TryParseInt.
			return TryParseInt(s);
		}

		/// <summary>
		/// Converts a boolean value to a string.
		/// </summary>
		/// <param name="value">Boolean value to be converted.</param>
		/// <returns>"1" or "0".</returns>
		public static string BoolToString(bool value)
		{
           string result = value ? "1" : "0";
            return result as string;
        }

		/// <summary>
		/// Converts a decimal number to a string.
		/// </summary>
		/// <param name="value">Decimal number to be converted (e.g. 15 - "15").</param>
		/// <returns>Decimal number string.</returns>
		public static string IntToString(int value)
		{
            return value.ToString() as string;
        }
        
		/// <summary>
		/// Converts a string to a string.
		/// </summary>
		/// <param name="s">String.</param>
		/// <returns>String.</returns>
		public static string AsString(string s)
		{
			return s;
		}

		#endregion
		
		/// <summary>
		/// Detects whether current CLR is originated in Mono Implementation.
		/// </summary>
		public static bool IsMonoRuntime()
		{
			return TextProcessorBase.MonoDetected;
		}

		#region Initializer.

		public const int CodeOk = 0;
		public const int CodeUnsupported = 508;
		public const int CodeInvalidArgument = 201;
		public const int CodeNullArgument = 202;
		public const int CodeIllegalState = 285;
		public const int CodeNotInitialized = 301;
		public const int CodeAlternate = 303;
		public const int CodeSpecialA = 304;
		public const int CodeSpecialB = 305;
		public const int CodeSpecialC = 306;
		public const int CodeLimit = 699;
		public const int CodeOverflow = 700;
		public const int CodeUnderflow = 702;
		public const int CodeNone = -1;
		protected internal const int MaxBufferSize = 65536;
		/// <summary>
		///  Constant empty string.
		/// </summary>
		public const string EmptyString		= "";
		/// <summary>
		///  Constant carriage return in 1 byte.
		/// </summary>
		public const int CarriageReturnByte	= 13;
		/// <summary>
		///  Constant line feed in 1 byte.
		/// </summary>
		public const int LineFeedByte	= 10;
		/// <summary>
		/// Constant carriage return character.
		/// </summary>
		public const string CarriageReturn		= "\r";
		/// <summary>
		/// Constant line feed character.
		/// </summary>
		public const string LineFeed		= "\n";
		/// <summary>
		/// Constant carriage return and line feed string.
		/// </summary>
        public const string NewLine = "\r\n";
        public const string Colon = ":";
		public const int ModeSingle	= 1;
		public const int ModeDouble	= 2;
		public const int ModeTriple	= 3;
		public const int ModeNone	= 0;
		public const int ModeLeft	= 1;
		public const int ModeRight	= 2;
		public const int ModeCenter	= 3;
		public const int AlignDefault	= 0;
		public const int AlignLeft	= 1;
		public const int AlignRight	= 2;
		public const int AlignCenter	= 3;
		public const int AlignNone	= 0;

		/// <summary> 
		/// True, if the current runtime is Mono. Otherwise, false.
		/// </summary>
		protected static bool MonoDetected = false;

		public static byte[] EmptyBytes = new byte[0];

		public static  char[] EmptyChars = new char[0];

		/// <summary>
		/// CR.
		/// </summary>
		public static byte[] CarriageReturnBytes;

		/// <summary>
		/// LF.
		/// </summary>
		public static byte[] LineFeedBytes;

		/// <summary>
		/// CRLF.
		/// </summary>
		public static byte[] NewLineBytes;

		/// <summary>
		/// CRLF + CRLF.
		/// </summary>
		public static byte[] DoubleNewLineBytes;

		public static string NewLineString;

		public static byte[] NewLineEncoded;

		public static string BackslashString;

		public static bool PlatformSecurity = true;

		public static bool IsInitialized = false;

		#endregion

		public bool Active = false;

		protected internal ByteStore Store = new ByteStore(false);

		protected internal ArchiveException PrimaryError = null;

		protected internal ArchiveException SecondaryError = null;

        protected internal bool Initialized = false;

		/// <summary>
		/// Thread access synchronization object.
		/// </summary>		
		protected internal object SyncRoot = null;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static TextProcessorBase()
		{
			CarriageReturnBytes = new byte[]{(byte)CarriageReturnByte};
			LineFeedBytes = new byte[]{LineFeedByte};
			NewLineBytes = new byte[]{(byte)CarriageReturnByte,LineFeedByte};
			DoubleNewLineBytes = new byte[]{(byte)CarriageReturnByte,LineFeedByte,(byte)CarriageReturnByte,LineFeedByte};
			NewLineString = NewLine;
			// This is CRLF in the default encoding, which may differ from NewLineBytes on
			// multibyte code pages.
			NewLineEncoded = CertificateCodec.EncodeDefaultBytes(NewLineString);
			BackslashString = "\\";

			try
			{
                AsyncOperationResult.ReadConfig<string>("Mono.Runtime", 583, 'ɸ');
			}
			catch (System.Exception)
			{
			}

			// Under Mono, platform security is switched off for all instances, overriding the
			// static default of true.
			if (AsyncOperationResult.LoadType<string>("Mono.Runtime", 767, '˱') != null)
			{
				MonoDetected = true;
				PlatformSecurity = false;
			}
		}

	}
}
