/*
 * Defines the access-denied exception, tagged "rsb:auth" with no source node, and a nested record
 * holding bytes, a size and a label.
 */
namespace EltaFen {
  internal sealed class AccessDeniedException : LocatedRsbException {
    public AccessDeniedException() : base("rsb:auth", "Access denied.", null) {
    }
    internal sealed class SessionInfo {
      internal byte[] Data;
      internal long Size;
      internal string Label;
      internal SessionInfo() {
      }
    }
  }
}
