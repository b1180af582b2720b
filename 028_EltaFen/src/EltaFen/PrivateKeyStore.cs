/*
 * Loads a PKCS#12 archive and answers certificate and private key lookups from it. The archive
 * comes either from the bytes passed in or from a file the bytes name as text. Load keeps the
 * password and the source, then ParsePfx and ParseSafeContents fill entries with certificates and
 * keyEntries with key bags that are still encrypted. Every key operation decrypts again through
 * DecryptBag with the password saved by Load and records the key's algorithm in the shared
 * keyAlgorithm field. CreateEntry writes a new archive back to the same place, so Load must run
 * before it.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;

namespace EltaFen
{
    internal sealed class PrivateKeyStore : CertificateStore
    {
        /// <summary>
        /// Holds the algorithm identifier text of the most recently decrypted key.
        /// GetPrivateKeyBytes, GetKeyType and GetPrivateKey overwrite it.
        /// </summary>
        private string keyAlgorithm = "";
        /// <summary>
        /// One KeyEntry per key bag, in archive order. FindKeyEntry returns the first alias match,
        /// and GetKeyType looks only at the first entry.
        /// </summary>
        private ObjectList keyEntries = new ObjectList();

        protected internal PrivateKeyStore()
        {
        }

        /// <summary>
        /// Saves password as keyLabel, the secret that DecryptBag and CreateEntry use later, and
        /// keeps a copy of the raw data and the storeType. With storeType 2 the data is decoded to
        /// text that names an EntryInfo. If its check fails, Load returns with nothing parsed, but
        /// privateData still holds that text for CreateEntry.
        /// </summary>
        public override void Load(int storeType, byte[] data, string password)
        {
            keyLabel = password;
            this.privateData = CertificateCodec.CopyBytes(data);
            encoding = storeType;

            if (storeType == 2)
            {
                EntryInfo file = new EntryInfo(CertificateCodec.DecodeDefaultText(data));
                if (!file.o())
                {
                    return;
                }

                ByteBuffer3 contents = new ByteBuffer3();
                // Chunks of up to 64 KiB are appended until a read returns zero, and the result
                // replaces data.
                byte[] buffer = new byte[65536];
                int count = 0;
                try
                {
                    FileReaderStream reader = new FileReaderStream(file);
                    while ((count = reader.Read(buffer)) > 0)
                    {
                        contents.AppendRange(buffer, 0, count);
                    }

                    reader.Close();
                }
                catch (Exception)
                {
                    throw new ArchiveException(305, AttributeEncoder.JoinText<string, string, string>("Could not read file (", file.n(), ").", 'Θ', 974));
                }

                data = contents.ToArray();
            }
            else if (data.Length == 0)
            {
                // Empty in-memory data leaves both lists empty and skips the decoder.
                return;
            }

            ParsePfx(data);
        }

        /// <summary>
        /// Only when the outer content is the PathNormalizer form are its bytes decoded as the
        /// ContentInfo list. Otherwise the list stays empty and nothing is loaded.
        /// </summary>
        private void ParsePfx(byte[] data)
        {
            AuthSafeEntry pfx = new AuthSafeEntry();
            pfx.DecodeBytes(data);
            ContentInfoList contentInfos = new ContentInfoList();
            if (pfx.dataInfo.Selector.L is PathNormalizer)
            {
                contentInfos.DecodeBytes(((PathNormalizer)pfx.dataInfo.Selector.L).L);
            }

            // A PathNormalizer item is plain SafeContents and is parsed directly. A
            // CertificateExpiryHandler item is decrypted first, using the algorithm text and
            // parameters taken from Extras. Items of any other kind are skipped.
            for (int index = 0; index < contentInfos.items.t(); index++)
            {
                ContentInfoCodec contentInfo = (ContentInfoCodec)contentInfos.items.G(index);
                if (contentInfo.Selector.L is PathNormalizer)
                {
                    ParseSafeContents(((PathNormalizer)contentInfo.Selector.L).L);
                }
                else if (contentInfo.Selector.L is CertificateExpiryHandler)
                {
                    CertificateExpiryHandler encryptedData = (CertificateExpiryHandler)contentInfo.Selector.L;
                    string algorithm = ((ContentEnvelope)encryptedData.Extras.D).HeaderSection.D;
                    AsnElement parameters = encryptedData.Extras.D.NestedSection as AsnElement;
                    byte[] decrypted = DecryptBag(encryptedData.Extras.C.L, algorithm, parameters);
                    ParseSafeContents(decrypted);
                }
            }
        }

        /// <summary>
        /// Certificate bags count only when their type matches the given identifier string; other
        /// certificate types are ignored. Key bags are kept encrypted, so a wrong password surfaces
        /// only when a key is used.
        /// </summary>
        private void ParseSafeContents(byte[] data)
        {
            SafeContentsList safeContents = new SafeContentsList();
            safeContents.DecodeBytes(data);
            for (int index = 0; index < safeContents.items.t(); index++)
            {
                SafeBagEntry bag = (SafeBagEntry)safeContents.items.G(index);
                if (bag.bagContents.L is ContentTypeHandler)
                {
                    ContentTypeHandler certificateBag = (ContentTypeHandler)bag.bagContents.L;
                    if (S3FileService.S3Location.StringEquals<string, string>(certificateBag.Processor.D, "1.2.840.113549.1.9.22.1", 381, 263))
                    {
                        ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
                        certificate.DecodeBytes(((TimeStampInfo)certificateBag.Store.L).L);
                        CertificateEntry entry = new CertificateEntry();
                        // FriendlyName is filled from the same attribute identifier that fills
                        // KeyEntry.Alias below.
                        entry.FriendlyName = GetAttribute(bag.bagTrailer.L, "1.2.840.113549.1.9.21");
                        entry.Certificate = certificate;
                        ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.entries, entry, 927, 921);
                    }
                }
                else if (bag.bagContents.L is PublicTypeChecker)
                {
                    KeyEntry keyEntry = new KeyEntry();
                    keyEntry.Alias = GetAttribute(bag.bagTrailer.L, "1.2.840.113549.1.9.21");
                    keyEntry.Label = GetAttribute(bag.bagTrailer.L, "1.2.840.113549.1.9.20");
                    keyEntry.PrivateKeyInfo = (PublicTypeChecker)bag.bagContents.L;
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(keyEntries, keyEntry, 107, 109);
                }
            }
        }

        /// <summary>
        /// Scans the attributes for the given identifier and reads only the first value of each
        /// match. For the ...9.21 identifier the value must have tag 4, and the text of
        /// ReadIntLittleEndian over all its bytes is returned. For ...9.20 the value must have tag
        /// 30 and is decoded as UTF-16BE. A match with another tag keeps the scan going, and any
        /// other identifier or no match gives an empty string.
        /// </summary>
        private string GetAttribute(ObjectList attributes, string oid)
        {
            for (int index = 0; index < attributes.t(); index++)
            {
                AttributeEncoder attribute = (AttributeEncoder)attributes.G(index);
                if (S3FileService.S3Location.StringEquals<string, string>(attribute.HeaderCodec.D, oid, 951, 973))
                {
                    AsnElement value = (AsnElement)((NullableRowEncoder)attribute).BodyCodec.T.G(0);
                    byte[] content = value.content;
                    if (S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.9.21", 318, 324) && value.tag == 4)
                    {
                        return RandomAccessFile.ConcatStrings<object, object>("", CertificateCodec.ReadIntLittleEndian(content, 0, content.Length), '\u009F', 177);
                    }

                    if (S3FileService.S3Location.StringEquals<string, string>(oid, "1.2.840.113549.1.9.20", 455, 445) && value.tag == 30)
                    {
                        return CertificateCodec.DecodeWithNamedEncoding(value.content, "UTF-16BE");
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Uses the same last-match selection as FindCertificate, but the name match is
        /// case-sensitive. If nothing matches, the result is empty.
        /// </summary>
        public override string ExportPublicKey(string name, byte[] encoded)
        {
            CertificateEntry selected = null;
            for (int index = 0; index < this.entries.t(); index++)
            {
                CertificateEntry entry = (CertificateEntry)this.entries.G(index);
                if (S3FileService.S3Location.StringEquals<string, string>(name, "*", 483, 409))
                {
                    selected = entry;
                }
                else if (ConnectionOptions.IndexOfText<string, string>(GetIssuer(entry.Certificate), name, 155, 146) > -1)
                {
                    // There is no exact-issuer branch and no check that nothing is selected yet,
                    // so among issuers containing name the last one wins unless an encoded match
                    // stops the loop first.
                    selected = entry;
                }

                if (CertificateCodec.BytesEqual(encoded, GetEncoded(entry.Certificate)))
                {
                    selected = entry;
                    break;
                }
            }

            if (selected == null)
            {
                return "";
            }
            return CertificateStore.GetPublicKeyPem(selected.Certificate);
        }

        /// <summary>
        /// Derives a key and an IV from keyLabel with SHA1, then decrypts. Identifiers ending in .1
        /// and .2 take the Rc4 path, .3 and .4 the 3des path, and .5 and .6 the rc2 path.
        /// </summary>
        private byte[] DecryptBag(byte[] data, string algorithm, AsnElement parameters)
        {
            int keyBits = 0;

            // The key length in bytes is keyBits / 8: 128 gives 16, 192 gives 24 and 40 gives 5.
            // Any other identifier leaves keyBits at 0 and ends in TextProcessorBase.EmptyBytes.
            if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.1", 886, 780))
            {
                keyBits = 128;
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.2", 92, 38))
            {
                keyBits = 40;
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.3", 378, 256))
            {
                keyBits = 192;
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.4", 219, 161))
            {
                keyBits = 128;
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.5", 136, 242))
            {
                keyBits = 128;
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.6", 2, 120))
            {
                keyBits = 40;
            }

            // The parameters are re-encoded and decoded as DataEnvelope. Its Tags supply the salt,
            // and its Details feed both derivations.
            byte[] encodedParameters = parameters.EncodeToBytes();
            DataEnvelope pbeParameters = new DataEnvelope();
            pbeParameters.DecodeBytes(encodedParameters);
            PasswordKeyDeriver deriver = new PasswordKeyDeriver();
            deriver.SetSalt(pbeParameters.Tags.L);
            deriver.SetHashName("SHA1");
            deriver.SetPassword(keyLabel);

            byte[] result;
            try
            {
                byte[] derivedKey = deriver.DeriveKeyType1(pbeParameters.Details.L, keyBits / 8);
                // The 8-byte second derivation is the IV for the two block-cipher branches; the
                // Rc4 branch does not use it.
                byte[] iv = deriver.DeriveKeyType2(pbeParameters.Details.L, 8);
                if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.1", 3, 121) ||
                    S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.2", 668, 742))
                {
                    result = Rc4Stub.Rc4Decrypt(data, derivedKey);
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.3", 374, 268) ||
                         S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.4", 464, 426))
                {
                    SymmetricAlgorithm cipher = (SymmetricAlgorithm)KeyUtility.J("3des");
                    KeyUtility.n(cipher, PaddingMode.PKCS7);
                    KeyUtility.c(cipher, CipherMode.CBC);
                    ICryptoTransform decryptor = (ICryptoTransform)RestrictBlock.CreateDecryptor<SymmetricAlgorithm>(cipher, derivedKey, iv, 893, '\u0328');
                    result = decryptor.TransformFinalBlock(data, 0, data.Length);
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.5", 713, 691) ||
                         S3FileService.S3Location.StringEquals<string, string>(algorithm, "1.2.840.113549.1.12.1.6", 826, 832))
                {
                    SymmetricAlgorithm cipher = (SymmetricAlgorithm)KeyUtility.J("rc2");
                    KeyUtility.n(cipher, PaddingMode.PKCS7);
                    KeyUtility.c(cipher, CipherMode.CBC);
                    KeyUtility.y(cipher, keyBits);
                    ICryptoTransform decryptor = cipher.CreateDecryptor(derivedKey, iv);
                    result = decryptor.TransformFinalBlock(data, 0, data.Length);
                }
                else
                {
                    result = TextProcessorBase.EmptyBytes;
                }
            }
            catch (Exception)
            {
                // Every failure in derivation or decryption, including a padding error caused by a
                // wrong password, becomes this error 271, and the inner exception is dropped.
                throw new ArchiveException(271, "Cannot open certificate store: The specified password is not correct.");
            }

            return result;
        }

        public override void Unsupported(string name)
        {
            throw new ArchiveException(702, "Not implemented.");
        }

        /// <summary>
        /// Aliases hold the ...9.21 attribute text set in ParseSafeContents, so callers must pass
        /// that text.
        /// </summary>
        private KeyEntry FindKeyEntry(string alias)
        {
            for (int index = 0; index < keyEntries.t(); index++)
            {
                KeyEntry keyEntry = (KeyEntry)keyEntries.G(index);
                if (S3FileService.S3Location.StringEquals<string, string>(keyEntry.Alias, alias, 385, 507))
                {
                    return keyEntry;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the key, then decrypts it with keyLabel from Load through GetPrivateKeyBytes.
        /// The keyAlgorithm tests must come after that call, because the call is what sets
        /// keyAlgorithm. An RSA key is wrapped under "PRIVATE KEY", a DSA key under "DSA PRIVATE
        /// KEY", and any other algorithm gives an empty string. An unknown alias and any failure
        /// both give error 289.
        /// </summary>
        public override string ExportPrivateKey(string alias, string password)
        {
            KeyEntry keyEntry = FindKeyEntry(alias);
            if (keyEntry == null)
            {
                throw new ArchiveException(289, "Unable to parse private key");
            }

            string pem;
            try
            {
                byte[] keyData = GetPrivateKeyBytes(keyEntry.PrivateKeyInfo);
                if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.113549.1.1.1", 452, 446))
                {
                    pem = CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes(keyData, "PRIVATE KEY"));
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.10040.4.1", 17, 107))
                {
                    pem = CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes(keyData, "DSA PRIVATE KEY"));
                }
                else
                {
                    pem = "";
                }
            }
            catch (Exception)
            {
                throw new ArchiveException(289, "Unable to parse private key");
            }

            return pem;
        }

        /// <summary>
        /// Decrypts the bag, decodes it as a key info sequence and stores its algorithm text in
        /// keyAlgorithm.
        /// </summary>
        private byte[] GetPrivateKeyBytes(PublicTypeChecker encryptedKey)
        {
            byte[] keyData = null;
            if (encryptedKey != null)
            {
                keyData = DecryptBag(encryptedKey.Body.L, encryptedKey.Header.HeaderSection.D, encryptedKey.Header.NestedSection as AsnElement);
            }

            SequenceEncoder keyInfo = new SequenceEncoder();
            keyInfo.DecodeBytes(keyData);
            keyAlgorithm = keyInfo.OidField.HeaderSection.D;

            byte[] result;
            // For RSA, a fresh SequenceEncoder carrying version 0, the same algorithm text and a
            // copy of the key bytes is encoded and returned. For DSA the decrypted bytes are
            // copied unchanged. Any other algorithm returns null.
            if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.113549.1.1.1", 209, 171))
            {
                byte[] rsaKey = CertificateCodec.CopyBytes(keyInfo.DataField.L);
                keyInfo = new SequenceEncoder();
                ((AsnInteger)keyInfo.VersionField).IntegerValue = 0;
                keyInfo.OidField.HeaderSection.D = keyAlgorithm;
                keyInfo.DataField.L = rsaKey;
                result = CertificateCodec.CopyBytes(keyInfo.EncodeToBytes());
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.10040.4.1", 859, 801))
            {
                result = CertificateCodec.CopyBytes(keyData);
            }
            else
            {
                result = null;
            }

            return result;
        }

        public override bool HasPrivateKey(string alias)
        {
            return FindKeyEntry(alias) != null;
        }

        /// <summary>
        /// Returns the ...9.20 attribute text stored as Label, or an empty string for an unknown
        /// alias.
        /// </summary>
        public override string GetDescription(string alias)
        {
            KeyEntry keyEntry = FindKeyEntry(alias);
            return keyEntry != null ? keyEntry.Label : "";
        }

        /// <summary>
        /// Decides from the first key entry only and decrypts it with keyLabel. It returns 1 for
        /// RSA, 2 for DSA, and -1 for another algorithm or when there are no keys. Nothing catches
        /// here, so error 271 from DecryptBag reaches the caller.
        /// </summary>
        public override int GetKeyType()
        {
            if (keyEntries.t() > 0)
            {
                PublicTypeChecker encryptedKey = ((KeyEntry)keyEntries.G(0)).PrivateKeyInfo;
                byte[] keyData = DecryptBag(encryptedKey.Body.L, encryptedKey.Header.HeaderSection.D, encryptedKey.Header.NestedSection as AsnElement);
                SequenceEncoder keyInfo = new SequenceEncoder();
                keyInfo.DecodeBytes(keyData);
                keyAlgorithm = keyInfo.OidField.HeaderSection.D;
                if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.113549.1.1.1", 923, 993))
                {
                    return 1;
                }

                if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.10040.4.1", 625, 523))
                {
                    return 2;
                }
            }

            return -1;
        }

        /// <summary>
        /// An unknown alias and any decoding failure give error 289, and an algorithm other than
        /// the two handled returns null.
        /// </summary>
        public override IKeyEncoder GetPrivateKey(string alias, string password)
        {
            KeyEntry keyEntry = FindKeyEntry(alias);
            if (keyEntry == null)
            {
                throw new ArchiveException(289, "Unable to parse private key");
            }

            IKeyBase result;
            try
            {
                byte[] keyData = null;
                if (keyEntry.PrivateKeyInfo != null)
                {
                    keyData = DecryptBag(keyEntry.PrivateKeyInfo.Body.L, keyEntry.PrivateKeyInfo.Header.HeaderSection.D, keyEntry.PrivateKeyInfo.Header.NestedSection as AsnElement);
                }

                SequenceEncoder keyInfo = new SequenceEncoder();
                keyInfo.DecodeBytes(keyData);
                keyAlgorithm = keyInfo.OidField.HeaderSection.D;
                if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.113549.1.1.1", 637, 519))
                {
                    // All eight integers of the inner RSA key sequence go to RsaPrivateKeyParts,
                    // which the "RSA" provider turns into the key encoder.
                    RsaPrivateKeySequence rsaKey = new RsaPrivateKeySequence();
                    rsaKey.DecodeBytes(keyInfo.DataField.L);
                    BigNumber modulus = new BigNumber(1, rsaKey.Modulus.L);
                    BigNumber publicExponent = new BigNumber(1, rsaKey.PublicExponent.L);
                    BigNumber privateExponent = new BigNumber(1, rsaKey.PrivateExponent.L);
                    BigNumber prime1 = new BigNumber(1, rsaKey.Prime1.L);
                    BigNumber prime2 = new BigNumber(1, rsaKey.Prime2.L);
                    BigNumber exponent1 = new BigNumber(1, rsaKey.Exponent1.L);
                    BigNumber exponent2 = new BigNumber(1, rsaKey.Exponent2.L);
                    BigNumber coefficient = new BigNumber(1, rsaKey.Coefficient.L);
                    RsaPrivateKeyParts keyParts = new RsaPrivateKeyParts(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
                    PrivateKeyProvider provider = PrivateKeyProvider.CreateFromKey("RSA");
                    result = provider.CreateKeyEncoder((IKeySpec)keyParts);
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(keyAlgorithm, "1.2.840.10040.4.1", 405, 495))
                {
                    // The domain values come from the algorithm parameters and the key value comes
                    // from DataField. They are passed to DsaPublicKeySpec for the "DSA" provider.
                    KeyInfoSequence dsaParameters = new KeyInfoSequence();
                    dsaParameters.DecodeBytes(keyInfo.OidField.NestedSection.EncodeToBytes());
                    CertificateContextHandle keyValue = new CertificateContextHandle();
                    keyValue.DecodeBytes(keyInfo.DataField.L);
                    BigNumber publicValue = new BigNumber(1, keyValue.L);
                    BigNumber prime = new BigNumber(1, dsaParameters.Header.L);
                    BigNumber subprime = new BigNumber(1, dsaParameters.Data.L);
                    BigNumber generator = new BigNumber(1, dsaParameters.Footer.L);
                    DsaPublicKeySpec keySpec = new DsaPublicKeySpec(publicValue, prime, subprime, generator);
                    PrivateKeyProvider provider = PrivateKeyProvider.CreateFromKey("DSA");
                    result = provider.CreateKeyEncoder((IKeySpec)keySpec);
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception)
            {
                throw new ArchiveException(289, "Unable to parse private key");
            }

            return (IKeyEncoder)result;
        }

        /// <summary>
        /// Uses the same selection as ExportPublicKey. It returns null when nothing matches, or
        /// when CreatePublicKey's result is not a DsaKeyMaterial, because the as cast yields null.
        /// </summary>
        public override DsaKeyMaterial GetPublicKey(string name, byte[] encoded)
        {
            CertificateEntry selected = null;
            for (int index = 0; index < this.entries.t(); index++)
            {
                CertificateEntry entry = (CertificateEntry)this.entries.G(index);
                if (S3FileService.S3Location.StringEquals<string, string>(name, "*", 436, 462))
                {
                    selected = entry;
                }
                else if (ConnectionOptions.IndexOfText<string, string>(GetIssuer(entry.Certificate), name, 127, 118) > -1)
                {
                    selected = entry;
                }

                if (CertificateCodec.BytesEqual(encoded, GetEncoded(entry.Certificate)))
                {
                    selected = entry;
                    break;
                }
            }

            if (selected == null)
            {
                return null;
            }

            return CreatePublicKey(selected.Certificate) as DsaKeyMaterial;
        }

        /// <summary>
        /// The archive is protected with keyLabel from Load. When Load saw storeType 2, privateData
        /// still holds the text Load decoded, so the archive is written through ArchiveWriter to
        /// that location. Otherwise the archive bytes replace privateData. Any failure becomes
        /// error 291.
        /// </summary>
        public override void CreateEntry(string subject, int keyType, int keySize, Certificate certificate, ArchiveMetadata metadata, ObjectList extensions, string password, int validity, string serial)
        {
            try
            {
                byte[] archive = PemKeyCodec.BuildPkcs12(subject, keyType, keyLabel, keySize, certificate, metadata, extensions, validity, serial);
                if (encoding == 2)
                {
                    ArchiveWriter writer = new ArchiveWriter(CertificateCodec.DecodeDefaultText(this.privateData));
                    writer.Write(archive);
                    writer.Close();
                }
                else
                {
                    this.privateData = CertificateCodec.CopyBytes(archive);
                }
            }
            catch (Exception ex)
            {
                throw new ArchiveException(291, ArchiveException.k(ex));
            }
        }

        internal static DbParameter GetDbParameter<T0>(T0 parameters, int index, int seed, short check) where T0 : DbParameterCollection
        {
            return parameters[index];
        }

        /// <summary>
        /// Completes an asynchronous write begun with BeginWrite on the same stream, so an error
        /// from that write is raised here.
        /// </summary>
        internal static void CompleteWrite<T0, T1>(T0 stream, T1 result, char seed, int check) where T0 : Stream where T1 : IAsyncResult
        {
            stream.EndWrite(result);
        }
    }

    /// <summary>
    /// One key bag: Alias is the ...9.21 text that FindKeyEntry matches, Label is the ...9.20 text,
    /// and PrivateKeyInfo is the still-encrypted bag that DecryptBag opens.
    /// </summary>
    internal sealed class KeyEntry
    {
        internal string Alias = "";
        internal string Label = "";
        internal PublicTypeChecker PrivateKeyInfo = null;

        public KeyEntry()
        {
        }
    }
}
