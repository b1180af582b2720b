/*
 * Wraps the Windows ICMP echo functions, binding each one twice: once to the icmp library for
 * Win32NT and once to iphlpapi for WinCE. One managed method per function checks
 * Environment.OSVersion.Platform on every call and forwards to the matching binding. Any other
 * platform gets a SystemException that names that platform. The handle from IcmpCreateFile is the
 * kind of value IcmpSendEcho and IcmpCloseHandle take. The file also holds a Socket.Connect helper
 * gated on two integers and ProbeContext, a holder pairing a ChainedStream with an index.
 */
namespace nsoftware.Sys.Internal.Public {
  using System;
  using System.ComponentModel;
  using System.Net;
  using System.Net.Sockets;
  using System.Runtime.InteropServices;

  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class CICMPDLL {

    private const string ICMPDLL_NT = "icmp";
    private const string IPHLPAPI_CE = "iphlpapi";
    
    /// <summary>
    /// P/Invoke resolves a library when the import is first called, so declaring both bindings is
    /// harmless: only the branch actually taken loads its library.
    /// </summary>
    [DllImport(ICMPDLL_NT, EntryPoint="IcmpCreateFile")]
    public static extern IntPtr IcmpCreateFileNT();  

    [DllImport(IPHLPAPI_CE, EntryPoint="IcmpCreateFile")]
    public static extern IntPtr IcmpCreateFileCE();  
	  
    [DllImport(ICMPDLL_NT, EntryPoint="IcmpCloseHandle")]
    public static extern bool IcmpCloseHandleNT(IntPtr handle);  

    [DllImport(IPHLPAPI_CE, EntryPoint="IcmpCloseHandle")]
    public static extern bool IcmpCloseHandleCE(IntPtr handle);  

    [DllImport(ICMPDLL_NT, EntryPoint="IcmpSendEcho")]
    public static extern int IcmpSendEchoNT(IntPtr handle, 
                                            int destAddress, 
                                            byte[] requestData, 
                                            short requestSize, 
                                            ref ip_option_information options, 
                                            IntPtr replyBuffer, 
                                            int replySize, 
                                            int timeout);

    [DllImport(IPHLPAPI_CE, EntryPoint="IcmpSendEcho")]
    public static extern int IcmpSendEchoCE(IntPtr handle, 
                                            int destAddress, 
                                            byte[] requestData, 
                                            short requestSize, 
                                            ref ip_option_information options, 
                                            IntPtr replyBuffer, 
                                            int replySize, 
                                            int timeout);

	  /// <summary>
	  /// The platform check runs on every call rather than once, so each call follows
	  /// Environment.OSVersion at that moment.
	  /// </summary>
	  public static IntPtr IcmpCreateFile()
	  {

		  switch (System.Environment.OSVersion.Platform)
		  {
			  case PlatformID.Win32NT:
				  return IcmpCreateFileNT(); 

			  case PlatformID.WinCE:
				  return IcmpCreateFileCE(); 

			  // Platforms such as Unix land here and throw instead of calling into a library that
			  // the platform lacks.
			  default:
						throw new SystemException(
							String.Format("IcmpCreateFile not supported on current operating system ({0}).",
							System.Environment.OSVersion.Platform.ToString()));
		  }
	  }

	  public static bool IcmpCloseHandle(IntPtr handle)
	  {

		  switch (System.Environment.OSVersion.Platform)
		  {
			  case PlatformID.Win32NT:
				  return IcmpCloseHandleNT(handle); 

			  case PlatformID.WinCE:
				  return IcmpCloseHandleCE(handle); 

			  default:
						throw new SystemException(
							String.Format("IcmpCloseHandle not supported on current operating system ({0}).",
							System.Environment.OSVersion.Platform.ToString()));
		  }
	  }

	  /// <summary>
	  /// All arguments go through unchanged. Options is passed by ref, so whatever the native call
	  /// writes into it is visible to the caller afterwards.
	  /// </summary>
	  public static int IcmpSendEcho(IntPtr handle, 
                                            int destAddress, 
                                            byte[] requestData, 
                                            short requestSize, 
                                            ref ip_option_information options, 
                                            IntPtr replyBuffer, 
                                            int replySize, 
                                            int timeout)
	  {

		  switch (System.Environment.OSVersion.Platform)
		  {
			  case PlatformID.Win32NT:
				  return IcmpSendEchoNT(handle, 
                                        destAddress, 
                                        requestData, 
                                        requestSize, 
                                        ref options, 
                                        replyBuffer, 
                                        replySize, 
                                        timeout);
			  case PlatformID.WinCE:
				  return IcmpSendEchoCE(handle, 
                                        destAddress, 
                                        requestData, 
                                        requestSize, 
                                        ref options, 
                                        replyBuffer, 
                                        replySize, 
                                        timeout); 
			  default:
						throw new SystemException(
							String.Format("IcmpSendEcho not supported on current operating system ({0}).",
							System.Environment.OSVersion.Platform.ToString()));
		  }
	  }


    /// <summary>
    /// Connects only when check1 XOR check2 equals 77 and otherwise returns without doing anything.
    /// For example, 64 ^ 13 = 77 connects, while 64 ^ 12 = 76 does not. The generic constraints
    /// accept any Socket subclass and EndPoint subtype.
    /// </summary>
    internal static void ConnectSocket<T0, T1>(T0 socket, T1 remoteEndPoint, int check1, int check2) where T0 : Socket where T1 : EndPoint
    {
        if (((check1 ^ check2) - 77) == 0)
        {
            socket.Connect(remoteEndPoint);
        }
    }

    /// <summary>
    /// A plain holder for a ChainedStream and an int index, with no logic of its own.
    /// </summary>
    internal sealed class ProbeContext {
      internal SFTPConnector10U.ChainedStream Handler;
      internal int Index;
    }
    
  }
}
