/*
 * Wraps each step of an SSPI secure channel in a static method: the handshake
 * (InitalizeSecurityContext, then GetSecurityContext), context queries, chain-policy checks,
 * record encryption and decryption, and alert and shutdown tokens. Each step forwards to
 * zalvodor.SecurityBufferHelpers. All state lives with the caller. That state is the credential
 * and context SecHandles, the SecBuffer array and two indexes into InBuffer: one marks where
 * encrypted data starts and one marks where free space begins. LocateData and SaveExtra take those
 * indexes by ref, while GetSecurityContext and DecryptData take them by value. Three trailing
 * helpers run a single marshalling, locking or clock call only when two integer arguments XOR to a
 * fixed value.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
    using DWORD = System.UInt32;

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class SSLSockFilter
    {

        /// <summary>
        /// OutBuffers and SecurityContext are both passed by ref, so the token the helper builds is
        /// read back from OutBuffers.
        /// </summary>
        public static int ApplyControlToken(ref SecBuffer OutBuffers, ref SecHandle SecurityContext)
        {
            return zalvodor.SecurityBufferHelpers.ApplyShutdownToken(ref OutBuffers, ref SecurityContext);
        }

        /// <summary>
        /// Unlike ApplyControlToken, this takes the credentials as well as the context. serverSide,
        /// isFatal and alertNumber are forwarded as given.
        /// </summary>
        public static int BuildAlertMessage(ref SecBuffer OutBuffers, SecHandle credentials,
            SecHandle SecurityContext, DWORD dwSSPIFlags, bool serverSide, bool isFatal, uint alertNumber)
        {
            return zalvodor.SecurityBufferHelpers.SendTlsAlert(ref OutBuffers, credentials, SecurityContext, dwSSPIFlags, serverSide, isFatal, alertNumber);
        }

        /// <summary>
        /// The header and trailer sizes are plain ints here. A SecPkgContext_StreamSizes holding
        /// them can be fetched with the QueryContextAttributes overload below.
        /// </summary>
        public static int Encrypt(byte[] OutBuffer, int HeaderSize, int TrailerSize, 
			int toSend, SecHandle SecurityContext)
        {
            return zalvodor.SecurityBufferHelpers.EncryptBuffer(OutBuffer, HeaderSize, TrailerSize, toSend, SecurityContext);
        }

        /// <summary>
        /// The input token is tagged with inBufferType. The context, output flags, expiry and
        /// OutBuffers are all passed by ref, so their values after the call come from the helper.
        /// </summary>
        public static int InitalizeSecurityContext(SecHandle credentials, string hostName, 
			DWORD dwSSPIFlags, ref DWORD dwSSPIOutFlags, ref ulong tsExpiry, ref SecHandle SecurityContext, 
			byte[] inBuffer, DWORD inBufferType, ref SecBuffer OutBuffers)
        {
            return zalvodor.SecurityBufferHelpers.InitializeContext(credentials, hostName, dwSSPIFlags, ref dwSSPIOutFlags, ref tsExpiry, 
            ref SecurityContext, inBuffer, inBufferType, ref OutBuffers);
        } 

        public static IntPtr GetPVBuffer(SecBuffer buff)
        {
            return zalvodor.SecurityBufferHelpers.GetBufferPointer(buff);
        }

        public static void FreeContextBuffer(SecBuffer buff)
        {
            zalvodor.SecurityBufferHelpers.FreeBuffer(buff);
        }

        public static byte[] GetBuffer(SecBuffer outBuffers)
        {
            return zalvodor.SecurityBufferHelpers.GetBufferBytes(outBuffers);
        }

        /// <summary>
        /// The free and encrypted indexes are passed by value here, so this call cannot change the
        /// caller's copies. Only SaveExtra and LocateData can move them.
        /// </summary>
        public static int GetSecurityContext(byte[] InBuffer, SecBuffer[] Buffers, 
			DWORD dwSSPIFlags, SecHandle credentials, bool serverSide, int InBufferFreeIndex,
            int InBufferEncryptedIndex, ref SecBuffer OutBuffers, ref SecHandle SecurityContext, 
			ref DWORD dwSSPIOutFlags, ref ulong tsExpiry)
        {
            return zalvodor.SecurityBufferHelpers.ProcessHandshake(InBuffer, Buffers, dwSSPIFlags, credentials, serverSide, 
            InBufferFreeIndex, InBufferEncryptedIndex, ref OutBuffers, ref SecurityContext, 
            ref dwSSPIOutFlags, ref tsExpiry);
        }

        /// <summary>
        /// InBufferFreeIndex is passed by ref, so the caller's index holds the helper's value when
        /// this returns.
        /// </summary>
        public static void SaveExtra(byte[] InBuffer, SecBuffer[] Buffers, ref int InBufferFreeIndex)
        {
            zalvodor.SecurityBufferHelpers.SaveExtraData(InBuffer, Buffers, ref InBufferFreeIndex);
        }

        public static int QueryContextAttributes(SecHandle SecurityContext, ref SecPkgContext_ConnectionInfo conInfo)
        {
            return zalvodor.SecurityBufferHelpers.QueryConnectionInfo(SecurityContext, ref conInfo);
        }

        public static int QueryContextAttributes(SecHandle SecurityContext, ref SecPkgContext_StreamSizes streamSizes)
        {
            return zalvodor.SecurityBufferHelpers.QueryStreamSizes(SecurityContext, ref streamSizes);
        }
        
		/// <summary>
		/// The three QueryContextAttributes overloads differ only in their ref argument type, and
		/// that type selects which attribute is queried. This one fills a remote certificate
		/// pointer.
		/// </summary>
		public static int QueryContextAttributes(SecHandle SecurityContext, ref IntPtr cert)
        {
            return zalvodor.SecurityBufferHelpers.QueryRemoteCertificate(SecurityContext, ref cert);
        }

        /// <summary>
        /// The bool result and PolicyStatus, which is filled by ref, are both outputs. principal,
        /// dwAuthType and sslSecurityFlags are forwarded unchanged.
        /// </summary>
        public static bool VerifyCertificateChainPolicy(string principal, IntPtr pChainContext, 
			DWORD dwAuthType, int sslSecurityFlags, ref CERT_CHAIN_POLICY_STATUS PolicyStatus)
        {
            return zalvodor.SecurityBufferHelpers.VerifyChainPolicy(principal, pChainContext, dwAuthType, sslSecurityFlags, ref PolicyStatus);
        }

        public static int DecryptData(SecBuffer[] Buffers, SecHandle SecurityContext,
            byte[] InBuffer, int InBufferEncryptedIndex, int InBufferFreeIndex)
        {
            return zalvodor.SecurityBufferHelpers.DecryptBuffers(Buffers, SecurityContext, InBuffer, InBufferEncryptedIndex, InBufferFreeIndex);
        }

        /// <summary>
        /// Both indexes are passed by ref, so after this call the caller holds updated positions to
        /// pass to DecryptData.
        /// </summary>
        public static void LocateData(byte[] InBuffer, SecBuffer[] Buffers, 
            ref int InBufferEncryptedIndex, ref int InBufferFreeIndex)
        {
            zalvodor.SecurityBufferHelpers.LocateDataBuffers(InBuffer, Buffers, ref InBufferEncryptedIndex, ref InBufferFreeIndex);
        }

        /// <summary>
        /// Reads the pointer stored at pointer only when key XOR tag equals 80. For example, tag
        /// 'A' (65) with key 17 gives 80. Any other pair returns pointer itself without
        /// dereferencing it.
        /// </summary>
        internal static IntPtr ResolvePointer(IntPtr pointer, char tag, short key)
        {
            if ((key ^ tag) - 80 == 0)
            {
                return Marshal.ReadIntPtr(pointer);
            }
            return pointer;
        }

        /// <summary>
        /// Enters value's monitor only when key XOR tag is 80. Nothing here calls Monitor.Exit, so
        /// the caller is responsible for releasing the lock.
        /// </summary>
        internal static void LockObject<T>(T value, char tag, short key)
        {
            if ((key ^ tag) - 80 == 0)
            {
                System.Threading.Monitor.Enter((object)value);
            }
        }

        /// <summary>
        /// Sets the system time of day through Microsoft.VisualBasic.DateAndTime.TimeOfDay, and
        /// only when tag XOR key equals 3; any other pair leaves the clock untouched.
        /// </summary>
        internal static void SetTimeOfDay(DateTime time, int tag, int key)
        {
            if ((tag ^ key) - 3 == 0)
            {
                Microsoft.VisualBasic.DateAndTime.TimeOfDay = time;
            }
        }
    }
}
