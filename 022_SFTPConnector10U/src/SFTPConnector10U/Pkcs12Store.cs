/*
 * Loads a PKCS#12 store from bytes or from a file path, keeps its certificates in Records and its
 * still-encrypted private keys in PendingEntries, and serves both by alias or by subject.
 * SendPacket must run first: it saves the password in Identity and parses the outer PFX, its
 * authenticated safes and each SafeContents bag. Keys are decrypted on demand by Decrypt with that
 * saved password, and GetText, GetErrorCode and OpenItem leave the decrypted key's algorithm OID
 * in Passphrase2. Certificates and keys are paired through the alias taken from their localKeyId
 * attribute. OpenSession writes a newly built store back to the source path or into Payload.
 */
namespace SFTPConnector10U
{
    using MelmeTro;
    using System;
    using System.Collections;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    internal sealed class Pkcs12Store : CertificateStore3
    {
        /// <summary>
        /// PendingEntries is created here because ParseSafeContents appends key entries to it
        /// during SendPacket.
        /// </summary>
        protected internal Pkcs12Store()
        {
            this.Passphrase2 = "";
            this.PendingEntries = new ObjectList();
        }

        public override void SendPacket(int type, byte[] data, string password)
        {
            // Identity keeps the password for every later Decrypt call, while FormatCode and
            // Payload let OpenSession write back to the same place the store came from.
            this.Identity = password;
            this.Payload = PemCodec.CopyBytes(data);
            this.FormatCode = type;

            // Type 2 means data holds a UTF-8 file path; a missing file returns quietly and leaves
            // the store empty instead of raising an error.
            if (type == 2)
            {
                RemoteFile file = new RemoteFile(PemCodec.BytesToUtf8Text(data));
                if (!file.Exists())
                {
                    return;
                }

                ByteBuffer content = new ByteBuffer();
                // Reads in 64 KiB chunks until Read returns 0, appending only the count actually
                // read each time.
                byte[] buffer = new byte[0x10000];
                int count = 0;
                try
                {
                    FileBackedStream stream = new FileBackedStream(file);
                    while ((count = stream.Read(buffer)) > 0)
                    {
                        content.AppendRange(buffer, 0, count);
                    }

                    stream.Flush();
                }
                catch (Exception)
                {
                    throw new SftpException2(305, StringJoiner2.K<string, string, string>("Could not read file (", file.GetName(), ").", 699, 687));
                }

                data = content.ToArray();
            }
            else if (data.Length == 0)
            {
                // Empty in-memory data is not parsed, so the store simply stays empty.
                return;
            }

            try
            {
                // Only SftpException2 failures, such as the 271 thrown by Decrypt on a wrong
                // password, are rewrapped with the combined format-or-password message.
                this.ParseStore(data);
            }
            catch (SftpException2 ex)
            {
                throw new SftpException2(ex, "Cannot open cerificate store: Invalid format or the specified password is not correct.");
            }
        }

        /// <summary>
        /// Decodes the outer PFX and then each ContentInfo of its authenticated safe, sending every
        /// SafeContents to ParseSafeContents.
        /// </summary>
        private void ParseStore(byte[] data)
        {
            ContentWriter pfx = new ContentWriter();
            pfx.DecodeOrThrow(data);
            ContentInfosSerializer safes = new ContentInfosSerializer();

            // The authenticated safe is read only when it is plain data content; otherwise safes
            // stays empty and the loop below loads nothing.
            if (pfx.BodyWriter.ContentType.Inner is ContentStream)
            {
                safes.DecodeOrThrow(((ContentStream) pfx.BodyWriter.ContentType.Inner).Content);
            }

            for (int i = 0; i < safes.ChildCount(); i++)
            {
                ContentTypeSelector contentInfo = (ContentTypeSelector) safes.GetChild(i);
                if (contentInfo.ContentType.Inner is ContentStream)
                {
                    this.ParseSafeContents(((ContentStream) contentInfo.ContentType.Inner).Content);
                }
                else if (contentInfo.ContentType.Inner is AlgorithmIdentifier2)
                {
                    // An AlgorithmIdentifier2 entry carries encrypted SafeContents; its PBE
                    // algorithm OID and parameters are handed to Decrypt before parsing.
                    AlgorithmIdentifier2 encrypted = (AlgorithmIdentifier2) contentInfo.ContentType.Inner;
                    string algorithm = encrypted.Parameters.e.V.ObjectIdentifier;
                    AsnElement parameters = encrypted.Parameters.e.g as AsnElement;
                    byte[] decrypted = this.Decrypt(encrypted.Parameters.Q.Content, algorithm, parameters);
                    this.ParseSafeContents(decrypted);
                }
            }
        }

        /// <summary>
        /// Walks every bag of one SafeContents: X.509 certificate bags go to Records, bags whose
        /// value is an MC go to PendingEntries without being decrypted, and every other bag is
        /// ignored.
        /// </summary>
        private void ParseSafeContents(byte[] data)
        {
            SafeContentsSerializer contents = new SafeContentsSerializer();
            contents.DecodeOrThrow(data);

            for (int i = 0; i < contents.ChildCount(); i++)
            {
                EncodingDecoder bag = (EncodingDecoder) contents.GetChild(i);

                if (bag.H.j is HandleValidator)
                {
                    HandleValidator certificateBag = (HandleValidator) bag.H.j;
                    // Only the X.509 certificate type (PKCS#9 1.2.840.113549.1.9.22.1) is loaded;
                    // certificate bags of any other type are skipped.
                    if (CodeLengthEncoder.AreStringsEqual(certificateBag.U.ObjectIdentifier, "1.2.840.113549.1.9.22.1", '˦', 722))
                    {
                        ExtendedCertificateChoice certificate = new ExtendedCertificateChoice();
                        certificate.DecodeOrThrow(((WebRequestHelpers) certificateBag.H.j).Content);
                        CertificateEntry2 entry = new CertificateEntry2();
                        // Alias comes from localKeyId (…9.21) and FriendlyName from friendlyName
                        // (…9.20); each is "" when the attribute is absent. The shared localKeyId
                        // is what later links this certificate to its key.
                        entry.Alias = this.GetAttributeValue(bag.ahq.F, "1.2.840.113549.1.9.21");
                        entry.FriendlyName = this.GetAttributeValue(bag.ahq.F, "1.2.840.113549.1.9.20");
                        entry.Certificate = certificate;
                        CipherDecryptor.AppendItem<ArrayList, object>(this.Records, entry, 'ɰ', 'Ɏ');
                    }
                }
                else if (bag.H.j is MC)
                {
                    // Key entries get the same alias attributes as certificates so FindKey and
                    // ApplyOptions can match the two by alias.
                    KeyEntry keyEntry = new KeyEntry();

                    keyEntry.Alias = this.GetAttributeValue(bag.ahq.F, "1.2.840.113549.1.9.21");
                    keyEntry.FriendlyName = this.GetAttributeValue(bag.ahq.F, "1.2.840.113549.1.9.20");
                    keyEntry.PrivateKey = (MC) bag.H.j;
                    CipherDecryptor.AppendItem<ArrayList, object>(this.PendingEntries, keyEntry, '\u0004', ':');
                }
            }
        }

        /// <summary>
        /// Returns the first value of the first attribute whose OID matches, converted according to
        /// its tag; when the tag is not the expected one the search goes on, and "" is returned
        /// when nothing fits.
        /// </summary>
        private string GetAttributeValue(ObjectList attributes, string oid)
        {
            for (int i = 0; i < attributes.GetCount(); i++)
            {
                HashSizeHelper attribute = (HashSizeHelper) attributes.GetElementAt(i);
                if (CodeLengthEncoder.AreStringsEqual(((AsnObjectIdentifierElement) attribute.I).ObjectIdentifier, oid, 'ώ', 1018))
                {
                    AsnElement value = (AsnElement) attribute.E.GetChild(0);

                    byte[] content = value.Content;
                    // localKeyId as an OCTET STRING (tag 4) is read as one unsigned big-endian
                    // number that becomes the alias text; content bytes 01 02 are read as 258.
                    if (CodeLengthEncoder.AreStringsEqual(oid, "1.2.840.113549.1.9.21", 'Ŗ', 354) && (value.Tag == 4))
                    {
                        return RandomSource.JoinValues<object, object>("", PemCodec.ReadUnsignedBigEndian(content, 0, content.Length), 'α', 1000) as string;
                    }

                    // friendlyName as a BMPString (tag 30) is decoded as UTF-16BE text.
                    if (CodeLengthEncoder.AreStringsEqual(oid, "1.2.840.113549.1.9.20", 'ȡ', 533) && (value.Tag == 30))
                    {
                        string text = PemCodec.DecodeText(content, "UTF-16BE");
                        // Trailing NUL characters are removed one at a time, so "Key\0\0" becomes
                        // "Key" and a name made only of NULs ends up empty.
                        while ((HttpFileReceiver.GetStringLength(text, 205, '\u0098') > 0) && (SocketChannelBase.ReadCharAt(text, HttpFileReceiver.GetStringLength(text, 614, 'ȳ') - 1, 'Ǵ', 418) == 0))
                        {
                            text = PemCodec.Substring(text, 0, HttpFileReceiver.GetStringLength(text, 628, 'ȡ') - 1);
                        }

                        return text;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Uses the same selection rules as ExportItem and returns the public key as PEM. If
        /// nothing matches, an exception is thrown.
        /// </summary>
        public override string ComputeHash(string subject, byte[] rawData)
        {
            CertificateEntry2 match = null;
            // Subject "*" matches every entry and any other subject matches when it occurs inside
            // the entry's subject DN, so the last such entry wins; an entry whose raw bytes equal
            // rawData replaces it and stops the loop.
            for (int i = 0; i < this.Records.GetCount(); i++)
            {
                CertificateEntry2 entry = (CertificateEntry2) this.Records.GetElementAt(i);
                if (CodeLengthEncoder.AreStringsEqual(subject, "*", 'Ƌ', 447))
                {
                    match = entry;
                }
                else if (TextSearchHelper.FindTextIndex(CertificateStore3.GetSubjectDn(entry.Certificate), subject, 78, 36) > -1)
                {
                    match = entry;
                }

                if (PemCodec.BytesEqual(rawData, GetRawKeyBytes(entry.Certificate)))
                {
                    match = entry;
                    break;
                }
            }

            if (match == null)
            {
                // Here no match is an error (272), whereas ExportItem returns null in the same
                // case.
                throw new SftpException2(272, "Cannot find specified certificate.");
            }
            return CertificateStore3.GetPublicKeyPem(match.Certificate);
        }

        /// <summary>
        /// Decrypts PKCS#12 password-based content: the algorithm OID fixes cipher and key size,
        /// key and IV are derived from the saved Identity password and the salt in the parameters
        /// using SHA1, and the whole buffer is decrypted in one call.
        /// </summary>
        private byte[] Decrypt(byte[] data, string algorithm, AsnElement parameters)
        {
            // keyBits stays 0 for an OID not listed here, which leads to the empty result further
            // down.
            int keyBits = 0;
            if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.1", '͢', 854))
            {
                keyBits = 0x80;
            }
            else if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.2", 'ɬ', 600))
            {
                keyBits = 40;
            }
            else if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.3", 'ˏ', 763))
            {
                // …12.1.3 is three-key triple DES, so 192 bits give 24 key bytes.
                keyBits = 0xc0;
            }
            else if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.4", 'Ɉ', 636))
            {
                // …12.1.4 is two-key triple DES, so 128 bits give 16 key bytes.
                keyBits = 0x80;
            }
            else if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.5", 'ʖ', 674))
            {
                keyBits = 0x80;
            }
            else if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.6", 'ç', 211))
            {
                keyBits = 40;
            }

            byte[] parameterBytes = parameters.GetValueBytes();
            MF pbeParameters = new MF();
            pbeParameters.DecodeOrThrow(parameterBytes);

            PbkdfKeyDeriver deriver = new PbkdfKeyDeriver();
            deriver.SetSalt(pbeParameters.L.Content);
            deriver.SetHashAlgorithmName("SHA1");
            deriver.SetPassword(this.Identity);

            try
            {
                // Key length is keyBits / 8 bytes, e.g. 0x80 gives 16; the IV is always 8 bytes,
                // the block size of triple DES and RC2, and the RC4 branch does not use it.
                byte[] key = deriver.DeriveFirstKey(pbeParameters.t.b, keyBits / 8);
                byte[] iv = deriver.DeriveSecondKey(pbeParameters.t.b, 8);
                // …12.1.1 and …12.1.2 are the 128-bit and 40-bit RC4 variants, which are stream
                // ciphers and need no padding or IV.
                if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.1", 'ɺ', 590) || CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.2", 'ʧ', 659))
                {
                    return Rc4Stubs.Rc4Decrypt(data, key);
                }

                if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.3", 'Π', 916) || CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.4", '̸', 780))
                {
                    SymmetricAlgorithm cipher = (SymmetricAlgorithm) CryptoHelper.r("3des");
                    CryptoHelper.a(cipher, PaddingMode.PKCS7);
                    CryptoHelper.H(cipher, CipherMode.CBC);
                    ICryptoTransform transform = (ICryptoTransform) PartnerListOperation.CreateDecryptor(cipher, key, iv, 437, 'ǿ');
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }

                if (CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.5", '\u001E', 42) || CodeLengthEncoder.AreStringsEqual(algorithm, "1.2.840.113549.1.12.1.6", 'L', 120))
                {
                    SymmetricAlgorithm cipher = (SymmetricAlgorithm) CryptoHelper.r("rc2");
                    CryptoHelper.a(cipher, PaddingMode.PKCS7);
                    CryptoHelper.H(cipher, CipherMode.CBC);
                    // The RC2 branch is the only one that passes keyBits to the cipher besides the
                    // key, since RC2 comes in both 40-bit and 128-bit forms here.
                    CryptoHelper.E(cipher, keyBits);
                    ICryptoTransform transform = cipher.CreateDecryptor(key, iv);
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }

                // An unrecognized algorithm OID yields an empty array rather than an error.
                return SftpConnectionBase.EmptyBytes;
            }
            catch (Exception)
            {
                // Every failure in derivation or decryption, including a padding error caused by a
                // wrong password, is reported as 271.
                throw new SftpException2(271, "Cannot open certificate store: The specified password is not correct.");
            }
        }

        public override void DeleteItem(string name)
        {
            throw new SftpException2(702, "Not implemented.");
        }

        /// <summary>
        /// Linear search of PendingEntries returning the first key whose alias equals the given
        /// one, or null; with duplicate aliases the later keys are never found.
        /// </summary>
        private KeyEntry FindKey(string alias)
        {
            for (int i = 0; i < this.PendingEntries.GetCount(); i++)
            {
                KeyEntry entry = (KeyEntry) this.PendingEntries.GetElementAt(i);
                if (CodeLengthEncoder.AreStringsEqual(entry.Alias, alias, 'đ', 293))
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// GetPrivateKeyBytes runs first because it decrypts the key and sets Passphrase2, which
        /// the OID checks below then read. RSA keys come back as "PRIVATE KEY" PEM, DSA keys as
        /// "DSA PRIVATE KEY" PEM, other algorithms as "", and every failure becomes error 289.
        /// </summary>
        public override string GetText(string alias, string password)
        {
            KeyEntry entry = this.FindKey(alias);

            if (entry == null)
            {
                throw new SftpException2(289, "Unable to parse private key");
            }

            try
            {
                byte[] keyBytes = this.GetPrivateKeyBytes(entry.PrivateKey);

                if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.113549.1.1.1", '\u0007', 51))
                {
                    return PemCodec.BytesToUtf8Text(PemCodec.ExtractPem(keyBytes, "PRIVATE KEY"));
                }

                if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.10040.4.1", '«', 159))
                {
                    return PemCodec.BytesToUtf8Text(PemCodec.ExtractPem(keyBytes, "DSA PRIVATE KEY"));
                }

                return "";
            }
            catch (Exception)
            {
                throw new SftpException2(289, "Unable to parse private key");
            }
        }

        /// <summary>
        /// Decrypts a key bag, records the key's algorithm OID in Passphrase2 and returns the bytes
        /// GetText wraps as PEM.
        /// </summary>
        private byte[] GetPrivateKeyBytes(MC privateKey)
        {
            byte[] decrypted = null;
            if (privateKey != null)
            {
                string algorithm = privateKey.M.V.ObjectIdentifier;
                AsnElement parameters = (AsnElement) privateKey.M.g;
                decrypted = this.Decrypt(((Guard) privateKey).O.Content, algorithm, parameters);
            }

            ArrayListWrapper keyInfo = new ArrayListWrapper();
            keyInfo.DecodeOrThrow(decrypted);

            this.Passphrase2 = keyInfo.j.V.ObjectIdentifier;
            if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.113549.1.1.1", 'e', 81))
            {
                // For RSA a fresh structure is encoded holding only version 0, the algorithm OID
                // and the key bytes, so other parts of the decrypted structure are not carried
                // over.
                byte[] keyBytes = PemCodec.CopyBytes(keyInfo.K.Content);
                keyInfo = new ArrayListWrapper();

                keyInfo.R.b = 0;
                keyInfo.j.V.ObjectIdentifier = this.Passphrase2;
                keyInfo.K.Content = keyBytes;
                return PemCodec.CopyBytes(keyInfo.GetValueBytes());
            }

            if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.10040.4.1", 'ʚ', 686))
            {
                // DSA returns the decrypted bytes unchanged, and any other algorithm returns null.
                return PemCodec.CopyBytes(decrypted);
            }

            return null;
        }

        public override bool Exists(string alias)
        {
            return (this.FindKey(alias) != null);
        }

        public override string GetRemoteName(string alias)
        {
            KeyEntry entry = this.FindKey(alias);
            return (entry == null) ? "" : entry.FriendlyName;
        }

        /// <summary>
        /// Reports the algorithm of the first pending key only: 1 for RSA, 2 for DSA, -1 for other
        /// algorithms or when there are no keys. It must decrypt that key to tell, so a wrong
        /// password throws 271 from Decrypt, and it overwrites Passphrase2.
        /// </summary>
        public override int GetErrorCode()
        {
            if (this.PendingEntries.GetCount() > 0)
            {
                MC privateKey = ((KeyEntry) this.PendingEntries.GetElementAt(0)).PrivateKey;
                byte[] decrypted = null;
                string algorithm = privateKey.M.V.ObjectIdentifier;
                AsnElement parameters = (AsnElement) privateKey.M.g;
                decrypted = this.Decrypt(((Guard) privateKey).O.Content, algorithm, parameters);
                ArrayListWrapper keyInfo = new ArrayListWrapper();

                keyInfo.DecodeOrThrow(decrypted);
                this.Passphrase2 = keyInfo.j.V.ObjectIdentifier;
                if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.113549.1.1.1", '̤', 784))
                {
                    return 1;
                }

                if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.10040.4.1", '̕', 801))
                {
                    return 2;
                }
            }
            return -1;
        }

        /// <summary>
        /// Decrypts the key stored under alias and builds a key object from its parts; an unknown
        /// algorithm yields null and any failure, including a wrong password, becomes 289.
        /// </summary>
        public override KeyInfoBase OpenItem(string alias, string password)
        {
            KeyEntry entry = this.FindKey(alias);

            if (entry == null)
            {
                throw new SftpException2(289, "Unable to parse private key");
            }

            IKeyProvider result;
            try
            {
                byte[] decrypted = null;

                if (entry.PrivateKey != null)
                {
                    string algorithm = entry.PrivateKey.M.V.ObjectIdentifier;
                    AsnElement parameters = entry.PrivateKey.M.g as AsnElement;
                    decrypted = this.Decrypt(((Guard) entry.PrivateKey).O.Content, algorithm, parameters);
                }

                ArrayListWrapper keyInfo = new ArrayListWrapper();
                keyInfo.DecodeOrThrow(decrypted);
                this.Passphrase2 = keyInfo.j.V.ObjectIdentifier;

                if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.113549.1.1.1", 'đ', 293))
                {
                    RsaPrivateKey rsaKey = new RsaPrivateKey();
                    rsaKey.DecodeOrThrow(keyInfo.K.Content);
                    // All eight RSA components are taken from the decoded key as BigNumber with
                    // sign argument 1 and passed in the order they are encoded.
                    BigNumber modulus = new BigNumber(1, rsaKey.Modulus.Content);
                    BigNumber publicExponent = new BigNumber(1, rsaKey.PublicExponent.Content);
                    BigNumber privateExponent = new BigNumber(1, rsaKey.PrivateExponent.Content);
                    BigNumber prime1 = new BigNumber(1, rsaKey.Prime1.Content);
                    BigNumber prime2 = new BigNumber(1, rsaKey.Prime2.Content);
                    BigNumber exponent1 = new BigNumber(1, rsaKey.Exponent1.Content);
                    BigNumber exponent2 = new BigNumber(1, rsaKey.Exponent2.Content);
                    BigNumber coefficient = new BigNumber(1, rsaKey.Coefficient.Content);
                    DsaPrivateKeySpec rsaSpec = new DsaPrivateKeySpec(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
                    PrivateKey rsaFactory = (PrivateKey) PrivateKey.CreateForAlgorithm("RSA");
                    result = rsaFactory.GetKeySpec((KeySpec) rsaSpec);
                }
                else if (CodeLengthEncoder.AreStringsEqual(this.Passphrase2, "1.2.840.10040.4.1", 'ν', 905))
                {
                    // DSA domain parameters p, q and g come from the algorithm identifier's
                    // parameters, while the private value x is the integer inside the key content.
                    TaggedValue dsaParameters = new TaggedValue();
                    dsaParameters.DecodeOrThrow(keyInfo.j.g.GetValueBytes());

                    StringUtilities privateValue = new StringUtilities();
                    privateValue.DecodeOrThrow(keyInfo.K.Content);
                    BigNumber x = new BigNumber(1, privateValue.Content);
                    BigNumber p = new BigNumber(1, dsaParameters.Tag2.Content);
                    BigNumber q = new BigNumber(1, dsaParameters.Length.Content);
                    BigNumber g = new BigNumber(1, dsaParameters.Content2.Content);
                    DhParameterSpec dsaSpec = new DhParameterSpec(x, p, q, g);
                    PrivateKey dsaFactory = (PrivateKey) PrivateKey.CreateForAlgorithm("DSA");
                    result = dsaFactory.GetKeySpec((KeySpec) dsaSpec);
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception)
            {
                throw new SftpException2(289, "Unable to parse private key");
            }

            // result is returned through as, so a key object that is not a KeyInfoBase comes back
            // as null.
            return result as KeyInfoBase;
        }

        /// <summary>
        /// Writes one session entry per certificate with its PEM, subject DN, subject name and
        /// serial number, plus whether a private key has the same alias, which is how certificates
        /// are flagged as having a key.
        /// </summary>
        public override void ApplyOptions(CertStoreSession session)
        {
            for (int i = 0; i < this.Records.GetCount(); i++)
            {
                ExtendedCertificateChoice certificate = ((CertificateEntry2) this.Records.GetElementAt(i)).Certificate;
                session.WriteEntryFlag(PemCodec.ExtractPem(GetRawKeyBytes(certificate), "CERTIFICATE"), CertificateStore3.GetSubjectDn(certificate), GetSubjectName(certificate), GetSerialNumber(certificate), this.Exists(((CertificateEntry2) this.Records.GetElementAt(i)).Alias));
            }
        }

        /// <summary>
        /// Picks a certificate with the same rules as ComputeHash but returns its public key as an
        /// object, or null when nothing matches.
        /// </summary>
        public override PublicKeyInfo ExportItem(string subject, byte[] rawData)
        {
            CertificateEntry2 match = null;
            // With several subject matches later entries replace earlier ones; e.g. subject "*"
            // over three certificates with no rawData match selects the third.
            for (int i = 0; i < this.Records.GetCount(); i++)
            {
                CertificateEntry2 entry = (CertificateEntry2) this.Records.GetElementAt(i);

                if (CodeLengthEncoder.AreStringsEqual(subject, "*", 'ΰ', 900))
                {
                    match = entry;
                }
                else if (TextSearchHelper.FindTextIndex(CertificateStore3.GetSubjectDn(entry.Certificate), subject, 859, 817) > -1)
                {
                    match = entry;
                }

                if (PemCodec.BytesEqual(rawData, GetRawKeyBytes(entry.Certificate)))
                {
                    match = entry;
                    break;
                }
            }

            if (match == null)
            {
                return null;
            }
            else
            {
                return (PublicKeyInfo) BuildPublicKey(match.Certificate);
            }
        }

        /// <summary>
        /// Builds new store bytes with KeyCodec.i using the password saved in Identity by
        /// SendPacket; any failure becomes error 291.
        /// </summary>
        public override void OpenSession(string name, int length, int type, Certificate certificate, HostConfig record, ObjectList entries, string extra, int days, string text)
        {
            try
            {
                byte[] storeBytes = KeyCodec.i(name, length, this.Identity, type, certificate, record, entries, days, text);
                // A store loaded from a file (FormatCode 2) is written back to the path held in
                // Payload; otherwise the new bytes replace Payload.
                if (this.FormatCode == 2)
                {
                    ChainedStream stream = new Credentials(PemCodec.BytesToUtf8Text(this.Payload));
                    stream.Write(storeBytes);
                    stream.Flush();
                }
                else
                {
                    this.Payload = PemCodec.CopyBytes(storeBytes);
                }
            }
            catch (Exception ex)
            {
                throw new SftpException2(291, SftpException2.i(ex));
            }
        }
    }
}
