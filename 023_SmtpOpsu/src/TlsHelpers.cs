/*
 * Static TLS helpers: joining byte arrays, mapping numeric TLS codes for alerts, signature schemes
 * and named groups to names and back, checking record types, and matching a host name against a
 * certificate's distinguished name or alternative-name list. The host checks are built on
 * ParseDnList, which splits comma-separated text while honoring double quotes and backslash
 * escapes. MatchesCommonName and MatchesSubjectAltName then scan the parts for a prefix and hand
 * the rest to WildcardMatcher. The type keeps no per-call state. Besides its methods it exposes
 * shared ASCII label and tag byte arrays and a few fixed constants, all built once when the type
 * initializes.
 */
using System;
using System.Collections;
namespace SmtpOpsu
{
    internal sealed class TlsHelpers
    {
        /// <summary>
        /// Allocates first.Length + second.Length bytes and passes each input to
        /// SystemUtil.CopyArray, with destination offsets 0 and first.Length. For example, inputs
        /// of 3 and 2 bytes give a 5-byte array in which second starts at index 3. A null argument
        /// throws NullReferenceException on .Length before anything is copied.
        /// </summary>
        internal static byte[] Concat(byte[] first, byte[] second)
        {
            // The anonymous delegate is built and invoked on the spot, so the method returns
            // exactly what the delegate returns; nothing is deferred or cached.
            return (byte[])(object)((Func<byte[]>)delegate() {
                object result = new byte[first.Length + second.Length];
                SystemUtil.CopyArray(first, 0, result as byte[], 0, first.Length);
                SystemUtil.CopyArray(second, 0, result as byte[], first.Length, second.Length);
                return result as byte[];
            }).Invoke();
        }
        /// <summary>
        /// Same scheme with three inputs, using destination offsets 0, first.Length and
        /// first.Length + second.Length. For example, lengths 2, 3 and 4 give a 9-byte array with
        /// the pieces starting at 0, 2 and 5.
        /// </summary>
        internal static byte[] Concat(byte[] first, byte[] second, byte[] third)
        {
            return (byte[])(object)((Func<byte[]>)delegate() {
                System.Array result = new byte[first.Length + second.Length + third.Length];
                SystemUtil.CopyArray(first, 0, (byte[])(object)result, 0, first.Length);
                SystemUtil.CopyArray(second, 0, (byte[])(object)result, first.Length, second.Length);
                SystemUtil.CopyArray(third, 0, (byte[])(object)result, first.Length + second.Length, third.Length);
                return (object)result as byte[];
            }).Invoke();
        }
        /// <summary>
        /// Maps an alert code to fixed upper-case text and never throws for an unlisted code.
        /// </summary>
        internal static string GetAlertName(int alert, bool isHandshake)
        {
            return (string)(((Func<System.IEquatable<string>>)delegate() {
                System.IEquatable<string> name;
                // Code 1 is named only when isHandshake is true. With isHandshake false, 1 has no
                // case in the switch and gets the default text.
                if (1 == alert && isHandshake) {
                    name = "ENDOFEARLYDATA";
                } else
                    switch (alert) {
                        case 0 : name = "CLOSE_NOTIFY";
                        break;
                    case 10 : name = "UNEXPECTED_MESSAGE";
                        break;
                    case 20 : name = "BAD_RECORD_MAC";
                        break;
                    case 21 : name = "DECRYPTION_FAILED";
                        break;
                    case 22 : name = "RECORD_OVERFLOW";
                        break;
                    case 30 : name = "DECOMPRESSION_FAILURE";
                        break;
                    case 40 : name = "HANDSHAKE_FAILURE";
                        break;
                    case 41 : name = "NO_CERTIFICATE_RESERVED";
                        break;
                    case 42 : name = "BAD_CERTIFICATE";
                        break;
                    case 43 : name = "UNSUPPORTED_CERTIFICATE";
                        break;
                    case 44 : name = "CERTIFICATE_REVOKED";
                        break;
                    case 45 : name = "CERTIFICATE_EXPIRED";
                        break;
                    case 46 : name = "CERTIFICATE_UNKNOWN";
                        break;
                    case 47 : name = "ILLEGAL_PARAMETER";
                        break;
                    case 48 : name = "UNKNOWN_CA";
                        break;
                    case 49 : name = "ACCESS_DENIED";
                        break;
                    case 50 : name = "DECODE_ERROR";
                        break;
                    case 51 : name = "DECRYPT_ERROR";
                        break;
                    case 60 : name = "EXPORT_RESTRICTION_RESERVED";
                        break;
                    case 70 : name = "PROTOCOL_VERSION";
                        break;
                    case 71 : name = "INSUFFICIENT_SECURITY";
                        break;
                    case 80 : name = "INTERNAL_ERROR";
                        break;
                    case 90 : name = "USER_CANCELED";
                        break;
                    case 100 : name = "NO_RENEGOTIATION";
                        break;
                    // Every code not listed above, including negatives and values above 100, ends
                    // here rather than raising an exception.
                    default : name = "UNKOWN_ALERT";
                        break;
                    }

                // name is typed as IEquatable<string>, but every branch assigns a string literal,
                // so the outer cast to string cannot fail.
                return name;
            }).Invoke());
        }
        /// <summary>
        /// True only for the inclusive range 20 to 23: 19 and 24 give false, while 20 and 23 give
        /// true.
        /// </summary>
        internal static bool IsValidRecordType(byte recordType)
        {
            return (recordType < 20 || recordType > 23) ? false : true;
        }
        /// <summary>
        /// Parses base-16 text with Convert.ToInt32. For example, "41" gives 65, and text with
        /// non-hex characters throws FormatException. ParseDnList casts the result to char.
        /// </summary>
        internal static int ParseCharCode(string hex)
        {
            return Convert.ToInt32(hex, 16);
        }
        /// <summary>
        /// Accepts exactly ten characters, which ParseDnList keeps literally after an unquoted
        /// backslash instead of reading hex digits.
        /// </summary>
        internal static bool IsSpecialDnChar(char ch)
        {
            if (ch != ',' && ch != '=' && ch != '+' && ch != '<' && ch != '>' && ch != '#' && ch != ':' && ch != ';' && ch != '\\' && ch != '"')
                return false;

            return true;
        }
        /// <summary>
        /// Scans dn one character at a time with two flags, quoted and escaped. It emits a part at
        /// each comma outside quotes and once more for leftover text. Empty input gives an empty
        /// list, and a null dn throws on dn.Length.
        /// </summary>
        internal static ExtendedArrayList ParseDnList(string dn)
        {
            // current holds the part being built. hex holds the first digit of a pending two-digit
            // escape such as \41.
            object current = "";
            object parts = new ExtendedArrayList();
            bool escaped = false;
            bool quoted = false;
            System.IComparable hex = "";
            for (int i = 0; i < dn.Length; i += 1) {
                char ch = dn[i];
                // Inside quotes, commas do not split. A backslash makes the next character literal
                // without any hex handling, and the closing quote only clears the flag, so quote
                // characters never reach current.
                if (quoted) {
                    if (escaped) {
                        current = TextBuilder.Concat<object, object>(current as string, (object)ch, 834, '͜');
                        escaped = false;
                    } else
                    if (ch == '\\') {
                        escaped = true;
                    } else
                    if (ch == '"') {
                        quoted = false;
                    } else {
                        current = TextBuilder.Concat<object, object>(current as string, (object)ch, 385, 'Ɵ');
                    }

                } else {
                    // Outside quotes, a character after a backslash is either a special character
                    // taken as-is, or one of two hex digits.
                    if (escaped) {
                        if (IsSpecialDnChar(ch)) {
                            current = TextBuilder.Concat<object, object>((string)current, (object)ch, 864, ';');
                            escaped = false;
                        } else
                        if (LimitedStream.GetStringLength<string>((string)(object)hex, 588, 581) == 0) {
                            hex = TextBuilder.Concat<object, object>((string)(object)hex, (object)ch, 583, 'ə');
                        } else {
                            // The second digit completes the pair, which goes through
                            // ParseCharCode. For example, \41 yields char 65, which is combined
                            // with current through TextBuilder.Concat. If the input ends after a
                            // single hex digit, that digit is dropped.
                            hex = TextBuilder.Concat<object, object>((object)hex as string, (object)ch, 159, '\u0081');
                            current = TextBuilder.Concat<object, object>((string)current, (object)(char)ParseCharCode((object)hex as string), 597, 'ɋ');
                            escaped = false;
                        }

                    } else
                    if (ch == ',') {
                        ListHelper.AddItem<System.Collections.ArrayList, object>((ExtendedArrayList)parts, TextNormalizer.TrimText<string>((string)current, 827, 871), 'Ɇ', 'Ȯ');
                        current = "";
                    } else
                    if (ch == '\\') {
                        escaped = true;
                        // Clearing hex at each new backslash keeps digits from an earlier escape
                        // out of the next one.
                        hex = "";
                    } else
                    if (ch == '"') {
                        quoted = true;
                    } else {
                        current = TextBuilder.Concat<object, object>(current as string, (object)ch, 670, 'ʀ');
                    }

                }

            }

            // The length is checked before trimming. A trailing comma adds nothing, but trailing
            // spaces alone still add an empty part after Trim.
            if ((current as string).Length > 0) {
                (parts as ExtendedArrayList).Add((object)((string)current).Trim());
            }

            return (ExtendedArrayList)parts as ExtendedArrayList;
        }
        /// <summary>
        /// Scans the parts from ParseDnList in order. The first part whose normalized text starts
        /// with cn= decides the result, so later cn= parts are never checked. If no part has that
        /// prefix, the result is false.
        /// </summary>
        internal static bool MatchesCommonName(string dn, string host)
        {
            object parts = ParseDnList(dn);
            for (int i = 0; i < ((ExtendedArrayList)parts).GetSize(); i += 1) {
                object part = AttachmentPart.NormalizeText<string>((string)((ExtendedArrayList)parts).ItemAt(i), 53, 24);
                if (NoMoreElementsException.MatchesPrefix<string, string>((string)part, "cn=", 1009, 932)) {
                    // Offset 3 equals the length of "cn=". The rest of the normalized text is
                    // matched against host, with true passed as WildcardMatcher's third argument.
                    return WildcardMatcher.MatchWildcard(host, CertificateCodec.SubstringFrom(part as string, 3), true);
                }

            }

            return false;
        }
        /// <summary>
        /// Returns false at once if either string is empty according to
        /// CertificateCodec.IsEmptyText. Otherwise it tries each part in turn and returns true on
        /// the first match.
        /// </summary>
        internal static bool MatchesSubjectAltName(string altNames, string host)
        {
            if (CertificateCodec.IsEmptyText(altNames) || CertificateCodec.IsEmptyText(host)) {
                return false;
            }

            System.Collections.ArrayList parts = ParseDnList(altNames);
            for (int i = 0; i < ((ExtendedArrayList)(object)parts).GetSize(); i += 1) {
                System.IComparable<string> part = AttachmentPart.NormalizeText<string>((string)((ExtendedArrayList)(object)parts).ItemAt(i), 355, 334);
                // The offsets 4 and 3 equal the lengths of the dns: and ip: prefixes. Unlike
                // MatchesCommonName, a part that fails to match lets the scan go on to the next
                // part.
                if (NoMoreElementsException.MatchesPrefix<string, string>((string)(object)part, "dns:", 220, 137) && WildcardMatcher.MatchWildcard(host, CertificateCodec.SubstringFrom((object)part as string, 4), true) || NoMoreElementsException.MatchesPrefix<string, string>((object)part as string, "ip:", 666, 719) && WildcardMatcher.MatchWildcard(host, CertificateCodec.SubstringFrom((object)part as string, 3), true)) {
                    return true;
                }

            }

            return false;
        }
        /// <summary>
        /// Compares name against eleven scheme names with CertificateCodec.EqualsIgnoreCase, from
        /// top to bottom, and returns the paired id. GetSignatureSchemeName holds the same pairs in
        /// reverse.
        /// </summary>
        internal static int GetSignatureSchemeId(string name)
        {
            if (CertificateCodec.EqualsIgnoreCase(name, "rsa_pkcs1_sha256")) {
                return 1025;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "rsa_pkcs1_sha384")) {
                return 1281;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "rsa_pkcs1_sha512")) {
                return 1537;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdsa_secp256r1_sha256")) {
                return 1027;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdsa_secp384r1_sha384")) {
                return 1283;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdsa_secp521r1_sha512")) {
                return 1539;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "rsa_pss_sha256")) {
                return 2052;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "rsa_pss_sha384")) {
                return 2053;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "rsa_pss_sha512")) {
                return 2054;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ed25519")) {
                return 2055;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ed448")) {
                return 2056;
            } else {
                // An unrecognized name throws SmtpException with the name in the message.
                throw new SmtpException(ContentTypeInfo.ConcatStrings<string, string>("Not supported signature scheme:", name, 285, 295));
            }

        }
        /// <summary>
        /// Reverse of GetSignatureSchemeId for the same eleven ids.
        /// </summary>
        internal static string GetSignatureSchemeName(int scheme)
        {
            switch (scheme) {
            case 1025:
                return "rsa_pkcs1_sha256";
            case 1281:
                return "rsa_pkcs1_sha384";
            case 1537:
                return "rsa_pkcs1_sha512";
            case 1027:
                return "ecdsa_secp256r1_sha256";
            case 1283:
                return "ecdsa_secp384r1_sha384";
            case 1539:
                return "ecdsa_secp521r1_sha512";
            case 2052:
                return "rsa_pss_sha256";
            case 2053:
                return "rsa_pss_sha384";
            case 2054:
                return "rsa_pss_sha512";
            case 2055:
                return "ed25519";
            case 2056:
                return "ed448";
            default:
                // An unknown id does not throw. It returns a TextBuilder.Concat of the number,
                // which GetSignatureSchemeId would then reject.
                return TextBuilder.Concat<object, object>((object)scheme, "", 817, '̯');
            }
        }
        /// <summary>
        /// Only nine of the eleven scheme ids have a hash. The two final ids, 2055 and 2056, fall
        /// to default and throw. Schemes with the same digest suffix share a result; for example,
        /// 1283 gives "SHA384", just as 1281 and 2053 do.
        /// </summary>
        internal static string GetHashAlgorithmName(int scheme)
        {
            return (string)((Func<object>)delegate() {
                System.IComparable hash = "";
                switch (scheme) {
                case 1025:
                    hash = "SHA256";
                    break;
                case 1281:
                    hash = "SHA384";
                    break;
                case 1537:
                    hash = "SHA512";
                    break;
                case 1027:
                    hash = "SHA256";
                    break;
                case 1283:
                    hash = "SHA384";
                    break;
                case 1539:
                    hash = "SHA512";
                    break;
                case 2052:
                    hash = "SHA256";
                    break;
                case 2053:
                    hash = "SHA384";
                    break;
                case 2054:
                    hash = "SHA512";
                    break;
                default:
                    throw new SmtpException(TextBuilder.Concat<object, object>("Unknown signature scheme:", (object)scheme, 891, 'ͥ'));
                }

                return (object)hash as string;
            }).Invoke();
        }
        /// <summary>
        /// Compares name against ten group names, ignoring case, and returns the paired id. Any
        /// other name throws SmtpException.
        /// </summary>
        internal static int GetNamedGroupId(string name)
        {
            if (CertificateCodec.EqualsIgnoreCase(name, "ffdhe_2048")) {
                return 256;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ffdhe_3072")) {
                return 257;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ffdhe_4096")) {
                return 258;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ffdhe_6144")) {
                return 259;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ffdhe_8192")) {
                return 260;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdhe_secp256r1")) {
                return 23;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdhe_secp384r1")) {
                return 24;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdhe_secp521r1")) {
                return 25;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdhe_x25519")) {
                return 29;
            } else
            if (CertificateCodec.EqualsIgnoreCase(name, "ecdhe_x448")) {
                return 30;
            } else {
                throw new SmtpException(ContentTypeInfo.ConcatStrings<string, string>("Not supported group:", name, 545, 539));
            }

        }
        /// <summary>
        /// Reverse of GetNamedGroupId. An unknown id returns a message string instead of throwing.
        /// </summary>
        internal static string GetNamedGroupName(int group)
        {
            switch (group) {
            case 256:
                return "ffdhe_2048";
            case 257:
                return "ffdhe_3072";
            case 258:
                return "ffdhe_4096";
            case 259:
                return "ffdhe_6144";
            case 260:
                return "ffdhe_8192";
            case 23:
                return "ecdhe_secp256r1";
            case 24:
                return "ecdhe_secp384r1";
            case 25:
                return "ecdhe_secp521r1";
            case 29:
                return "ecdhe_x25519";
            case 30:
                return "ecdhe_x448";
            default:
                return TextBuilder.Concat<object, object>("Unknown group name for id: ", (object)group, 654, 'ʐ');
            }
        }
        /// <summary>
        /// Covers eight of the ten groups. For the ffdhe ids, the size is the number in the group's
        /// name. The three secp curves give 256, 384 and 521. Ids 29 and 30 are not listed, so they
        /// throw SmtpException, as does any unknown id.
        /// </summary>
        internal static int GetNamedGroupKeySize(int group)
        {
            switch (group) {
            case 256:
                return 2048;
            case 257:
                return 3072;
            case 258:
                return 4096;
            case 259:
                return 6144;
            case 260:
                return 8192;
            case 23:
                return 256;
            case 24:
                return 384;
            case 25:
                return 521;
            default:
                throw new SmtpException(TextBuilder.Concat<object, object>("Not supported gid:", (object)group, 868, 'ͺ'));
            }
        }
        /// <summary>
        /// Label and tag strings encoded once as ASCII bytes. These fields are public static and
        /// not readonly, so every caller shares the same array instances, and a write to one is
        /// seen everywhere.
        /// </summary>
        public static byte[] MasterSecretLabel = CertificateCodec.EncodeAscii("master secret");
        public static byte[] ClientFinishedLabel = CertificateCodec.EncodeAscii("client finished");
        public static byte[] ServerFinishedLabel = CertificateCodec.EncodeAscii("server finished");
        public static byte[] KeyExpansionLabel = CertificateCodec.EncodeAscii("key expansion");
        public static byte[] ClientWriteKeyLabel = CertificateCodec.EncodeAscii("client write key");
        public static byte[] ServerWriteKeyLabel = CertificateCodec.EncodeAscii("server write key");
        public static byte[] IvBlockLabel = CertificateCodec.EncodeAscii("IV block");
        public static byte[] ClientTag = CertificateCodec.EncodeAscii("CLNT");
        public static byte[] ServerTag = CertificateCodec.EncodeAscii("SRVR");
        /// <summary>
        /// NoErrorCode is zero, while the two other codes are distinct fixed uint constants.
        /// </summary>
        public static uint NoErrorCode = 0;
        public static uint InvalidChainErrorCode = 2148204801;
        public static uint InvalidRootErrorCode = 2148204809;
        /// <summary>
        /// Longer labels follow. The ones used as certificate-verify context share the
        /// Tls13ContextPrefix text at their start.
        /// </summary>
        public static byte[] ExternalPskBinderKeyLabel = CertificateCodec.EncodeAscii("external psk binder key");
        public static byte[] ResumptionPskBinderKeyLabel = CertificateCodec.EncodeAscii("resumption psk binder key");
        public static byte[] ClientEarlyTrafficLabel = CertificateCodec.EncodeAscii("client early traffic secret");
        public static byte[] EarlyExporterSecretLabel = CertificateCodec.EncodeAscii("early exporter master secret");
        public static byte[] ClientHandshakeTrafficLabel = CertificateCodec.EncodeAscii("client handshake traffic secret");
        public static byte[] ServerHandshakeTrafficLabel = CertificateCodec.EncodeAscii("server handshake traffic secret");
        public static byte[] ClientAppTrafficLabel = CertificateCodec.EncodeAscii("client application traffic secret");
        public static byte[] ServerAppTrafficLabel = CertificateCodec.EncodeAscii("server application traffic secret");
        public static byte[] ExporterMasterSecretLabel = CertificateCodec.EncodeAscii("exporter master secret");
        public static byte[] ResumptionMasterSecretLabel = CertificateCodec.EncodeAscii("resumption master secret");
        public static byte[] FinishedLabel = CertificateCodec.EncodeAscii("finished");
        public static byte[] ServerCertificateVerifyLabel = CertificateCodec.EncodeAscii("TLS 1.3, server CertificateVerify");
        public static byte[] ClientCertificateVerifyLabel = CertificateCodec.EncodeAscii("TLS 1.3, client CertificateVerify");
        /// <summary>
        /// Short label forms, kept separate from the longer traffic-secret labels above.
        /// </summary>
        public static byte[] ClientHsTrafficLabel = CertificateCodec.EncodeAscii("c hs traffic");
        public static byte[] ServerHsTrafficLabel = CertificateCodec.EncodeAscii("s hs traffic");
        public static byte[] ClientApTrafficLabel = CertificateCodec.EncodeAscii("c ap traffic");
        public static byte[] ServerApTrafficLabel = CertificateCodec.EncodeAscii("s ap traffic");
        public static byte[] DerivedLabel = CertificateCodec.EncodeAscii("derived");
        public static byte[] EmptyLabel = CertificateCodec.EncodeAscii("");
        public static byte[] Tls13ContextPrefix = CertificateCodec.EncodeAscii("TLS 1.3, ");
        /// <summary>
        /// The two sentinels are eight bytes each and identical except for the last byte, which is
        /// 1 in the first and 0 in the second.
        /// </summary>
        public static byte[] DowngradeTls12Sentinel = new byte[]{68, 79, 87, 78, 71, 82, 68, 1};
        public static byte[] DowngradeTls11Sentinel = new byte[]{68, 79, 87, 78, 71, 82, 68, 0};
        /// <summary>
        /// A shared zero-length array, so callers can use it without allocating.
        /// </summary>
        public static byte[] EmptyBytes = new byte[]{};
    }
}
