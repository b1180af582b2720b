/*
 * Parses, adjusts and formats date-time values, and carries two small helpers for address strings
 * and named byte buffers. DateValue wraps one DateTime; strings are parsed against a shared static
 * list of exact formats with one shared format provider, and formatted output has the colon
 * removed from any numeric UTC offset. Its Add methods change the wrapped value in place and
 * return the same instance, so calls can be chained. Static constructors register a resolver
 * before each type's statics are used. CommonHelpers and NamedBlob also hold thin wrappers over
 * framework calls whose trailing key and salt arguments are not read.
 */
namespace SyleNia { 
using System;
using System.Net;
using System.Threading;
using System.Globalization;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;

	internal sealed class DateValue
	{
		public const string UsDateTimeFormat = "MM/dd/yyyy HH:mm:ss";

		public const string Rfc822ShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";

		public const string Rfc822Format = "ddd, d MMM yyyy HH:mm:ss zzz";

		public const string ShortRfc822Format = "d MMM yy HH:mm:ss zzz";

		public const string ShortDayFullYearFormat = "d MMM yyyy HH:mm:ss zzz";

		public const string DashedDateFormat = "dd-MMM-yyyy HH:mm:ss";

		/// <summary>
		/// Public and mutable, so a change here alters what ParseOrNull, ParseDate and the string
		/// constructor accept for every caller; it is filled in the static constructor.
		/// </summary>
		public static string[] ParseFormats;

		/// <summary>
		/// Built from an en-US CultureInfo in the static constructor and used for both parsing and
		/// formatting, so all callers share one format provider.
		/// </summary>
		private static DateTimeFormatInfo formatInfo;

		private DateTime moment;

		/// <summary>
		/// Lenient parse: returns a boxed DateTime on success and null on any failure, including
		/// null input, and applies none of the daylight-saving correction that ParseDate makes.
		/// </summary>
		internal static object ParseOrNull(string text)
		{
			try
			{
				return DateTime.ParseExact(text, DateValue.ParseFormats, DateValue.formatInfo, DateTimeStyles.AllowWhiteSpaces);
			}
			catch
			{
				return null;
			}
		}

		public static string FormatCurrentUs()
		{
			return DateValue.FormatCurrent("MM/dd/yyyy HH:mm:ss");
		}

		public static string FormatCurrent(string dateFormat)
		{
			return new DateValue().FormatDate(dateFormat);
		}

		/// <summary>
		/// Parses against ParseFormats, then shifts by one hour when the parsed date and the moment
		/// from TraceHelper.H disagree on daylight saving, unless the registry value
		/// DisableAutoDaylightTimeSet is 1 (an absent value counts as 0). A missing key or a
		/// non-int value skips the correction and returns the parsed date unchanged; only a parse
		/// failure is reported, as SslChainException 202.
		/// </summary>
		internal static DateTime ParseDate(string text)
		{
			try
			{
				DateTime dateTime = DateTime.ParseExact(text, DateValue.ParseFormats, DateValue.formatInfo, DateTimeStyles.AllowWhiteSpaces);
				try
				{
					RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation");
					if ((object)registryKey != null)
					{
						if ((int)registryKey.GetValue("DisableAutoDaylightTimeSet", 0) != 1)
						{
							TimeZone timeZone = TimeZone.CurrentTimeZone;
							// Example: a parsed date inside daylight saving, checked against a
							// moment outside it, loses an hour; the opposite case gains one;
							// matching states leave it unchanged.
							if (timeZone.IsDaylightSavingTime(dateTime) && !timeZone.IsDaylightSavingTime(TraceHelper.H('ɽ', 629)))
							{
								dateTime = dateTime.AddHours(-1.0);
							}
							else if (!timeZone.IsDaylightSavingTime(dateTime) && timeZone.IsDaylightSavingTime(TraceHelper.H('α', 953)))
							{
								dateTime = dateTime.AddHours(1.0);
							}
						}
						registryKey.Close();
					}
				}
				catch
				{
				}
				return dateTime;
			}
			catch (Exception)
			{
				throw new SslChainException(202, "Date string is in an unknown format.");
			}
		}

		/// <summary>
		/// Formats with the shared provider, then rewrites offsets such as "+02:00" to "+0200". Any
		/// formatting failure, such as an invalid format string, becomes SslChainException 202.
		/// </summary>
		internal static string FormatOffsetCompact(DateTime datetime, string formatString)
		{
			try
			{
				return Regex.Replace(datetime.ToString(formatString, DateValue.formatInfo), "([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch (Exception)
			{
				throw new SslChainException(202, "Could not understand date format string.");
			}
		}

		/// <summary>
		/// Drops the first parenthesized part, such as a trailing "(UTC)", but only when the first
		/// ')' comes after the first '('; the leftover space is accepted by AllowWhiteSpaces. The
		/// parsed result is converted to local time and written in the US layout.
		/// </summary>
		internal static string ParseToLocalUs(string value)
		{
			int num = value.IndexOf('(');
			int num2 = value.IndexOf(')');
			if (num > -1 && num2 > num)
			{
				value = value.Substring(0, num) + value.Substring(num2 + 1);
			}
			return DateValue.FormatOffsetCompact(DateValue.ParseDate(value).ToLocalTime(), "MM/dd/yyyy HH:mm:ss");
		}

		public static string FormatCurrentRfc()
		{
			return DateValue.FormatCurrent(Rfc822Format);
		}

		public static string FormatAs(string format)
		{
			return DateValue.FormatCurrent(format);
		}

		public static DateValue Create()
		{
			return new DateValue();
		}

		public DateValue()
			: this(TraceHelper.H('·', 911))
		{
		}

		public DateValue(DateTime datetime)
		{
			moment = datetime;
		}

		public DateValue(string text)
			: this(DateValue.ParseDate(text))
		{
		}

		/// <summary>
		/// The US layout has no offset specifier, so the colon-removing step normally leaves this
		/// text unchanged.
		/// </summary>
		public override string ToString()
		{
			return FormatDate("MM/dd/yyyy HH:mm:ss");
		}

		public string FormatDate(string format)
		{
			return DateValue.FormatOffsetCompact(GetDateTime(), format);
		}

		public DateTime GetDateTime()
		{
			return moment;
		}

		/// <summary>
		/// Unlike FormatDate, passes the stored moment by ref through DateHelper.NormalizeDate
		/// before formatting.
		/// </summary>
		public string FormatValue(string format)
		{
			return DateValue.FormatOffsetCompact(DateHelper.NormalizeDate(ref moment, 632, 'Ȯ'), format);
		}

		public int GetYear()
		{
			return IntKeyCipher.GetDay(ref moment, 393, 434);
		}

		public int GetMonth()
		{
			return (int)HashComputer.d(ref moment, 881, 815);
		}

		public int GetDay()
		{
			return NameValuePair.GetDayOfYearCode(ref moment, 721, 743);
		}

		public int GetHour()
		{
			return BlockTransform.GetTimePart(ref moment, 'Ķ', 290);
		}

		public int GetMinute()
		{
			return ArchiveFileStream.ToDosTime(ref moment, 'ƒ', 'Ɵ');
		}

		public int GetSecond()
		{
			return ArchiveFileStream.ToDosTime(ref moment, '\u0016', '\u0018');
		}

		public int GetMillisecond()
		{
			return TarEntry.ExtractMonth(ref moment, 109, 102);
		}

		public int GetDayOfWeek()
		{
			return BlockTransform.GetTimePart(ref moment, 'Ż', 366);
		}

		public int GetDayOfYear()
		{
			return OtherPrimeInfos.GetYear(ref moment, 'Ȕ', 568);
		}

		/// <summary>
		/// The helper's result is assigned back to moment, so every holder of this same DateValue
		/// sees the changed value.
		/// </summary>
		public DateValue AddYears(int years)
		{
			moment = CredentialsForm.ComputeDate(ref moment, years, 'Ș', 592);
			return this;
		}

		public DateValue AddMonths(int months)
		{
			moment = Md4Hasher.ShiftDateByHours(ref moment, months, 216, 149);
			return this;
		}

		public DateValue AddTicks(long ticks)
		{
			moment = moment.AddTicks(ticks);
			return this;
		}

		public DateValue AddDays(int days)
		{
			moment = MatchReader.AddMinutesTo(ref moment, days, 473, 400);
			return this;
		}

		public DateValue AddHours(int hours)
		{
			moment = HashFactory.P(ref moment, hours, 'Ž', 280);
			return this;
		}

		public DateValue AddMinutes(int minutes)
		{
			moment = MiscHelpers.AddSecondsTo(ref moment, minutes, 'ȩ', 'ȑ');
			return this;
		}

		public DateValue AddSeconds(int seconds)
		{
			moment = ZipEntry.P(ref moment, seconds, 447, 399);
			return this;
		}

		/// <summary>
		/// Orders by the wrapped DateTime only: negative if this is earlier, zero if equal,
		/// positive if later; other must not be null.
		/// </summary>
		public int CompareDates(DateValue other)
		{
			return GetDateTime().CompareTo(other.GetDateTime());
		}

		/// <summary>
		/// Runs once before first use of the type; the resolver is registered before the format
		/// list and provider are built.
		/// </summary>
		static DateValue()
		{
			AsnResolverElement.RegisterResolver();
			// ParseExact with an array accepts the text if any one entry matches; the list covers
			// RFC 822 style with two- and four-digit years, standard single-letter patterns such
			// as "R" and "s", compact digit-only timestamps and the dashed layout.
			ParseFormats = new string[27]
			{
				"ddd, d MMM yy HH:mm:ss zzz",
				"ddd, d MMM yyyy HH:mm:ss zzz",
				"d MMM yy HH:mm:ss zzz",
				"d MMM yyyy HH:mm:ss zzz",
				"MM/dd/yyyy HH:mm:ss",
				"ddd, d MMM yy HH:mm:ss zz",
				"ddd, d MMM yyyy HH:mm:ss zz",
				"ddd, d MMM yy HH:mm:ss zzz",
				"ddd, d MMM yyyy HH:mm:ss zzz",
				"ddd, d MMM yy HH:mm:ss z",
				"ddd, d MMM yyyy HH:mm:ss z",
				"ddd, dd MMM yyyy HH:mm:ss 'GMT'",
				"dddd, MMMM dd, yyyy h:mm:ss tt",
				"dddd, MMMM dd yyyy h:mm tt",
				"R",
				"s",
				"U",
				"u",
				"G",
				"g",
				"F",
				"f",
				"yyMMddHHmmssZ",
				"yyyyMMddHHmmssZ",
				"yyMMddHHmmsszzzz",
				"yyyyMMddHHmmsszzzz",
				"dd-MMM-yyyy HH:mm:ss"
			};
			formatInfo = ManifestJarWriter.GetDateTimeFormat(new CultureInfo("en-US"), 930, 'ϲ');
		}
	}
	internal sealed class CommonHelpers
	{
		/// <summary>
		/// Builds the token from a seed string taken from the session plus a numeric stamp, which
		/// is the sum of ArrayUtil.m() and a value derived from that seed; the concatenation passes
		/// through two ByteArrayHelper.O steps.
		/// </summary>
		public static string MakeToken(SocketSession session)
		{
			string seed = Deflate64Inflater.D<object, object>("", (object)FileStreamWrapper.h<object>(session, 'ʖ', 655), 746, 752) as string;
			long stamp = ArrayUtil.m() + FileStreamWrapper.h<object>(seed, '\u0099', 128);
			return ByteArrayHelper.O(8, ByteArrayHelper.O(6, string.Concat((object)seed, (object)stamp))) as string;
		}

		public static string NormalizeEmail(string user, string address)
		{
			// Reduces "Name <addr>" to the text between the angle brackets, or to the end of the
			// string if no closing ">" follows.
			if (address.IndexOf('<') >= 0)
			{
				int start = address.IndexOf('<') + 1;
				if (start > 0)
				{
					int end = IndexOfCharFrom.y<string>(address, '>', start, '\u000E', 52);
					if (end > start)
					{
						address = TextCodec.Slice(address, start, end);
					}
					else
					{
						address = TextCodec.SubstringFrom(address, start);
					}
				}
			}
			// When user has no '@', a domain suffix from address is appended: user "user" with
			// address "user@host" gives at 4, suffix "@host" and result "user@host", while address
			// "host" becomes "@host". The suffix is not added if the helper finds it already in
			// user, and a user that already has '@' is returned as given.
			if (user.IndexOf('@') < 0)
			{
				int at = address.IndexOf('@');
				if (at > 0)
				{
					address = TextCodec.SubstringFrom(address, at);
				}
				else
				{
					address = "@" + address;
				}
				if (CertificateCodec.IndexOfText<string, string>(user, address, 279, 380) < 0)
				{
					user += address;
				}
			}
			return user;
		}

		public CommonHelpers()
		{
		}

		static CommonHelpers()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// PulseAll wakes all threads waiting on monitor; the caller must hold its lock, otherwise
		/// the framework throws SynchronizationLockException.
		/// </summary>
		internal static void PulseObject<T0>(T0 monitor, int key, char salt)
		{
			Monitor.PulseAll(monitor);
		}

		/// <summary>
		/// Returns a new DateTime; ts is passed by ref but left unchanged.
		/// </summary>
		internal static DateTime AddMillis(ref DateTime ts, double milliseconds, short key, char salt)
		{
			return ts.AddMilliseconds(milliseconds);
		}

		internal static void AddCertToStore(nint hStore, nint certContext, int addFlag, short key, short salt)
		{
			CertLib.AddCertificateToStore(hStore, certContext, addFlag);
		}
	}
	/// <summary>
	/// Pairs a name, kept in Text, with a byte array, kept in HeaderBytes, both inherited from
	/// ContentBase.
	/// </summary>
	internal sealed class NamedBlob : ContentBase
	{
		public NamedBlob(string name, byte[] bytes)
		{
			Text = "";
			HeaderBytes = new byte[0];
			Text = name;
			HeaderBytes = bytes;
		}

		public string GetText()
		{
			return Text;
		}

		public byte[] GetBytes()
		{
			return HeaderBytes;
		}

		public void SetBytes(byte[] bytes)
		{
			// Stores the result of ByteArrayHelper.I rather than the argument itself.
			HeaderBytes = ByteArrayHelper.I(bytes);
		}

		/// <summary>
		/// Shallow copy: the clone shares the same byte array reference, so writes into the array's
		/// contents through one object show in the other.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		static NamedBlob()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Response is null when the WebException carries no server reply.
		/// </summary>
		internal static WebResponse GetResponse<T0>(T0 reqEx, short key, char salt) where T0 : WebException
		{
			return reqEx.Response;
		}

		/// <summary>
		/// Sets the Windows account that the installed service runs under.
		/// </summary>
		internal static void SetServiceAccount<T0>(T0 installer, ServiceAccount account, short key, int salt) where T0 : ServiceProcessInstaller
		{
			installer.Account = account;
		}
	}
}
