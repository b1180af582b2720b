/*
 * Turns encoded RSA and DSA key data into key objects from a PrivateKeyProvider. Each reader
 * constructor parses one layout into the BigNumber fields of RsaKeyBase or DsaKeyBase. Some
 * layouts are ASN.1 structures read with BerStream; others are length-prefixed binary read with
 * PacketBuffer. Each constructor then calls LoadRsaKey or LoadDsaKey, which checks that the fields
 * are enough and builds the keys. For both algorithms the public part lands in DsaKey and the
 * private part in RsaKey. Callers read the results through GetRsaKey, GetDsaKey and
 * GetAlgorithmId, and errors surface as ArchiveException with code 280.
 */
using System;

namespace EltaFen
{
    internal abstract class KeyImportBase
    {
        /// <summary>
        /// Set from the private values by LoadRsaKey or LoadDsaKey; stays null when the parsed data
        /// had no private value.
        /// </summary>
        protected internal IKeyEncoder RsaKey = null;
        /// <summary>
        /// Set from the public values by LoadRsaKey or LoadDsaKey; stays null when no public value
        /// was parsed or derived.
        /// </summary>
        protected internal DsaKeyMaterial DsaKey = null;
        /// <summary>
        /// Stays 0 here; the RsaKeyBase constructor sets it to 1 and the DsaKeyBase constructor to
        /// 2.
        /// </summary>
        protected internal int AlgorithmId = 0;

        protected KeyImportBase()
        {
        }

        public IKeyEncoder GetRsaKey()
        {
            return RsaKey;
        }

        public DsaKeyMaterial GetDsaKey()
        {
            return DsaKey;
        }

        public int GetAlgorithmId()
        {
            return AlgorithmId;
        }

        /// <summary>
        /// A null password, or one for which MeasureLength does not return a positive count, gets a
        /// provider from CreateFromKey without the password; any other password goes to
        /// CreateForAlgorithm along with the algorithm name.
        /// </summary>
        protected internal static PrivateKeyProvider CreateKeyFactory(string algorithm, string password)
        {
            if (password == null || !(ConnectionBase.MeasureLength<string>(password, 537, '\u020d') > 0))
            {
                return PrivateKeyProvider.CreateFromKey(algorithm);
            }
            return PrivateKeyProvider.CreateForAlgorithm(algorithm, password);
        }

        /// <summary>
        /// Hands the whole range of data, offset 0 through data.Length, to ZipWriterFacade.E and
        /// returns the same array; a null array fails on data.Length before the call.
        /// </summary>
        protected static byte[] CheckByteArray(byte[] data)
        {
            ZipWriterFacade.E<Array>(data, 0, data.Length, 610, '\u022f');
            return data;
        }

        /// <summary>
        /// Holds only a table and a flag, with no behaviour of its own.
        /// </summary>
        internal sealed class ImportState
        {
            internal ObjectList Table;
            internal bool Flag;

            internal ImportState()
            {
            }
        }
    }

    /// <summary>
    /// The eight BigNumber fields follow the RSA private key components: modulus, both exponents,
    /// both primes, the two prime exponents and the coefficient.
    /// </summary>
    internal abstract class RsaKeyBase : KeyImportBase
    {
        protected internal BigNumber Modulus = null;
        protected internal BigNumber PublicExponent = null;
        protected internal BigNumber PrivateExponent = null;
        protected internal BigNumber Prime1 = null;
        protected internal BigNumber Prime2 = null;
        protected internal BigNumber Exponent1 = null;
        protected internal BigNumber Exponent2 = null;
        protected internal BigNumber Coefficient = null;

        protected internal RsaKeyBase()
        {
            AlgorithmId = 1;
        }

        /// <summary>
        /// Requires a modulus and at least one exponent. A public exponent yields DsaKey through
        /// CreateKeyFormatter. A private exponent yields RsaKey in full form when the public
        /// exponent and both primes are present; otherwise it yields a two-value form from the
        /// modulus and private exponent alone. The two precondition throws sit outside the try, so
        /// they keep their own messages.
        /// </summary>
        protected internal void LoadRsaKey(string password)
        {
            if (Modulus == null)
            {
                throw new ArchiveException(280, "RSA key data contained no modulus.");
            }
            if (PublicExponent == null && PrivateExponent == null)
            {
                throw new ArchiveException(280, "RSA key data contained no public or private values.");
            }
            try
            {
                PrivateKeyProvider factory = CreateKeyFactory("RSA", password);
                if (PublicExponent != null)
                {
                    DsaKey = factory.CreateKeyFormatter(new KeyPairSpec(Modulus, PublicExponent));
                }
                if (PrivateExponent != null)
                {
                    if (PublicExponent != null && Prime1 != null && Prime2 != null)
                    {
                        // Only readers that leave these fields unset reach the derivations;
                        // RsaKeyFromSequence never reads Exponent1 or Exponent2, so both are
                        // computed here from PrivateExponent, the prime and BigNumber.bjj.
                        if (Exponent1 == null)
                        {
                            Exponent1 = PrivateExponent.G(Prime1.s(BigNumber.bjj));
                        }
                        if (Exponent2 == null)
                        {
                            Exponent2 = PrivateExponent.G(Prime2.s(BigNumber.bjj));
                        }
                        if (Coefficient == null)
                        {
                            // Filled from Prime2 and Prime1 only when the reader supplied no
                            // coefficient; RsaPrivateKeyReader always supplies one.
                            Coefficient = Prime2.d(Prime1);
                        }
                        RsaKey = factory.CreateKeyEncoder(new RsaPrivateKeyParts(Modulus, PublicExponent, PrivateExponent, Prime1, Prime2, Exponent1, Exponent2, Coefficient));
                    }
                    else
                    {
                        RsaKey = factory.CreateKeyEncoder(new RsaKeyParts(Modulus, PrivateExponent));
                    }
                }
            }
            catch (Exception)
            {
                // Any provider failure is replaced by this one message, so the original exception
                // is not passed on.
                throw new ArchiveException(280, "Could not validate RSA key data.");
            }
        }

        /// <summary>
        /// Plain holder of buffers, offsets and counters; nothing in these readers touches it.
        /// </summary>
        internal sealed class DecodeTables
        {
            internal bool[] StateFlags;
            internal char[] BufferA;
            internal char[] BufferB;
            internal char[] BufferC;
            internal int[] OffsetsA;
            internal int[] OffsetsB;
            internal ParseTable Table;
            internal int Position;
            internal int Count;
            internal int Limit;
            internal int Step;
            internal int Mark;
            internal int Level;
            internal int Depth;
            internal int Index;

            internal DecodeTables()
            {
            }
        }
    }

    /// <summary>
    /// After the version INTEGER, a constructed SEQUENCE (tag bit 16) marks a wrapped key. That
    /// SEQUENCE holds the algorithm OID and a NULL, and an OCTET STRING (bit 4) follows it. The
    /// string's contents are reopened and their own version is skipped. A bare key goes straight to
    /// its modulus INTEGER.
    /// </summary>
    internal sealed class RsaPrivateKeyReader : RsaKeyBase
    {
        public RsaPrivateKeyReader(byte[] data, string password)
        {
            BerStream reader = new BerStream(data);
            try
            {
                reader.Trim();
                reader.ReadInteger();
            }
            catch (Exception)
            {
                // Failing to open the outer SEQUENCE or read the version is reported with the
                // password message.
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            byte[] value = reader.ReadValueBytes();
            if ((reader.GetTag() & 16) == 16)
            {
                BerStream algorithm = new BerStream(value);
                algorithm.ReadOidString();
                algorithm.ReadNull();
                value = reader.ReadValueBytes();
                if ((reader.GetTag() & 4) == 4)
                {
                    reader = new BerStream(value);
                    reader.Trim();
                    reader.ReadInteger();
                    value = reader.ReadValueBytes();
                }
            }
            // At this point value must hold the modulus INTEGER from either the bare or the
            // unwrapped form.
            if ((reader.GetTag() & 2) != 2)
            {
                throw new ArchiveException(280, "Unknown ASN.1 format for RSA key.");
            }
            try
            {
                // The eight INTEGERs are read in their fixed order, modulus first and coefficient
                // last; a short sequence fails here and is reported as a password error.
                Modulus = new BigNumber(1, value);
                PublicExponent = new BigNumber(1, reader.ReadValueBytes());
                PrivateExponent = new BigNumber(1, reader.ReadValueBytes());
                Prime1 = new BigNumber(1, reader.ReadValueBytes());
                Prime2 = new BigNumber(1, reader.ReadValueBytes());
                Exponent1 = new BigNumber(1, reader.ReadValueBytes());
                Exponent2 = new BigNumber(1, reader.ReadValueBytes());
                Coefficient = new BigNumber(1, reader.ReadValueBytes());
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            // Runs outside the try, so LoadRsaKey's own error messages reach the caller unchanged.
            LoadRsaKey(password);
        }
    }

    /// <summary>
    /// Accepts a bare key made of a modulus and exponent, or a wrapped one. The wrapped form is an
    /// algorithm SEQUENCE followed by a BIT STRING whose first byte, the unused-bit count, is
    /// dropped before the contents are reopened. Only the public exponent is read, so only DsaKey
    /// ends up set.
    /// </summary>
    internal sealed class RsaPublicKeyReader : RsaKeyBase
    {
        public RsaPublicKeyReader(byte[] data, string password)
        {
            BerStream reader = new BerStream(data);
            byte[] value = null;
            try
            {
                reader.Trim();
                value = reader.ReadValueBytes();
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            if ((reader.GetTag() & 16) == 16)
            {
                BerStream algorithm = new BerStream(value);
                algorithm.ReadOidString();
                algorithm.ReadNull();
                value = reader.ReadValueBytes();
            }
            // CopyBytesRange starts at offset 1 with length value.Length - 1, skipping exactly the
            // leading unused-bit byte.
            if ((reader.GetTag() & 3) == 3)
            {
                reader = new BerStream(CertificateCodec.CopyBytesRange(value, 1, value.Length - 1));
                reader.Trim();
                value = reader.ReadValueBytes();
            }
            if ((reader.GetTag() & 2) != 2)
            {
                throw new ArchiveException(280, "Unknown ASN.1 format for RSA key.");
            }
            try
            {
                Modulus = new BigNumber(1, value);
                PublicExponent = new BigNumber(1, reader.ReadValueBytes());
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            LoadRsaKey(password);
        }

        /// <summary>
        /// Plain holder of key-related text, options and flags; no logic uses it here.
        /// </summary>
        internal sealed class RsaParts
        {
            internal ConfigAttribute Spec;
            internal TextBuffer Primary;
            internal TextBuffer Secondary;
            internal TextBuffer Tertiary;
            internal string Title;
            internal bool HasSalt;
            internal bool IsOptional;
            internal bool IsLocked;
            internal string Passphrase;
            internal CertOptions Options;
            internal bool IsStrict;
            internal string Label;

            internal RsaParts()
            {
            }
        }
    }

    /// <summary>
    /// After one discarded Int32, the values arrive in this order: public exponent, private
    /// exponent, modulus, coefficient, then the two primes. No prime exponents are present, so
    /// LoadRsaKey derives both.
    /// </summary>
    internal sealed class RsaKeyFromSequence : RsaKeyBase
    {
        public RsaKeyFromSequence(byte[] data, string password)
        {
            try
            {
                PacketBuffer buffer = new PacketBuffer(data);
                buffer.ReadInt32();
                PublicExponent = new BigNumber(1, buffer.ReadBitmap());
                PrivateExponent = new BigNumber(1, buffer.ReadBitmap());
                Modulus = new BigNumber(1, buffer.ReadBitmap());
                Coefficient = new BigNumber(1, buffer.ReadBitmap());
                Prime1 = new BigNumber(1, buffer.ReadBitmap());
                Prime2 = new BigNumber(1, buffer.ReadBitmap());
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            LoadRsaKey(password);
        }
    }

    /// <summary>
    /// Reads from a buffer the caller has already positioned, taking the public exponent first and
    /// then the modulus. With no private value, only DsaKey is produced.
    /// </summary>
    internal sealed class RsaKeyFromCapi : RsaKeyBase
    {
        public RsaKeyFromCapi(PacketBuffer buffer, string password)
        {
            try
            {
                PublicExponent = new BigNumber(1, buffer.ReadLengthPrefixedBytes());
                Modulus = new BigNumber(1, buffer.ReadLengthPrefixedBytes());
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            LoadRsaKey(password);
        }
    }

    /// <summary>
    /// These fields are the DSA domain parameters Prime, SubPrime and Generator, plus the private
    /// value and the public value.
    /// </summary>
    internal abstract class DsaKeyBase : KeyImportBase
    {
        protected internal BigNumber PrivateValue = null;
        protected internal BigNumber Prime = null;
        protected internal BigNumber SubPrime = null;
        protected internal BigNumber Generator = null;
        protected internal BigNumber PublicValue = null;

        protected internal DsaKeyBase()
        {
            AlgorithmId = 2;
        }

        /// <summary>
        /// Requires Prime, SubPrime and Generator, plus at least one of the public or private
        /// values. A missing public value is computed from Generator, PrivateValue and Prime
        /// through L before the provider is built.
        /// </summary>
        protected internal void LoadDsaKey(string password)
        {
            if (!(Prime != null && SubPrime != null && Generator != null))
            {
                throw new ArchiveException(280, "DSA key data is missing one or more parameters.");
            }
            if (PublicValue == null && PrivateValue == null)
            {
                throw new ArchiveException(280, "DSA key data contained no public or private values.");
            }
            if (PublicValue == null)
            {
                PublicValue = Generator.L(PrivateValue, Prime);
            }
            try
            {
                PrivateKeyProvider factory = CreateKeyFactory("DSA", password);
                if (PublicValue != null)
                {
                    DsaKey = factory.CreateKeyFormatter(new KeyQuadSpec(PublicValue, Prime, SubPrime, Generator));
                }
                if (PrivateValue != null)
                {
                    // The private value together with the domain parameters fills RsaKey; the
                    // public value above fills DsaKey.
                    RsaKey = factory.CreateKeyEncoder(new DsaPublicKeySpec(PrivateValue, Prime, SubPrime, Generator));
                }
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Could not validate DSA key data.");
            }
        }
    }

    /// <summary>
    /// In the bare layout, a version is followed by INTEGERs p, q, g, y and x; p, q and g come
    /// straight from outer, y is taken because more data follows it, and x is last. In the wrapped
    /// layout, a SEQUENCE holds the OID and a parameter SEQUENCE with p, q and g. An OCTET STRING
    /// follows, holding only x, so HasMoreData is false and LoadDsaKey computes y.
    /// </summary>
    internal sealed class DsaKeyFromDer : DsaKeyBase
    {
        internal DsaKeyFromDer(byte[] data, string password)
        {
            try
            {
                BerStream outer = new BerStream(data);
                BerStream parameters = outer;
                try
                {
                    outer.Trim();
                    outer.ReadInteger();
                }
                catch (Exception)
                {
                    // This nested throw is caught by the outer catch and thrown again with the
                    // same message.
                    throw new ArchiveException(280, "Error decoding key: password was incorrect.");
                }
                byte[] value = outer.ReadValueBytes();
                if ((outer.GetTag() & 16) == 16)
                {
                    BerStream algorithm = new BerStream(value);
                    algorithm.ReadOidString();
                    // The parameter SEQUENCE's contents become a new stream, so p, q and g are
                    // read from it instead of from outer.
                    parameters = new BerStream(algorithm.ReadValueBytes());
                    value = parameters.ReadValueBytes();
                }
                if ((parameters.GetTag() & 2) != 2)
                {
                    throw new ArchiveException(280, "Unknown ASN.1 format for DSA key.");
                }
                Prime = new BigNumber(1, value);
                SubPrime = new BigNumber(1, parameters.ReadValueBytes());
                Generator = new BigNumber(1, parameters.ReadValueBytes());
                value = outer.ReadValueBytes();
                if ((outer.GetTag() & 4) == 4)
                {
                    outer = new BerStream(value);
                    value = outer.ReadValueBytes();
                }
                if ((outer.GetTag() & 2) != 2)
                {
                    throw new ArchiveException(280, "Unknown ASN.1 format for DSA key.");
                }
                // Decides whether the INTEGER just read is the public value or the last, private
                // value.
                if (outer.HasMoreData())
                {
                    PublicValue = new BigNumber(1, value);
                    value = outer.ReadValueBytes();
                    if ((outer.GetTag() & 2) != 2)
                    {
                        throw new ArchiveException(280, "Unknown ASN.1 format for DSA key.");
                    }
                }
                PrivateValue = new BigNumber(1, value);
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            LoadDsaKey(password);
        }
    }

    /// <summary>
    /// Reads an algorithm SEQUENCE whose parameters give p, q and g, then a BIT STRING holding the
    /// public INTEGER. The BIT STRING's leading unused-bit byte is dropped first. Only PublicValue
    /// is set, so RsaKey stays null after LoadDsaKey.
    /// </summary>
    internal sealed class DsaKeyFromPkcs8 : DsaKeyBase
    {
        internal DsaKeyFromPkcs8(byte[] data, string password)
        {
            try
            {
                BerStream outer = new BerStream(data);
                BerStream parameters = outer;
                byte[] value = null;
                try
                {
                    outer.Trim();
                    value = outer.ReadValueBytes();
                }
                catch (Exception)
                {
                    throw new ArchiveException(280, "Error decoding key: password was incorrect.");
                }
                if ((outer.GetTag() & 16) == 16)
                {
                    BerStream algorithm = new BerStream(value);
                    algorithm.ReadOidString();
                    parameters = new BerStream(algorithm.ReadValueBytes());
                    value = parameters.ReadValueBytes();
                }
                if ((parameters.GetTag() & 2) != 2)
                {
                    throw new ArchiveException(280, "Unknown ASN.1 format for DSA key.");
                }
                Prime = new BigNumber(1, value);
                SubPrime = new BigNumber(1, parameters.ReadValueBytes());
                Generator = new BigNumber(1, parameters.ReadValueBytes());
                value = outer.ReadValueBytes();
                if ((outer.GetTag() & 3) == 3)
                {
                    outer = new BerStream(CertificateCodec.CopyBytesRange(value, 1, value.Length - 1));
                    outer.Trim();
                    value = outer.ReadValueBytes();
                }
                if ((outer.GetTag() & 2) != 2)
                {
                    throw new ArchiveException(280, "Unknown ASN.1 format for DSA key.");
                }
                PublicValue = new BigNumber(1, value);
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            LoadDsaKey(password);
        }
    }

    /// <summary>
    /// Two leading Int32 values are discarded. The next five values are read as p, g, q, y and x,
    /// with the generator coming before SubPrime in this layout.
    /// </summary>
    internal sealed class DsaKeyFromSequence : DsaKeyBase
    {
        public DsaKeyFromSequence(byte[] data, string password)
        {
            PacketBuffer buffer = new PacketBuffer(data);
            try
            {
                buffer.ReadInt32();
                buffer.ReadInt32();
                Prime = new BigNumber(1, buffer.ReadBitmap());
                Generator = new BigNumber(1, buffer.ReadBitmap());
                SubPrime = new BigNumber(1, buffer.ReadBitmap());
                PublicValue = new BigNumber(1, buffer.ReadBitmap());
                PrivateValue = new BigNumber(1, buffer.ReadBitmap());
            }
            catch (Exception)
            {
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            LoadDsaKey(password);
        }
    }
}
