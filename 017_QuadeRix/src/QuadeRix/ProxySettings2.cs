/*
 * Holds proxy connection settings (server, port, user name, password, two mode values and an
 * enabled flag) and derives a Basic authorization header from the user name and password. Setting
 * the user name or password rebuilds that header, while changing the auth mode clears it, so the
 * order of setter calls decides the final header. Static helpers read the current user's Internet
 * Settings registry values for ProxyEnable, ProxyServer and ProxyOverride and test a host, port or
 * scheme against the override list. RegistryReader supplies those registry reads and returns an
 * empty string when the key is missing or the read fails.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Net.Mail;
using System.Timers;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Win32;
using MelmeTro;

namespace QuadeRix {
  /// <summary>
  /// Port, server, user name, password and the auth mode are kept inside the settings object, while
  /// mode, enabled and AuthHeader are plain fields.
  /// </summary>
  internal sealed class ProxySettings2 : EdiNodeBase {
    /// <summary>
    /// UpdateAuthHeader builds a header only when the auth mode in settings equals this value.
    /// </summary>
    public const int BasicAuthMode = 0;

    public const int ModeOne = 1;

    public const int ModeTwo = 2;

    public const int ModeThree = 3;

    public const int ModeFour = 4;

    public const int ModeFive = 5;

    public const int ModeSix = 6;

    public string AuthHeader;
    private int mode;
    private bool enabled;
    /// <summary>
    /// Name holds the password, Length the port, Alias the server URL, Comment the user name and
    /// Order the auth mode.
    /// </summary>
    private HuffmanNode.NodeInfo settings = new HuffmanNode.NodeInfo();

    #region Constructors

    /// <summary>
    /// Defaults are port 80, empty strings, auth mode 0 and disabled.
    /// </summary>
    public ProxySettings2() {
      AuthHeader = "";
      settings.Name = "";
      settings.Length = 80;
      settings.Alias = "";
      mode = 0;
      settings.Comment = "";
      settings.Order = 0;
      enabled = false;
    }

    public ProxySettings2(string serverUrl, int port) : this(serverUrl, port, "", "", 0, false) {
    }

    public ProxySettings2(string serverUrl, int port, string userName, string password) : this(serverUrl, port, userName, password, 0, false) {
    }

    /// <summary>
    /// authMode goes to the separate mode field through SetMode, not to the auth mode in settings,
    /// which stays 0. So once SetUserName runs after SetPassword, a non-empty pair yields a Basic
    /// header.
    /// </summary>
    public ProxySettings2(string serverUrl, int port, string userName, string password, int authMode, bool isEnabled) {
      AuthHeader = "";
      settings.Name = "";
      settings.Length = 80;
      settings.Alias = "";
      mode = 0;
      settings.Comment = "";
      settings.Order = 0;
      enabled = false;
      SetServerUrl(serverUrl);
      SetPassword(password);
      SetPort(port);
      SetMode(authMode);
      SetUserName(userName);
      SetEnabled(isEnabled);
    }

    #endregion

    #region Accessors

    public int GetFrameworkLabel() {
      return settings.Order;
    }

    public string GetAuthHeader() {
      return AuthHeader;
    }

    public string GetPassword() {
      return settings.Name;
    }

    public int GetPort() {
      return settings.Length;
    }

    public string GetServerUrl() {
      return settings.Alias;
    }

    public int GetMode() {
      return mode;
    }

    /// <summary>
    /// With useDefault set, a mode of 0 is reported as ModeThree (3); any other mode is returned
    /// unchanged.
    /// </summary>
    public int GetStatus(bool useDefault) {
      if (mode == 0 && useDefault) {
        return ModeThree;
      }
      return mode;
    }

    public string GetUserName() {
      return settings.Comment;
    }

    public bool IsEnabled() {
      return enabled;
    }

    /// <summary>
    /// A real change of auth mode clears AuthHeader. Switching to ModeThree also clears the user
    /// name and password, and the header is not rebuilt afterwards.
    /// </summary>
    public void SetStatus(int value) {
      if (settings.Order != value) {
        AuthHeader = "";
        if (value == ModeThree) {
          settings.Name = "";
          settings.Comment = "";
        }
      }
      settings.Order = value;
    }

    /// <summary>
    /// This also sets the auth mode to 2. Later credential setters then leave this header alone
    /// unless the user name or password is empty, which clears it.
    /// </summary>
    public void SetAuthHeader(string value) {
      AuthHeader = value == null ? "" : value;
      settings.Order = 2;
    }

    /// <summary>
    /// The header depends on both credentials, so setting either one recomputes it.
    /// </summary>
    public void SetPassword(string value) {
      settings.Name = EncodingHelper.NullToEmptyString(value);
      UpdateAuthHeader();
    }

    public void SetPort(int value) {
      settings.Length = value;
    }

    public void SetServerUrl(string value) {
      settings.Alias = value != null ? value : "";
    }

    public void SetMode(int value) {
      mode = value;
    }

    public void SetUserName(string value) {
      settings.Comment = EncodingHelper.NullToEmptyString(value);
      UpdateAuthHeader();
    }

    public void SetEnabled(bool value) {
      enabled = value;
    }

    #endregion

    #region Private and Internal methods

    /// <summary>
    /// Any exception becomes false unless throwOnError is set, in which case it is rethrown
    /// unchanged.
    /// </summary>
    public static bool IsProxyEnabled(bool throwOnError) {
      try {
        return TextHelper2.Matches<string, string>(RegistryReader.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1", 584, 639);
      }
      catch {
        if (throwOnError) {
          throw;
        }
      }
      return false;
    }

    /// <summary>
    /// On a swallowed exception the result is an empty string.
    /// </summary>
    public static string GetProxyServer(bool throwOnError) {
      try {
        return RegistryReader.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
      }
      catch {
        if (throwOnError) {
          throw;
        }
      }
      return "";
    }

    /// <summary>
    /// Checks, in order, the scheme, then the port, then the host against each override entry. The
    /// first match returns true, and any exception returns false.
    /// </summary>
    public static bool ShouldBypassProxy(string host, int port, string scheme) {
      try {
        string overrides = RegistryReader.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyOverride");
        if (overrides == null || EncodeStream.GetStringLength<string>(EnumParser.TrimText<string>(overrides, 354, 360), 304, 263) == 0) {
          return false;
        }
        // The override list is separated by ';', and empty entries are dropped before matching.
        string[] entries = SearchRange.SplitText<string>(overrides, new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries, 74, 92);
        for (int i = 0; i < entries.Length; i++) {
          entries[i] = TransferEventsBase.EncodeValue<string>(EnumParser.TrimText<string>(entries[i], 299, 289), '̒', 777);
        }
        if (entries.Length == 0) {
          return false;
        }
        if (scheme != null && EncodeStream.GetStringLength<string>(EnumParser.TrimText<string>(scheme, 266, 256), 297, 286) > 0) {
          scheme = TransferEventsBase.EncodeValue<string>(EnumParser.TrimText<string>(scheme, 995, 1001), 'Ľ', 294);
          // The scheme gets a "://" suffix when it lacks one, so it compares against entries
          // written with that suffix.
          if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(scheme, "://", 284, 'ā')) {
            scheme = PathAndCryptoSupport.JoinPaths<string, string>(scheme, "://", 710, 737);
          }
          for (int i = 0; i < entries.Length; i++) {
            if (TextHelper2.Matches<string, string>(entries[i], scheme, 1017, 974)) {
              return true;
            }
          }
        }
        // Only a positive port is compared, after converting it to text.
        if (port > 0) {
          for (int i = 0; i < entries.Length; i++) {
            if (TextHelper2.Matches<string, string>(entries[i], MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(port, "", 679, 682), 653, 698)) {
              return true;
            }
          }
        }
        if (host != null && EncodeStream.GetStringLength<string>(EnumParser.TrimText<string>(host, 286, 276), 67, 116) > 0) {
          host = TransferEventsBase.EncodeValue<string>(EnumParser.TrimText<string>(host, 654, 644), 'ơ', 442);
          for (int i = 0; i < entries.Length; i++) {
            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(entries[i], '_', 68), host, 604, 619)) {
              return true;
            }
            // Entries with '*' are matched by walking the host and the pattern together. Literal
            // runs must line up, and a star may skip any number of characters.
            if (Extensions.MatchesValue<string, string>(entries[i], "*", 924, 907)) {
              bool matched = false;
              string remaining = host;
              string pattern = entries[i];
              // Example: pattern "*.local", host "srv.local". Leading stars are stripped to
              // ".local", which holds no star, so its last occurrence (index 3) is found.
              // remaining becomes ".local" and then equals the pattern.
              while (remaining.Length > 0 && pattern.Length > 0) {
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(pattern, "*", 'ʯ', 'ʒ')) {
                  matched = true;
                  break;
                }
                // Consecutive stars collapse into one, and a pattern that is only stars matches
                // whatever is left.
                if (DotStuffedReader.CharAt<string>(pattern, 0, '·', 167) == '*') {
                  while (EncodeStream.GetStringLength<string>(pattern, 744, 735) > 0 && DotStuffedReader.CharAt<string>(pattern, 0, 'ƪ', 442) == '*') {
                    pattern = OpmlReader.SliceFrom<string>(pattern, 1, 346, 340);
                  }
                  if (EncodeStream.GetStringLength<string>(pattern, 765, 714) == 0) {
                    matched = true;
                    break;
                  }
                  int star = ConnectionHandlerBase2.FindTextIndex<string, string>(pattern, "*", 72, 32);
                  string literal = star < 0 ? pattern : MonthNameProvider.SubstringOf<string>(pattern, 0, star, 910, 984);
                  // When no star follows, the last occurrence is used, so the final literal aligns
                  // with the end of the host for the exact comparison below.
                  int found = star < 0 ? remaining.LastIndexOf(literal, StringComparison.Ordinal) : ConnectionHandlerBase2.FindTextIndex<string, string>(remaining, literal, 224, 136);
                  if (found < 0) {
                    break;
                  }
                  remaining = OpmlReader.SliceFrom<string>(remaining, found, 404, 410);
                }
                else {
                  int star = ConnectionHandlerBase2.FindTextIndex<string, string>(pattern, "*", 287, 375);
                  if (star < 0) {
                    // With no star left, the rest of the pattern must equal the rest of the host
                    // exactly, using ordinal equality.
                    matched = pattern.Equals(remaining);
                    break;
                  }
                  // The literal prefix before the next star must match the host's prefix;
                  // otherwise this entry fails.
                  if (remaining.Length < star || !remaining.Substring(0, star).Equals(pattern.Substring(0, star))) {
                    break;
                  }
                  remaining = remaining.Substring(star);
                  pattern = pattern.Substring(star);
                }
              }
              if (matched) {
                return true;
              }
            }
          }
        }
        return false;
      }
      catch {
        return false;
      }
    }

    /// <summary>
    /// Both user name and password must be non-empty, or the header is cleared. With both present,
    /// only auth mode 0 produces a header, and other modes keep the current one.
    /// </summary>
    private void UpdateAuthHeader() {
      bool hasCredentials = EncodeStream.GetStringLength<string>(settings.Comment, 299, 284) != 0 && EncodeStream.GetStringLength<string>(settings.Name, 702, 649) != 0;
      if (!hasCredentials) {
        AuthHeader = "";
        return;
      }
      switch (settings.Order) {
        case BasicAuthMode:
          // The user name, ":" and password are combined and encoded after the "Basic " prefix.
          AuthHeader = "Basic " + EncodingHelper.EncodeNumberText(1, TransferPump.ReplaceText<string, string, string>(settings.Comment, ":", settings.Name, 'ő', 'Ś'));
          break;
      }
    }

    #endregion

    /// <summary>
    /// MemberwiseClone copies each field as it stands, so any reference-typed field points to the
    /// same object in both copies.
    /// </summary>
    public override object Clone() {
      return MemberwiseClone();
    }

    #region Private and Internal methods

    /// <summary>
    /// ArrayList.Sort with a null comparer falls back to each element's IComparable implementation.
    /// </summary>
    internal static void SortWithComparer<T0, T1>(T1 list, T0 comparer, int ad, int ae) where T0 : IComparer where T1 : ArrayList {
      list.Sort(comparer);
    }

    #endregion
    /// <summary>Sets whether the proxy is auto-detected (SetEnabled).</summary>
    public void yH(bool value) { SetEnabled(value); }
    /// <summary>Whether the proxy is auto-detected (IsEnabled).</summary>
    public bool X() { return IsEnabled(); }
  }
}

namespace QuadeRix {
  /// <summary>
  /// Reads registry values as strings under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER.
  /// </summary>
  internal sealed class RegistryReader {
    #region Private and Internal methods

    public static string ReadLocalMachineValue(string path, string name) {
      return ReadValue(Registry.LocalMachine, path, name);
    }

    public static string ReadCurrentUserValue(string path, string name) {
      return ReadValue(Registry.CurrentUser, path, name);
    }

    /// <summary>
    /// A missing subkey or any exception while reading or formatting the value yields string.Empty,
    /// so callers never see null from this path.
    /// </summary>
    private static string ReadValue(RegistryKey root, string path, string name) {
      RegistryKey key = RegistrySubKeyOpener.j<string, RegistryKey>(root, path, 'ĸ', 264);
      if (key == null) {
        return string.Empty;
      }
      string value;
      try {
        value = EdiHelpers.FormatAsString<object>(RegistryValueGetter.N<string, RegistryKey>(key, name, '͌', '͜'), '\u03A2', 996);
      }
      catch (Exception) {
        value = string.Empty;
      }
      return value;
    }

    /// <summary>
    /// Remove(startIndex) keeps the characters before startIndex, so "proxy:8080" with 5 gives
    /// "proxy". A non-string argument makes the cast null and the call throws, and an index beyond
    /// the length also throws.
    /// </summary>
    internal static string TruncateAt<T0>(T0 text, int startIndex, int c, short d)
      where T0 : class
    {
      return (text as string).Remove(startIndex);
    }

    #endregion
  }
}
