/*
 * Turns native network-adapter records into AdapterInfo objects with readable string fields.
 * ToAdapterInfo picks a builder by record type: FromAddressSourceV2 for AdapterAddressSourceV2 and
 * FromAddressSource for AdapterAddressSource. Each builder copies names, index and DHCP and WINS
 * data, and walks the record's linked lists (addresses, DNS servers, gateways) into
 * space-separated strings. FormatDadState gives the text for each duplicate-address-detection
 * state. One record becomes one AdapterInfo, and each builder returns a new object.
 */
namespace SFTPConnector10U {
using System;
using System.ComponentModel;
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
internal sealed class AdapterInfoBuilder {

/// <summary>
/// An argument of any other type, including null, gives an empty AdapterInfo rather than an
/// exception, so callers always get an object back.
/// </summary>
internal static nsoftware.Sys.Internal.Public.AdapterInfo ToAdapterInfo(object source) {
if (source is AdapterAddressSource) {
return FromAddressSource((AdapterAddressSource)source);
} else if (source is AdapterAddressSourceV2) {
return FromAddressSourceV2((AdapterAddressSourceV2)source);
} else {
return new nsoftware.Sys.Internal.Public.AdapterInfo();
}

}

/// <summary>
/// Fills an AdapterInfo from a record that carries a unicast address list, a DNS server list and,
/// when the record is large enough, DHCP, WINS and gateway data.
/// </summary>
private static nsoftware.Sys.Internal.Public.AdapterInfo FromAddressSourceV2(AdapterAddressSourceV2 source) {
nsoftware.Sys.Internal.Public.AdapterInfo info = new nsoftware.Sys.Internal.Public.AdapterInfo();
info.AdapterName = (source.B());
// Maps the numeric adapter type code to a fixed name; a code with no case goes to the default,
// which builds the text from the number itself.
switch (source.i()) {
case 1:
info.AdapterType = ("OTHER");
break;
case 6:
info.AdapterType = ("ETHERNET");
break;
case 9:
info.AdapterType = ("TOKENRING");
break;
case 23:
info.AdapterType = ("PPP");
break;
case 24:
info.AdapterType = ("LOOPBACK");
break;
case 37:
info.AdapterType = ("ATM");
break;
case 71:
info.AdapterType = ("WIRELESS");
break;
case 131:
info.AdapterType = ("TUNNEL");
break;
case 144:
info.AdapterType = ("FIREWIRE");
break;
default:
info.AdapterType = RandomSource.JoinValues<System.Object, System.Object>("", (object)source.i(), 'ʡ', 760);
break;
}
info.Description = (source.G());
object macBytes = source.K();
System.Text.StringBuilder mac = new System.Text.StringBuilder();
int position = 0;
// Q() is the number of MAC bytes to format; each byte becomes two upper-case hex digits, padded
// with a leading "0" below 16, and bytes are joined by "-", so bytes 0x0A, 0x1B give "0A-1B".
while (position < source.Q()) {
CDNSAPIDLL.J<System.String, System.Text.StringBuilder>(mac, (NamedAddress.FormatText<System.Object, System.Object, System.String, System.Object>("{0}{1}{2:X}", (position > 0 ? "-" : ""), (((byte[])macBytes)[position] < 16 ? "0" : ""), (object)((byte[])macBytes)[position], 532, 'ɳ')), 821, 833);
position++;
}
info.PhysicalAddress = (ObjectStack.ConvertToStringOrNull<System.Object>(mac, 775, '̹'));
info.Index = (source.t());
info.Luid = (source.n());
object address = source.E();
while (address != null) {
// Only the first IPv4 address fills IpAddress and the IPv4 lease and mask fields, and only the
// first IPv6 address fills IpV6Address; every later address of either family goes to the "other"
// lists.
if ((HttpFileReceiver.GetStringLength<System.String>(info.IpAddress, 473, 'ƌ') == 0) && (CipherModeTransform2.GetAddressFamily<System.Net.IPAddress>(((UnicastAddressNode)address).J(), 'ã', 157) == System.Net.Sockets.AddressFamily.InterNetwork)) {
info.IpAddress = (ObjectStack.ConvertToStringOrNull<System.Object>(((UnicastAddressNode)address).J(), 341, 'ū'));
info.DadState = (FormatDadState(((UnicastAddressNode)address).x()));
DateTime now = HmacMd5Hash.ComputeTimestamp(689, 725);
// The lease expiry is the computed timestamp shifted by this address's F() value, and the
// lease-obtained time is then taken back from that expiry by V().
DateTime expires = XmlElementNode.AddSecondsTo(ref now, ((UnicastAddressNode)address).F(), 139, 228);
info.LeaseExpires = (expires.ToString());
now = LicenseManager.SubtractTime(ref expires, DigestAlgorithmIdentifierSet.ToTimeSpan((address as UnicastAddressNode).V(), '¥', 221), 83, 80);
info.LeaseObtained = (now.ToString());
// The prefix length must be below 32 because C# masks a uint shift count to five bits, so a shift
// by 32 would act as a shift by 0 and give a mask of 0.0.0.0.
if ((HttpFileReceiver.GetStringLength<System.String>(info.SubnetMask, 743, 'ʲ') == 0) && ((address as UnicastAddressNode).a() < 32u)) {
uint mask = ~(uint.MaxValue >> (int)((UnicastAddressNode)address).a());
info.SubnetMask = StringJoiner2.K<System.String, System.String, System.String>(info.SubnetMask, (mask >> 24 & 255u).ToString(), ".", 16, 4);
info.SubnetMask = StringJoiner2.K<System.String, System.String, System.String>(info.SubnetMask, (mask >> 16 & 255u).ToString(), ".", 724, 704);
info.SubnetMask = StringJoiner2.K<System.String, System.String, System.String>(info.SubnetMask, (mask >> 8 & 255u).ToString(), ".", 564, 544);
info.SubnetMask = (StringJoiner.JoinStrings<System.String, System.String>(info.SubnetMask, (mask & 255u).ToString(), 931, 'ϑ'));
}
} else if ((HttpFileReceiver.GetStringLength<System.String>(info.IpV6Address, 820, '͡') == 0) && (CipherModeTransform2.GetAddressFamily<System.Net.IPAddress>((address as UnicastAddressNode).J(), 'ɱ', 527) == System.Net.Sockets.AddressFamily.InterNetworkV6)) {
info.IpV6Address = (ObjectStack.ConvertToStringOrNull<System.Object>(((UnicastAddressNode)address).J(), 864, '͞'));
info.IpV6DadState = (FormatDadState((address as UnicastAddressNode).x()));
} else {
// OtherIPAddresses and OtherDadStates are built side by side with one space between entries, so
// the Nth state belongs to the Nth address.
if (HttpFileReceiver.GetStringLength<System.String>(info.OtherIPAddresses, 476, 'Ɖ') > 0) {
info.OtherIPAddresses = (StringJoiner.JoinStrings<System.String, System.String>(info.OtherIPAddresses, " ", 99, '\u0011'));
info.OtherDadStates = (StringJoiner.JoinStrings<System.String, System.String>(info.OtherDadStates, " ", 837, '̷'));
}
info.OtherIPAddresses = (StringJoiner.JoinStrings<System.String, System.String>(info.OtherIPAddresses, ObjectStack.ConvertToStringOrNull<System.Object>(((UnicastAddressNode)address).J(), 918, 'Ψ'), 146, 'à'));
info.OtherDadStates = (StringJoiner.JoinStrings<System.String, System.String>(info.OtherDadStates, FormatDadState((address as UnicastAddressNode).x()), 1014, '΄'));
}
address = (address as UnicastAddressNode).s();
}
// DHCP is reported as enabled when the bit with value 4 is set in F().
info.DhcpEnabled = ((source.F() & 4) == 4);
object dnsServer = source.V();
while (dnsServer != null) {
if (HttpFileReceiver.GetStringLength<System.String>(info.DnsServers, 740, 'ʱ') > 0) {
info.DnsServers = (StringJoiner.JoinStrings<System.String, System.String>(info.DnsServers, " ", 704, 'ʲ'));
}
info.DnsServers = (StringJoiner.JoinStrings<System.String, System.String>(info.DnsServers, ObjectStack.ConvertToStringOrNull<System.Object>((dnsServer as GatewayNode).Q(), 370, 'Ō'), 102, '\u0014'));
dnsServer = (dnsServer as GatewayNode).E();
}
info.ZoneId = (source.x()[1u]);
// DHCP server, WINS and gateway data are read only when s() is at least Qd; a smaller record
// leaves those fields unchanged.
if (source.s() >= AdapterAddressSourceV2.Qd) {
if (source.H() != null) {
info.DhcpServers = (ObjectStack.ConvertToStringOrNull<System.Object>(source.H(), 854, 'ͨ'));
}
// UsesWINS is true whenever a primary WINS entry exists; a secondary server is read only from the
// entry that follows it.
info.UsesWINS = (source.o() != null);
if (info.UsesWINS) {
info.PrimaryWINSServer = (source.o().Q().ToString());
if (source.o().E() != null) {
info.SecondaryWINSServer = (source.o().E().Q().ToString());
}
}
object gateway = source.J();
while (gateway != null) {
if (info.Gateways.Length > 0) {
info.Gateways += (" ");
}
info.Gateways += ((GatewayNode)gateway).Q().ToString();
gateway = (gateway as GatewayNode).E();
}
}
return info;

}

/// <summary>
/// Fills an AdapterInfo from the other record type, whose addresses, gateways and DHCP servers
/// arrive as DnsServerNode chains formatted by NetworkApi.
/// </summary>
private static nsoftware.Sys.Internal.Public.AdapterInfo FromAddressSource(AdapterAddressSource source) {
nsoftware.Sys.Internal.Public.AdapterInfo info = new nsoftware.Sys.Internal.Public.AdapterInfo();
info.AdapterName = (source.C());
info.ComboIndex = (source.l());
switch (source.F()) {
case 1:
info.AdapterType = ("OTHER");
break;
case 6:
info.AdapterType = ("ETHERNET");
break;
case 9:
info.AdapterType = ("TOKENRING");
break;
case 15:
info.AdapterType = ("FDDI");
break;
case 23:
info.AdapterType = ("PPP");
break;
case 24:
info.AdapterType = ("LOOPBACK");
break;
case 28:
info.AdapterType = ("SLIP");
break;
default:
info.AdapterType = (RandomSource.JoinValues<System.Object, System.Object>("", (object)source.F(), '\u001C', 69));
break;
}
info.Description = (source.y());
object macBytes = source.D();
System.Text.StringBuilder mac = new System.Text.StringBuilder();
int position = 0;
while (position < source.a()) {
CDNSAPIDLL.J<System.String, System.Text.StringBuilder>(mac, NamedAddress.FormatText<System.Object, System.Object, System.String, System.Object>("{0}{1}{2:X}", (position > 0 ? "-" : ""), (((byte[])macBytes)[position] < 16 ? "0" : ""), (object)((byte[])macBytes)[position], 150, 'ñ'), 301, 345);
position++;
}
info.PhysicalAddress = (ObjectStack.ConvertToStringOrNull<System.Object>(mac, 418, 'Ɯ'));
info.Index = (source.M());
info.DhcpEnabled = (source.x());
object addressList = source.B();
// The first node gives IpAddress and SubnetMask, so FormatIpList is called with includeFirst false
// so that the first address is not listed again in OtherIPAddresses.
if ((DnsServerNode)addressList != null) {
if (((DnsServerNode)addressList).x() != null) {
info.IpAddress = (((DnsServerNode)addressList).x().Q());
}
if (((DnsServerNode)addressList).w() != null) {
info.SubnetMask = (((DnsServerNode)addressList).w().Q());
}
info.OtherIPAddresses = (NetworkApi.FormatIpList((addressList as DnsServerNode), false));
}
info.Gateways = (NetworkApi.FormatDnsServers((source.u())));
info.DhcpServers = (NetworkApi.FormatDnsServers((source.J())));
// DNS servers are first looked up for this adapter's index; if that lookup throws, the global
// primary and other DNS servers from GetNetworkParameters are used instead.
try {
DnsResolverHelper resolver = new DnsResolverHelper(info.Index);
info.DnsServers = (NetworkApi.FormatDnsServers((resolver.J())));
} catch (Exception) {
nsoftware.Sys.Internal.Public.NetworkParameters parameters = NetworkApi.GetNetworkParameters();
info.DnsServers = (StringJoiner2.K<System.String, System.String, System.String>((parameters.dnsServer), " ", (parameters.otherDNSServers), 62, 42));
}
info.UsesWINS = (source.P());
if (source.P()) {
if (source.lE() != null) {
info.PrimaryWINSServer = (source.lE().x().Q());
}
if (source.ll() != null) {
info.SecondaryWINSServer = (source.ll().x().Q());
}
}
info.LeaseObtained = (source.lW().ToString());
info.LeaseExpires = (source.lh().ToString());
return info;

}

/// <summary>
/// States with no case give an empty string, so an unknown state never stops an adapter from being
/// reported.
/// </summary>
private static string FormatDadState(DadState state) {
string text;
switch (state) {
case DadState.Invalid:
text = ("Invalid");
break;
case DadState.Tentative:
text = ("Tentative");
break;
case DadState.Duplicate:
text = ("Duplicate");
break;
case DadState.Deprecated:
text = ("Deprecated");
break;
case DadState.Preferred:
text = ("Preferred");
break;
default:
text = ("");
break;
}
return text;

}

/// <summary>
/// Assigns the key to the given symmetric algorithm; the two int parameters are not read.
/// </summary>
internal static void SetCipherKey<T0>(T0 algorithm, byte[] key, int code1, int code2) where T0 : SymmetricAlgorithm {
algorithm.Key = key;
}

}

}
