/*
 * Offers static DHCP, adapter, DNS, MAC-address and network-parameter lookups, each forwarding to
 * AS2Connector34y.IpHelper and returning its result unchanged.
 */
using System.Collections;

namespace nsoftware.Sys.Internal.Public
{
  internal sealed class SystemIPHlpAPI
  {
    public static void DHCPReleaseRenew(string adapterName, bool release)
    {
      AS2Connector34y.IpHelper.ReleaseOrRenewAdapter(adapterName, release);
    }
    /// <summary>
    /// The caller's list is passed in and IpHelper.FillAdapterList adds entries to it. Nothing is
    /// returned.
    /// </summary>
    public static void GetAdapterInfo(IList adapters, bool useOldApi)
    {
      AS2Connector34y.IpHelper.FillAdapterList(adapters, useOldApi);
    }
    /// <summary>
    /// Returns the string from IpHelper.GetDnsSuffix unchanged.
    /// </summary>
    public static string GetDnsServer()
    {
      string result = AS2Connector34y.IpHelper.GetDnsSuffix();
      return result;
    }
    public static string GetMacAddress(string ipAddress, string sourceAddress)
    {
      string result = AS2Connector34y.IpHelper.ResolveMacAddress(ipAddress, sourceAddress);
      return result;
    }
    public static NetworkParameters GetNetworkParams()
    {
      NetworkParameters result = AS2Connector34y.IpHelper.GetNetworkParameters();
      return result;
    }
  }
}
