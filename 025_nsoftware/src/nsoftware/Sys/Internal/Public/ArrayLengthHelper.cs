/*
 * Three internal static classes that pass calls from the library's networking and crypto code on
 * to lower-level helpers. ArrayLengthHelper forwards service-database lookups, IP address parsing,
 * ArrayList counting and removal, and function-pointer-to-delegate conversion to the framework or
 * other internal types. Ras holds one static delegate per RAS operation. Its static constructor
 * binds those delegates once to the CF or NT entry points in RasNative, chosen by the current
 * platform, and callers then invoke the fields. SystemCrypto forwards each signing, verification,
 * encryption and decryption call unchanged to CSystemCrypto. None of the classes keeps instance
 * state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using nsoftware;
#pragma warning disable 1591
namespace nsoftware.Sys.Internal.Public {
        /// <summary>
        /// Static forwarders only: each member returns exactly what the wrapped call returns and
        /// adds no checks, so any exception from the callee reaches the caller.
        /// </summary>
        internal class ArrayLengthHelper
        {
                /// <summary>
                /// Passes straight through to zalvodor.ServiceLookup; the servent comes from GetServiceByName
                /// or GetServiceByPort.
                /// </summary>
                public static string GetAliases(servent sv)
                {
                        // sv goes to GetServiceAliases as given, with no null check at this level.
                        return zalvodor.ServiceLookup.GetServiceAliases(sv);
                }

                /// <summary>
                /// Returns the servent from FindServiceByName unchanged; this and GetServiceByPort
                /// are the two sources of the servent that GetAliases expects.
                /// </summary>
                public static servent GetServiceByName(string name, string protocol)
                {
                        return zalvodor.ServiceLookup.FindServiceByName(name, protocol);
                }

                /// <summary>
                /// Port counterpart of GetServiceByName; port and protocol are forwarded without
                /// range or null checks.
                /// </summary>
                public static servent GetServiceByPort(int port, string protocol)
                {
                        return zalvodor.ServiceLookup.FindServiceByPort(port, protocol);
                }


                /// <summary>
                /// Parses text as an IPv4 or IPv6 literal into address and reports success; on
                /// failure IPAddress.TryParse sets address to null, so callers must test the return
                /// value before using address.
                /// </summary>
                internal static bool TryParseAddress<T0>(T0 text, ref IPAddress address, int key, short salt) where T0 : class
                {
                        // The cast through object compiles for any reference type T0 but throws
                        // InvalidCastException at run time unless text is actually a string; a
                        // null text casts to null and TryParse returns false.
                        return IPAddress.TryParse((string)(object)text, out address);
                }

                /// <summary>
                /// Returns ArrayList.Count, which is 0 for an empty list; a null list throws
                /// NullReferenceException.
                /// </summary>
                internal static int CountListItems<T0>(T0 list, int key, char salt) where T0 : ArrayList
                {
                        return list.Count;
                }

                /// <summary>
                /// Removes the element at index and shifts every later element down by one.
                /// </summary>
                internal static void RemoveListItemAt<T0>(T0 list, int index, int key, int salt) where T0 : ArrayList
                {
                        // ArrayList.RemoveAt throws ArgumentOutOfRangeException when index is
                        // negative or not less than Count, e.g. index 3 on a list of 3 items.
                        list.RemoveAt(index);
                }

                /// <summary>
                /// Wraps an unmanaged function pointer in a managed delegate of the given type; the
                /// resulting Delegate must be cast to that type before it can be invoked with typed
                /// arguments.
                /// </summary>
                internal static Delegate CreateDelegate<T0>(IntPtr pointer, T0 type, char salt, int key) where T0 : Type
                {
                        // GetDelegateForFunctionPointer throws ArgumentNullException for a zero
                        // pointer or null type, and ArgumentException if type is not a non-generic
                        // delegate type.
                        return Marshal.GetDelegateForFunctionPointer(pointer, (Type)(object)type);
                }
        }
} 
namespace nsoftware.Sys.Internal.Public {
        /// <summary>
        /// Hidden from IDE completion; callers reach the RAS functions only through the static
        /// delegate fields, which are bound when the class is first used.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal sealed class Ras
        {
                /// <summary>
                /// Each delegate type mirrors a Win32 RAS function signature and returns the RAS
                /// result code, where 0 means success.
                /// </summary>
                public delegate int RasConnectionNotificationDelegate(IntPtr hrasconn, IntPtr hEvent, int dwFlags);

                public delegate int RasDeleteEntryDelegate(string lpszPhonebook, string lpszEntry);

                /// <summary>
                /// lphRasConn is passed by ref so the native call can write the new connection
                /// handle back; that handle is what RasHangUp and RasGetConnectStatus later take.
                /// </summary>
                public delegate int RasDialDelegate(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn);

                public delegate int RasDialDlgDelegate(string lpszPhonebook, string lpszEntry, string lpszPhoneNumber, ref MY_RASDIALDLG lpInfo);

                /// <summary>
                /// The enumeration delegates take the buffer size in bytes by ref; if the buffer is
                /// too small, RAS writes the required size back into lpcb, so callers can allocate
                /// and call again.
                /// </summary>
                public delegate int RasEnumConnectionsDelegate(IntPtr lprasconn, ref int lpcb, out int lpcConnections);

                public delegate int RasEnumDevicesDelegate(IntPtr lpRasDevInfo, ref int lpcb, out int lpcDevices);

                public delegate int RasEnumEntriesDelegate(string reserved, string lpszPhonebook, IntPtr lprasentryname, ref int lpcb, out int lpcEntries);

                public delegate int RasGetAutodialAddressDelegate(string lpszAddress, int lpdwReserved, IntPtr lpAutoDialEntries, ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);

                public delegate int RasGetConnectStatusDelegate(IntPtr hrasconn, IntPtr lpRasConnStatus);

                public delegate int RasGetConnectionStatisticsDelegate(IntPtr hRasConn, ref RasStats lpStatistics);

                public delegate int RasGetCredentialsDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);

                public delegate int RasGetEntryDialParamsDelegate(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);

                public delegate int RasGetEntryPropertiesDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);

                /// <summary>
                /// The message is written into the caller's char array; cBufSize gives that array's
                /// capacity.
                /// </summary>
                public delegate int RasGetErrorStringDelegate(int uErrorValue, char[] lpszErrorString, [In] int cBufSize);

                public delegate int RasHangUpDelegate(IntPtr hrasconn);

                public delegate int RasSetEntryDialParamsDelegate(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);

                public delegate int RasSetEntryPropertiesDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, IntPtr lpbDeviceInfo, int dwDeviceInfoSize);

                public delegate int RasValidateEntryNameDelegate(string lpszPhonebook, string lpszEntry);

                /// <summary>
                /// Public mutable static fields; the static constructor sets each of them before
                /// any code can read it.
                /// </summary>
                public static RasDialDelegate RasDial;

                public static RasHangUpDelegate RasHangUp;

                public static RasGetErrorStringDelegate RasGetErrorString;

                public static RasEnumConnectionsDelegate RasEnumConnections;

                public static RasEnumDevicesDelegate RasEnumDevices;

                public static RasGetConnectStatusDelegate RasGetConnectStatus;

                public static RasConnectionNotificationDelegate RasConnectionNotification;

                public static RasGetCredentialsDelegate RasGetCredentials;

                public static RasGetAutodialAddressDelegate RasGetAutodialAddress;

                public static RasGetEntryDialParamsDelegate RasGetEntryDialParams;

                public static RasSetEntryDialParamsDelegate RasSetEntryDialParams;

                public static RasGetConnectionStatisticsDelegate RasGetConnectionStatistics;

                public static RasEnumEntriesDelegate RasEnumEntries;

                public static RasGetEntryPropertiesDelegate RasGetEntryProperties;

                public static RasSetEntryPropertiesDelegate RasSetEntryProperties;

                public static RasValidateEntryNameDelegate RasValidateEntryName;

                public static RasDeleteEntryDelegate RasDeleteEntry;

                public static RasDialDlgDelegate RasDialDlg;

                /// <summary>
                /// Runs once, before the first access to any Ras member, and selects one family of
                /// native entry points for the whole process.
                /// </summary>
                static Ras()
                {
                        // Each field is first reset to null, so a delegate that the chosen branch
                        // does not assign stays null.
                        RasDial = null;
                        RasHangUp = null;
                        RasGetErrorString = null;
                        RasEnumConnections = null;
                        RasEnumDevices = null;
                        RasGetConnectStatus = null;
                        RasConnectionNotification = null;
                        RasGetCredentials = null;
                        RasGetAutodialAddress = null;
                        RasGetEntryDialParams = null;
                        RasSetEntryDialParams = null;
                        RasGetConnectionStatistics = null;
                        RasEnumEntries = null;
                        RasGetEntryProperties = null;
                        RasSetEntryProperties = null;
                        RasValidateEntryName = null;
                        RasDeleteEntry = null;
                        RasDialDlg = null;
                        // The current operating system's PlatformID decides the binding below.
                        PlatformID platformID = CICMPDLL.e<OperatingSystem>(IpHelperNative.GetOperatingSystem(549, '\u027B'), 'τ', 934);
                        // Only PlatformID.WinCE selects the CF entry points; every other value,
                        // such as Win32NT, takes the NT branch.
                        if (platformID == PlatformID.WinCE)
                        {
                                // This branch binds 17 of the 18 fields; RasDialDlg is not set
                                // here and stays null on WinCE, so callers must check it for null
                                // before invoking it.
                                RasDial = RasNative.RasDialHelperCF;
                                RasHangUp = RasNative.RasHangUpCF;
                                RasGetErrorString = RasNative.RasGetErrorStringCF;
                                RasEnumConnections = RasNative.RasEnumConnectionsCF;
                                RasEnumDevices = RasNative.RasEnumDevicesCF;
                                RasGetConnectStatus = RasNative.RasGetConnectStatusCF;
                                RasConnectionNotification = RasNative.RasConnectionNotificationCF;
                                RasGetCredentials = RasNative.RasGetCredentialsCF;
                                RasGetAutodialAddress = RasNative.RasGetAutodialAddressCF;
                                RasGetEntryDialParams = RasNative.RasGetEntryDialParamsCF;
                                RasSetEntryDialParams = RasNative.RasSetEntryDialParamsCF;
                                RasGetConnectionStatistics = RasNative.RasGetConnectionStatisticsCF;
                                RasEnumEntries = RasNative.RasEnumEntriesCF;
                                RasGetEntryProperties = RasNative.RasGetEntryPropertiesCF;
                                RasSetEntryProperties = RasNative.RasSetEntryPropertiesCF;
                                RasValidateEntryName = RasNative.RasValidateEntryNameCF;
                                RasDeleteEntry = RasNative.RasDeleteEntryCF;
                        }
                        else
                        {
                                // This branch binds all 18 fields, including RasDialDlg.
                                RasDial = RasNative.RasDialHelperNT;
                                RasHangUp = RasNative.RasHangUpNT;
                                RasGetErrorString = RasNative.RasGetErrorStringNT;
                                RasEnumConnections = RasNative.RasEnumConnectionsNT;
                                RasEnumDevices = RasNative.RasEnumDevicesNT;
                                RasGetConnectStatus = RasNative.RasGetConnectStatusNT;
                                RasConnectionNotification = RasNative.RasConnectionNotificationNT;
                                RasGetCredentials = RasNative.RasGetCredentialsNT;
                                RasGetAutodialAddress = RasNative.RasGetAutodialAddressNT;
                                RasGetEntryDialParams = RasNative.RasGetEntryDialParamsNT;
                                RasSetEntryDialParams = RasNative.RasSetEntryDialParamsNT;
                                RasGetConnectionStatistics = RasNative.RasGetConnectionStatisticsNT;
                                RasEnumEntries = RasNative.RasEnumEntriesNT;
                                RasGetEntryProperties = RasNative.RasGetEntryPropertiesNT;
                                RasSetEntryProperties = RasNative.RasSetEntryPropertiesNT;
                                RasValidateEntryName = RasNative.RasValidateEntryNameNT;
                                RasDeleteEntry = RasNative.RasDeleteEntryNT;
                                RasDialDlg = RasNative.RasDialDlgNT;
                        }
                }
        }
} 
namespace nsoftware.Sys.Internal.Public {
        /// <summary>
        /// Hidden from IDE completion; each method forwards its arguments unchanged to the method
        /// of the same name on CSystemCrypto and returns that result.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal class SystemCrypto
        {
                /// <summary>
                /// Same shape as the CryptoAPI signer-certificate lookup callback: it receives the
                /// caller's argument, the encoding type, the signer identifier and the message's
                /// certificate store, and returns a certificate context pointer.
                /// </summary>
                public delegate IntPtr CryptGetSignerCertificateCallbackDelegate(IntPtr pvGetArg, uint dwCertEncodingType, IntPtr pSignerId, IntPtr hMsgCertStore);
                internal static int[] CryptoTable;
                /// <summary>
                /// This overload passes cbMsg by ref so the callee can report a length back through
                /// it; ppSignerCert is passed through as a raw pointer.
                /// </summary>
                public static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex, byte[] message, ref int cbMsg, IntPtr ppSignerCert)
                {
                        return CSystemCrypto.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, message, ref cbMsg, ppSignerCert);
                }

                /// <summary>
                /// Unlike the first overload, this one also passes the output buffer msgbuf and
                /// takes cbMsg by value, so no length is reported back through it.
                /// </summary>
                public static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex, byte[] message, byte[] msgbuf, int cbMsg, IntPtr ppSignerCert)
                {
                        return CSystemCrypto.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, message, msgbuf, cbMsg, ppSignerCert);
                }

                /// <summary>
                /// Checks a detached signature in sig against the separately supplied content msg
                /// of cbMsg bytes.
                /// </summary>
                public static bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint dwSignerIndex, byte[] sig, byte[] msg, int cbMsg, IntPtr ppSignerCert)
                {
                        return CSystemCrypto.CryptVerifyDetachedMessageSignature(ref pVerifyPara, dwSignerIndex, sig, msg, cbMsg, ppSignerCert);
                }

                /// <summary>
                /// Encrypts blockToEncrypt for the recipient certificate handles in recCerts,
                /// passing the algorithm identifier bytes, key bit length and provider choice
                /// through to the callee.
                /// </summary>
                public static byte[] EncryptData(byte[] encryptingAlg, byte[] blockToEncrypt, IntPtr[] recCerts, int encryptingAlgorithmBitLen, SMIMECryptProv prov)
                {
                        return CSystemCrypto.EncryptData(encryptingAlg, blockToEncrypt, recCerts, encryptingAlgorithmBitLen, prov);
                }

                /// <summary>
                /// detachedSignature and includeCert are handed through unchanged, as are
                /// ignoredPrecomputedHash and the hash algorithm bytes.
                /// </summary>
                public static byte[] SignMessageCore(byte[] blockToSign, byte[] ignoredPrecomputedHash, IntPtr certHandle, bool includeCert, byte[] hashAlgorithm, bool detachedSignature)
                {
                        return CSystemCrypto.SignMessageCore(blockToSign, ignoredPrecomputedHash, certHandle, includeCert, hashAlgorithm, detachedSignature);
                }

                /// <summary>
                /// Decrypts decodedMessage using the certificate store at certStorePtr and returns
                /// the resulting bytes.
                /// </summary>
                public static byte[] DecryptData(byte[] decodedMessage, IntPtr certStorePtr)
                {
                        return CSystemCrypto.DecryptData(decodedMessage, certStorePtr);
                }

                /// <summary>
                /// Signs toSign with the key of certHandle; hashAlgorithm is forwarded as an int.
                /// </summary>
                public static byte[] SignHash(byte[] toSign, IntPtr certHandle, int hashAlgorithm)
                {
                        return CSystemCrypto.SignHash(toSign, certHandle, hashAlgorithm);
                }
        }
} 
