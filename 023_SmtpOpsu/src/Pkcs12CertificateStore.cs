/*
 * Loads certificate stores in two formats into the inherited list of CertificateEntry2 records.
 * P7bCertificateStore reads a PKCS#7 bundle, as raw DER or PEM armour and optionally from a file,
 * and turns each certificate in its SignedData into an entry. Pkcs12CertificateStore parses a
 * PKCS#12 AuthenticatedSafe, decrypts password-protected safe contents, and files certificate bags
 * as entries and key bags as KeyBagEntry records, linked through a shared local key id string.
 * Load must run first, since it stores the password, source bytes and format code that later
 * decryption and saving read.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
    /// <summary>
    /// One certificate read from a store, with the identifiers attached to it; string fields
    /// default to empty so a missing attribute reads as "".
    /// </summary>
    internal sealed class CertificateEntry2
    {
        /// <summary>
        /// PKCS#12 entries take this from the local key id attribute, and it links the certificate
        /// to the key bag with the same string; P7B entries store the certificate's common name
        /// here instead.
        /// </summary>
        internal string LocalKeyId = "";

        /// <summary>
        /// Filled from a PKCS#12 bag's friendly name attribute; P7B entries leave it empty.
        /// </summary>
        internal string FriendlyName = "";

        internal ExtendedCertificateOrCertificate Certificate = null;

        internal bool HasPrivateKey = false;

    }

    /// <summary>
    /// Store backed by a PKCS#7 certificate bundle; it only ever fills the entries list and parses
    /// no key bags.
    /// </summary>
    internal sealed class P7bCertificateStore : CertificateStore2, ICertificateStore
    {
        protected internal P7bCertificateStore()
        {
        }

        /// <summary>
        /// When type is 11, bytes hold an encoded file path and are replaced by the file contents;
        /// either way the data may then be PEM-armoured or raw DER before ParsePkcs7 reads it.
        /// </summary>
        public override void Load(int type, byte[] bytes, string password)
        {
            // Open the file
            if (type == 11)
            {
                object file = new FileEntry(CertificateCodec.DecodeTrimmedNulString(bytes));

                if (!(file as FileEntry).Exists())
                    throw new SmtpException(303, "Could not open file (" + ((FileEntry)file).GetPath() + ")."); 
            
                // Read file
                object buffer = new ByteBuffer();
                // The file is read in 64 KiB chunks appended to a growing buffer, so files of any
                // size are read whole; count holds how many bytes the last Read returned.
                byte[] chunk = new byte[65536];
                int count = 0;
        
                try
                {
                    object reader = new CharTableSecond((FileEntry)file);

                    while ((count = (reader as CharTableSecond).Read(chunk)) > 0)
                        (buffer as ByteBuffer).AppendRange(chunk, 0, count);

                    ((CharTableSecond)reader).Close();
                }
                catch (Exception)
                {
                    // Any exception while opening, reading or closing is replaced by error 305
                    // naming the path, and the original cause is not kept.
                    throw new SmtpException(305, "Could not read file (" + ((FileEntry)file).GetPath() + ").");
                }

                bytes = ((ByteBuffer)buffer).ToArray();
            }

            // remove begin/end headers
            object beginMarker = CertificateCodec.EncodeAscii("-----BEGIN PKCS7-----");
            object endMarker = CertificateCodec.EncodeAscii("-----END PKCS7-----");
  
            // Armour is recognised only when the begin marker sits at byte 0; input with leading
            // whitespace goes to the DER parser unchanged.
            if (ByteBuffer.RangeEquals(beginMarker as byte[], 0, bytes, 0, (beginMarker as byte[]).Length))
            {
                // skip extra CR/LF
                int index = (beginMarker as byte[]).Length;

                // Line breaks after the begin marker are skipped so the slice starts on the first
                // base64 byte.
                while(index < bytes.Length && (bytes[index] == 13 || bytes[index] == 10))
                    index++;

                // find end sequence
                int end = ByteBuffer.LastIndexOf(bytes, endMarker as byte[]);
        
                // LastIndexOf takes the final end marker, so text between two end markers would
                // stay inside the slice.
                if (end < 0)
                    throw new SmtpException(0, "Cannot find '-----END PKCS7-----' in the P7B file.");
        
                // Steps back to the byte before the end marker and then over CR/LF. Example:
                // "-----BEGIN PKCS7-----\r\nQUJD\r\n-----END PKCS7-----" gives index 23 and an end
                // marker at 29; end falls from 28 through 27 to 26, so the slice is 4 bytes from
                // 23.
                end--;

                while(end >= 0 && (bytes[end] == 13 || bytes[end] == 10))
                    end--;

                // decode base64 string 
                bytes = (byte[])CertificateCodec.DecodeBase64Bytes(CertificateCodec.SafeSlice(bytes, index, end - index + 1));
            }

			// parse PKCS7 packet
            ParsePkcs7(bytes);
		}

        /// <summary>
        /// Decodes the whole blob as a ContentInfo and adds each certificate of its SignedData to
        /// the entries, in order.
        /// </summary>
        private void ParsePkcs7(byte[] bytes)
        {
            object info = new ContentInfoDecoder();

            ((ContentInfoDecoder)info).DecodeExact(bytes);

            // A ContentInfo that wraps any other content type is rejected with error 271 before
            // any entry is added.
            if (!((object)(info as ContentInfoDecoder).decoders.Wrapped is SignedData))
                throw new SmtpException(271, "Blob is not a correct PKCS7 structure.");

            // A PKCS#7 bundle carries no local key ids, so each entry is keyed by its
            // certificate's common name instead.
            AsnElement signedData = (SignedData)(object)((ContentInfoDecoder)info).decoders.Wrapped;
        
            // enumerate supported certificates
            for (int i = 0; i < ((object)signedData as SignedData).Certificates.FrameCount(); i++)
            {
                object entry = new CertificateEntry2();

                (entry as CertificateEntry2).Certificate = (ExtendedCertificateOrCertificate)(object)((object)signedData as SignedData).Certificates.FrameAt(i);
                (entry as CertificateEntry2).LocalKeyId = GetCommonName(((CertificateEntry2)entry).Certificate);

                // add certificate to list
                entries.Add(entry as CertificateEntry2);
            }
        }

        /// <summary>
        /// Chooses a certificate by name or thumbprint and copies its fields into a new
        /// MessageData. The thumbprint is compared byte for byte with the bytes GetKeyBytes returns
        /// for each certificate, not with a hash of them. Finding nothing throws 272.
        /// </summary>
        public override MessageData FindCertificateByKey(string name, byte[] thumbprint)
        {
            object selected = null;
            
            // enumerate certificates
            for (int i = 0; i < entries.GetSize(); i++)
            {
                object entry = (CertificateEntry2)entries.ItemAt(i);

                IEnumerable commonName = GetCommonName(((CertificateEntry2)entry).Certificate);

                // The loop stops only on a thumbprint match, so later matches override earlier ones. "*"
                // selects the last certificate, an exact name match wins over a substring match,
                // and a thumbprint match, checked last, wins over both.
                if (name == "*")
                    selected = entry as CertificateEntry2; // any certificate
                else if (CertificateCodec.EqualsIgnoreCase(commonName as String, name) || CertificateCodec.EqualsIgnoreCase(CertificateFormatter.NormalizeName((String)commonName), CertificateFormatter.NormalizeName(name))) // certificate with the specified name
                    selected = (CertificateEntry2)entry;	
                else if (selected == null && (AttachmentPart.NormalizeCase((String)commonName, 248, 213).IndexOf(AttachmentPart.NormalizeCase(name, 160, 141)) > -1 || AttachmentPart.NormalizeCase(CertificateFormatter.NormalizeName((String)commonName), 786, 831).IndexOf(CertificateFormatter.NormalizeName(AttachmentPart.NormalizeCase(name, 280, 309))) > -1)) // certificate contains the specified name
                    selected = (CertificateEntry2)entry;	
                
                if (CertificateCodec.BytesEqual(thumbprint, GetKeyBytes(((CertificateEntry2)entry).Certificate)))
                {
                    selected = entry as CertificateEntry2; // selected certificate by thumbprint
                    break;
                }
            }
 
            // create Certificate class
            object data = new MessageData();

            if ((CertificateEntry2)selected != null)
            {
                // fill data
                fingerprint = GetCommonName((selected as CertificateEntry2).Certificate);
                // The MD5, SHA1 and SHA256 digests set below are all computed over these same
                // certificate bytes.
                object certificateBytes = GetKeyBytes(((CertificateEntry2)selected).Certificate);

                (data as MessageData).SetPayload(certificateBytes as byte[]);
                ((MessageData)data).SetSender(GetNotBefore(((CertificateEntry2)selected).Certificate));
                ((MessageData)data).SetReplyTo(this.GetNotAfter((selected as CertificateEntry2).Certificate));
                ((MessageData)data).SetAttachments(GetExtensions(((CertificateEntry2)selected).Certificate));
                (data as MessageData).SetRecipient(this.GetSubject((selected as CertificateEntry2).Certificate));
                ((MessageData)data).SetHost(((CertificateEntry2)selected).LocalKeyId);
                ((MessageData)data).SetUserName(this.GetPublicKeyAlgorithm((selected as CertificateEntry2).Certificate));
                ((MessageData)data).SetState(GetKeySize((selected as CertificateEntry2).Certificate));
                (data as MessageData).SetOrganization(this.GetSerialHex(((CertificateEntry2)selected).Certificate));
                ((MessageData)data).SetPassword(GetPublicKeyOid((selected as CertificateEntry2).Certificate));
                (data as MessageData).SetName(fingerprint);
                ((MessageData)data).SetFromAddress(CertificateFormatter.ComputeDigest("MD5", (byte[])certificateBytes));
                ((MessageData)data).SetToAddress(CertificateFormatter.ComputeDigest("SHA1", (byte[])certificateBytes));
                (data as MessageData).SetCopyAddress(CertificateFormatter.ComputeDigest("SHA256", (byte[])certificateBytes));
                (data as MessageData).SetSubject(GetVersion(((CertificateEntry2)selected).Certificate));
                (data as MessageData).SetSubjectLine(((CertificateEntry2)selected).FriendlyName);
            }
            else
                throw new SmtpException(272, "Cannot find specified certificate.");

            // return Certificate object
            encodedOutput = (data as MessageData).GetPayload();
        
            // The inherited encodedOutput field has just been set to the same certificate bytes as
            // the payload.
            return data as MessageData;
		}
	}

    /// <summary>
    /// Store backed by a PKCS#12 file or blob; certificates go into the inherited entries list and
    /// private keys into keyBags, each in file order.
    /// </summary>
    internal sealed class Pkcs12CertificateStore : CertificateStore2
    {
    	internal static System.Security.Cryptography.RSAParameters ExportRsaParameters<T0>(T0 a, bool includePrivate, char c, int d) where T0 : System.Security.Cryptography.RSA { return a.ExportParameters(includePrivate); }

    	internal static void ReleaseResources<T0>(T0 a, int c, int d) { System.Threading.Monitor.Exit((object)a); }

        /// <summary>
        /// Key bags in file order; each key stays encrypted, so every key operation decrypts it
        /// again with the current passphrase.
        /// </summary>
        private ExtendedArrayList keyBags;

        protected internal Pkcs12CertificateStore()
        {
            // Subject starts empty and is later overwritten with the algorithm OID of each key
            // that gets decrypted.
            Subject = "";
            keyBags = new ExtendedArrayList();
        }

        /// <summary>
        /// Stores the source and password, resolves a file path when type is 2, then parses the
        /// PKCS#12 structure into certificate entries and key bags.
        /// </summary>
        public override void Load(int type, byte[] bytes, string password)
        {
            // These fields are set before any parsing because DecryptData reads passphrase and
            // SaveCertificate later writes back to the path or buffer; they are kept even when the
            // input turns out to be empty.
            passphrase = password;
            emptyBuffer = CertificateCodec.CopyBytesOrEmpty(bytes);
            formatCode = type;

            // Type 2 means the bytes are an encoded file path; if ReadFileData returns anything
            // but a non-empty byte array, Load returns with no entries and no error.
            if (type == 2)
            {
                object fileData = CertificateFormatter.ReadFileData(CertificateCodec.DecodeTrimmedNulString(bytes));

                if (!((object)fileData is byte[] && ((object)fileData as byte[]).Length != 0))
                    return;

                bytes = (object)fileData as byte[];
            }
            else
                if (bytes.Length == 0)
                    return;

            if (!CertificateCodec.IsAsciiOnly(bytes))
                bytes = CertificateCodec.TransformBytesWithKey(1, bytes);

            try 
            {
                ParseAuthenticatedSafe(bytes);
            } 
            catch (SmtpException ex)
            {
                // Any SmtpException from parsing, including the password error raised in
                // DecryptWithPassword, is wrapped with one message that covers both bad format and
                // wrong password; other exception types pass through unwrapped.
                throw new SmtpException((ex as SmtpException), "Cannot open certificate store: Invalid format or the specified password is not correct.");
            }
        }

        /// <summary>
        /// The outer structure's data must be a plain data content holding a set of content infos;
        /// otherwise the set stays empty and the store loads with no entries and no error. Each
        /// inner content is either plain and parsed directly, or encrypted and decrypted first with
        /// its own algorithm and parameters; any other kind is skipped.
        /// </summary>
        private void ParseAuthenticatedSafe(byte[] data)
        {
            object authSafe = new AuthenticatedSafe();

            ((object)authSafe as AuthenticatedSafe).DecodeExact(data);

            FrameStream contentSet = new ContentInfoSet();

            if ((object)((object)authSafe as AuthenticatedSafe).Data.decoders.Wrapped is DataContentInfo)
                ((object)contentSet as ContentInfoSet).DecodeExact(((DataContentInfo)(object)((AuthenticatedSafe)(object)authSafe).Data.decoders.Wrapped).Content);

            // enumerate safe contents
            for (int i = 0; i < ((object)contentSet as ContentInfoSet).FrameCount(); i++)
            {
                object content = (ContentInfoDecoder)(object)((ContentInfoSet)(object)contentSet).FrameAt(i);

                // if we have non-encrypted safe contents
                if (((object)(content as ContentInfoDecoder).decoders.Wrapped is DataContentInfo))
                    ParseSafeContents(((DataContentInfo)(object)(content as ContentInfoDecoder).decoders.Wrapped).Content);
                else if (((object)(content as ContentInfoDecoder).decoders.Wrapped is ContentInfo)) // if it is encrypted safe contents
                {
                    
                    object encrypted = (ContentInfo)(object)((ContentInfoDecoder)content).decoders.Wrapped;

                    // The algorithm OID and its parameters choose both the key derivation and the
                    // cipher in DecryptWithPassword.
                    object algorithmId = (encrypted as ContentInfo).Payload.KeyParameters.Identifier.Oid;

                    object parameters = (encrypted as ContentInfo).Payload.KeyParameters.Parameters;

                    Array decrypted = DecryptData((encrypted as ContentInfo).Payload.KeyBits.Content, (String)algorithmId, parameters as AsnElement);

                    ParseSafeContents((byte[])(object)decrypted);
                }
            }

        }

        /// <summary>
        /// Decodes one SafeContents set and sorts its bags: certificate bags become entries, key
        /// bags become KeyBagEntry records, and every other bag type is ignored.
        /// </summary>
        private void ParseSafeContents(byte[] data)
        {
            FrameStream safeContents = new SafeContentsSet();
            ((SafeContentsSet)(object)safeContents).DecodeExact(data);

            for (int i = 0; i < ((SafeContentsSet)(object)safeContents).FrameCount(); i++)
            {
                object bag = (Pkcs12Bag)(object)((SafeContentsSet)(object)safeContents).FrameAt(i);

                // Certificate Bag
                if (((object)(bag as Pkcs12Bag).Payload.Wrapped is ContentTypeEncoder))
                {
                    object certBag = (ContentTypeEncoder)(object)(bag as Pkcs12Bag).Payload.Wrapped;

                    // Only certificate bags with this certificate type OID are kept; other
                    // certificate types are dropped without error.
                    if (((ContentTypeEncoder)(object)certBag).ObjectId.Oid == "1.2.840.113549.1.9.22.1")
                    {
                        ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();

                        ((ExtendedCertificateOrCertificate)(object)certificate).DecodeExact(((KeyFrame)(object)((ContentTypeEncoder)(object)certBag).Extension.Wrapped).Content);

                        object entry = new CertificateEntry2();

                        (entry as CertificateEntry2).LocalKeyId = GetAttributeValue((bag as Pkcs12Bag).Attributes.Frames, "1.2.840.113549.1.9.21");
                        (entry as CertificateEntry2).FriendlyName = GetAttributeValue((bag as Pkcs12Bag).Attributes.Frames, "1.2.840.113549.1.9.20");
                        (entry as CertificateEntry2).Certificate = (object)certificate as ExtendedCertificateOrCertificate;

                        // add certificate to list
                        entries.Add(entry as CertificateEntry2);
                    }
                }
                else if (((object)((Pkcs12Bag)bag).Payload.Wrapped is HandleComparer)) // Private key Bag
                {
                    // The key bag is stored still encrypted together with the same two
                    // identifiers, so keys can later be found by local key id.
                    object keyEntry = new KeyBagEntry();

                    ((KeyBagEntry)keyEntry).LocalKeyId = GetAttributeValue(((Pkcs12Bag)bag).Attributes.Frames, "1.2.840.113549.1.9.21");
                    ((KeyBagEntry)keyEntry).FriendlyName = GetAttributeValue(((Pkcs12Bag)bag).Attributes.Frames, "1.2.840.113549.1.9.20");

                    ((KeyBagEntry)keyEntry).KeyBag = (HandleComparer)(object)(bag as Pkcs12Bag).Payload.Wrapped;

                    // add private key to list
                    keyBags.Add(keyEntry as KeyBagEntry);
                }
            }

        }

        /// <summary>
        /// Returns the first value of the first attribute with the given OID and the expected value
        /// tag, as text; returns "" when none qualifies.
        /// </summary>
        private string GetAttributeValue(ExtendedArrayList attributes, string oid)
        {
            for (int i = 0; i < attributes.GetSize(); i++)
            {
                object attribute = (Pkcs12SafeBag)attributes.ItemAt(i);

                // A matching OID with an unexpected value tag is passed over, and the search
                // continues with later attributes.
                if ((attribute as Pkcs12SafeBag).Header.Oid == oid)
                {
                    object value = (attribute as Pkcs12SafeBag).Value.FrameAt(0);

                    Array raw = (value as AsnElement).Content;

                    // local key id
                    if (oid == "1.2.840.113549.1.9.21" && (value as AsnElement).ActualTag == 4)
                    {
                        return "" + CertificateCodec.ReadBigEndianInt(raw as byte[], 0, (raw as byte[]).Length);
                    }
                    
                    // friendly name
                    if (oid == "1.2.840.113549.1.9.20" && (value as AsnElement).ActualTag == 30)
                    {
                        object name = CertificateCodec.DecodeTextOrThrow(raw as byte[], "UTF-16BE");

                        // remove trailing zeroes
                        while ((name as string).Length > 0 && (name as string)[(name as string).Length - 1] == 0)
                            name = CertificateCodec.SubstringRange(name as string, 0, ((String)name).Length - 1);

                        return name as string;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the text GetSignatureAlgorithm gives for the chosen certificate, or throws 272
        /// when no certificate matches.
        /// </summary>
        public override string ExportPublicKeyText(string name, byte[] thumbprint)
        {
			object selected = null;

			// enumerate certificates
			for (int i = 0; i < entries.GetSize(); i++)
			{
				object entry = (CertificateEntry2)entries.ItemAt(i);

				// The same selection order applies as in FindCertificateByKey: the last match wins
				// and a thumbprint match overrides a name match and ends the search. Matching by name is a
				// case-sensitive substring test.
				if (name == "*")
					selected = (CertificateEntry2)entry; // any certificate
				else if (GetCommonName((entry as CertificateEntry2).Certificate).IndexOf(name) > -1) // certificate with the specified name
					selected = (CertificateEntry2)entry;	

				if (CertificateCodec.BytesEqual(thumbprint, GetKeyBytes((entry as CertificateEntry2).Certificate)))
				{
					selected = entry as CertificateEntry2; // selected certificate by thumbprint
					break;
				}
			}
 
			if (selected == null)
				throw new SmtpException(272, "Cannot find specified certificate.");
			return GetSignatureAlgorithm(((CertificateEntry2)selected).Certificate) as string;
		}
		
        // decrypt the specified private key
        private byte[] DecryptData(byte[] data, string algorithmId, AsnElement parameters)
        {
            object decrypted = null;
            Exception firstError = null;

            try
            {
                decrypted = DecryptWithPassword(data, algorithmId, parameters);
            }
            catch (Exception ex)
            {
                // With any other password, the first failure is final and propagates unchanged.
                if (!(passphrase == "" || passphrase == "\0"))
                    throw;

                firstError = ex;
            }
    
            // Example: passphrase "" throws, so the retry uses "\0"; if that result is well-formed
            // ASN.1 it becomes the return value.
            if ((passphrase == "" || passphrase == "\0") && (decrypted == null || !Asn1Codec.IsWellFormed((byte[])decrypted)))
            {
                object savedPassword = passphrase;

                try
                {
                    // The field is swapped because DecryptWithPassword reads passphrase directly;
                    // the finally block restores it whether or not the retry works.
                    passphrase = passphrase == "" ? "\0" : "";

                    object retry = DecryptWithPassword(data, algorithmId, parameters);

                    if (Asn1Codec.IsWellFormed((byte[])retry))
                        decrypted = retry as byte[];
                }
                catch (Exception) {}
                finally { passphrase = savedPassword as string; }

                // Reached with null only when the first attempt threw and the retry gave nothing
                // usable, so the first error is rethrown.
                if (decrypted == null)
                    throw firstError;
            }
    
    	    return (byte[])decrypted;
    	}    

        // decrypt the specified private key
        private byte[] DecryptWithPassword(byte[] data, string algorithmId, AsnElement parameters)
        {
            // The OID fixes the key length in bits. An unlisted OID leaves 0, matches no cipher
            // below and, if derivation succeeds, returns an empty array.
            int keyBits = 0;

			if (algorithmId == "1.2.840.113549.1.12.1.1")
				keyBits = 128;
			else if (algorithmId == "1.2.840.113549.1.12.1.2")
				keyBits = 40;
			else if (algorithmId == "1.2.840.113549.1.12.1.3")
				keyBits = 192;
			else if (algorithmId == "1.2.840.113549.1.12.1.4")
				keyBits = 128;
			else if (algorithmId == "1.2.840.113549.1.12.1.5")
				keyBits = 128;
			else if (algorithmId == "1.2.840.113549.1.12.1.6")
				keyBits = 40;

            // The parameters decode as a pair: the first field's bytes go to SetKeyBytes, and the
            // second field's value is passed to both derivation calls.
            object encodedParameters = parameters.GetContentBytes();
            
            object pbeParameters = new PairEncoder();

            (pbeParameters as PairEncoder).DecodeExact((byte[])encodedParameters);

            object deriver = new SecretDeriver();

            (deriver as SecretDeriver).SetKeyBytes(((PairEncoder)pbeParameters).Prefix.Content);
            (deriver as SecretDeriver).SetHashAlgorithm("SHA1");
            (deriver as SecretDeriver).SetPassword(passphrase);

            object transform = null;
            
        	try
        	{
				// The key is keyBits / 8 bytes: 24 for 192 bits, 16 for 128 and 5 for 40. The IV
				// is always 8 bytes, one block of 3DES or RC2; the RC4 branch ignores it.
				object key = ((SecretDeriver)deriver).DeriveEncryptionKey((pbeParameters as PairEncoder).Trailer.Value, keyBits / 8);
                object iv = ((SecretDeriver)deriver).DeriveIV(((PairEncoder)pbeParameters).Trailer.Value, 8);

                // RC4	
				if (algorithmId == "1.2.840.113549.1.12.1.1" || algorithmId == "1.2.840.113549.1.12.1.2")	
                {
					// In FIPS mode RC4 is refused before any decryption; the exception is wrapped
					// like every other failure below.
					if (CodecBase.UseFipsCompliantApi)
						throw new CryptographicException("Error decrypting. RC4 is not supported in FIPS compliance mode.");

                    // RC4 has no padding check, so a wrong password returns garbage instead of
                    // throwing; DecryptData's well-formedness test covers that case.
                    return Rc4Unsupported.Rc4Decrypt(data, key as byte[]);
                }

				// 3DES
				if (algorithmId == "1.2.840.113549.1.12.1.3" || algorithmId == "1.2.840.113549.1.12.1.4")
				{
					object algorithm = ArrayZeroer.CreateAlgorithm("3des");
				  	
                    // With PKCS7 padding, a wrong password usually fails the final block's padding
                    // check and throws.
                    ArrayZeroer.SetPadding((SymmetricAlgorithm)algorithm, PaddingMode.PKCS7);
                    ArrayZeroer.SetMode(algorithm as SymmetricAlgorithm, CipherMode.CBC);

					transform = CloneableHashtable.CreateTransform((SymmetricAlgorithm)algorithm, (byte[])key, (byte[])iv, 1004, 980);
                    
                    return ((ICryptoTransform)transform).TransformFinalBlock(data, 0, data.Length);
				}

				// RC2
				if (algorithmId == "1.2.840.113549.1.12.1.5" || algorithmId == "1.2.840.113549.1.12.1.6")
				{
					object algorithm = ArrayZeroer.CreateAlgorithm("rc2");
				  	
                    ArrayZeroer.SetPadding((SymmetricAlgorithm)algorithm, PaddingMode.PKCS7);

					ArrayZeroer.SetMode(algorithm as SymmetricAlgorithm, CipherMode.CBC);
					// The effective key size follows the OID, 40 or 128 bits, instead of the
					// algorithm's default.
					ArrayZeroer.SetEffectiveKeySize(algorithm as SymmetricAlgorithm, keyBits);
	    			
    			    transform = ((SymmetricAlgorithm)algorithm).CreateDecryptor(key as byte[], (byte[])iv);  

					return ((transform as ICryptoTransform)).TransformFinalBlock(data, 0, data.Length); 
				}
				
				return CodecBase.EmptyBytes;		
			}
			catch (Exception ex)
			{
				// Every failure here is reported as error 271 about the password, which is the
				// error DecryptData catches before deciding whether to retry.
				throw new SmtpException((ex as Exception), 271, "Cannot open certificate store: The specified password is not correct.");
			}
        } 

		public override void SetComment(string comment)
		{
			throw new SmtpException(702, "Not implemented.");
		}

        // search for the certificate with the specified name
        private KeyBagEntry FindKeyBag(string name)
        {
			for (int i = 0; i < keyBags.GetSize(); i++)
			{
				object entry = (KeyBagEntry)keyBags.ItemAt(i);

                if ((entry as KeyBagEntry).LocalKeyId == name)
                    return entry as KeyBagEntry;
            }

            return null;
        }

        /// <summary>
        /// Decrypts the key whose local key id equals name and returns it as PEM text, labelled by
        /// the OID that GetPrivateKeyBytes leaves in Subject. Algorithms other than RSA and DSA
        /// return an empty string, and every failure, including a wrong password, becomes error
        /// 289.
        /// </summary>
        public override string ExportPrivateKeyText(string name, string password)
        {
            object bag = FindKeyBag(name);

            // return if not found
            if ((bag as KeyBagEntry) == null)
                throw new SmtpException(289, "Unable to parse private key");
        
            // parse private key
            try
            {
                object keyBytes = this.GetPrivateKeyBytes(((KeyBagEntry)bag).KeyBag);

				if (Subject == "1.2.840.113549.1.1.1")
                    return CertificateCodec.DecodeDefault(CertificateCodec.ExtractPemBlock(keyBytes as byte[], "PRIVATE KEY"));

				if (Subject == "1.2.840.10040.4.1")
                    return CertificateCodec.DecodeDefault(CertificateCodec.ExtractPemBlock(keyBytes as byte[], "DSA PRIVATE KEY"));
			}
			catch (Exception)
			{
				throw new SmtpException(289, "Unable to parse private key");
			}

            return "";
        }

        /// <summary>
        /// Decrypts a key bag and returns the key bytes that ExportPrivateKeyText wraps in PEM: a
        /// rebuilt structure for RSA, the decrypted bytes as they are for DSA, and null otherwise.
        /// </summary>
        private byte[] GetPrivateKeyBytes(HandleComparer keyBag)
        {
            object decrypted = null;

            if (keyBag != null)
                decrypted = DecryptData(keyBag.Body.Content, (String)(keyBag as AlgorithmEncoder).Identity.Identifier.Oid, (keyBag as AlgorithmEncoder).Identity.Parameters as AsnElement);

            object keyInfo = new SettingsEncoder();

            ((SettingsEncoder)(object)keyInfo).DecodeExact(decrypted as byte[]);

            // Subject is set here for the caller, which picks the PEM label from it.
            Subject = (keyInfo as SettingsEncoder).Parameters.Identifier.Oid; 

            // parse RSA key
			if (Subject == "1.2.840.113549.1.1.1")
			{
                // For RSA a fresh structure is built that carries only version 0, the algorithm
                // OID and the key payload from the decrypted data.
                object keyData = CertificateCodec.CopyBytesOrEmpty(((SettingsEncoder)(object)keyInfo).Payload.Content);

                keyInfo = new SettingsEncoder();

                (keyInfo as SettingsEncoder).Identifier.Value = 0;
		        (keyInfo as SettingsEncoder).Parameters.Identifier.Oid = Subject;

                ((SettingsEncoder)(object)keyInfo).Payload.Content = (object)keyData as byte[];

                return CertificateCodec.CopyBytesOrEmpty(((SettingsEncoder)(object)keyInfo).GetContentBytes());
            }
        
            // parse DSA key
			if (Subject == "1.2.840.10040.4.1")
                return CertificateCodec.CopyBytesOrEmpty(decrypted as byte[]);

            return null;
		}
       
        /// <summary>
        /// True when some key bag has a local key id equal to name; the key is not decrypted, so a
        /// wrong password is not detected here.
        /// </summary>
        public override bool HasPrivateKey(string name)
        {
            return !(FindKeyBag(name) == null);
        }

        /// <summary>
        /// Returns the matching key bag's friendly name, or "" when no bag has that local key id.
        /// </summary>
        public override string GetCommentText(string name)
        {
            object bag = FindKeyBag(name);

            return ((KeyBagEntry)bag == null) ? "" : ((KeyBagEntry)bag).FriendlyName; 
        }

        /// <summary>
        /// Classifies only the first key bag: it returns 1 for RSA, 2 for DSA, and -1 for any other
        /// algorithm or when there are no key bags. Decryption errors propagate, and Subject is
        /// overwritten as a side effect.
        /// </summary>
        public override int GetKeyType()
        {
            if (keyBags.GetSize() > 0)
            {
                // decrypt private key
                object keyBag = ((KeyBagEntry)keyBags.ItemAt(0)).KeyBag;

                object decrypted = null;

                decrypted = DecryptData((keyBag as HandleComparer).Body.Content, (String)(keyBag as AlgorithmEncoder).Identity.Identifier.Oid, (keyBag as AlgorithmEncoder).Identity.Parameters as AsnElement);

                object keyInfo = new SettingsEncoder();

                (keyInfo as SettingsEncoder).DecodeExact(decrypted as byte[]);

                Subject = (keyInfo as SettingsEncoder).Parameters.Identifier.Oid; 

                // RSA
	            if (Subject == "1.2.840.113549.1.1.1")
                    return 1;

                // DSA
	            if (Subject == "1.2.840.10040.4.1")
                    return 2;
            }

            return -1;
        }

        /// <summary>
        /// Decrypts the key with the given local key id and builds a private key object for RSA,
        /// DSA or EC; any other algorithm returns null.
        /// </summary>
        public override IPrivateKey GetKeyHandle(string name, string password)
        {
            object bag = FindKeyBag(name);
            
            // return if not found
            if ((bag as KeyBagEntry) == null)
                throw new SmtpException(289, "Unable to parse private key");
        
            try
            { 
                // decrypt private key

                object decrypted = null;

                if ((bag as KeyBagEntry).KeyBag != null)
                    decrypted = DecryptData((bag as KeyBagEntry).KeyBag.Body.Content, (String)((AlgorithmEncoder)(bag as KeyBagEntry).KeyBag).Identity.Identifier.Oid, ((AlgorithmEncoder)(bag as KeyBagEntry).KeyBag).Identity.Parameters as AsnElement);

                object keyInfo = new SettingsEncoder();

                ((object)keyInfo as SettingsEncoder).DecodeExact((byte[])decrypted);

                Subject = (keyInfo as SettingsEncoder).Parameters.Identifier.Oid;

				if (Subject == "1.2.840.113549.1.1.1")
				{
					object rsaKey = new SessionMessage();
				    
                    ((SessionMessage)(object)rsaKey).DecodeExact((keyInfo as SettingsEncoder).Payload.Content);

					// The eight RSA private key fields are read in order (modulus, public and
					// private exponents, both primes, both CRT exponents, coefficient), and each
					// becomes a BigNum with sign argument 1 from its content bytes.
					object modulus = new BigNum(1, ((SessionMessage)(object)rsaKey).Flags.Content);
					object publicExponent = new BigNum(1, ((SessionMessage)(object)rsaKey).Sender.Content);
					object privateExponent = new BigNum(1, ((SessionMessage)(object)rsaKey).Recipient.Content);
					object prime1 = new BigNum(1, ((SessionMessage)(object)rsaKey).Subject.Content);
					object prime2 = new BigNum(1, ((SessionMessage)(object)rsaKey).Body.Content);
					object exponent1 = new BigNum(1, ((SessionMessage)(object)rsaKey).Timestamp.Content);
					object exponent2 = new BigNum(1, ((SessionMessage)(object)rsaKey).Priority.Content);
					object coefficient = new BigNum(1, ((SessionMessage)(object)rsaKey).Extension.Content);

					object keySpec = new RsaCrtKeySpec(modulus as BigNum, publicExponent as BigNum, privateExponent as BigNum, (BigNum)prime1, (BigNum)prime2, (BigNum)exponent1, (BigNum)exponent2, coefficient as BigNum);

					object factory = PrivateKey.CreateFromName("RSA");
					return (IPrivateKey)((factory as PrivateKey).CreatePrivateKey((IKeyParameters)keySpec));
				}

				if (Subject == "1.2.840.10040.4.1")
				{
					// The DSA domain values p, q and g come from the algorithm identifier's
					// parameters, while the payload holds only the private value.
					object dsaParameters = new TripleMessage();

					((TripleMessage)(object)dsaParameters).DecodeExact((keyInfo as SettingsEncoder).Parameters.Parameters.GetContentBytes());

					object dsaKey = new ContextHelper();

					((ContextHelper)(object)dsaKey).DecodeExact((keyInfo as SettingsEncoder).Payload.Content);

					object privateValue = new BigNum(1, ((ContextHelper)(object)dsaKey).Content);
					object p = new BigNum(1, ((TripleMessage)(object)dsaParameters).FirstItem.Content);
					object q = new BigNum(1, (dsaParameters as TripleMessage).SecondItem.Content);
					object g = new BigNum(1, ((TripleMessage)(object)dsaParameters).ThirdItem.Content);
			
					// The values go to EcKeySpec with the private value first and then p, q and g,
					// and the DSA factory builds the key.
					object keySpec = new EcKeySpec(privateValue as BigNum, (BigNum)p, q as BigNum, (BigNum)g);

					object factory = PrivateKey.CreateFromName("DSA");
					return (IPrivateKey)((factory as PrivateKey).CreatePrivateKey(keySpec as IKeyParameters));
				}

                if (Subject == "1.2.840.10045.2.1")
				{
					// For EC keys the whole decrypted structure, not just its payload, is passed
					// to EncryptedEcPrivateKey, with null as the second argument.
					object ecKey = new EncryptedEcPrivateKey((byte[])decrypted, null);
					return (IPrivateKey)((ecKey as EncryptedEcPrivateKey).GetKeyObject());
				}

                return null;
			}
			catch (Exception)
			{
				// Decryption and decoding failures all become error 289, so the caller cannot tell
				// a wrong password from corrupt data.
				throw new SmtpException(289, "Unable to parse private key");
			}
        }

        /// <summary>
        /// Writes every certificate entry to the given store as PEM text, together with its common
        /// name, subject, serial and a private key flag.
        /// </summary>
        public override void WriteCertificates(CertificateStore store)
        {
            // enumerate supported certificates
            for (int i = 0; i < entries.GetSize(); i++)
            {
                object certificate = ((CertificateEntry2)entries.ItemAt(i)).Certificate;

                // A certificate is flagged as having a private key when a key bag shares its local
                // key id string.
                store.WriteCertificateEntry(CertificateCodec.ExtractPemBlock(GetKeyBytes((ExtendedCertificateOrCertificate)certificate), "CERTIFICATE"), GetCommonName(certificate as ExtendedCertificateOrCertificate), this.GetSubject((ExtendedCertificateOrCertificate)certificate), GetSerialHex((ExtendedCertificateOrCertificate)certificate), HasPrivateKey(((CertificateEntry2)entries.ItemAt(i)).LocalKeyId));
            }
        }

        /// <summary>
        /// Uses the same selection as ExportPublicKeyText, but returns null instead of throwing
        /// when nothing matches.
        /// </summary>
        public override IKeyHandle FindCertificateForKey(string name, byte[] thumbprint)
        {
            object selected = null;

            // enumerate certificates
            for (int i = 0; i < entries.GetSize(); i++)
            {
                object entry = (CertificateEntry2)entries.ItemAt(i);
        
                if (name == "*")
                    selected = (CertificateEntry2)entry; // any certificate
                else if (GetCommonName(((CertificateEntry2)entry).Certificate).IndexOf(name) > -1) // certificate with the specified name
                    selected = entry as CertificateEntry2;	
                
                if (CertificateCodec.BytesEqual(thumbprint, GetKeyBytes((entry as CertificateEntry2).Certificate)))
                {
                    selected = (CertificateEntry2)entry; // selected certificate by thumbprint
                    break;
                }
			}

            // return if not found
            if ((CertificateEntry2)selected == null)
                return null;
 
            return GetPrivateKeyHandle(((CertificateEntry2)selected).Certificate) as IKeyHandle;
        }

        /// <summary>
        /// Builds a new PKCS#12 blob with the passphrase saved by Load and sends it back to where
        /// the store came from.
        /// </summary>
        public override void SaveCertificate(string storeType, int mode, int keySize, int validDays, Certificate issuer, MessageData data, ExtendedArrayList extensions, string comment, int options, string hashAlgorithm)
        {
            try
            {
                object output = CertificateFormatter.BuildPkcs12(storeType, mode, passphrase, keySize, validDays, issuer, data, extensions, options, hashAlgorithm);

                // formatCode 2 means Load got a path, which emptyBuffer still holds, so the output
                // goes to that file; otherwise the output replaces emptyBuffer in memory.
                if (formatCode == 2)
                {
                    object writer = new FileWriteStream(CertificateCodec.DecodeTrimmedNulString(emptyBuffer));

                    ((FileWriteStream)writer).Write((byte[])output);
                    ((FileWriteStream)writer).Close();
                }
                else
                    emptyBuffer = CertificateCodec.CopyBytesOrEmpty((byte[])output);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as error 291 carrying the original message.
                throw new SmtpException(291, SmtpException.GetMessage((Exception)ex));
            }
        }

    }

        // PKCS #12 Safe Bag
        internal sealed class KeyBagEntry
        {
            /// <summary>
            /// Matched against certificate entries' LocalKeyId, with exact string equality, to pair
            /// a key with its certificate.
            /// </summary>
            internal string LocalKeyId = "";

            internal string FriendlyName = "";

            /// <summary>
            /// Still encrypted; the key methods decrypt it on each use with the store's passphrase.
            /// </summary>
            internal HandleComparer KeyBag = null;

        }
}
