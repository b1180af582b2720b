/*
 * Walks XML nodes, decrypts the content of each XML Encryption EncryptedData element, and passes
 * other nodes on to the base writer. Begin stores the settings object, the EncryptedData and
 * EncryptedKey lists, a key and a certificate, resets the cursors and flags, and logs around the
 * GetSignatureAlgorithm call. HandleNode tracks EncryptedKey, EncryptedData and CipherValue tags:
 * the EncryptedData start tag sets up the shared Decryptor, text inside a CipherValue is fed to
 * it, and the end tag finishes it. The Decryptor writes plain text back through this object's
 * WriteNodeText, which forwards it to the settings object.
 */
namespace QuadeRix
{
    internal sealed class XmlDecryptionHandler : XmlStackWriter
    {
        /// <summary>
        /// True between an EncryptedData start tag and its end tag. Together with isFirst, which
        /// marks being inside EncryptedKey, it decides which nodes are kept from the base writer.
        /// </summary>
        private bool inEncryptedData;
        private Decryptor decryptor = new Decryptor();
        private NumberFunction.NumberConvertState decryptState = new NumberFunction.NumberConvertState { Context = new TextBuffer2() };

        public XmlDecryptionHandler() : base(null, new object())
        {
        }

        public void Begin(CryptoSettings settings, ElementList encryptedData, ElementList encryptedKeys, ByteBuffer key, CertificateRecord certificate)
        {
            attributeList = settings;
            decryptState.Source = encryptedData;
            childList = encryptedKeys;
            decryptState.Target = key;
            decryptState.Scope = certificate;
            // Setting both cursors to -1 makes the positional fallbacks in FindEncryptedData and
            // FindEncryptedKey start at entry 0.
            lineNumber = -1;
            columnNumber = -1;
            isFirst = false;
            inEncryptedData = false;
            decryptState.IsActive = false;
            decryptState.Context.Reset();
            SetDefaultNamespace("Starting to decrypt EncryptedData content.");
            GetSignatureAlgorithm();
            SetDefaultNamespace("EncryptedData content decrypted.");
            TraceDecryptedXml();
        }

        private void TraceDecryptedXml()
        {
            decryptState.Context.Reset();
            SetCulture("Decrypted XML:");
            SetCulture(decryptState.Context.GetText());
        }

        protected internal override void HandleNode(int kind, string value, string qualifiedName, string localName, string namespaceUri)
        {
            bool handled = false;
            // Going by the log messages, kind 1 is a start tag and kind 2 an end tag; the value of
            // a kind 0 node is what gets decrypted.
            if (kind == 1)
            {
                if (CheckNamespace(localName, "EncryptedKey", XmlEncNamespace))
                {
                    isFirst = true;
                }

                if (CheckNamespace(localName, "EncryptedData", XmlEncNamespace))
                {
                    inEncryptedData = true;
                    SetDefaultNamespace("Found EncryptedData element start tag, starting to decrypt.");
                    StartEncryptedData();
                }

                // Only a CipherValue inside EncryptedData and outside EncryptedKey turns
                // decryption on. Key cipher values come from the EncryptedKey entries in
                // StartEncryptedData instead.
                if (CheckNamespace(localName, "CipherValue", XmlEncNamespace) && inEncryptedData && !isFirst)
                {
                    decryptState.IsActive = true;
                }
            }

            if (kind == 0 && decryptState.IsActive)
            {
                DecryptCipherText(value);
            }

            // handled is computed after the start-tag checks but before the end-tag checks. This
            // keeps the EncryptedData and EncryptedKey start and end tags, and everything between
            // them, away from base.HandleNode.
            if (isFirst || inEncryptedData)
            {
                handled = true;
            }

            if (kind == 2)
            {
                if (CheckNamespace(localName, "EncryptedKey", XmlEncNamespace))
                {
                    isFirst = false;
                }

                if (CheckNamespace(localName, "EncryptedData", XmlEncNamespace))
                {
                    inEncryptedData = false;
                    EndEncryptedData();
                    SetDefaultNamespace("Found EncryptedData element end tag, decrypt succeeded.");
                }

                if (CheckNamespace(localName, "CipherValue", XmlEncNamespace) && inEncryptedData && !isFirst)
                {
                    decryptState.IsActive = false;
                }
            }

            if (!handled)
            {
                base.HandleNode(kind, value, qualifiedName, localName, namespaceUri);
            }
        }

        private void StartEncryptedData()
        {
            TextBuffer2 id = new TextBuffer2();
            id.Set(GetAttributeValueByName("Id"));
            EncryptedDataWriter encryptedData = FindEncryptedData(id.GetText());
            // The key search uses the Id of the entry that was found, not the attribute value, so
            // an entry found by position is searched with its own Id.
            EncryptedDataWriter encryptedKey = FindEncryptedKey(encryptedData.Id.GetText());
            string cipherAlgorithm = GetCipherAlgorithmName(encryptedData.EncryptionAlgorithm.GetText());
            TextBuffer2 digestMethod = new TextBuffer2();
            if (encryptedKey != null)
            {
                AppendDigestMethodName(encryptedKey.DigestAlgorithm.GetText(), digestMethod);
            }

            SetDefaultNamespace(FormatWithOneArg("Algorithm: {0}", cipherAlgorithm));
            SetDefaultNamespace(FormatWithOneArg("DigestMethod Algorithm: {0}", digestMethod.GetText()));
            // The settings object receives the algorithm name first. It then gets a key name
            // through SetDigestMethod, taken from EncryptedKey if present, otherwise from
            // EncryptedData when that is non-empty. Last come the Id, type index and MIME type.
            attributeList.SetAlgorithmUri(cipherAlgorithm);
            if (encryptedKey != null)
            {
                attributeList.SetDigestMethod(encryptedKey.KeyInfo.KeyName.GetText());
            }
            else if (encryptedData.KeyInfo.KeyName.GetLength() > 0)
            {
                attributeList.SetDigestMethod(encryptedData.KeyInfo.KeyName.GetText());
            }

            attributeList.SetKeyParameters(encryptedData.Id.GetText(), GetElementKindIndex(encryptedData.Type.GetText()), encryptedData.MimeType.GetText());
            // Without an EncryptedKey, the key from Begin is used as is. Otherwise that key is not
            // used, and the RSA-processed CipherValue of the EncryptedKey becomes the symmetric
            // key.
            if (encryptedKey == null)
            {
                decryptor.Decrypt(this, decryptState.Target, cipherAlgorithm);
            }
            else
            {
                ByteBuffer symmetricKey = new ByteBuffer();
                ByteBuffer cipherValue = new ByteBuffer();
                bool useOaep = false;
                cipherValue.c(encryptedKey.CipherValue.GetText());
                cipherValue.c();
                // OAEP is turned on for either OAEP URI: RsaOaepUri selects SHA-256 and
                // RsaOaepMgf1pUri selects SHA-1. Any other algorithm leaves OAEP off.
                if (CompareOrdinal(RsaOaepMgf1pUri, encryptedKey.EncryptionAlgorithm.GetText()) == 0 || CompareOrdinal(RsaOaepUri, encryptedKey.EncryptionAlgorithm.GetText()) == 0)
                {
                    SetDefaultNamespace("Using OAEP.");
                    useOaep = true;
                }

                RsaCryptoProcessor rsa = new RsaCryptoProcessor(null, new object());
                SetDefaultNamespace("Starting to decrypt SymmetricKey using input Cert. Algorithm: RSA.");
                rsa.SetUseOaep(useOaep);
                if (useOaep)
                {
                    if (CompareOrdinal(RsaOaepUri, encryptedKey.EncryptionAlgorithm.GetText()) == 0)
                    {
                        rsa.SetCulture(XmlCryptoAlgorithms.Sha256Name);
                    }
                    else
                    {
                        rsa.SetCulture(Sha1Name);
                    }
                }

                rsa.SetData(cipherValue.o());
                if (digestMethod.GetLength() > 0)
                {
                    rsa.SetHashAlgorithmId(GetDigestIndex(digestMethod.GetText()));
                }

                // The RSA step uses the certificate from Begin. The buffer from GetOutputBuffer
                // after Encrypt becomes the symmetric key handed to the Decryptor.
                rsa.SetCertificate(decryptState.Scope);
                rsa.Encrypt();
                symmetricKey.j(rsa.GetOutputBuffer());
                SetDefaultNamespace("SymmetricKey decrypted.");
                decryptor.Decrypt(this, symmetricKey, cipherAlgorithm);
            }
        }

        private void EndEncryptedData()
        {
            decryptor.Finish();
        }

        private void DecryptCipherText(string text)
        {
            decryptor.ReadFile(text);
        }

        private EncryptedDataWriter FindEncryptedData(string id)
        {
            for (int index = 0; index < decryptState.Source.GetCount(); index++)
            {
                EncryptedDataWriter encryptedData = (EncryptedDataWriter)decryptState.Source.GetItem(index);
                // An id match counts only when AddSignedElementId returns more than 0, and the
                // matching index is stored in lineNumber so the positional fallback continues
                // after it. For example, with lineNumber -1 and no match, entry 0 is returned,
                // then entry 1 on the next call, then null once the list is used up.
                if (((SessionBase)this).AddSignedElementId(id) > 0 && CompareOrdinal(id, encryptedData.Id.GetText()) == 0)
                {
                    lineNumber = index;
                    return encryptedData;
                }
            }

            if (lineNumber + 1 < decryptState.Source.GetCount())
            {
                lineNumber++;
                return (EncryptedDataWriter)decryptState.Source.GetItem(lineNumber);
            }

            return null;
        }

        private EncryptedDataWriter FindEncryptedKey(string id)
        {
            // When AddSignedElementId returns 0, the keys are taken in order through columnNumber.
            // Otherwise the first entry whose DataReferences.b(id) is not -1 is returned, or null
            // if there is none.
            if (((SessionBase)this).AddSignedElementId(id) == 0)
            {
                if (columnNumber + 1 < childList.GetCount())
                {
                    columnNumber++;
                    return (EncryptedDataWriter)childList.GetItem(columnNumber);
                }

                return null;
            }

            for (int index = 0; index < childList.GetCount(); index++)
            {
                EncryptedDataWriter encryptedKey = (EncryptedDataWriter)childList.GetItem(index);
                if (encryptedKey.DataReferences.b(id) != -1)
                {
                    return encryptedKey;
                }
            }

            return null;
        }

        protected internal override void FinishDocument()
        {
            base.FinishDocument();
            attributeList.FinishDocument();
        }

        protected internal override void WriteNodeText(int kind, string text)
        {
            // Decrypted text from the Decryptor arrives here. At log level 3 it is also kept in
            // decryptState.Context before going to the settings object.
            if (GetTarget() != null && GetTarget().GetLogLevel() == 3)
            {
                decryptState.Context.Append(text);
            }

            attributeList.WriteNodeText(kind, text);
        }

        internal static System.Type ResolveType<T0>(T0 typeName, int key1, int key2) where T0 : class
        {
            // Casts typeName to string, so any other class type throws InvalidCastException.
            // Type.GetType returns null when no type of that name is found.
            return System.Type.GetType((string)(object)typeName);
        }
    }
}
