using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

// additional structs used by the RAS API
namespace nsoftware.Sys.Internal.Public
{
	////////////////////////////////////////////////////////////////////
	// Constants
	////////////////////////////////////////////////////////////////////
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum EncryptionTypes : int {
		ET_None = 0,			// no encryption is required
		ET_Require = 1,			// encrypted passwords and data encryption required
		ET_RequireMax = 2,		// maximum strength encryption required
		/// <summary>
		/// The value passed to native code is the integer. ET_Optional is 3 and follows
		/// ET_RequireMax in that order.
		/// </summary>
		ET_Optional = 3
	};                
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum EntryFramingProtocols : int {
		/// <summary>
		/// Framing protocol values are distinct bits, so they can be combined with a bitwise OR.
		/// </summary>
		RASFP_Ppp    = 0x00000001,  // Point-to-point framing protocol
		RASFP_Slip   = 0x00000002,  // Serial Line Internet framing protocol
		RASFP_Ras    = 0x00000004   // AsyMac / ReAct! "Remote Access Service" FP
	};
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum EntryOptions : int {
		/// <summary>
		/// These are bit flags meant to be combined with OR. Each value must stay a single distinct
		/// bit or combined masks will overlap.
		/// </summary>
		RASEO_UseCountryAndAreaCodes = 0x00000001,  // country and area codes used
		RASEO_SpecificIpAddr         = 0x00000002,  // use a specific IP address
		RASEO_SpecificNameServers    = 0x00000004,  // use specific name servers
		RASEO_IpHeaderCompression    = 0x00000008,  // IP TCP header compression
		RASEO_RemoteDefaultGateway   = 0x00000010,  // use remote net as default GW
		RASEO_DisableLcpExtensions   = 0x00000020,  // disable use of LCP extensions
		RASEO_TerminalBeforeDial     = 0x00000040,  // show term before dial
		RASEO_TerminalAfterDial      = 0x00000080,  // show term after dial
		RASEO_ModemLights            = 0x00000100,  // display modem lights
		RASEO_SwCompression          = 0x00000200,  // SW compression
		RASEO_RequireEncryptedPw     = 0x00000400,  // encrypted login required
		RASEO_RequireMsEncryptedPw   = 0x00000800,  // encrypted MS login req
		RASEO_RequireDataEncryption  =	0x00001000,  // data encryption required
		RASEO_NetworkLogon           = 0x00002000,  // NetBEUI Net login
		RASEO_UseLogonCredentials    = 0x00004000,  // use current network logon
		RASEO_PromoteAlternates		 = 0x00008000,	// promote alt numbers on
		RASEO_SecureLocalFiles		 = 0x00010000  // Require Secure *.RAS file
	};
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum EntryProtocols : int {
		RASNP_NetBEUI                = 0x00000001,  // NetBEUI protocol installed
		RASNP_Ipx                    = 0x00000002,  // IPX/SPX/NWLINK protocol
		RASNP_Ip                     = 0x00000004   // IP/PPP/TCP/IP installed
	};

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum EntryTypes : int {
		/// <summary>
		/// Entry types are plain values from 1 to 4, not bit flags, so they must not be OR-ed
		/// together.
		/// </summary>
		RASET_Phone    = 0x00000001,  // Analog phone line.
		RASET_Vpn      = 0x00000002,  // Virtual Private Network.
		RASET_Direct   = 0x00000003,  // Direct PC to PC connection.
		RASET_Internet = 0x00000004   // Internet.
	};

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct MY_RASDIALDLG
	{
		public int dwSize;
		/// <summary>
		/// The owner window handle is declared as a 32-bit int, so this layout only matches a
		/// 32-bit handle.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)]
		public int hwndOwnder;
		[MarshalAs(UnmanagedType.U4)]
		public int dwFlags; 
		[MarshalAs(UnmanagedType.U4)]
		public int xDlg; 
		[MarshalAs(UnmanagedType.U4)]
		public int yDlg; 
		[MarshalAs(UnmanagedType.U4)]
		public int dwSubEntry; 
		[MarshalAs(UnmanagedType.U4)]
		public int dwError;
		/// <summary>
		/// These reserved pointer fields must remain in the layout so the struct size still matches
		/// what native code expects.
		/// </summary>
		public IntPtr reserved1;
		public IntPtr reserved2;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum NodeTypes : int {
		/// <summary>
		/// The node type values 1, 2, 4 and 8 are distinct bits.
		/// </summary>
		BROADCAST_NODETYPE = 1,        
		PEER_TO_PEER_NODETYPE = 2,     
		MIXED_NODETYPE = 4,            
		HYBRID_NODETYPE = 8  
	};    
}
