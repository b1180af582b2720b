/*
 * Wraps one mutable DateTime and converts it to and from text, using a fixed list of exact
 * patterns and the en-US culture. The static constructor fills FormatPatterns and dateFormat, and
 * every parse and format path shares them. Parsing goes through ParseDateTime, which adds a
 * daylight-saving correction. Formatting goes through FormatWithoutColonOffset, which strips the
 * colon from numeric offsets. The Add methods change the instance in place and return it, so calls
 * chain on one object.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using Microsoft.Win32;

namespace EltaFen
{
  internal sealed class FlexDate
  {
    public const string UsDateTimeFormat = "MM/dd/yyyy HH:mm:ss";

    public const string Rfc822ShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";

    public const string Rfc822Format = "ddd, d MMM yyyy HH:mm:ss zzz";

    public const string ShortYearZoneFormat = "d MMM yy HH:mm:ss zzz";

    public const string DayMonthYearZoneFormat = "d MMM yyyy HH:mm:ss zzz";

    public const string DashedDateFormat = "dd-MMM-yyyy HH:mm:ss";

    /// <summary>
    /// ParseExact tries these as a set. The array is public and mutable, so any change here alters
    /// what every parse method accepts.
    /// </summary>
    public static string[] FormatPatterns;

    private static DateTimeFormatInfo dateFormat;

    private DateTime value;

    /// <summary>
    /// Returns a boxed DateTime, or null on any failure, without the registry check or
    /// daylight-saving correction that ParseDateTime applies.
    /// </summary>
    internal static object ParseOrNull(string text)
    {
      try
      {
        return DateTime.ParseExact(text, FlexDate.FormatPatterns, FlexDate.dateFormat, DateTimeStyles.AllowWhiteSpaces);
      }
      catch
      {
        return null;
      }
    }

    public static string FormatCurrentTime()
    {
      return FlexDate.FormatDateString("MM/dd/yyyy HH:mm:ss");
    }

    /// <summary>
    /// The parameterless constructor captures DateTime.Now, so this formats the current local time.
    /// </summary>
    public static string FormatDateString(string format)
    {
      return (string) new FlexDate().FormatWith(format);
    }

    internal static DateTime ParseDateTime(string text)
    {
      try
      {
        DateTime dateTime = DateTime.ParseExact(text, FlexDate.FormatPatterns, FlexDate.dateFormat, DateTimeStyles.AllowWhiteSpaces);
        try
        {
          // The correction runs only when this key exists and DisableAutoDaylightTimeSet is not 1,
          // with 0 assumed when the value is absent. Any registry or cast failure is swallowed and
          // leaves the parsed time unchanged.
          RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\TimeZoneInformation");
          if (registryKey != null)
          {
            if ((int) registryKey.GetValue("DisableAutoDaylightTimeSet", 0) != 1)
            {
              TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
              // A time in daylight saving whose previous minute is not sits at the start of the
              // DST period and moves back an hour. A time outside DST whose next minute is inside
              // moves forward an hour.
              if (currentTimeZone.IsDaylightSavingTime(dateTime) && !currentTimeZone.IsDaylightSavingTime(dateTime.AddMinutes(-1.0)))
              {
                dateTime = dateTime.AddHours(-1.0);
              }
              else if (!currentTimeZone.IsDaylightSavingTime(dateTime) && currentTimeZone.IsDaylightSavingTime(dateTime.AddMinutes(1.0)))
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
        // Only a ParseExact failure reaches here, because the inner catch absorbs registry errors;
        // callers see code 202.
        throw new ArchiveException(202, "Date string is in an unknown format.");
      }
    }

    internal static string FormatWithoutColonOffset(DateTime date, string format)
    {
      string result;
      try
      {
        // Turns offsets such as "+05:30" into "+0530". The pattern matches any sign, two digits, a
        // colon and two digits anywhere in the output, not only in the zone.
        result = Regex.Replace(date.ToString(format, FlexDate.dateFormat), "([+-]\\d\\d):(\\d\\d)", "$1$2");
      }
      catch (Exception)
      {
        throw new ArchiveException(202, "Could not understand date format string.");
      }
      return result;
    }

    internal static string ConvertToLocalString(string text)
    {
      // Drops the text from the first '(' through the first ')' because no pattern accepts it;
      // nothing is removed when ')' is missing or comes before '('.
      int num = text.IndexOf('(');
      int num2 = text.IndexOf(')');
      if (num > -1 && num2 > num)
      {
        text = text.Substring(0, num) + text.Substring(num2 + 1);
      }
      // ToLocalTime leaves Local values as they are, but treats Unspecified ones, such as those
      // parsed from patterns without an offset, as UTC.
      DateTime localValue = FlexDate.ParseDateTime(text).ToLocalTime();
      return FlexDate.FormatWithoutColonOffset(localValue, "MM/dd/yyyy HH:mm:ss");
    }

    public static string FormatEmpty()
    {
      // With an empty format, DateTime.ToString uses the en-US general "G" pattern.
      return FlexDate.FormatDateString("") as string;
    }

    public static string FormatValue(string format)
    {
      return (string) FlexDate.FormatDateString(format);
    }

    public static FlexDate CreateDefault()
    {
      return new FlexDate() as FlexDate;
    }

    public FlexDate() : this(DateTime.Now)
    {
    }

    public FlexDate(DateTime date)
    {
      this.value = date;
    }

    /// <summary>
    /// Throws ArchiveException 202 when the text matches no pattern.
    /// </summary>
    public FlexDate(string text) : this(FlexDate.ParseDateTime(text))
    {
    }

    public override string ToString()
    {
      return this.FormatWith("MM/dd/yyyy HH:mm:ss") as string;
    }

    public string FormatWith(string format)
    {
      return FlexDate.FormatWithoutColonOffset(this.GetValue(), format) as string;
    }

    public DateTime GetValue()
    {
      return this.value;
    }

    public string FormatWithPattern(string format)
    {
      // Unlike FormatWith, this converts the value to local time before formatting.
      return FlexDate.FormatWithoutColonOffset(this.value.ToLocalTime(), format);
    }

    public int GetDayOfYear()
    {
      return ArgumentTable.U(ref this.value, 773, 853);
    }

    public int GetSecond()
    {
      // Returns the day of the week, 0 for Sunday through 6.
      return (int) this.value.DayOfWeek;
    }

    public int GetMinute()
    {
      return PasswordKeyDeriver.GetDateComponent(ref this.value, 627, 618);
    }

    public int GetDay()
    {
      return ArgumentTable.d(ref this.value, 684, 732);
    }

    public int GetMonth()
    {
      // Returns the millisecond part, 0 to 999.
      return this.value.Millisecond;
    }

    public int GetYearPart()
    {
      return DecryptingStream.ConvertDateField(ref this.value, 646, 719);
    }

    public int GetHourPart()
    {
      return PasswordKeyDeriver.GetDateComponent(ref this.value, 246, 238);
    }

    public int GetDayOfWeek()
    {
      // Returns the seconds part, 0 to 59.
      return this.value.Second;
    }

    public int GetMillisecond()
    {
      return PasswordKeyDeriver.GetDateComponent(ref this.value, 360, 383);
    }

    public FlexDate AddDays(int amount)
    {
      // A result outside DateTime's range throws ArgumentOutOfRangeException and leaves the value
      // unchanged; the other Add methods behave the same.
      this.value = this.value.AddDays((double)amount);
      return this as FlexDate;
    }

    public FlexDate AddMinutes(int amount)
    {
      // Adds amount hours in place.
      this.value = this.value.AddHours((double)amount);
      return this as FlexDate;
    }

    public FlexDate AddTicks(long amount)
    {
      this.value = this.value.AddTicks(amount);
      return this;
    }

    public FlexDate AddMonths(int amount)
    {
      // Adds amount minutes in place.
      this.value = this.value.AddMinutes((double)amount);
      return this as FlexDate;
    }

    public FlexDate AddYears(int amount)
    {
      // Adds amount months; the day is clamped to the target month's length, so January 31 plus
      // one becomes February 28 or 29.
      this.value = this.value.AddMonths(amount);
      return this as FlexDate;
    }

    public FlexDate AddHours(int amount)
    {
      // Adds amount seconds in place.
      this.value = this.value.AddSeconds((double)amount);
      return this;
    }

    public FlexDate AddSeconds(int amount)
    {
      // Adds amount years; February 29 plus one becomes February 28.
      this.value = this.value.AddYears(amount);
      return this as FlexDate;
    }

    public int CompareValues(FlexDate other)
    {
      // Compares ticks only and ignores Kind; a null other throws.
      return this.GetValue().CompareTo(other.GetValue());
    }

    static FlexDate()
    {
      string[] patterns = new string[27];
      patterns[0] = "ddd, d MMM yy HH:mm:ss zzz";
      patterns[1] = "ddd, d MMM yyyy HH:mm:ss zzz";
      patterns[2] = "d MMM yy HH:mm:ss zzz";
      patterns[3] = "d MMM yyyy HH:mm:ss zzz";
      patterns[4] = "MM/dd/yyyy HH:mm:ss";
      patterns[5] = "ddd, d MMM yy HH:mm:ss zz";
      patterns[6] = "ddd, d MMM yyyy HH:mm:ss zz";
      patterns[7] = "ddd, d MMM yy HH:mm:ss zzz";
      patterns[8] = "ddd, d MMM yyyy HH:mm:ss zzz";
      patterns[9] = "ddd, d MMM yy HH:mm:ss z";
      patterns[10] = "ddd, d MMM yyyy HH:mm:ss z";
      patterns[11] = "ddd, dd MMM yyyy HH:mm:ss 'GMT'";
      patterns[12] = "dddd, MMMM dd, yyyy h:mm:ss tt";
      patterns[13] = "dddd, MMMM dd yyyy h:mm tt";
      patterns[14] = "R";
      patterns[15] = "s";
      patterns[16] = "U";
      patterns[17] = "u";
      patterns[18] = "G";
      patterns[19] = "g";
      patterns[20] = "F";
      patterns[21] = "f";
      patterns[22] = "yyMMddHHmmssZ";
      patterns[23] = "yyyyMMddHHmmssZ";
      patterns[24] = "yyMMddHHmmsszzzz";
      patterns[25] = "yyyyMMddHHmmsszzzz";
      patterns[26] = "dd-MMM-yyyy HH:mm:ss";
      FlexDate.FormatPatterns = patterns;
      // The fixed en-US culture keeps English day and month names and the US date order, whatever
      // the machine's culture is.
      FlexDate.dateFormat = new CultureInfo("en-US").DateTimeFormat;
    }
  }
}
