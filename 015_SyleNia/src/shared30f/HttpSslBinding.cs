/*
 * Adds and removes HTTP Server API SSL certificate bindings for an IP address and port by calling
 * into httpapi.dll. Each operation first initializes the API with HttpInitializeConfig. It then
 * builds an SslConfigSet: the key points at a pinned byte buffer holding the socket address, and
 * the parameters point at the pinned certificate bytes. That set is copied into unmanaged memory
 * for one configuration call, or for a set, delete and set sequence. Afterwards the memory is
 * freed and the API is terminated with the same flag. AddBinding reports failure as a
 * Win32Exception, while RemoveBinding raises nothing.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace shared30f
{
    internal sealed class HttpSslBinding
    {
        /// <summary>
        /// Structures
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct HttpApiVersion
        {
            /// <summary>
            /// Passed by value to HttpInitialize, and both operations use version 1.0; with Pack =
            /// 2 the two ushorts sit back to back in four bytes.
            /// </summary>
            public ushort Major;
            public ushort Minor;
            public HttpApiVersion(ushort major, ushort minor)
            {
                this.Major = major;
                this.Minor = minor;
            }
        }

        /// <summary>
        /// Structures
        /// </summary>
        public struct SslConfigSet
        {
            /// <summary>
            /// Key must come before Param, because the struct is copied field by field into the
            /// buffer given to the configuration calls, so reordering the fields changes the native
            /// layout.
            /// </summary>
            public SslConfigKey Key;
            public SslConfigParam Param;
        }

        /// <summary>
        /// Structures
        /// </summary>
        public struct SslConfigKey
        {
            /// <summary>
            /// Holds the address of a pinned byte array filled with the socket address; the array
            /// has to stay pinned while the native call can read through this pointer.
            /// </summary>
            public IntPtr IpPort;
        }

        /// <summary>
        /// Structures
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SslConfigParam
        {
            /// <summary>
            /// Byte length of the buffer SslHash points to; both operations set it to the full
            /// length of the cert array.
            /// </summary>
            public int SslHashLength;
            public IntPtr SslHash;
            public Guid AppId;
            /// <summary>
            /// StructureToPtr writes a native UTF-16 copy of each LPWStr field, and a null string
            /// is written as a null pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)] public string SslCertStoreName;
            public uint DefaultCertCheckMode;
            public int DefaultRevocationFreshnessTime;
            public int DefaultRevocationUrlRetrievalTimeout;
            [MarshalAs(UnmanagedType.LPWStr)] public string DefaultSslCtlIdentifier;
            [MarshalAs(UnmanagedType.LPWStr)] public string DefaultSslCtlStoreName;
            /// <summary>
            /// Bit set made from the SslFlag constants; only SslFlagNegotiateClientCert is ever
            /// assigned here, and otherwise the value stays 0.
            /// </summary>
            public uint DefaultFlags;
        }

        /// <summary>
        /// Enumerations
        /// </summary>
        public enum ConfigId : int
        {
            /// <summary>
            /// Values passed as the configuration id; the binding methods in this class use only
            /// SslCertInfo.
            /// </summary>
            IPListenList = 0,
            SslCertInfo = 1,
            UrlAclInfo = 2,
            Timeout = 3,
        }

        /// <summary>
        /// Passed to both HttpInitialize and HttpTerminate; the two calls use the same flag so that
        /// the terminate matches the initialize.
        /// </summary>
        public const uint HttpInitializeConfig = 2u;

        /// <summary>
        /// HTTP API Methods
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpInitialize", SetLastError = true)]
        public static extern uint HttpInitialize(HttpApiVersion p1, uint p2, IntPtr p3);

        /// <summary>
        /// HTTP API Methods
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpSetServiceConfiguration", SetLastError = true)]
        public static extern uint HttpSetServiceConfiguration(IntPtr p1, ConfigId p2, IntPtr p3, int p4, IntPtr p5);

        /// <summary>
        /// HTTP API Methods
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpDeleteServiceConfiguration", SetLastError = true)]
        static extern uint HttpDeleteServiceConfiguration(IntPtr p1, ConfigId p2, IntPtr p3, int p4, IntPtr p5);

        /// <summary>
        /// HTTP API Methods
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpTerminate", SetLastError = true)]
        public static extern uint HttpTerminate(uint p1, IntPtr p2);

        /// <summary>
        /// Single-bit values meant to be OR-ed together into SslConfigParam.DefaultFlags.
        /// </summary>
        public const uint SslFlagUseDsMapper = 1u;

        public const uint SslFlagNegotiateClientCert = 2u;

        public const uint SslFlagNoRawFilter = 4u;

        /// <summary>
        /// Unbinds (removes) an existing SSL certificate and IP:port binding
        /// </summary>
        /// <remarks>
        /// This method requires elevation
        /// </remarks>
        /// <param name="ipAddr">IP address to remove binding from</param>
        /// <param name="port">port to remove binding from</param>
        public static void RemoveBinding(string ipAddr, int port, byte[] cert)
        {
            // Convenience overload that asks for client certificate negotiation by default.
            RemoveBinding(ipAddr, port, cert, true);
        }

        /// <summary>
        /// Deletes the SslCertInfo record keyed by the address. If HttpInitialize returns nonzero
        /// the method returns at once, and neither that failure nor the delete result raises an
        /// exception.
        /// </summary>
        public static void RemoveBinding(string ipAddr, int port, byte[] cert, bool clientNegotiation)
        {
            uint retVal = (uint)NoError;
            HttpApiVersion httpApiVersion = new HttpApiVersion(1, 0);
            retVal = HttpInitialize(httpApiVersion, HttpInitializeConfig, IntPtr.Zero);
            if (NoError == (int)retVal)
            {
                SslConfigSet urlGroupConfig = new SslConfigSet();
                SslConfigKey socketAddress = new SslConfigKey();
                SslConfigParam sslBindingFilter = new SslConfigParam();
                object adr = um.H<string>(ipAddr, 599, '\u022F');
                EndPoint ep = new IPEndPoint(adr as IPAddress, port);
                object sap = Kn.I<EndPoint>((IPEndPoint)ep, '\u02CE', '\u02A3');
                // The buffer length comes from Az.w on the socket-address object, and the same
                // call bounds the copy loop, so the buffer and the bytes copied always have the
                // same count.
                object bytes = new byte[Az.w<SocketAddress>(sap as SocketAddress, 698, '\u02A7')];
                GCHandle sslCertHandle = Pl.X<object>(bytes as byte[], GCHandleType.Pinned, '\u0167', 320);
                for (int i = 0; i < Az.w<SocketAddress>((SocketAddress)sap, 724, '\u02C9'); i++)
                {
                    ((byte[])bytes)[i] = MelmeTro.FeedOps.Save.W<SocketAddress>((SocketAddress)sap, i, 469, 430);
                }
                // The address of the pinned buffer becomes the record key that the delete call
                // matches.
                socketAddress.IpPort = Pz.X(ref sslCertHandle, '\u0388', 1021);
                GCHandle pinnedArray = Pl.X<object>(cert, GCHandleType.Pinned, '\u0353', 884);
                sslBindingFilter.AppId = ns.N(391, 450);
                sslBindingFilter.DefaultCertCheckMode = 0;
                // When clientNegotiation is false, DefaultFlags keeps its default of 0.
                if (clientNegotiation)
                {
                    sslBindingFilter.DefaultFlags = SslFlagNegotiateClientCert;
                }
                sslBindingFilter.DefaultRevocationFreshnessTime = 0;
                sslBindingFilter.DefaultRevocationUrlRetrievalTimeout = 0;
                sslBindingFilter.SslCertStoreName = dP.x<object>((object)StoreName.My, 207, 216);
                sslBindingFilter.SslHash = Pz.X(ref pinnedArray, '\u0351', 804);
                // The whole cert array is passed as the hash, so a 20-byte array gives
                // SslHashLength 20.
                sslBindingFilter.SslHashLength = cert.Length;
                urlGroupConfig.Param = sslBindingFilter;
                urlGroupConfig.Key = socketAddress;
                // Unmanaged buffer sized for SslConfigSet; StructureToPtr is given false because
                // this fresh memory holds no earlier structure to release.
                IntPtr pInputConfigInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SslConfigSet)));
                Marshal.StructureToPtr(urlGroupConfig, pInputConfigInfo, false);
                retVal = HttpDeleteServiceConfiguration(IntPtr.Zero, ConfigId.SslCertInfo, pInputConfigInfo, Marshal.SizeOf(urlGroupConfig), IntPtr.Zero);
                Marshal.FreeCoTaskMem(pInputConfigInfo);
                // Reached only after a successful initialize, so each successful HttpInitialize is
                // paired with one HttpTerminate.
                HttpTerminate(HttpInitializeConfig, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Binds an SSL certificate to an IP:port, replacing an existing binding
        /// </summary>
        public static void AddBinding(string ipAddr, int port, byte[] cert)
        {
            AddBinding(ipAddr, port, cert, true);
        }

        /// <summary>
        /// Sets the SslCertInfo record for the address and throws a Win32Exception carrying the
        /// final nonzero result, which includes a failed HttpInitialize.
        /// </summary>
        public static void AddBinding(string ipAddr, int port, byte[] cert, bool clientNegotiation)
        {
            uint retVal = (uint)NoError;
            HttpApiVersion httpApiVersion = new HttpApiVersion(1, 0);
            retVal = HttpInitialize(httpApiVersion, HttpInitializeConfig, IntPtr.Zero);
            if (NoError == (int)retVal)
            {
                SslConfigSet urlGroupConfig = new SslConfigSet();
                SslConfigKey socketAddress = new SslConfigKey();
                SslConfigParam sslBindingFilter = new SslConfigParam();
                object ip = um.H<string>(ipAddr, 235, '\u0093');
                object ep = new IPEndPoint((IPAddress)ip, port);
                object netSAdd = Kn.I<EndPoint>(ep as IPEndPoint, '\u0357', '\u033A');
                object bytes = new byte[Az.w<SocketAddress>((SocketAddress)netSAdd, 1021, '\u03E0')];
                GCHandle sslCertHandle = Pl.X<object>(bytes as byte[], GCHandleType.Pinned, '\u0289', 686);
                for (int i = 0; i < Az.w<SocketAddress>((SocketAddress)netSAdd, 308, '\u0129'); i++)
                {
                    ((byte[])bytes)[i] = MelmeTro.FeedOps.Save.W<SocketAddress>((SocketAddress)netSAdd, i, 541, 614);
                }
                socketAddress.IpPort = Pz.X(ref sslCertHandle, '\u039C', 1001);
                GCHandle pinnedArray = Pl.X<object>(cert, GCHandleType.Pinned, '\u00C2', 229);
                sslBindingFilter.DefaultCertCheckMode = 0;
                if (clientNegotiation)
                {
                    sslBindingFilter.DefaultFlags = SslFlagNegotiateClientCert;
                }
                sslBindingFilter.DefaultRevocationFreshnessTime = 0;
                sslBindingFilter.DefaultRevocationUrlRetrievalTimeout = 0;
                sslBindingFilter.SslHash = Pz.X(ref pinnedArray, '\u0163', 278);
                sslBindingFilter.SslHashLength = cert.Length;
                urlGroupConfig.Param = sslBindingFilter;
                urlGroupConfig.Key = socketAddress;
                // The set is copied into unmanaged memory obtained here, which is freed once the
                // configuration calls have finished.
                IntPtr pInputConfigInfo = IY.C(PG.j<Type>(typeof(SslConfigSet), '\u008E', 165), 29, 'd');
                sm.I<object>((object)urlGroupConfig, pInputConfigInfo, false, 1004, 951);
                retVal = HttpSetServiceConfiguration(IntPtr.Zero, ConfigId.SslCertInfo, pInputConfigInfo, Ad.N<object>((object)urlGroupConfig, 138, 248), IntPtr.Zero);
                // Result 183 means a binding already exists for this key, so it is deleted with
                // the same input and, if the delete returns 0, set again. Trace: set gives 183,
                // delete gives 0, set gives 0, so retVal ends at 0 and nothing is thrown; if the
                // delete returned 5, then 5 is thrown.
                if (ErrorAlreadyExists == (int)retVal)
                {
                    retVal = HttpDeleteServiceConfiguration(IntPtr.Zero, ConfigId.SslCertInfo, pInputConfigInfo, Ad.N<object>((object)urlGroupConfig, 74, 56), IntPtr.Zero);
                    if (NoError == (int)retVal)
                    {
                        retVal = HttpSetServiceConfiguration(IntPtr.Zero, ConfigId.SslCertInfo, pInputConfigInfo, Marshal.SizeOf(urlGroupConfig), IntPtr.Zero);
                    }
                }
                Marshal.FreeCoTaskMem(pInputConfigInfo);
                HttpTerminate(HttpInitializeConfig, IntPtr.Zero);
            }
            // When initialization failed, retVal still holds the HttpInitialize result, so that
            // failure is thrown as well.
            if (NoError != (int)retVal)
            {
                throw new Win32Exception(Convert.ToInt32(retVal));
            }
        }

        /// <summary>
        /// Win32 success code; the uint API results are cast to int before they are compared with
        /// it.
        /// </summary>
        private static int NoError = 0;

        /// <summary>
        /// Win32 ERROR_ALREADY_EXISTS, the result that sends AddBinding into the delete-and-retry
        /// path.
        /// </summary>
        private static int ErrorAlreadyExists = 183;
    }
}
