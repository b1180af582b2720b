/*
 * Holds a host, path and prefix plus a derived Target string, and tests them against a pattern.
 * Resolve recomputes Target from Path and Host, and both the three-argument constructor and
 * SetHost go through it. The four-argument and copy constructors set Target directly. ComposeUrl
 * builds a string from Prefix and Host, which Matches checks alongside Target and Host.
 */
#region shared30l namespace
namespace shared30l {
  using System;
  using System.Runtime.InteropServices;
  internal sealed class ResourcePath {
    public String Host;
    public String Path;
    public String Prefix;
    public String Target;

    public ResourcePath() {
      Host = ""; Path = ""; Prefix = ""; Target = "";
    }
    public ResourcePath(String host) {
      Host = host; Path = ""; Prefix = ""; Target = host;
    }
    public ResourcePath(String path, String host, String prefix) {
      Host = host; Prefix = prefix;
      // Host is assigned before Resolve because Resolve reads it to build Target.
      Resolve(path);
    }
    public ResourcePath(String path, String host, String prefix, String target) {
      this.Host = host; Path = path; Prefix = prefix; Target = target;
    }
    public ResourcePath(ResourcePath other) {
      Host = other.Host; Path = other.Path; Prefix = other.Prefix; Target = other.Target;
    }
    public String ComposeUrl() {
      String url = Host;
      // "/" goes in front of Host only when the StringChecks.e and StringChecks.p tests on Prefix
      // both hold; Prefix is then prepended in either case.
      if (StringChecks.e(Prefix, 9, 106) > 0 && !StringChecks.p(Prefix, "/", 463, 427)) url = CryptoParameters.ConcatStrings("/", url, 35, 60);
      url = Prefix + url;
      return url;
    }
    public void Resolve(String path) {
      Path = path;
      // When StringChecks.e gives a positive value for Path, RandomSource.JoinParts builds Target
      // from Path, ":" and Host; otherwise Target is just Host.
      if (StringChecks.e(Path, 133, 230) > 0) Target = RandomSource.JoinParts(Path, ":", Host, 146, 231);
      else Target = Host;
    }
    public void SetHost(String host) {
      Host = host;
      // Resolving again with the current Path keeps Target in step with the new Host.
      Resolve(Path);
    }
    public bool Matches(String pattern) {
      // Three AttributeNameMatcher.rr calls joined by ||: Target and Host go first with the
      // pattern second, while the last call passes the pattern first and ComposeUrl's result
      // second; evaluation stops at the first true.
      bool matches = AttributeNameMatcher.rr(Target, pattern) || AttributeNameMatcher.rr(this.Host, pattern) ||
               AttributeNameMatcher.rr(pattern, ComposeUrl());
      return matches;
    }
    #region Win32API
    internal static int GetMarshalSize(object value, int key1, int key2) {
      int size = Marshal.SizeOf(value);
      return size;
    }
    #endregion
  }
}
#endregion
