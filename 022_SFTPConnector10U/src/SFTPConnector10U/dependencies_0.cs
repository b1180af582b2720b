/*
 * Implements the hashing, key expansion, signing and key lookup steps of an SSL 3.0 and TLS
 * 1.0–1.2 handshake, plus parsing of distinguished names to match a certificate's common name.
 * TlsCrypto holds stateless helpers and the ASCII label constants that TlsConnection feeds into
 * its key expansions and Finished label selection. TlsConnection keeps one connection's state in
 * public fields (role, version, randoms, master secret, certificates, HashVariant) and routes each
 * operation by it. ProtocolVersion picks the SSL 3.0 or TLS path, HashVariant picks SHA-256 or
 * MD5+SHA1, and IsClient decides which of ReadState and WriteState receives key material and which
 * Finished label applies. ComputeHashVariant reads ProtocolVersion, so the version must be set
 * first; until then HashVariant stays 0. A 512-bit RSA key is generated lazily once and shared by
 * every connection, and HmacMd5Hash supplies the MD5 half of the TLS 1.0 expansion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
    /// <summary>Crypto helpers and constant labels used by the TLS layer</summary>
    internal sealed class TlsCrypto
    {
        /// <summary>Concatenates two byte arrays</summary>
        internal static byte[] ConcatBytes(byte[] inByte1, byte[] inByte2)
        {
            // Allocates one array sized to the sum of both lengths, copies inByte1 at offset 0 and
            // inByte2 right after it. For lengths 3 and 2 the result has 5 bytes, with inByte2
            // starting at index 3. Neither input may be null, since both lengths are read before
            // anything is copied.
            System.Array array = new byte[inByte1.Length + inByte2.Length];
            NetworkHelpers.CopyArray(inByte1, 0, (byte[]) array, 0, inByte1.Length);
            NetworkHelpers.CopyArray(inByte2, 0, (byte[]) array as byte[], inByte1.Length, inByte2.Length);
            object obj = (byte[]) array as byte[];
            return (byte[]) obj;
        }
        
        /// <summary>Concatenates three byte arrays</summary>
        internal static byte[] ConcatThreeBytes(byte[] inByte1, byte[] inByte2, byte[] inByte3)
        {
            // Same layout rule for three parts: each array starts where the previous one ends.
            // With lengths 2, 3 and 4, the parts land at offsets 0, 2 and 5 of a 9-byte result.
            object obj = new byte[inByte1.Length + inByte2.Length + inByte3.Length];
            NetworkHelpers.CopyArray(inByte1, 0, obj as byte[], 0, inByte1.Length);
            NetworkHelpers.CopyArray(inByte2, 0, obj as byte[], inByte1.Length, inByte2.Length);
            NetworkHelpers.CopyArray(inByte3, 0, (byte[]) obj, inByte1.Length + inByte2.Length, inByte3.Length);
            object result = obj as byte[];
            return result as byte[];
        }

        /// <summary>
        /// Returns an Alert description string from an enumerated value.
        /// </summary>
        /// <param name="alertValue">Value to lookup alert description</param>
        /// <returns>String representing an alerts description</returns>
        internal static string GetAlertMessage(int alertValue)
        {
            string message;
            // Maps the one-byte alert description codes to their names by exact match; gaps such
            // as 1–9 or 101 are not listed.
            switch (alertValue)
            {
            case 0:
                message = "CLOSE_NOTIFY";
                break;
            case 10:
                message = "UNEXPECTED_MESSAGE";
                break;
            case 20:
                message = "BAD_RECORD_MAC";
                break;
            case 21:
                message = "DECRYPTION_FAILED";
                break;
            case 22:
                message = "RECORD_OVERFLOW";
                break;
            case 30:
                message = "DECOMPRESSION_FAILURE";
                break;
            case 40:
                message = "HANDSHAKE_FAILURE";
                break;
            case 41:
                message = "NO_CERTIFICATE_RESERVED";
                break;
            case 42:
                message = "BAD_CERTIFICATE";
                break;
            case 43:
                message = "UNSUPPORTED_CERTIFICATE";
                break;
            case 44:
                message = "CERTIFICATE_REVOKED";
                break;
            case 45:
                message = "CERTIFICATE_EXPIRED";
                break;
            case 46:
                message = "CERTIFICATE_UNKNOWN";
                break;
            case 47:
                message = "ILLEGAL_PARAMETER";
                break;
            case 48:
                message = "UNKNOWN_CA";
                break;
            case 49:
                message = "ACCESS_DENIED";
                break;
            case 50:
                message = "DECODE_ERROR";
                break;
            case 51:
                message = "DECRYPT_ERROR";
                break;
            case 60:
                message = "EXPORT_RESTRICTION_RESERVED";
                break;
            case 70:
                message = "PROTOCOL_VERSION";
                break;
            case 71:
                message = "INSUFFICIENT_SECURITY";
                break;
            case 80:
                message = "INTERNAL_ERROR";
                break;
            case 90:
                message = "USER_CANCELED";
                break;
            case 100:
                message = "NO_RENEGOTIATION";
                break;
            // Every unlisted code, e.g. 1 or 255, gets this default string, so the method never
            // returns null.
            default:
                message = "UNKOWN_ALERT";
                break;
            }
            return message;
        }

        /// <summary>
        /// Returns whether the value lies within 20 to 23
        /// </summary>
        internal static bool IsNonRecordContentType(byte b)
        {
            bool flag;
            // flag2 is true outside the range, so the result is true only for 20, 21, 22 and 23,
            // with both ends included; 19 and 24 give false.
            bool flag2 = b < 20 || b > 23;
            if (!flag2)
            {
                flag = true;
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Parses a hexadecimal string
        /// </summary>
        internal static int ParseHexInt(string s)
        {
            // Radix 16 is passed along with s. Any parse failure comes from StringParser.v
            // unchanged, since nothing here catches it.
            int num = StringParser.v<string>(s, 16, 702, '˥');
            return num;
        }

        /// <summary>
        /// checks if parameter is a character that may be escaped in a distinguished name
        /// </summary>
        /// <param name="c">Character to check</param>
        /// <returns>boolean</returns>
        internal static bool IsSpecialDnChar(char c)
        {
            bool flag;
            // Matches the nine punctuation characters in the switch, plus the double quote in the
            // default branch. SplitDistinguishedName uses this to decide whether the character
            // after a backslash is taken literally or as the first of two hex digits.
            switch (c)
            {
            case ',':
            case '=':
            case '+':
            case '<':
            case '>':
            case '#':
            case ':':
            case ';':
            case '\\':
                flag = true;
                break;
            default:
                flag = c == '"';
                break;
            }
            return flag;
        }

        /// <summary>
        /// Parses a certificate subject name into its specific components,
        /// handling escaped characters and quoted strings
        /// </summary>
        /// <param name="s">Distinguished name to parse</param>
        /// <returns>List containing the distinguished name components</returns>
        internal static ObjectList SplitDistinguishedName(string s)
        {
            // Text of the component being built; it is trimmed and moved into the list at each
            // separating comma and at the end.
            object obj = "";
            // Finished components, in the order they appear in s.
            System.Collections.ArrayList arrayList = new ObjectList();
            // Set after a backslash until the escaped character, or both hex digits, have been
            // consumed.
            bool flag = false;
            // True between an opening and a closing double quote; commas inside quotes do not
            // split components.
            bool flag2 = false;
            // Buffer for the first hex digit of an escape; it is cleared at every new backslash.
            System.Collections.Generic.IEnumerable<char> enumerable = "";
            // Walks s one character at a time. Example: CN=a\,b, O="x, y" yields CN=a,b and O=x,
            // y, because neither the escaped comma nor the quoted comma ends a component.
            for (int i = 0; i < s.Length; i++)
            {
                char c = SocketChannelBase.ReadCharAt<string>(s, i, 'ű', 295);
                // Inside quotes, a pending escape takes the next character literally, whatever it
                // is. A backslash starts an escape, a closing quote leaves quoted mode, and
                // everything else, commas included, is kept.
                bool flag3 = !flag2;
                if (!flag3)
                {
                    flag3 = !flag;
                    if (!flag3)
                    {
                        // Quoted text has no hex form: any escaped character, special or not, is
                        // appended as is.
                        obj = RandomSource.JoinValues<object, object>((string) obj, c, 'ϴ', 941);
                        flag = false;
                    }
                    else
                    {
                        flag3 = !(c == '\\');
                        if (!flag3)
                        {
                            flag = true;
                        }
                        else
                        {
                            flag3 = !(c == '"');
                            if (!flag3)
                            {
                                // The closing quote itself is not stored in the component.
                                flag2 = false;
                            }
                            else
                            {
                                obj = RandomSource.JoinValues<object, object>(obj as string, c, 'η', 1006);
                            }
                        }
                    }
                }
                else
                {
                    // Outside quotes with a pending escape, a special character is taken
                    // literally; anything else is treated as one digit of a two-digit hex pair.
                    flag3 = !flag;
                    if (!flag3)
                    {
                        flag3 = !IsSpecialDnChar(c);
                        if (!flag3)
                        {
                            obj = RandomSource.JoinValues<object, object>(obj as string, c, 'ȇ', 606);
                            flag = false;
                        }
                        else
                        {
                            // An empty buffer means this is the first digit, which is only stored.
                            // The second digit completes the pair, ParseHexInt turns the pair into
                            // a number, and that number is appended as a single character, ending
                            // the escape.
                            flag3 = !(HttpFileReceiver.GetStringLength<string>((string) enumerable, 625, 'Ȥ') == 0);
                            if (!flag3)
                            {
                                enumerable = RandomSource.JoinValues<object, object>(enumerable as string, c, 'ʖ', 719);
                            }
                            else
                            {
                                enumerable = RandomSource.JoinValues<object, object>(enumerable as string, c, '\u0089', 208);
                                obj = RandomSource.JoinValues<object, object>(obj as string, (char) ParseHexInt((string) enumerable), '͡', 824);
                                flag = false;
                            }
                        }
                    }
                    else
                    {
                        // An unquoted, unescaped comma ends the component. The component is
                        // trimmed and added even when empty, so ",," adds two empty entries.
                        flag3 = !(c == ',');
                        if (!flag3)
                        {
                            CipherDecryptor.AppendItem<System.Collections.ArrayList, object>((ObjectList) arrayList, PbkdfKeyDeriver.TrimString<string>(obj as string, 908, 955), '\u008E', '°');
                            obj = "";
                        }
                        else
                        {
                            flag3 = !(c == '\\');
                            if (!flag3)
                            {
                                flag = true;
                                // Clearing here keeps a digit left from an earlier escape from
                                // pairing with a digit of the new one.
                                enumerable = "";
                            }
                            else
                            {
                                flag3 = !(c == '"');
                                if (!flag3)
                                {
                                    // The opening quote switches to quoted mode and is not stored.
                                    flag2 = true;
                                }
                                else
                                {
                                    obj = RandomSource.JoinValues<object, object>((string) obj, c, 'Ɯ', 453);
                                }
                            }
                        }
                    }
                }
            }
            // Adds the last component only when it is non-empty. A trailing backslash, or a lone
            // hex digit at the end of s, is dropped, because nothing appends it after the loop.
            if (((string) obj).Length > 0)
            {
                ((ObjectList) arrayList).Add((obj as string).Trim());
            }
            return (ObjectList) arrayList;
        }
        
        /// <summary>
        /// Searches a distinguished name for a CN component matching a value
        /// </summary>
        /// <param name="s">Distinguished name (i.e subject name of a cert) to search</param>
        /// <param name="s2">Value to compare with the CN components</param>
        /// <returns>true if a CN component matches s2</returns>
        internal static bool HasCommonNameMatch(string s, string s2)
        {
            // Splits s and scans the components in order. Each component is passed through
            // ReadEnvironmentVariable, and the result is tested for the prefix "cn=". An empty s
            // gives an empty list and so false.
            object obj = SplitDistinguishedName(s);
            for (int num = 0; num < ((ObjectList) obj).GetCount(); num++)
            {
                System.IEquatable<string> equatable = SetOfAttributeEntries.ReadEnvironmentVariable<string>((string) ((ObjectList) obj).GetElementAt(num), 744, 668);
                bool flag = !NameComponent.CheckPrefix<string, string>((string) (object) equatable, "cn=", 'ͱ', '̾');
                if (!flag)
                {
                    // The first component with the prefix decides the answer: its text after the
                    // three prefix characters is compared with s2 by StringJoiner2.D. Because this
                    // returns from inside the loop, a later CN component is never checked, even if
                    // it would match.
                    return StringJoiner2.D(s2, PemCodec.SubstringFrom((string) (object) equatable, 3), true);
                }
            }
            return false;
        }
        
        /// <summary>
        /// Label bytes are built once from fixed strings and shared by all connections.
        /// GetFinishedLabel hands out these same array instances, so callers must not write into
        /// them.
        /// </summary>
        public static byte[] MasterSecretLabel = PemCodec.EncodeAsciiOrLatin1("master secret");
        
        public static byte[] ClientFinishedLabel = PemCodec.EncodeAsciiOrLatin1("client finished");
        
        public static byte[] ServerFinishedLabel = PemCodec.EncodeAsciiOrLatin1("server finished");
        
        public static byte[] KeyExpansionLabel = PemCodec.EncodeAsciiOrLatin1("key expansion");
        
        public static byte[] ClientWriteKeyLabel = PemCodec.EncodeAsciiOrLatin1("client write key");
        
        public static byte[] ServerWriteKeyLabel = PemCodec.EncodeAsciiOrLatin1("server write key");
        
        public static byte[] IvBlockLabel = PemCodec.EncodeAsciiOrLatin1("IV block");
        
        /// <summary>
        /// Four-byte sender markers that GetFinishedLabel uses instead of the Finished strings when
        /// the protocol is SSL 3.0.
        /// </summary>
        public static byte[] ClientSenderLabel = PemCodec.EncodeAsciiOrLatin1("CLNT");
        
        public static byte[] ServerSenderLabel = PemCodec.EncodeAsciiOrLatin1("SRVR");
        
        /// <summary>
        /// Has no initializer, so it stays 0.
        /// </summary>
        public static uint NoErrorCode;
        
        public static uint ErrorCodeFirst = 2148204801u;
        
        public static uint ErrorCodeSecond = 2148204809u;
    }
    /// <summary>
    /// Methods read the public fields at call time, so each result depends on ProtocolVersion,
    /// HashVariant, IsClient and the certificates having been set beforehand.
    /// </summary>
    internal sealed class TlsConnection
    {
        /// <summary> indicates if the connection is for the client or the server </summary>
        public bool IsClient;
        
        /// <summary>
        /// Starts false and is carried over by CopyFrom; no method of this class reads it.
        /// </summary>
        public bool IsResumed;
        
        /// <summary> The negotiated protocol version </summary>
        public short ProtocolVersion;
        
        /// <summary>
        /// Carried over by CopyFrom; no method of this class reads it.
        /// </summary>
        public short CipherSuiteId;
        
        /// <summary> client random value</summary>
        public byte[] ClientRandom;
        
        /// <summary> server random value</summary>
        public byte[] ServerRandom;
        
        /// <summary> master secret</summary>
        public byte[] MasterSecret;
        
        /// <summary>
        /// Carried over by CopyFrom; no method of this class fills or reads it.
        /// </summary>
        public byte[] KeyBlock;
        
        /// <summary> the local certificate </summary>
        public Certificate LocalCertificate;
        
        /// <summary> TLS digest type - 0 for MD5+SHA1 or 1 for SHA256</summary>
        public int HashVariant;
        
        /// <summary> the remote certificate (chain)</summary>
        public Certificate RemoteCertificate;
        
        /// <summary>
        /// Override for the RSA public key. While hasRemoteRsaParameters is set,
        /// GetRsaPublicParameters returns this value for any RSA certificate it is asked about,
        /// local or remote.
        /// </summary>
        private System.Security.Cryptography.RSAParameters remoteRsaParameters;
        
        /// <summary>
        /// When not null, GetPublicKeySize reports this object's key size instead of reading any
        /// certificate.
        /// </summary>
        public DiffieHellmanBase SessionCache;
        
        /// <summary>
        /// The two roles map key material onto ReadState and WriteState in opposite ways; see the
        /// three Set...KeyMaterial methods.
        /// </summary>
        public SftpSession ReadState;
        
        public SftpSession WriteState;
        
        /// <summary> the 512 bit RSA parameters used for export key exchange</summary>
        private static System.Security.Cryptography.RSAParameters exportRsaParameters;
        
        /// <summary>
        /// Static, so a single lock guards the one-time generation for all connections.
        /// </summary>
        private static object exportLock = new object();
        
        /// <summary> For when existing RSA params have been set</summary>
        private FormatBase.FlagBox hasRemoteRsaParameters;
        
        /// <summary>
        /// Set to true only after exportRsaParameters has been assigned, so a true value means the
        /// parameters can be read.
        /// </summary>
        private static bool exportParametersGenerated = false;

        /// <summary>
        /// ProtocolVersion and CipherSuiteId stay 0, so every version check below is false until
        /// ProtocolVersion is assigned. Each instance gets its own FlagBox and its own read and
        /// write states.
        /// </summary>
        public TlsConnection()
        {
            hasRemoteRsaParameters = new FormatBase.FlagBox();
            IsClient = true;
            IsResumed = false;
            LocalCertificate = null;
            HashVariant = 0;
            bool flag = false;
            hasRemoteRsaParameters.L = flag;
            ReadState = new SftpSession();
            WriteState = new SftpSession();
        }
        
        /// <summary>
        /// determines if ssl 3.0 is used during the session
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsSsl3()
        {
            // Versions are compared as the 16-bit wire value, with major version 3 in the high
            // byte: 768 is 0x0300.
            bool flag = ProtocolVersion == 768;
            return flag;
        }

        /// <summary>
        /// determines if the version of the protocol is higher or equal to 3.1
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsTls10OrLater()
        {
            // 769 is 0x0301; 770 and 771 pass as well.
            bool flag = ProtocolVersion >= 769;
            return flag;
        }

        /// <summary>
        /// determines if the version of the protocol is higher or equal to 3.2
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsTls11OrLater()
        {
            // 770 is 0x0302, so 769 fails and 771 passes.
            bool flag = ProtocolVersion >= 770;
            return flag;
        }

        /// <summary>
        /// determines if the version of the protocol is 3.3
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsTls12()
        {
            // Exact match on 771 (0x0303); any higher value gives false here.
            bool flag = ProtocolVersion == 771;
            return flag;
        }

        public bool IsWriteStateReady()
        {
            // Passes through WriteState.IsFaulted unchanged.
            bool flag = WriteState.IsFaulted();
            return flag;
        }
        
        public bool IsReadStateReady()
        {
            // Passes through ReadState.IsFaulted unchanged.
            bool flag = ReadState.IsFaulted();
            return flag;
        }
        
        /// <summary>
        /// Sets the RSA parameters to use instead of the keys in the certificate
        /// </summary>
        /// <param name="keys">The parameters</param>
        public void SetRemotePublicKey(System.Security.Cryptography.RSAParameters keys)
        {
            // Stores the keys and raises the flag, so later calls to GetRsaPublicParameters return
            // these keys instead of reading a certificate. Only CopyFrom can change the flag
            // afterwards, by taking over another instance's value.
            remoteRsaParameters = keys;
            TlsConnection connection = this;
            bool flag = true;
            connection.hasRemoteRsaParameters.L = flag;
        }
        
        /// <summary>
        /// Gets the public key length
        /// </summary>
        /// <returns>Length in bits</returns>
        public int GetPublicKeySize()
        {
            System.Security.Cryptography.RSAParameters rSAParameters;
            int num;
            // Chooses the size in priority order: SessionCache's key size when it is set, then 512
            // when HasLargeRemoteKey is true, otherwise the modulus of a certificate. A client
            // reads its LocalCertificate public key; a server reads the RemoteCertificate private
            // key.
            bool flag = SessionCache == null;
            if (!flag)
            {
                num = SessionCache.GetKeySize();
            }
            else
            {
                flag = !this.HasLargeRemoteKey();
                if (!flag)
                {
                    // Same case in which EncryptPreMasterSecret swaps in the shared 512-bit export
                    // key.
                    num = 512;
                }
                else
                {
                    try
                    {
                        rSAParameters = this.IsClient ? this.GetRsaPublicParameters(this.LocalCertificate) : this.GetRsaPrivateParameters(this.RemoteCertificate);
                        // The modulus is wrapped as a BigNumber with sign argument 1, and its w()
                        // result is the reported size.
                        num = new BigNumber(1, rSAParameters.Modulus).w();
                    }
                    catch (Exception)
                    {
                        // Any failure, such as a missing certificate, yields 0 instead of an
                        // exception.
                        num = 0;
                    }
                }
            }
            return num;
        }
        
        public void SetWriteKeyMaterial(byte[] b, byte[] d)
        {
            // A server hands b and d to WriteState; a client hands them to ReadState.
            bool flag = !this.IsClient;
            if (!flag)
            {
                this.WriteState.Send(b, d);
            }
            else
            {
                this.ReadState.Send(b, d);
            }
        }

        public void SetReadKeyMaterial(byte[] b, byte[] d)
        {
            // Opposite mapping to SetWriteKeyMaterial: a server uses ReadState, a client uses
            // WriteState.
            bool flag = !this.IsClient;
            if (!flag)
            {
                this.ReadState.Send(b, d);
            }
            else
            {
                this.WriteState.Send(b, d);
            }
        }

        public void SetBothKeyMaterial(byte[] b, byte[] d)
        {
            // Splits the pair by role: a server gives d to ReadState and b to WriteState, while a
            // client gives b to ReadState and d to WriteState. So if both peers call this with the
            // same b and d, b is read by the client and written by the server.
            bool flag = !this.IsClient;
            if (!flag)
            {
                this.ReadState.Write(d);
                this.WriteState.Write(b);
            }
            else
            {
                this.ReadState.Write(b);
                this.WriteState.Write(d);
            }
        }

        public void ComputeHashVariant()
        {
            // Derived from ReadState's transport for the current ProtocolVersion. ComputePrf,
            // ComputeFinishedHash and ComputeCertificateVerify all branch on the result.
            this.HashVariant = this.ReadState.Transport.r(this.ProtocolVersion);
        }

        /// <summary>
        /// Hashes the handshake data with the negotiated digest
        /// </summary>
        public byte[] ComputeFinishedHash(byte[] b)
        {
            System.Array array;
            // Variant 1 hashes b with SHA256 and variant 0 with the combined MD5SHA1 algorithm.
            // Any other value throws, so HashVariant must be 0 or 1 before a Finished hash is
            // built.
            switch (this.HashVariant)
            {
            case 1:
                array = HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(CryptoHelper.v("SHA256"), b, 948, 1001);
                break;
            case 0:
                array = HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(CryptoHelper.d("MD5SHA1"), b, 41, 116);
                break;
            default:
                throw new SftpException2(276, "Unsupported TLS version.");
            }
            return (byte[]) array;
        }

        /// <summary>
        /// Get the correct finished block bytes to be verified
        /// </summary>
        public byte[] GetFinishedLabel(bool flag2)
        {
            System.Array array;
            // flag2 true selects this side's own label (the client label for a client); false
            // selects the peer's label. SSL 3.0 uses the four-byte sender markers, later versions
            // the Finished strings. For example, a TLS server with flag2 false gets
            // ClientFinishedLabel.
            bool flag = !flag2;
            if (!flag)
            {
                flag = !this.IsSsl3();
                if (!flag)
                {
                    array = this.IsClient ? TlsCrypto.ClientSenderLabel : TlsCrypto.ServerSenderLabel;
                }
                else
                {
                    array = this.IsClient ? TlsCrypto.ClientFinishedLabel : TlsCrypto.ServerFinishedLabel;
                }
            }
            else
            {
                flag = !this.IsSsl3();
                if (!flag)
                {
                    array = this.IsClient ? TlsCrypto.ServerSenderLabel : TlsCrypto.ClientSenderLabel;
                }
                else
                {
                    array = this.IsClient ? TlsCrypto.ServerFinishedLabel : TlsCrypto.ClientFinishedLabel;
                }
            }
            return (byte[]) array;
        }

        public CacheEntry CreateSecurityParameters()
        {
            // Built from whatever ClientRandom and ServerRandom hold at call time, so both should
            // be set first.
            object obj = new CacheEntry(this.ClientRandom, this.ServerRandom);
            return (CacheEntry) obj;
        }
        
        /// <summary>
        /// Copies the state of another instance
        /// </summary>
        public void CopyFrom(TlsConnection obj)
        {
            // Assigns the other instance's arrays and certificates by reference, so both instances
            // share them. IsClient, SessionCache, ReadState and WriteState are not copied, so this
            // instance keeps its own role and record states.
            MasterSecret = obj.MasterSecret;
            CipherSuiteId = obj.CipherSuiteId;
            IsResumed = obj.IsResumed;
            ServerRandom = obj.ServerRandom;
            remoteRsaParameters = obj.remoteRsaParameters;
            TlsConnection connection = this;
            // Only the bool value moves into this instance's own FlagBox, so later changes to
            // obj's flag do not reach this one.
            bool flag = obj.hasRemoteRsaParameters.L;
            connection.hasRemoteRsaParameters.L = flag;
            this.RemoteCertificate = obj.RemoteCertificate;
            LocalCertificate = obj.LocalCertificate;
            ProtocolVersion = obj.ProtocolVersion;
            KeyBlock = obj.KeyBlock;
            ClientRandom = obj.ClientRandom;
            HashVariant = obj.HashVariant;
        }

        public bool HasLargeRemoteKey()
        {
            System.Security.Cryptography.RSAParameters rSAParameters;
            bool result;
            // Returns false whenever ReadState.Transport.fd() is false, without looking at the
            // certificate. Otherwise a missing RemoteCertificate counts as true, and so does a key
            // whose reading throws CryptographicException.
            bool flag = !this.ReadState.Transport.fd();
            if (!flag)
            {
                flag = this.RemoteCertificate == null;
                if (!flag)
                {
                    try
                    {
                        rSAParameters = this.GetRsaPrivateParameters(this.RemoteCertificate);
                        // True only when the measured modulus size exceeds 512; exactly 512 gives
                        // false.
                        result = new BigNumber(1, rSAParameters.Modulus).w() > 512;
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns 512 bit RSA key parameters, generated once.
        /// </summary>
        /// <returns>RSAParameters</returns>
        public static System.Security.Cryptography.RSAParameters GenerateExportRsaParameters()
        {
            System.Security.Cryptography.RSAParameters result;
            // Checks the flag before locking so that calls after generation skip the lock. It
            // checks again under the lock, so two threads that both passed the first check
            // generate only once.
            bool flag = TlsConnection.exportParametersGenerated;
            if (!flag)
            {
                object lockObject = TlsConnection.exportLock;
                ArchiveSettings.EnterLock<object>(lockObject, 40, 95);
                try
                {
                    object obj;
                    flag = TlsConnection.exportParametersGenerated;
                    if (!flag)
                    {
                        // Creates an RSA object, sizes it to 512 bits through CryptoHelper.x, and
                        // exports its parameters into the shared static field before raising the
                        // flag.
                        obj = (System.Security.Cryptography.RSA) (object) CryptoHelper.P("RSA");
                        CryptoHelper.x(obj as System.Security.Cryptography.RSA, 512);
                        TlsConnection.exportRsaParameters = RsaKeyEncoder.ExportRsaParameters<System.Security.Cryptography.RSA>(obj as System.Security.Cryptography.RSA, true, 762, 728);
                        TlsConnection.exportParametersGenerated = true;
                    }
                }
                finally
                {
                    // Released in finally, so a failure during generation does not leave the lock
                    // held; the flag then stays false and the next call tries again.
                    NamedAddress.Unlock<object>(lockObject, 62, 81);
                }
            }
            // Once generated, every later call in the process gets the same parameters.
            result = TlsConnection.exportRsaParameters;
            return result;
        }

        public byte[] ComputeKeyedPrf(byte[] b, byte[] d, byte[] e, int f)
        {
            object obj = e;
            System.Array array;
            // An empty label d makes e alone the seed; otherwise the seed is d followed by e. A
            // 13-byte label such as "key expansion" with a 64-byte seed gives a 77-byte seed.
            bool flag = d.Length <= 0;
            if (!flag)
            {
                obj = TlsCrypto.ConcatBytes(d, e);
            }
            array = this.ComputePrf(b, obj as byte[], f);
            return (byte[]) array as byte[];
        }
        
        /// <summary>
        /// Expands a secret with the key expansion of the negotiated protocol
        /// </summary>
        public byte[] ComputePrf(byte[] b, byte[] d, int e)
        {
            object obj;
            // SSL 3.0 takes precedence over HashVariant. For other versions, variant 1 selects the
            // HMAC-SHA256 expansion and every other value the TLS 1.0 MD5/SHA-1 split.
            bool flag = !this.IsSsl3();
            if (!flag)
            {
                obj = this.ComputeSsl3Prf(b, d, e);
            }
            else
            {
                flag = !(this.HashVariant == 1);
                if (!flag)
                {
                    obj = this.ComputeHmacPrf(b, d, e);
                }
                else
                {
                    obj = this.ComputeTls10Prf(b, d, e);
                }
            }
            return (byte[]) obj;
        }

        /// <summary>
        /// Computes the TLS 1.2 secret key expansion
        /// </summary>
        /// <param name="b">the secret</param>
        /// <param name="d">the seed</param>
        /// <param name="e">the length to expand to</param>
        public byte[] ComputeHmacPrf(byte[] b, byte[] d, int e)
        {
            // The secret b becomes the HMAC key, and ComputeTls12Prf runs the expansion with it.
            System.Security.Cryptography.KeyedHashAlgorithm keyedHashAlgorithm = new HmacSha256(b);
            System.Array array = this.ComputeTls12Prf((HmacBase) keyedHashAlgorithm, d, e);
            return (byte[]) array as byte[];
        }
        
        /// <summary>
        /// Computes the TLS 1.0 secret key expansion
        /// </summary>
        /// <param name="b">the secret</param>
        /// <param name="d">the seed</param>
        /// <param name="e">the length to expand to</param>
        public byte[] ComputeTls10Prf(byte[] b, byte[] d, int e)
        {
            // Splits the secret into two pieces of num2 bytes: the first starts at byte 0, the
            // second ends at the last byte. A 48-byte secret gives bytes 0–23 and 24–47; if num2
            // is more than half the length, the two pieces share middle bytes.
            int num = b.Length;
            int num2 = (int) AesCipher.ComputeCeilingScale((double) num / 2.0, 232, 'ý');
            object obj = new byte[num2];
            object obj2 = new byte[num2];
            NetworkHelpers.CopyArray(b, 0, obj as byte[], 0, num2);
            NetworkHelpers.CopyArray(b, num - num2, obj2 as byte[], 0, num2);
            // The first piece keys HMAC-MD5 and the second keys HMAC-SHA1. Each runs the same
            // expansion over the seed to length e.
            object rn = new HmacMd5Hash(obj as byte[]);
            KeyedHashAlgorithm keyedHashAlgorithm = new HmacSha1((byte[]) obj2);
            object obj3 = this.ComputeTls12Prf(rn as HmacBase, d, e);
            object obj4 = this.ComputeTls12Prf((HmacBase) keyedHashAlgorithm, d, e);
            object obj5 = new byte[((byte[]) obj3).Length];
            // XORs the two expansions byte by byte; both are e bytes long, so the result is e
            // bytes too.
            for (int num3 = 0; num3 < ((byte[]) obj5).Length; num3++)
            {
                (obj5 as byte[])[num3] = (byte) ((obj3 as byte[])[num3] ^ (obj4 as byte[])[num3]);
            }
            return obj5 as byte[];
        }
        
        /// <summary>
        /// Computes the SSL 3.0 secret key expansion
        /// </summary>
        /// <param name="b">the secret</param>
        /// <param name="d">the seed</param>
        /// <param name="e">the length to expand to</param>
        public byte[] ComputeSsl3Prf(byte[] b, byte[] d, int e)
        {
            // SSL 3.0 expansion. Each round computes SHA1 over a label of repeated letters, the
            // secret b and the seed d, then MD5 over b and that SHA1 digest, and appends the MD5
            // output.
            object obj = EdiintMessageStream.GetHashAlgorithm<string>("MD5", 'Ư', 'ǰ');
            System.Security.Cryptography.ICryptoTransform cryptoTransform = EdiintMessageStream.GetHashAlgorithm<string>("SHA1", 'ˈ', 'ʗ');
            // 65 is ASCII 'A'. The letter and its repeat count both grow each round, giving A, BB,
            // CCC and so on.
            byte b2 = 65;
            object obj2 = new byte[e];
            // Scratch buffer for the repeated letter; round num fills its first num bytes.
            object obj3 = new byte[100];
            int num = 1;
            int i = (obj2 as byte[]).Length;
            int num2 = 0;
            // Loops until e bytes are produced. With e = 48 and 16-byte MD5 outputs, it runs three
            // rounds.
            while (i > 0)
            {
                for (int num3 = 0; num3 < num; num3++)
                {
                    (obj3 as byte[])[num3] = b2;
                }
                SftpConnectorException.InitializeHash<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm) cryptoTransform, 'Ā', 349);
                StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm) cryptoTransform, (byte[]) obj3, 0, num, obj3 as byte[], 0, 'Ϝ', 'Ψ');
                StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm) cryptoTransform, b, 0, b.Length, b, 0, 'ψ', 'μ');
                HashBlockFinalizer.e<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm) cryptoTransform, d, 0, d.Length, 582, 'ȹ');
                object obj4 = CryptoHelper.Y((System.Security.Cryptography.HashAlgorithm) cryptoTransform);
                SftpConnectorException.InitializeHash<System.Security.Cryptography.HashAlgorithm>(obj as System.Security.Cryptography.HashAlgorithm, '®', 243);
                StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm) obj, b, 0, b.Length, b, 0, 'ɧ', 'ȓ');
                HashBlockFinalizer.e<System.Security.Cryptography.HashAlgorithm>(obj as System.Security.Cryptography.HashAlgorithm, obj4 as byte[], 0, ((byte[]) obj4).Length, 271, 'Ű');
                object obj5 = CryptoHelper.Y((System.Security.Cryptography.HashAlgorithm) obj);
                // Copies no more than the bytes still needed, so the last round is cut to fit. For
                // e = 40 the third round copies 8 bytes and i ends at -8, which stops the loop.
                NetworkHelpers.CopyArray((byte[]) obj5, 0, (byte[]) obj2, num2, Math.Min((obj5 as byte[]).Length, i));
                i -= (obj5 as byte[]).Length;
                num2 += (obj5 as byte[]).Length;
                num++;
                b2++;
            }
            return obj2 as byte[];
        }

        /// <summary>
        /// Expands a secret with the given HMAC (P_hash)
        /// </summary>
        /// <param name="b">the keyed hash</param>
        /// <param name="d">the seed</param>
        /// <param name="e">the length to expand to</param>
        public byte[] ComputeTls12Prf(HmacBase b, byte[] d, int e)
        {
            // Expansion chain: A(1) is the HMAC of the seed, each output block is the HMAC of A(i)
            // followed by the seed, and A(i+1) is the HMAC of A(i).
            System.Array array = new byte[e];
            object obj = d;
            // i is the HMAC output size in bytes. array2 keeps room for A(i) at the front with the
            // seed after it, so the seed is copied in only once.
            int i = HashSizeHelper.v<System.Security.Cryptography.HashAlgorithm>(b, '´', '¾') / 8;
            System.Array array2 = new byte[i + d.Length];
            NetworkHelpers.CopyArray(d, 0, (byte[]) array2, i, d.Length);
            int num = e;
            int num2 = 0;
            while (num > 0)
            {
                // Computes the next A value from the previous one (from the seed on the first
                // round) and writes it over the front of array2.
                System.Array array3 = (byte[]) XteaDecryptor.CloneValue<System.Array>(HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(b, obj as byte[], 130, 223), 531, 'ɴ');
                NetworkHelpers.CopyArray((byte[]) array3, 0, (byte[]) array2, 0, ((byte[]) array3).Length);
                System.Array array4 = (byte[]) XteaDecryptor.CloneValue<System.Array>(HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(b, (byte[]) array2, 576, 541), 363, 'Č');
                // Takes no more than the bytes still needed. With 32-byte SHA-256 output and e =
                // 48, the rounds contribute 32 and then 16 bytes.
                int nq = MelmeTro.SftpconnectorOps.Util.GetMinimum(((byte[]) array4).Length, num, 137, 'É');
                NetworkHelpers.CopyArray((byte[]) array4, 0, (byte[]) array, num2, nq);
                num2 += nq;
                num -= nq;
                // The A value just computed is the input for the next round.
                obj = array3;
            }
            return (byte[]) array;
        }
        
        /// <summary>
        /// Encrypts the premaster secret with the RSA public key of the local certificate
        /// </summary>
        /// <param name="b">premaster secret to encrypt</param>
        /// <param name="d">the output buffer for the encrypted data</param>
        public void EncryptWithPublicKey(byte[] b, PacketBuffer d)
        {
            SessionBase cert = this.LocalCertificate;
            object obj = null;
            int size;
            // Only key algorithm code 1 is accepted, the RSA case named in the exception text; any
            // other code throws before anything is written to d.
            bool flag = !(((Certificate) cert).GetKeyAlgorithmCode() == 1);
            if (!flag)
            {
                obj = CryptoHelper.a((object) this.GetRsaPublicParameters((Certificate) cert), b, false);
                size = (obj as byte[]).Length;
                // TLS 1.0 and later prefix the encrypted block with a two-byte length; SSL 3.0
                // writes the block with no prefix.
                flag = !this.IsTls10OrLater();
                if (!flag)
                {
                    d.WriteUInt16(size);
                }
                // size equals the block length, so the offset is 0 and the whole encrypted block
                // is appended.
                d.AppendRange((byte[]) obj, ((byte[]) obj).Length - size, size);
            }
            else
            {
                throw new SftpException2(278, "Public Key Encryption only supported with RSA certificates");
            }
        }

        /// <summary>
        /// Encrypt the premaster secret and return the encrypted block
        /// </summary>
        /// <param name="b">the premaster secret to encrypt</param>
        /// <returns>the encrypted data</returns>
        public byte[] EncryptPreMasterSecret(byte[] b)
        {
            SessionBase cert = this.RemoteCertificate;
            System.Security.Cryptography.RSAParameters rSAParameters;
            System.Array array;
            // Only key code 1 on the remote certificate is accepted. When HasLargeRemoteKey is
            // true, the shared 512-bit parameters replace the certificate's key. One leading zero
            // byte, if present, is then removed from the encrypted result.
            bool flag = !(((Certificate) cert).GetKeyAlgorithmCode() == 1);
            if (!flag)
            {
                rSAParameters = this.HasLargeRemoteKey() ? TlsConnection.GenerateExportRsaParameters() : this.GetRsaPrivateParameters((Certificate) cert);
                array = TlsConnection.TrimLeadingZero(CryptoHelper.s((object) rSAParameters, b, false));
            }
            else
            {
                throw new SftpException2(278, "Public Key Encryption only supported with RSA certificates");
            }
            return (byte[]) array as byte[];
        }
        
        /// <summary>
        /// Verifies if a signature is valid with the local certificate
        /// </summary>
        public bool VerifyCertificateSignature(byte[] b, byte[] d, string e)
        {
            // Uses LocalCertificate; VerifySignatureWith accepts any other certificate.
            bool flag = this.VerifySignatureWith(this.LocalCertificate, b, d, e);
            return flag;
        }
        
        /// <summary>
        /// Verifies if a signature is valid
        /// </summary>
        /// <param name="b">the certificate to use</param>
        /// <param name="d">hashblock to verify</param>
        /// <param name="e">signed hashblock</param>
        /// <param name="f">what hash verification to do</param>
        /// <returns>valid signature or not</returns>
        public bool VerifySignatureWith(Certificate b, byte[] d, byte[] e, string f)
        {
            object obj;
            object obj3;
            bool flag;
            // Code 1 verifies with the RSA public key. Every other code is treated as DSA, and
            // GetDsaPublicParameters throws unless the code is 2.
            bool flag2 = !(b.GetKeyAlgorithmCode() == 1);
            if (!flag2)
            {
                flag = CryptoHelper.O((object) this.GetRsaPublicParameters(b), e, d, f);
            }
            else
            {
                // The DSA signature e is read as an encoded pair of integers. Each value loses one
                // leading zero and is left-padded to 20 bytes, and the two are joined, giving 40
                // bytes when each fits in 20.
                obj = new Asn1Reader(e);
                ((Asn1Reader) obj).G();
                obj3 = TlsCrypto.ConcatBytes(TlsConnection.PadLeft(TlsConnection.TrimLeadingZero(((Asn1Reader) obj).P()), 20), TlsConnection.PadLeft(TlsConnection.TrimLeadingZero(((Asn1Reader) obj).P()), 20));
                flag = CryptoHelper.O((object) this.GetDsaPublicParameters(b), (byte[]) obj3, d, f);
            }
            return flag;
        }

        /// <summary>
        /// Signs a hashblock with the private key of the remote certificate
        /// </summary>
        /// <param name="b">the hash block to sign</param>
        /// <returns>signed block</returns>
        public byte[] ComputeCertificateVerify(byte[] b)
        {
            SessionBase obj = this.RemoteCertificate;
            object obj2;
            object obj3, obj4, obj5, obj6;
            // RSA keys sign with SHA256 when HashVariant is 1 and with MD5SHA1 otherwise. Any
            // other key code is signed as DSA with SHA1.
            bool flag = !(((Certificate) obj).GetKeyAlgorithmCode() == 1);
            if (!flag)
            {
                obj2 = CryptoHelper.M((object) this.GetRsaPrivateParameters((Certificate) obj), b, this.HashVariant == 1 ? "SHA256" : "MD5SHA1");
            }
            else
            {
                obj3 = CryptoHelper.M((object) this.GetDsaPrivateParameters((Certificate) obj), b, "SHA1");
                // The DSA result is split into its first 20 bytes and the remainder. Each part is
                // written into a new Asn1Reader, whose encoded bytes are returned in the form that
                // VerifySignatureWith reads back.
                obj4 = new byte[20];
                obj5 = new byte[((byte[]) obj3).Length - ((byte[]) obj4).Length];
                NetworkHelpers.CopyArray(obj3 as byte[], 0, (byte[]) obj4, 0, ((byte[]) obj4).Length);
                NetworkHelpers.CopyArray(obj3 as byte[], ((byte[]) obj4).Length, (byte[]) obj5, 0, ((byte[]) obj5).Length);
                obj6 = new Asn1Reader();
                ((Asn1Reader) obj6).rw();
                ((Asn1Reader) obj6).D((byte[]) obj4, 2);
                ((Asn1Reader) obj6).D((byte[]) obj5, 2);
                obj2 = ((Asn1Reader) obj6).GetEncodedBytes();
            }
            return (byte[]) obj2;
        }
        
        /// <summary>
        /// Removes a leading zero byte if present
        /// </summary>
        /// <param name="b">the byte[] to deal with</param>
        /// <returns>byte[] without the leading zero</returns>
        public static byte[] TrimLeadingZero(byte[] b)
        {
            System.Array array, k;
            // Reads b[0], so b must not be empty. Only one zero byte is removed: {0x00, 0x00,
            // 0x01} becomes {0x00, 0x01}. An array with no leading zero is returned as the same
            // instance.
            bool flag = !(b[0] == 0);
            if (!flag)
            {
                array = new byte[b.Length - 1];
                NetworkHelpers.CopyArray(b, 1, (byte[]) array, 0, ((byte[]) array).Length);
                k = (byte[]) array;
            }
            else
            {
                k = b;
            }
            return (byte[]) k;
        }

        private static byte[] PadLeft(byte[] b, int len)
        {
            // Arrays of at least len bytes are returned unchanged and are never truncated. Shorter
            // ones are right-aligned in a new zero-filled array, so 18 bytes padded to 20 get two
            // leading zeros.
            if (b.Length >= len)
                return b;
            byte[] r = new byte[len];
            NetworkHelpers.CopyArray(b, 0, r, len - b.Length, b.Length);
            return r;
        }
        
        /// <summary>
        /// Retrieves the RSA private key from a certificate
        /// </summary>
        /// <param name="b">certificate to retrieve private key from</param>
        /// <returns>private key as RSAParameters</returns>
        private System.Security.Cryptography.RSAParameters GetRsaPrivateParameters(Certificate b)
        {
            System.Security.Cryptography.RSAParameters parameters;
            KeyInfoBase privateKey;
            IChannelExtended fullKey;
            System.Security.Cryptography.RSAParameters parameters2;
            // A null certificate throws. Modulus and D are read from the private key on every call
            // that gets this far; the remaining fields are filled only when the key also
            // implements IChannelExtended, and stay null otherwise.
            bool flag = !(b == null);
            if (!flag)
            {
                throw new SftpException2(278, "Have no Certificate to get private keys from");
            }
            parameters = default(System.Security.Cryptography.RSAParameters);
            privateKey = (IChannelBase) b.GetPrivateKeyInfo();
            parameters.Modulus = this.ToUnsignedBytes(((IChannelBase) privateKey).N());
            parameters.D = this.ToUnsignedBytes(((IChannelBase) privateKey).GetSecond());
            flag = !(privateKey is IChannelExtended);
            if (!flag)
            {
                fullKey = (IChannelExtended) privateKey;
                parameters.Exponent = this.ToUnsignedBytes(fullKey.GetDp());
                parameters.P = this.ToUnsignedBytes(fullKey.GetDq());
                parameters.Q = this.ToUnsignedBytes(fullKey.GetQInverse());
                parameters.DP = this.ToUnsignedBytes(fullKey.GetD());
                parameters.DQ = this.ToUnsignedBytes(fullKey.GetP());
                parameters.InverseQ = this.ToUnsignedBytes(fullKey.GetQ());
            }
            parameters2 = parameters;
            return parameters2;
        }
        
        /// <summary>
        /// Retrieves the RSA public key from a certificate
        /// </summary>
        /// <param name="b">certificate to retrieve public key from</param>
        /// <returns>public key as RSAParameters</returns>
        private System.Security.Cryptography.RSAParameters GetRsaPublicParameters(Certificate b)
        {
            IResultSource publicKey;
            System.Security.Cryptography.RSAParameters parameters, result;
            // Throws for a null certificate or a key code other than 1. A stored override from
            // SetRemotePublicKey wins over the certificate. Otherwise Modulus and Exponent come
            // from the certificate's public key, and a missing public key returns parameters with
            // null fields.
            bool flag = b == null || b.GetKeyAlgorithmCode() != 1;
            if (!flag)
            {
                flag = !this.hasRemoteRsaParameters.L;
                if (!flag)
                {
                    result = this.remoteRsaParameters;
                }
                else
                {
                    publicKey = (IChannelSource) b.GetPublicKeyInfo();
                    parameters = default(System.Security.Cryptography.RSAParameters);
                    flag = (IChannelSource) publicKey == null;
                    if (!flag)
                    {
                        parameters.Modulus = this.ToUnsignedBytes(((IChannelSource) publicKey).N());
                        parameters.Exponent = this.ToUnsignedBytes(((IChannelSource) publicKey).GetSecond());
                    }
                    result = parameters;
                }
            }
            else
            {
                throw new SftpException2(278, "No RSA Public Key Available");
            }
            return result;
        }
        
        /// <summary>
        /// Retrieves the DSA private key from a certificate
        /// </summary>
        /// <param name="b">certificate to retrieve private key from</param>
        /// <returns>private key as DSAParameters</returns>
        private System.Security.Cryptography.DSAParameters GetDsaPrivateParameters(Certificate b)
        {
            IStateProvider privateKey;
            System.Security.Cryptography.DSAParameters parameters, result;
            object domainParameters;
            // Only a null certificate throws here. A missing private key leaves X, P, G and Q
            // null; missing domain parameters leave P, G and Q null.
            bool flag = !(b == null);
            if (!flag)
            {
                throw new SftpException2(278, "Have no Certificate to get private keys from");
            }
            privateKey = (IChannelFactory) b.GetPrivateKeyInfo();
            parameters = default(System.Security.Cryptography.DSAParameters);
            domainParameters = null;
            flag = (IChannelFactory) privateKey == null;
            if (!flag)
            {
                parameters.X = this.ToUnsignedBytes(((IChannelFactory) privateKey).PrivateValue());
                domainParameters = ((IChannelFactory) privateKey).Parameters();
            }
            flag = (IStateActions) domainParameters == null;
            if (!flag)
            {
                parameters.P = this.ToUnsignedBytes(((IStateActions) domainParameters).Prime());
                parameters.G = this.ToUnsignedBytes(((IStateActions) domainParameters).Generator());
                parameters.Q = this.ToUnsignedBytes(((IStateActions) domainParameters).SubPrime());
            }
            result = parameters;
            return result;
        }
        
        /// <summary>
        /// Retrieves the DSA public key from a certificate
        /// </summary>
        /// <param name="b">certificate to retrieve public key from</param>
        /// <returns>public key as DSAParameters</returns>
        private System.Security.Cryptography.DSAParameters GetDsaPublicParameters(Certificate b)
        {
            IChannelReader obj;
            System.Security.Cryptography.DSAParameters parameters;
            object obj2;
            // Needs key code 2 and a public key; otherwise control falls through to the throw at
            // the end. Y is set on every successful call, while P, G and Q are set only when
            // Parameters() returns an IStateActions.
            bool flag = b == null || b.GetKeyAlgorithmCode() != 2;
            if (!flag)
            {
                obj = (IChannelReader) b.GetPublicKeyInfo();
                flag = obj == null;
                if (!flag)
                {
                    parameters = default(System.Security.Cryptography.DSAParameters);
                    parameters.Y = this.ToUnsignedBytes(obj.PublicValue());
                    obj2 = obj.Parameters();
                    flag = obj2 as IStateActions == null;
                    if (!flag)
                    {
                        parameters.P = this.ToUnsignedBytes((obj2 as IStateActions).Prime());
                        parameters.G = this.ToUnsignedBytes((obj2 as IStateActions).Generator());
                        parameters.Q = this.ToUnsignedBytes((obj2 as IStateActions).SubPrime());
                    }
                    return parameters;
                }
            }
            throw new SftpException2(278, "No DSA Public Key Available");
        }
        
        /// <summary>
        /// Converts a big number to an unsigned byte[] without a leading zero
        /// </summary>
        /// <param name="obj">number to convert</param>
        /// <returns>byte[] value, or null</returns>
        private byte[] ToUnsignedBytes(BigNumber obj)
        {
            object obj2;
            // null yields null, so optional key fields stay unset. Otherwise a BigNumber is
            // rebuilt from obj.f() with sign argument 1, and its byte form has at most one leading
            // zero removed.
            bool flag = !(obj == null);
            if (!flag)
            {
                obj2 = null;
            }
            else
            {
                obj2 = TlsConnection.TrimLeadingZero(new BigNumber(1, obj.f()).f());
            }
            return obj2 as byte[];
        }
    }
    
    /// <summary>
    /// HMAC on MD5: the base class receives the name "MD5" with the key. CreateHashAlgorithm
    /// resolves names through CryptoHelper.d, the same factory that ComputeFinishedHash uses for
    /// MD5SHA1.
    /// </summary>
    internal sealed class HmacMd5Hash : HmacBase
    {
        public HmacMd5Hash(byte[] obj) : base("MD5", obj)
        {
        }

        protected override System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(string s)
        {
            System.IDisposable obj = CryptoHelper.d(s);
            return (System.Security.Cryptography.HashAlgorithm) obj;
        }
    }
}
