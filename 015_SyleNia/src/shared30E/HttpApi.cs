using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace shared30E
{
    /// <summary>
    /// Used to manage the http.sys cert store. Used to add and remove SSL certificates to the store.
    /// Contains the structs, enums, and Win32 API's to manage the store.
    /// Must be run under admin to be able to call the API's.
    /// </summary>
    internal sealed class HttpApi
    {
        #region http.sys cert store manipulation API
        /// <summary>
        /// Initialize http.sys server.
        /// </summary>
        /// <param name="version">Version of http.sys server to initialize. Should always be 1.</param>
        /// <param name="flags">Indicates which type of initialization to perform. Should always be set to HTTP_INITIALIZE_CONFIG.</param>
        /// <param name="Reserved">Reserved. Should always be IntPtr.Zero</param>
        /// <returns>Returns an ERRNO code. 0 indicates no error.</returns>
        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpInitialize(
            HttpApiVersion version,
            uint flags,
            IntPtr Reserved
        );

        /// <summary>
        /// The HttpSetServiceConfiguration function sets service configuration information.
        /// </summary>
        /// <param name="serviceIntPtr">Reserved. Should always be IntPtr.Zero.</param>
        /// <param name="configId">Specifies the identifier of the configuration entry. This determines what information is queried.</param>
        /// <param name="pConfigInformation">Pointer to a buffer containing the configuration information. The format of the data in this structure depends on the value of the configId parameter.
        ///To add a record to the URL ACL store, call this function with the ConfigId parameter set to HttpServiceUrlAclInformation and the pConfigInformation parameter set to point to a record in the URL ACL store.
        ///To add a record to the SSL store, call this function with the ConfigId parameter set to HttpServiceSslCertInfo and the pConfigInformation parameter set to point to a record in the SSL store.</param>
        /// <param name="ConfigInformationLength">Size in bytes, of the configuration structure pointed to by pConfigInformation.</param>
        /// <param name="pOverlapped">Reserved. This parameter should be set to NULL until the HttpInitialize API is called with the HTTP_INITIALIZE_CONFIG flag set.
        ///If you use this parameter, the function performs an asynchronous operation. In this case, pOverlapped must point to an initialized and if it will be alerted, an unsignaled OVERLAPPED structure. Otherwise, it must be set to NULL.
        ///If you use an OVERLAPPED structure, the value of the cbSize member of the OVERLAPPED structure must be set to the value of the iRequestInfoLength parameter.
        ///An I/O completion port cannot be passed in through the OVERLAPPED structure. All IOCTLs queued to the internal configuration queue have the IRP_ASSOCIATE_IO flag set, which prevents this.</param>
        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpSetServiceConfiguration(
            IntPtr serviceIntPtr,
            ServiceConfigId configId,
            IntPtr pConfigInformation,
            int ConfigInformationLength,
            IntPtr pOverlapped
        );

        /// <summary>The HttpDeleteServiceConfiguration function deletes service configuration information.</summary>
        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern uint HttpDeleteServiceConfiguration(
            IntPtr serviceIntPtr,
            ServiceConfigId ConfigId,
            IntPtr pConfigInformation,
            int ConfigInformationLength,
            IntPtr pOverlapped
        );

        /// <summary>
        /// The HttpTerminate function cleans up http.sys server.
        /// </summary>
        /// <param name="flags">Indicates which setup to clean up. Should always be HTTP_INITIALIZE_CONFIG.</param>
        /// <param name="Reserved">Reserved. Should alwasy be IntPtr.Zero.</param>
        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern uint HttpTerminate(
            uint flags,
            IntPtr Reserved
        );
        #endregion

        #region Structs, Enums and Constants
        /// <summary>
        /// Flag values passed to HttpInitialize and HttpTerminate; InitConfigFlag and
        /// InitConfigSetFlag share the value 2, and the same flag must be given to both calls so
        /// the terminate undoes the matching initialize.
        /// </summary>
        public const uint InitConfigFlag = 0x00000002;
        public const uint InitServerFlag = 0x00000001;
        public const uint InitConfigSetFlag = 0x00000002;
        public const uint FlagCertStore = 0x00000004;

        /// <summary>
        /// Win32 result codes compared against the uint return values of the HTTP Server API calls;
        /// ErrorAlreadyExists is the code returned when a record for the endpoint is already in the
        /// store.
        /// </summary>
        private static int NoError = 0;
        private static int ErrorAlreadyExists = 183;

        /// <summary>The HTTPAPI_VERSION structure defines the version of the HTTP Server API.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct HttpApiVersion
        {
            /// <summary>
            /// Two 16-bit fields packed at 2 bytes, so the struct is 4 bytes wide as the native
            /// version structure expects.
            /// </summary>
            public ushort Major;
            public ushort Minor;

            public HttpApiVersion(ushort major, ushort minor)
            {
                Major = major;
                Minor = minor;
            }
        }

        /// <summary>The HTTP_SERVICE_CONFIG_SSL_SET structure holds the key and the parameters of an SSL certificate record.</summary>
        public struct SslConfigSet
        {
            /// <summary>
            /// Field order matters: the native call reads the key first and the parameters right
            /// after it, so these two fields must not be reordered.
            /// </summary>
            public SslKey KeyConfig;
            public SslConfigParams ParamConfig;
        }

        /// <summary>The HTTP_SERVICE_CONFIG_ID enumeration type contains service configuration identifers. It is used as an input parameter to the HttpSetServiceConfiguration function.</summary>
        public enum ServiceConfigId
        {
            IpListenList = 0,
            SslCertInfo = 1,
            UrlAclInfo = 2,
            Timeout = 3
        }

        /// <summary>The HTTP_SERVICE_CONFIG_SSL_KEY structure contains the address and port number for an HTTP listener.</summary>
        public struct SslKey
        {
            /// <summary>
            /// Points to a socket address, not to a string; the memory it points to must stay
            /// pinned until the native call has returned.
            /// </summary>
            public IntPtr IpPort;
        }

        /// <summary>
        /// The HTTP_SERVICE_CONFIG_SSL_PARAM structure specifies configuration information for an SSL certificate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SslConfigParams
        {
            /// <summary>The size, in bytes, of the SHA-1 certificate hash.</summary>
            public int ParamLength;
            /// <summary>Pointer to the SHA-1 certificate hash, also known as a certificate thumbprint.</summary>
            public IntPtr SslHash;
            /// <summary>The application ID for the certificate.</summary>
            public Guid AppId;
            /// <summary>
            /// Each string field is marshalled as a pointer to a native wide string, so the
            /// marshalled struct holds pointers rather than inline text.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            /// <summary>The name of the certificate store.</summary>
            public string CertStoreName;
            /// <summary>Internal.</summary>
            public uint CertCheckMode;
            /// <summary>Internal.</summary>
            public int RevocationFreshnessTime;
            /// <summary>Internal.</summary>
            public int RevocationUrlTimeout;
            [MarshalAs(UnmanagedType.LPWStr)]
            /// <summary>Internal.</summary>
            public string SslCtlIdentifier;
            [MarshalAs(UnmanagedType.LPWStr)]
            /// <summary>Internal.</summary>
            public string SslCtlStoreName;
            /// <summary>Flags that identify how to set up the new service. This value is the bitwise OR of zero or more of the following flags.
            /// Be aware that certificates of types NTAUTH, ROOT, CA, TRUSTED, or PUBLISHER will cause errors if they are used for the Server Authentication feature, and should not be attempted.</summary>
            public uint ConfigFlags;
        }
        #endregion
        /// <summary>
        /// Removes the SSL certificate record of the given endpoint from the store.
        /// </summary>
        /// <param name="ipPort">IP address of the machine the service is on.</param>
        /// <param name="port">The port number that the certificate is bound to.</param>
        /// <param name="hashedCert">Thumbprint from the cetificate.</param>
        public static void SetBinding(string ipPort, int port, byte[] hashedCert)
        {
            // Client certificate negotiation is always turned on for this entry point.
            SetBindingCore(ipPort, port, hashedCert, true);
        }

        /// <summary>
        /// Removes the SSL certificate record of the given endpoint from the store; has an option to negotiate client certificates.
        /// </summary>
        /// <param name="ipPort">IP address of the machine the service is on.</param>
        /// <param name="port">The port number that the certificate is bound to.</param>
        /// <param name="hashedCert">Thumbprint from the cetificate.</param>
        /// <param name="forceCertCheck">Negotiate client certificates.</param>
        public static void SetBindingCore(string ipPort, int port, byte[] hashedCert, bool forceCertCheck)
        {
            // The endpoint must not already have a record; this method only deletes, and any
            // result from the delete is ignored, so a missing record or a failure goes unreported.
            uint retVal = (uint)NoError;
            HttpApiVersion version = new HttpApiVersion(1, 0);

            // Every config call below needs the config-mode initialize to have succeeded; if it
            // fails, nothing is done and no error is raised.
            retVal = HttpApi.HttpInitialize(version, HttpApi.InitConfigFlag, IntPtr.Zero);

            if (NoError == retVal)
            {
                SslConfigSet configSSLSet = new SslConfigSet();

                // address
                SslKey httpServiceConfigSslKey = new SslKey();

                // Throws FormatException when the text is not a valid IPv4 or IPv6 address, and
                // only after HttpInitialize has run, so HttpTerminate is then skipped.
                IPAddress ipAddress = IPAddress.Parse(ipPort);
                IPEndPoint ipEndpoint = new IPEndPoint(ipAddress, port);

                // The serialized address carries the family, port and address bytes in the layout
                // the native API expects, for example 16 bytes for IPv4.
                System.Net.SocketAddress SockAddress = ipEndpoint.Serialize();
                byte[] ipBytes = new byte[SockAddress.Size];

                // Pinned so the array cannot move while the native call reads it through IpPort.
                // The handle is never freed, so the array stays pinned.
                GCHandle pinnedArray = GCHandle.Alloc(ipBytes, GCHandleType.Pinned);
                for (int i = 0; i < SockAddress.Size; i++)
                    ipBytes[i] = SockAddress[i];

                httpServiceConfigSslKey.IpPort = pinnedArray.AddrOfPinnedObject();

                // thumprint
                SslConfigParams httpServiceConfigSSLParam = new SslConfigParams();
                // The certificate hash is pinned for the same reason; ParamLength must match the
                // byte count, for example 20 for a SHA-1 thumbprint.
                GCHandle pinnedThumb = GCHandle.Alloc(hashedCert, GCHandleType.Pinned);
                httpServiceConfigSSLParam.ParamLength = hashedCert.Length;
                httpServiceConfigSSLParam.SslHash = pinnedThumb.AddrOfPinnedObject();
                httpServiceConfigSSLParam.CertCheckMode = 0;

                // A value of 2 here enables client certificate negotiation; when forceCertCheck is
                // false the flags stay 0.
                if (forceCertCheck)
                    httpServiceConfigSSLParam.ConfigFlags = 2;

                httpServiceConfigSSLParam.RevocationFreshnessTime = 0;
                httpServiceConfigSSLParam.RevocationUrlTimeout = 0;
                // An all-zero application ID is sent as it stands.
                httpServiceConfigSSLParam.AppId = new Guid("{00000000-0000-0000-0000-000000000000}");
                // The store name resolves to "My", the personal store of the machine account.
                httpServiceConfigSSLParam.CertStoreName = StoreName.My.ToString();

                configSSLSet.KeyConfig = httpServiceConfigSslKey;
                configSSLSet.ParamConfig = httpServiceConfigSSLParam;

                // Native memory sized by the marshalled layout, so StructureToPtr writes the
                // string fields as native pointers rather than managed references.
                IntPtr inputPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SslConfigSet)));
                Marshal.StructureToPtr(configSSLSet, inputPtr, false);
                
                retVal = HttpApi.HttpDeleteServiceConfiguration(
                                    IntPtr.Zero,
                                    HttpApi.ServiceConfigId.SslCertInfo,
                                    inputPtr,
                                    Marshal.SizeOf(configSSLSet),
                                    IntPtr.Zero
                                );

                // Freed right after use, because the native call does not keep the buffer.
                Marshal.FreeCoTaskMem(inputPtr);
 
                // Must balance the successful HttpInitialize with the same flag.
                HttpTerminate(InitConfigFlag, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Updates an existing certificate using the same options as SetBinding.
        /// </summary>
        /// <param name="ipPort">IP address of the machine the service is on.</param>
        /// <param name="port">The port number that the certificate is capable of talking to.</param>
        /// <param name="hashedCert">Thumbprint from the cetificate.</param>
        public static void ReplaceBinding(string ipPort, int port, byte[] hashedCert)
        {
            // Client certificate negotiation is always turned on for this entry point.
            ReplaceBindingCore(ipPort, port, hashedCert, true);
        }

        /// <summary>
        /// Updates an existing certificate using the same options as SetBinding; can choose to turn off
        /// client certificate negotiation.
        /// </summary>
        /// <param name="ipPort">IP address of the machine the service is on.</param>
        /// <param name="port">The port number that the certificate is capable of talking to.</param>
        /// <param name="hashedCert">Thumbprint from the cetificate.</param>
        /// <param name="forceCertCheck">Negotiate client certificates.</param>
        public static void ReplaceBindingCore(string ipPort, int port, byte[] hashedCert, bool forceCertCheck)
        {
            // Adds or replaces the record for the endpoint and throws Win32Exception on any
            // failure, unlike SetBindingCore.
            uint retVal = (uint)NoError;
            HttpApiVersion version = new HttpApiVersion(1, 0);

            // On failure the body is skipped and retVal, still non-zero, is thrown below.
            retVal = HttpApi.HttpInitialize(version, HttpApi.InitConfigFlag, IntPtr.Zero);

            if (NoError == retVal)
            {
                SslConfigSet configSSLSet = new SslConfigSet();

                // address
                SslKey httpServiceConfigSslKey = new SslKey();

                // Throws FormatException on a malformed address before any record is touched.
                IPAddress ipAddress = IPAddress.Parse(ipPort);
                IPEndPoint ipEndpoint = new IPEndPoint(ipAddress, port);
                
                System.Net.SocketAddress SockAddress = ipEndpoint.Serialize();
                byte[] ipBytes = new byte[SockAddress.Size];

                // The pinned address must stay in place through every Set and Delete call below,
                // which all reuse the same buffer.
                GCHandle pinnedArray = GCHandle.Alloc(ipBytes, GCHandleType.Pinned);
                for (int i = 0; i < SockAddress.Size; i++)
                    ipBytes[i] = SockAddress[i];

                httpServiceConfigSslKey.IpPort = pinnedArray.AddrOfPinnedObject();

                // thumprint
                SslConfigParams httpServiceConfigSSLParam = new SslConfigParams();
                // ParamLength must match the byte count of the pinned hash, for example 20 for a
                // SHA-1 thumbprint.
                GCHandle pinnedThumb = GCHandle.Alloc(hashedCert, GCHandleType.Pinned);
                httpServiceConfigSSLParam.ParamLength = hashedCert.Length;
                httpServiceConfigSSLParam.SslHash = pinnedThumb.AddrOfPinnedObject();
                httpServiceConfigSSLParam.CertCheckMode = 0;

                // A value of 2 here enables client certificate negotiation; otherwise the flags
                // stay 0.
                if (forceCertCheck)
                    httpServiceConfigSSLParam.ConfigFlags = 2;
                httpServiceConfigSSLParam.RevocationFreshnessTime = 0;
                httpServiceConfigSSLParam.RevocationUrlTimeout = 0;
                httpServiceConfigSSLParam.AppId = new Guid("{00000000-0000-0000-0000-000000000000}");
                httpServiceConfigSSLParam.CertStoreName = StoreName.My.ToString();
                configSSLSet.KeyConfig = httpServiceConfigSslKey;
                configSSLSet.ParamConfig = httpServiceConfigSSLParam;

                // One buffer is used for the first set, the delete and the second set, so it may
                // only be freed after the last of these.
                var inputPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SslConfigSet)));
                Marshal.StructureToPtr(configSSLSet, inputPtr, false);
                
                retVal = HttpApi.HttpSetServiceConfiguration(
                                    IntPtr.Zero,
                                    HttpApi.ServiceConfigId.SslCertInfo,
                                    inputPtr,
                                    Marshal.SizeOf(configSSLSet),
                                    IntPtr.Zero
                                );

                // check if a record already exists for the endpoint
                if (retVal == (uint)ErrorAlreadyExists)
                {
                    // remove the old one so we can re-add it back
                    retVal = HttpApi.HttpDeleteServiceConfiguration(
                                        IntPtr.Zero,
                                        HttpApi.ServiceConfigId.SslCertInfo,
                                        inputPtr,
                                        Marshal.SizeOf(configSSLSet),
                                        IntPtr.Zero
                                    );

                    // check if removed before adding back
                    if (retVal == (uint)NoError)
                    {
                        // add the entry for future updates
                        retVal = HttpApi.HttpSetServiceConfiguration(
                                        IntPtr.Zero,
                                        HttpApi.ServiceConfigId.SslCertInfo,
                                        inputPtr,
                                        Marshal.SizeOf(configSSLSet),
                                        IntPtr.Zero
                        );
                    }

                }

                // Freed after the last native call has used the buffer.
                Marshal.FreeCoTaskMem(inputPtr);

                HttpTerminate(InitConfigFlag, IntPtr.Zero);
            }

            // The result of the last call decides the outcome: a failed delete or a failed second
            // set is reported here.
            if (retVal != (uint)NoError)
                throw new System.ComponentModel.Win32Exception(Convert.ToInt32(retVal));
        }
    }
}
