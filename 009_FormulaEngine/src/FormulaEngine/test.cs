/*
 * Maps Windows IP Helper records onto native memory by fixed byte offsets and builds on them to
 * list adapters, read network parameters, release or renew DHCP leases and resolve MAC addresses.
 * Each NativeStruct subclass declares its layout as a chain of static offsets and reads or writes
 * fields at those offsets. Constructors that fill their own buffer call the native API once, grow
 * the buffer to the size it reports, retry once, and throw CSystemException on any other result.
 * IpHelperNative ties these together: its static methods build the records, follow their next
 * pointers and turn their fields into strings or adapter objects.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class AdapterAddresses:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=AdapterAddresses.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// Byte offsets into the adapter-addresses record. Each offset is built from the one before
		/// it, so declaration order matters: C# runs these static initializers top to bottom, and
		/// moving one above the field it adds to would make it start from 0. Pointer-sized slots
		/// use StructBase.PTR_SIZE, so the offsets differ between 32- and 64-bit processes. For
		/// example, with a PTR_SIZE of 8, Next is 8 and AdapterName is 16.
		/// </summary>
		internal static int Length=0; 
		internal static int IfIndex=Length+4; 
		internal static int Next=IfIndex+4; 
		internal static int AdapterName=Next+StructBase.PTR_SIZE; 
		internal static int Description=AdapterName+StructBase.PTR_SIZE; 
		internal static int AddressLength=Description+StructBase.PTR_SIZE; 
		internal static int PhysicalAddress=AddressLength+StructBase.PTR_SIZE; 
		internal static int PhysicalAddressLength=PhysicalAddress+StructBase.PTR_SIZE; 
		internal static int Index=PhysicalAddressLength+StructBase.PTR_SIZE; 
		internal static int FriendlyName=Index+StructBase.PTR_SIZE; 
		internal static int Type=FriendlyName+StructBase.PTR_SIZE; 
		internal static int DhcpEnabled=Type+StructBase.PTR_SIZE; 
		internal static int Flags=DhcpEnabled+8; 
		internal static int Mtu=Flags+4; 
		internal static int IpV4Enabled=Mtu+4; 
		internal static int Ipv6Enabled=IpV4Enabled+4; 
		internal static int ZoneIndex=Ipv6Enabled+4; 
		internal static int Reserved=ZoneIndex+4; 
		internal static int AdapterDescription=Reserved+4; 
		internal static int IpAddressInfo=AdapterDescription+64; 
		internal static int GatewayList=IpAddressInfo+StructBase.PTR_SIZE; 
		internal static int DhcpServer=GatewayList+8; 
		internal static int UnicastAddress=DhcpServer+8; 
		internal static int AnycastAddress=UnicastAddress+StructBase.PTR_SIZE; 
		internal static int MulticastAddress=AnycastAddress+StructBase.PTR_SIZE; 
		internal static int DnsServer=MulticastAddress+4; 
		internal static int LeaseObtained=DnsServer+4; 
		internal static int LeaseExpires=LeaseObtained+8; 
		internal static int PrefixList=LeaseExpires+StructBase.PTR_SIZE+StructBase.PTR_SIZE; 
		internal static int WinsServerList=PrefixList+StructBase.PTR_SIZE; 
		internal static int Ipv6Index=WinsServerList+StructBase.PTR_SIZE; 
		internal static int Ipv6Flags=Ipv6Index+4; 
		internal static int Ipv6Prefix=Ipv6Flags+StructBase.PTR_SIZE; 
		internal static int Ipv6PrefixLength=Ipv6Prefix+4; 
		internal static int Ipv6Scope=Ipv6PrefixLength+StructBase.PTR_SIZE+4; 
		internal static int Ipv6Address=Ipv6Scope+130; 
		internal static int Ipv6Lifetime=Ipv6Address+4; 
		internal static int Ipv6Gateway=Ipv6Lifetime+4; 
		/// <summary>
		/// RecordSize is only the first buffer size handed to the native call; the real size is
		/// whatever the API reports back in the constructor.
		/// </summary>
		internal static int RecordSize=Ipv6Gateway+StructBase.PTR_SIZE; 
		/// <summary>
		/// Evaluated once per instance from the running OS (major version above 5 and not Windows
		/// CE); the Vista-only readers below return null or 0 when it is false.
		/// </summary>
		private bool isVistaOrLater = (System.Environment.OSVersion.Version.Major > 5) && (!(System.Environment.OSVersion.Platform == PlatformID.WinCE));
		internal AdapterAddresses(): base() 
		{
			// The first call uses a RecordSize buffer; if that is too small, the API writes the
			// size it needs back into nSize.
			UInt32 nSize = (UInt32)AdapterAddresses.RecordSize;
			int ret = (int)IpHelperNative.GetAdaptersAddresses(0, 208, IntPtr.Zero, this.Handle, ref nSize);
			if (ret == (int)ERROR_CODE.ERROR_BUFFER_OVERFLOW)
			{
				// Grows the buffer to the reported size and retries exactly once. If the data
				// grows between the two calls, the second result is not a success and is thrown
				// below.
				this.ReAlloc((int)nSize);
				ret = (int)IpHelperNative.GetAdaptersAddresses(0, 208, IntPtr.Zero, this.Handle, ref nSize);
			}
			if (ret != (int)ERROR_CODE.NO_ERROR)
			{
				// Reached for any code other than success after at most two calls, so a
				// constructed instance always holds a filled buffer.
				throw new CSystemException(ret);
			}
		}

		/// <summary>
		/// The owned argument is not forwarded; the base always receives false.
		/// </summary>
		internal AdapterAddresses(bool owned, IntPtr ptr): base(false, ptr) 
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadLength() 
		{
			int retVal=this.ReadInt32(AdapterAddresses.Length);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadIfIndex() 
		{
			int retVal=this.ReadInt32(AdapterAddresses.IfIndex);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal AdapterAddresses ReadNextEntry() 
		{
			// Wraps the pointer stored at Next through ToChainRecord. FillAdapterList's loop ends
			// only when this returns null.
			AdapterAddresses retVal=this.ToChainRecord(this.ReadIntPtr(AdapterAddresses.Next));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string ReadAdapterName() 
		{
			string retVal=this.ReadPCHARString(AdapterAddresses.AdapterName);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal AdapterInfoEntry ReadDescription() 
		{
			AdapterInfoEntry retVal=this.ToPolicyRecord(this.ReadIntPtr(AdapterAddresses.Description));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal UnicastAddressEntry ReadFirstUnicastAddress() 
		{
			// Reads the pointer stored at the PhysicalAddressLength offset and wraps it as a
			// UnicastAddressEntry.
			UnicastAddressEntry retVal=this.ToExtensionRecord(this.ReadIntPtr(AdapterAddresses.PhysicalAddressLength));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string ReadFriendlyName() 
		{
			string retVal=this.ReadPWCHARString(AdapterAddresses.FriendlyName);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal byte[] ReadPhysicalAddress() 
		{
			// Returns 8 bytes starting at the DhcpEnabled offset; that slot is 8 bytes wide
			// because Flags is DhcpEnabled+8.
			byte[] retVal=this.ReadBString(AdapterAddresses.DhcpEnabled,8);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadFlags() 
		{
			int retVal=this.ReadInt32(AdapterAddresses.Flags);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadMtu() 
		{
			int retVal=this.ReadInt32(AdapterAddresses.Mtu);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadIpv6Enabled() 
		{
			int retVal=this.ReadInt32(AdapterAddresses.Ipv6Enabled);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int[] ReadZoneIndices() 
		{
			// Reads 16 consecutive 32-bit values starting at Reserved, 64 bytes in all; for
			// example, element 3 comes from Reserved+12.
			int[] retVal=new int[16];
			{for (int i = 0; i < 16; i ++ ){{
				retVal[i]=this.ReadInt32((int)(AdapterAddresses.Reserved + i*4));
			}}}
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal UnicastAddressEntry ReadFirstAnycast() 
		{
			// On systems where isVistaOrLater is false, returns null without reading memory;
			// otherwise follows the pointer stored at the UnicastAddress offset.
			UnicastAddressEntry retVal=(isVistaOrLater   
				? this.ToExtensionRecord(this.ReadIntPtr(AdapterAddresses.UnicastAddress))
				: null);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal UnicastAddressEntry ReadFirstMulticast() 
		{
			UnicastAddressEntry retVal=(isVistaOrLater   
				? this.ToExtensionRecord(this.ReadIntPtr(AdapterAddresses.AnycastAddress))
				: null);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadLeaseObtained() 
		{
			// Yields 0 rather than reading the field when isVistaOrLater is false, so callers
			// cannot tell a zero field from an older OS.
			int retVal=(isVistaOrLater   
				? this.ReadInt32(AdapterAddresses.LeaseObtained)
				: 0);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal System.Net.IPAddress ReadDhcpServerAddress() 
		{
			// Decodes an address at the LeaseExpires offset through ReadIPAddressAt, or returns
			// null before Vista.
			System.Net.IPAddress retVal=(isVistaOrLater   
				? this.ReadIPAddressAt(AdapterAddresses.LeaseExpires)
				: null);
			return retVal;
		}

	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class AdapterInfoEntry:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=AdapterInfoEntry.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// Layout of a linked address entry. With a PTR_SIZE of 8: Address 16, PrefixLength 32,
		/// Flags 36, PrefixOrigin 40, SuffixOrigin 44, ValidLifetime 48, PreferredLifetime 52,
		/// PrefixLengthValue 56, RecordSize 60.
		/// </summary>
		internal static int Length=0; 
		internal static int IfIndex=Length+4; 
		internal static int Next=IfIndex+4; 
		internal static int Address=Next+StructBase.PTR_SIZE; 
		internal static int PrefixLength=Address+StructBase.PTR_SIZE+StructBase.PTR_SIZE; 
		internal static int Flags=PrefixLength+4; 
		internal static int PrefixOrigin=Flags+4; 
		internal static int SuffixOrigin=PrefixOrigin+4; 
		internal static int ValidLifetime=SuffixOrigin+4; 
		internal static int PreferredLifetime=ValidLifetime+4; 
		internal static int PrefixLengthValue=PreferredLifetime+4; 
		internal static int RecordSize=PrefixLengthValue+4; 
		/// <summary>
		/// Unlike AdapterAddresses, this constructor forwards the owned flag unchanged.
		/// </summary>
		internal AdapterInfoEntry(bool owned, IntPtr ptr): base(owned, ptr) 
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal AdapterInfoEntry ReadNextEntry() 
		{
			AdapterInfoEntry retVal=this.ToPolicyRecord(this.ReadIntPtr(AdapterInfoEntry.Next));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal System.Net.IPAddress ReadIpAddress() 
		{
			System.Net.IPAddress retVal=this.ReadIPAddressAt(AdapterInfoEntry.Address);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal AdapterType ReadPrefixOrigin() 
		{
			// The raw int is cast to AdapterType without a range check, so a value with no named
			// member passes through as an unnamed enum value.
			AdapterType retVal=(AdapterType)this.ReadInt32(AdapterInfoEntry.PrefixOrigin);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ulong ReadSuffixOriginValue() 
		{
			// Reads the 4-byte field at SuffixOrigin through ReadLong and widens the result to
			// ulong.
			ulong retVal=(ulong)this.ReadLong(AdapterInfoEntry.SuffixOrigin,4);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ulong ReadPreferredLifetime() 
		{
			ulong retVal=(ulong)this.ReadLong(AdapterInfoEntry.PreferredLifetime,4);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal uint ReadPrefixLength() 
		{
			// Reads a single byte, so the result is always in the range 0 to 255.
			uint retVal=this.ReadByte(AdapterInfoEntry.PrefixLengthValue);
			return retVal;
		}

	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class NetworkRecord:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=NetworkRecord.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// NetworkRecord declares only a layout and adds no readers of its own; with a PTR_SIZE of
		/// 8, RecordSize is 32.
		/// </summary>
		internal static int Length=0; 
		internal static int IfIndex=Length+4; 
		internal static int Next=IfIndex+4; 
		internal static int AdapterName=Next+StructBase.PTR_SIZE; 
		internal static int RecordSize=AdapterName+StructBase.PTR_SIZE+StructBase.PTR_SIZE; 
	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class AddressRecord:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=AddressRecord.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// Same header layout as NetworkRecord; the pointer slot is named Name here and RecordSize
		/// is also 32 with a PTR_SIZE of 8.
		/// </summary>
		internal static int Length=0; 
		internal static int IfIndex=Length+4; 
		internal static int Next=IfIndex+4; 
		internal static int Name=Next+StructBase.PTR_SIZE; 
		internal static int RecordSize=Name+StructBase.PTR_SIZE+StructBase.PTR_SIZE; 
	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class UnicastAddressEntry:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=UnicastAddressEntry.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// Shares the 4-byte Length, 4-byte IfIndex and pointer Next header with the other linked
		/// entries, so ReadNextEntry works the same way for each.
		/// </summary>
		internal static int Length=0; 
		internal static int IfIndex=Length+4; 
		internal static int Next=IfIndex+4; 
		internal static int Address=Next+StructBase.PTR_SIZE; 
		internal static int RecordSize=Address+StructBase.PTR_SIZE+StructBase.PTR_SIZE; 
		/// <summary>
		/// Forwards the owned flag; instances made through ToExtensionRecord come from pointers
		/// read out of a parent record.
		/// </summary>
		internal UnicastAddressEntry(bool owned, IntPtr ptr): base(owned, ptr) 
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal UnicastAddressEntry ReadNextEntry() 
		{
			UnicastAddressEntry retVal=this.ToExtensionRecord(this.ReadIntPtr(UnicastAddressEntry.Next));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal System.Net.IPAddress ReadIpAddress() 
		{
			System.Net.IPAddress retVal=this.ReadIPAddressAt(UnicastAddressEntry.Address);
			return retVal;
		}

	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class MulticastAddressEntry:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=MulticastAddressEntry.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// Mask sits after a double pointer-sized address slot; with a PTR_SIZE of 8, Mask is 32
		/// and RecordSize is 36.
		/// </summary>
		internal static int Length=0; 
		internal static int IfIndex=Length+4; 
		internal static int Next=IfIndex+4; 
		internal static int Address=Next+StructBase.PTR_SIZE; 
		internal static int Mask=Address+StructBase.PTR_SIZE+StructBase.PTR_SIZE; 
		internal static int RecordSize=Mask+4; 
	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class AdapterNameBuffer:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=AdapterNameBuffer.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// A pointer-sized header followed by a fixed 256-byte name area; RecordSize is 256 plus
		/// PTR_SIZE.
		/// </summary>
		internal static int Header=0; 
		internal static int Name=Header+StructBase.PTR_SIZE; 
		internal static int RecordSize=Name+256; 
	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class NetworkParamsBlock:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=NetworkParamsBlock.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// HostName and DomainName each take 128+4 bytes, so DomainName starts at 132 and
		/// FirstDnsServer at 264. NodeType is placed ListNode.TotalSize bytes after AltDnsServer
		/// because that server entry is stored inline rather than behind a pointer.
		/// </summary>
		internal static int HostName=0; 
		internal static int DomainName=HostName+128+4; 
		internal static int FirstDnsServer=DomainName+128+4; 
		internal static int AltDnsServer=FirstDnsServer+StructBase.PTR_SIZE; 
		internal static int NodeType=AltDnsServer+ListNode.TotalSize; 
		internal static int ScopeId=NodeType+4; 
		internal static int RoutingEnabled=ScopeId+256+4; 
		internal static int ProxyEnabled=RoutingEnabled+4; 
		internal static int DnsEnabled=ProxyEnabled+4; 
		internal static int RecordSize=DnsEnabled+4; 
		internal NetworkParamsBlock(): base() 
		{
			// Same grow-once-and-retry sequence as AdapterAddresses: the first call uses
			// RecordSize, and ERROR_BUFFER_OVERFLOW reports the size needed in nSize.
			int nSize=NetworkParamsBlock.RecordSize;
			int ret = IpHelperNative.GetNetworkParams(this.Handle,ref nSize);
			if (ret == (int)ERROR_CODE.ERROR_BUFFER_OVERFLOW)
			{
				ReAlloc(nSize);
				ret = IpHelperNative.GetNetworkParams(this.Handle,ref nSize);
			}
			if (ret != (int)ERROR_CODE.NO_ERROR)
			{
				throw new CSystemException(ret);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string ReadHostName() 
		{
			// The read length is the distance to the next field (132 bytes), so an unterminated
			// name cannot run into DomainName.
			string retVal=this.ReadCString(NetworkParamsBlock.HostName,NetworkParamsBlock.DomainName-NetworkParamsBlock.HostName);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string ReadDomainName() 
		{
			string retVal=this.ReadCString(NetworkParamsBlock.DomainName,NetworkParamsBlock.FirstDnsServer-NetworkParamsBlock.DomainName);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ListNode ReadFirstDnsServer() 
		{
			// Follows the pointer stored at FirstDnsServer, whereas ReadAltDnsServer reads the
			// ListNode laid out inline at its own offset.
			ListNode retVal=this.ToListNode(this.ReadIntPtr(NetworkParamsBlock.FirstDnsServer));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ListNode ReadAltDnsServer() 
		{
			ListNode retVal=this.ReadListNodeAt(NetworkParamsBlock.AltDnsServer);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadNodeType() 
		{
			int retVal=this.ReadInt32(NetworkParamsBlock.NodeType);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string ReadScopeId() 
		{
			// The limit is RoutingEnabled minus ScopeId, which is 256+4 = 260 bytes.
			string retVal=this.ReadCString(NetworkParamsBlock.ScopeId,NetworkParamsBlock.RoutingEnabled-NetworkParamsBlock.ScopeId);
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool ReadRoutingEnabled() 
		{
			// Any nonzero 32-bit value counts as true; only exactly 0 gives false. The same rule
			// applies to ProxyEnabled and DnsEnabled below.
			bool retVal=(!(this.ReadInt32(NetworkParamsBlock.RoutingEnabled) == 0));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool ReadProxyEnabled() 
		{
			bool retVal=(!(this.ReadInt32(NetworkParamsBlock.ProxyEnabled) == 0));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool ReadDnsEnabled() 
		{
			bool retVal=(!(this.ReadInt32(NetworkParamsBlock.DnsEnabled) == 0));
			return retVal;
		}

	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class IpAddressEntry:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=IpAddressEntry.RecordSize;
				return __Ret;
			}
		}
	
		/// <summary>
		/// A 4-byte Next followed by a 256-byte string, 260 bytes per entry; InterfaceList relies
		/// on this size to step through its array.
		/// </summary>
		internal static int Next=0; 
		internal static int IpAddress=Next+4; 
		internal static int RecordSize=IpAddress+256; 
		internal IpAddressEntry(bool owned, IntPtr ptr): base(owned, ptr) 
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string ReadIpAddressString() 
		{
			// Bounds the string to RecordSize minus IpAddress, which is 256 bytes.
			string retVal=this.ReadCString(IpAddressEntry.IpAddress,IpAddressEntry.RecordSize-IpAddressEntry.IpAddress,false);
			return retVal;
		}

	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class InterfaceList:NativeStruct
	{
		/// <summary>
		/// The list holds a 4-byte Count and then entries back to back. RecordSize (4+260 = 264)
		/// covers one entry and is only the first buffer guess.
		/// </summary>
		internal static int Count=0; 
		internal static int Entries=Count+4; 
		internal static int RecordSize=Entries+IpAddressEntry.RecordSize; 
		private IpAddressEntry[] items = new IpAddressEntry[0];
		internal InterfaceList(): base() 
		{
			int nSize=InterfaceList.RecordSize;
			int ret = IpHelperNative.GetInterfaceInfo(this.Handle, ref nSize);
			// GetInterfaceInfo reports a short buffer with ERROR_INSUFFICIENT_BUFFER rather than
			// ERROR_BUFFER_OVERFLOW, so this check differs from the other constructors.
			if (ret == (int)ERROR_CODE.ERROR_INSUFFICIENT_BUFFER)
			{
				ReAlloc(nSize);
				ret = IpHelperNative.GetInterfaceInfo(this.Handle, ref nSize);
			}
			if (ret != (int)ERROR_CODE.NO_ERROR)
			{
				throw new CSystemException(ret);
			}
			// The entry count is read once here. GetEntryCount and GetEntries never re-query, so
			// the list is a snapshot taken at construction.
			this.items = new IpAddressEntry[this.ReadInt32(InterfaceList.Count)];
			// Entries start 4 bytes past the buffer start and are 260 bytes apart; for example,
			// entry 2 sits at Handle+4+520 = Handle+524.
			long nPtr= this.Handle.ToInt64()+InterfaceList.Entries;
			{for (int i=0; i<this.items.Length; i++ ){{
				IntPtr intPtr=new IntPtr(nPtr+i*IpAddressEntry.RecordSize);
				// Each entry is built with owned set to false from an address inside this object's
				// buffer, so it depends on that buffer staying allocated.
				this.items[i]=new IpAddressEntry(false,intPtr);
				string s=this.items[i].ReadIpAddressString();
			}}}
		}

		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=InterfaceList.RecordSize;
				return __Ret;
			}
		}
	
		[System.Runtime.CompilerServices.SpecialName]
		internal int GetEntryCount() 
		{
			int retVal=this.items.Length;
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal IpAddressEntry[] GetEntries() 
		{
			// Returns the internal array itself, so a caller that replaces an element changes what
			// later calls see.
			IpAddressEntry[] retVal=this.items;
			return retVal;
		}

	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class SockAddrIn:NativeStruct
	{
		/// <summary>
		/// Always passes false to the base; instances are made over memory obtained from an
		/// enclosing record.
		/// </summary>
		internal SockAddrIn(IntPtr ptr): base(false, ptr) 
		{
		}

		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=SockAddrIn.RecordSize;
				return __Ret;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void WriteAddress(System.Net.IPAddress address) 
		{
			byte[] bytes=address.GetAddressBytes();
			// Writes at most 4 bytes, so an IPv6 address passed here would only fill the 4-byte
			// address field with its first 4 bytes.
			this.WriteBString(SockAddrIn.Address,bytes,Math.Min(bytes.Length,4));
		}

		/// <summary>
		/// A 16-byte IPv4 socket address: 2-byte family, 2-byte port, 4-byte address at offset 4
		/// and 8 trailing bytes.
		/// </summary>
		internal static int Family=0; 
		internal static int Port=Family+2; 
		internal static int Address=Port+2; 
		internal static int Zero=Address+4; 
		internal static int RecordSize=Zero+8; 
	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class SockAddrIn6:NativeStruct
	{
		internal SockAddrIn6(IntPtr ptr): base(false, ptr) 
		{
		}

		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=SockAddrIn6.RecordSize;
				return __Ret;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void WriteAddressWithScope(System.Net.IPAddress address) 
		{
			byte[] bytes=address.GetAddressBytes();
			this.WriteBString(SockAddrIn6.Address,bytes,Math.Min(bytes.Length,16));
			// IPAddress.ScopeId throws for IPv4 addresses; in this code it is reached only through
			// the InterNetworkV6 branch of WriteAddressByFamily.
			this.WriteInt32(SockAddrIn6.ScopeId,(int)address.ScopeId);
		}

		/// <summary>
		/// A 28-byte IPv6 socket address: family 0, port 2, flow info 4, 16-byte address at 8,
		/// scope id at 24.
		/// </summary>
		internal static int Family=0; 
		internal static int Port=Family+2; 
		internal static int FlowInfo=Port+2; 
		internal static int Address=FlowInfo+4; 
		internal static int ScopeId=Address+16; 
		internal static int RecordSize=ScopeId+4; 
	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class SockAddrInet:NativeStruct
	{
		internal SockAddrInet(IntPtr ptr): base(false, ptr) 
		{
		}

		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=SockAddrInet.RecordSize;
				return __Ret;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SockAddrIn ReadIpv4() 
		{
			// ReadStruct takes an offset and a size; each call builds a new SockAddrIn over the
			// same bytes, and nothing is cached.
			SockAddrIn retVal=new SockAddrIn(this.ReadStruct(SockAddrInet.Ipv4Offset,SockAddrIn.RecordSize));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SockAddrIn6 ReadIpv6() 
		{
			SockAddrIn6 retVal=new SockAddrIn6(this.ReadStruct(SockAddrInet.Ipv6Offset,SockAddrIn6.RecordSize));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void WriteAddressByFamily(System.Net.IPAddress address) 
		{
			// The family is written first at offset 0. Both family-specific views also start at
			// offset 0, and their address writes begin at offset 4 or later, so the family value
			// is left intact.
			this.WriteInt16(SockAddrInet.Family,(short)address.AddressFamily);
			// Families other than IPv4 and IPv6 get only the family field written.
			switch (address.AddressFamily)
			{
				case AddressFamily.InterNetwork:
					this.ReadIpv4().WriteAddress(address);
					break;
				case AddressFamily.InterNetworkV6:
					this.ReadIpv6().WriteAddressWithScope(address);
					break;
			}
		}

		/// <summary>
		/// All three offsets are 0 because the IPv4 and IPv6 layouts overlay the same bytes.
		/// RecordSize takes the larger IPv6 size (28) so either form fits.
		/// </summary>
		internal static int Family=0; 
		internal static int Ipv4Offset=0; 
		internal static int Ipv6Offset=0; 
		internal static int RecordSize=SockAddrIn6.RecordSize; 
	}

	/// <summary>
	/// Internal class, do not use or modify.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
		internal sealed class ArpEntry:NativeStruct
	{
		/// <summary>
		/// Internal class, do not use or modify.
		/// </summary>
		protected override int Size
		{
			get{
				int __Ret=ArpEntry.RecordSize;
				return __Ret;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SockAddrInet ReadSockAddress() 
		{
			SockAddrInet retVal=new SockAddrInet(this.ReadStruct(ArpEntry.SockAddress,SockAddrInet.RecordSize));
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetAddress(System.Net.IPAddress address) 
		{
			// Passes through two views at offset 0: ArpEntry to SockAddrInet, then to the IPv4 or
			// IPv6 writer.
			this.ReadSockAddress().WriteAddressByFamily(address);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void ReadListNodeAt(int interfaceIndex) 
		{
			// Despite its name, this stores interfaceIndex as a 32-bit value at the InterfaceIndex
			// offset and reads nothing.
			this.WriteInt32(ArpEntry.InterfaceIndex,interfaceIndex);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal byte[] ReadPhysicalAddress() 
		{
			// Reads the length field first, then copies that many bytes starting at
			// PhysicalAddress.
			byte[] retVal=this.ReadBString(ArpEntry.PhysicalAddress,this.ReadPhysicalAddressLength());
			return retVal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int ReadPhysicalAddressLength() 
		{
			int retVal=this.ReadInt32(ArpEntry.PhysicalAddressLength);
			return retVal;
		}

		/// <summary>
		/// Layout: socket address 0 to 27, InterfaceIndex 28, PhysicalAddress 40 with 32 bytes
		/// reserved, PhysicalAddressLength 72, EntryType 76, State 80, Flags 82, RecordSize 86.
		/// </summary>
		internal static int SockAddress=0; 
		internal static int InterfaceIndex=SockAddress+SockAddrInet.RecordSize; 
		internal static int Padding=InterfaceIndex+4; 
		internal static int PhysicalAddress=Padding+8; 
		internal static int PhysicalAddressLength=PhysicalAddress+32; 
		internal static int EntryType=PhysicalAddressLength+4; 
		internal static int State=EntryType+4; 
		internal static int Flags=State+2; 
		internal static int RecordSize=Flags+4; 
	}

	/// <summary>
	/// Declares the IP Helper imports and the operations built on the record types above. Every
	/// method queries the OS afresh on each call and reports native failures as CSystemException.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class IpHelperNative
	{
		#region externs

		// IPHlpAPI

		[DllImport("IPHlpAPI.dll", EntryPoint = "GetNetworkParams", CharSet = CharSet.Auto)]
		internal extern static int GetNetworkParams(
			IntPtr FixedInfo,
			ref int pOutBufLen
			);
		
        [DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Auto)]
		internal extern static int GetAdaptersInfo(
			IntPtr pAdapterInfo,
			ref int pOutBufLen
			);

		/// <summary>
		/// Returns the native status as uint; AdapterAddresses casts it to int to compare it with
		/// ERROR_CODE values.
		/// </summary>
		[DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersAddresses", CharSet = CharSet.Auto)]
		internal extern static uint GetAdaptersAddresses(
			UInt32 Family, 
			UInt32 dwFlags, 
			IntPtr Reserved, 
			IntPtr AdapterAddresses, 
			ref UInt32 SizePointer
			);
		
        [DllImport("IPHlpAPI.dll", EntryPoint = "IpReleaseAddress", CharSet = CharSet.Auto)]
		internal extern static int IpReleaseAddress(
			IntPtr Adapter
			);

        [DllImport("IPHlpAPI.dll", EntryPoint = "GetPerAdapterInfo", CharSet = CharSet.Auto)]
		internal extern static int GetPerAdapterInfo(
			int AdapterIndex,
			IntPtr PhysicalAdapterInfo,
			ref int SizePointer
			);

        [DllImport("IPHlpAPI.dll", EntryPoint = "IpRenewAddress", CharSet = CharSet.Auto)]
		internal extern static int IpRenewAddress(
			IntPtr Adapter
			);

        /// <summary>
        /// DstIP and SrcIP take IPv4 addresses packed into 32-bit integers. PhyAddrLen goes in as
        /// the buffer size and comes back as the number of bytes written to pMacAddr.
        /// </summary>
        [DllImport("IPHlpAPI.dll", EntryPoint = "SendARP", CharSet = CharSet.Auto)]
		internal extern static int SendARP(
			Int32 DstIP,
			Int32 SrcIP, //optional
			Byte[] pMacAddr,
			ref Int32 PhyAddrLen
			);

        /// <summary>
        /// Both arguments are raw buffers: ResolveMacAddress passes the ArpEntry handle and either
        /// a source-address buffer or IntPtr.Zero.
        /// </summary>
        [DllImport("IPHlpAPI.dll", EntryPoint = "ResolveIpNetEntry2", CharSet = CharSet.Auto)]
		internal extern static int ResolveIpNetEntry2(
			IntPtr Interface,
			IntPtr IpAddress
			);

        [DllImport("IPHlpAPI.dll", EntryPoint = "GetInterfaceInfo", CharSet = CharSet.Auto)]
		internal extern static int GetInterfaceInfo(
			IntPtr pIfTable,
			ref int dwOutBufLen
			);
		#endregion

		/// <summary>
		/// Initiates the aquisition (DHCP) or release of an adapter.
		/// </summary>
		/// <param name="adapter">The name (or partial name) of the adapter (NIC) to release or renew.</param>
		/// <param name="release">Whether to release (<c>true</c>) or renew (<c>false</c>) the given nework adapter (NIC).</param>
		internal static void ReleaseOrRenewAdapter(string adapter, bool release)
		{
			// Builds a fresh snapshot of interfaces; a failing native query throws here before any
			// matching is done.
			InterfaceList info = new InterfaceList();
			// Both sides are upper-cased, so the match ignores case. An empty name matches the
			// first entry (IndexOf("") is 0), and a null name throws a NullReferenceException
			// here.
			adapter = adapter.ToUpper();

			for (int i=0; i < info.GetEntryCount();i++)
			{
				IpAddressEntry entry=info.GetEntries()[i];
				// IndexOf must return 0 or more, so a name that matches at the very first
				// character is taken as a match.
				if (entry.ReadIpAddressString().ToUpper().IndexOf(adapter)>=0)
				{
					// Only the first matching entry is acted on; later matches are ignored because
					// the method returns right after.
					int ret=0;
					//found it. release or renew it.
					if (release)
					ret=IpHelperNative.IpReleaseAddress((IntPtr)info.GetEntries()[i]);
					else 
					ret=IpHelperNative.IpRenewAddress((IntPtr)info.GetEntries()[i]);
					if (ret!=0)
					{
						throw new CSystemException(ret);
					}
					return;
				}
			}
			// Reached when no entry's name contains the given text, including when the list is
			// empty.
			throw new Exception("Could not find an adapter matching the given name.");
		}

		/// <summary>
		/// Returns the MAC address for a given address.
		/// </summary>
		/// <param name="address">The address of a host on the local network segment.</param>
		/// <param name="srcaddress">(Optional) The address of this machine to use during ARP resolution (DstAddress is the remote).</param>
		/// <returns>A MAC address string, similar to 00-50-56-F4-00-99.</returns>
		/// <remarks><para>You can only get a MAC address for host on the same network segment.  Host may be an IP address or a hostname.</para>
		///          <para>If you specify the SrcAddress on a machine with multiple NICs, then you can determine the MAC for a given NIC.</para>
		/// </remarks>
		internal static string ResolveMacAddress(string address, string srcaddress)
		{
			IPAddress dstIp;
			IPAddress srcIp;
			// A literal IP address is used as given; anything else is looked up through DNS below,
			// and the first address returned wins.
			if (!IPAddress.TryParse(address, out dstIp))
				dstIp = null;
			// A null, empty or unparseable source address is treated as absent rather than as an
			// error.
			if (srcaddress == null || (srcaddress.Length == 0) || !IPAddress.TryParse(srcaddress, out srcIp))
				srcIp = null;
			if (dstIp==null)
			{
				IPHostEntry entry = Dns.Resolve(address);
				if (entry.AddressList.Length == 0)
					throw new Exception("Cannot resolve IP address \"" + address + "\".");
				dstIp=entry.AddressList[0];
			}
			// A 32-byte buffer matches the 32-byte PhysicalAddress field of ArpEntry. lenAddr is
			// both the buffer size passed in and the result length.
			int MAX_MAC_ADDR = 32;
			byte[] macAddr = new byte[MAX_MAC_ADDR];
			int lenAddr = MAX_MAC_ADDR;
			int ret;
            // Uses only the major version (above 5) to pick ResolveIpNetEntry2; older systems fall
            // back to the IPv4-only SendARP.
            if (Environment.OSVersion.Version.Major>5)
            {
                ArpEntry args=new ArpEntry();
                ArrayList nics = new ArrayList();
                // Adapters are listed with forceWin2k false, so on this branch they come from
                // GetAdaptersAddresses.
                IpHelperNative.FillAdapterList(nics, false);

                foreach (nsoftware.Sys.Internal.Public.AdapterInfo nic in nics)
                {
                    // Without a source address, the first adapter in the list is taken. With one,
                    // the adapter's IPv4 or IPv6 address string must equal it exactly.
                    if (srcIp != null)
                    {
                        if (srcIp.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (!nic.IpAddress.Equals(srcIp.ToString()))
                                continue;
                        }
                        else
                        {
                            if (!nic.IpV6Address.Equals(srcIp.ToString()))
                                continue;
                        }
                    }
                    // The index is narrowed to short and then widened back to int when stored. The
                    // break keeps the first matching adapter; if none matches, no index is
                    // written.
                    args.ReadListNodeAt((short)nic.Index);
                    break;       
                }
                // The destination address is written into the ArpEntry socket address, with its
                // family chosen from dstIp.
                args.SetAddress(dstIp);

                IntPtr pSrcIp = IntPtr.Zero;
                if (srcIp!=null)
                    pSrcIp=NativeStruct.AllocIPAddress(srcIp);
                ret=IpHelperNative.ResolveIpNetEntry2(args.Handle,pSrcIp);
                // The native source-address buffer is freed right after the call, whatever the
                // result, so it never outlives ResolveIpNetEntry2.
                if (pSrcIp!=IntPtr.Zero)
                    Marshal.FreeHGlobal(pSrcIp);
                if (ret==0)
                {
                    // On success, the length comes from the entry's own field and that many bytes
                    // are copied into the 32-byte buffer.
                    lenAddr = args.ReadPhysicalAddressLength();
                    Array.Copy(args.ReadPhysicalAddress(),macAddr,lenAddr);
                }
            }
            else
            {
			    if (dstIp.AddressFamily != AddressFamily.InterNetwork)
                    throw new Exception("IPv6 MAC address resolution is only supported in Windows 6 (Vista) and higher.");
			    // IPAddress.Address is a long holding the IPv4 bytes in network order; the cast to
			    // int keeps the 32 bits SendARP expects.
			    int numDst=(int)dstIp.Address;
			    int numSrc=0;
			    if (srcIp!=null)numSrc=(int)srcIp.Address;

			    ret= IpHelperNative.SendARP(numDst,numSrc,macAddr,ref lenAddr);
            }
			// A nonzero status from either branch is thrown; on success, lenAddr is the number of
			// valid bytes in macAddr.
			if (ret!=0)
				throw new CSystemException(ret);
			StringBuilder sb = new StringBuilder();

			if (lenAddr>0)
			{
				// Each byte becomes two upper-case hex digits, padded with a leading 0 below 16,
				// and bytes are joined by "-". For example, bytes 0x00, 0x50 and 0x0A give
				// "00-50-0A". A zero length gives an empty string.
				sb.Append(String.Format("{0}{1:X}",  (macAddr[0]<16?"0":""), macAddr[0]));
                for (int i=1; i< lenAddr; i++)
                    sb.Append(String.Format("-{0}{1:X}", (macAddr[i]<16?"0":""), macAddr[i]));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Retrieves the first DNS server address of the local computer. 
		/// </summary>
		internal static string GetPrimaryDnsServer()
		{
			NetworkParamsBlock nwp = new NetworkParamsBlock();
			string hostName;
			// Prefers the pointer-linked first server list, then the inline alternate entry, and
			// returns null when both are absent. Each check re-reads the field and builds a new
			// wrapper.
			if (nwp.ReadFirstDnsServer()!=null)
				hostName=nwp.ReadFirstDnsServer().GetFirstName().ReadIpAddressString();
			else
			{
				if (nwp.ReadAltDnsServer()!=null)
					hostName=nwp.ReadAltDnsServer().GetFirstName().ReadIpAddressString();
				else
					hostName = null;
			}
			return hostName;
		}


		internal static nsoftware.Sys.Internal.Public.NetworkParameters GetNetworkParameters()
		{
			NetworkParamsBlock nwp=new NetworkParamsBlock();
			NetworkParameters ret = new NetworkParameters();

			ret.hostName=nwp.ReadHostName();
			ret.domainName=nwp.ReadDomainName();
			ret.nodeType=nwp.ReadNodeType();


			// The first server found becomes dnsServer, and nwIP is moved to whatever follows it
			// so the rest can be joined into otherDNSServers.
			ListNode nwIP=nwp.ReadFirstDnsServer();
			if (nwIP!=null)
			{
				ret.dnsServer=nwIP.GetFirstName().ReadIpAddressString();
				// When the first list exists, the whole alternate entry becomes the remainder and
				// is joined with its first name included.
				nwIP=nwp.ReadAltDnsServer();
			}
			else
			{
				nwIP=nwp.ReadAltDnsServer();
				if (nwIP!=null)
				{
					ret.dnsServer=nwIP.GetFirstName().ReadIpAddressString();
					// When only the alternate entry exists, its first name is already used as
					// dnsServer, so the remainder starts at its next node.
					nwIP=nwIP.GetNext();
				}
			}
			// With no servers at all, nwIP is null, otherDNSServers becomes "" and dnsServer is
			// left unset.
			ret.otherDNSServers=IpHelperNative.GetDnsServerList(nwIP);

			ret.scopeId=nwp.ReadScopeId();
			ret.routingEnabled=nwp.ReadRoutingEnabled();
			ret.proxyEnabled=nwp.ReadProxyEnabled();
			ret.dnsEnabled=nwp.ReadDnsEnabled();

			return ret;
		}

		/// <summary>
		/// Retrieves all IP addresses in the system (IP helper).
		/// </summary>
		/// <param name="forceWin2k">(overrides OS detection)</param>
		internal static void FillAdapterList(IList ips, bool forceWin2k)
		{
			// Major version 4 or lower, or forceWin2k, selects the CertificateRecord path; any
			// other system uses GetAdaptersAddresses.
			if (!(Environment.OSVersion.Version.Major <= 4 || forceWin2k))
			{
				AdapterAddresses adapters = new AdapterAddresses();

				// The list is cleared only after the native query has succeeded, so a throwing
				// constructor leaves the caller's list untouched.
				ips.Clear();

				for (AdapterAddresses adapter = adapters; adapter != null; adapter = adapter.ReadNextEntry())
				{
					ips.Add(AdapterListFactory.Create(adapter));
				}
			}
			else
			{
				CertificateRecord adapters = new CertificateRecord();

				ips.Clear();

				for (CertificateRecord adapter = adapters; adapter != null; adapter = adapter.GetNext())
				{
					ips.Add(AdapterListFactory.Create(adapter));
				}
			}
		}

		///	<summary>
		///	 Returns a string list of servers retrieved from the given ListNode link list
		///</summary>
		///	<param name="list">ListNode network link list</param>
		///	<returns>space separated list of IPs in string format</returns>
		internal static string GetDnsServerList(ListNode list)
		{
			// Always includes the first node's name, unlike JoinDnsServers called with inclusive
			// false.
			string retVal = IpHelperNative.JoinDnsServers(list, true);
			return retVal;
		}

		
		///	<summary>
		///	 Returns a string list of servers retrieved from the given ListNode link list
		///	 with optional parameter whether to include the first selection
		///</summary>
		///	<param name="list">ListNode network link list</param>
		///	<returns>space separated list of IPs in string format</returns>
		internal static string JoinDnsServers(ListNode list, bool inclusive)
		{
			string retVal;
			// A null list or a zero handle gives an empty string rather than null.
			if (list == null || (list.Handle == IntPtr.Zero))
			{
				retVal = "";
			}
			else
			{

				StringBuilder otherDNSServers = new StringBuilder();
				if (inclusive && (list.GetFirstName() != null))
				{
					otherDNSServers.Append(list.GetFirstName().ReadIpAddressString());
				}
				// The walk stops at the end of the chain or when a node links to itself. For nodes
				// A, B and C, inclusive mode gives "A B C" and exclusive mode gives "B C".
				while (list.GetNext() != null && (list.GetNext().Handle != list.Handle))
				{
					list = list.GetNext();
					if (list.GetFirstName() != null)
					{
						// A space is added only when something is already there, so skipping the
						// first name or a null name never produces a leading space.
						if (otherDNSServers.Length > 0)
						{
							otherDNSServers.Append(" ");
						}
						otherDNSServers.Append(list.GetFirstName().ReadIpAddressString());
					}
				}
				retVal = otherDNSServers.ToString();
			}
			return retVal;
		}
	}
}
