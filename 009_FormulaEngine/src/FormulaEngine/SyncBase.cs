using System;

namespace FormulaEngine
{
  #region class SyncBase

  /// <summary>
  ///  <para>This class defines methods used in core classes. It implements
  ///  methods for error handling, character set handling, configuration
  ///  and synchronization.</para>
  /// </summary>
  /// 
  internal class SyncBase : IDisposable
  {
    #region constructors

    /// <summary>
    ///  <para>
    ///  Constructs the object with the specified synchronization object.
    ///  </para>
    /// </summary>
    /// 
    /// <param name="synobj">
    ///   Synchronization object (reference).
    /// </param>
    /// 
    /// <exception cref="CodedException"> If the parameter is null.
    /// </exception>
    /// 
    protected internal SyncBase(object synobj)
    {
      // Set synchronisation object
      SetSyncRoot(synobj);

      // Set default charset mode
      SetBufferSize(GetEncodingWidth());
    }

    /// <summary>
    /// Runs once per type, before first use. Field initializers above have already run, so the Mono
    /// branch overrides the default of UsePlatformSecurityApi before any config entry can change
    /// it.
    /// </summary>
    static SyncBase()
    {
      try
      {
        // Forces the application configuration to load early. Any failure is swallowed so that
        // type initialization never throws.
        System.Configuration.ConfigurationSettings.GetConfig("");
      }
      catch (Exception)
      {
      }
      // Type.GetType returns non-null only when that runtime type exists, so this holds only under
      // Mono.
      if (Type.GetType("Mono.Runtime") != null)
      {
        RunningOnMono = true;
        UsePlatformSecurityApi = false;
      }
    }
    #endregion

    #region static variables
    protected static bool RunningOnMono = false;

    /// <summary>
    ///  <para>Empty set of bytes.</para>
    /// </summary>
    /// 
    public static byte[] EmptyBytes = new byte[0];

    /// <summary>
    ///  <para>Empty set of chars.</para>
    /// </summary>
    /// 
    public static char[] EmptyChars = new char[0];

    /// <summary>
    ///  <para>Empty string.</para>
    /// </summary>
    public static string EmptyString = "";

    /// <summary>
    ///  <para>[CR] character.</para>
    /// </summary>
    /// 
    public static string CarriageReturn = "\r";

    /// <summary>
    ///  <para>[LF] character.</para>
    /// </summary>
    /// 
    public static string LineFeed = "\n";

    /// <summary>
    ///  <para>[CRLF] characters.</para>
    /// </summary>
    /// 
    public static string NewLine = CarriageReturn + LineFeed;

    /// <summary>
    ///  <para>[:] character.</para>
    /// </summary>
    /// 
    public static string ColonSeparator = ":";

    /// <summary>
    ///  <para>[CR] character encoded with ASCII character set.</para>
    /// </summary>
    /// 
    public static byte[] CarriageReturnBytes = new byte[] { 13 };

    /// <summary>
    ///  <para>[LF] character encoded with ASCII character set.</para>
    /// </summary>
    /// 
    public static byte[] LineFeedBytes = new byte[] { 10 };

    /// <summary>
    ///  <para>[CRLF] characters encoded with ASCII character set.</para>
    /// </summary>
    ///  
    public static byte[] CrLfBytes = new byte[] { 13, 10 };

    /// <summary>
    ///  <para>[CRLFCRLF] characters encoded with ASCII character set.</para>
    /// </summary>
    /// 
    public static byte[] DoubleCrLfBytes = new byte[] { 13, 10,
            13, 10 };

    /// <summary>
    ///  <para>Current line breaking convention.</para>
    /// </summary>
    /// 
    public static string NewLineText = NewLine;

    /// <summary>
    ///  <para>Current line breaking convention as bytes.</para>
    /// </summary>
    /// 
    public static byte[] NewLineBytes =
        TextConverter.StringToBytes(NewLineText);

    /// <summary>
    ///  <para>[\] character.</para>
    /// </summary>
    /// 
    public static string Backslash = "\\";

    /// <summary>
    ///  Flag to tell if platform security API should be used.
    /// </summary>
    public static bool UsePlatformSecurityApi = true;

    /// <summary>
    ///  Flag to tell if FIPS compliant API should be used.
    /// </summary>
    public static bool UseFipsCompliantApi = false;

    #endregion

    #region public variables
    public bool IsInitialized = false;
    #endregion

    #region protected variables

    /// <summary>
    ///  Character set settings.
    /// </summary>
    protected internal CharsetSettings Values = new CharsetSettings(false);

    /// <summary>
    ///  Exception to be released.
    /// </summary>
    protected internal CodedException PendingException = null;

    /// <summary>
    ///  Alternative exception to be released.
    /// </summary>
    protected internal CodedException PendingFailure = null;

    /// <summary>
    ///  Object is disposed.
    /// </summary>
    protected internal bool IsDisposed = false;

    /// <summary>
    ///  Synchronisation object.
    /// </summary>
    protected internal Object SyncRoot = null;
    #endregion

    #region public methods

    /// <summary>
    ///  Sets synchronization object. Must only be called by constructors.
    /// </summary>
    /// 
    /// <param name="synobj">
    ///   Synchronization object.
    /// </param>
    public void SetSyncRoot(Object synobj)
    {
      // Rejected with code 202 before assignment. Every lock in derived classes uses SyncRoot, so
      // the constructor sets it before anything else runs.
      if (synobj == null)
      {
        throw new CodedException(202,
            "Synchronization object cannot be null.");
      }
      SyncRoot = synobj;
    }

    /// <summary>
    ///  <para>
    ///  Returns the default charset mode to be used.
    ///  </para>
    /// </summary>
    /// 
    /// <returns> 1 when the system code page is 932, 0 otherwise.
    /// </returns>
    /// 
    protected internal virtual int GetEncodingWidth()
    {
      // Code page 932 gives charset mode 1, any other gives 0. The constructor passes this to
      // SetBufferSize. A derived class that hides this method with "new" does not change what the
      // constructor calls.
      return (TextConverter.GetEnvironmentNewLine().CodePage == 932) ? 1 : 0;
    }

    #endregion

    #region destructor

    ~SyncBase()
    {
      try
      {
        // A finalizer runs on the finalizer thread, where an escaping exception would end the
        // process, so every error is dropped.
        Dispose();
      }
      catch
      {
      }
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    ///  <para>Releases the object.</para>
    /// </summary>
    /// 
    public void Dispose()
    {
      try
      {
        // Passes true only on the first call. Later calls, including the one from the finalizer,
        // pass false so overrides can skip a second release.
        DisposeCore(!IsDisposed);
      }
      finally
      {
        // The flag is set even when DisposeCore throws, so a failed release is never retried.
        IsDisposed = true;
      }
    }
    #endregion IDisposable Members

    #region public methods

    /// <summary>
    ///  <para>Releases resources used by the object.</para>
    /// </summary>
    /// 
    /// <param name="disposing">
    ///   True if the object has not been disposed yet.
    /// </param>
    /// 
    public virtual void DisposeCore(bool disposing)
    {
    }

    /// <summary>
    ///  <para>Sets the GUI availability flag.</para>
    /// </summary>
    /// 
    /// <param name="enable">
    ///   True if GUI is available.
    /// </param>
    /// 
    public virtual void SetGuiAvailable(bool enable)
    {
    }


    /// <summary>
    ///  <para>Sets the charset mode.</para>
    /// </summary>
    /// 
    /// <param name="charset">
    ///   A charset mode.
    /// </param>
    /// 
    public virtual void SetBufferSize(int charset)
    {
      Values.IntToMinimalBytes(charset);
    }

    /// <summary>
    ///  <para>Gets the charset mode.</para>
    /// </summary>
    /// 
    /// <returns> An integer representing the charset mode being used.
    /// </returns>
    /// 
    public virtual int GetBufferSize()
    {
      int i = Values.GetEnvironmentNewLine();

      return i;
    }

    /// <summary>
    ///  <para>Sets the character set used to encode and decode strings.</para>
    /// </summary>
    /// 
    /// <param name="charset">
    ///   A string representing the charset being used.
    /// </param>
    /// 
    public virtual void SetCharset(string charset)
    {
      Values.ParseDecimal(charset);
    }

    /// <summary>
    ///  <para>Gets the character set.</para>
    /// </summary>
    /// 
    /// <returns> A string representing the charset being used.
    /// </returns>
    public virtual string GetCharset()
    {
      string retcharset = Values.GetDotNetVersionName();
      return retcharset;
    }

    /// <summary>
    ///  <para>Sets the pending exception.</para>
    /// </summary>
    /// 
    /// <param name="e">
    ///   An exception object.
    /// </param>
    /// 
    public virtual void SetPendingException(Exception e)
    {
      // Null clears the slot. Otherwise the first exception wins and later ones are dropped until
      // it is thrown. Non-coded exceptions are wrapped so callers always see a code.
      if (e == null)
      {
        PendingException = null;
      }
      else if (PendingException == null)
      {
        PendingException = e is CodedException ?
            (CodedException)e : new CodedException(e);
      }
    }

    /// <summary>
    ///  <para>Throws the exceptions kept by the object.</para>
    /// </summary>
    /// 
    protected internal void ThrowPendingException()
    {
      // PendingException takes priority. The throw leaves the method, so PendingFailure is reached
      // only when no PendingException is set.
      if (PendingException != null)
      {
        try
        {
          throw PendingException;
        }
        finally
        {
          // Cleared in finally so the same exception is thrown only once, even though it
          // propagates.
          PendingException = null;
        }
      }
      if (PendingFailure != null)
      {
        try
        {
          throw PendingFailure;
        }
        finally
        {
          PendingFailure = null;
        }
      }
    }

    /// <summary>
    ///  <para>Applies or reads one configuration property.</para>
    /// </summary>
    /// 
    /// <param name="entry">
    ///   A configuration entry.
    /// </param>
    /// 
    /// <returns> The value of the property when it is queried, otherwise empty.
    /// </returns>
    /// 
    protected internal virtual string ApplyConfigProperty(ConfigEntry entry)
    {
      // A key-only entry is a query and returns the current value as text. An entry with a value
      // sets it and returns empty.
      string ret = EmptyString;

      if (entry.MatchesKey("UsePlatformSecurityAPI"))
      {
        if (entry.IsKeyOnly())
        {
          // Concatenating a bool yields "True" or "False".
          ret = EmptyString + UsePlatformSecurityApi;
        }
        else
        {
          UsePlatformSecurityApi = entry.GetBool();
        }
      }
      else if (entry.MatchesKey("UseFIPSCompliantAPI"))
      {
        if (entry.IsKeyOnly())
        {
          ret = EmptyString + UseFipsCompliantApi;
        }
        else
        {
          UseFipsCompliantApi = entry.GetBool();
        }
      }
      else if (entry.MatchesKey("charset") || entry.MatchesKey("encoding"))
      {
        if (entry.IsKeyOnly())
        {
          ret = GetCharset();
        }
        else
        {
          SetCharset(entry.GetStringValue());
        }
      }
      else if (entry.MatchesKey("charsetmode"))
      {
        if (entry.IsKeyOnly())
        {
          ret = EmptyString + GetBufferSize();
        }
        else
        {
          SetBufferSize(entry.GetInt());
        }
      }
      else
      {
        // Unknown keys end here with code 202. Derived classes delegate unmatched keys to this
        // method, so this is the final fallback.
        throw new CodedException(202, "Unknown config property name \"" + entry.GetKey() + "\".");
      }

      return ret;
    }

    /// <summary>
    ///  <para>Sets configuration.</para>
    /// </summary>
    /// 
    /// <param name="s">
    ///   A configuration string.
    /// </param>
    /// 
    public string ApplyConfigText(string s)
    {
      // One configuration string is handled per call.
      return ApplyConfigProperty(new ConfigEntry(s));
    }


    /// <summary>
    ///  <para>Reports the status carried by an exception.</para>
    /// </summary>
    /// 
    /// <param name="t">
    ///   Exception.
    /// </param>
    /// 
    public void ReportException(CodedException t)
    {
      if (t != null)
      {
        // A null exception is reported as code 0 with text "OK".
        ReportStatus(t.GetCode(), t.GetMessageText());
      }
      else
      {
        ReportStatus(0, "OK");
      }
    }


    /// <summary>
    ///  <para>Reports a status.</para>
    /// </summary>
    /// 
    /// <param name="code">
    ///   An integer value.
    /// </param>
    /// 
    /// <param name="desc">
    ///   A string.
    /// </param>
    /// 
    public virtual void ReportStatus(int code, string desc)
    {
    }

    /// <summary>
    ///  <para>Compares strings.</para>
    /// </summary>
    /// 
    /// <param name="s1">
    ///   First string.
    /// </param>
    /// 
    /// <param name="s2">
    ///   Second string. 
    /// </param>
    /// 
    /// <returns> 0 if the strings are equal; a value less than 0 if the first
    ///   is lexicographically less than the second; a value greater than 0
    ///   otherwise.
    /// </returns>
    /// 
    public virtual int CompareStrings(string s1, string s2)
    {
      // Uses culture-sensitive string comparison. A null s1 throws.
      return s1.CompareTo(s2);
    }

    /// <summary>
    ///  <para>Compares two strings lexicographically, ignoring case differences.</para>
    /// </summary>
    /// 
    /// <returns> 0 if the strings are equal; a value less than 0 if the first
    ///   is lexicographically less than the second; a value greater than 0
    ///   otherwise.
    /// </returns>
    /// 
    public virtual int CompareStringsIgnoreCase(string s1, string s2)
    {
      // Both sides are lower-cased with the current culture before comparing.
      return s1.ToLower().CompareTo(s2.ToLower());
    }

    /// <summary>
    ///  <para>Compares the beginnings of two strings lexicographically.</para>
    /// </summary>
    /// 
    /// <param name="s1">
    ///   First string.
    /// </param>
    /// 
    /// <param name="s2">
    ///   Second string. 
    /// </param>
    /// 
    /// <param name="length">
    ///   Maximum length compared.
    /// </param>
    /// 
    /// <returns> 0 if the prefixes are equal; a value less than 0 if the first
    ///   is lexicographically less than the second; a value greater than 0
    ///   otherwise.
    /// </returns>
    /// 
    public virtual int CompareStringPrefix(string s1, string s2, int length)
    {
      // Each side is cut to at most length characters. For ("abcdef", "abcxyz", 3), "abc" is
      // compared with "abc" and the result is 0. For ("ab", "abc", 3), "ab" is less than "abc" and
      // the result is negative.
      int l1 = Math.Min(s1.Length, length);
      int l2 = Math.Min(s2.Length, length);
      int nRet = TextConverter.Slice(s1, 0, l1).CompareTo(TextConverter.Slice(s2, 0, l2));

      return nRet;
    }
    #endregion
  }
  #endregion
}
