using System;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// RASENTRY up to dwVpnStrategy: the phone-book entry that RasGetEntryProperties reads and
	/// RasSetEntryProperties writes.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class RASENTRY : RasBase
	{
		internal static int posSize = 0;
		internal static int posOptions = 4;
		internal static int posCountryCode = 12;
		internal static int posLocalPhoneNumber = 16 + RAS_MaxAreaCode + TERM;
		internal static int posIpAddress = posLocalPhoneNumber + RAS_MaxPhoneNumber + TERM + 4;
		internal static int posDnsAddress = posIpAddress + 4;
		internal static int posWinsAddress = posIpAddress + 12;
		internal static int posDeviceType = posIpAddress + 32 + 3 * RAS_MaxPath;
		internal static int posDeviceName = posDeviceType + RAS_MaxDeviceType + TERM;
		internal static int posChannels = posDeviceName + RAS_MaxDeviceName + TERM + RAS_MaxPadType + TERM + RAS_MaxX25Address + TERM + RAS_MaxFacilities + TERM + RAS_MaxUserData + TERM;
		internal static int posType = posChannels + 40;
		internal static int posVpnStrategy = posType + 28 + RAS_MaxPath;
		internal static int structSize = posVpnStrategy + 4;

		protected override int posStructSize { get { return posSize; } }
		protected override int Size { get { return structSize; } }

		internal int dwfOptions { get { return ReadInt32(posOptions); } set { WriteInt32(posOptions, value); } }
		internal int dwCountryCode { get { return ReadInt32(posCountryCode); } set { WriteInt32(posCountryCode, value); } }
		internal string szAreaCode { get { return ReadCString(16, RAS_MaxAreaCode); } set { WriteCString(16, value, RAS_MaxAreaCode); } }
		internal string szLocalPhoneNumber { get { return ReadCString(posLocalPhoneNumber, RAS_MaxPhoneNumber); } set { WriteCString(posLocalPhoneNumber, value, RAS_MaxPhoneNumber); } }
		internal RASIPADDR ipaddr { get { return ReadAddress(posIpAddress); } set { WriteAddress(posIpAddress, value); } }
		internal RASIPADDR ipaddrDns { get { return ReadAddress(posDnsAddress); } set { WriteAddress(posDnsAddress, value); } }
		internal RASIPADDR ipaddrWins { get { return ReadAddress(posWinsAddress); } set { WriteAddress(posWinsAddress, value); } }
		internal int dwfNetProtocols { get { return ReadInt32(posIpAddress + 24); } set { WriteInt32(posIpAddress + 24, value); } }
		internal int dwFramingProtocol { get { return ReadInt32(posIpAddress + 28); } set { WriteInt32(posIpAddress + 28, value); } }
		internal string szDeviceType { get { return ReadCString(posDeviceType, RAS_MaxDeviceType); } set { WriteCString(posDeviceType, value, RAS_MaxDeviceType); } }
		internal string szDeviceName { get { return ReadCString(posDeviceName, RAS_MaxDeviceName); } set { WriteCString(posDeviceName, value, RAS_MaxDeviceName); } }
		internal int dwType { get { return ReadInt32(posType); } set { WriteInt32(posType, value); } }
		internal int dwVpnStrategy { get { return ReadInt32(posVpnStrategy); } set { WriteInt32(posVpnStrategy, value); } }

		private RASIPADDR ReadAddress(int offset)
		{
			RASIPADDR address = new RASIPADDR();
			address.Octet1 = ReadByte(offset);
			address.Octet2 = ReadByte(offset + 1);
			address.Octet3 = ReadByte(offset + 2);
			address.Octet4 = ReadByte(offset + 3);
			return address;
		}

		private void WriteAddress(int offset, RASIPADDR address)
		{
			WriteByte(offset, address.Octet1);
			WriteByte(offset + 1, address.Octet2);
			WriteByte(offset + 2, address.Octet3);
			WriteByte(offset + 3, address.Octet4);
		}
	}

	/// <summary>
	/// RASDIALPARAMS: what RasDial dials with.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class RASDIALPARAMS : RasBase
	{
		internal static int posEntryName = 4;
		internal static int posPhoneNumber = posEntryName + RAS_MaxEntryName + TERM;
		internal static int posCallbackNumber = posPhoneNumber + RAS_MaxPhoneNumber + TERM;
		internal static int posUserName = posCallbackNumber + RAS_MaxCallbackNumber + TERM;
		internal static int posPassword = posUserName + UNLEN + TERM;
		internal static int posDomain = posPassword + PWLEN + TERM;
		internal static int structSize = posDomain + DNLEN + TERM;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal string szEntryName { get { return ReadCString(posEntryName, RAS_MaxEntryName); } set { WriteCString(posEntryName, value, RAS_MaxEntryName); } }
		internal string szPhoneNumber { get { return ReadCString(posPhoneNumber, RAS_MaxPhoneNumber); } set { WriteCString(posPhoneNumber, value, RAS_MaxPhoneNumber); } }
		internal string szCallbackNumber { get { return ReadCString(posCallbackNumber, RAS_MaxCallbackNumber); } set { WriteCString(posCallbackNumber, value, RAS_MaxCallbackNumber); } }
		internal string szUserName { get { return ReadCString(posUserName, UNLEN); } set { WriteCString(posUserName, value, UNLEN); } }
		internal string szPassword { get { return ReadCString(posPassword, PWLEN); } set { WriteCString(posPassword, value, PWLEN); } }
		internal string szDomain { get { return ReadCString(posDomain, DNLEN); } set { WriteCString(posDomain, value, DNLEN); } }
	}

	/// <summary>
	/// RASCREDENTIALS: which of user name (1), password (2) and domain (4) dwMask asks for or
	/// holds, and the three values.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class RASCREDENTIALS : RasBase
	{
		internal static int posMask = 4;
		internal static int posUserName = 8;
		internal static int posPassword = posUserName + UNLEN + TERM;
		internal static int posDomain = posPassword + PWLEN + TERM;
		internal static int structSize = posDomain + DNLEN + TERM;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal int dwMask { get { return ReadInt32(posMask); } set { WriteInt32(posMask, value); } }
		internal string szUserName { get { return ReadCString(posUserName, UNLEN); } set { WriteCString(posUserName, value, UNLEN); } }
		internal string szPassword { get { return ReadCString(posPassword, PWLEN); } set { WriteCString(posPassword, value, PWLEN); } }
		internal string szDomain { get { return ReadCString(posDomain, DNLEN); } set { WriteCString(posDomain, value, DNLEN); } }
	}

	/// <summary>
	/// RASCONNSTATUS: the state of a connection, its error and its device.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RASCONNSTATUS : RasBase
	{
		internal static int posState = 4;
		internal static int posError = 8;
		internal static int posDeviceType = 12;
		internal static int posDeviceName = posDeviceType + RAS_MaxDeviceType + TERM;
		internal static int structSize = posDeviceName + RAS_MaxDeviceName + TERM;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal RASCONNSTATE rasconnstate { get { return (RASCONNSTATE)ReadInt32(posState); } }
		internal int dwError { get { return ReadInt32(posError); } }
		internal string szDeviceType { get { return ReadCString(posDeviceType, RAS_MaxDeviceType); } }
		internal string szDeviceName { get { return ReadCString(posDeviceName, RAS_MaxDeviceName); } }
	}

	/// <summary>
	/// RASCONN: one active connection as RasEnumConnections lists it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RASCONN : RasBase
	{
		internal static int posConnection = PTR_SIZE;
		internal static int posEntryName = posConnection + PTR_SIZE;
		internal static int posDeviceType = posEntryName + RAS_MaxEntryName + TERM;
		internal static int posDeviceName = posDeviceType + RAS_MaxDeviceType + TERM;
		internal static int structSize = (posDeviceName + RAS_MaxDeviceName + TERM + PTR_SIZE - 1) / PTR_SIZE * PTR_SIZE;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal IntPtr hrasConn { get { return ReadIntPtr(posConnection); } }
		internal string szEntryName { get { return ReadCString(posEntryName, RAS_MaxEntryName); } }
		internal string szDeviceType { get { return ReadCString(posDeviceType, RAS_MaxDeviceType); } }
		internal string szDeviceName { get { return ReadCString(posDeviceName, RAS_MaxDeviceName); } }
	}

	/// <summary>
	/// RASENTRYNAME: one phone-book entry as RasEnumEntries lists it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RASENTRYNAME : RasBase
	{
		internal static int posEntryName = 4;
		internal static int structSize = posEntryName + RAS_MaxEntryName + TERM;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal string szEntryName { get { return ReadCString(posEntryName, RAS_MaxEntryName); } }
	}

	/// <summary>
	/// RASAUTODIALENTRY: the entry that AutoDial uses for an address.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RASAUTODIALENTRY : RasBase
	{
		internal static int posEntry = 12;
		internal static int structSize = posEntry + RAS_MaxEntryName + TERM;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal string szEntry { get { return ReadCString(posEntry, RAS_MaxEntryName); } }
	}

	/// <summary>
	/// RASDEVINFO: one dialing device as RasEnumDevices lists it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RASDEVINFO : RasBase
	{
		internal static int posDeviceType = 4;
		internal static int posDeviceName = posDeviceType + RAS_MaxDeviceType + TERM;
		internal static int structSize = posDeviceName + RAS_MaxDeviceName + TERM;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal string szDeviceType { get { return ReadCString(posDeviceType, RAS_MaxDeviceType); } }
		internal string szDeviceName { get { return ReadCString(posDeviceName, RAS_MaxDeviceName); } }
	}

	/// <summary>
	/// RASDIALEXTENSIONS: the dialing options (dwfOptions) and the parent window of RasDial.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RASDIALEXTENSIONS : RasBase
	{
		internal static int posOptions = 4;
		internal static int posParent = 8;
		internal static int structSize = posParent + 2 * PTR_SIZE;

		protected override int posStructSize { get { return 0; } }
		protected override int Size { get { return structSize; } }

		internal int dwfOptions { get { return ReadInt32(posOptions); } set { WriteInt32(posOptions, value); } }
		internal IntPtr hwndParent { get { return ReadIntPtr(posParent); } set { WriteIntPtr(posParent, value); } }
	}
}
