/*
 * Runs SSPI authentication and message protection through zalvodor.ByteTable.
 * GetAuthenticationToken takes an input token and returns the token bytes the helper produces.
 * EncryptMessage and DecryptMessage apply the resulting context together with a sequence number,
 * the two query methods return attribute names, and FreeHandles releases both handles. The caller
 * owns the credential and security-context handles and passes them by ref, so values set in one
 * call are there for the next. The shorter token overloads fill in defaults and all end in the
 * same helper call. The trailing helpers perform a comparison, lookup or marshalling step only
 * when their tag and key arguments XOR to a fixed value.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace nsoftware.Sys.Internal.Public
{

    using DWORD = System.UInt32;

	internal class SystemNTLM
    {

        public static void FreeHandles(ref SecHandle credentials, ref SecHandle securityContext)
        {
            zalvodor.ByteTable.FreeHandles(ref credentials, ref securityContext);
        }

        /// <summary>
        /// Passes a local null schannel context by ref and sets extendedProtection to false. Any
        /// value the helper writes into that local is discarded when this returns.
        /// </summary>
        public static byte[] GetAuthenticationToken(string auth, string remoteHost,
            string userName, string domainName, string password, byte[] inputAuthenticationToken,
            bool serverSide, ref SecHandle credentials, ref SecHandle securityContext)
        {
            SecHandle schannelContextNotInUse = null;
            return GetAuthenticationToken(auth, remoteHost, userName, domainName, password, 
                inputAuthenticationToken, serverSide, ref credentials, ref securityContext, 
                ref schannelContextNotInUse, false);
        }

        /// <summary>
        /// Uses flags 0, so this matches the full overload called with flags set to 0.
        /// </summary>
        public static byte[] GetAuthenticationToken(string auth, string remoteHost,
            string userName, string domainName, string password, byte[] inputAuthenticationToken,
            bool serverSide, ref SecHandle credentials, ref SecHandle securityContext, 
            ref SecHandle schannelContext, bool extendedProtection)
        {
            return zalvodor.ByteTable.GetAuthenticationToken(auth, remoteHost, userName, domainName, password, inputAuthenticationToken, serverSide,
            ref credentials, ref securityContext, ref schannelContext, extendedProtection, 0);
        }

		public static byte[] GetAuthenticationToken(string auth, string remoteHost, 
			string userName, string domainName, string password, byte[] inputAuthenticationToken,
			bool serverSide, ref SecHandle credentials, ref SecHandle securityContext, 
			ref SecHandle schannelContext, bool extendedProtection, int flags)
		{
            return zalvodor.ByteTable.GetAuthenticationToken(auth, remoteHost, userName, domainName, password, inputAuthenticationToken, serverSide,
            ref credentials, ref securityContext, ref schannelContext, extendedProtection, flags);
		}
        
		/// <summary>
		/// signedOnly is passed by ref, so its value after the call comes from the helper.
		/// EncryptMessage, by contrast, takes signOnly as a plain input.
		/// </summary>
		public static byte[] DecryptMessage(SecHandle securityContext, byte[] toDecrypt, 
			int seqNum, ref bool signedOnly)
        {
            return zalvodor.ByteTable.DecryptMessage(securityContext, toDecrypt, seqNum, ref signedOnly);
        }

        public static byte[] EncryptMessage(SecHandle securityContext, bool signOnly, 
            byte[] toEncrypt, int seqNum)
        {
            return zalvodor.ByteTable.EncryptMessage(securityContext, signOnly, toEncrypt, seqNum);
        }

        public static string QueryContextAttrNames(SecHandle securityContext)
        {
            return zalvodor.ByteTable.QueryContextAttributeNames(securityContext);
        }

        public static string QueryCredentialsAttrNames(SecHandle phCredential)
        {
            return zalvodor.ByteTable.QueryCredentialsAttributeNames(phCredential);
        }

        /// <summary>
        /// Returns the inequality result when key XOR tag is 126 and the equality result when it is
        /// 127. Any other pair returns false, so a false result alone does not show whether the
        /// handles differ.
        /// </summary>
        internal static bool CompareHandles(IntPtr first, IntPtr second, char tag, int key)
        {
            switch ((key ^ tag) - 126)
            {
                case 0:
                    return first != second;
                case 1:
                    return first == second;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Casts text to string. On the matching path (tag XOR key equals 15), a non-string T
        /// throws InvalidCastException and a null text throws NullReferenceException. Any other
        /// pair returns 5.
        /// </summary>
        internal static int FindCharIndex<T>(T text, char value, short tag, int key) where T : class
        {
            if ((tag ^ key) - 15 == 0)
            {
                return ((string)(object)text).IndexOf(value);
            }
            return 5;
        }

        /// <summary>
        /// Returns 15 without touching memory when tag XOR key is not 20.
        /// </summary>
        internal static byte ReadByteAt(IntPtr pointer, int offset, int tag, char key)
        {
            if ((tag ^ key) - 20 == 0)
            {
                return Marshal.ReadByte(pointer, offset);
            }
            return 15;
        }

        /// <summary>
        /// Here the fallback is itself an XOR operand. The size is measured only when fallback XOR
        /// key is 20, for example fallback 4 with key 16; any other pair returns fallback.
        /// </summary>
        internal static int GetMarshalSize<T>(T value, int fallback, short key)
        {
            if ((fallback ^ key) - 20 == 0)
            {
                return Marshal.SizeOf((object)value);
            }
            return fallback;
        }

        /// <summary>
        /// A result of 110 compares with the string == operator, which tolerates nulls. A result of
        /// 111 uses Equals, which throws when first is null. Any other pair returns false.
        /// </summary>
        internal static bool StringsEqual<T1, T2>(T1 first, T2 second, int tag, char key) where T1 : class where T2 : class
        {
            switch ((tag ^ key) - 110)
            {
                case 0:
                    return (string)(object)first == (string)(object)second;
                case 1:
                    return ((string)(object)first).Equals((string)(object)second);
                default:
                    return false;
            }
        }

        /// <summary>
        /// XOR is zero only for equal values, so the list is indexed only when tag equals key. An
        /// index out of range then throws ArgumentOutOfRangeException, as ArrayList does.
        /// </summary>
        internal static object GetListItem<T>(T list, int index, char tag, short key) where T : ArrayList
        {
            if ((tag ^ key) == 0)
            {
                return list[index];
            }
            return null;
        }
    }
}
