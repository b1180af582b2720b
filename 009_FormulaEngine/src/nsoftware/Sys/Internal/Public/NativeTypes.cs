using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// EditorBrowsable(Never) only hides the type from editor completion; it changes neither access
	/// nor marshalling.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RASCONNSTATE
	{
		RASCS_OpenPort,

		RASCS_PortOpened,

		RASCS_ConnectDevice,

		RASCS_DeviceConnected,

		RASCS_AllDevicesConnected,

		RASCS_Authenticate,

		RASCS_AuthNotify,

		RASCS_AuthRetry,

		RASCS_AuthCallback,

		RASCS_AuthChangePassword,

		RASCS_AuthProject,

		RASCS_AuthLinkSpeed,

		RASCS_AuthAck,

		RASCS_ReAuthenticate,

		RASCS_Authenticated,

		RASCS_PrepareForCallback,

		RASCS_WaitForModemReset,

		RASCS_WaitForCallback,

		RASCS_Projected,

		RASCS_StartAuthentication,

		RASCS_CallbackComplete,

		RASCS_LogonNetwork,

		RASCS_SubEntryConnected,

		RASCS_SubEntryDisconnected,

		RASCS_Interactive = 4096,

		/// <summary>
		/// Takes 4097 by counting on from RASCS_Interactive. RASCS_PasswordExpired ends at 4099 and
		/// RASCS_Disconnected at 8193, so inserting a member shifts every later value.
		/// </summary>
		RASCS_RetryAuthentication,

		RASCS_CallbackSetByCaller,

		RASCS_PasswordExpired,

		RASCS_Connected = 8192,

		RASCS_Disconnected,

		/// <summary>
		/// RASCS_PAUSED repeats the value of RASCS_Interactive (4096) and RASCS_DONE that of
		/// RASCS_Connected (8192), so both mark where a range starts. 0 to 23 are steps in
		/// progress, 4096 to 4099 are paused states, and 8192 or 8193 end the dial.
		/// </summary>
		RASCS_PAUSED = 4096,

		RASCS_DONE = 8192
	}
	/// <summary>
	/// Bit flags marking which credential fields hold values; user name and password together give
	/// 3.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RASCREDMASK
	{
		RASCM_UserName = 1,

		RASCM_Password = 2,

		RASCM_Domain = 4
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RASIPADDR
	{
		public byte Octet1;

		public byte Octet2;

		public byte Octet3;

		public byte Octet4;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RASNOTIFICATION
	{
		RASCN_Connection = 1,

		RASCN_Disconnection,

		RASCN_BandwidthAdded = 4,

		RASCN_BandwidthRemoved = 8,

		/// <summary>
		/// 0xF is 1 | 2 | 4 | 8, so RASCN_All selects every notification above. RASCN_Disconnection
		/// takes 2 by counting on from 1.
		/// </summary>
		RASCN_All = 0xF
	}
	/// <summary>
	/// Bit flags: each member is a distinct power of two and they combine with |. For example,
	/// RDEOPT_PausedStates | RDEOPT_NoUser gives 0x202.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RDEOptions
	{
		RDEOPT_UsePrefixSuffix = 1,

		RDEOPT_PausedStates = 2,

		RDEOPT_IgnoreModemSpeaker = 4,

		RDEOPT_SetModemSpeaker = 8,

		RDEOPT_IgnoreSoftwareCompression = 0x10,

		RDEOPT_SetSoftwareCompression = 0x20,

		RDEOPT_DisableConnectedUI = 0x40,

		RDEOPT_DisableReconnectUI = 0x80,

		RDEOPT_DisableReconnect = 0x100,

		RDEOPT_NoUser = 0x200,

		RDEOPT_PauseOnScript = 0x400,

		RDEOPT_Router = 0x800,

		RDEOPT_CustomDial = 0x1000,

		RDEOPT_UseCustomScripting = 0x2000
	}
	/// <summary>
	/// bitlen is the modulus size in bits, so 2048 means a 256-byte modulus. pubexp holds the
	/// public exponent as a plain integer, such as 65537.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RSAPUBKEY
	{
		public int magic;

		public int bitlen;

		public int pubexp;
	}
	/// <summary>
	/// A delegate handed to native dialing code as a callback must stay referenced from managed
	/// code until the dial ends. Otherwise the collector can free it while native code still calls
	/// it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal delegate void RasDialFunc(int unMsg, int rasconnstate, int dwError);
	/// <summary>
	/// dwSize must hold the size of this structure before it goes to native code. That is fifteen
	/// four-byte fields, so 60.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RasStats
	{
		public int dwSize;

		public int dwBytesXmited;

		public int dwBytesRcved;

		public int dwFramesXmited;

		public int dwFramesRcved;

		public int dwCrcErr;

		public int dwTimeoutErr;

		public int dwAlignmentErr;

		public int dwHardwareOverrunErr;

		public int dwFramingErr;

		public int dwBufferOverrunErr;

		public int dwCompressionRatioIn;

		public int dwCompressionRatioOut;

		public int dwBps;

		public int dwConnectDuration;
	}
	/// <summary>
	/// The private fields satisfy modulus = prime1 * prime2, exponent1 = privateExponent mod
	/// (prime1 - 1), exponent2 = privateExponent mod (prime2 - 1), and coefficient = the inverse of
	/// prime2 mod prime1.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RsaKey
	{
		public uint publicExponent;

		public byte[] modulus;

		public byte[] prime1;

		public byte[] prime2;

		public byte[] exponent1;

		public byte[] exponent2;

		public byte[] coefficient;

		public byte[] privateExponent;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SCHANNEL_ALERT_TOKEN
	{
		public uint dwTokenType;

		public uint dwAlertType;

		public uint dwAlertNumber;
	}
	/// <summary>
	/// The offsets count bytes from the start of this structure, and each length gives how many
	/// bytes lie at its offset.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SEC_CHANNEL_BINDINGS
	{
		public uint dwInitiatorAddrType;

		public uint cbInitiatorLength;

		public uint dwInitiatorOffset;

		public uint dwAcceptorAddrType;

		public uint cbAcceptorLength;

		public uint dwAcceptorOffset;

		public uint cbApplicationDataLength;

		public uint dwApplicationDataOffset;
	}
	/// <summary>
	/// wMonth runs from 1 to 12 and wDayOfWeek from 0 to 6, starting at Sunday.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SYSTEMTIME
	{
		public short wYear;

		public short wMonth;

		public short wDayOfWeek;

		public short wDay;

		public short wHour;

		public short wMinute;

		public short wSecond;

		public short wMilliseconds;
	}
	/// <summary>
	/// cbBuffer is the byte count at pvBuffer; BufferType tells the security package what those
	/// bytes hold.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecBuffer
	{
		public int cbBuffer;

		public uint BufferType;

		public unsafe byte* pvBuffer;
	}
	/// <summary>
	/// cBuffers gives how many SecBuffer entries pBuffers points to.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecBufferDesc
	{
		public uint ulVersion;

		public uint cBuffers;

		public unsafe SecBuffer* pBuffers;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_Bindings
	{
		public uint BindingsLength;

		public unsafe SEC_CHANNEL_BINDINGS* Bindings;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_ConnectionInfo
	{
		public uint dwProtocol;

		public ushort aiCipher;

		public uint dwCipherStrength;

		public ushort aiHash;

		public uint dwHashStrength;

		public ushort aiExch;

		public uint dwExchStrength;
	}
	/// <summary>
	/// A message of n bytes, with n at most cbMaximumMessage, needs cbHeader + n + cbTrailer bytes
	/// once sealed. With a header of 5, a trailer of 36 and 100 bytes of data, that is 141.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_StreamSizes
	{
		public int cbHeader;

		public int cbTrailer;

		public int cbMaximumMessage;

		public int cBuffers;

		public int cbBlockSize;
	}
	/// <summary>
	/// Address holds the IPv4 address in network byte order and RoundTripTime is in milliseconds.
	/// DataSize bytes of echoed data sit at Data.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct icmp_echo_reply
	{
		public int Address;

		public int Status;

		public int RoundTripTime;

		public short DataSize;

		public short Reserved;

		public IntPtr Data;

		public ip_option_information Options;
	}
	/// <summary>
	/// OptionsSize is the byte count at OptionsData.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ip_option_information
	{
		public byte Ttl;

		public byte Tos;

		public byte Flags;

		public byte OptionsSize;

		public IntPtr OptionsData;
	}
	/// <summary>
	/// The string fields carry no MarshalAs, so inside a structure they marshal as ANSI string
	/// pointers. port is in network byte order, so port 80 reads as 20480 on a little-endian
	/// machine.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct servent
	{
		public string name;

		public int aliases;

		public short port;

		public string protocol;
	}
}
