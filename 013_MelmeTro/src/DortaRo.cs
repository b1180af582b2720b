using System;

namespace MelmeTro {

public class DortaRo {

  /// <summary>
  /// Null yields 0 rather than an error; surrounding whitespace is trimmed, so " 42 " parses as 42.
  /// </summary>
  public static int GetAsInt(String value) {
    if (value == null) return 0;
    try {
      return int.Parse(value.Trim());
    }
    catch (Exception) {
      // Any parse failure, including overflow past int range, surfaces as rsb:StrFormat with the
      // raw value.
      throw new RSBException("rsb:StrFormat", "Error parsing integer value [" + value + "]");
    }
  }
  
  public static long GetAsLong(String value) {
    if (value == null) return 0L;
    try {
      return long.Parse(value.Trim());
    }
    catch (Exception) {
      throw new RSBException("rsb:StrFormat", "Error parsing long value [" + value + "]");
    }
  }
  
  /// <summary>
  /// Accepts only 1/yes/true or 0/no/false, case-insensitive for the words; null is false and
  /// anything else throws.
  /// </summary>
  public static bool GetAsBool(String value) {
    if (value == null) return false;
    value = value.Trim();
    if (value.Equals("1") || value.ToLower().Equals("yes") || value.ToLower().Equals("true")) {
      return true;
    }
    if (value.Equals("0") || value.ToLower().Equals("no") || value.ToLower().Equals("false")) {
      return false;
    }
    throw new RSBException("rsb:StrFormat", "Error parsing boolean value [" + value + "]");
  }

  /// <summary>
  /// Null becomes an empty string, which DateTime.Parse rejects, so a null date throws rather than
  /// defaulting.
  /// </summary>
  public static String GetAsDate(String value) {
    if (value == null) value = "";
    try {
      // Output uses the RFC1123 "r" pattern, e.g. "Mon, 15 Jan 2024 10:00:00 GMT".
      return DateTime.Parse(value).ToString("r");
    }
    catch (Exception) {
      throw new RSBException("rsb:StrFormat", "Error parsing date value [" + value + "]");
    }
  }

}
}
