/*
 * Core of a session: error codes, line-ending constants, a synchronization object that guards
 * shared state, a pending-error slot and named configuration. Background work reports failures
 * with RecordException, and callers raise them with RethrowPending, both under the SyncObject
 * lock. Charset settings go to the MimeHeaderCodec in Buffer, while the security-API choice is a
 * static flag shared by every session. ApplyConfigProperty, OnStateChanged and OnStatus are
 * virtual hooks, and RecordingSession extends the first two.
 */
namespace SyleNia
{
	internal class SessionBase
	{
		public static bool IsMonoRuntime()
		{
			// True only when the static constructor found the Mono.Runtime type.
			bool ec = IsMonoRuntime2;
			return ec;
		}
		public const int NoError = 0;
		public const int Code508 = 508;
		public const int TimeoutError = 201;
		public const int Code202 = 202;
		public const int Code285 = 285;
		public const int InterruptedError = 301;
		public const int RecordFileOpenError = 303;
		public const int RecordWriteError = 304;
		public const int Code305 = 305;
		public const int Code306 = 306;
		public const int Code699 = 699;
		public const int Code700 = 700;
		public const int Code702 = 702;
		public const int NoneValue = -1;
		protected internal const int CodeFlagMax = 65536;
		public const string EmptyString = "";
		public const int CarriageReturnCode = 13;
		public const int LineFeedCode = 10;
		public const string CrString = "\r";
		public const string LfString = "\n";
		public const string CrLfString = "\r\n";
		public const string ColonString = ":";
		public const int OptionOne = 1;
		public const int OptionTwo = 2;
		public const int OptionThree = 3;
		public const int ModeZero = 0;
		public const int ModeOne = 1;
		public const int ModeTwo = 2;
		public const int ModeThree = 3;
		public const int KindZero = 0;
		public const int KindOne = 1;
		public const int KindTwo = 2;
		public const int KindThree = 3;
		public const int KindNone = 0;
		protected static bool IsMonoRuntime2;
		public static byte[] EmptyBytes;
		public static char[] EmptyChars;
		public static byte[] CrBytes;
		public static byte[] LfBytes;
		public static byte[] CrLfBytes;
		public static byte[] CrLfPairBytes;
		public static string CrLfText;
		public static byte[] CrLfEncoded;
		public static string BackslashText;
		/// <summary>
		/// This flag is static, so setting it through any session changes it for all sessions.
		/// </summary>
		public static bool UsePlatformSecurity;
		public static bool UseFallbackCharset;
		internal int ReadOffset;
		internal StringBuilderWrapper Writer;
		internal bool IsClosed;
		internal int WriteCount;
		internal int ReadCount;
		static SessionBase()
		{
			AsnResolverElement.RegisterResolver();
			IsMonoRuntime2 = false;
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			CrBytes = new byte[1];
			LfBytes = new byte[1];
			CrLfBytes = new byte[2];
			CrLfPairBytes = new byte[4];
			UsePlatformSecurity = true;
			UseFallbackCharset = false;
			CrBytes[0] = CarriageReturnCode;
			LfBytes[0] = LineFeedCode;
			CrLfBytes[0] = CarriageReturnCode;
			CrLfBytes[1] = LineFeedCode;
			CrLfPairBytes[0] = CarriageReturnCode;
			CrLfPairBytes[1] = LineFeedCode;
			CrLfPairBytes[2] = CarriageReturnCode;
			CrLfPairBytes[3] = LineFeedCode;
			CrLfText = "\r\n";
			CrLfEncoded = ByteArrayHelper.ToBytes(CrLfText);
			BackslashText = "\\";
			try
			{
				AesDecryptStream2.GetConfigSection<string>("", '͌', 'ͭ');
			}
			catch (System.Exception)
			{
			}
			// Runs after the other statics are set. On Mono, the platform security API is turned
			// off by default.
			bool ec = (object)RsaPrivateSpec.FindType<string>("Mono.Runtime", '!', '-') == null;
			if (!ec)
			{
				IsMonoRuntime2 = true;
				UsePlatformSecurity = false;
			}
		}
		public bool IsBusy = false;
		/// <summary>
		/// Field initializers run before the constructor body, so Buffer already exists when the
		/// constructor calls SetFlags.
		/// </summary>
		protected internal MimeHeaderCodec Buffer = new MimeHeaderCodec(false);
		protected internal SslChainException PendingError = null;
		protected internal SslChainException AbortError = null;
		protected internal bool IsStopped = false;
		protected internal object SyncObject = null;
		protected internal SessionBase(object b)
		{
			SetSyncObject(b);
			// The charset mode starts as 1 when the default encoding's key is 932, and as 0
			// otherwise.
			SetFlags(GetCodePageFlag());
		}
		public object GetSyncObject()
		{
			object b = SyncObject;
			return b;
		}
		public void SetSyncObject(object b)
		{
			// A null argument throws error 202, so SyncObject is never null after construction and
			// the lock calls can rely on it.
			bool d = !(b == null);
			if (!d)
			{
				throw new SslChainException(202, "Synchronization object cannot be null.");
			}
			SyncObject = b;
		}
		protected internal virtual int GetCodePageFlag()
		{
			int b;
			bool d = !(SafeBagCodec.ComputeEncodingKey<System.Text.Encoding>(ByteArrayHelper.GetDefaultEncoding(), 246, 'Ò') == 932);
			if (!d)
			{
				b = 1;
			}
			else
			{
				b = 0;
			}
			return b;
		}
		public virtual void OnStateChanged(bool b)
		{
		}
		public virtual void SetFlags(int b)
		{
			Buffer.SetEncodingMode(b);
		}
		public virtual int GetResultCount()
		{
			int b = Buffer.GetMode();
			return b;
		}
		public virtual void SetSocketOptions(string b)
		{
			Buffer.ParseType(b);
		}
		public virtual string GetStringValue()
		{
			System.Collections.IEnumerable b = Buffer.GetFullType();
			return (b as string);
		}
		public virtual void RecordException(System.Exception b)
		{
			object k;
			RsaCipher.LockObject<object>(k = SyncObject, 'Μ', '϶');
			try
			{
				// A null argument clears the pending error. Otherwise only the first error is
				// kept, and other exception types are wrapped in SslChainException.
				bool d = !(b == null);
				if (!d)
				{
					PendingError = null;
				}
				else
				{
					d = !(PendingError == null);
					if (!d)
					{
						PendingError = ((b as SslChainException != null) ? (SslChainException)b : new SslChainException(b));
					}
				}
			}
			finally
			{
				MatchReader.ExitLock<object>(k, 262, 307);
			}
		}
		protected internal SslChainException GetError()
		{
			object b = PendingError;
			return (b as SslChainException);
		}
		protected internal void RethrowPending()
		{
			object b;
			RsaCipher.LockObject<object>(b = SyncObject, 'B', '(');
			try
			{
				// The pending error is thrown first and cleared in finally, so each one is raised
				// only once. AbortError is checked only when there is no pending error, and it is
				// cleared the same way when thrown.
				bool d = PendingError == null;
				if (!d)
				{
					try
					{
						throw PendingError;
					}
					finally
					{
						PendingError = null;
					}
				}
				d = AbortError == null;
				if (!d)
				{
					try
					{
						throw AbortError;
					}
					finally
					{
						AbortError = null;
					}
				}
			}
			finally
			{
				MatchReader.ExitLock<object>(b, 90, 111);
			}
		}
		public void SetAbortError(SslChainException b)
		{
			AbortError = b;
		}
		protected internal virtual string ApplyConfigProperty(ExtractOptions b)
		{
			object s;
			// UsePlatformSecurityAPI and UseManagedSecurityAPI are inverse views of the same
			// static flag.
			bool d = !b.IsNamed("UsePlatformSecurityAPI");
			if (!d)
			{
				d = !b.IsGet();
				if (!d)
				{
					s = Deflate64Inflater.Concat<object, object>("", (object)UsePlatformSecurity, 284, 262);
					return (string)s;
				}
				UsePlatformSecurity = b.GetBool();
			}
			else
			{
				d = !b.IsNamed("UseManagedSecurityAPI");
				if (!d)
				{
					d = !b.IsGet();
					if (!d)
					{
						s = Deflate64Inflater.Concat<object, object>("", (object)!UsePlatformSecurity, 452, 478);
						return (string)s;
					}
					UsePlatformSecurity = !b.GetBool();
				}
				else
				{
					// "charset" and "encoding" are synonyms, and both are handled by Buffer.
					d = !b.IsNamed("charset") && !b.IsNamed("encoding");
					if (!d)
					{
						d = !b.IsGet();
						if (!d)
						{
							s = GetStringValue();
							return (string)s;
						}
						SetSocketOptions(b.GetString());
					}
					else
					{
						d = !b.IsNamed("charsetmode");
						if (!d)
						{
							d = !b.IsGet();
							if (!d)
							{
								s = Deflate64Inflater.Concat<object, object>("", (object)GetResultCount(), 156, 134);
								return (string)s;
							}
							SetFlags(b.GetInt());
						}
						else
						{
							// Unknown names end here with error 202, and the message names the
							// property.
							throw new SslChainException(202, "Unknown config property name \"" + b.GetName() + "\".");
						}
					}
				}
			}
			s = "";
			return (string)s;
		}
		public string GetConfigValue(string b)
		{
			// Passes the text to ApplyConfigProperty as an ExtractOptions and returns its string
			// result.
			System.IComparable<string> d = ApplyConfigProperty(new ExtractOptions(b));
			return (d as string);
		}
		public void ReportError(SslChainException b)
		{
			bool d = b == null;
			if (!d)
			{
				// A null error is reported as code 0 with the text "OK".
				this.OnStatus(b.GetCode(), b.GetDetail());
			}
			else
			{
				this.OnStatus(0, "OK");
			}
		}
		public virtual void OnStatus(int b, string d)
		{
		}
		public int ParseIntKey(string b)
		{
			int d = CharReader.GetStringLength<string>(b, 1013, 'δ');
			return d;
		}
		public virtual int CompareIgnoreCase(string b, string d)
		{
			int k = ZipAesOutputStream.CompareNames<string, string>(b, d, 'ř', 'Ň');
			return k;
		}
		public virtual int CompareKeys(string b, string d)
		{
			int k = Win32ServiceMonitor.NormalizeDirectory<string>(b, 801, 807).CompareTo(Win32ServiceMonitor.NormalizeDirectory<string>(d, 442, 444));
			return k;
		}
		public virtual int CompareKeysLimited(string b, string d, int k)
		{
			// Compares at most the first k characters of each string. Example: "abcdef" and
			// "abcxyz" with k of 3 compare "abc" with "abc" and give 0.
			int o = LocalAddressHelper.MinOf(CharReader.GetStringLength<string>(b, 6, 'G'), k, 224, 156);
			int s = LocalAddressHelper.MinOf(CharReader.GetStringLength<string>(d, 872, '̩'), k, 528, 620);
			int t = ByteArrayHelper.Substring(b, 0, o).CompareTo(ByteArrayHelper.Substring(d, 0, s));
			return t;
		}
		public int ParseIntValue(string b)
		{
			int d;
			int k;
			int s;
			bool t = b != null && CharReader.GetStringLength<string>(b, 487, 'Ʀ') != 0;
			if (!t)
			{
				s = 0;
			}
			else
			{
				d = 0;
				k = 0;
				// A leading sign is skipped for the digit scan, so d becomes 1 after '-' or '+'.
				t = !('-' == CharAt.GetChar<string>(b, 0, 224, '\u0088'));
				if (!t)
				{
					d++;
				}
				else
				{
					t = !('+' == CharAt.GetChar<string>(b, 0, 57, 'Q'));
					if (!t)
					{
						d++;
					}
				}
				k = d;
				// k stops at the first character that is not a digit.
				while (k < CharReader.GetStringLength<string>(b, 193, '\u0080'))
				{
					t = CharAt.GetChar<string>(b, k, 293, 'ō') >= '0' && !(CharAt.GetChar<string>(b, k, 766, 'ʖ') > '9');
					if (!t)
					{
						break;
					}
					k++;
				}
				try
				{
					// A minus sign is put back into the text that is parsed; a plus sign is not.
					// Example: "-42abc" gives d 0 and k 3, so the text between them, "-42", is
					// parsed to -42.
					t = !('-' == CharAt.GetChar<string>(b, 0, 751, 'ʇ'));
					if (!t)
					{
						d--;
					}
					s = int.Parse(ByteArrayHelper.Substring(b, d, k));
				}
				catch (System.Exception)
				{
					// Any parse failure, such as no digits or a value beyond the int range, yields
					// 0.
					s = 0;
				}
			}
			return s;
		}
		public int ParseIntSafe(string b)
		{
			int d = ParseIntValue(b);
			return d;
		}
		public static string BoolToString(bool b)
		{
			object s;
			if (b)
				s = "1";
			else
				s = "0";
			return (s as string);
		}
		public static string IntToString(int b)
		{
			System.ICloneable d = Deflate64Inflater.Concat<object, object>("", (object)b, 1019, 993);
			return (d as string);
		}
		public static string StringToText(string b)
		{
			var d = b;
			return (d as string);
		}
	}
}
