/*
 * Loads certificates and private keys from PKCS7 and PFX data, given as bytes or read from a file,
 * and answers lookups against what was loaded. Pkcs12Importer keeps only the certificates of a
 * PKCS7 signed-data structure. PrivateKeyStore decodes a PFX, decrypts its protected parts with
 * the passphrase given to Send, and fills two lists: certificates and key bags, tied together by
 * the local key id attribute. Send must run before any lookup, and the key methods decrypt the
 * chosen bag again on each call, leaving its algorithm OID in a shared field. SymmetricCrypto runs
 * a PKCS7-padded block cipher over whole arrays or streams.
 */
using System;
using System.IO;
using System.Management;
using System.Web.Mail;
using System.Windows.Forms;
using System.Security.Cryptography;
using shared30l;
namespace shared30l
{
	/// <summary>
	/// Holds only certificates, with no private keys, filled from a PKCS7 signed-data blob.
	/// </summary>
	internal sealed class Pkcs12Importer : PemCertificateStore, IArchive
	{
		protected internal Pkcs12Importer()
		{
		}
		/// <summary>
		/// Format 11 means data names a file to read, and any other format means data is the
		/// encoded structure itself. Both paths end in ParsePkcs7, so a failed decode surfaces from
		/// there.
		/// </summary>
		public override void Send(int format, byte[] data, string password)
		{
			IndexFinder file;
			ByteBuffer buffer;
			byte[] chunk;
			int read;
			FileDataSource source;
            if (format == 11)
            {
                // Unlike PrivateKeyStore.Send, a failed y() check here throws instead of returning
                // quietly.
                file = new IndexFinder(ArraySlicer.ry(data));
                if (!file.y())
                {
                    throw new ServiceException(CryptoProviderBase.ErrorBadPadding, RandomSource.JoinParts("Could not open file (", file.r(), ").", 430, 475));
                }
                buffer = new ByteBuffer();
                // The file is read in 64 KiB chunks, and each chunk is appended for exactly the
                // count returned, so a short last read adds no stale bytes.
                chunk = new byte[65536];
                read = 0;
                try
                {
                    source = new FileDataSource(file);
                    while ((read = source.Read(chunk)) > 0)
                    {
                        buffer.AppendRange(chunk, 0, read);
                    }
                    source.Close();
                }
                catch (Exception)
                {
                    // Any failure while reading, including one from Close, is reported as
                    // ErrorBadBlockSize. The partial buffer is discarded.
                    throw new ServiceException(CryptoProviderBase.ErrorBadBlockSize, RandomSource.JoinParts("Could not read file (", file.r(), ").", 728, 685));
                }
                data = buffer.ToArray();
            }
            // For format 11 this now parses the file contents, not the bytes that named the file.
            ParsePkcs7(data);
		}
		/// <summary>
		/// Each certificate in the signed data becomes a CertificateEntry with an empty Alias,
		/// because PKCS7 carries no local key id. Entries already held by the store are kept, so
		/// repeated calls add to the list.
		/// </summary>
		private void ParsePkcs7(byte[] data)
		{
            ContentChoice contentInfo = new ContentChoice();
            contentInfo.DecodeBytes(data);
            // Any other content type, such as plain data, is refused with error 271 before
            // anything is added.
            if (!(contentInfo.OptionalContent.m is SignedDataContent))
            {
                throw new ServiceException(271, "Blob is not a correct PKCS7 structure.");
            }
            SignedDataContent signedData = (SignedDataContent)(object)contentInfo.OptionalContent.m;
            for (int i = 0; i < signedData.Certificates.m(); i++)
            {
                CertificateEntry entry = new CertificateEntry();
                entry.CertData = (CertificateChoice)signedData.Certificates.K.N(i);
                // Entries are added in the order they appear in the blob, and the lookup methods
                // rely on that order.
                Asn1Object.AddOrIndexOf(this.Entries, entry, 115, 127);
            }
		}
		/// <summary>
		/// Selects one certificate and returns its details. Every entry is tested in order, and a
		/// later match replaces an earlier one. So "*" ends on the last entry, and a public-key
		/// match beats any name match and ends the search.
		/// </summary>
		public override StringChecks OpenFile(string name, byte[] publicKey)
		{
            CertificateEntry found = null;
			for (int i = 0; i < this.Entries.nU(); i++)
			{
                CertificateEntry entry = (CertificateEntry)this.Entries.N(i);
				string issuer = this.FormatIssuer(entry.CertData);
                // A name of "*" matches every entry, so with no key match the last entry wins.
                if (StringChecks.p(name, "*", 895, 796))
				{
					found = entry;
				}
                else if (ArraySlicer.rm(issuer, name))
				{
					found = entry;
				}
                else if (found == null && IndexFinder.M(EncodedSettingsSequence.TransformText(issuer, 19, 103), EncodedSettingsSequence.TransformText(name, 369, 261), 942, 1023) > -1)
                {
                    found = entry;
                }
				// The public-key test runs on every entry even after a name match, so a caller can
				// pass both and the key decides.
				if (ArraySlicer.a(publicKey, this.GetPublicKeyBytes(entry.CertData)))
				{
					found = entry;
					break;
				}
			}
            StringChecks info = new StringChecks();
            if (found != null)
            {
                // Subject is stored on the store as a side effect, and the same value is also
                // placed into info below.
                this.Subject = this.FormatIssuer(found.CertData);
                byte[] keyBytes = this.GetPublicKeyBytes(found.CertData);
                info.m(keyBytes);
                info.r(this.FormatNotBefore(found.CertData));
                info.h(this.FormatNotAfter(found.CertData));
                info.y(this.GetSubjectAttributes(found.CertData));
                info.N(this.FormatSubject(found.CertData));
                info.T(found.Alias);
                info.C(this.GetKeyAlgorithm(found.CertData));
                info.w(this.GetKeySize(found.CertData));
                info.o(this.GetSerialNumber(found.CertData));
                info.a(this.GetSignatureAlgorithm(found.CertData));
                info.b(this.Subject);
                // Both fingerprints are taken over the public key bytes, not over the whole
                // certificate encoding.
                info.I(PemKeyFormatter.ComputeFingerprint("MD5", keyBytes));
                info.rm(PemKeyFormatter.ComputeFingerprint("SHA1", keyBytes));
                info.rr(this.GetVersion(found.CertData));
            }
            else
            {
                // An empty store, or one with no match, ends here with error 272.
                throw new ServiceException(272, "Cannot find specified certificate.");
            }
            this.LastEncoded = info.m();
            return info;
		}
        /// <summary>
        /// Returns the char test picked by key2 XOR key1 (for example 0 and 121 give 121,
        /// whitespace). Any other XOR gives false.
        /// </summary>
        internal static bool MatchCharClass(char value, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 120: return char.IsUpper(value);
                case 121: return char.IsWhiteSpace(value);
                case 122: return char.IsLetterOrDigit(value);
            }
            return false;
        }

        /// <summary>
        /// Only an XOR of 83 reads RelativeSearchPath, and every other value returns null.
        /// </summary>
        internal static string GetSearchPath(System.AppDomain domain, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 83: return domain.RelativeSearchPath;
            }
            return null;
        }

	}
	/// <summary>
	/// One certificate held by a store. Alias is filled only by PFX parsing, from the local key id,
	/// and stays empty for PKCS7 entries.
	/// </summary>
	internal sealed class CertificateEntry
	{
		internal string Alias = CryptoProviderBase.emptyString;
		internal CertificateChoice CertData = null;
		public CertificateEntry()
		{
		}

        /// <summary>
        /// Returns store.Certificates only when key2 XOR key1 is 1, and null otherwise.
        /// </summary>
        internal static System.Security.Cryptography.X509Certificates.X509Certificate2Collection GetCertificates(System.Security.Cryptography.X509Certificates.X509Store store, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 1: return store.Certificates;
            }
            return null;
        }

        /// <summary>
        /// Only an XOR of 50 calls GetPublicKey, and any other value returns null.
        /// </summary>
        internal static byte[] GetPublicKeyBytes(System.Security.Cryptography.X509Certificates.X509Certificate certificate, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 50: return certificate.GetPublicKey();
            }
            return null;
        }
    }
	/// <summary>
	/// A PFX-backed store. Certificates go to the inherited Entries, and private key bags go to
	/// keys. The two are linked because CertificateEntry.Alias and KeyEntry2.Name are both read
	/// from the same local key id attribute.
	/// </summary>
	internal sealed class PrivateKeyStore : PemCertificateStore
	{
		/// <summary>
		/// OID of the key most recently decrypted, overwritten by DecryptPrivateKey, GetCount and
		/// Lookup. Combine reads it right after its own decrypt call.
		/// </summary>
		private string keyAlgorithm = CryptoProviderBase.emptyString;
		/// <summary>
		/// Encrypted key bags in PFX order, as KeyEntry2 items.
		/// </summary>
		private StringList keys = new StringList();
		protected internal PrivateKeyStore()
		{
		}
		/// <summary>
		/// Passphrase, Format and ScratchBytes are saved before any parsing, because DecryptData
		/// needs the passphrase and Execute later uses Format and the original data. For format 2
		/// that data is the file reference, not the file contents.
		/// </summary>
		public override void Send(int format, byte[] data, string password)
		{
            this.Passphrase = password;
            this.ScratchBytes = ArraySlicer.l(data);
            this.Format = format;
            IndexFinder file;
            ByteBuffer buffer;
            byte[] chunk;
            int read;
            FileDataSource source;
            if (format == 2)
			{
				file = new IndexFinder(ArraySlicer.ry(data));
                // If the y() check fails, or non-file data is empty, the method returns with
                // nothing loaded and no error. Later lookups then find no entries.
                if (!file.y())
				{
					return;
				}
				buffer = new ByteBuffer();
				chunk = new byte[65536];
				read = 0;
                try
                {
                    source = new FileDataSource(file);
                    while ((read = source.Read(chunk)) > 0)
                    {
                        buffer.AppendRange(chunk, 0, read);
                    }
                    source.Close();
                }
                catch (Exception)
                {
                    // A read failure throws ErrorBadBlockSize, as in Pkcs12Importer.
                    throw new ServiceException(CryptoProviderBase.ErrorBadBlockSize, RandomSource.JoinParts("Could not read file (", file.r(), ").", 430, 475));
                }
                data = buffer.ToArray();
			}
            else
            {
                if (data.Length == 0)
                {
                    return;
                }
            }
            this.ParsePfx(data);
        }

        /// <summary>
        /// Walks the PFX outer layer. Only an ArrayListTrimmer in Content3 is decoded into the
        /// content list, so any other outer form leaves the list empty and loads nothing.
        /// </summary>
        private void ParsePfx(byte[] data)
        {
            AuthenticatedSafe pfx = new AuthenticatedSafe();
            pfx.DecodeBytes(data);
            ContentInfoList contents = new ContentInfoList();
            if (pfx.Content3.OptionalContent.m is ArrayListTrimmer)
            {
                contents.DecodeBytes(((ArrayListTrimmer)(object)pfx.Content3.OptionalContent.m).K);
            }
            for (int i = 0; i < contents.Entries.nU(); i++)
            {
                ContentChoice content = (ContentChoice)contents.Entries.N(i);
                // ArrayListTrimmer content is parsed directly. ArrayListSequence content is first
                // decrypted with the algorithm and parameters it carries. Content of any other
                // type is skipped.
                if (content.OptionalContent.m is ArrayListTrimmer)
                {
                    this.ParseSafeContents(((ArrayListTrimmer)(object)content.OptionalContent.m).K);
                }
                else
                {
                    if (content.OptionalContent.m is ArrayListSequence)
                    {
                        ArrayListSequence encrypted = (ArrayListSequence)(object)content.OptionalContent.m;
                        string algorithm = ((ConfigurationSection2)encrypted.Identifier.bqz).Header.K;
                        Asn1Object parameters = encrypted.Identifier.bqz.bqu;
                        // A wrong passphrase fails here with error 271, before any bag from this
                        // part is added.
                        byte[] decrypted = this.DecryptData(encrypted.Identifier.bra.K, algorithm, parameters);
                        this.ParseSafeContents(decrypted);
                    }
                }
            }
        }
        /// <summary>
        /// Reads one SafeContents list. Certificate bags go to Entries and key bags go to keys, and
        /// every other bag type is ignored.
        /// </summary>
        private void ParseSafeContents(byte[] data)
        {
            SafeContents bags = new SafeContents();
            bags.DecodeBytes(data);
            for (int i = 0; i < bags.Entries.nU(); i++)
            {
                SafeBag bag = (SafeBag)bags.Entries.N(i);
                if (bag.Value.m is ContentTypeAttribute)
                {
                    ContentTypeAttribute certBag = (ContentTypeAttribute)(object)bag.Value.m;
                    // Only bags whose content type is the X509 certificate OID are decoded, and
                    // other certificate kinds are skipped.
                    if (StringChecks.p(certBag.ContentType.K, ObjectIdentifiers.X509CertificateCert, 728, 699))
                    {
                        CertificateChoice certificate = new CertificateChoice();
                        certificate.DecodeBytes(((Asn1OctetString)(CryptoParameters)(object)certBag.Signers.m).Bytes);
                        CertificateEntry entry = new CertificateEntry();
                        // This alias is the key that Combine, Lookup, Exists and ReadText use to
                        // find the matching private key by name.
                        entry.Alias = this.GetAttribute(bag.Attributes.bqe, ObjectIdentifiers.LocalKeyId);
                        entry.CertData = certificate;
                        Asn1Object.AddOrIndexOf(this.Entries, entry, 115, 127);
                    }
                }
                else
                {
                    if (bag.Value.m is StreamHelpers)
                    {
                        KeyEntry2 key = new KeyEntry2();
                        key.Name = this.GetAttribute(bag.Attributes.bqe, ObjectIdentifiers.LocalKeyId);
                        key.FriendlyName = this.GetAttribute(bag.Attributes.bqe, ObjectIdentifiers.FriendlyName);
                        key.KeyBag = (StreamHelpers)(object)bag.Value.m;
                        // The key stays encrypted here. It is decrypted only when one of the key
                        // methods asks for it.
                        Asn1Object.AddOrIndexOf(this.keys, key, 895, 883);
                    }
                }
            }
        }
		/// <summary>
		/// Returns the first attribute with the given OID whose first value has the expected tag.
		/// If the tag differs the scan goes on, and if nothing fits the result is empty.
		/// </summary>
		private string GetAttribute(StringList attributes, string oid)
		{
			for (int i = 0; i < attributes.nU(); i++)
			{
				PfxAttributeList attribute = (PfxAttributeList)attributes.N(i);
                if (StringChecks.p(((Asn1ObjectIdentifier)attribute.Header).Oid, oid, 19, 112))
				{
					Asn1Object value = (Asn1Object)attribute.Payload.bqm.N(0);
					byte[] bytes = value.Content;
                    // Tag 4 is an ASN.1 OCTET STRING. The local key id bytes are turned into text
                    // by ArraySlicer.T.
                    if (StringChecks.p(oid, ObjectIdentifiers.LocalKeyId, 369, 274) && value.Tag == 4)
					{
						return ODataQueryWriter.ConcatValues("", (object)ArraySlicer.T(bytes, 0, bytes.Length), 942, 950);
					}
                    // Tag 30 is an ASN.1 BMPString, which holds UTF-16 big-endian text, so it is
                    // decoded that way.
                    if (StringChecks.p(oid, ObjectIdentifiers.FriendlyName, 297, 330) && value.Tag == 30)
					{
                        return ArraySlicer.rK(value.Content, "UTF-16BE");
					}
				}
			}
			return CryptoProviderBase.emptyString;
		}
        /// <summary>
        /// Uses the same selection as OpenFile but without its fallback test: "*" takes each entry,
        /// a passing IndexFinder.M test takes a later one, and a public-key match stops the scan.
        /// It returns only the PEM public key and throws 272 if nothing matched.
        /// </summary>
        public override string Compose(string name, byte[] publicKey)
        {

            CertificateEntry found = null;
            for (int i = 0; i < this.Entries.nU(); i++)
            {
                CertificateEntry entry = (CertificateEntry)this.Entries.N(i);
                if (StringChecks.p(name, "*", 27, 120))
                {
                    found = entry;
                }
                else if (IndexFinder.M(this.FormatIssuer(entry.CertData), name, 500, 421) > -1)
                {
                    found = entry;
                }
                if (ArraySlicer.a(publicKey, this.GetPublicKeyBytes(entry.CertData)))
                {
                    found = entry;
                    break;
                }
            }
            if (found == null)
            {
                throw new ServiceException(272, "Cannot find specified certificate.");
            }
            return PemCertificateStore.GetPemPublicKey(found.CertData);
        }
		/// <summary>
		/// Decrypts one protected blob with the passphrase. The OID fixes the key length in bits,
		/// and any OID not listed leaves keyBits at 0 and ends in an empty result.
		/// </summary>
		private byte[] DecryptData(byte[] data, string algorithmOid, Asn1Object parameterData)
		{
			int keyBits = 0;
			if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc4_128, 559, 588))
			{
				keyBits = 128;
			}
			else
			{
                if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc4_40, 528, 627))
				{
					keyBits = 40;
				}
				else
				{
                    if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1TripleDes3Key, 241, 146))
					{
						keyBits = 192;
					}
					else
					{
                        if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1TripleDes2Key, 105, 10))
						{
							keyBits = 128;
						}
						else
						{
                            if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc2_128, 133, 230))
							{
								keyBits = 128;
							}
							else
							{
                                if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc2_40, 874, 777))
								{
									keyBits = 40;
								}
							}
						}
					}
				}
			}
			// The parameters are re-encoded and decoded again as PublicKeyInfoSequence, so their
			// Algorithm and PublicKey fields can feed derivation.
			byte[] encoded = parameterData.GetEncoded();
			PublicKeyInfoSequence parameters = new PublicKeyInfoSequence();
			parameters.DecodeBytes(encoded);
			Yc derivation = new Yc();
            derivation.h(parameters.Algorithm.K);
            derivation.m("SHA1");
            derivation.r(this.Passphrase);
			byte[] result;
			try
			{
				// The requested length is keyBits / 8: 24 bytes for three-key Triple DES, 16 for
				// two-key and for the 128-bit ciphers, and 5 for the 40-bit ones. The second call
				// asks for 8 bytes for the IV.
				byte[] key = derivation.m(parameters.PublicKey.K, keyBits / 8);
                byte[] iv = derivation.r(parameters.PublicKey.K, 8);
				System.Security.Cryptography.ICryptoTransform transform = null;
                if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc4_128, 739, 640) || StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc4_40, 376, 283))
				{
					// The RC4 branches pass only the key, with no IV.
					result = Rc4Unsupported.DecryptRc4(data, key);
					return result;
				}
                if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1TripleDes3Key, 141, 238) || StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1TripleDes2Key, 458, 425))
				{
					System.Security.Cryptography.SymmetricAlgorithm tripleDes = BufferFiller.d("3des");
					BufferFiller.K(tripleDes, System.Security.Cryptography.PaddingMode.PKCS7);
					BufferFiller.h(tripleDes, System.Security.Cryptography.CipherMode.CBC);
					transform = ConcatState.CreateDecryptorTransform(tripleDes, key, iv, 542, 579);
					// With PKCS7 padding, a wrong passphrase usually shows up here as a padding
					// failure, which the catch below turns into the password message.
					result = transform.TransformFinalBlock(data, 0, data.Length);
					return result;
				}
                if (StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc2_128, 389, 486) || StringChecks.p(algorithmOid, ObjectIdentifiers.PbeSha1Rc2_40, 278, 373))
				{
					System.Security.Cryptography.SymmetricAlgorithm rc2 = BufferFiller.d("rc2");
					BufferFiller.K(rc2, System.Security.Cryptography.PaddingMode.PKCS7);
					BufferFiller.h(rc2, System.Security.Cryptography.CipherMode.CBC);
					// RC2 gets the effective key size in bits as well, so the 40- and 128-bit
					// variants differ here too, not only in key length.
					BufferFiller.N(rc2, keyBits);
					transform = rc2.CreateDecryptor(key, iv);
					result = transform.TransformFinalBlock(data, 0, data.Length);
					return result;
				}
				result = CryptoProviderBase.emptyBytes;
				return result;
			}
			catch (Exception)
			{
				// Every failure in this block is reported as a wrong password, whatever its real
				// cause.
				throw new ServiceException(271, "Cannot open certificate store: The specified password is not correct.");
			}
		}
		public override void Unregister(string name)
		{
			throw new ServiceException(702, "Not implemented.");
		}
		/// <summary>
		/// Linear scan by local key id. The first key that passes the StringChecks.p test is
		/// returned, and the result is null when none does.
		/// </summary>
		private KeyEntry2 FindKey(string name)
		{
			for (int i = 0; i < this.keys.nU(); i++)
			{
                KeyEntry2 key = (KeyEntry2)this.keys.N(i);
				if (StringChecks.p(key.Name, name, 725, 694))
				{
					return key;
				}
			}
			return null;
		}
		/// <summary>
		/// DecryptPrivateKey must run first because it sets keyAlgorithm. RSA keys get the "PRIVATE
		/// KEY" label and DSA keys get "DSA PRIVATE KEY". Any other algorithm returns an empty
		/// string.
		/// </summary>
		public override string Combine(string name, string password)
		{
			KeyEntry2 key = this.FindKey(name);
			if (key == null)
			{
				throw new ServiceException(289, "Unable to parse private key");
			}
			byte[] keyData;
			try
			{
				keyData = this.DecryptPrivateKey(key.KeyBag);
                if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.RsaEncryption, 12, 111))
				{
					return ArraySlicer.ry(ArraySlicer.o(keyData, "PRIVATE KEY"));
				}
                if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.DsaKey, 164, 199))
				{
					return ArraySlicer.ry(ArraySlicer.o(keyData, "DSA PRIVATE KEY"));
				}
				return "";
			}
			catch (Exception)
			{
				// Any failure, including a wrong passphrase raised as 271 inside DecryptData, is
				// turned into error 289 here.
				throw new ServiceException(289, "Unable to parse private key");
			}
		}
        /// <summary>
        /// Decrypts a key bag with the store passphrase and records its algorithm OID. The return
        /// value depends on that OID.
        /// </summary>
        private byte[] DecryptPrivateKey(StreamHelpers keyBag)
        {
            byte[] data = null;
            if (keyBag != null)
            {
                string algorithm = ((ConfigurationSection2)((KeyedDigestContent)keyBag).Content2).Header.K;
                Asn1Object parameters = ((KeyedDigestContent)keyBag).Content2.bqu;
                data = this.DecryptData(keyBag.Digest.K, algorithm, parameters);
            }
            CertInfoSequence info = new CertInfoSequence();
            info.DecodeBytes(data);
            this.keyAlgorithm = info.Extensions.m.K;
            if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.RsaEncryption, 295, 324))
            {
                // For RSA, only the inner key bytes are kept. They are rewrapped in a fresh
                // structure with version 0 and the same algorithm OID, so any other fields of the
                // decoded form are not carried over.
                byte[] rsaKey = ArraySlicer.l(((Asn1OctetString)info.Signature).Bytes);
                info = new CertInfoSequence();
                ((Asn1Int)info.Version).IntValue = 0;
                info.Extensions.m.K = this.keyAlgorithm;
                ((Asn1OctetString)info.Signature).Bytes = rsaKey;
                return ArraySlicer.l(info.GetEncoded());
            }
            if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.DsaKey, 1014, 917))
            {
                // DSA data is returned exactly as decrypted.
                return ArraySlicer.l(data);
            }
            return null;
        }
        public override bool Exists(string name)
        {
            return this.FindKey(name) != null;
        }
        /// <summary>
        /// Returns the friendly name of the key whose local key id matches, or an empty string when
        /// no key matches.
        /// </summary>
        public override string ReadText(string name)
        {
            KeyEntry2 key = this.FindKey(name);
            string friendlyName = (key == null) ? CryptoProviderBase.emptyString : key.FriendlyName;
            return friendlyName;
        }
        /// <summary>
        /// Looks only at the first key bag. It returns 1 for RSA, 2 for DSA, and -1 when there are
        /// no keys or the algorithm is neither. There is no catch here, so a wrong passphrase
        /// surfaces as error 271 from DecryptData.
        /// </summary>
        public override int GetCount()
        {
            if (this.keys.nU() > 0)
            {
                StreamHelpers keyBag = ((KeyEntry2)this.keys.N(0)).KeyBag;
                byte[] data = null;
                string algorithm = ((ConfigurationSection2)((KeyedDigestContent)keyBag).Content2).Header.K;
                Asn1Object parameters = ((KeyedDigestContent)keyBag).Content2.bqu;
                data = this.DecryptData(keyBag.Digest.K, algorithm, parameters);
                CertInfoSequence info = new CertInfoSequence();
                info.DecodeBytes(data);
                this.keyAlgorithm = info.Extensions.m.K;
                if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.RsaEncryption, 357, 262))
                {
                    return 1;
                }
                if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.DsaKey, 262, 357))
                {
                    return 2;
                }
            }
            return -1;
        }
        /// <summary>
        /// Rebuilds a usable signing key from the decrypted bag. Any failure, including 271 from
        /// DecryptData, becomes 289.
        /// </summary>
        public override PrivateKey Lookup(string name, string password)
        {
            KeyEntry2 key = this.FindKey(name);
            if (key == null)
            {
                throw new ServiceException(289, "Unable to parse private key");
            }
            PrivateKey result;
            try
            {
                byte[] data = null;
                if (key.KeyBag != null)
                {
                    string algorithm = ((ConfigurationSection2)((KeyedDigestContent)key.KeyBag).Content2).Header.K;
                    Asn1Object parameters = ((KeyedDigestContent)key.KeyBag).Content2.bqu;
                    data = this.DecryptData(key.KeyBag.Digest.K, algorithm, parameters);
                }
                CertInfoSequence info = new CertInfoSequence();
                info.DecodeBytes(data);
                this.keyAlgorithm = info.Extensions.m.K;
                if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.RsaEncryption, 911, 1004))
                {
                    RsaPrivateKeySequence rsaKey = new RsaPrivateKeySequence();
                    rsaKey.DecodeBytes(((Asn1OctetString)info.Signature).Bytes);
                    // Each integer field of the RSA key is wrapped with BigNumber(1, …).
                    BigNumber modulus = new BigNumber(1, rsaKey.Modulus.K);
                    BigNumber publicExponent = new BigNumber(1, rsaKey.PublicExponent.K);
                    BigNumber privateExponent = new BigNumber(1, rsaKey.PrivateExponent.K);
                    BigNumber prime1 = new BigNumber(1, rsaKey.Prime1.K);
                    BigNumber prime2 = new BigNumber(1, rsaKey.Prime2.K);
                    BigNumber exponent1 = new BigNumber(1, rsaKey.Exponent1.K);
                    BigNumber exponent2 = new BigNumber(1, rsaKey.Exponent2.K);
                    BigNumber coefficient = new BigNumber(1, rsaKey.Coefficient.K);
                    // The eight values are passed in the usual RSA private key order: modulus,
                    // public exponent, private exponent, both primes, both CRT exponents, then the
                    // coefficient.
                    KeyEntry keySpec = new RsaPrivateKeySpec(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
                    PrivateKeyProvider provider = PrivateKeyProvider.Create("RSA");
                    return provider.CreateSigner(keySpec);
                }
                if (StringChecks.p(this.keyAlgorithm, ObjectIdentifiers.DsaKey, 583, 548))
                {
                    // The DSA domain values come from the algorithm parameters, not the key body:
                    // Header gives P, Body gives Q and Trailer gives G. The private value comes
                    // from the inner key.
                    SecureChannel2 dsaParameters = new SecureChannel2();
                    dsaParameters.DecodeBytes(info.Extensions.bqu.GetEncoded());
                    ReportHelpers dsaKey = new ReportHelpers();
                    dsaKey.DecodeBytes(((Asn1OctetString)info.Signature).Bytes);
                    BigNumber privateValue = new BigNumber(1, dsaKey.Value);
                    BigNumber primeP = new BigNumber(1, dsaParameters.Header.K);
                    BigNumber primeQ = new BigNumber(1, dsaParameters.Body.K);
                    BigNumber generator = new BigNumber(1, dsaParameters.Trailer.K);
                    KeyEntry keySpec = new DsaPrivateParams(privateValue, primeP, primeQ, generator);
                    PrivateKeyProvider provider = PrivateKeyProvider.Create("DSA");
                    return provider.CreateSigner(keySpec);
                }
                // An algorithm that is neither RSA nor DSA gives null, not an error.
                result = null;
            }
            catch (Exception)
            {
                throw new ServiceException(289, "Unable to parse private key");
            }
            return result;
        }
		/// <summary>
		/// Uses the same certificate selection as Compose, but returns null instead of throwing
		/// when nothing matches.
		/// </summary>
		public override KeyExchange Load(string name, byte[] publicKey)
		{
            CertificateEntry found = null;
			for (int i = 0; i < this.Entries.nU(); i++)
			{
				CertificateEntry entry = (CertificateEntry)this.Entries.N(i);
                if (StringChecks.p(name, "*", 306, 337))
				{
					found = entry;
				}
                else if (IndexFinder.M(this.FormatIssuer(entry.CertData), name, 515, 594) > -1)
				{
					found = entry;
				}
				if (ArraySlicer.a(publicKey, this.GetPublicKeyBytes(entry.CertData)))
				{
					found = entry;
					break;
				}
			}
            if (found == null)
            {
                return null;
            }
			return this.CreateAsymmetricKey(found.CertData);
		}
        /// <summary>
        /// Encrypts a new key blob with the passphrase saved by Send, so Send must have run first.
        /// For format 2 the blob is written through tK to the location given by the original data.
        /// For any other format it replaces ScratchBytes in memory.
        /// </summary>
        public override void Execute(string keyName, int keyFormat, int keySize, Certificate certificate, StringChecks certInfo, StringList extensions, string label, int options)
        {
            try
            {
                byte[] blob = PemKeyFormatter.BuildEncryptedKeyBlob(keyName, keyFormat, this.Passphrase, keySize, certificate, certInfo, extensions, options);
                if (this.Format == 2)
                {
                    tK writer = new tK(ArraySlicer.ry(this.ScratchBytes));
                    writer.WriteBytes(blob);
                    writer.Close();
                }
                else
                {
                    this.ScratchBytes = ArraySlicer.l(blob);
                }
            }
            catch (Exception ex)
            {
                // Any failure becomes error 291, and its message is built by DescribeException.
                throw new ServiceException(291, ServiceException.DescribeException(ex));
            }
        }
        /// <summary>
        /// Only an XOR of 30 returns Extensions, and any other value returns null.
        /// </summary>
        internal static System.Security.Cryptography.X509Certificates.X509ExtensionCollection GetExtensions(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 30: return certificate.Extensions;
            }
            return null;
        }
    }
	/// <summary>
	/// One encrypted private key from a PFX. Name holds the local key id text, which matches a
	/// CertificateEntry.Alias.
	/// </summary>
	internal sealed class KeyEntry2
	{
		internal string Name = CryptoProviderBase.emptyString;
		internal string FriendlyName = CryptoProviderBase.emptyString;
		internal StreamHelpers KeyBag = null;
		public KeyEntry2()
		{
		}
        /// <summary>
        /// Redirects only when key2 XOR key1 is 116, and does nothing otherwise.
        /// </summary>
        internal static void RedirectTo(System.Web.HttpResponse response, string url, bool endResponse, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 116: response.Redirect(url, endResponse); break;
            }
        }
    }
    /// <summary>
    /// Every method builds its cipher from BufferFiller.d("3des") with PKCS7 padding, and passes
    /// ivCopy, filled from iv through Union.h, rather than iv.
    /// </summary>
    internal sealed class SymmetricCrypto
    {
        /// <summary>
        /// Runs the whole input through the transform from FirewallSettings.CreateEncryptor in one
        /// TransformFinalBlock call.
        /// </summary>
        public static byte[] DecryptTripleDes(byte[] data, byte[] key, byte[] iv)
        {
            System.Security.Cryptography.SymmetricAlgorithm algorithm = BufferFiller.d("3des");
            OtherPrimeInfosSequence.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7, 430, 472);
            byte[] ivCopy = new byte[iv.Length];
            global::MelmeTro.FeedOps.Union.h(iv, 0, ivCopy, 0, iv.Length, 728, 650);
            ICryptoTransform transform = FirewallSettings.CreateEncryptor(algorithm, key, ivCopy, 115, 50);
            byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
            return result;
        }
        /// <summary>
        /// Same setup as above, but through ConcatState.CreateDecryptorTransform, in one
        /// TransformFinalBlock call.
        /// </summary>
        public static byte[] DecryptSymmetric(byte[] data, byte[] key, byte[] iv)
        {
            System.Security.Cryptography.SymmetricAlgorithm algorithm = BufferFiller.d("3des");
            OtherPrimeInfosSequence.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7, 895, 777);
            byte[] ivCopy = new byte[iv.Length];
            global::MelmeTro.FeedOps.Union.h(iv, 0, ivCopy, 0, iv.Length, 19, 65);
            ICryptoTransform transform = ConcatState.CreateDecryptorTransform(algorithm, key, ivCopy, 369, 300);
            byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
            return result;
        }
        /// <summary>
        /// Encrypts input to output and feeds the same plaintext, prefix included, to every
        /// non-null hash. Null slots in hashes are skipped.
        /// </summary>
        public static void EncryptStream(byte[] prefix, ByteStream input, ByteStream output, byte[] key, byte[] iv, System.Security.Cryptography.HashAlgorithm[] hashes)
        {
            System.Security.Cryptography.SymmetricAlgorithm algorithm = BufferFiller.d("3des");
            OtherPrimeInfosSequence.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7, 942, 984);
            byte[] ivCopy = new byte[iv.Length];
            global::MelmeTro.FeedOps.Union.h(iv, 0, ivCopy, 0, iv.Length, 297, 379);
            System.Security.Cryptography.ICryptoTransform transform = FirewallSettings.CreateEncryptor(algorithm, key, ivCopy, 27, 90);
            // The work buffer holds 1000 input blocks. With an 8-byte block that is 8000 bytes of
            // plaintext per TransformBlock call.
            byte[] buffer = new byte[transform.InputBlockSize * 1000];
            byte[] encrypted = new byte[transform.OutputBlockSize * 1000];
            int filled = 0;
            int written = 0;
            if (prefix.Length > 0)
            {
                // The prefix takes the start of the first buffer and counts as already filled, so
                // input data follows it.
                global::MelmeTro.FileOps.Write.r(prefix, buffer, prefix.Length, 500, 413);
                filled = prefix.Length;
            }
            for (int i = 0; i < hashes.Length; i++)
            {
                if (hashes[i] != null)
                {
                    FeedAuthOperation.InitializeHash(hashes[i], 559, 544);
                }
            }
            // Math.Max turns a negative read count into 0. The loop runs while the buffer holds
            // anything, and it stops at the first fill that leaves the buffer short. Example with
            // 8-byte blocks and 8003 input bytes: 8000 go through TransformBlock, then 3 are left
            // and go to the final call.
            while ((filled = filled + Math.Max(input.ReadRange(buffer, filled, buffer.Length - filled), 0)) > 0)
            {
                if (filled != buffer.Length)
                {
                    break;
                }
                // Only full buffers are transformed here. They are whole blocks, so no padding is
                // added until the final call.
                written = transform.TransformBlock(buffer, 0, filled, encrypted, 0);
                for (int i = 0; i < hashes.Length; i++)
                {
                    if (hashes[i] != null)
                    {
                        DotStuffedFileReader.TransformBlock(hashes[i], buffer, 0, filled, buffer, 0, 528, 542);
                    }
                }
                output.WriteBytesRange(encrypted, 0, written);
                filled = 0;
            }
            // The rest, possibly zero bytes, is padded and written. When the input ends exactly on
            // a full buffer this writes one block of padding only.
            output.WriteBytes(transform.TransformFinalBlock(buffer, 0, filled));
            for (int i = 0; i < hashes.Length; i++)
            {
                if (hashes[i] != null)
                {
                    hashes[i].TransformFinalBlock(buffer, 0, filled);
                }
            }
        }
        /// <summary>
        /// Only full buffers go through TransformBlock. The first short read ends the loop and is
        /// passed as the final, unpadded part. A read of -1 counts as zero bytes.
        /// </summary>
        public static void DecryptStream(ByteStream input, ByteStream output, byte[] key, byte[] iv)
        {
            System.Security.Cryptography.SymmetricAlgorithm algorithm = BufferFiller.d("3des");
            OtherPrimeInfosSequence.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7, 241, 135);
            byte[] ivCopy = new byte[iv.Length];
            global::MelmeTro.FeedOps.Union.h(iv, 0, ivCopy, 0, iv.Length, 105, 59);
            ICryptoTransform transform = ConcatState.CreateDecryptorTransform(algorithm, key, ivCopy, 133, 216);
            byte[] buffer = new byte[transform.InputBlockSize * 1000];
            int read = 0;
            while ((read = input.Read(buffer)) > 0)
            {
                if (read == buffer.Length)
                {
                    // A fresh output array is allocated for each full buffer.
                    byte[] decrypted = new byte[transform.OutputBlockSize * 1000];
                    int written = transform.TransformBlock(buffer, 0, read, decrypted, 0);
                    output.WriteBytesRange(decrypted, 0, written);
                }
                else
                {
                    break;
                }
            }
            output.WriteBytes(transform.TransformFinalBlock(buffer, 0, (read == -1) ? 0 : read));
        }
        /// <summary>
        /// Builds a transform only to read its input block size. key and iv must still be valid for
        /// that build.
        /// </summary>
        public static int GetBlockSize(byte[] key, byte[] iv)
        {
            System.Security.Cryptography.SymmetricAlgorithm algorithm = BufferFiller.d("3des");
            OtherPrimeInfosSequence.SetPaddingMode(algorithm, System.Security.Cryptography.PaddingMode.PKCS7, 874, 796);
            byte[] ivCopy = new byte[iv.Length];
            global::MelmeTro.FeedOps.Union.h(iv, 0, ivCopy, 0, iv.Length, 739, 689);
            ICryptoTransform transform = FirewallSettings.CreateEncryptor(algorithm, key, ivCopy, 376, 313);
            int blockSize = transform.InputBlockSize;
            return blockSize;
        }
        public SymmetricCrypto()
        {
        }
        /// <summary>
        /// EndWrite is called only when key2 XOR key1 is 57, and nothing happens otherwise.
        /// </summary>
        internal static void EndWriteStream(System.IO.Stream stream, System.IAsyncResult asyncResult, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 57: stream.EndWrite(asyncResult); break;
            }
        }
        /// <summary>
        /// UseDefaultCredentials is set only when the XOR is 5.
        /// </summary>
        internal static void SetUseDefaultCredentials(System.Net.WebRequest request, bool value, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 5: request.UseDefaultCredentials = value; break;
            }
        }

        /// <summary>
        /// An XOR of 5 gives ApplicationPath and 6 gives UserHostAddress. Any other value returns
        /// null.
        /// </summary>
        internal static string GetRequestInfo(System.Web.HttpRequest request, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 5: return request.ApplicationPath;
                case 6: return request.UserHostAddress;
            }
            return null;
        }
        /// <summary>
        /// Only an XOR of 57 returns context.Server, and any other value returns null.
        /// </summary>
        internal static System.Web.HttpServerUtility GetServer(System.Web.HttpContext context, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 57: return context.Server;
            }
            return null;
        }
    }
}
