/*
 * Reads certificates and public or private keys from several text and binary encodings and answers
 * lookups over them. Load records the password and format code and hands off to LoadStore, which
 * picks a parser by format code and by what the text contains. PEM, SSH2, PuTTY, OpenSSH, PKCS8
 * and XML key material all end up in the single primaryKey field, while certificates are appended
 * to the entries list. The lookup and export methods then read entries, primaryKey and
 * publicKeyBlob, so Load must run before any of them can find data. Many of the store-writing
 * members only throw a not-available error.
 */
using System;
namespace SmtpOpsu
{
    internal class CertificateStore2 : CodecBase, ICertificateStore
    {
        internal string Subject;
        internal Certificate selectedCertificate;
        /// <summary>
        /// The single key held by the store. Each key block read by LoadStore replaces it, so when
        /// the input holds several PEM keys only the last one parsed remains; for XML input the
        /// first key found is kept instead.
        /// </summary>
        protected internal KeyBase primaryKey = null;
        protected internal string ownerName = "";
        protected internal string passphrase = "";
        /// <summary>
        /// CertificateEntry2 items in the order they were read. Nothing in this class clears the
        /// list, so a second Load call appends to whatever an earlier call left.
        /// </summary>
        protected internal ExtendedArrayList entries = new ExtendedArrayList();
        /// <summary>
        /// Set by SelectEntry to the subject name of the certificate it reports, and passed on to
        /// SetName; it holds a name, not a digest.
        /// </summary>
        protected internal string fingerprint = "";
        protected internal int formatCode = 0;
        /// <summary>
        /// Holds the payload of the MessageData most recently built by SelectEntry.
        /// </summary>
        protected internal byte[] encodedOutput = CodecBase.EmptyBytes;
        protected internal byte[] emptyBuffer = CodecBase.EmptyBytes;
        /// <summary>
        /// Raw key bytes kept for lookups. Once this is non-empty, SelectEntry describes the key
        /// held here and ignores any matching certificate. It is filled from a whole PEM block of
        /// PUBLIC kind or from the SSH public key data of formats 10 and 13.
        /// </summary>
        protected internal byte[] publicKeyBlob = CodecBase.EmptyBytes;
        /// <summary>
        /// Stays null for the formats whose input is read directly as text.
        /// </summary>
        protected internal string originalText = null;
        /// <summary>
        /// Passes a fresh object to the CodecBase constructor; no store data exists until Load is
        /// called.
        /// </summary>
        protected internal CertificateStore2() : base(new object())
        {
        }

        /// <summary>
        /// Entry point for reading store data. The password goes into the passphrase field before
        /// parsing because LoadStore reads it from that field and passes it on to the key readers;
        /// swapping these lines would parse with the password of the previous call.
        /// </summary>
        public virtual void Load(int format, byte[] data, string password)
        {
            passphrase = password;
            formatCode = format;
            LoadStore(format, data);
        }

        /// <summary>
        /// Clears only the remembered path text; entries, primaryKey and publicKeyBlob keep what
        /// earlier loads produced.
        /// </summary>
        public virtual void Reset()
        {
            originalText = null;
        }

        /// <summary>
        /// Loads certificates and keys from the store data.</summary>
        /// <param name="format">store format code</param>
        /// <param name="data">store data</param>
        private void LoadStore(int format, byte[] data)
        {
            // The input bytes are first turned into text by DecodeTrimmedNulString. For the path
            // formats this text is the path; for the others it is the store content itself.
            string text = CertificateCodec.DecodeTrimmedNulString(data);
            // For formats 6, 8, 13, 14 and 16 the input is a file path: it is kept in
            // originalText and the file's bytes are read and decoded as text. Every other format
            // parses the raw bytes as text directly.
            bool isEncodedFormat = format == 6 || format == 8 || format == 13 || format == 14 || format == 16;
            if (isEncodedFormat)
            {
                originalText = text;
                data = CertificateFormatter.ReadFileData(text);
                text = CertificateCodec.DecodeDefault(data);
            }

            // Empty text, whether it came from the input or from the file read at a path, ends the
            // load quietly: no error is raised and no entry or key is added.
            if (CertificateCodec.IsEmptyText(text))
            {
                return;
            }

            // Remembers how many entries existed before this load, so the check at the end can
            // tell whether this call added any certificate, regardless of entries left by earlier
            // calls.
            int countBefore = entries.GetSize();
            // PEM-style blocks take precedence: if the block pattern matches anywhere in the text,
            // every match is processed here and none of the format-specific branches below runs,
            // whatever the format code.
            MatchEnumerator match = (MatchEnumerator)CertificateFormatter.PemBlockPattern.Match(text);
            if (match.HasMatch())
            {
                do
                {
                    // Groups 3, 5, 7, 8 and 9 feed blockType, keyLabel, keyKind, headers and body;
                    // group 0, the whole match, is kept as block for the public key blob.
                    string block = match.GetGroupValue(0);
                    string blockType = match.GetGroupValue(3);
                    string keyLabel = match.GetGroupValue(5);
                    string keyKind = match.GetGroupValue(7);
                    string headers = match.GetGroupValue(8);
                    string body = match.GetGroupValue(9);
                    // A block counts as typed only when group 3 is a non-empty string. Untyped
                    // blocks go through the fallback below, which rewrites their label and kind.
                    bool hasType = blockType is string && LimitedStream.GetStringLength<string>(blockType, 646, 655) != 0;
                    if (!hasType)
                    {
                        // Untyped blocks are refused outright for formats 6 to 9. For formats 10
                        // and 13 the label becomes SSH2 plus the kind captured from the text; for
                        // example, a captured kind of PUBLIC gives SSH2 PUBLIC. This has to run
                        // before keyKind is overwritten below. Other formats keep the captured
                        // label.
                        switch (format)
                        {
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                                throw new SmtpException(271, "Cannot open certificate store: public key encoding method is unknown.");
                            case 10:
                            case 13:
                                keyLabel = "SSH2 " + keyKind;
                                break;
                        }

                        // The kind of an untyped block is then chosen from the passphrase alone: a
                        // null or empty passphrase makes it PUBLIC, and any non-empty one makes it
                        // PRIVATE, whatever the block text captured.
                        if (passphrase == null || !(LimitedStream.GetStringLength<string>(passphrase, 993, 1000) > 0))
                        {
                            keyKind = "PUBLIC";
                        }
                        else
                        {
                            keyKind = "PRIVATE";
                        }
                    }

                    // A CERTIFICATE block, matched without regard to case, becomes a new entry
                    // whose LocalKeyId is the formatted subject name. Any other block, including
                    // one with a null type, is treated as a key.
                    if (blockType != null && CertificateCodec.EqualsIgnoreCase(blockType, "CERTIFICATE"))
                    {
                        CertificateEntry2 entry = new CertificateEntry2();
                        entry.Certificate = DecodeCertificate(CertificateFormatter.DecodeBase64Body(CertificateCodec.EncodeDefault(body)));
                        entry.LocalKeyId = GetCommonName(entry.Certificate);
                        ListHelper.AddItem<System.Collections.ArrayList, object>(entries, entry, 'ʇ', '˯');
                    }
                    else
                    {
                        // For a PUBLIC kind the whole matched block text, not just its body,
                        // becomes publicKeyBlob, so later lookups report this key instead of any
                        // certificate.
                        if (CertificateCodec.EqualsIgnoreCase(keyKind, "PUBLIC"))
                        {
                            publicKeyBlob = CertificateCodec.EncodeDefault(block);
                        }

                        // Every key block replaces primaryKey, so only the last key of a
                        // multi-block input survives. A failure in any block aborts the whole load
                        // and leaves entries added by earlier blocks in place.
                        primaryKey = ReadPemKey(body, passphrase, headers, keyKind, keyLabel, ownerName);
                    }
                }
                while (match.MoveNext());
            }
            else if (format == 8 || format == 9)
            {
                // Without a PEM match, formats 8 and 9 treat the data as one base64 certificate.
                // For format 8 the data already holds the file bytes read above; for format 9 it
                // is still the raw input. A decode error is rewrapped with the original exception
                // kept as its cause.
                try
                {
                    CertificateEntry2 entry = new CertificateEntry2();
                    entry.Certificate = DecodeCertificate(CertificateFormatter.DecodeBase64Body(data));
                    entry.LocalKeyId = GetCommonName(entry.Certificate);
                    ListHelper.AddItem<System.Collections.ArrayList, object>(entries, entry, 'Β', 'Ϻ');
                }
                catch (SmtpException ex)
                {
                    throw new SmtpException(ex, 271, "Invalid certificate.");
                }
            }
            else if (format == 13 || format == 10)
            {
                // Formats 10 and 13 expect a one-line SSH public key. When the pattern matches,
                // group 6 replaces the data; when it does not, the whole data is passed on
                // unchanged, and ReadPemKeyBytes decodes or rejects it.
                match = (MatchEnumerator)CertificateFormatter.SshPublicKeyPattern.Match(text);
                if (match.HasMatch())
                {
                    text = match.GetGroupValue(6);
                    data = CertificateCodec.EncodeUnicode(text);
                }

                publicKeyBlob = data;
                // The label SSH2 PUBLIC steers ReadPemKeyBytes into its SSH wire-format branch,
                // with an empty password and empty headers.
                primaryKey = ReadPemKeyBytes(data, "", "", "PUBLIC", "SSH2 PUBLIC", ownerName);
            }
            else if (format == 14 || format == 15)
            {
                // Formats 14 and 15 require the PuTTY pattern to match; there is no fallback, so
                // text that does not match always fails the load.
                match = (MatchEnumerator)CertificateFormatter.PuttyKeyPattern.Match(text);
                if (match.HasMatch())
                {
                    primaryKey = ReadPuttyKey(match, passphrase, ownerName);
                }
                else
                {
                    throw new SmtpException(271, "Cannot open certificate store: PPK encoding method is unknown.");
                }
            }
            else if (format == 16 || format == 17)
            {
                // Formats 16 and 17 are accepted only if the text contains one of the three
                // element names. The search is by plain text, so a name anywhere in the text
                // passes this check.
                bool looksLikeXml = XOAuth2Mechanism.IndexOfText<string, string>(text, "DSAKeyValue", 'Ⱥ', 519) >= 0 || XOAuth2Mechanism.IndexOfText<string, string>(text, "RSAKeyValue", 'ȼ', 513) >= 0 || XOAuth2Mechanism.IndexOfText<string, string>(text, "X509Data", 'ϓ', 1006) >= 0;
                if (looksLikeXml)
                {
                    // The text is fed to the markup parser in fragment mode and its current node
                    // is walked recursively; certificates go straight into entries while keys are
                    // gathered in a local list.
                    MarkupParser parser = new MarkupParser(null, new object());
                    parser.SetFragmentMode(true);
                    parser.WriteText(text);
                    ExtendedArrayList keys = new ExtendedArrayList();
                    ReadXmlKeys(parser.currentNode, ownerName, entries, keys);
                    // The check counts all entries, including any from an earlier load, so it
                    // fails only when the store holds no entries at all and the XML gave no key.
                    if (!(entries.GetSize() > 0 || keys.GetSize() > 0))
                    {
                        throw new SmtpException(271, "Cannot open certificate store: XML encoding method is unknown.");
                    }

                    if (keys.GetSize() > 0)
                    {
                        // When the XML holds several keys, the first one found in document order
                        // becomes primaryKey and the rest are dropped.
                        primaryKey = (KeyBase)keys.ItemAt(0);
                    }
                }
                else
                {
                    throw new SmtpException(271, "Cannot open certificate store: XML encoding method is unknown.");
                }
            }
            else if (format == 7 || format == 6)
            {
                // Formats 6 and 7 also read one base64 certificate, but a decode error here is
                // replaced by a generic message that does not carry the original exception.
                try
                {
                    CertificateEntry2 entry = new CertificateEntry2();
                    entry.Certificate = DecodeCertificate(CertificateFormatter.DecodeBase64Body(data));
                    entry.LocalKeyId = GetCommonName(entry.Certificate);
                    ListHelper.AddItem<System.Collections.ArrayList, object>(entries, entry, '̻', '͓');
                }
                catch (SmtpException)
                {
                    string message = "Cannot open certificate store: could not read store data.";
                    throw new SmtpException(271, message);
                }
            }
            else
            {
                // Format codes other than 6 to 10 and 13 to 17, such as 11 or 12, reach this
                // branch whenever no PEM block matched.
                string message = "Cannot open certificate store: could not read store data.";
                throw new SmtpException(271, message);
            }

            // When this load added no certificate but produced a key that exposes a key object, a
            // self-signed certificate is made for that key so that name and chain lookups still
            // find an entry. This is the only place in the class that marks an entry as having a
            // private key.
            if (entries.GetSize() == countBefore && primaryKey != null && primaryKey.GetKeyObject() != null)
            {
                CertificateEntry2 entry = new CertificateEntry2();
                entry.Certificate = CreateSelfSignedEntry(primaryKey);
                entry.LocalKeyId = GetCommonName(entry.Certificate);
                entry.HasPrivateKey = true;
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Builds a certificate for a bare key. The key kind decides which CertificateFormatter
        /// pair builder receives the key object and key data: kinds 2 and 3 have their own
        /// builders, and every other kind, including 1, goes to CreateRsaKeyPair. The casts require
        /// the key objects to be of the types each builder takes.
        /// </summary>
        private static ExtendedCertificateOrCertificate CreateSelfSignedEntry(KeyBase key)
        {
            ExtendedCertificateOrCertificate result = new ExtendedCertificateOrCertificate();
            object keyInfo = null;
            if (key.GetKind() == 2)
            {
                keyInfo = CertificateFormatter.CreateDsaKeyPair((DsaKeyContainer)(object)key.GetKeyObject(), (DsaPublicKeyInfo)(object)key.GetKeyData());
            }
            else if (key.GetKind() == 3)
            {
                keyInfo = CertificateFormatter.CreateEcKeyPair((DsaPublicParams)(object)key.GetKeyObject(), (DsaParamsSet)(object)key.GetKeyData());
            }
            else
            {
                keyInfo = CertificateFormatter.CreateRsaKeyPair((EcPublicParams)(object)key.GetKeyObject(), (EcParamsSet)(object)key.GetKeyData());
            }

            try
            {
                // The certificate is built with a null issuer certificate, a null extension list
                // and SHA1, and its subject is pem_key_ followed by the text from GetNewLineText.
                // A CryptographicException from creation is rewrapped as SmtpException, so callers
                // only see that type.
                result.Certificate = CertificateFormatter.CreateCertificate(keyInfo, "CN=pem_key_" + CertificateCodec.GetNewLineText(), 1, 0, 365, (Certificate)null, (ExtendedArrayList)null, "SHA1");
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                throw new SmtpException((System.Exception)ex);
            }

            return result;
        }

        /// <summary>
        /// Creates an empty certificate holder and fills it with DecodeExact; errors from decoding
        /// propagate to the caller unchanged.
        /// </summary>
        private static ExtendedCertificateOrCertificate DecodeCertificate(byte[] data)
        {
            ExtendedCertificateOrCertificate result = new ExtendedCertificateOrCertificate();
            result.DecodeExact(data);
            return result;
        }

        /// <summary>
        /// Walks the XML tree depth first. An X509Data, RSAKeyValue or DSAKeyValue node is handled
        /// on the spot and its children are not searched further; every other node just recurses
        /// into its children, so these elements are found at any depth. A null node ends the
        /// branch.
        /// </summary>
        private static void ReadXmlKeys(NavigationNode node, string owner, ExtendedArrayList certificates, ExtendedArrayList keys)
        {
            if (node == null)
            {
                return;
            }

            if (node.IsNameTest("X509Data"))
            {
                // Only the X509Certificate child returned by FindChildByName is read, and its text
                // is base64-decoded into a certificate entry; an X509Data node without that child
                // adds nothing.
                NavigationNode certificateNode = (NavigationNode)(object)node.FindChildByName("X509Certificate");
                if (certificateNode != null)
                {
                    CertificateEntry2 entry = new CertificateEntry2();
                    entry.Certificate = DecodeCertificate(CertificateCodec.FromBase64String(certificateNode.GetText()));
                    entry.LocalKeyId = GetCommonName(entry.Certificate);
                    ListHelper.AddItem<System.Collections.ArrayList, object>(certificates, entry, 'ϒ', 'κ');
                }
            }
            else if (node.IsNameTest("RSAKeyValue"))
            {
                // Child elements are matched by name and base64-decoded into the parameter fields.
                // Children with other names are ignored, any field with no matching child stays
                // null, and the key is added even when no field was set.
                System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);

                for (int index = 0; index < node.GetCount(); index++)
                {
                    NavigationNode child = node.GetChildAt(index);
                    if (child.IsNameTest("Modulus"))
                    {
                        parameters.Modulus = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("Exponent"))
                    {
                        parameters.Exponent = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("D"))
                    {
                        parameters.D = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("P"))
                    {
                        parameters.P = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("Q"))
                    {
                        parameters.Q = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("DP"))
                    {
                        parameters.DP = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("DQ"))
                    {
                        parameters.DQ = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("InverseQ"))
                    {
                        parameters.InverseQ = CertificateCodec.FromBase64String(child.GetText());
                    }
                }

                ListHelper.AddItem<System.Collections.ArrayList, object>(keys, new RsaParametersKey(parameters, owner), '̐', '\u0378');
            }
            else if (node.IsNameTest("DSAKeyValue"))
            {
                // Same scheme as the RSA branch: P, Q, G, Y and X are taken by name, missing ones
                // stay null, and the key is added regardless.
                System.Security.Cryptography.DSAParameters parameters = default(System.Security.Cryptography.DSAParameters);

                for (int index = 0; index < node.GetCount(); index++)
                {
                    NavigationNode child = node.GetChildAt(index);
                    if (child.IsNameTest("P"))
                    {
                        parameters.P = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("Q"))
                    {
                        parameters.Q = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("G"))
                    {
                        parameters.G = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("Y"))
                    {
                        parameters.Y = CertificateCodec.FromBase64String(child.GetText());
                    }
                    else if (child.IsNameTest("X"))
                    {
                        parameters.X = CertificateCodec.FromBase64String(child.GetText());
                    }
                }

                ListHelper.AddItem<System.Collections.ArrayList, object>(keys, new DsaPrivateKey(parameters, owner), '̔', 'ͼ');
            }
            else
            {
                for (int index = 0; index < node.GetCount(); index++)
                {
                    ReadXmlKeys(node.GetChildAt(index), owner, certificates, keys);
                }
            }
        }

        /// <summary>
        /// Reads a PuTTY private key.
        /// </summary>
        /// <param name="match">matched key file sections.</param>
        /// <param name="password">password used for decrypting the private key section.</param>
        /// <param name="owner">owner of the key.</param>
        private static KeyBase ReadPuttyKey(MatchEnumerator match, string password, string owner)
        {
            // Groups 3, 6 and 8 of the PuTTY match give the encryption name and the base64 public
            // and private sections.
            string encryption = match.GetGroupValue(3);
            string publicBlob = match.GetGroupValue(6);
            string privateBlob = match.GetGroupValue(8);
            // The private section is decrypted with the password and encryption name before
            // anything else, so any error from decryption surfaces before the public algorithm is
            // checked.
            PacketBuffer privateData = new PacketBuffer(CertificateFormatter.DecryptPuttyPrivateBlob(CertificateFormatter.DecodeBase64Body(CertificateCodec.EncodeDefault(privateBlob)), password, encryption));
            PacketBuffer publicData = new PacketBuffer(CertificateFormatter.DecodeBase64Body(CertificateCodec.EncodeDefault(publicBlob)));
            string algorithm = "";
            string message;
            try
            {
                // The public section begins with a length-prefixed algorithm name, and a read
                // failure there is reported as a structure error with the original exception as
                // cause. The buffer stays positioned after the name, so the key constructors read
                // on from that point.
                algorithm = publicData.ReadLengthPrefixedString();
            }
            catch (SmtpException ex)
            {
                message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
                throw new SmtpException((System.Exception)ex, 271, message);
            }

            KeyBase key;
            // Only ssh-rsa and ssh-dss are accepted, matched without regard to case; both key
            // classes receive the public and private buffers together.
            if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-rsa"))
            {
                key = new RsaSplitKey(publicData, privateData, owner);
            }
            else if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-dss"))
            {
                key = new DsaSplitKey(publicData, privateData, owner);
            }
            else
            {
                throw new SmtpException(271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
            }

            return key;
        }

        /// <summary>
        /// Reads a PEM encoded key.
        /// </summary>
        /// <param name="body">base64 key body.</param>
        /// <param name="password">password used for decrypting the key.</param>
        /// <param name="headers">PEM headers.</param>
        /// <param name="kind">PRIVATE or PUBLIC.</param>
        /// <param name="label">PEM label.</param>
        /// <param name="owner">owner of the key.</param>
        private static KeyBase ReadPemKey(string body, string password, string headers, string kind, string label, string owner)
        {
            // Turns the base64 body text into bytes and forwards them to ReadPemKeyBytes, which
            // does the base64 decoding itself.
            KeyBase key = ReadPemKeyBytes(CertificateCodec.EncodeDefault(body), password, headers, kind, label, owner);
            return key;
        }

        /// <summary>
        /// Reads a PEM encoded key.
        /// </summary>
        /// <param name="data">key blob.</param>
        /// <param name="password">password used for decrypting the key.</param>
        /// <param name="headers">PEM headers.</param>
        /// <param name="kind">PRIVATE or PUBLIC.</param>
        /// <param name="label">PEM label.</param>
        /// <param name="owner">owner of the key.</param>
        private static KeyBase ReadPemKeyBytes(byte[] data, string password, string headers, string kind, string label, string owner)
        {
            // Routes one key to its decoder. The steps run in order: the PEM headers give an
            // optional cipher name and IV, the data is base64-decoded, and then the label and kind
            // pick the reader. Labels are compared without regard to case. Any branch that leaves
            // key null ends in the unknown-format error at the bottom.
            byte[] iv = null;
            string cipherName = null;
            bool isPrivate = kind != null && CertificateCodec.EqualsIgnoreCase(kind, "PRIVATE");
            KeyBase key = null;
            // Headers are scanned with PemHeaderPattern. Only DEK-Info with a non-empty value is
            // used, and a later DEK-Info replaces an earlier one.
            if (headers != null && LimitedStream.GetStringLength<string>(headers, 516, 525) > 0)
            {
                MatchEnumerator headerMatch = (MatchEnumerator)CertificateFormatter.PemHeaderPattern.Match(headers);
                if (headerMatch.HasMatch())
                {
                    do
                    {
                        string name = headerMatch.GetGroupValue(1);
                        string value = headerMatch.GetGroupValue(2);
                        if (value != null && LimitedStream.GetStringLength<string>(value, 649, 640) > 0)
                        {
                            value = TextNormalizer.H<string>(value, 573, 609);
                            if (CertificateCodec.EqualsIgnoreCase(name, "DEK-Info"))
                            {
                                // The DEK-Info value is split on commas with empty parts skipped:
                                // the first part is the cipher name and the second is turned into
                                // IV bytes by TransformBytesWithKey.
                                string[] parts = (string[])CertificateCodec.SplitTextIgnoreEmpty(value, ",", true);
                                cipherName = parts[0];
                                iv = (byte[])CertificateCodec.TransformBytesWithKey(8, CertificateCodec.EncodeDefault(parts[1]));
                            }
                        }
                    }
                    while (headerMatch.MoveNext());
                }
            }

            // Every branch below works on these decoded bytes, so callers pass base64 text bytes,
            // not raw DER.
            data = CertificateFormatter.DecodeBase64Body(data);
            if (CertificateCodec.EqualsIgnoreCase(label, "SSH2 ENCRYPTED PRIVATE"))
            {
                PacketBuffer buffer = new PacketBuffer(data);
                // The first 32-bit value must equal a fixed magic number or the data is refused;
                // the second 32-bit value is read and discarded.
                if (buffer.ReadInt32() != 1064303083)
                {
                    string message = "Cannot open certificate store: invalid header in \"" + label + "\" data.";
                    throw new SmtpException(271, message);
                }

                buffer.ReadInt32();
                // The key type, cipher name and encrypted body follow as length-prefixed fields.
                // The body is decrypted with the password and the cipher name taken from the data
                // itself, passing a null IV and true where the DEK-Info path passes its IV and
                // false.
                string keyType = buffer.ReadLengthPrefixedString();
                cipherName = buffer.ReadLengthPrefixedString();
                data = buffer.ReadLengthPrefixedBytes();
                data = CertificateFormatter.DecryptKeyBody(data, password, cipherName, (byte[])null, true);
                keyType = AttachmentPart.V<string>(keyType, 277, 312);
                // The key type, after AttachmentPart.V, is tested by prefix, so longer type
                // strings that start with these forms still match; a type that matches none leaves
                // key null.
                if (NoMoreElementsException.MatchesPrefix<string, string>(keyType, "if-modn{sign{rsa", 403, 454))
                {
                    key = new RsaComponentsKey(data, owner);
                }
                else if (NoMoreElementsException.MatchesPrefix<string, string>(keyType, "dl-modp{sign{dsa", 582, 531))
                {
                    key = new DsaSequenceKey(data, owner);
                }
                else if (NoMoreElementsException.MatchesPrefix<string, string>(keyType, "ec-modp", 324, 273))
                {
                    key = new EcKeyFromPkcs8(data, owner);
                }
            }
            else if (CertificateCodec.EqualsIgnoreCase(label, "SSH2 PUBLIC"))
            {
                // An SSH2 PUBLIC blob is in SSH wire format: a length-prefixed algorithm name
                // followed by the key fields, which the key classes read from the same buffer. The
                // ecdsa-sha2- prefix accepts any curve name after it.
                PacketBuffer buffer = new PacketBuffer(data);
                string algorithm = "";
                try
                {
                    algorithm = buffer.ReadLengthPrefixedString();
                }
                catch (SmtpException ex)
                {
                    string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
                    throw new SmtpException((System.Exception)ex, 271, message);
                }

                if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-rsa"))
                {
                    key = new RsaPublicKey(buffer, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(algorithm, "ssh-dss"))
                {
                    key = new DsaComponentsKey(buffer, owner);
                }
                else if (NoMoreElementsException.MatchesPrefix<string, string>(algorithm, "ecdsa-sha2-", 905, 988))
                {
                    key = new EcKeyFromInfo(buffer, owner);
                }
                else
                {
                    throw new SmtpException(271, "Cannot open certificate store: unrecognized SSH public key algorithm.");
                }
            }
            else if (isPrivate)
            {
                // PKCS8 is chosen only when no DEK-Info header supplied a cipher or IV and the
                // label is ENCRYPTED PRIVATE or PRIVATE. decodeText is false because the bytes
                // were already base64-decoded above, and the encrypted flag follows the label.
                if (!(cipherName is string) && iv == null && (CertificateCodec.EqualsIgnoreCase(label, "ENCRYPTED PRIVATE") || CertificateCodec.EqualsIgnoreCase(label, "PRIVATE")))
                {
                    key = ReadPkcs8Key(data, false, CertificateCodec.EqualsIgnoreCase(label, "ENCRYPTED PRIVATE"), password, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(label, "OPENSSH PRIVATE"))
                {
                    // An OPENSSH PRIVATE label goes to the OpenSSH reader whether or not DEK-Info
                    // headers were present.
                    key = ReadOpenSshKey(data, password, owner);
                }
                else
                {
                    // All other private labels pass through DecryptKeyBody with the header cipher
                    // and IV, either of which may be null, before the label picks the decoder. A
                    // private label that matches none of the three leaves key null.
                    data = CertificateFormatter.DecryptKeyBody(data, password, cipherName, iv, false);
                    if (CertificateCodec.EqualsIgnoreCase(label, "RSA PRIVATE"))
                    {
                        key = new EncryptedRsaKey(data, owner);
                    }
                    else if (CertificateCodec.EqualsIgnoreCase(label, "DSA PRIVATE"))
                    {
                        key = new DsaEncodedKey(data, owner);
                    }
                    else if (CertificateCodec.EqualsIgnoreCase(label, "EC PRIVATE"))
                    {
                        key = new EcPrivateKey(data, owner);
                    }
                }
            }
            else
            {
                // Non-private kinds are matched by label alone; a bare PUBLIC label is handed to
                // ReadPublicKey, which picks the key class from the algorithm identifier inside
                // the data.
                if (CertificateCodec.EqualsIgnoreCase(label, "RSA PUBLIC"))
                {
                    key = new RsaPkcs1Key(data, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(label, "DSA PUBLIC"))
                {
                    key = new DsaRawKey(data, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(label, "EC PUBLIC"))
                {
                    key = new EcPublicKey(data, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(label, "PUBLIC"))
                {
                    key = ReadPublicKey(data, owner);
                }
            }

            // The message speaks of a private key, but any unrecognised label or kind, public ones
            // included, ends here.
            if (key == null)
            {
                string message = "Cannot open certificate store: the private key format is unknown.";
                throw new SmtpException(271, message);
            }

            return key;
        }

        /// <summary>
        /// Derives the OpenSSH cipher key and IV from a password, salt and round count. It refuses
        /// to run in FIPS mode, even when the kdf name is none, and for any kdf other than bcrypt
        /// it leaves cipherKey and cipherIv untouched.
        /// </summary>
        internal static void DeriveBcryptKey(string password, string kdfName, byte[] salt, int rounds, byte[] cipherKey, byte[] cipherIv)
        {
            if (CodecBase.UseFipsCompliantApi)
            {
                throw new System.Security.Cryptography.CryptographicException("OpenSSH formatted keys are not supported in FIPS compliance mode.");
            }

            if (CertificateCodec.EqualsIgnoreCase(kdfName, "bcrypt"))
            {
                // The 48 output bytes cover a 32-byte key plus a 16-byte IV. With remaining at 48,
                // stride is (48 + 31) / 32 = 2 and amount is (48 + 1) / 2 = 24, so two blocks are
                // computed and each contributes 24 bytes.
                byte[] result = new byte[48];
                byte[] output = new byte[32];
                byte[] temp = new byte[32];
                int remaining = 48;
                int stride = (remaining + 32 - 1) / 32;
                int amount = (remaining + stride - 1) / stride;
                int originalLength = remaining;
                // The password is hashed once with SHA-512 and reused as the key of every bcrypt
                // hash below. The hash object is re-initialised before each use.
                System.Security.Cryptography.HashAlgorithm hash = (System.Security.Cryptography.HashAlgorithm)ArrayZeroer.CreateHashAlgorithm("sha512");
                SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(hash, 496, 469);
                byte[] passwordBytes = CertificateCodec.EncodeDefault(password);
                BlockEncryptor2.TransformFinal<System.Security.Cryptography.HashAlgorithm>(hash, passwordBytes, 0, passwordBytes.Length, 565, 588);
                byte[] passwordHash = (byte[])ArrayZeroer.GetHashValue(hash);
                // The salt is copied once into a buffer with four extra bytes; only those last
                // four bytes change from block to block, and they hold the block counter.
                byte[] countSalt = new byte[salt.Length + 4];
                NetHelper.CopyBytes(salt, 0, countSalt, 0, salt.Length);
                for (int counter = 1; remaining > 0; counter++)
                {
                    // The counter is written big-endian: for counter 2 the four bytes are 0, 0, 0,
                    // 2. Each block's first digest is the SHA-512 of salt plus counter.
                    countSalt[salt.Length] = (byte)((counter & 4278190080L) >> 24);
                    countSalt[salt.Length + 1] = (byte)((counter & 16711680) >> 16);
                    countSalt[salt.Length + 2] = (byte)((counter & 65280) >> 8);
                    countSalt[salt.Length + 3] = (byte)(counter & 255);
                    SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(hash, 343, 370);
                    BlockEncryptor2.TransformFinal<System.Security.Cryptography.HashAlgorithm>(hash, countSalt, 0, countSalt.Length, 11, 114);
                    byte[] digest = (byte[])ArrayZeroer.GetHashValue(hash);
                    // The first round seeds both output and temp. Each later round hashes temp,
                    // runs the bcrypt hash of it with the password hash back into temp, and folds
                    // temp into output.
                    XorHelper.u(passwordHash, digest, output);
                    ElGamalParameters.b<System.Array, System.Array>(output, 0, temp, 0, temp.Length, 886, '̗');
                    // rounds comes straight from the key file. A value of 0 or 1 runs no extra
                    // rounds, so output is just the first bcrypt hash.
                    for (int round = 1; round < rounds; round++)
                    {
                        SetOfEncoder.InitializeHash<System.Security.Cryptography.HashAlgorithm>(hash, 1022, 987);
                        BlockEncryptor2.TransformFinal<System.Security.Cryptography.HashAlgorithm>(hash, temp, 0, temp.Length, 826, 835);
                        digest = (byte[])ArrayZeroer.GetHashValue(hash);
                        XorHelper.u(passwordHash, digest, temp);
                        for (int index = 0; index < 32; index++)
                        {
                            output[index] ^= temp[index];
                        }
                    }

                    // Block bytes are interleaved rather than concatenated: byte i of block
                    // counter goes to result[i * stride + counter - 1]. For counter 1 the 24 bytes
                    // land at positions 0, 2, ..., 46 and for counter 2 at 1, 3, ..., 47, so
                    // together they fill all 48. A destination past the end stops the copy and
                    // records how many bytes were placed.
                    int copied = amount;
                    amount = amount > remaining ? remaining : amount;
                    for (int index = 0; index < amount; index++)
                    {
                        int destination = (index * stride) + (counter - 1);
                        if (destination >= originalLength)
                        {
                            copied = index;
                            break;
                        }

                        result[destination] = output[index];
                    }

                    // After the second block, remaining reaches 0 and the loop ends; the counter
                    // only grows while bytes are still owed.
                    remaining -= copied;
                }

                // The first cipherKey.Length bytes form the key and the bytes from offset 32
                // onward form the IV; with the 32-byte key and 16-byte IV from ReadOpenSshKey the
                // two regions meet exactly at 48.
                System.Array.Copy(result, 0, cipherKey, 0, cipherKey.Length);
                System.Array.Copy(result, 32, cipherIv, 0, cipherIv.Length);
            }
        }

        /// <summary>
        /// Reads an OpenSSH private key.
        /// </summary>
        /// <param name="data">private key blob.</param>
        /// <param name="password">password used for decrypting the private key section.</param>
        /// <param name="owner">owner of the key.</param>
        private static KeyBase ReadOpenSshKey(byte[] data, string password, string owner)
        {
            // Parses an openssh-key-v1 blob in a fixed order: magic, cipher name, kdf name and
            // options, two 32-bit values, the public key, the private section length, then the
            // possibly encrypted private section. Every read advances the same buffer, so each
            // skip must match the field layout exactly or later reads land on the wrong bytes.
            KeyBase key = null;
            try
            {
                byte[] kdfSalt = new byte[0];
                byte[] cipherKey = new byte[32];
                byte[] cipherIv = new byte[16];
                int rounds = 0;
                PacketBuffer buffer = new PacketBuffer(data);
                // The magic is read with ReadString, unlike the length-prefixed fields that
                // follow, and is compared without regard to case.
                string magic = buffer.ReadString();
                if (!CertificateCodec.EqualsIgnoreCase(magic, "openssh-key-v1"))
                {
                    throw new SmtpException("Error decoding MAGIC.");
                }

                // The cipher name is read and dropped; when the kdf is bcrypt, decryption below
                // always uses aes in CBC mode with no padding and the derived 32-byte key and
                // 16-byte IV.
                buffer.ReadLengthPrefixedString();
                string kdfName = buffer.ReadLengthPrefixedString();
                // With kdf none, a single length-prefixed options field is skipped and the salt
                // stays empty with rounds at 0. Otherwise a 32-bit value is skipped and the salt
                // and round count are read from the options.
                if (CertificateCodec.EqualsIgnoreCase(kdfName, "none"))
                {
                    buffer.ReadLengthPrefixedString();
                }
                else
                {
                    buffer.ReadInt32();
                    kdfSalt = buffer.ReadLengthPrefixedBytes();
                    rounds = buffer.ReadInt32();
                }

                // Two 32-bit values are skipped here. The key and IV are then derived before the
                // public key is read, so a FIPS-mode refusal comes before any key data is parsed.
                buffer.ReadInt32();
                buffer.ReadInt32();
                DeriveBcryptKey(password, kdfName, kdfSalt, rounds, cipherKey, cipherIv);
                // The public key fields are skipped by type: two blobs for ssh-rsa, four for
                // ssh-dss, a curve name and a point for ecdsa-sha2-nistp256, and one blob for
                // ssh-ed25519. Any other type skips nothing.
                string publicType = buffer.ReadLengthPrefixedString();
                if (CertificateCodec.EqualsIgnoreCase(publicType, "ssh-rsa"))
                {
                    buffer.ReadLengthPrefixedBytes();
                    buffer.ReadLengthPrefixedBytes();
                }
                else if (CertificateCodec.EqualsIgnoreCase(publicType, "ssh-dss"))
                {
                    buffer.ReadLengthPrefixedBytes();
                    buffer.ReadLengthPrefixedBytes();
                    buffer.ReadLengthPrefixedBytes();
                    buffer.ReadLengthPrefixedBytes();
                }
                else if (CertificateCodec.EqualsIgnoreCase(publicType, "ecdsa-sha2-nistp256"))
                {
                    buffer.ReadLengthPrefixedString();
                    buffer.ReadLengthPrefixedBytes();
                }
                else if (CertificateCodec.EqualsIgnoreCase(publicType, "ssh-ed25519"))
                {
                    buffer.ReadLengthPrefixedBytes();
                }

                // Length of the private section. For bcrypt exactly that many bytes are decrypted
                // in one TransformFinalBlock, and the buffer is then reset to read only the
                // plaintext; for none the buffer simply continues into the unencrypted section.
                int privateLength = buffer.ReadInt32();
                if (CertificateCodec.EqualsIgnoreCase(kdfName, "bcrypt"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm cipher = null;
                    try
                    {
                        cipher = (System.Security.Cryptography.SymmetricAlgorithm)ArrayZeroer.CreateAlgorithm("aes");
                    }
                    catch (System.Exception ex)
                    {
                        // A failure to create the aes algorithm is reported as a store error that
                        // carries only the original message.
                        throw new SmtpException(271, SmtpException.GetMessage(ex));
                    }

                    ArrayZeroer.SetMode(cipher, System.Security.Cryptography.CipherMode.CBC);
                    ArrayZeroer.SetPadding(cipher, System.Security.Cryptography.PaddingMode.None);
                    System.Security.Cryptography.ICryptoTransform decryptor = (System.Security.Cryptography.ICryptoTransform)SmtpOpsu.CloneableHashtable.CreateTransform<System.Security.Cryptography.SymmetricAlgorithm>(cipher, cipherKey, cipherIv, 236, 212);
                    byte[] decrypted = decryptor.TransformFinalBlock(buffer.ReadBytes(privateLength), 0, privateLength);
                    buffer.Reset();
                    buffer.SetSegment(decrypted, 0, decrypted.Length);
                }

                // The two 32-bit values at the start of the private section are read and
                // discarded, and then the key type selects how the remaining fields are read.
                buffer.ReadInt32();
                buffer.ReadInt32();
                string keyType = buffer.ReadLengthPrefixedString();
                if (CertificateCodec.EqualsIgnoreCase(keyType, "ssh-rsa"))
                {
                    // The fields are read in the order they appear in the data, where InverseQ
                    // comes before P and Q. Object initializers run in written order, so these
                    // members must stay in this sequence. DP and DQ are not read and stay null.
                    System.Security.Cryptography.RSAParameters parameters = new System.Security.Cryptography.RSAParameters()
                    {
                        Modulus = buffer.ReadLengthPrefixedBytes(),
                        Exponent = buffer.ReadLengthPrefixedBytes(),
                        D = buffer.ReadLengthPrefixedBytes(),
                        InverseQ = buffer.ReadLengthPrefixedBytes(),
                        P = buffer.ReadLengthPrefixedBytes(),
                        Q = buffer.ReadLengthPrefixedBytes()
                    };

                    key = new RsaParametersKey(parameters, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(keyType, "ssh-dss"))
                {
                    // DSA fields are read in the order P, Q, G, Y, X, again relying on initializer
                    // order.
                    System.Security.Cryptography.DSAParameters parameters = new System.Security.Cryptography.DSAParameters()
                    {
                        P = buffer.ReadLengthPrefixedBytes(),
                        Q = buffer.ReadLengthPrefixedBytes(),
                        G = buffer.ReadLengthPrefixedBytes(),
                        Y = buffer.ReadLengthPrefixedBytes(),
                        X = buffer.ReadLengthPrefixedBytes()
                    };

                    key = new DsaPrivateKey(parameters, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(keyType, "ecdsa-sha2-nistp256"))
                {
                    // The curve name is mapped through MapCurveName, the public point is decoded
                    // on that curve, and the private scalar is built as a positive BigNum from its
                    // bytes.
                    string curve = EcKeyBase.MapCurveName(buffer.ReadLengthPrefixedString());
                    EcPoint point = (EcPoint)EcKeyBase.DecodePublicPoint(buffer.ReadLengthPrefixedBytes(), curve);
                    BigNum privateValue = new BigNum(1, buffer.ReadLengthPrefixedBytes());
                    key = new EcKeyFromComponents(curve, point, privateValue, owner);
                }
                else if (CertificateCodec.EqualsIgnoreCase(keyType, "ssh-ed25519"))
                {
                    // For ssh-ed25519 the fields are consumed but no key object is created, so key
                    // stays null and ReadPemKeyBytes then reports the format as unknown.
                    buffer.ReadLengthPrefixedBytes();
                    buffer.ReadLengthPrefixedBytes();
                    buffer.ReadLengthPrefixedBytes();
                }
            }
            catch (SmtpException)
            {
                // SmtpException passes through untouched so that messages built above keep their
                // wording; CryptographicException and every other exception become an
                // SmtpException with code 271 and the prefix below.
                throw;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                throw new SmtpException(271, "Failed to decode OpenSSH private key: " + SmtpException.GetMessage(ex));
            }
            catch (System.Exception ex)
            {
                throw new SmtpException(271, "Failed to decode OpenSSH private key: " + SmtpException.GetMessage(ex));
            }

            return key;
        }

        /// <summary>
        /// Reads a PKCS8 private key.
        /// </summary>
        /// <param name="data">private key blob.</param>
        /// <param name="decodeText">set to true if the blob must be decoded first.</param>
        /// <param name="encrypted">set to true if the blob is PKCS encrypted.</param>
        /// <param name="password">password used for decrypting the key blob if it is encrypted.</param>
        /// <param name="owner">owner of the key.</param>
        private static KeyBase ReadPkcs8Key(byte[] data, bool decodeText, bool encrypted, string password, string owner)
        {
            // Reads a PKCS8 key, with PBES2 decryption first when it is encrypted. ASN.1 elements
            // are reached by position through ReadNestedAt, so any other nesting throws, and the
            // catch turns that into a decode error.
            KeyBase key = null;
            Asn1Codec reader = null;
            try
            {
                if (decodeText)
                {
                    data = CertificateFormatter.DecodeBase64Body(data);
                }

                if (encrypted)
                {
                    reader = new Asn1Codec(data);
                    // The encrypted octets and every algorithm parameter are read at fixed
                    // positions beneath ReadNestedAt(0): the octets at index 1, and the scheme OID
                    // plus the key derivation and cipher parameters beneath index 0.
                    data = reader.ReadNestedAt(0).ReadBytesAt(1);
                    string schemeOid = reader.ReadNestedAt(0).ReadNestedAt(0).ReadOidText();
                    string kdfOid = reader.ReadNestedAt(0).ReadNestedAt(0).ReadNestedAt(1).ReadNestedAt(0).ReadOidText();
                    Asn1Codec kdfParameters = reader.ReadNestedAt(0).ReadNestedAt(0).ReadNestedAt(1).ReadNestedAt(0).ReadNestedAt(1);
                    byte[] salt = (byte[])kdfParameters.ReadBytes();
                    int iterations = kdfParameters.ReadInteger();
                    Asn1Codec cipherParameters = reader.ReadNestedAt(0).ReadNestedAt(0).ReadNestedAt(1).ReadNestedAt(1);
                    string cipher = cipherParameters.ReadOidText();
                    byte[] iv = (byte[])cipherParameters.ReadBytes();
                    // Only the scheme and cipher combination named in the two error messages is
                    // accepted. hmacsha1 is always passed as the PBKDF2 hash, because no hash
                    // choice is read from the data.
                    if (!(NodeLocation.MatchesText<string, string>(kdfOid, "1.2.840.113549.1.5.12", 314, 'ą') && NodeLocation.MatchesText<string, string>(schemeOid, "1.2.840.113549.1.5.13", 159, '\u00A0')))
                    {
                        throw new SmtpException(271, "Failed to decode PKCS8 private key: we only support pkcs5PBKDF2 & pkcs5PBES2.");
                    }

                    if (!NodeLocation.MatchesText<string, string>(cipher, "1.2.840.113549.3.7", 249, 'Æ'))
                    {
                        throw new SmtpException(271, "Failed to decode PKCS8 private key: we only support DES-EDE3-CBC encryption schema.");
                    }

                    cipher = "DES-EDE3-CBC";
                    data = CertificateFormatter.DecryptPbes2(data, password, cipher, salt, false, "hmacsha1", iterations, iv);
                }

                reader = new Asn1Codec(data);
                reader.TrimToElement();
                // The decrypted or plain bytes are parsed afresh. The algorithm identifier is read
                // at index 1 because index 0 of a PKCS8 structure is its version number.
                string algorithmOid = reader.ReadNestedAt(1).ReadOidText();
                // The algorithm OID picks the key class, and each class receives the whole PKCS8
                // bytes, not just the inner key.
                if (NodeLocation.MatchesText<string, string>(algorithmOid, "1.2.840.113549.1.1.1", 831, '̀'))
                {
                    key = new EncryptedRsaKey(data, owner);
                }
                else if (NodeLocation.MatchesText<string, string>(algorithmOid, "1.2.840.10040.4.1", 959, '\u0380'))
                {
                    key = new DsaEncodedKey(data, owner);
                }
                else if (NodeLocation.MatchesText<string, string>(algorithmOid, "1.2.840.10045.2.1", 395, 'ƴ'))
                {
                    key = new EncryptedEcPrivateKey(data, owner);
                }
                else
                {
                    string message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
                    throw new SmtpException(271, message);
                }
            }
            catch (SmtpException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new SmtpException(271, "Failed to decode PKCS8 private key: " + SmtpException.GetMessage(ex));
            }

            return key;
        }

        /// <summary>
        /// Reads a PEM public key.
        /// </summary>
        /// <param name="data">public key blob.</param>
        /// <param name="owner">owner of the key.</param>
        private static KeyBase ReadPublicKey(byte[] data, string owner)
        {
            // Reads a public key blob whose algorithm OID sits at index 0 after TrimToElement. The
            // same three OIDs as in the PKCS8 reader choose the public key class, which again
            // receives the whole data. Errors other than SmtpException become decode errors with
            // code 271.
            KeyBase key = null;
            Asn1Codec reader = null;
            try
            {
                reader = new Asn1Codec(data);
                reader.TrimToElement();
                string algorithmOid = reader.ReadNestedAt(0).ReadOidText();
                if (NodeLocation.MatchesText<string, string>(algorithmOid, "1.2.840.113549.1.1.1", 314, 'ą'))
                {
                    key = new RsaPkcs1Key(data, owner);
                }
                else if (NodeLocation.MatchesText<string, string>(algorithmOid, "1.2.840.10040.4.1", 710, '˹'))
                {
                    key = new DsaRawKey(data, owner);
                }
                else if (NodeLocation.MatchesText<string, string>(algorithmOid, "1.2.840.10045.2.1", 421, 'ƚ'))
                {
                    key = new EcPublicKey(data, owner);
                }
                else
                {
                    string message = "Cannot open certificate store: unknown algorithm OID: " + algorithmOid;
                    throw new SmtpException(271, message);
                }
            }
            catch (SmtpException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new SmtpException(271, "Failed to decode public key: " + SmtpException.GetMessage(ex));
            }

            return key;
        }

        /// <summary>
        /// Looks up by issuer name and serial number; SelectEntry uses them only when both are
        /// non-empty, and otherwise falls back to name matching with an empty name.
        /// </summary>
        public virtual MessageData FindCertificate(string issuer, string serialNumber)
        {
            MessageData result = SelectEntry(issuer, serialNumber, "", (byte[])null);
            return result;
        }

        /// <summary>
        /// Looks up by name or by exact certificate encoding, passing an empty issuer and serial so
        /// that SelectEntry uses its name mode.
        /// </summary>
        public virtual MessageData FindCertificateByKey(string name, byte[] keyBytes)
        {
            MessageData result = SelectEntry("", "", name, keyBytes);
            return result;
        }

        /// <summary>
        /// Finds an entry and fills a MessageData describing it. A non-empty publicKeyBlob
        /// overrides the search, so the result describes the stored key even if a certificate
        /// matched. With no blob, the found certificate is described. With neither a blob nor a
        /// match, an error is raised only when there is also no primaryKey; otherwise an empty
        /// MessageData is returned.
        /// </summary>
        protected internal virtual MessageData SelectEntry(string issuer, string serialNumber, string name, byte[] keyBytes)
        {
            CertificateEntry2 found = null;
            int index = 0;
            while (index < entries.GetSize())
            {
                CertificateEntry2 entry = (CertificateEntry2)entries.ItemAt(index);
                // Issuer and serial mode applies only when both are non-empty. Each entry's issuer
                // name is compared, and the serials are compared after NormalizeToUpper. The loop
                // does not stop on a match, so the last matching entry wins.
                if (LimitedStream.GetStringLength<string>(issuer, 468, 477) > 0 && LimitedStream.GetStringLength<string>(serialNumber, 427, 418) > 0)
                {
                    string entryIssuer = GetSubject(entry.Certificate);
                    string entrySerial = GetSerialHex(entry.Certificate);
                    if (NodeLocation.MatchesText<string, string>(entryIssuer, issuer, 891, '\u0344') && NodeLocation.MatchesText<string, string>(Rc5Cipher.NormalizeToUpper<string>(entrySerial, 'ͷ', '̻'), Rc5Cipher.NormalizeToUpper<string>(serialNumber, '#', 'o'), 557, 'Ȓ'))
                    {
                        found = entry;
                    }
                }
                else
                {
                    string commonName = GetCommonName(entry.Certificate);
                    // In name mode the wildcard takes the current entry at once, before the
                    // encoding comparison can run. Next, a subject name that equals the given
                    // name, directly or after NormalizeName, wins and ends the search.
                    if (NodeLocation.MatchesText<string, string>(name, "*", 637, 'ɂ'))
                    {
                        found = entry;
                        break;
                    }

                    if (CertificateCodec.EqualsIgnoreCase(commonName, name) || CertificateCodec.EqualsIgnoreCase(CertificateFormatter.NormalizeName(commonName), CertificateFormatter.NormalizeName(name)))
                    {
                        found = entry;
                        break;
                    }

                    // A partial match, where the name occurs inside the subject name after
                    // AttachmentPart.V, is kept only if nothing was chosen yet and does not stop
                    // the loop, so a later exact or encoding match still replaces it.
                    if (found == null && (XOAuth2Mechanism.IndexOfText<string, string>(AttachmentPart.V<string>(commonName, 954, 919), AttachmentPart.V<string>(name, 591, 610), '͎', 883) > -1 || XOAuth2Mechanism.IndexOfText<string, string>(AttachmentPart.V<string>(CertificateFormatter.NormalizeName(commonName), 932, 905), CertificateFormatter.NormalizeName(AttachmentPart.V<string>(name, 885, 856)), 'ʔ', 681) > -1))
                    {
                        found = entry;
                    }

                    // A matching certificate encoding replaces whatever was chosen, even a partial
                    // name match, and ends the search.
                    if (CertificateCodec.BytesEqual(keyBytes, GetKeyBytes(entry.Certificate)))
                    {
                        found = entry;
                        break;
                    }
                }

                index++;
            }

            MessageData info = new MessageData();
            // Key mode: the payload is the stored blob, and kinds 1, 2 and 3 give the algorithm
            // names RSA_RSA, X957_DSA and IdEcPublicKey; any other kind leaves the name unset.
            if (publicKeyBlob != null && publicKeyBlob.Length > 0)
            {
                info.SetPayload(publicKeyBlob);
                if (primaryKey.GetKind() == 1)
                {
                    info.SetUserName("RSA_RSA");
                }
                else if (primaryKey.GetKind() == 2)
                {
                    info.SetUserName("X957_DSA");
                }
                else if (primaryKey.GetKind() == 3)
                {
                    info.SetUserName("IdEcPublicKey");
                }

                byte[] keyData = CodecBase.EmptyBytes;
                // If the blob is still in PEM armour it is unwrapped with GetPemBody. Otherwise it is
                // decoded with DecodeBase64Body. The fingerprints are always taken over the bare key bytes.
                MatchEnumerator match = (MatchEnumerator)CertificateFormatter.PemBlockPattern.Match(CertificateCodec.DecodeAsciiOrLatin(publicKeyBlob));
                if (match.HasMatch())
                {
                    keyData = (byte[])CertificateFormatter.GetPemBody(publicKeyBlob);
                }
                else
                {
                    keyData = CertificateFormatter.DecodeBase64Body(publicKeyBlob);
                }

                // MD5, SHA1 and SHA256 digests of the bare key bytes go into the from, to and copy
                // address fields, which carry fingerprints here.
                info.SetFromAddress(CertificateFormatter.ComputeDigest("MD5", keyData));
                info.SetToAddress(CertificateFormatter.ComputeDigest("SHA1", keyData));
                info.SetCopyAddress(CertificateFormatter.ComputeDigest("SHA256", keyData));
                if (primaryKey != null)
                {
                    info.SetState(primaryKey.KeySize());
                }
            }
            else if (found != null)
            {
                // Certificate mode: the digests are over the certificate encoding from
                // GetKeyBytes, the recipient field gets the issuer name, and SetIsEnabled reports
                // whether the entry was marked as holding a private key.
                fingerprint = GetCommonName(found.Certificate);
                byte[] certificateBytes = GetKeyBytes(found.Certificate);
                info.SetPayload(certificateBytes);
                info.SetSender(GetNotBefore(found.Certificate));
                info.SetReplyTo(GetNotAfter(found.Certificate));
                info.SetAttachments(GetExtensions(found.Certificate));
                info.SetRecipient(GetSubject(found.Certificate));
                info.SetHost(found.LocalKeyId);
                info.SetUserName(GetPublicKeyAlgorithm(found.Certificate));
                info.SetState(GetKeySize(found.Certificate));
                info.SetOrganization(GetSerialHex(found.Certificate));
                info.SetPassword(GetPublicKeyOid(found.Certificate));
                info.SetName(fingerprint);
                info.SetFromAddress(CertificateFormatter.ComputeDigest("MD5", certificateBytes));
                info.SetToAddress(CertificateFormatter.ComputeDigest("SHA1", certificateBytes));
                info.SetCopyAddress(CertificateFormatter.ComputeDigest("SHA256", certificateBytes));
                info.SetSubject(GetVersion(found.Certificate));
                info.SetSubjectLine(found.FriendlyName);
                info.SetIsEnabled(found.HasPrivateKey);
            }
            else if (primaryKey == null)
            {
                // Code 272 marks a failed lookup, distinct from the 271 used by load errors.
                throw new SmtpException(272, "Cannot find specified certificate.");
            }

            // The payload of whichever branch ran is also kept in encodedOutput.
            encodedOutput = info.GetPayload();
            return info;
        }

        /// <summary>
        /// Always throws with code 702.
        /// </summary>
        public virtual void SetComment(string comment)
        {
            throw new SmtpException(702, "Not implemented.");
        }

        /// <summary>
        /// Returns the certificate's content bytes through CopyBytesOrEmpty; these bytes feed the
        /// digests, the encoding comparisons in lookups and the PEM blocks built for chains and for
        /// WriteCertificates.
        /// </summary>
        protected internal byte[] GetKeyBytes(ExtendedCertificateOrCertificate certificate)
        {
            return CertificateCodec.CopyBytesOrEmpty(certificate.GetContentBytes()) as byte[];
        }

        /// <summary>
        /// The ASN.1 time is parsed from its expected tag and text, then formatted with
        /// FormatWithOffset in the pattern dd-MMM-yyyy HH:mm:ss.
        /// </summary>
        protected internal string GetNotBefore(ExtendedCertificateOrCertificate certificate)
        {
            System.DateTime notBefore = CertificateFormatter.ParseAsn1Time(certificate.Certificate.certificate.validity.notBefore.ExpectedTag, certificate.Certificate.certificate.validity.notBefore.TimeText);
            string text = RfcDateTime.FormatWithOffset(notBefore, "dd-MMM-yyyy HH:mm:ss");
            return text;
        }

        protected internal string GetNotAfter(ExtendedCertificateOrCertificate certificate)
        {
            System.DateTime notAfter = CertificateFormatter.ParseAsn1Time(certificate.Certificate.certificate.validity.notAfter.ExpectedTag, certificate.Certificate.certificate.validity.notAfter.TimeText);
            string text = RfcDateTime.FormatWithOffset(notAfter, "dd-MMM-yyyy HH:mm:ss");
            return text;
        }

        /// <summary>
        /// Decodes the extensions field only when it is present; a certificate without extensions
        /// yields an empty list rather than null.
        /// </summary>
        protected internal ExtendedArrayList GetExtensions(ExtendedCertificateOrCertificate certificate)
        {
            ExtendedArrayList result;
            if (certificate.Certificate.certificate.extensions.IsPresent)
            {
                ExtensionListEncoder extensions = new ExtensionListEncoder();
                extensions.DecodeExact(certificate.Certificate.certificate.extensions.Content);
                result = (ExtendedArrayList)(object)CertificateFormatter.GetExtensions(extensions);
            }
            else
            {
                result = new ExtendedArrayList();
            }

            return result;
        }

        /// <summary>
        /// Formats the certificate's issuer RDNs, not its subject; callers in this class use the
        /// result as the issuer name in serial lookups, chain building and WriteCertificates.
        /// </summary>
        protected internal string GetSubject(ExtendedCertificateOrCertificate certificate)
        {
            return CertificateFormatter.FormatName(certificate.Certificate.certificate.issuer.Rdns) as string;
        }

        /// <summary>
        /// Renders the subject public key info through ToPemPublicKey and uses no store state.
        /// </summary>
        protected internal static string GetSignatureAlgorithm(ExtendedCertificateOrCertificate certificate)
        {
            return CertificateFormatter.ToPemPublicKey(certificate.Certificate.certificate.subjectPublicKeyInfo) as string;
        }

        /// <summary>
        /// Returns the key algorithm name of the subject public key info; ExportPublicKeyText
        /// compares it with RSA_RSA, X957_DSA and IdEcPublicKey to pick a PEM label.
        /// </summary>
        protected internal string GetPublicKeyAlgorithm(ExtendedCertificateOrCertificate certificate)
        {
            return CertificateFormatter.GetKeyAlgorithm(certificate.Certificate.certificate.subjectPublicKeyInfo) as string;
        }

        protected internal int GetKeySize(ExtendedCertificateOrCertificate certificate)
        {
            int size = CertificateFormatter.GetKeyBits(certificate.Certificate.certificate.subjectPublicKeyInfo);
            return size;
        }

        /// <summary>
        /// Builds the serial as hex: the content bytes are read as a positive BigNum, converted to
        /// base 16, passed through NormalizeToUpper, then padded with leading zeros to two
        /// characters per serial byte. For a two-byte serial whose hex text has one character,
        /// three zeros are added to reach four.
        /// </summary>
        protected internal string GetSerialHex(ExtendedCertificateOrCertificate certificate)
        {
            byte[] serial = (byte[])(object)certificate.Certificate.certificate.serialNumber.Content;
            string text = Rc5Cipher.NormalizeToUpper<string>(new BigNum(1, serial).ToString(16), 'Ē', 'Ş');
            int length = LimitedStream.GetStringLength<string>(text, 428, 421);

            while (length < serial.Length * 2)
            {
                text = "0" + text;
                length++;
            }

            return text;
        }

        /// <summary>
        /// Uses the algorithm identifier on the outer certificate, not the one inside the subject
        /// public key info, and returns its friendly name.
        /// </summary>
        protected internal string GetPublicKeyOid(ExtendedCertificateOrCertificate certificate)
        {
            string algorithm = (string)(object)certificate.Certificate.algorithmId.Identifier.Oid;
            return CertificateFormatter.GetOidFriendlyName(algorithm) as string;
        }

        /// <summary>
        /// Formats the whole subject RDN sequence, not only a common name attribute; this string is
        /// the LocalKeyId of every entry and the name that lookups compare against.
        /// </summary>
        protected internal static string GetCommonName(ExtendedCertificateOrCertificate certificate)
        {
            return CertificateFormatter.FormatName(certificate.Certificate.certificate.subject.Rdns) as string;
        }

        /// <summary>
        /// Maps the stored version number 0, 1 or 2 to V1, V2 or V3; any other value gives an empty
        /// string.
        /// </summary>
        protected internal string GetVersion(ExtendedCertificateOrCertificate certificate)
        {
            string version;

            switch (((VersionNumber)(object)certificate.Certificate.certificate.version.Wrapped).Value)
            {
                case 0:
                    version = "V1";
                    break;
                case 1:
                    version = "V2";
                    break;
                case 2:
                    version = "V3";
                    break;
                default:
                    version = "";
                    break;
            }

            return version;
        }

        /// <summary>
        /// Returns the primary key's key object, or null when no key was loaded; the name and
        /// password are not used.
        /// </summary>
        public virtual IPrivateKey GetKeyHandle(string name, string password)
        {
            IEncodableKey key;
            if (primaryKey != null)
            {
                key = primaryKey.GetKeyObject();
            }
            else
            {
                key = null;
            }

            return (IPrivateKey)(object)key;
        }

        /// <summary>
        /// With a primary key, its key data is returned and the entries are not searched. Otherwise
        /// the entries are searched by name or encoding, and the public key of the chosen
        /// certificate is returned, or null when none matches.
        /// </summary>
        public virtual IKeyHandle FindCertificateForKey(string name, byte[] keyBytes)
        {
            IEncodableKey key;
            if (primaryKey != null)
            {
                key = primaryKey.GetKeyData();
            }
            else
            {
                CertificateEntry2 found = null;
                int index = 0;
                while (index < entries.GetSize())
                {
                    CertificateEntry2 entry = (CertificateEntry2)entries.ItemAt(index);
                    // The rules differ from SelectEntry: wildcard and exact matches do not stop
                    // the loop, so with * the last entry is chosen unless an encoding match ends
                    // the search first. An exact match replaces an earlier choice, while a partial
                    // match only fills an empty one.
                    if (NodeLocation.MatchesText<string, string>(name, "*", 976, 'ϯ'))
                    {
                        found = entry;
                    }
                    else if (NodeLocation.MatchesText<string, string>(GetCommonName(entry.Certificate), name, 719, '˰'))
                    {
                        found = entry;
                    }
                    else if (found == null && XOAuth2Mechanism.IndexOfText<string, string>(GetCommonName(entry.Certificate), name, 'ȿ', 514) > -1)
                    {
                        found = entry;
                    }

                    if (CertificateCodec.BytesEqual(keyBytes, GetKeyBytes(entry.Certificate)))
                    {
                        found = entry;
                        break;
                    }

                    index++;
                }

                if (found == null)
                {
                    return null;
                }

                return GetPrivateKeyHandle(found.Certificate);
            }

            return (object)key as IKeyHandle;
        }

        /// <summary>
        /// Builds a key from the certificate's subject public key info with CreatePublicKey, so the
        /// result carries the certificate's public key; a null certificate gives null.
        /// </summary>
        protected internal IKeyHandle GetPrivateKeyHandle(ExtendedCertificateOrCertificate certificate)
        {
            IEncodableKey key;
            if (certificate != null)
            {
                key = CertificateFormatter.CreatePublicKey(certificate.Certificate.certificate.subjectPublicKeyInfo);
            }
            else
            {
                key = null;
            }

            return (IKeyHandle)(object)key;
        }

        /// <summary>
        /// Uses the same matching rules as FindCertificateForKey, but prefers a matched certificate
        /// over the primary key and returns text for whichever public key it found.
        /// </summary>
        public virtual string ExportPublicKeyText(string name, byte[] keyBytes)
        {
            CertificateEntry2 found = null;
            int index = 0;
            while (index < entries.GetSize())
            {
                CertificateEntry2 entry = (CertificateEntry2)entries.ItemAt(index);
                if (NodeLocation.MatchesText<string, string>(name, "*", 140, '³'))
                {
                    found = entry;
                }
                else if (NodeLocation.MatchesText<string, string>(GetCommonName(entry.Certificate), name, 601, 'ɦ'))
                {
                    found = entry;
                }
                else if (found == null && XOAuth2Mechanism.IndexOfText<string, string>(GetCommonName(entry.Certificate), name, '͘', 869) > -1)
                {
                    found = entry;
                }

                if (CertificateCodec.BytesEqual(keyBytes, GetKeyBytes(entry.Certificate)))
                {
                    found = entry;
                    break;
                }

                index++;
            }

            byte[] keyData = CodecBase.EmptyBytes;
            object publicKey = null;
            string algorithm = "";
            if (found != null && found.Certificate != null)
            {
                publicKey = GetPrivateKeyHandle(found.Certificate);
                algorithm = GetPublicKeyAlgorithm(found.Certificate);
            }
            else if (primaryKey != null)
            {
                // Without a matched certificate, the primary key's key data is used, and its kind
                // maps to the same algorithm names that SelectEntry reports.
                publicKey = primaryKey.GetKeyData();
                if (primaryKey.GetKind() == 1)
                {
                    algorithm = "RSA_RSA";
                }
                else if (primaryKey.GetKind() == 2)
                {
                    algorithm = "X957_DSA";
                }
                else if (primaryKey.GetKind() == 3)
                {
                    algorithm = "IdEcPublicKey";
                }
            }

            // Only a key implementing IKeyHandle is encoded; otherwise keyData stays empty.
            if (publicKey as IKeyHandle != null)
            {
                keyData = ((IKeyHandle)publicKey).Encode() as byte[];
            }

            // The algorithm name picks the label passed to ExtractPemBlock; an unknown name leaves
            // the encoded bytes unchanged before they are decoded to text.
            if (NodeLocation.MatchesText<string, string>(algorithm, "RSA_RSA", 955, '΄'))
            {
                keyData = CertificateCodec.ExtractPemBlock(keyData, "RSA PUBLIC KEY") as byte[];
            }
            else if (NodeLocation.MatchesText<string, string>(algorithm, "X957_DSA", 588, 'ɳ'))
            {
                keyData = CertificateCodec.ExtractPemBlock(keyData, "DSA PUBLIC KEY") as byte[];
            }
            else if (NodeLocation.MatchesText<string, string>(algorithm, "IdEcPublicKey", 740, '˛'))
            {
                keyData = CertificateCodec.ExtractPemBlock(keyData, "EC PUBLIC KEY") as byte[];
            }

            string text = CertificateCodec.DecodeDefault(keyData);
            return text;
        }

        /// <summary>
        /// Encodes the primary key's key object and labels it by GetKeyType: kinds 1, 2 and 3 use
        /// the RSA, DSA and EC PRIVATE KEY labels, and other kinds keep the raw encoding. A missing
        /// key or any exception yields null instead of an error, and the name and password are
        /// ignored.
        /// </summary>
        public virtual string ExportPrivateKeyText(string name, string password)
        {
            try
            {
                if (primaryKey == null)
                {
                    return null;
                }

                IEncodableKey key = primaryKey.GetKeyObject();
                byte[] keyData = CodecBase.EmptyBytes;
                if ((IPrivateKey)(object)key != null)
                {
                    keyData = ((IPrivateKey)(object)key).Encode() as byte[];
                }

                int kind = this.GetKeyType();
                switch (kind)
                {
                    case 1:
                        keyData = CertificateCodec.ExtractPemBlock(keyData, "RSA PRIVATE KEY") as byte[];
                        break;
                    case 2:
                        keyData = CertificateCodec.ExtractPemBlock(keyData, "DSA PRIVATE KEY") as byte[];
                        break;
                    case 3:
                        keyData = CertificateCodec.ExtractPemBlock(keyData, "EC PRIVATE KEY") as byte[];
                        break;
                }

                return CertificateCodec.DecodeDefault(keyData);
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Reports whether the primary key exposes a key object; the name is ignored and any
        /// exception counts as false.
        /// </summary>
        public virtual bool HasPrivateKey(string name)
        {
            bool result;

            try
            {
                if (primaryKey == null)
                {
                    return false;
                }

                result = primaryKey.GetKeyObject() != null;
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for every name.
        /// </summary>
        public virtual string GetCommentText(string name)
        {
            string text = "";
            return text;
        }

        /// <summary>
        /// Returns 0 for an empty store, -1 when only certificates were loaded, and otherwise the
        /// primary key's kind, which elsewhere in this class maps 1, 2 and 3 to RSA, DSA and EC
        /// names.
        /// </summary>
        public virtual int GetKeyType()
        {
            int kind;

            if (primaryKey == null)
            {
                if (entries.GetSize() > 0)
                {
                    kind = -1;
                }
                else
                {
                    kind = 0;
                }
            }
            else
            {
                kind = primaryKey.GetKind();
            }

            return kind;
        }

        /// <summary>
        /// Picks the last entry whose LocalKeyId matches the name, falling back to the first entry,
        /// then builds the chain from that certificate upward through issuers found in the store.
        /// An empty store gives an empty array.
        /// </summary>
        public virtual Certificate[] GetCertificateChain(string name)
        {
            ExtendedArrayList chain = new ExtendedArrayList();
            ExtendedCertificateOrCertificate selected = null;
            int index = 0;
            while (index < entries.GetSize())
            {
                CertificateEntry2 entry = (CertificateEntry2)entries.ItemAt(index);
                if (NodeLocation.MatchesText<string, string>(entry.LocalKeyId, name, 257, 'ľ'))
                {
                    selected = entry.Certificate;
                }

                index++;
            }

            if (selected == null && entries.GetSize() > 0)
            {
                selected = ((CertificateEntry2)entries.ItemAt(0)).Certificate;
            }

            if (selected != null)
            {
                // The chosen certificate goes first and AppendIssuerChain adds each issuer after
                // it, so the array runs from leaf toward root.
                ListHelper.AddItem<System.Collections.ArrayList, object>(chain, new Certificate(CertificateCodec.ExtractPemBlock(GetKeyBytes(selected), "CERTIFICATE")), 'Ϡ', 'Έ');
                AppendIssuerChain(selected, chain);
            }

            Certificate[] result = (Certificate[])chain.ToArray(typeof(Certificate));
            return result;
        }

        /// <summary>
        /// Adds the issuer of a certificate and recurses on it. A certificate whose subject name
        /// equals its issuer name is treated as the top and ends the chain. A candidate must have a
        /// subject name equal to the issuer name and must pass IsSignedBy; the first one that
        /// passes is added, and a CryptographicException just moves on to the next entry. If none
        /// passes, the chain stops there.
        /// </summary>
        private void AppendIssuerChain(ExtendedCertificateOrCertificate certificate, ExtendedArrayList chain)
        {
            string commonName = GetCommonName(certificate);
            string issuer = this.GetSubject(certificate);
            if (NodeLocation.MatchesText<string, string>(commonName, issuer, 735, 'ˠ'))
            {
                return;
            }

            int index = 0;
            while (index < entries.GetSize())
            {
                CertificateEntry2 entry = (CertificateEntry2)entries.ItemAt(index);
                string entryName = GetCommonName(entry.Certificate);
                if (NodeLocation.MatchesText<string, string>(issuer, entryName, 295, 'Ę'))
                {
                    Certificate candidate = new Certificate(CertificateCodec.ExtractPemBlock(GetKeyBytes(entry.Certificate), "CERTIFICATE"));
                    try
                    {
                        if (CertificateFormatter.IsSignedBy(certificate.Certificate, candidate))
                        {
                            ListHelper.AddItem<System.Collections.ArrayList, object>(chain, candidate, '̹', '͑');
                            AppendIssuerChain(entry.Certificate, chain);
                            return;
                        }
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Passes every entry to the target store as a PEM certificate block together with its
        /// subject name, issuer name and serial hex, with false as the last argument.
        /// </summary>
        public virtual void WriteCertificates(CertificateStore store)
        {
            int index = 0;
            while (index < entries.GetSize())
            {
                ExtendedCertificateOrCertificate certificate = ((CertificateEntry2)entries.ItemAt(index)).Certificate;
                store.WriteCertificateEntry(CertificateCodec.ExtractPemBlock(GetKeyBytes(certificate), "CERTIFICATE"), GetCommonName(certificate), this.GetSubject(certificate), this.GetSerialHex(certificate), false);
                index++;
            }
        }

        /// <summary>
        /// This member and the ones that follow only throw an SmtpException with code 702.
        /// </summary>
        public virtual void SaveCertificate(string name, int format, int keyType, int keyLength, Certificate issuer, MessageData data, ExtendedArrayList extensions, string algorithm, int validity, string password)
        {
            throw new SmtpException(702, "Functionality not available");
        }

        public virtual byte[] LoadRawKey(string name)
        {
            throw new SmtpException(702, "Functionality not available");
        }

        public virtual void ImportPassword(string name, string password, string newPassword, int flags)
        {
            throw new SmtpException(702, "Functionality not available");
        }

        public virtual void ImportKeyBlob(byte[] blob, string name, string password, int flags)
        {
            throw new SmtpException(702, "Functionality not available");
        }

        public virtual void SaveCertificateAs(string name, int format, int keyType, int keyLength, Certificate issuer, MessageData data, ExtendedArrayList extensions, string algorithm, int validity, string password)
        {
            throw new SmtpException(702, "Functionality not available");
        }

        public virtual string ExportEncrypted(byte[] data, long serial, int format, int flags, string password)
        {
            throw new SmtpException(702, "Functionality not available");
        }

        public virtual nint GetNativeHandle()
        {
            throw new SmtpException(702, "Functionality not available");
        }

        public virtual void SetNativeHandle(nint handle)
        {
            throw new SmtpException(702, "Functionality not available");
        }
    }
}
