/*
 * Static helpers turn attribute text into int, long, bool, date, double or string values. The
 * one-argument forms throw RSBException with code rsb:StrFormat on bad text; the two-argument
 * forms fall back to a given default. Other helpers format doubles in invariant form, URI-escape
 * text and decode Base64 as UTF-8.
 */
using System;

namespace MelmeTro {

public class DortaRo {

  /// <summary>
  /// Null gives 0. Anything int.Parse rejects after trimming, including overflow, is rethrown as
  /// RSBException with the raw text in its message.
  /// </summary>
  public static int GetAsInt(String value) {
    if (value == null) return 0;
    try {
      return int.Parse(value.Trim());
    }
    catch (Exception) {
      throw new RSBException("rsb:StrFormat", "Error parsing integer value [" + value + "]");
    }
  }
  
  /// <summary>
  /// Same rule as GetAsInt, but over the long range.
  /// </summary>
  public static long GetAsLong(String value) {
    if (value == null) return 0L;
    try {
      return long.Parse(value.Trim());
    }
    catch (Exception) {
      throw new RSBException("rsb:StrFormat", "Error parsing long value [" + value + "]");
    }
  }
  
  public static bool GetAsBool(String value) {
    if (value == null) return false;
    value = value.Trim();
    // The words are matched case-insensitively, so " TRUE " gives true. Text that is empty after
    // trimming fits neither list and throws.
    if (value.Equals("1") || value.ToLower().Equals("yes") || value.ToLower().Equals("true")) {
      return true;
    }
    if (value.Equals("0") || value.ToLower().Equals("no") || value.ToLower().Equals("false")) {
      return false;
    }
    throw new RSBException("rsb:StrFormat", "Error parsing boolean value [" + value + "]");
  }

  public static String GetAsDate(String value) {
    if (value == null) value = "";
    try {
      // Null becomes empty text so that it fails in the same way. On success the result is the RFC
      // 1123 "r" pattern.
      return DateTime.Parse(value).ToString("r");
    }
    catch (Exception) {
      throw new RSBException("rsb:StrFormat", "Error parsing date value [" + value + "]");
    }
  }

  /// <summary>
  /// The forms with a second argument give that value for null or empty text; GetAsDouble and
  /// GetAsInt give it too for text that does not parse.
  /// </summary>
  public static double GetAsDouble(String value, double nullValue) {
    double result;
    // With invariant culture and Float style, "2.5" gives 2.5 on any locale, while "1,000" fails
    // and returns nullValue.
    return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : nullValue;
  }

  public static int GetAsInt(String value, int nullValue) {
    int result;
    return value != null && int.TryParse(value.Trim(), out result) ? result : nullValue;
  }

  public static bool GetAsBool(String value, bool nullValue) {
    // Only null or empty text uses nullValue; whitespace-only text goes to GetAsBool and throws.
    return String.IsNullOrEmpty(value) ? nullValue : GetAsBool(value);
  }

  public static String GetAsString(String value, String nullValue) {
    return String.IsNullOrEmpty(value) ? nullValue : value;
  }

  public static String BuildUpString(double value) {
    // Invariant culture keeps '.' as the decimal point, so GetAsDouble reads the output back.
    return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
  }

  public static String Escape(String value) {
    return Uri.EscapeDataString(value);
  }

  public static String DecodeBase64(String value) {
    return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value));
  }

}
}
