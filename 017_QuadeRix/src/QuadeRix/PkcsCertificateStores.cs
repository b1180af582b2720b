/*
 * Loads certificate stores from PKCS#7 or PKCS#12 bytes, or from a file whose name is passed as
 * those bytes, and answers lookups on the certificates and private keys they hold. Each OpenStore
 * reads the file if asked, then parses the ASN.1 into CertificateEntry items in the inherited
 * certificates list. The PKCS#12 store also collects KeyEntry items for key bags, and decrypts
 * password-protected parts with keys derived from the store password. Lookups pick an entry by
 * issuer-name text, by "*" or by a byte match against GetPublicKeyBytes, then build info, PEM text
 * or a key object from it. OpenStore has to run first: it fills the lists, and in the PKCS#12
 * store it keeps the password, raw bytes and store type that later decryption and
 * ImportCertificate read.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	/// <summary>
	/// Certificate store read from a PKCS7 blob or file.
	/// </summary>
	internal sealed class Pkcs7CertificateStore : CertificateStore6, IFileSessionWriter
	{
		protected internal Pkcs7CertificateStore () : base ()
		{
		}

		/// <summary>
		/// Loads the store
		/// </summary>
		/// <param name="storetype">Type of store to load</param>
		/// <param name="store">Bytes of the store, or its file name</param>
		/// <param name="password">Password for the store</param>
		public override void OpenStore (int storetype, byte[] store, string password)
		{
			// For type 11 the bytes are decoded as a file name and the whole file replaces store
			// before parsing. Any other type parses the bytes as given, and password is not read
			// at all.
			if (storetype == 11)
			{
				FileInfoWrapper f = new FileInfoWrapper (DataCodec.DecodeDefault (store));

				// A missing file raises ErrorInvalidParameter here, while any exception during the
				// read below is turned into ErrorAuthFailed.
				if (!f.Exists ())
					throw new ProtocolException (ErrorInvalidParameter, "Could not open file (" + f.GetName () + ").");

				ByteBuffer6 ms = new ByteBuffer6 ();
				byte[] block = new byte[ProviderBase.MaxBufferSize];
				int bytesread = 0;
				try
				{
					FileReader fs = new FileReader (f.GetPath ());
					// Reads in chunks of ProviderBase.MaxBufferSize and appends only bytesread
					// bytes of each, so a short last read adds no stale bytes left in block from
					// the previous chunk.
					while ((bytesread = fs.ReadBuffer (block)) > 0)
					{
						ms.AppendRange (block, 0, bytesread);
					}
					fs.CloseStream ();
				}
				catch (Exception)
				{
					throw new ProtocolException (ErrorAuthFailed, "Could not read file (" + f.GetName () + ").");
				}

				store = ms.ToArray ();
			}

			this.ParsePkcs7 (store);
		}

		/// <summary>
		/// The content inside the ContentInfo must be a CertificateExtensionSet, otherwise error
		/// 271 is raised. Each element of its Critical choice list is cast to X509Certificate3 and
		/// appended in order as a new CertificateEntry with only i set, so an element that is not a
		/// certificate throws a cast exception that is not caught here.
		/// </summary>
		private void ParsePkcs7 (byte[] data)
		{
			ContentInfo3 contentInfo = new ContentInfo3 ();
			contentInfo.ReadFrom (data);

			CertificateExtensionSet signedData = contentInfo.ExplicitContent.Inner as CertificateExtensionSet;
			if (signedData == null)
			{
				throw new ProtocolException (271, "Blob is not a correct PKCS7 structure.");
			}

			for (int x = 0; x < signedData.Critical.GetCount (); x ++)
			{
				CertificateEntry cert = new CertificateEntry ();
				cert.i = (X509Certificate3)signedData.Critical.ChoiceList.PeekAt (x);
				this.certificates.Add (cert);
			}
		}

		/// <summary>
		/// Get the details of a certificate, by thumbprint or serial number
		/// </summary>
		public override CertificateInfo2 GetCertificateInfo (string thumbprint, byte[] serialNumber)
		{
			// Every entry is scanned and the last one that qualifies under the rules below is
			// kept. For example, with "*" and three certificates the third is returned, unless an
			// earlier one matched serialNumber and stopped the loop.
			CertificateEntry certInfo = null;
			for (int i = 0; i < this.certificates.CountItems (); i ++)
			{
				CertificateEntry searchInfo = (CertificateEntry)this.certificates.PeekAt (i);
				string name = this.GetIssuerName (searchInfo.i);
				// "*" selects the last certificate. An exact issuer-name match overrides earlier
				// matches, while a case-insensitive substring match only applies when nothing has
				// matched yet. A serial match on the public key bytes wins over both and ends the
				// search.
				if (string.Equals (thumbprint, "*") == true)
				{
					certInfo = searchInfo;
				}
				else if (DataCodec.EqualsIgnoreCase (name, thumbprint) == true)
				{
					certInfo = searchInfo;
				}
				else if (certInfo == null && name.ToLower ().IndexOf (thumbprint.ToLower ()) > -1)
				{
					certInfo = searchInfo;
				}

				if (DataCodec.BytesEqual (serialNumber, this.GetPublicKeyBytes (searchInfo.i)) == true)
				{
					certInfo = searchInfo;
					break;
				}
			}

			CertificateInfo2 info = new CertificateInfo2 ();
			// An empty store, or a thumbprint and serial that match nothing, ends with error 272.
			if (certInfo == null)
			{
				throw new ProtocolException (272, "Cannot find specified certificate.");
			}

			// Besides returning info, the call leaves the chosen certificate's issuer name in
			// fingerprint and the raw data of info in ResultBytes, so both reflect the most recent
			// lookup.
			this.fingerprint = this.GetIssuerName (certInfo.i);
			byte[] publicKey = this.GetPublicKeyBytes (certInfo.i);
			info.SetRawData (publicKey);
			info.SetNotBefore (this.GetNotBefore (certInfo.i));
			info.SetNotAfter (this.GetNotAfter (certInfo.i));
			info.SetExtensions (this.GetExtensions (certInfo.i));
			info.SetIssuer (this.GetSubjectName (certInfo.i));
			info.SetFriendlyName (certInfo.h);
			info.SetKeyAlgorithm (this.GetSignatureAlgorithmName (certInfo.i));
			info.SetKeySize (this.GetKeySize (certInfo.i));
			info.SetSerialNumber (this.GetSerialNumber (certInfo.i));
			info.SetSignatureAlgorithm (this.GetSignatureAlgorithm (certInfo.i));
			info.SetSubject (this.fingerprint);
			// Both thumbprint strings are computed by hashing publicKey, the same bytes passed to
			// SetRawData.
			info.SetMd5Thumbprint (CertificateCodec.ComputeHashString ("MD5", publicKey));
			info.SetSha1Thumbprint (CertificateCodec.ComputeHashString ("SHA1", publicKey));
			info.SetVersion (this.GetVersion (certInfo.i));

			this.ResultBytes = info.GetRawData ();
			return info;
		}
	}

	/// <summary>
	/// Summary description for PKCS12Store.
	/// </summary>
	internal sealed class Pkcs12CertificateStore : CertificateStore6
	{
        [StructLayout(LayoutKind.Auto)]
        internal struct CertificateFields
        {
            internal int Version;
            internal string Name;
            internal string Issuer;
            internal string Subject;
            internal int Length;
            internal string Value;
        }
        /// <summary>
        /// Set as a side effect by DecodePrivateKey, GetSlotIndex and GetPrivateKeyInfo to the
        /// algorithm OID of the key they last decrypted. ExportPrivateKey reads it right after
        /// calling DecodePrivateKey to pick the PEM label.
        /// </summary>
        private string privateKeyAlgorithm = ""; // PrivateKeyAlgorithm
		/// <summary>
		/// Holds the KeyEntry items from key bags, in store order, in its l list. The constructor
		/// creates that list before OpenStore can add to it.
		/// </summary>
		private LiteralDataPacket.EventQueueHolder entries = new LiteralDataPacket.EventQueueHolder();
		/// <summary>
		/// PKCS12Store constructor
		/// </summary>
		protected internal Pkcs12CertificateStore () : base ()
		{
			this.entries.l = new UntypedList ();
		}

		/// <summary>
		/// Loads the store
		/// </summary>
		/// <param name="storetype">Type of store to load</param>
		/// <param name="store">Bytes of the store, or its file name</param>
		/// <param name="password">Password for the store</param>
		public override void OpenStore (int storetype, byte[] store, string password)
		{
			// The password and a copy of the original bytes are saved before any file is read. For
			// type 2, RawKey therefore still holds the file name that ImportCertificate later
			// writes to, and FormatCode records the type for that same check.
			this.KeyName = password;
			this.RawKey = DataCodec.CopyBytes (store);

			this.FormatCode = storetype;

			// Type 2 treats the bytes as a file name. Unlike the PKCS#7 store, a missing file or
			// an empty byte array returns quietly without adding anything, so later lookups find
			// nothing instead of OpenStore failing.
			if (storetype == 2)
			{
				FileInfoWrapper f = new FileInfoWrapper (DataCodec.DecodeDefault (store));

				if (!f.Exists ())
					return;

				ByteBuffer6 ms = new ByteBuffer6 ();
				byte[] block = new byte[ProviderBase.MaxBufferSize];
				int bytesread = 0;
				try
				{
					FileReader fs = new FileReader (f.GetPath ());
					while ((bytesread = fs.ReadBuffer (block)) > 0)
					{
						ms.AppendRange (block, 0, bytesread);
					}
					fs.CloseStream ();
				}
				catch (Exception)
				{
					throw new ProtocolException (ErrorAuthFailed, "Could not read file (" + f.GetName () + ").");
				}
				
				store = ms.ToArray ();
            }
			else if (store.Length == 0)
			{
				return;
			}
			
			this.ParseStore (store);
		}


		/// <summary>
		/// Reads the outer sequence, then the list of ContentInfo items from its content when that
		/// content is an EmptyOptionalEncoder holding bytes; otherwise the list stays empty and
		/// nothing is loaded. Each item is either plain bytes parsed directly, or a NamedExtension
		/// whose encrypted content is first decrypted with the store password through
		/// DecryptContent. Items of any other content type are skipped.
		/// </summary>
		private void ParseStore (byte[] data)
		{
			SafeBagSequence bsStore = new SafeBagSequence ();
			bsStore.ReadFrom (data);

			Asn1Element arrRC2 = new ContentInfoList ();
            if (bsStore.bagValue.ExplicitContent.Inner is EmptyOptionalEncoder continueContent1)
            {
                (arrRC2 as ContentInfoList).ReadFrom (continueContent1.Bytes);
            }
			for (int x = 0; x < ((ContentInfoList)arrRC2).items.CountItems (); x ++)
			{
                ContentInfo3 authData = (ContentInfo3)((ContentInfoList)arrRC2).items.PeekAt(x);

                if (authData.ExplicitContent.Inner is EmptyOptionalEncoder postInfoContent)
                {
                    this.ParseSafeContents(postInfoContent.Bytes);
                }
                else if (authData.ExplicitContent.Inner is NamedExtension encryptedData)
                {
                    var oidAlgo = encryptedData.Data.Algorithm.ObjectId.Oid;
                    var parametersAlgorithm = encryptedData.Data.Algorithm.Parameters;
                    var content = this.DecryptContent(encryptedData.Data.EncryptedContent.Bytes, oidAlgo as string, parametersAlgorithm as Asn1Element);
                    ParseSafeContents(content);
                }
            }
        }

		/// <summary>
		/// Sorts each bag by its content. Certificate bags with the PKCS#9 X.509 certificate type
		/// OID become CertificateEntry items, and other certificate types are dropped.
		/// ContentTypeSequence bags are kept still encrypted as KeyEntry items. Both kinds record
		/// the local key id attribute as a string, in h for certificates and in Alias for keys.
		/// </summary>
		private void ParseSafeContents (byte[] postInfoData)
		{
			Asn1Element postInfo = new SafeContentsList ();
			((SafeContentsList)postInfo).ReadFrom (postInfoData);

			for (int y = 0; y < ((SafeContentsList)postInfo).items.CountItems (); y ++)
			{
				Asn1Element saData = (ContentTypeInfo)((SafeContentsList)postInfo).items.PeekAt(y);
				if ( ((ContentTypeInfo)saData).content.Inner is EncryptedContentInfo certBag)
				{
					if (string.Equals(certBag.header.Oid, "1.2.840.113549.1.9.22.1") == true)
					{
						X509Certificate3 C = new X509Certificate3 ();
						C.ReadFrom (((ContentTypeValue)certBag.content.Inner).Bytes);
						CertificateEntry cert = new CertificateEntry ();
						cert.h = this.GetAttributeValue (((ContentTypeInfo)saData).attributes.l, "1.2.840.113549.1.9.21");
						cert.i = C;
						this.certificates.Add (cert);
					}
				}
				else if (((ContentTypeInfo)saData).content.Inner is ContentTypeSequence pkey)
				{
					KeyEntry key = new KeyEntry ();
					key.Alias = this.GetAttributeValue (((ContentTypeInfo)saData).attributes.l, "1.2.840.113549.1.9.21");
					key.Description = this.GetAttributeValue (((ContentTypeInfo)saData).attributes.l, "1.2.840.113549.1.9.20");
					key.PrivateKey = pkey;
					this.entries.l.Add (key);
				}
			}
		}
		
		/// <summary>
		/// Returns the first value of the first matching attribute, converted by a fixed rule. For
		/// the local key id, an OCTET STRING (tag 4) is read as an Int32 and written in decimal.
		/// For the friendly name, a BMPString (tag 30) is decoded as UTF-16BE, so the bytes 00 41
		/// 00 42 give "AB". A matching attribute with another tag is passed over and later ones are
		/// still tried.
		/// </summary>
		private string GetAttributeValue (UntypedList attributes, string attributeName)
		{
			for (int x = 0; x < attributes.CountItems (); x ++)
			{
				FileHandleAttribute attribute = (FileHandleAttribute)attributes.PeekAt(x);
				if (string.Equals(attribute.AttributeType.Oid, attributeName) == true)
				{
					Asn1Element attValue = attribute.Values.Attributes.PeekAt(0) as Asn1Element;
					byte[] value = attValue.Content;
					if (string.Equals(attributeName, "1.2.840.113549.1.9.21") == true && attValue.Tag == 4)
					{
						return "" + DataCodec.ReadInt32 (value, 0, value.Length);
                    }
                    else if (string.Equals(attributeName, "1.2.840.113549.1.9.20") == true && attValue.Tag == 30)
                    {
                        return DataCodec.DecodeWithEncodingName (attValue.Content, "UTF-16BE");
					}
				}
			}
			// No such attribute, a tag that does not fit, or any other OID all give an empty
			// string, which callers store as is.
			return "";
		}
		

		/// <summary>
		/// Get the public key of a certificate, by thumbprint or serial number
		/// </summary>
		/// <param name="thumbprint"></param>
		/// <param name="serialNumber"></param>
		/// <returns></returns>
		public override string ExportPublicKey (string thumbprint, byte[] serialNumber)
		{
			CertificateEntry certInfo = null;
			for (int i = 0; i < this.certificates.CountItems (); i ++)
			{
				CertificateEntry searchInfo = (CertificateEntry)this.certificates.PeekAt(i);
				// Here the name test is a case-sensitive substring match with no exact-match pass.
				// If nothing matches, an exception is thrown below.
				if (string.Equals(thumbprint, "*") == true)
				{
					certInfo = searchInfo;
                }
                else if (base.GetIssuerName(searchInfo.i).IndexOf(thumbprint) > -1)
                {
                    certInfo = searchInfo;
				}

				if (DataCodec.BytesEqual (serialNumber, this.GetPublicKeyBytes((searchInfo).i)) == true)
				{
					certInfo = searchInfo;
					break;
				}
			}
			if (certInfo == null)
			{
				throw new ProtocolException (272, "Cannot find specified certificate.");
			}
			return GetPublicKeyPem ((certInfo).i);
		}

		private byte[] DecryptContent (byte[] data, string algorithmOid, Asn1Element parameters)
		{
			int keyLength = 0;
			// Maps the PKCS#12 password-based encryption OID to a key length in bits. An unknown
			// OID leaves 0, which asks for a zero-byte key and then falls through to the empty
			// result below.
			if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.1") == true)
			{
				// RC4(128);
				keyLength = 128;
			}
			else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.2") == true)
			{
				// RC4(40);
				keyLength = 40;
			}
			else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.3") == true)
			{
				// TripleDES(192);
				keyLength = 192;
			}
			else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.4") == true)
			{
				// TripleDES(128)
				keyLength = 128;
			}
			else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.5") == true)
			{
				// RC2(128)
				keyLength = 128;
			}
			else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.6") == true)
			{
				// RC2(40)
				keyLength = 40;
			}			

			// The parameters are re-encoded and read back as a TaggedSequence. Its header bytes
			// become the salt, and its body value is passed to both derivations. SHA-1 and the
			// store password in KeyName are always used, so every encrypted part of one store
			// opens with the same password.
			byte[] pd = parameters.Encode2 ();
			Asn1Element pbeParam = new TaggedSequence ();
			(pbeParam as TaggedSequence).ReadFrom (pd);
            PasswordDeriver2 pdGen = new PasswordDeriver2();
            pdGen.SetSalt(((TaggedSequence)pbeParam).header.Bytes);
            pdGen.SetHashName("SHA1");
            pdGen.SetPassword(this.KeyName);

            try
            {
                // keyLength / 8 turns bits into bytes: TripleDES(192) derives 24 bytes and RC2(40)
                // derives 5. The IV is always 8 bytes, the block size of both the TripleDES and
                // RC2 ciphers.
                byte[] key = pdGen.DeriveKeyBytes(((TaggedSequence)pbeParam).body.Value, keyLength / 8);
                byte[] iv = pdGen.DeriveIvBytes(((TaggedSequence)pbeParam).body.Value, 8);

                byte[] resultData;
                IDisposable decryptor = null;

                // RC4 is a stream cipher, so running the data through the same keystream routine
                // decrypts it, and no IV is used.
                if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.1") == true || string.Equals(algorithmOid, "1.2.840.113549.1.12.1.2") == true)
                {
                    resultData = Rc4Unsupported.EncryptBytes(data, key);
                }
                else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.3") == true || string.Equals(algorithmOid, "1.2.840.113549.1.12.1.4") == true)
                {
                    decryptor = CryptoHelper2.CreateSymmetricAlgorithm("3des");
                    CryptoHelper2.SetPaddingMode(decryptor as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.PaddingMode.PKCS7);
                    CryptoHelper2.SetCipherMode(decryptor as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.CipherMode.CBC);

                    decryptor = (decryptor as System.Security.Cryptography.SymmetricAlgorithm).CreateDecryptor(key, iv);
                    // TransformFinalBlock removes the PKCS7 padding, so the result is shorter than
                    // data. A wrong key usually shows up here as a padding error.
                    resultData = (decryptor as System.Security.Cryptography.ICryptoTransform).TransformFinalBlock(data, 0, data.Length);
                }
                else if (string.Equals(algorithmOid, "1.2.840.113549.1.12.1.5") == true || string.Equals(algorithmOid, "1.2.840.113549.1.12.1.6") == true)
                {
                    decryptor = CryptoHelper2.CreateSymmetricAlgorithm("rc2");
                    CryptoHelper2.SetPaddingMode(decryptor as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.PaddingMode.PKCS7);
                    CryptoHelper2.SetCipherMode(decryptor as System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.CipherMode.CBC);
                    CryptoHelper2.SetFeedbackSize(decryptor as System.Security.Cryptography.SymmetricAlgorithm, keyLength);

                    decryptor = (decryptor as System.Security.Cryptography.SymmetricAlgorithm).CreateDecryptor(key, iv);
                    resultData = (decryptor as System.Security.Cryptography.ICryptoTransform).TransformFinalBlock(data, 0, data.Length);
                }
                else
                {
                    resultData = ProviderBase.EmptyBytes;
                }

                return resultData;
            }
            catch (Exception)
            {
                // Any failure in derivation or decryption, padding errors included, is reported as
                // a wrong password with error 271.
                throw new ProtocolException(271, "Cannot open certificate store: The specified password is not correct.");
            }
		}

		/// <summary>
		/// Deleting certificates is not supported by this store.
		/// </summary>
		/// <param name="outputfile">filename</param>
		public override void DeleteCertificate (string outputfile)
		{
			throw new ProtocolException (ProviderBase.ErrorProtocol, "Not implemented.");
		}

		/// <summary>
		/// Get the Key store entry in this instance
		/// </summary>
		/// <returns>Key item</returns>
		private KeyEntry FindKey (string thumbprint)
		{
			// This is a case-sensitive exact compare on Alias, and the first match wins. Alias is
			// "" when the local key id was missing or not an OCTET STRING, so an empty thumbprint
			// matches such a key.
			for (int x = 0; x < this.entries.l.CountItems(); x ++)
			{
				KeyEntry key = (KeyEntry)this.entries.l.PeekAt(x);
				if (string.Equals((key).Alias, thumbprint) == true)
				{
					return key as KeyEntry;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Get the private key in the store as PEM
		/// </summary>
		/// <returns>private key</returns>
		public override string ExportPrivateKey (string thumbprint, string keyPassword)
		{
			// Decryption uses the store password kept in KeyName, and keyPassword is not read.
			// DecodePrivateKey must run before the algorithm check because it sets
			// privateKeyAlgorithm for this key. RSA keys are labelled PRIVATE KEY, DSA keys DSA
			// PRIVATE KEY, and any other algorithm gives an empty string.
			KeyEntry key = FindKey(thumbprint);

			if (key == null)
			{
				throw new ProtocolException (289, "Unable to parse private key");
			}

            try
            {
                byte[] k = this.DecodePrivateKey(key.PrivateKey);
                if (string.Equals(privateKeyAlgorithm, "1.2.840.113549.1.1.1") == true)
                {
                    return DataCodec.DecodeDefault(DataCodec.WrapPem(k, "PRIVATE KEY"));
                }
                else if (string.Equals(privateKeyAlgorithm, "1.2.840.10040.4.1"))
                {
                    return DataCodec.DecodeDefault(DataCodec.WrapPem(k, "DSA PRIVATE KEY"));
                }
                return "";
            }
            catch (Exception)
            {
                // Any exception, including the 271 wrong-password error from DecryptContent, is
                // replaced by error 289.
                throw new ProtocolException(289, "Unable to parse private key");
            }
        }

		/// <summary>
		/// Decrypts the key bag and records the algorithm OID of the result. For RSA, a new
		/// sequence is encoded with version 0, that OID and a copy of the inner key bytes. For DSA,
		/// the decrypted bytes are returned unchanged. Any other algorithm returns null.
		/// </summary>
		private byte[] DecodePrivateKey (ContentTypeSequence privateKeyInfo)
		{
			byte[] privateKeyEncoded = null;
            if (privateKeyInfo != null)
			{
				var oidAlgo = privateKeyInfo.EncryptionAlgorithm.ObjectId.Oid;
				var parametersAlgorithm = privateKeyInfo.EncryptionAlgorithm.Parameters;
				privateKeyEncoded = this.DecryptContent (privateKeyInfo.EncryptedData.Bytes, (string)oidAlgo, parametersAlgorithm as Asn1Element);
			}

            Asn1Element privateKeyAsn = new BagAttributesSequence();
            (privateKeyAsn as BagAttributesSequence).ReadFrom((byte[])privateKeyEncoded);
            this.privateKeyAlgorithm = ((BagAttributesSequence)privateKeyAsn).localAttributes.ObjectId.Oid;

            if (string.Equals(privateKeyAlgorithm, "1.2.840.113549.1.1.1") == true)
			{
                var resultByte = DataCodec.CopyBytes(((BagAttributesSequence)privateKeyAsn).extraAttributes.Bytes);
                privateKeyAsn = new BagAttributesSequence();
                (privateKeyAsn as BagAttributesSequence).header.Value = (int)0;
                ((BagAttributesSequence)privateKeyAsn).localAttributes.ObjectId.Oid = privateKeyAlgorithm;
                ((BagAttributesSequence)privateKeyAsn).extraAttributes.Bytes = (byte[])resultByte;
                return DataCodec.CopyBytes((privateKeyAsn as BagAttributesSequence).Encode2()) as byte[];
			}
			else if (string.Equals(privateKeyAlgorithm, "1.2.840.10040.4.1") == true)
			{
                return DataCodec.CopyBytes((byte[])privateKeyEncoded) as byte[];
			}

			return null;
		}

		/// <summary>
		/// Check if certain key exists
		/// </summary>
		/// <param name="thumbprint">The key that needs to be checked</param>
		/// <returns>boolean - yes (true) or no (false)</returns>
		public override bool HasPrivateKey (string thumbprint)
		{
			return FindKey(thumbprint) != null;
		}

		/// <summary>
		/// Get the name of a keypair in a certificate store
		/// </summary>
		/// <param name="thumbprint">The id of a keypair</param>
		/// <returns>The name of the keypair</returns>
		public override string GetKeyContainerName (string thumbprint)
		{
			KeyEntry key = FindKey(thumbprint);
            if (key != null) return key.Description; else return "";
		}

		/// <summary>
		/// Get the algorithm of the first key in the store
		/// </summary>
		/// <returns>1 for RSA, 2 for DSA, -1 otherwise</returns>
		public override int GetSlotIndex ()
		{
            // Only the first KeyEntry is examined, and it is decrypted again on every call. A
            // wrong password surfaces as the 271 error from DecryptContent, because nothing here
            // catches it. With no keys, or an algorithm other than RSA or DSA, the result is -1.
            if (this.entries.l.CountItems() > 0)
			{
				var key = ((KeyEntry)this.entries.l.PeekAt(0)).PrivateKey;
                
                byte[] keyBytes = null;
				var oidAlgo = key.EncryptionAlgorithm.ObjectId.Oid;
				var parametersAlgorithm = key.EncryptionAlgorithm.Parameters;
				keyBytes = this.DecryptContent (key.EncryptedData.Bytes, (string)oidAlgo, parametersAlgorithm as Asn1Element);

                Asn1Element privateKeyAsn = new BagAttributesSequence();
                (privateKeyAsn as BagAttributesSequence).ReadFrom((byte[])keyBytes);
                this.privateKeyAlgorithm = ((BagAttributesSequence)privateKeyAsn).localAttributes.ObjectId.Oid;

                if (string.Equals(privateKeyAlgorithm, "1.2.840.113549.1.1.1") == true)
				{
					return 1;
                }
                else if (string.Equals(privateKeyAlgorithm, "1.2.840.10040.4.1") == true)
                {
                    return 2;
				}
            }

			return -1;
		}
		

		/// <summary>
		/// Get the private key object
		/// </summary>
		/// <returns>private key</returns>
		public override IPrivateKey GetPrivateKeyInfo (string thumbprint, string keyPassword)
		{
			// Decrypts the key with the store password, as DecodePrivateKey does, then builds a
			// key object from the integers inside the decrypted structure.
			KeyEntry key = FindKey(thumbprint);
            if (key == null)
			{
				throw new ProtocolException (289, "Unable to parse private key");
			}

            try
            {
                byte[] k = null;
                if ( (key as KeyEntry).PrivateKey != null)
				{
					var oidAlgo = (key as KeyEntry).PrivateKey.EncryptionAlgorithm.ObjectId.Oid;
					var parametersAlgorithm = (key as KeyEntry).PrivateKey.EncryptionAlgorithm.Parameters;
                    k = this.DecryptContent((key as KeyEntry).PrivateKey.EncryptedData.Bytes, (string)oidAlgo, parametersAlgorithm as Asn1Element);
				}

                Asn1Element privateKeyAsn = new BagAttributesSequence();
                (privateKeyAsn as BagAttributesSequence).ReadFrom((byte[])k);
                this.privateKeyAlgorithm = ((BagAttributesSequence)privateKeyAsn).localAttributes.ObjectId.Oid;

                if (string.Equals(privateKeyAlgorithm, "1.2.840.113549.1.1.1") == true)
				{
                    Asn1Element pk = new RsaPrivateKey3();
                    (pk as RsaPrivateKey3).ReadFrom(((BagAttributesSequence)privateKeyAsn).extraAttributes.Bytes);

                    var vs0 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).Modulus.Magnitude);
                    var vs1 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).PublicExponent.Magnitude);
                    var vs2 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).PrivateExponent.Magnitude);
                    var vs3 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).Prime1.Magnitude);
                    var vs4 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).Prime2.Magnitude);
                    var vs5 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).Exponent1.Magnitude);
                    var vs6 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).Exponent2.Magnitude);
                    var vs7 = new BigIntegerValue(1, ((RsaPrivateKey3)pk).Coefficient.Magnitude);
                    // The eight integers are passed in the order they were read: modulus, public
                    // exponent, private exponent, the two primes, the two exponents, then the
                    // coefficient.
                    var keyParms = new RsaPrivateCrtKeySpec2(vs0 as BigIntegerValue, vs1 as BigIntegerValue, vs2 as BigIntegerValue, vs3 as BigIntegerValue, vs4 as BigIntegerValue, vs5 as BigIntegerValue, vs6 as BigIntegerValue, vs7 as BigIntegerValue);

                    var gen = AsymmetricKey2.Create("RSA");
                    return gen.CreateKeyAgreement(keyParms as KeySpec) as IPrivateKey;
                }
                else if (string.Equals(privateKeyAlgorithm, "1.2.840.10040.4.1") == true)
				{
                    // For DSA the integers come from two places. The private value is read from
                    // the key bytes, and three more come from the algorithm parameters, which are
                    // re-encoded and read as a PublicKeyInfo. They are passed in that order.
                    Asn1Element ai = new PublicKeyInfo();
                    (ai as PublicKeyInfo).ReadFrom(((BagAttributesSequence)privateKeyAsn).localAttributes.Parameters.Encode2());

                    Asn1Element ad = new Utf8Counter();
                    (ad as Utf8Counter).ReadFrom(((BagAttributesSequence)privateKeyAsn).extraAttributes.Bytes);

                    var vk0 = new BigIntegerValue(1, ((Utf8Counter)ad).Magnitude);
                    var vk1 = new BigIntegerValue(1, ((PublicKeyInfo)ai).Algorithm.Magnitude);
                    var vk2 = new BigIntegerValue(1, ((PublicKeyInfo)ai).Parameters.Magnitude);
                    var vk3 = new BigIntegerValue(1, ((PublicKeyInfo)ai).PublicKey.Magnitude);
                    var keyParms = new DsaPrivateKeySpec2(vk0 as BigIntegerValue, vk1 as BigIntegerValue, vk2 as BigIntegerValue, vk3 as BigIntegerValue);

                    var keyGen = AsymmetricKey2.Create("DSA");
                    return (keyGen as AsymmetricKey2).CreateKeyAgreement(keyParms as KeySpec) as IPrivateKey;
				}
			}
			catch (Exception)
			{
				// Any parse or decryption error becomes error 289.
				throw new ProtocolException (289, "Unable to parse private key");
			}

            // Reached only when the key decrypts to an algorithm other than RSA or DSA.
            return null;
		}

        /// <summary>
        /// Get the key object of a certificate in the store
        /// </summary>
        /// <returns>certificate key</returns>
        public override ICertificate GetPublicKeyInfo(string thumbprint, byte[] serial)
        {
            // Selects a certificate the same way as ExportPublicKey, but returns null instead of
            // throwing when nothing matches.
            CertificateEntry cert = null;
            for (int i = 0; i < this.certificates.CountItems(); i++)
            {
                CertificateEntry certInfo = (CertificateEntry)this.certificates.PeekAt(i);
                if (string.Equals(thumbprint, "*") == true)
                {
                    cert = certInfo as CertificateEntry;
                }
                else if (base.GetIssuerName(certInfo.i).IndexOf(thumbprint) > -1)
                {
                    cert = certInfo as CertificateEntry;
                }

                if (DataCodec.BytesEqual(serial, this.GetPublicKeyBytes((certInfo).i)) == true)
                {
                    cert = certInfo;
                    break;
                }
            }
            return (cert == null) ? null : this.CreateKeyObject(cert.i) as ICertificate;
        }

		/// <summary>
		/// Write the key
		/// </summary>
		/// <param name="outputfile">filename</param>
		public override void ImportCertificate (string outputfile, int outputtype, int passtype, Certificate signer, CertificateInfo2 issuer, UntypedList chain, string keypass, int type, string oids)
		{
			try
			{
				// The PKCS#12 bytes are built with the store password in KeyName. For a
				// file-backed store (type 2) they are written to the file named by RawKey.
				// Otherwise they replace RawKey, so the stored bytes change but the parsed lists
				// are not reloaded. Any exception is rewrapped as error 291 with the original
				// message.
				byte[] encodedData = CertificateCodec.BuildPkcs12(outputfile, outputtype, this.KeyName, passtype, signer, issuer, chain, type, oids);

				if (this.FormatCode == 2)
				{
					ArchiveWriter2 stream = new ArchiveWriter2 (DataCodec.DecodeDefault(this.RawKey));
					stream.uOW ((byte[])encodedData);
					stream.CloseStream ();
                }
                else
                {
                    this.RawKey = DataCodec.CopyBytes(encodedData as byte[]);
                }
            }
            catch (Exception e)
            {
                throw new ProtocolException(291, ProtocolException.GetMessage(e));
            }
        }
    }

	/// <summary>
	/// Holds one key bag as read from the store. The key stays encrypted in PrivateKey until a
	/// method decrypts it, and Alias is the value FindKey compares with a thumbprint.
	/// </summary>
	internal sealed class KeyEntry
	{
		internal string Alias = "";         // Local key id
		internal string Description = "";   // Friendly name
        internal ContentTypeSequence PrivateKey = null;    // Key information
		
		public KeyEntry ()
		{
		}
	}
}
