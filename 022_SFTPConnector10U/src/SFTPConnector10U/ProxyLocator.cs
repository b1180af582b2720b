/*
 * Sequence element with no members of its own, plus a nested plain data holder and a static
 * wrapper returning WebProxy.GetDefaultProxy.
 */
using System.Net;

namespace SFTPConnector10U {
internal sealed class ProxyLocator : SequenceEncoder {
  /// <summary>
  /// Holds fields only and no logic; every field keeps its default until assigned from outside.
  /// </summary>
  internal sealed class ConnectionSettings {
    internal string Name;
    internal string Path;
    internal string Value;
    internal ChainedStream Owner;
    internal string Label;
    internal int Length;
    internal int Offset;
    internal string Tag;
    internal string Prefix;
    internal string Flag;
    internal ObjectList Parent;
    internal bool Enabled;
    internal string Description;
    internal ConnectionSettings() {
    }
  }

  public ProxyLocator() {
  }

  internal static WebProxy GetDefaultProxy(char key1, int key2) {
    return WebProxy.GetDefaultProxy();
  }
}
}
