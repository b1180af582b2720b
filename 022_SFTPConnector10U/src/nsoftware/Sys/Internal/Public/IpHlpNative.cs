/*
 * Offers the same three ICMP echo wrappers as CICMPDLL, but every import here names iphlpapi. As a
 * result, the Win32NT and WinCE branches of each switch reach the same native entry point. The
 * platform check still matters, because any platform other than those two throws a SystemException
 * instead of calling iphlpapi. RouteBuffers is a separate holder for two int arrays.
 */
namespace nsoftware.Sys.Internal.Public {
  using System;
  using System.ComponentModel;
  using System.Runtime.InteropServices;

  [EditorBrowsable(EditorBrowsableState.Never)]
  internal sealed class IpHlpNative {

    private const string IPHLPAPI = "iphlpapi";
    
    /// <summary>
    /// Both bindings of each function load from iphlpapi, so the NT/CE pairs differ only in their
    /// managed names.
    /// </summary>
    [DllImport(IPHLPAPI, EntryPoint="IcmpCreateFile")]
    public static extern IntPtr IcmpCreateFileNT();  

    [DllImport(IPHLPAPI, EntryPoint="IcmpCreateFile")]
    public static extern IntPtr IcmpCreateFileCE();  
	  
    [DllImport(IPHLPAPI, EntryPoint="IcmpCloseHandle")]
    public static extern bool IcmpCloseHandleNT(IntPtr handle);  

    [DllImport(IPHLPAPI, EntryPoint="IcmpCloseHandle")]
    public static extern bool IcmpCloseHandleCE(IntPtr handle);  

    [DllImport(IPHLPAPI, EntryPoint="IcmpSendEcho")]
    public static extern int IcmpSendEchoNT(IntPtr handle, 
                                            int destAddress, 
                                            byte[] requestData, 
                                            short requestSize, 
                                            ref ip_option_information options, 
                                            IntPtr replyBuffer, 
                                            int replySize, 
                                            int timeout);

    [DllImport(IPHLPAPI, EntryPoint="IcmpSendEcho")]
    public static extern int IcmpSendEchoCE(IntPtr handle, 
                                            int destAddress, 
                                            byte[] requestData, 
                                            short requestSize, 
                                            ref ip_option_information options, 
                                            IntPtr replyBuffer, 
                                            int replySize, 
                                            int timeout);

	  /// <summary>
	  /// Returns whatever iphlpapi's IcmpCreateFile returns, on either supported platform.
	  /// </summary>
	  public static IntPtr IcmpCreateFile()
	  {

		  switch (System.Environment.OSVersion.Platform)
		  {
			  case PlatformID.Win32NT:
				  return IcmpCreateFileNT(); 

			  case PlatformID.WinCE:
				  return IcmpCreateFileCE(); 

			  // Names the current platform in the exception message so the caller can see why the
			  // call was refused.
			  default:
						throw new SystemException(
							String.Format("IcmpCreateFile not supported on current operating system ({0}).",
							System.Environment.OSVersion.Platform.ToString()));
		  }
	  }

	  /// <summary>
	  /// The handle passed in goes unchanged to iphlpapi's IcmpCloseHandle, and its bool result is
	  /// returned as-is.
	  /// </summary>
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
	  /// The parameters match CICMPDLL.IcmpSendEcho exactly, so callers can switch between the two
	  /// classes without changing arguments. Options is passed by ref, so native changes to it
	  /// reach the caller.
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

		  // Chosen on every call from Environment.OSVersion.Platform; both supported cases end in
		  // the same iphlpapi function.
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
    /// Holds two int arrays, Addresses and Values, with no code tying their lengths together.
    /// </summary>
    internal sealed class RouteBuffers {
      internal int[] Addresses;
      internal int[] Values;
    }

  }
}
