/*
 * Selects an RSA or DSA private-key provider by algorithm name, holds big-number key values in
 * spec objects, and turns RSA specs into key objects that compare by value and encode themselves
 * as DER. A caller builds a KeyPairSpec, RsaKeyParts or RsaPrivateKeyParts, gets a provider from
 * PrivateKeyProvider.CreateForAlgorithm, then calls CreateKeyFormatter or CreateKeyEncoder and
 * EncodeToDer on the result. The RSA encoders wrap the integers in the standard
 * SubjectPublicKeyInfo or PrivateKeyInfo layout with the rsaEncryption algorithm identifier.
 * Several classes also carry small static wrappers over framework calls, plus plain field holders
 * with no logic of their own.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using MelmeTro;
using System.Management;
using nsoftware.Sys.Internal.Public;
using System.Xml;
using System.Threading;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Web;
using System.Collections;


namespace EltaFen
{
    internal sealed class KeyOidHelpers
    {
        /// <summary>
        /// Standard rsaEncryption object identifier; both RSA EncodeToDer methods write this same
        /// value as a literal.
        /// </summary>
        internal const string RsaOid = "1.2.840.113549.1.1.1";
        /// <summary>
        /// Standard DSA object identifier.
        /// </summary>
        internal const string DsaOid = "1.2.840.10040.4.1";

        public KeyOidHelpers()
        {
        }

        /// <summary>
        /// Returns the stream's CanSeek; the two trailing arguments take no part in the result.
        /// </summary>
        internal static bool GetStreamCapability<T0>(T0 stream, char key1, short key2) where T0 : System.IO.Stream
        {
            return stream.CanSeek;
        }

        /// <summary>
        /// The collection indexer throws ArgumentOutOfRangeException when index is negative or not
        /// less than Count; key1 and key2 are ignored.
        /// </summary>
        internal static X509Certificate2 GetCertificateAt<T0>(T0 certificates, int index, int key1, int key2) where T0 : X509Certificate2Collection
        {
            return certificates[index];
        }
    }

    /// <summary>
    /// Base for per-algorithm providers: a subclass turns a spec into a public-key object
    /// (CreateKeyFormatter) or an encoder (CreateKeyEncoder), and keyName keeps the name given at
    /// construction.
    /// </summary>
    internal abstract class PrivateKeyProvider
    {
        public abstract DsaKeyMaterial CreateKeyFormatter(IKeySpec keySpec);
        public abstract IKeyEncoder CreateKeyEncoder(IKeySpec keySpec);
        protected string keyName = null;

        protected PrivateKeyProvider(string name)
        {
            keyName = name;
        }

        /// <summary>
        /// Same as CreateForAlgorithm with a null name; it never returns null, because
        /// CreateForAlgorithm either builds a provider or throws.
        /// </summary>
        public static PrivateKeyProvider CreateFromKey(string algorithm)
        {
            object provider = CreateForAlgorithm(algorithm, null);
            return provider as PrivateKeyProvider;
        }

        /// <summary>
        /// Picks the subclass by name: "RSA" gives an RsaPrivateKey and "DSA" gives a
        /// DsaKeyFactory, both with the given name; any other string, including null, reaches the
        /// throw, and the message includes the name.
        /// </summary>
        public static PrivateKeyProvider CreateForAlgorithm(string algorithm, string name)
        {
            object provider;
            // Holds the inverse of the RSA match, so the first branch runs when algorithm equals
            // "RSA".
            bool notRsa = !S3FileService.S3Location.StringEquals<string, string>(algorithm, "RSA", 721, 683);

            if (!notRsa)
            {
                provider = new RsaPrivateKey(name);
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "DSA", 982, 940))
            {
                provider = new DsaKeyFactory(name);
            }
            else
            {
                throw new Exception("Unknown private key algorithm: " + algorithm);
            }
            return (PrivateKeyProvider)provider;
        }

        /// <summary>
        /// Plain field holder; until a caller sets them, Payload and Signature are null and Version
        /// is zero.
        /// </summary>
        internal sealed class KeyBlob
        {
            internal byte[] Payload;
            internal ushort Version;
            internal byte[] Signature;

            internal KeyBlob()
            {
            }
        }

        /// <summary>
        /// Plain field holder for session flags, sizes and handles; every flag starts false, every
        /// size and counter zero, and every reference null.
        /// </summary>
        internal sealed class SessionState2
        {
            internal bool isOpen;
            internal bool isConnected;
            internal bool isEncrypted;
            internal bool isSigned;
            internal bool isAuthenticated;
            internal bool isClosed;
            internal int sendBufferSize;
            internal int receiveBufferSize;
            internal int maxMessageSize;
            internal int sequenceNumber;
            internal int flags;
            internal string targetName;
            internal byte[] token;
            internal SecHandle securityHandle;
            internal Certificate credentials;
            internal ISocketConnection context;

            internal SessionState2()
            {
            }
        }

        /// <summary>
        /// Auto layout lets the runtime reorder these fields, so this struct cannot be marshalled
        /// to native code by layout.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct KeyInfoEntry
        {
            internal ListReader handle;
            internal string name;
            internal string description;
        }
    }

    /// <summary>
    /// Two-value spec; RsaPrivateKey.CreateKeyFormatter accepts only this type and reads the
    /// primary and secondary values from it.
    /// </summary>
    internal sealed class KeyPairSpec : IKeySpec
    {
        private BigNumber primaryKey;
        private ZipFileWriter.HolderState secondaryHolder;

        public KeyPairSpec(BigNumber primary, BigNumber secondary)
        {
            // The secondary value lives in a HolderState, so the holder must be created before
            // State is set.
            secondaryHolder = new ZipFileWriter.HolderState();
            primaryKey = primary;
            secondaryHolder.State = secondary;
        }

        public BigNumber GetPrimaryKey()
        {
            return primaryKey;
        }

        public BigNumber GetSecondaryKey()
        {
            return secondaryHolder.State;
        }

        /// <summary>
        /// Blocks until every handle is signalled; WaitHandle.WaitAll throws for duplicate handles,
        /// more than 64 handles, or several handles on an STA thread.
        /// </summary>
        internal static bool WaitForHandles(WaitHandle[] handles, int key1, int key2)
        {
            return WaitHandle.WaitAll(handles);
        }

        /// <summary>
        /// Removes every entry from the sorted list; the trailing arguments are ignored.
        /// </summary>
        internal static void ClearList<T0>(T0 list, short key1, short key2) where T0 : SortedList
        {
            list.Clear();
        }
    }

    /// <summary>
    /// Two-value RSA spec; CreateKeyEncoder sends a plain instance to the public-key info encoder,
    /// and RsaPrivateKeyParts extends it with the remaining private values.
    /// </summary>
    internal class RsaKeyParts : IKeySpec
    {
        private BigNumber firstKey = null;
        private BigNumber secondKey = null;

        public RsaKeyParts(BigNumber first, BigNumber second)
        {
            firstKey = first;
            secondKey = second;
        }

        public BigNumber GetFirstKey()
        {
            return firstKey;
        }

        public BigNumber GetSecondKey()
        {
            return secondKey;
        }

        internal static FileAttributes GetFileAttributes<T0>(T0 info, short key1, short key2) where T0 : FileSystemInfo
        {
            return info.Attributes;
        }

        /// <summary>
        /// Each generic argument is cast to string (a non-string becomes null) and passed with the
        /// input token, flag and both handles by reference to SystemNTLM.GetAuthenticationToken; a
        /// result that is not a byte array comes back as null.
        /// </summary>
        internal static byte[] GetNtlmToken<T0, T1, T2, T3, T4>(T2 first, T4 second, T1 third, T0 fourth, T3 fifth, byte[] inputToken, bool flag, ref SecHandle credentials, ref SecHandle context, short key1, char key2)
            where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class
        {
            object token = SystemNTLM.GetAuthenticationToken(first as string, second as string, third as string, fourth as string, fifth as string, inputToken, flag, ref credentials, ref context);
            return token as byte[];
        }

        /// <summary>
        /// A format argument that is not a string becomes null, which makes string.Format throw
        /// ArgumentNullException; a placeholder index beyond args throws FormatException.
        /// </summary>
        internal static string FormatMessage<T0>(T0 format, object[] args, short key1, short key2) where T0 : class
        {
            return string.Format(format as string, args);
        }

        /// <summary>
        /// Same string cast as FormatMessage, but writes the formatted text plus a line terminator
        /// to the writer.
        /// </summary>
        internal static void WriteFormattedLine<T0, T1>(T1 writer, T0 format, object[] args, short key1, int key2) where T0 : class where T1 : TextWriter
        {
            writer.WriteLine(format as string, args);
        }

        /// <summary>
        /// Moves the reader to the next sibling element with that name; when none exists it returns
        /// false and leaves the reader on the parent's end tag.
        /// </summary>
        internal static bool ReadNextSiblingElement<T0, T1>(T1 reader, T0 name, short key1, int key2) where T0 : class where T1 : XmlReader
        {
            return reader.ReadToNextSibling(name as string);
        }

        internal sealed class PartsHolder
        {
            internal EventRunner key;

            internal PartsHolder()
            {
            }
        }
    }

    /// <summary>
    /// Full RSA private key: the base pair holds the modulus and private exponent, three values sit
    /// in its own fields, and the other three in a KeyPairBuffer.
    /// </summary>
    internal sealed class RsaPrivateKeyParts : RsaKeyParts
    {
        private BigNumber prime1;
        private BigNumber prime2;
        private BigNumber exponent1;
        private CharAccessor.KeyPairBuffer extraParts;

        /// <summary>
        /// Where each argument lands: publicExponent goes to extraParts.First, exponent2 to Second
        /// and coefficient to Third; prime1, prime2 and exponent1 go to fields of the same names;
        /// modulus and privateExponent go to the base class.
        /// </summary>
        public RsaPrivateKeyParts(BigNumber modulus, BigNumber publicExponent, BigNumber privateExponent, BigNumber prime1, BigNumber prime2, BigNumber exponent1, BigNumber exponent2, BigNumber coefficient) : base(modulus, privateExponent)
        {
            extraParts = new CharAccessor.KeyPairBuffer();
            extraParts.First = publicExponent;
            this.prime1 = prime1;
            this.prime2 = prime2;
            this.exponent1 = exponent1;
            extraParts.Second = exponent2;
            extraParts.Third = coefficient;
        }

        public BigNumber GetPart1()
        {
            return extraParts.First;
        }

        public BigNumber GetPart2()
        {
            return prime1;
        }

        public BigNumber GetPart3()
        {
            return prime2;
        }

        /// <summary>
        /// Hides the base GetFirstKey: called through this type it returns exponent1, but through
        /// an RsaKeyParts reference it returns the modulus, and RsaPrivateKeyEncoder relies on
        /// both.
        /// </summary>
        public new BigNumber GetFirstKey()
        {
            return exponent1;
        }

        public BigNumber GetPart5()
        {
            return extraParts.Second;
        }

        public BigNumber GetPart6()
        {
            return extraParts.Third;
        }

        /// <summary>
        /// Reads one byte at pointer plus offset with no bounds check; an invalid address throws or
        /// corrupts nothing only if the pointer is valid for that offset.
        /// </summary>
        internal static byte ReadByteAt(IntPtr pointer, int offset, char key1, char key2)
        {
            return Marshal.ReadByte(pointer, offset);
        }
    }

    internal sealed class RsaPrivateKey : PrivateKeyProvider
    {
        internal RsaPrivateKey() : base(null)
        {
        }

        internal RsaPrivateKey(string name) : base(name)
        {
        }

        /// <summary>
        /// Only a KeyPairSpec is accepted; anything else, including null, throws before an encoder
        /// is built.
        /// </summary>
        public override DsaKeyMaterial CreateKeyFormatter(IKeySpec keySpec)
        {
            if (!(keySpec is KeyPairSpec))
            {
                throw new Exception("KeySpec must be an RSA public key spec.");
            }
            return new RsaPublicKeyEncoder((KeyPairSpec)keySpec);
        }

        /// <summary>
        /// The subclass test must come after the RsaKeyParts test and before the fallback, because
        /// an RsaPrivateKeyParts also passes the first check; swapping the order would send private
        /// keys to the public encoder.
        /// </summary>
        public override IKeyEncoder CreateKeyEncoder(IKeySpec keySpec)
        {
            if (!(keySpec is RsaKeyParts))
            {
                throw new Exception("KeySpec must be an RSA public key spec.");
            }
            if (keySpec is RsaPrivateKeyParts)
            {
                return new RsaPrivateKeyEncoder((RsaPrivateKeyParts)keySpec);
            }
            return new RsaPublicKeyInfoEncoder((RsaKeyParts)keySpec);
        }

        /// <summary>
        /// Non-string input becomes null, which IPAddress.Parse rejects with ArgumentNullException;
        /// text that is not an address throws FormatException.
        /// </summary>
        internal static IPAddress ParseIpAddress<T0>(T0 text, int key1, short key2) where T0 : class
        {
            return IPAddress.Parse(text as string);
        }

        /// <summary>
        /// Convert.ToUInt16 turns null into 0, throws OverflowException outside 0 to 65535, and
        /// throws InvalidCastException for types it cannot convert.
        /// </summary>
        internal static ushort ConvertToUShort<T0>(T0 value, char key1, char key2)
        {
            return Convert.ToUInt16(value);
        }

        /// <summary>
        /// Public-key object built from a KeyPairSpec: GetExponent returns the spec's primary value
        /// and GetModulus its secondary value.
        /// </summary>
        private sealed class RsaPublicKeyEncoder : IRsaPublicKey, DsaKeyMaterial, IKeyBase, IKeyExportable
        {
            private BigNumber secondKey;
            private ZipFileWriter.HolderState firstHolder;

            internal RsaPublicKeyEncoder(KeyPairSpec spec)
            {
                firstHolder = new ZipFileWriter.HolderState();
                firstHolder.State = spec.GetPrimaryKey();
                secondKey = spec.GetSecondaryKey();
            }

            public BigNumber GetModulus()
            {
                return secondKey;
            }

            public BigNumber GetExponent()
            {
                return firstHolder.State;
            }

            /// <summary>
            /// Builds SubjectPublicKeyInfo in three passes: the algorithm identifier contents (OID
            /// then NULL), the two key INTEGERs as a sequence, then an outer sequence holding the
            /// identifier and a BIT STRING.
            /// </summary>
            public byte[] EncodeToDer()
            {
                BerStream writer = new BerStream();
                writer.WriteOid("1.2.840.113549.1.1.1");
                writer.WriteNullValue();
                byte[] algorithm = writer.FinalizeEncoding() as byte[];

                writer = new BerStream();
                // Tag 2 is INTEGER; the primary value is written first, then the secondary.
                writer.WriteRawBytesWithTag(firstHolder.State.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(secondKey.ToByteArray(), 2);
                writer.MarkAsSequence();
                byte[] publicKey = writer.FinalizeEncoding() as byte[];

                // A DER BIT STRING starts with a count of unused bits; the encoded key fills whole
                // bytes, so that first byte is 0 and the key is copied in from index 1.
                byte[] bitString = new byte[publicKey.Length + 1];
                AttributeValueSet.CopyArray<Array, Array>(publicKey, 0, bitString, 1, publicKey.Length, 169, 186);
                bitString[0] = 0;

                writer = new BerStream();
                // Tag 48 (0x30, SEQUENCE) wraps the OID and NULL into the AlgorithmIdentifier; tag
                // 3 marks the BIT STRING.
                writer.WriteRawBytesWithTag(algorithm, 48);
                writer.WriteRawBytesWithTag(bitString, 3);
                writer.MarkAsSequence();
                return writer.FinalizeEncoding() as byte[];
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Equal to any IRsaPublicKey whose GetExponent and GetModulus match this object's
            /// primary and secondary values; the second check runs only if the first passes.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is IRsaPublicKey))
                {
                    return false;
                }
                IRsaPublicKey other = (IRsaPublicKey)obj;
                return RSBTemplatePanel.ObjectsEqual<object, object>(other.GetExponent(), firstHolder.State, 854, 826)
                    && RSBTemplatePanel.ObjectsEqual<object, object>(other.GetModulus(), secondKey, 883, 799);
            }
        }

        /// <summary>
        /// Public-key info object built from an RsaKeyParts: slots.Primary holds the first key and
        /// slots.Secondary the second, so GetPublicModulus returns the first and GetPublicExponent
        /// the second.
        /// </summary>
        private sealed class RsaPublicKeyInfoEncoder : IRsaPublicKeyInfo, IKeyEncoder, IKeyBase, IKeyExportable
        {
            private CheckTag.AttributeSlots slots;

            internal RsaPublicKeyInfoEncoder(RsaKeyParts parts)
            {
                slots = new CheckTag.AttributeSlots();
                slots.Primary = parts.GetFirstKey();
                slots.Secondary = parts.GetSecondKey();
            }

            public BigNumber GetPublicExponent()
            {
                return slots.Secondary;
            }

            public BigNumber GetPublicModulus()
            {
                return slots.Primary;
            }

            public byte[] EncodeToDer()
            {
                return null;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Equal to any IRsaPublicKeyInfo whose modulus and exponent getters match Primary and
            /// Secondary, in that order.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is IRsaPublicKeyInfo))
                {
                    return false;
                }
                IRsaPublicKeyInfo other = (IRsaPublicKeyInfo)obj;
                return RSBTemplatePanel.ObjectsEqual<object, object>(other.GetPublicModulus(), slots.Primary, 573, 593)
                    && RSBTemplatePanel.ObjectsEqual<object, object>(other.GetPublicExponent(), slots.Secondary, 1013, 921);
            }
        }

        /// <summary>
        /// Private-key object built from RsaPrivateKeyParts; each getter returns the field its
        /// constructor filled, and EncodeToDer writes them in PKCS#1 order.
        /// </summary>
        private sealed class RsaPrivateKeyEncoder : IRsaPrivateKey, IRsaPublicKeyInfo, IKeyEncoder, IKeyBase, IKeyExportable
        {
            private BigNumber modulus;
            private BigNumber privateExponent;
            private BigNumber prime2;
            private BigNumber exponent1;
            private BigNumber exponent2;
            private CharAccessor.KeyPairBuffer parts;

            /// <summary>
            /// Traced from RsaPrivateKeyParts: the modulus field gets the modulus, privateExponent
            /// the private exponent, parts.First the public exponent, parts.Second prime1, prime2
            /// prime2, exponent1 exponent1, exponent2 exponent2, and parts.Third the coefficient.
            /// </summary>
            internal RsaPrivateKeyEncoder(RsaPrivateKeyParts keyParts)
            {
                parts = new CharAccessor.KeyPairBuffer();
                // The cast picks the base GetFirstKey, which returns the modulus; without it, the
                // hiding method below would return exponent1.
                modulus = ((RsaKeyParts)keyParts).GetFirstKey();
                privateExponent = keyParts.GetSecondKey();
                parts.First = keyParts.GetPart1();
                parts.Second = keyParts.GetPart2();
                prime2 = keyParts.GetPart3();
                exponent1 = keyParts.GetFirstKey();
                exponent2 = keyParts.GetPart5();
                parts.Third = keyParts.GetPart6();
            }

            /// <summary>
            /// Getters return stored fields as set above: for example GetModulus returns
            /// parts.First and GetExponent2 returns the modulus field, so use the constructor trace
            /// rather than the names to know which value comes back.
            /// </summary>
            public BigNumber GetModulus()
            {
                return parts.First;
            }

            public BigNumber GetPublicExponent()
            {
                return parts.Second;
            }

            public BigNumber GetPrivateExponent()
            {
                return prime2;
            }

            public BigNumber GetPrime1()
            {
                return exponent1;
            }

            public BigNumber GetPrime2()
            {
                return exponent2;
            }

            public BigNumber GetCoefficient()
            {
                return parts.Third;
            }

            public BigNumber GetExponent1()
            {
                return privateExponent;
            }

            public BigNumber GetExponent2()
            {
                return modulus;
            }

            /// <summary>
            /// Builds a PKCS#8 PrivateKeyInfo in three passes: the algorithm identifier contents,
            /// the PKCS#1 RSAPrivateKey sequence, and the outer wrapper.
            /// </summary>
            public byte[] EncodeToDer()
            {
                BerStream writer = new BerStream();
                writer.WriteOid("1.2.840.113549.1.1.1");
                writer.WriteNullValue();
                byte[] algorithm = writer.FinalizeEncoding() as byte[];

                writer = new BerStream();
                // Version 0, followed by the INTEGERs n, e, d, p, q, dP, dQ and qInv, filled from
                // the constructor arguments in that order.
                writer.WriteIntegerValue(0);
                writer.WriteRawBytesWithTag(modulus.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(parts.First.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(privateExponent.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(parts.Second.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(prime2.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(exponent1.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(exponent2.ToByteArray(), 2);
                writer.WriteRawBytesWithTag(parts.Third.ToByteArray(), 2);
                writer.MarkAsSequence();
                byte[] privateKey = writer.FinalizeEncoding() as byte[];

                writer = new BerStream();
                // The outer sequence is version 0, the AlgorithmIdentifier as a SEQUENCE (tag 48),
                // and the PKCS#1 bytes inside an OCTET STRING (tag 4).
                writer.WriteIntegerValue(0);
                writer.WriteRawBytesWithTag(algorithm, 48);
                writer.WriteRawBytesWithTag(privateKey, 4);
                writer.MarkAsSequence();
                return writer.FinalizeEncoding() as byte[];
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Each getter of the other key is compared with the field that holds the same
            /// constructor argument here, so two encoders built from equal parts compare equal;
            /// &amp;&amp; stops at the first mismatch, and the last two checks call Equals on the
            /// other key's values directly, so a null value there throws.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is IRsaPrivateKey))
                {
                    return false;
                }
                IRsaPrivateKey other = (IRsaPrivateKey)obj;
                return RSBTemplatePanel.ObjectsEqual<object, object>(other.GetExponent2(), modulus, 372, 280)
                    && RSBTemplatePanel.ObjectsEqual<object, object>(other.GetModulus(), parts.First, 98, 14)
                    && RSBTemplatePanel.ObjectsEqual<object, object>(other.GetExponent1(), privateExponent, 922, 1014)
                    && RSBTemplatePanel.ObjectsEqual<object, object>(other.GetPublicExponent(), parts.Second, 317, 337)
                    && RSBTemplatePanel.ObjectsEqual<object, object>(other.GetPrivateExponent(), prime2, 933, 969)
                    && RSBTemplatePanel.ObjectsEqual<object, object>(other.GetPrime1(), exponent1, 361, 261)
                    && other.GetPrime2().Equals(exponent2)
                    && other.GetCoefficient().Equals(parts.Third);
            }
        }
    }

    /// <summary>
    /// Four-value spec: A, B and D sit in a KeyPairBuffer and C in its own field, and each getter
    /// returns the value passed in the matching constructor position.
    /// </summary>
    internal sealed class KeyQuadSpec : IKeySpec
    {
        private BigNumber thirdKey;
        private CharAccessor.KeyPairBuffer keys;

        public KeyQuadSpec(BigNumber keyA, BigNumber keyB, BigNumber keyC, BigNumber keyD)
        {
            keys = new CharAccessor.KeyPairBuffer();
            keys.First = keyA;
            keys.Second = keyB;
            thirdKey = keyC;
            keys.Third = keyD;
        }

        public BigNumber GetKeyA()
        {
            return keys.First;
        }

        public BigNumber GetKeyB()
        {
            return keys.Second;
        }

        public BigNumber GetKeyC()
        {
            return thirdKey;
        }

        public BigNumber GetKeyD()
        {
            return keys.Third;
        }

        /// <summary>
        /// Plain holder pairing a certificate with extra data; both fields are null until a caller
        /// sets them.
        /// </summary>
        internal sealed class CertificateEntry
        {
            internal global::Certificate Certificate;
            internal ProtocolWrapper privateData;

            internal CertificateEntry()
            {
            }
        }

        /// <summary>
        /// Plain holder for encoded bytes with a length and a tag; length starts at zero and both
        /// arrays start null.
        /// </summary>
        internal sealed class EncodedKeyData
        {
            internal int length;
            internal byte[] data;
            internal byte[] tag;

            internal EncodedKeyData()
            {
            }
        }

        /// <summary>
        /// Plain holder for key names, three FeedData values, a validity flag and a label; isValid
        /// starts false and every reference starts null.
        /// </summary>
        internal sealed class KeyMetadata
        {
            internal string[] names;
            internal FeedData algorithm;
            internal FeedData parameters;
            internal FeedData encoding;
            internal bool isValid;
            internal string label;

            internal KeyMetadata()
            {
            }
        }
    }
}
