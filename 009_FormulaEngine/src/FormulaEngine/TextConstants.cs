using System;

namespace FormulaEngine
{
  #region class TextConstants

  /// <summary>
  ///  The class TextConstants provides common text constants.
  /// </summary>
  /// 
  internal class TextConstants
  {
    #region constructors
    public TextConstants()
    {
    }

    /// <summary>
    /// Forces the application configuration to load before the static fields are used. Errors are
    /// ignored so type initialization never fails.
    /// </summary>
    static TextConstants()
    {
      try
      {
        System.Configuration.ConfigurationSettings.GetConfig("");
      }
      catch (Exception)
      {
      }
    }
    #endregion

    #region public static variables

    /// <summary>
    ///  Empty set of bytes.
    /// </summary>
    /// 
    public static byte[] EmptyBytes = { };

    /// <summary>
    ///  Empty set of chars.
    /// </summary>
    /// 
    public static char[] EmptyChars = { };

    /// <summary>
    ///  Empty string.
    /// </summary>
    public static string EmptyString = "";

    /// <summary>
    ///  [CR] character.
    /// </summary>
    /// 
    public static string CarriageReturn = "" + ((char)'\r');

    /// <summary>
    ///  [LF] character.
    /// </summary>
    /// 
    public static string LineFeed = "" + ((char)'\n');

    /// <summary>
    ///  [:] character.
    /// </summary>
    /// 
    public static string Colon = "" + ((char)'\x003A');

    /// <summary>
    ///  [CRLF] characters.
    /// </summary>
    /// 
    public static string NewLine = CarriageReturn + LineFeed;

    /// <summary>
    ///  [CR] character as bytes.
    /// </summary>
    /// 
    public static byte[] CarriageReturnBytes = new byte[] { (byte)'\r' };

    /// <summary>
    ///  [LF] character as bytes.
    /// </summary>
    /// 
    public static byte[] LineFeedBytes = new byte[] { (byte)'\n' };

    /// <summary>
    ///  [SP] character as bytes.
    /// </summary>
    /// 
    public static byte[] SpaceBytes = new byte[] { (byte)' ' };

    /// <summary>
    ///  [HTAB] character as bytes.
    /// </summary>
    /// 
    public static byte[] TabBytes = new byte[] { (byte)'\t' };

    /// <summary>
    ///  [CRLF] characters as bytes.
    /// </summary>
    /// 
    public static byte[] CrLfBytes = new byte[] { (byte)'\r', (byte)'\n' };

    /// <summary>
    ///  [CRLFCRLF] characters as bytes.
    /// </summary>
    /// 
    public static byte[] DoubleCrLfBytes = new byte[] { (byte)'\r', (byte)'\n', 
      (byte)'\r', (byte)'\n' };

    /// <summary>
    ///  [\] character.
    /// </summary>
    /// 
    public static string Backslash = "\\";

    /// <summary>
    ///  Line separator of the environment.
    /// </summary>
    /// 
    public static string EnvironmentNewLine = GetEnvironmentNewLine();

    /// <summary>
    ///  Line separator of the environment as bytes.
    /// </summary>
    /// 
    public static byte[] EnvironmentNewLineBytes = TextConverter.StringToBytes(EnvironmentNewLine);

    /// <summary>
    ///  Version of the runtime (string).
    /// </summary>
    /// 
    public static string DotNetVersionName = GetDotNetVersionName();
    #endregion

    #region public static methods

    /// <summary>
    /// Returns the platform's separator, which is "\r\n" on Windows. EnvironmentNewLineBytes
    /// depends on this field being initialized first, and static fields initialize in text order.
    /// </summary>
    public static string GetEnvironmentNewLine()
    {
      string retval = System.Environment.NewLine;

      return retval;
    }

    public static string GetDotNetVersionName()
    {
      // Only the major version is used. For example, runtime 4.0.30319 gives "DN4".
      string retval = "DN" + 
        System.Environment.Version.Major;

      return retval;
    }
    #endregion
  }
  #endregion
}
