/*
 * Calls the Windows IP Helper library (IPHlpAPI.dll) through P/Invoke and wraps the results for
 * adapter tools. ReleaseOrRenewAdapter finds an adapter by name and releases or renews its
 * address. ResolveMacAddress resolves a host's hardware address, using ResolveIpNetEntry2 on newer
 * systems and SendARP for IPv4 otherwise. FillAdapterList builds AdapterInfo objects through
 * AdapterInfoBuilder and serves as the adapter list for ResolveMacAddress. GetNetworkParameters
 * and the formatting helpers turn linked DnsServerNode chains into space-separated strings.
 */
namespace SFTPConnector10U {
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;
using MelmeTro;

[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class NetworkApi {

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int GetNetworkParams(IntPtr arg0, ref int arg1);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int GetAdaptersInfo(IntPtr arg0, ref int arg1);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern uint GetAdaptersAddresses(uint arg0, uint arg1, IntPtr arg2, IntPtr arg3, ref uint arg4);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int IpReleaseAddress(IntPtr arg0);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int GetPerAdapterInfo(int arg0, IntPtr arg1, ref int arg2);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int IpRenewAddress(IntPtr arg0);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int SendARP(int arg0, int arg1, byte[] arg2, ref int arg3);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int ResolveIpNetEntry2(IntPtr arg0, IntPtr arg1);

[DllImport("IPHlpAPI.dll", CharSet=CharSet.Auto)]
internal static extern int GetInterfaceInfo(IntPtr arg0, ref int arg1);

/// <summary>
/// Both names are upper-cased before comparing, so matching ignores case; only the first adapter
/// whose name contains the given text is acted on.
/// </summary>
internal static void ReleaseOrRenewAdapter(string adapterName, bool release) {
object adapters = new AdapterCollection();
adapterName = AesTransform.GetUpperExtension<string>(adapterName, 607, 'ș');
int index = 0;
while (index < (adapters as AdapterCollection).o())
{
// The match test is ">= 0", so a name found at the very start of an adapter name is
// counted as a match under this rule.
if ((TextSearchHelper.FindTextIndex<string, string>(AesTransform.GetUpperExtension<string>(((AdapterEntry)(object)(adapters as AdapterCollection).H()[index]).D(), 341, 'ē'), adapterName, 416, 458) >= 0)) {
int result = 0;
if (release) {
result = IpReleaseAddress((IntPtr)(nsoftware.Sys.Internal.Public.StructBase)((AdapterCollection)adapters).H()[index]);
} else {
result = IpRenewAddress((IntPtr)(nsoftware.Sys.Internal.Public.StructBase)((AdapterCollection)adapters).H()[index]);
}
// A non-zero return code from the native call is raised as a CSystemException that carries that
// code.
if (result != 0) {
throw new nsoftware.Sys.Internal.Public.CSystemException(result);
}
return;
}
index++;
}
throw new System.Exception("Could not find an adapter matching the given name.");

}

/// <summary>
/// The host may be an IP literal or a name; a name is resolved and its first address is used.
/// sourceAddress is optional and is dropped when empty or not a valid IP.
/// </summary>
internal static string ResolveMacAddress(string host, string sourceAddress) {
System.Net.IPAddress target = default(System.Net.IPAddress);
System.Net.IPAddress source = default(System.Net.IPAddress);
object adapter = null;
// macBytes holds up to 32 bytes; SendARP takes length by reference and updates it to the number of
// bytes returned.
int length = 32;
byte[] macBytes = new byte[length];
int result = 0;
if (!AlgorithmIdentifier2.TryParseIPAddress<string>(host, ref target, 980, 971)) {
target = null;
}
if (((sourceAddress != null) && (HttpFileReceiver.GetStringLength<string>(sourceAddress, 678, '˳') != 0)) && AlgorithmIdentifier2.TryParseIPAddress<string>(sourceAddress, ref source, 406, 393)) {
} else {
source = null;
}
if (target == null) {
object hostEntry = EdiintMessageStream.ResolveHost<string>(host, 197, 141);
if (SftpTransferBase.ResolveAddresses<System.Net.IPHostEntry>((System.Net.IPHostEntry)hostEntry, 537, 539).Length == 0) {
throw new System.Exception(StringJoiner2.K<string, string, string>("Cannot resolve IP address \"", host, "\".", 480, 500));
}
target = SftpTransferBase.ResolveAddresses<System.Net.IPHostEntry>((System.Net.IPHostEntry)hostEntry, 239, 237)[0];
}
// On the newer path the adapter index is taken from FillAdapterList output: the first adapter
// whose IPv4 or IPv6 address equals the source, or the very first adapter when there is no source.
if (SystemNTLM.H<System.Version>((Kerberos.p<System.OperatingSystem>(TypeHelpers.GetOperatingSystem(281, 303), 'Ɲ', 427)), 969, '\u038D') > 5) {
object indexSetter = new AdapterIndexSetter();
System.Collections.ArrayList adapters = new System.Collections.ArrayList();
FillAdapterList(adapters, false);
System.Collections.IEnumerator enumerator = (System.Collections.IEnumerator)ArrayListWrapper.M<System.Collections.ArrayList>(adapters, 982, 998);
try {
while (enumerator.MoveNext()) {
adapter = (nsoftware.Sys.Internal.Public.AdapterInfo)enumerator.Current;
if (source != null) {
if (CipherModeTransform2.GetAddressFamily<System.Net.IPAddress>(source, 'Ũ', 278) == System.Net.Sockets.AddressFamily.InterNetwork) {
if (! CodeLengthEncoder.AreStringsEqual<System.String, System.String>(((nsoftware.Sys.Internal.Public.AdapterInfo)adapter).IpAddress, ObjectStack.ConvertToStringOrNull<System.Object>(source, 5, ';'), 'ƭ', 409)) continue;
} else if (! CodeLengthEncoder.AreStringsEqual<System.String, System.String>(((adapter as nsoftware.Sys.Internal.Public.AdapterInfo).IpV6Address), ObjectStack.ConvertToStringOrNull<System.Object>(source, 314, 'Ą'), 'ÿ', 203)) continue;
}
((AdapterIndexSetter)indexSetter).t((short)((nsoftware.Sys.Internal.Public.AdapterInfo)adapter).Index);
break;
}
} finally {
System.IDisposable disposable = enumerator as System.IDisposable;
if (disposable != null) disposable.Dispose();
}
((AdapterIndexSetter)indexSetter).s(target);
System.IntPtr sourcePointer = System.IntPtr.Zero;
if (source != null) {
sourcePointer = NetworkNode.qR(source);
}
// The unmanaged copy of the source address is freed right after the call, whatever the result, so
// no native memory is kept.
result = ResolveIpNetEntry2(((nsoftware.Sys.Internal.Public.StructBase)(AdapterIndexSetter)indexSetter).p, sourcePointer);
if (CachedSession.AreHandlesDifferent(sourcePointer, System.IntPtr.Zero, 530, 'ɖ')) {
CachedSession.FreeGlobalMemory(sourcePointer, 951, 'ϑ');
}
if (result == 0) {
length = ((AdapterIndexSetter)indexSetter).w();
// On success, the hardware-address length w() decides how many bytes are copied from y() into
// macBytes.
ConfigEntry.e<System.Array, System.Array>(((AdapterIndexSetter)indexSetter).y(), macBytes, length, 942, 1000);
}
} else {
// The older path handles only IPv4 targets; an IPv6 target throws.
if (CipherModeTransform2.GetAddressFamily<System.Net.IPAddress>(target, 'ň', 310) == System.Net.Sockets.AddressFamily.InterNetwork) {
int targetValue = (int)RandomSource.GetAddressValue<System.Net.IPAddress>(target, 991, 960);
int sourceValue = 0;
if (source != null) {
sourceValue = (int)RandomSource.GetAddressValue<System.Net.IPAddress>(source, 470, 457);
}
result = SendARP(targetValue, sourceValue, macBytes, ref length);
} else {
throw new System.Exception("IPv6 MAC address resolution is only supported in Windows 6 (Vista) and higher.");
}
}
if (result != 0) {
throw new nsoftware.Sys.Internal.Public.CSystemException(result);
}
System.Text.StringBuilder text = new System.Text.StringBuilder();
// The MAC is written as upper-case, two-digit hex pairs joined by "-", so bytes 0x00, 0x1A give
// "00-1A"; a zero length gives an empty string.
if (length > 0) {
text.Append(string.Format("{0}{1:X}", (macBytes[0] < 16 ? "0" : ""), macBytes[0]));
int position = 1;
while (position < length)
{
text.Append(string.Format("-{0}{1:X}", (macBytes[position] < 16 ? "0" : ""), macBytes[position]));
position++;
}
}
return text.ToString();

}

/// <summary>
/// Gives the first server of a() when that list exists, otherwise the first of V(), otherwise null.
/// </summary>
internal static string GetPrimaryDnsServer() {
NetworkNode provider = new NetworkInfoProvider();
if (((NetworkInfoProvider)(object)provider).a() != null) {
return ((object)provider as NetworkInfoProvider).a().x().Q();
} else if (((object)provider as NetworkInfoProvider).V() != null) {
return ((object)provider as NetworkInfoProvider).V().x().Q();
}
return null;

}

internal static nsoftware.Sys.Internal.Public.NetworkParameters GetNetworkParameters() {
NetworkNode provider = new NetworkInfoProvider();
object parameters = new nsoftware.Sys.Internal.Public.NetworkParameters();
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).hostName = ((object)provider as NetworkInfoProvider).r();
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).domainName = ((NetworkInfoProvider)(object)provider).K();
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).nodeType = ((object)provider as NetworkInfoProvider).x();
// The head of the chosen list becomes dnsServer, and server then moves to the next node so that
// otherDNSServers holds only the rest; with neither list present, server stays null and
// otherDNSServers becomes "".
NetworkNode server = ((NetworkInfoProvider)(object)provider).a();
if (((object)server as DnsServerNode) != null) {
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).dnsServer = (((DnsServerNode)(object)server).x().Q());
server = ((DnsServerNode)(object)server).M();
} else {
server = ((object)provider as NetworkInfoProvider).V();
if ((DnsServerNode)(object)server != null) {
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).dnsServer = (((object)server as DnsServerNode).x().Q());
server = ((DnsServerNode)(object)server).M();
}
}
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).otherDNSServers = (FormatDnsServers(((object)server as DnsServerNode)));
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).scopeId = (((object)provider as NetworkInfoProvider).P());
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).routingEnabled = (((NetworkInfoProvider)(object)provider).D());
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).proxyEnabled = (((object)provider as NetworkInfoProvider).C());
((nsoftware.Sys.Internal.Public.NetworkParameters)parameters).dnsEnabled = (((NetworkInfoProvider)(object)provider).w());
return (nsoftware.Sys.Internal.Public.NetworkParameters)parameters;

}

/// <summary>
/// The list is cleared and refilled in native order by walking each record's next link; the V2
/// record type is used only when the version value is above 4 and legacy is false.
/// </summary>
internal static void FillAdapterList(System.Collections.IList list, bool legacy) {
if ((SystemNTLM.H<System.Version>((Kerberos.p<System.OperatingSystem>(TypeHelpers.GetOperatingSystem(413, 427), '\u0095', 163)), 443, 'ǿ') > 4) && !legacy) {
object source = new AdapterAddressSourceV2();
list.Clear();
NetworkNode node;
for (node = (source as AdapterAddressSourceV2); ((object)node as AdapterAddressSourceV2) != null; node = ((AdapterAddressSourceV2)(object)node).y()) {
list.Add(AdapterInfoBuilder.ToAdapterInfo((object)node as AdapterAddressSourceV2));
}
} else {
object source = new AdapterAddressSource();
list.Clear();
object node;
for (node = (source as AdapterAddressSource); (AdapterAddressSource)node != null; node = (node as AdapterAddressSource).E()) {
list.Add(AdapterInfoBuilder.ToAdapterInfo((AdapterAddressSource)node));
}
}

}

/// <summary>
/// Lists every node of the chain, the first included; a null node gives "".
/// </summary>
internal static string FormatDnsServers(DnsServerNode node) {
System.IEquatable<string> text = FormatIpList(node, true);
return (System.String)(text);

}

/// <summary>
/// Walks the chain through M(), skipping nodes whose x() is null, and stops when the next node is
/// null or has the same pointer as the current one. For nodes A, B and C, includeFirst false gives
/// "B C" and true gives "A B C".
/// </summary>
internal static string FormatIpList(DnsServerNode node, bool includeFirst) {
if ((node != null) && !HandleValidator.O(node.p, System.IntPtr.Zero, 165, 152)) {
object builder = new System.Text.StringBuilder();
if (includeFirst && (node.x() != null)) {
CDNSAPIDLL.J<System.String, System.Text.StringBuilder>((System.Text.StringBuilder)(builder), node.x().Q(), 622, 538);
}
while (node.M() != null && (System.IntPtr)node.M().p != node.p)
{
node = node.M();
if (node.x() != null) {
if (NamedAddress.M<System.Text.StringBuilder>((builder as System.Text.StringBuilder), 389, 498) > 0) {
CDNSAPIDLL.J<System.String, System.Text.StringBuilder>((System.Text.StringBuilder)(builder), " ", 977, 933);
}
CDNSAPIDLL.J<System.String, System.Text.StringBuilder>((System.Text.StringBuilder)(builder), node.x().Q(), 284, 360);
}
}
return ((System.Text.StringBuilder)builder).ToString();
} else {
return "";
}

}

}

}
