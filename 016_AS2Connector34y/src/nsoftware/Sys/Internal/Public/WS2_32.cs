/*
 * Forwards service-name and service-port lookups to AS2Connector34y.ServiceLookup and returns the
 * servent it gives.
 */
using System.Net.Sockets;
using System.Security.Principal;

namespace nsoftware.Sys.Internal.Public
{
  internal sealed class Ws2_32
  {	    
    /// <summary>
    /// Returns the servent's aliases as the single string built by ServiceLookup.JoinAliases.
    /// </summary>
    public static string GetAliases(servent sv)
    {
      string result = AS2Connector34y.ServiceLookup.JoinAliases(sv);
      return result;
    }
    public static servent GetServiceByName(string name, string protocol)
    {
      servent result = AS2Connector34y.ServiceLookup.GetServiceByName(name, protocol);
      return result;
    }
    public static servent GetServiceByPort(int port, string protocol)
    {
      servent result = AS2Connector34y.ServiceLookup.GetServiceByPort(port, protocol);
      return result;
    }
    /// <summary>
    /// A plain record with no constructor or methods. The reference fields start null and IsEnabled
    /// starts false until a caller sets them.
    /// </summary>
    internal sealed class HostRecord
    {
      internal byte[] Address;
      internal string HostName;
      internal string DomainName;
      internal string ScopeId;
      internal AS2Connector34y.ConnectionSettings Options;
      internal AS2Connector34y.ICertificateStore Connection;
      internal bool IsEnabled;
    }
  }
}
