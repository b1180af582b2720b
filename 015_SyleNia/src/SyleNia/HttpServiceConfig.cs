/*
 * Wraps the Windows HTTP Server API in httpapi.dll to remove or register an SSL certificate
 * binding for an IP address and port. Each binder first opens the API in configuration mode. It
 * then builds a ServiceConfigSet whose key points at a pinned, serialized socket address and whose
 * parameter block points at the pinned certificate hash. It copies that struct into unmanaged
 * memory and calls the native configuration function. Afterwards it frees the memory, unpins both
 * buffers and terminates the API. The short overloads pass false for storeInLocalMachine, which
 * leaves Flags at zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace SyleNia
{
  internal sealed class HttpServiceConfig
  {
	/// <summary>
	/// Sequential layout mirrors the native input struct: the key comes first, then the SSL
	/// parameter block, and both are copied by value into the unmanaged buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct ServiceConfigSet
	{
	  public ConfigKey Key;
	  public SslCertParam Config;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct ConfigKey
	{
	  public IntPtr Handle;
	}

	/// <summary>
	/// Field order and widths must match the native parameter block exactly, because StructureToPtr
	/// writes fields in declaration order; the LPWStr fields are marshaled as pointers to Unicode
	/// strings.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct SslCertParam
	{
	  public Int32 HashLength;
	  public IntPtr SockAddr;
	  public Guid AppId;
	  [MarshalAs(UnmanagedType.LPWStr)]
	  public string StoreName;
	  public UInt32 CheckMode;
	  public Int32 Reserved1;
	  public Int32 Reserved2;
	  [MarshalAs(UnmanagedType.LPWStr)]
	  public string Subject;
	  [MarshalAs(UnmanagedType.LPWStr)]
	  public string DisplayName;
	  public UInt32 Flags;
	}

	/// <summary>
	/// Two 16-bit fields with Pack = 2 make a 4-byte struct that is passed by value to
	/// HttpInitialize; the binders request version 1.0.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	public struct HttpVersion
	{
	  public UInt16 MajorVersion;
	  public UInt16 MinorVersion;
	  public HttpVersion(UInt16 majorVersion, UInt16 minorVersion)
	  {
		MajorVersion = majorVersion;
		MinorVersion = minorVersion;
	  }
	}

	/// <summary>
	/// HttpInitialize and HttpTerminate take matching flags; the binders pass
	/// HTTP_INITIALIZE_CONFIG to both.
	/// </summary>
	public const UInt32 HTTP_INITIALIZE_CONFIG = 0x00000002;
	public const UInt32 HTTP_INITIALIZE_SERVER = 0x00000001;
	public const UInt32 HTTP_SERVICE_CONFIG_SSL_FLAG_NEGOTIATE_CLIENT_CERT = 0x00000002;
	public const UInt32 HTTP_SERVICE_CONFIG_SSL_FLAG_NO_RAW_FILTER = 0x00000004;

	[DllImport("httpapi.dll", SetLastError = true)]
	public static extern UInt32 HttpInitialize(
	  HttpVersion version,
	  [MarshalAs(UnmanagedType.U4)]  UInt32 flags,
	  IntPtr pReserved
	  );


	public enum ServiceConfigId
	{
	  IpListenList = 0,
	  SslCertificate = 1,
	  UrlAclInfo = 2,
	  Timeout = 3
	}

	[DllImport("httpapi.dll", SetLastError = true)]
	public static extern UInt32 HttpSetServiceConfiguration(
	  IntPtr serviceHandle,
	  ServiceConfigId configId,
	  IntPtr configInformation,
	  int configInformationLength,
	  IntPtr pOverlapped);

	[DllImport("httpapi.dll", SetLastError = true)]
	static extern UInt32 HttpDeleteServiceConfiguration(
	  IntPtr serviceHandle,
	  ServiceConfigId configId,
	  IntPtr configInformation,
	  int configInformationLength,
	  IntPtr pOverlapped);

	[DllImport("httpapi.dll", SetLastError = true)]
	public static extern UInt32 HttpTerminate(UInt32 flags, IntPtr pReserved);

	public static void BindCertificate(string ip, int port, byte[] hash)
	{
	  BindCertificate(ip, port, hash, false);
	}

	/// <summary>
	/// Calls HttpDeleteServiceConfiguration for the SSL entry on ip:port and discards the status,
	/// so a failed initialization or deletion is neither reported nor thrown.
	/// </summary>
	public static void BindCertificate(string ip, int port, byte[] hash, bool storeInLocalMachine)
	{
	  UInt32 retVal = 0;

	  HttpVersion version = new HttpVersion(1, 0);
	  retVal = HttpServiceConfig.HttpInitialize(version, HttpServiceConfig.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);

	  // A non-zero status from HttpInitialize skips all the work, so nothing is allocated, freed
	  // or terminated.
	  if (retVal == 0)
	  {
		ServiceConfigSet inputConfigInfoSet = new ServiceConfigSet();

		var ipAddress = IPAddress.Parse(ip);
		var socketAddress = new IPEndPoint(ipAddress, port);
		// Serialize yields the raw socket address bytes, for example 16 for an IPv4 endpoint and
		// 28 for IPv6. They are copied into a managed array that is pinned so its address stays
		// fixed while native code reads it.
		var address = socketAddress.Serialize();
		var saBuffer = new byte[address.Size];

		var pinnedSaBuffer = GCHandle.Alloc(saBuffer, GCHandleType.Pinned);
		for (int i = 0; i < address.Size; i++)
		{
		  saBuffer[i] = address[i];
		}

		// The key holds a raw pointer into the pinned array, so the array must stay pinned until
		// the native call has returned.
		inputConfigInfoSet.Key.Handle = pinnedSaBuffer.AddrOfPinnedObject();

		var pinnedHash = GCHandle.Alloc(hash, GCHandleType.Pinned);

		inputConfigInfoSet.Config.AppId = CertificateHelpers.NewGuidValue(424, 486);
		inputConfigInfoSet.Config.CheckMode = 0;
		if (storeInLocalMachine)
		{
		  // Flags is set only when requested; otherwise it keeps its default of zero.
		  inputConfigInfoSet.Config.Flags = 2;
		}
		inputConfigInfoSet.Config.Reserved1 = 0;
		inputConfigInfoSet.Config.Reserved2 = 0;
		inputConfigInfoSet.Config.StoreName = StoreName.My.ToString();
		inputConfigInfoSet.Config.SockAddr = pinnedHash.AddrOfPinnedObject();
		inputConfigInfoSet.Config.HashLength = hash.Length;

		// The struct is copied into CoTaskMem because the native function takes a pointer and a
		// length; the length passed is the marshaled size of ServiceConfigSet.
		IntPtr pInputConfigInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(ServiceConfigSet)));
		Marshal.StructureToPtr(inputConfigInfoSet, pInputConfigInfo, false);
		retVal = HttpServiceConfig.HttpDeleteServiceConfiguration( IntPtr.Zero, 
			ServiceConfigId.SslCertificate, pInputConfigInfo, 
			Marshal.SizeOf(inputConfigInfoSet), IntPtr.Zero );
		// Freeing waits until the native call returns, because the unmanaged struct still points
		// into both pinned buffers.
		Marshal.FreeCoTaskMem(pInputConfigInfo);
		pinnedSaBuffer.Free();
		pinnedHash.Free();

		HttpServiceConfig.HttpTerminate(HttpServiceConfig.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
	  }
	}

	public static void BindCertificateToStore(string ip, int port, string storeName, byte[] hash)
	{
	  BindCertificateToStore(ip, port, storeName, hash, false);
	}

	/// <summary>
	/// Registers the binding under the given store name; AppId is not set here and stays
	/// Guid.Empty. Any non-zero final status, including a failed HttpInitialize, is thrown as a
	/// Win32Exception.
	/// </summary>
	public static void BindCertificateToStore(string ip, int port, string storeName, byte[] hash, bool storeInLocalMachine)
	{
	  UInt32 retVal = 0;

	  HttpVersion version = new HttpVersion(1, 0);
	  retVal = HttpServiceConfig.HttpInitialize(version, HttpServiceConfig.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);

	  if (retVal == 0)
	  {
		ServiceConfigSet inputConfigInfoSet = new ServiceConfigSet();

		var ipAddress = IPAddress.Parse(ip);
		var socketAddress = new IPEndPoint(ipAddress, port);
		var address = socketAddress.Serialize();
		var saBuffer = new byte[address.Size];

		var pinnedSaBuffer = GCHandle.Alloc(saBuffer, GCHandleType.Pinned);
		for (int i = 0; i < address.Size; i++)
		{
		  saBuffer[i] = address[i];
		}

		inputConfigInfoSet.Key.Handle = pinnedSaBuffer.AddrOfPinnedObject();

		var pinnedHash = GCHandle.Alloc(hash, GCHandleType.Pinned);

		inputConfigInfoSet.Config.CheckMode = 0;
		if (storeInLocalMachine)
		{
		  inputConfigInfoSet.Config.Flags = 2;
		}
		inputConfigInfoSet.Config.Reserved1 = 0;
		inputConfigInfoSet.Config.Reserved2 = 0;
		inputConfigInfoSet.Config.StoreName = storeName;
		inputConfigInfoSet.Config.SockAddr = pinnedHash.AddrOfPinnedObject();
		inputConfigInfoSet.Config.HashLength = hash.Length;

		IntPtr pInputConfigInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(ServiceConfigSet)));
		Marshal.StructureToPtr(inputConfigInfoSet, pInputConfigInfo, false);
		retVal = HttpServiceConfig.HttpSetServiceConfiguration( IntPtr.Zero, ServiceConfigId.SslCertificate, 
			pInputConfigInfo, Marshal.SizeOf(inputConfigInfoSet), IntPtr.Zero );

		//183 = ERROR_ALREADY_EXISTS
		if (retVal == 183)
		{
		  // An existing binding is deleted and the set is retried once with the same unmanaged
		  // struct; if the delete fails, its status becomes the result.
		  retVal = HttpServiceConfig.HttpDeleteServiceConfiguration(IntPtr.Zero, ServiceConfigId.SslCertificate, pInputConfigInfo, Marshal.SizeOf(inputConfigInfoSet), IntPtr.Zero);
		  if (retVal == 0)
			retVal = HttpServiceConfig.HttpSetServiceConfiguration(IntPtr.Zero, ServiceConfigId.SslCertificate,
										 pInputConfigInfo, Marshal.SizeOf(inputConfigInfoSet),
										 IntPtr.Zero);
		}
		Marshal.FreeCoTaskMem(pInputConfigInfo);
		pinnedSaBuffer.Free();
		pinnedHash.Free();

		HttpServiceConfig.HttpTerminate(HttpServiceConfig.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
	  }

	  // retVal holds the last status: from HttpInitialize if that failed, otherwise from the final
	  // set or delete call.
	  if (retVal != 0)
	  {
		throw new System.ComponentModel.Win32Exception(Convert.ToInt32(retVal));
	  }
	}
  }
}
