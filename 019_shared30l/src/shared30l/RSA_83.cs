/*
 * Converts keys and certificates between certificate objects, .NET RSA/DSA parameter structs, and
 * DER, PEM and PKCS#12 encodings, and parses RSA private keys. PemKeyFormatter holds static
 * helpers. They cover parsing name strings into ASN.1 name entries, time formatting, and 3DES
 * encryption and decryption of PEM bodies. They also include BuildEncryptedKeyBlob, which
 * generates a key pair, issues a certificate and wraps key and certificates into a
 * password-protected PFX with a SHA-1 HMAC. KeyProviderBase and RsaKeyBase hold key components and
 * turn them into provider key objects. PrivateRsaKeyParser fills the RSA components from DER
 * bytes, then calls InitializeKey, which relies on those components already being set.
 */
using System;
using System.Security;
using System.Security.Cryptography;
namespace shared30l
{
	/// <summary>
	/// Static helpers only; the shared static fields (alias table and matchers) are read here but
	/// never assigned, so they must be set before the methods that use them run.
	/// </summary>
	internal sealed class PemKeyFormatter
	{
		public const int CodeZero = 0;

		public const int CodeOne = 1;

		public const int CodeTwo = 2;

		public const int CodeThree = 3;

		public const int CodeFour = 4;

		public const int CodeFive = 5;

		public const int CodeSix = 6;

		public const int CodeSeven = 7;

		public const int CodeEight = 8;

		public const int CodeNine = 9;

		public const int CodeTen = 10;

		public const int CodeEleven = 11;

		public const int CodeTwelve = 12;

		public const int CodeThirteen = 13;

		public const int CodeMinusOne = -1;

		public const int FlagZero = 0;

		public const int FlagOne = 1;

		public const int FlagTwo = 2;

		public const int FlagMax = 255;

		public const int ModeZero = 0;

		public const int ModeOne = 1;

		public const int ModeTwo = 2;

		public const int ModeThree = 3;

		public const int ModeFour = 4;

		public const int ModeFive = 5;

		public const int ModeSix = 6;

		public const int ModeSeven = 7;

		public const int ModeEight = 8;

		public const int ModeNine = 9;

		public const int ModeTen = 10;

		public static int[] CipherIndexes;

		public static string[] PemHeaders;

		public static string RsaPemLabel;

		public static string DsaPemLabel;

		public static string EcPemLabel;

		public static string PemFooter;

		public static string PemHeaderLine;

		public static string PemEncryptionLabel;

		/// <summary>
		/// Pattern matcher that UnwrapKeyData applies to the text form of key data; group 9 of a
		/// successful match is what gets extracted.
		/// </summary>
		public static Ms ReaderCache;

		public static Ms WriterCache;

		public static Ms LookupCache;

		/// <summary>
		/// Maps a key to an alias string; LookupAlias reads it forward and ReverseLookupAlias scans
		/// it backward, so an alias stored under two keys resolves to whichever key the enumerator
		/// yields first.
		/// </summary>
		protected internal static AttributeMap AliasTable;

		/// <summary>
		/// Returns the alias stored under name, cast to string; what comes back for a name not in
		/// the table depends on NetworkHelper.GetDictionaryValue.
		/// </summary>
		public static string LookupAlias(string name)
		{
			string value = (string)NetworkHelper.GetDictionaryValue(AliasTable, name);
			return value;
		}

		/// <summary>
		/// Parses a comma-separated key=value string into a list holding one single-entry name set
		/// per pair, in input order. Spaces in keys are dropped, '=' switches to value mode, and
		/// double quotes open and close a run where commas are kept as data; the quote characters
		/// are not stored. Example: CN=a, O="x,y" yields CN with "a" and O with "x,y"; the space
		/// after the comma is skipped because key mode is active again.
		/// </summary>
		public static NestedNameList ParseAttributes(string text)
		{
			NestedNameList result = new NestedNameList();
			OutputBuffer key = new OutputBuffer();
			OutputBuffer value = new OutputBuffer();
			// readingKey selects key or value mode, inQuotes is only consulted in value mode, and
			// complete marks that the current pair must be emitted.
			bool readingKey = true;
			bool inQuotes = false;
			bool complete = false;
			for (int index = 0; index < StringChecks.e(text, 875, 776); index++)
			{
				char current = Asn1Object.GetCharAt(text, index, 372, 376);
				bool check = !readingKey;
				if (!check)
				{
					check = !(current == '=');
					if (!check)
					{
						readingKey = false;
					}
					else
					{
						check = current == ' ';
						if (!check)
						{
							key.nq(current);
						}
					}
				}
				else
				{
					check = !inQuotes;
					if (!check)
					{
						check = !(current == '"');
						if (!check)
						{
							inQuotes = false;
						}
						else
						{
							value.nq(current);
						}
					}
					else
					{
						check = !(current == '"');
						if (!check)
						{
							inQuotes = true;
						}
						else
						{
							check = !(current == ',');
							if (!check)
							{
								readingKey = true;
								complete = true;
							}
							else
							{
								value.nq(current);
							}
						}
					}
					// Reaching the last character in value mode also emits the pair, so input
					// without a trailing comma still yields its final entry; a trailing key that
					// never reaches '=' is not emitted.
					check = !(index == StringChecks.e(text, 51, 80) - 1);
					if (!check)
					{
						complete = true;
					}
					check = !complete;
					if (!check)
					{
						SecBufferSequence entry = new SecBufferSequence();
						// The key text is mapped back to an identifier through the alias table,
						// falling back to the key itself, and the string tag is then chosen from
						// that identifier.
						string oid = ReverseLookupAlias(key.h());
						((Asn1ObjectIdentifier)entry.Timestamp).Oid = oid;
						entry.Nested.Tag = GetStringTag(oid);
						entry.Nested.Content = ArraySlicer.rs(value.h());
						NameEntryList names = new NameEntryList();
						names.Add(entry);
						result.Add(names);
						// Fresh buffers start the next pair so nothing from the emitted pair
						// carries over.
						complete = false;
						key = new OutputBuffer();
						value = new OutputBuffer();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Linear scan of the alias table that returns the first key whose alias matches value
		/// according to StringChecks.p; when nothing matches, value itself is returned, so an
		/// identifier passed in directly falls through unchanged.
		/// </summary>
		private static string ReverseLookupAlias(string value)
		{
			System.Collections.IEnumerator keys = NetworkHelper.GetKeyEnumerator(AliasTable);
			while (keys.MoveNext())
			{
				string key = (string)keys.Current;
				string alias = (string)NetworkHelper.GetDictionaryValue(AliasTable, key);
				bool check = !StringChecks.p(value, alias, 0, 99);
				if (!check)
				{
					return key;
				}
			}
			return value;
		}

		/// <summary>
		/// Email address, domain component, RFC 822 mailbox and the content-type identifier get tag
		/// 22 (IA5String); every other identifier gets tag 19 (PrintableString).
		/// </summary>
		private static int GetStringTag(string oid)
		{
			bool check = !StringChecks.p(oid, ObjectIdentifiers.EmailAddress, 765, 670) && !StringChecks.p(oid, ObjectIdentifiers.DomainComponent, 64, 35) && !StringChecks.p(oid, ObjectIdentifiers.Rfc822Mailbox, 848, 819) && !StringChecks.p(oid, ObjectIdentifiers.ContentTypeAttributeOid, 238, 141);
			int tag;
			if (!check)
			{
				tag = 22;
			}
			else
			{
				tag = 19;
			}
			return tag;
		}

		/// <summary>
		/// Both forms are built before choosing: two-digit year for the short one, four-digit for
		/// the long one, each ending in Z. Example: 2030-05-01 12:00:00 gives 300501120000Z short
		/// and 20300501120000Z long.
		/// </summary>
		public static string FormatUtcTime(System.DateTime value)
		{
			string shortForm = CryptoParameters.ConcatStrings(value.ToString("yyMMddHHmmss", EventBridge.GetInvariantDateFormat(1017, 982)), "Z", 633, 614);
			string longForm = CryptoParameters.ConcatStrings(value.ToString("yyyyMMddHHmmss", EventBridge.GetInvariantDateFormat(752, 735)), "Z", 447, 416);
			string result;
			// The value from Rc2Parameters.GetDateComponent decides: 2050 or more selects the
			// four-digit form, anything lower the two-digit form.
			if (Rc2Parameters.GetDateComponent(ref value, 430, 468) >= 2050)
			{
				result = longForm;
			}
			else
			{
				result = shortForm;
			}
			return result;
		}

		/// <summary>
		/// Returns a boxed RSAParameters, or null when the certificate has neither a private nor a
		/// public key; callers cast the result. Public fields are filled first, then the modulus is
		/// overwritten from the private key when stored data exists, so the private key's modulus
		/// wins. CRT fields stay null unless the private key also implements ISegmentSource.
		/// </summary>
		public static object ToRsaParameters(Certificate certificate)
		{
			IChunkSource privateKey = (IChunkSource)certificate.GetPrivateKey();
			IPayloadSource publicKey = (IPayloadSource)certificate.GetPublicKey();
			bool check = privateKey != null || publicKey != null;
			object result;
			if (!check)
			{
				result = null;
			}
			else
			{
				System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);
				// Public modulus and exponent are copied only when StringChecks.e reports the
				// encoded store as non-empty.
				check = StringChecks.e(certificate.GetEncodedStore(), 745, 650) <= 0;
				if (!check)
				{
					parameters.Modulus = ToBytes(publicKey.GetHeader());
					parameters.Exponent = ToBytes(publicKey.GetPayload());
				}
				check = !certificate.HasStoredData();
				if (!check)
				{
					parameters.Modulus = ToBytes(privateKey.GetHeader());
					parameters.D = ToBytes(privateKey.GetChunk());
					check = !(privateKey is ISegmentSource);
					if (!check)
					{
						ISegmentSource segments = (ISegmentSource)privateKey;
						parameters.Exponent = ToBytes(segments.GetHead());
						parameters.P = ToBytes(segments.GetBody());
						parameters.Q = ToBytes(segments.GetTail());
						parameters.DP = ToBytes(segments.GetMeta());
						parameters.DQ = ToBytes(segments.GetIndex());
						parameters.InverseQ = ToBytes(segments.GetSpan());
					}
				}
				result = parameters;
			}
			return result;
		}

		/// <summary>
		/// Same pattern for DSA: Y comes from the public key and X from the private key. The P, G,
		/// Q domain block is taken from whichever source was read last, so the private key's block
		/// takes precedence.
		/// </summary>
		public static object ToDsaParameters(Certificate certificate)
		{
			IReadableSource privateKey = (IReadableSource)certificate.GetPrivateKey();
			IAsyncSource publicKey = (IAsyncSource)certificate.GetPublicKey();
			bool check = privateKey != null || publicKey != null;
			object result;
			if (!check)
			{
				result = null;
			}
			else
			{
				System.Security.Cryptography.DSAParameters parameters = default(System.Security.Cryptography.DSAParameters);
				IBlockSet blocks = null;
				check = StringChecks.e(certificate.GetEncodedStore(), 493, 398) <= 0;
				if (!check)
				{
					parameters.Y = ToBytes(publicKey.GetReader());
					blocks = publicKey.GetBlocks();
				}
				check = !certificate.HasStoredData();
				if (!check)
				{
					parameters.X = ToBytes(privateKey.GetSource());
					blocks = privateKey.GetBlocks();
				}
				check = blocks == null;
				if (!check)
				{
					parameters.P = ToBytes(blocks.GetFirstBlock());
					parameters.G = ToBytes(blocks.GetLastBlock());
					parameters.Q = ToBytes(blocks.GetMiddleBlock());
				}
				result = parameters;
			}
			return result;
		}

		/// <summary>
		/// A null number gives a null array, which leaves the matching parameter field unset rather
		/// than empty.
		/// </summary>
		private static byte[] ToBytes(BigNumber number)
		{
			byte[] result;
			bool check = !(number == null);
			if (!check)
			{
				result = null;
			}
			else
			{
				result = number.I();
			}
			return result;
		}

		/// <summary>
		/// Null or empty data gives an empty string without hashing. Any failure while creating the
		/// hash or hashing is swallowed, and CryptoProviderBase.emptyBytes is formatted instead, so
		/// an unknown algorithm name does not throw.
		/// </summary>
		public static string ComputeFingerprint(string algorithm, byte[] data)
		{
			bool check = data != null && data.Length != 0;
			string result;
			if (!check)
			{
				result = "";
			}
			else
			{
				byte[] hash = CryptoProviderBase.emptyBytes;
				try
				{
					System.Security.Cryptography.HashAlgorithm hasher = HashAlgorithmEncoder.CreateHashAlgorithm(algorithm, 208, 140);
					hash = DotStuffedFileReader.ComputeHash(hasher, data, 636, 626);
				}
				catch (System.Exception)
				{
				}
				result = ArraySlicer.ry(ArraySlicer.r(8, hash, 0, hash.Length));
			}
			return result;
		}

		/// <summary>
		/// Runs ReaderCache over the text form of the data. Without a match, the input array is
		/// returned as is; otherwise group 9 is converted back to bytes and passed through
		/// EnsureLeadingZero.
		/// </summary>
		protected internal static byte[] UnwrapKeyData(byte[] data)
		{
			MatchCursor match = ReaderCache.U(ArraySlicer.rN(data));
			byte[] result;
			bool check = match.IsMatching();
			if (!check)
			{
				result = data;
			}
			else
			{
				result = EnsureLeadingZero(ArraySlicer.rC(match.GetGroupValue(9)));
			}
			return result;
		}

		/// <summary>
		/// Returns data unchanged when ArraySlicer.rr accepts it, otherwise the result of
		/// ArraySlicer.l(1, data).
		/// </summary>
		public static byte[] EnsureLeadingZero(byte[] data)
		{
			byte[] result;
			bool check = ArraySlicer.rr(data);
			if (!check)
			{
				data = ArraySlicer.l(1, data);
			}
			result = data;
			return result;
		}

		/// <summary>
		/// Decrypts a PEM body. A null algorithm or "none" returns data untouched; only
		/// DES-EDE3-CBC and 3des-cbc are accepted, and anything else throws ServiceException 271.
		/// Padding is disabled, so any padding bytes stay in the returned array and the input must
		/// be a whole number of 8-byte blocks.
		/// </summary>
		public static byte[] DecryptBlock(byte[] data, string password, string algorithm, byte[] iv, bool deriveIv)
		{
			bool check = algorithm == null || AttributeNameMatcher.rr(algorithm, "none");
			if (!check)
			{
				System.Security.Cryptography.SymmetricAlgorithm cipher = null;
				byte[] key = null;
				byte[] derivedIv = null;
				check = !StringChecks.p(algorithm, "DES-EDE3-CBC", 159, 252) && !StringChecks.p(algorithm, "3des-cbc", 546, 577);
				if (!check)
				{
					// Three-key 3DES needs 24 key bytes; the derived key is written into this
					// array.
					key = new byte[24];
					check = !deriveIv;
					if (!check)
					{
						// With deriveIv set, this separate 8-byte array is handed to the decryptor
						// in place of iv.
						derivedIv = new byte[8];
					}
					try
					{
						cipher = shared30l.BufferFiller.d("3des");
					}
					catch (System.Exception ex)
					{
						throw new ServiceException(271, ServiceException.DescribeException(ex));
					}
					shared30l.BufferFiller.h(cipher, System.Security.Cryptography.CipherMode.CBC);
				}
				else
				{
					string message = RandomSource.JoinParts("Cannot open certificate store: unknown algorithm identifer \"", algorithm, "\".", 419, 470);
					throw new ServiceException(271, message);
				}
				shared30l.BufferFiller.K(cipher, System.Security.Cryptography.PaddingMode.None);
				try
				{
					KeyDeriver deriver = new KeyDeriver();
					deriver.SetPassword(password);
					// The IV also salts the key derivation, so decrypting needs the same IV that
					// was used when encrypting.
					deriver.SetSalt(iv);
					deriver.DeriveKeyCore(0, key, null, deriveIv);
					System.Security.Cryptography.ICryptoTransform transform = ConcatState.CreateDecryptorTransform(cipher, key, deriveIv ? derivedIv : iv, 401, 460);
					data = transform.TransformFinalBlock(data, 0, data.Length);
				}
				catch (System.Exception ex)
				{
					// Any derivation or transform failure is rethrown as ServiceException 271,
					// with the inner exception described in the message.
					string message = RandomSource.JoinParts("Cannot open certificate store: could not decrypt data (", ServiceException.DescribeException(ex), ").", 270, 379);
					throw new ServiceException(271, message);
				}
			}
			return data;
		}

		/// <summary>
		/// Fixed 3DES-CBC counterpart of DecryptBlock, with the same key derivation and iv as salt
		/// but PKCS7 padding added. Output length is therefore the input length rounded up to the
		/// next multiple of 8: 16 bytes in give 24 out.
		/// </summary>
		public static byte[] EncryptBlock(byte[] data, string password, byte[] iv)
		{
			System.Security.Cryptography.SymmetricAlgorithm cipher = null;
			byte[] key = new byte[24];
			try
			{
				cipher = shared30l.BufferFiller.d("3des");
			}
			catch (System.Exception ex)
			{
				throw new ServiceException(271, ServiceException.DescribeException(ex));
			}
			shared30l.BufferFiller.h(cipher, System.Security.Cryptography.CipherMode.CBC);
			shared30l.BufferFiller.K(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
			try
			{
				KeyDeriver deriver = new KeyDeriver();
				deriver.SetPassword(password);
				deriver.SetSalt(iv);
				deriver.DeriveKeyCore(0, key, null, false);
				System.Security.Cryptography.ICryptoTransform transform = FirewallSettings.CreateEncryptor(cipher, key, iv, 671, 734);
				data = transform.TransformFinalBlock(data, 0, data.Length);
			}
			catch (System.Exception ex)
			{
				string message = RandomSource.JoinParts("Could not encrypt data (", ServiceException.DescribeException(ex), ").", 770, 887);
				throw new ServiceException(271, message);
			}
			byte[] result = data;
			return result;
		}

		/// <summary>
		/// A fresh 8-byte IV both salts the key and seeds CBC, and its text form goes into the
		/// DEK-Info header so a reader can take it back from the block.
		/// </summary>
		public static byte[] EncryptPemBlock(byte[] data, string label, string password)
		{
			byte[] iv = shared30l.BufferFiller.j(8);
			byte[] encrypted = PemKeyFormatter.EncryptBlock(data, password, iv);
			string headers = RandomSource.JoinParts("Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC,", ArraySlicer.rN(ArraySlicer.N(8, iv, true)), "\r\n\r\n", 815, 858);
			// ArraySlicer.r assembles label, headers and encrypted bytes into the finished block.
			byte[] result = ArraySlicer.r(encrypted, label, 5, 64, headers);
			return result;
		}

		/// <summary>
		/// Builds a PKCS#8-style key info around a PKCS#1 RSA private key: version 0, the
		/// rsaEncryption identifier, and the DER-encoded key as octet-string payload. Every integer
		/// goes through PadPositive, so all eight RSAParameters fields must be present and
		/// non-empty.
		/// </summary>
		public static CertInfoSequence ToRsaKeyInfo(System.Security.Cryptography.RSAParameters parameters)
		{
			RsaPrivateKeySequence privateKey = new RsaPrivateKeySequence();
			((Asn1Int)privateKey.Version).IntValue = 0;
			privateKey.Modulus.Value = PadPositive(parameters.Modulus);
			privateKey.PublicExponent.Value = PadPositive(parameters.Exponent);
			privateKey.PrivateExponent.Value = PadPositive(parameters.D);
			privateKey.Prime1.Value = PadPositive(parameters.P);
			privateKey.Prime2.Value = PadPositive(parameters.Q);
			privateKey.Exponent1.Value = PadPositive(parameters.DP);
			privateKey.Exponent2.Value = PadPositive(parameters.DQ);
			privateKey.Coefficient.Value = PadPositive(parameters.InverseQ);
			// OtherPrimes is disabled, so only two-prime keys are encoded.
			privateKey.OtherPrimes.Enabled = false;
			CertInfoSequence keyInfo = new CertInfoSequence();
			((Asn1Int)keyInfo.Version).IntValue = 0;
			keyInfo.Extensions.Header.Oid = ObjectIdentifiers.RsaEncryption;
			((Asn1OctetString)keyInfo.Signature).Bytes = privateKey.GetEncoded();
			keyInfo.Policy.Enabled = true;
			CertInfoSequence result = keyInfo;
			return result;
		}

		/// <summary>
		/// DSA variant: the P, Q, G domain goes into the algorithm parameters and only X is encoded
		/// as payload; Y is not stored.
		/// </summary>
		private static CertInfoSequence ToDsaKeyInfo(System.Security.Cryptography.DSAParameters parameters)
		{
			SecureChannel2 domain = new SecureChannel2();
			domain.Trailer.Value = PadPositive(parameters.G);
			domain.Header.Value = PadPositive(parameters.P);
			domain.Body.Value = PadPositive(parameters.Q);
			ReportHelpers privateValue = new ReportHelpers();
			privateValue.Value = PadPositive(parameters.X);
			CertInfoSequence keyInfo = new CertInfoSequence();
			((Asn1Int)keyInfo.Version).IntValue = 0;
			keyInfo.Extensions.Header.Oid = ObjectIdentifiers.DsaKey;
			keyInfo.Extensions.Body = domain;
			((Asn1OctetString)keyInfo.Signature).Bytes = privateValue.GetEncoded();
			keyInfo.Policy.Enabled = true;
			CertInfoSequence result = keyInfo;
			return result;
		}

		/// <summary>
		/// Generates a new RSA or DSA key pair of keySize bits, issues an X.509 certificate for
		/// subject, and returns a DER PFX. The key sits in a 3DES-shrouded key bag and the
		/// certificate plus the issuer's chain sit in an RC2-40 encrypted bag, all under one
		/// password with a SHA-1 HMAC over the contents. With a null issuer, the certificate is
		/// self-signed and names the subject as its issuer.
		/// </summary>
		public static byte[] BuildEncryptedKeyBlob(string subject, int serialNumber, string password, int validityDays, Certificate issuer, StringChecks keySpec, StringList extensions, int keySize)
		{
			string keyAlgorithm = ObjectIdentifiers.RsaEncryption;
			// DSA is chosen when the issuer's thumbprint, or failing that keySpec.C(), matches
			// Certificate.ClientAuthOid per StringChecks.p; otherwise the key stays RSA.
			bool check = issuer == null || !StringChecks.p(issuer.GetThumbprint(), Certificate.ClientAuthOid, 1020, 927);
			if (!check)
			{
				keyAlgorithm = ObjectIdentifiers.DsaKey;
			}
			else
			{
				check = keySpec == null || !StringChecks.p(keySpec.C(), Certificate.ClientAuthOid, 868, 775);
				if (!check)
				{
					keyAlgorithm = ObjectIdentifiers.DsaKey;
				}
			}
			System.Security.Cryptography.AsymmetricAlgorithm keyPair = null;
			CertInfoSequence privateKeyInfo = null;
			check = !StringChecks.p(keyAlgorithm, ObjectIdentifiers.RsaEncryption, 261, 358);
			if (!check)
			{
				keyPair = new Pkcs1Rsa();
				NamespaceDeclaration2.SetKeySize(keyPair, keySize, 432, 392);
				// The private export (true) feeds the PKCS#8 key info; public fields are exported
				// again later for the certificate body.
				System.Security.Cryptography.RSAParameters rsaParameters = MelmeTro.FileOps.Delete.ExportRsaParameters((Pkcs1Rsa)keyPair, true, 31, 48);
				privateKeyInfo = ToRsaKeyInfo(rsaParameters);
			}
			else
			{
				check = !StringChecks.p(keyAlgorithm, ObjectIdentifiers.DsaKey, 47, 76);
				if (!check)
				{
					keyPair = new DsaImplementation();
					NamespaceDeclaration2.SetKeySize(keyPair, keySize, 948, 908);
					System.Security.Cryptography.DSAParameters dsaParameters = ((DsaImplementation)keyPair).ExportParameters(true);
					privateKeyInfo = ToDsaKeyInfo(dsaParameters);
				}
			}
			PublicKeyInfoSequence pbeParameters = new PublicKeyInfoSequence();
			byte[] salt = shared30l.BufferFiller.j(8);
			shared30l.BufferFiller.abs(salt);
			pbeParameters.Algorithm.Bytes = salt;
			// This parameter object is shared: the key bag is shrouded with it now, and the
			// certificate bag's encryption reuses it later with the same 2000 iterations.
			pbeParameters.PublicKey.IntValue = 2000;
			StreamHelpers shroudedKey = new StreamHelpers();
			((ConfigurationSection2)((KeyedDigestContent)shroudedKey).Content2).Header.Oid = ObjectIdentifiers.PbeSha1TripleDes3Key;
			((KeyedDigestContent)shroudedKey).Content2.Body = pbeParameters;
			shroudedKey.Digest.Bytes = PemKeyFormatter.ApplyPbeCipher(privateKeyInfo.GetEncoded(), ObjectIdentifiers.PbeSha1TripleDes3Key, pbeParameters.Algorithm.Bytes, pbeParameters.PublicKey.IntValue, password);
			// The same localKeyId attribute object is attached to the key bag and to the leaf
			// certificate bag, pairing them inside the PFX.
			PfxAttributeList localKeyIdAttribute = new PfxAttributeList();
			((Asn1ObjectIdentifier)localKeyIdAttribute.Header).Oid = ObjectIdentifiers.LocalKeyId;
			Asn1OctetString localKeyId = new Asn1OctetString();
			localKeyId.Bytes = ArraySlicer.rf(16777216);
			localKeyIdAttribute.Payload.m(localKeyId);
			PfxAttributeList friendlyNameAttribute = new PfxAttributeList();
			((Asn1ObjectIdentifier)friendlyNameAttribute.Header).Oid = ObjectIdentifiers.FriendlyName;
			// The friendly name is 18 values from AttributeCollection.Y drawn with one Random
			// instance, stored as a BMPString (tag 30) in UTF-16BE.
			string friendlyName = CryptoProviderBase.emptyString;
			System.Random random = new System.Random();
			int index;
			for (index = 0; index < 18; index++)
			{
				friendlyName = ODataQueryWriter.ConcatValues(friendlyName, AttributeCollection.Y(random, 0, 9, 776, 801), 191, 167);
			}
			Asn1Object friendlyNameValue = new Asn1Object();
			friendlyNameValue.SetTag(30);
			friendlyNameValue.Content = ArraySlicer.rl(friendlyName, "UTF-16BE");
			friendlyNameAttribute.Payload.m(friendlyNameValue);
			SafeBag keyBag = new SafeBag();
			((Asn1ObjectIdentifier)keyBag.ObjectId).Oid = ObjectIdentifiers.PkcsShroudedKeyBag;
			keyBag.Value.m = shroudedKey;
			keyBag.Attributes.m(localKeyIdAttribute);
			keyBag.Attributes.m(friendlyNameAttribute);
			SafeContents keyContents = new SafeContents();
			Asn1Object.AddOrIndexOf(keyContents.Entries, keyBag, 784, 796);
			ArrayListTrimmer keyContentsData = new ArrayListTrimmer();
			keyContentsData.Bytes = keyContents.GetEncoded();
			ContentChoice keyContentInfo = new ContentChoice();
			((Asn1ObjectIdentifier)keyContentInfo.VersionField).Oid = ObjectIdentifiers.PkcsData;
			keyContentInfo.OptionalContent.m = keyContentsData;
			// Integer 2 marks an X.509 version 3 certificate.
			Asn1Int version = new Asn1Int();
			version.IntValue = 2;
			SignedAttributes certificate = new SignedAttributes();
			certificate.Tbs.m.m = version;
			// The serial number is converted with ArraySlicer.rf and re-encoded through a positive
			// BigNumber.
			certificate.Tbs.brj.Value = new BigNumber(1, ArraySlicer.rf(serialNumber)).I();
			check = !(issuer == null);
			if (!check)
			{
				// Issuer name is the subject itself when self-signed, otherwise the text from
				// issuer.GetKeyPassword, parsed the same way.
				certificate.Tbs.brl.m = PemKeyFormatter.ParseAttributes(subject);
			}
			else
			{
				certificate.Tbs.brl.m = PemKeyFormatter.ParseAttributes(issuer.GetKeyPassword());
			}
			// Validity starts at the current UTC time and ends validityDays later, both formatted
			// through FormatUtcTime.
			certificate.Tbs.brm.m.TimeText = PemKeyFormatter.FormatUtcTime(ItemResultCallback.CurrentUtcTime(796, 781));
			Asn1Time notAfter = certificate.Tbs.brm.r;
			System.DateTime now = ItemResultCallback.CurrentUtcTime(389, 404);
			notAfter.TimeText = PemKeyFormatter.FormatUtcTime(AesCipher2.AddDaysToDate(ref now, validityDays, 40, PemKeyFormatter.CodeEleven));
			certificate.Tbs.r.m = PemKeyFormatter.ParseAttributes(subject);
			byte[] encoded = null;
			check = !StringChecks.p(keyAlgorithm, ObjectIdentifiers.RsaEncryption, 272, 371);
			if (!check)
			{
				System.Security.Cryptography.RSAParameters rsaParameters = MelmeTro.FileOps.Delete.ExportRsaParameters((Pkcs1Rsa)keyPair, false, 6, 41);
				ValidityPeriod rsaPublicKey = new ValidityPeriod();
				rsaPublicKey.NotAfter.Value = PadPositive(rsaParameters.Exponent);
				rsaPublicKey.NotBefore.Value = PadPositive(rsaParameters.Modulus);
				encoded = rsaPublicKey.GetEncoded();
				// BIT STRING content starts with an unused-bits byte; index 0 of the new array
				// stays zero and the encoded key is copied after it.
				byte[] publicKeyBits = new byte[encoded.Length + 1];
				BufferCopier.c(encoded, 0, publicKeyBits, 1, encoded.Length);
				certificate.Tbs.K.brg.Header.Oid = ObjectIdentifiers.RsaEncryption;
				certificate.Tbs.K.brh.K = publicKeyBits;
				// The signature algorithm inside the to-be-signed part is set here; the outer
				// signature identifier is set again when signing.
				certificate.Tbs.brk.Header.Oid = ObjectIdentifiers.Sha1WithRsa;
			}
			else
			{
				check = !StringChecks.p(keyAlgorithm, ObjectIdentifiers.DsaKey, 850, 817);
				if (!check)
				{
					System.Security.Cryptography.DSAParameters dsaParameters = ((DsaImplementation)keyPair).ExportParameters(false);
					SecureChannel2 dsaDomain = new SecureChannel2();
					dsaDomain.Trailer.Value = PadPositive(dsaParameters.G);
					dsaDomain.Header.Value = PadPositive(dsaParameters.P);
					dsaDomain.Body.Value = PadPositive(dsaParameters.Q);
					Asn1BigInteger dsaPublicKey = new Asn1BigInteger();
					dsaPublicKey.Value = PadPositive(dsaParameters.Y);
					encoded = dsaPublicKey.GetEncoded();
					byte[] publicKeyBits = new byte[encoded.Length + 1];
					BufferCopier.c(encoded, 0, publicKeyBits, 1, encoded.Length);
					certificate.Tbs.K.brg.Header.Oid = ObjectIdentifiers.DsaKey;
					certificate.Tbs.K.brh.K = publicKeyBits;
					certificate.Tbs.K.brg.Body = dsaDomain;
					// For DSA, only Y goes into the bit string, while the P, Q, G domain goes into
					// the algorithm parameters.
					certificate.Tbs.brk.Header.Oid = ObjectIdentifiers.DsaSignatureWithSha1;
				}
			}
			// The extensions block is enabled only when at least one extension is supplied; each
			// Attribute contributes its identifier from W() and value bytes from O().
			check = extensions.nU() <= 0;
			if (!check)
			{
				certificate.Tbs.M.Enabled = true;
				ExtensionCollectionEncoder extensionList = new ExtensionCollectionEncoder();
				for (index = 0; index < extensions.nU(); index++)
				{
					Attribute extension = (Attribute)extensions.N(index);
					string extensionOid = extension.W();
					HashAlgorithmEncoder extensionEntry = new HashAlgorithmEncoder();
					extensionEntry.Header.Oid = extensionOid;
					extensionEntry.Trailer.Bytes = extension.O();
					extensionEntry.Flag.Enabled = false;
					extensionList.AddItem(extensionEntry);
				}
				certificate.Tbs.M.Content = extensionList.GetEncoded();
			}
			// With an issuer, GetKeyUsage 1 selects RSA and 2 selects DSA, and the issuer's key is
			// rebuilt via ToRsaParameters or ToDsaParameters. Without one, the freshly generated
			// key signs its own certificate. Either way the DER encoding of the to-be-signed part
			// is signed with SHA-1.
			check = issuer == null;
			if (!check)
			{
				check = !(issuer.GetKeyUsage() == 1);
				if (!check)
				{
					certificate.Signature.Header.Oid = ObjectIdentifiers.Sha1WithRsa;
					System.Security.Cryptography.RSAParameters issuerRsaParameters = (System.Security.Cryptography.RSAParameters)PemKeyFormatter.ToRsaParameters(issuer);
					Pkcs1Rsa issuerRsa = new Pkcs1Rsa();
					MelmeTro.FileOps.MakeDir.K(issuerRsa, issuerRsaParameters, 656, 749);
					encoded = issuerRsa.SignHash(certificate.Tbs.GetEncoded(), new Sha1Hasher());
				}
				else
				{
					check = !(issuer.GetKeyUsage() == 2);
					if (!check)
					{
						certificate.Signature.Header.Oid = ObjectIdentifiers.DsaSignatureWithSha1;
						System.Security.Cryptography.DSAParameters issuerDsaParameters = (System.Security.Cryptography.DSAParameters)PemKeyFormatter.ToDsaParameters(issuer);
						DsaImplementation issuerDsa = new DsaImplementation();
						issuerDsa.ImportParameters(issuerDsaParameters);
						byte[] signature = issuerDsa.f(certificate.Tbs.GetEncoded());
						EnvironmentInfo dsaSignature = new EnvironmentInfo();
						// The DSA signature is split as 40 bytes: bytes 0–19 become r and 20–39
						// become s, each padded positive and encoded as a two-integer sequence.
						dsaSignature.Header.Value = PadPositive(ArraySlicer.m(signature, 0, 20));
						dsaSignature.Body.Value = PadPositive(ArraySlicer.m(signature, 20, 20));
						encoded = dsaSignature.GetEncoded();
					}
				}
			}
			else
			{
				check = !StringChecks.p(keyAlgorithm, ObjectIdentifiers.RsaEncryption, 447, 476);
				if (!check)
				{
					certificate.Signature.Header.Oid = ObjectIdentifiers.Sha1WithRsa;
					encoded = ((Pkcs1Rsa)keyPair).SignHash(certificate.Tbs.GetEncoded(), new Sha1Hasher());
				}
				else
				{
					check = !StringChecks.p(keyAlgorithm, ObjectIdentifiers.DsaKey, 164, 199);
					if (!check)
					{
						certificate.Signature.Header.Oid = ObjectIdentifiers.DsaSignatureWithSha1;
						byte[] signature = ((DsaImplementation)keyPair).f(certificate.Tbs.GetEncoded());
						EnvironmentInfo dsaSignature = new EnvironmentInfo();
						dsaSignature.Header.Value = PadPositive(ArraySlicer.m(signature, 0, 20));
						dsaSignature.Body.Value = PadPositive(ArraySlicer.m(signature, 20, 20));
						encoded = dsaSignature.GetEncoded();
					}
				}
			}
			// Signature bytes are wrapped as a BIT STRING the same way as the public key, with a
			// zero unused-bits byte at index 0.
			byte[] signatureBits = new byte[encoded.Length + 1];
			BufferCopier.c(encoded, 0, signatureBits, 1, encoded.Length);
			certificate.Extras.K = signatureBits;
			CryptoParameters certificateData = new CryptoParameters();
			((Asn1OctetString)certificateData).Bytes = certificate.GetEncoded();
			SafeContents certContents = new SafeContents();
			PemKeyFormatter.AddCertBag(certContents, localKeyIdAttribute, certificateData);
			// Issuer chain certificates follow the leaf in the same bag set, without a localKeyId.
			check = issuer == null;
			if (!check)
			{
				Certificate[] chain = issuer.GetChain();
				for (index = 0; index < chain.Length; index++)
				{
					CryptoParameters chainData = new CryptoParameters();
					((Asn1OctetString)chainData).Bytes = chain[index].GetEncodedInfo();
					PemKeyFormatter.AddCertBag(certContents, null, chainData);
				}
			}
			// The salt array is passed through BufferFiller.abs again and reassigned before the
			// certificate contents are encrypted with PBE SHA-1 RC2-40.
			shared30l.BufferFiller.abs(salt);
			pbeParameters.Algorithm.Bytes = salt;
			ArrayListSequence encryptedData = new ArrayListSequence();
			((Asn1Int)encryptedData.Version).IntValue = 0;
			((Asn1ObjectIdentifier)encryptedData.Identifier.m).Oid = ObjectIdentifiers.PkcsData;
			((ConfigurationSection2)encryptedData.Identifier.bqz).Header.Oid = ObjectIdentifiers.PbeSha1Rc2_40;
			encryptedData.Identifier.bqz.Body = pbeParameters;
			encryptedData.Identifier.bra.Bytes = PemKeyFormatter.ApplyPbeCipher(certContents.GetEncoded(), ObjectIdentifiers.PbeSha1Rc2_40, pbeParameters.Algorithm.Bytes, pbeParameters.PublicKey.IntValue, password);
			ContentChoice encryptedContentInfo = new ContentChoice();
			((Asn1ObjectIdentifier)encryptedContentInfo.VersionField).Oid = ObjectIdentifiers.EncryptedData;
			encryptedContentInfo.OptionalContent.m = encryptedData;
			// Plaintext key contents come first, then the encrypted certificate contents; the MAC
			// and the outer data are both computed from this same encoding.
			ContentInfoList authenticatedSafe = new ContentInfoList();
			Asn1Object.AddOrIndexOf(authenticatedSafe.Entries, keyContentInfo, PemKeyFormatter.CodeThirteen, 1);
			Asn1Object.AddOrIndexOf(authenticatedSafe.Entries, encryptedContentInfo, 687, 675);
			EncryptedData macData = new EncryptedData();
			macData.Header.K.Header.Oid = ObjectIdentifiers.Sha1Digest;
			macData.Header.K.Body.SetEnabled(false);
			// The MAC uses its own 20-byte salt, separate from the PBE salt.
			salt = new byte[20];
			shared30l.BufferFiller.abs(salt);
			macData.Data.Bytes = salt;
			macData.Header.bsg.Bytes = PemKeyFormatter.ComputeMac(authenticatedSafe.GetEncoded(), salt, password);
			macData.Attributes.SetEnabled(false);
			// Version 3 PFX wraps the authenticated safe as plain data and attaches the MAC data.
			AuthenticatedSafe pfx = new AuthenticatedSafe();
			((Asn1Int)pfx.Version).IntValue = 3;
			((Asn1ObjectIdentifier)pfx.Content3.VersionField).Oid = ObjectIdentifiers.PkcsData;
			pfx.Content3.OptionalContent.m = new Asn1OctetString(authenticatedSafe.GetEncoded());
			pfx.Extensions = macData;
			encoded = pfx.GetEncoded();
			return encoded;
		}

		/// <summary>
		/// Key length in bits follows the PBE identifier. RC4-128, two-key 3DES and RC2-128 use
		/// 128, three-key 3DES uses 192, and RC4-40 and RC2-40 use 40; an unknown identifier keeps
		/// 40. Example: three-key 3DES gives keyBits/8 = 24 key bytes plus a separately derived
		/// 8-byte IV.
		/// </summary>
		private static byte[] ApplyPbeCipher(byte[] data, string algorithm, byte[] salt, int iterations, string password)
		{
			int keyBits = 40;
			bool check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1Rc4_128, 578, 545);
			if (!check)
			{
				keyBits = 128;
			}
			else
			{
				check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1Rc4_40, 101, 6);
				if (!check)
				{
					keyBits = 40;
				}
				else
				{
					check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1TripleDes3Key, 821, 854);
					if (!check)
					{
						keyBits = 192;
					}
					else
					{
						check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1TripleDes2Key, 107, 8);
						if (!check)
						{
							keyBits = 128;
						}
						else
						{
							check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1Rc2_128, 81, 50);
							if (!check)
							{
								keyBits = 128;
							}
							else
							{
								check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1Rc2_40, 700, 735);
								if (!check)
								{
									keyBits = 40;
								}
							}
						}
					}
				}
			}
			// Key and IV come from one deriver configured with salt, SHA1 and password, and both
			// calls take the iteration count.
			Yc deriver = new Yc();
			deriver.h(salt);
			deriver.m("SHA1");
			deriver.r(password);
			try
			{
				byte[] key = deriver.m(iterations, keyBits / 8);
				byte[] iv = deriver.r(iterations, 8);
				byte[] result;
				// Dispatch by cipher family; an identifier matching none of them returns the empty
				// byte array instead of throwing.
				check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1Rc4_128, 638, 541) && !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1Rc4_40, 749, 654);
				if (!check)
				{
					result = Rc4Unsupported.EncryptRc4(data, key);
				}
				else
				{
					check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1TripleDes3Key, 649, 746) && !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1TripleDes2Key, 607, 572);
					if (!check)
					{
						result = SymmetricCrypto.DecryptTripleDes(data, key, iv);
					}
					else
					{
						check = !StringChecks.p(algorithm, ObjectIdentifiers.PbeSha1Rc2_128, 259, 352) && !algorithm.Equals(ObjectIdentifiers.PbeSha1Rc2_40);
						if (!check)
						{
							result = Rc2Crypto.EncryptRc2(data, key, iv, keyBits);
						}
						else
						{
							result = CryptoProviderBase.emptyBytes;
						}
					}
				}
				return result;
			}
			catch (System.Exception)
			{
				// Every failure during derivation or cipher work is reported as a wrong password
				// with ServiceException 271.
				throw new ServiceException(271, "Cannot open certificate store: The specified password is not correct.");
			}
		}

		/// <summary>
		/// Makes an unsigned big-endian value fit a signed DER INTEGER by prepending a zero byte
		/// when the first byte's top bit is set. For example, {0x80, 0x01} becomes {0x00, 0x80,
		/// 0x01}, while {0x7F} comes back as the same array. A null or empty array throws when
		/// index 0 is read.
		/// </summary>
		private static byte[] PadPositive(byte[] value)
		{
			byte[] result;
			bool check = value[0] < 128;
			if (!check)
			{
				byte[] padded = new byte[value.Length + 1];
				BufferCopier.c(value, 0, padded, 1, value.Length);
				result = padded;
			}
			else
			{
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Wraps DER certificate bytes in an X.509 cert bag, adds the attribute only when non-null,
		/// and appends the bag to contents.
		/// </summary>
		private static void AddCertBag(SafeContents contents, PfxAttributeList attribute, CryptoParameters data)
		{
			ContentTypeAttribute certBag = new ContentTypeAttribute();
			certBag.ContentType.Oid = ObjectIdentifiers.X509CertificateCert;
			certBag.Signers.m = data;
			SafeBag bag = new SafeBag();
			((Asn1ObjectIdentifier)bag.ObjectId).Oid = ObjectIdentifiers.CertBagOid;
			bag.Value.m = certBag;
			bool check = attribute == null;
			if (!check)
			{
				bag.Attributes.m(attribute);
			}
			Asn1Object.AddOrIndexOf(contents.Entries, bag, 63, 51);
		}

		/// <summary>
		/// HMAC-SHA1 over data keyed with 20 bytes from deriver.h(1, 20); any failure becomes
		/// ServiceException 222 with a wrong-password message.
		/// </summary>
		private static byte[] ComputeMac(byte[] data, byte[] salt, string password)
		{
			Yc deriver = new Yc();
			deriver.h(salt);
			deriver.m("SHA1");
			deriver.r(password);
			try
			{
				byte[] key = deriver.h(1, 20);
				HmacSha1Func mac = new HmacSha1Func(key);
				return DotStuffedFileReader.ComputeHash(mac, data, 307, 317);
			}
			catch (System.Exception)
			{
				throw new ServiceException(222, "The specified password is not correct.");
			}
		}

		/// <summary>
		/// True when name occurs in list as given. Otherwise name is split on ", ", its parts are
		/// rejoined in reverse order, and the list is searched again. Example: parts a, b, c build
		/// "a", then "b, a", then "c, b, a".
		/// </summary>
		public static bool ContainsAlgorithm(string name, string list)
		{
			bool check = IndexFinder.M(list, name, 258, 339) < 0;
			bool result;
			if (!check)
			{
				result = true;
			}
			else
			{
				string[] parts = ArraySlicer.w(name, ", ", true);
				name = "";
				for (int index = 0; index < parts.Length; index++)
				{
					string part = parts[index];
					// Each part goes in front of what has been built so far; the separator is
					// added only once name is non-empty.
					name = CryptoParameters.ConcatStrings(StringChecks.e(name, 127, 28) > 0 ? CryptoParameters.ConcatStrings(part, ", ", 498, 493) : part, name, 494, 497);
				}
				result = list.IndexOf(name) >= 0;
			}
			return result;
		}
	}
	/// <summary>
	/// Holds a provider key, an exchange handle and a state value for subclasses; all three start
	/// null or zero.
	/// </summary>
	internal abstract class KeyProviderBase
	{
		public PrivateKey GetKey()
		{
			return this.Key;
		}

		public KeyExchange GetHandle()
		{
			return this.Handle;
		}

		public int GetState()
		{
			return this.KeyState;
		}

		/// <summary>
		/// A null or empty provider selects PrivateKeyProvider.Create for the algorithm; a
		/// non-empty one goes to CreateForAlgorithm with that provider.
		/// </summary>
		protected internal static PrivateKeyProvider CreateKey(string algorithm, string provider)
		{
			bool check = provider == null || !(StringChecks.e(provider, 944, 979) > 0);
			PrivateKeyProvider result;
			if (!check)
			{
				result = PrivateKeyProvider.CreateForAlgorithm(algorithm, provider);
			}
			else
			{
				result = PrivateKeyProvider.Create(algorithm);
			}
			return result;
		}

		/// <summary>
		/// Passes the whole buffer to SessionHelpers.ReverseArray and returns the same array
		/// instance.
		/// </summary>
		protected static byte[] WipeBuffer(byte[] buffer)
		{
			SessionHelpers.ReverseArray(buffer, 0, buffer.Length, 601, 528);
			return buffer;
		}

		protected internal PrivateKey Key = null;

		protected internal KeyExchange Handle = null;

		protected internal int KeyState = 0;
	}
	/// <summary>
	/// RSA components as BigNumbers; subclasses fill them and then call InitializeKey.
	/// </summary>
	internal abstract class RsaKeyBase : KeyProviderBase
	{
		protected internal BigNumber Modulus = null;

		protected internal BigNumber PublicExponent = null;

		protected internal BigNumber PrivateExponent = null;

		protected internal BigNumber Prime1 = null;

		protected internal BigNumber Prime2 = null;

		protected internal BigNumber Exponent1 = null;

		protected internal BigNumber Exponent2 = null;

		protected internal BigNumber Coefficient = null;

		/// <summary>
		/// Every RSA key starts with KeyState 1, unlike the base default of 0.
		/// </summary>
		protected internal RsaKeyBase()
		{
			this.KeyState = 1;
		}

		/// <summary>
		/// Modulus is required, plus at least one exponent, or ServiceException 280 is thrown. A
		/// public exponent produces Handle. A private exponent produces Key, in full CRT form when
		/// PublicExponent, Prime1 and Prime2 are all present, otherwise from modulus and private
		/// exponent alone.
		/// </summary>
		protected internal void InitializeKey(string provider)
		{
			bool check = !(this.Modulus == null);
			if (!check)
			{
				string message = "RSA key data contained no modulus.";
				throw new ServiceException(280, message);
			}
			check = this.PublicExponent != null || this.PrivateExponent != null;
			if (!check)
			{
				string message = "RSA key data contained no public or private values.";
				throw new ServiceException(280, message);
			}
			try
			{
				PrivateKeyProvider keyProvider = KeyProviderBase.CreateKey("RSA", provider);
				check = this.PublicExponent == null;
				if (!check)
				{
					this.Handle = keyProvider.CreateKeyExchange(new CertificatePair(this.Modulus, this.PublicExponent));
				}
				check = this.PrivateExponent == null;
				if (!check)
				{
					// Missing Exponent1, Exponent2 and Coefficient are computed from
					// PrivateExponent and the primes before the full specification is built, so a
					// caller may supply only the primes.
					check = this.PublicExponent == null || this.Prime1 == null || this.Prime2 == null;
					if (!check)
					{
						check = !(this.Exponent1 == null);
						if (!check)
						{
							this.Exponent1 = this.PrivateExponent.b(this.Prime1.y(BigNumber.buf));
						}
						check = !(this.Exponent2 == null);
						if (!check)
						{
							this.Exponent2 = this.PrivateExponent.b(this.Prime2.y(BigNumber.buf));
						}
						check = !(this.Coefficient == null);
						if (!check)
						{
							this.Coefficient = this.Prime2.rm(this.Prime1);
						}
						this.Key = keyProvider.CreateSigner(new RsaPrivateKeySpec(this.Modulus, this.PublicExponent, this.PrivateExponent, this.Prime1, this.Prime2, this.Exponent1, this.Exponent2, this.Coefficient));
					}
					else
					{
						this.Key = keyProvider.CreateSigner(new CertificateLink(this.Modulus, this.PrivateExponent));
					}
				}
			}
			catch (System.Exception)
			{
				// Any provider or arithmetic failure is reported as ServiceException 280; the
				// original exception is not kept.
				string message = "Could not validate RSA key data.";
				throw new ServiceException(280, message);
			}
		}

		/// <summary>
		/// Returns Math.Ceiling of value; seed and key are not used.
		/// </summary>
		internal static double RoundUp(double value, int seed, int key)
		{
			return System.Math.Ceiling(value);
		}

		/// <summary>
		/// Returns socket.Connected; seed and key are not used, and a null socket throws.
		/// </summary>
		internal static bool IsSocketConnected(System.Net.Sockets.Socket socket, int seed, int key)
		{
			return socket.Connected;
		}
	}
	/// <summary>
	/// Reads an RSA private key from DER bytes, either a bare PKCS#1 key or one wrapped in an
	/// algorithm identifier plus octet string, then validates it through InitializeKey.
	/// </summary>
	internal sealed class PrivateRsaKeyParser : RsaKeyBase
	{
		public PrivateRsaKeyParser(byte[] keyData, string provider)
		{
			AsnStream reader = new AsnStream(keyData);
			int version;
			string message;
			try
			{
				// Opening the outer sequence and reading the version is where a wrongly decrypted
				// buffer first fails, hence the password message.
				reader.TrimToContent();
				version = reader.ReadInt();
			}
			catch (System.Exception)
			{
				message = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, message);
			}
			byte[] content = reader.ReadContentBytes();
			// Header bits pick the layout. If GetHeader reports the DER tag, a SEQUENCE (0x30) has
			// bit 16 set and signals an algorithm identifier, an OCTET STRING (0x04) has bit 4 set
			// and holds the inner key, and an INTEGER (0x02) has bit 2 set.
			bool check = !((reader.GetHeader() & 16) == 16);
			if (!check)
			{
				AsnStream algorithmReader = new AsnStream(content);
				string algorithmOid = algorithmReader.ReadOidString();
				// The algorithm identifier and its NULL are consumed but not compared with any RSA
				// identifier.
				algorithmReader.ReadNull();
				content = reader.ReadContentBytes();
				check = !((reader.GetHeader() & 4) == 4);
				if (!check)
				{
					// For the inner key, the outer reader is replaced, the inner version is read
					// and skipped, and content becomes the modulus integer.
					reader = new AsnStream(content);
					reader.TrimToContent();
					int innerVersion = reader.ReadInt();
					content = reader.ReadContentBytes();
				}
			}
			// On every path, content must now be an INTEGER holding the modulus; anything else
			// throws ServiceException 280.
			check = (reader.GetHeader() & 2) == 2;
			if (!check)
			{
				message = "Unknown ASN.1 format for RSA key.";
				throw new ServiceException(280, message);
			}
			try
			{
				// The eight integers are read in PKCS#1 order and taken as positive magnitudes
				// (sign 1).
				this.Modulus = new BigNumber(1, content);
				this.PublicExponent = new BigNumber(1, reader.ReadContentBytes());
				this.PrivateExponent = new BigNumber(1, reader.ReadContentBytes());
				this.Prime1 = new BigNumber(1, reader.ReadContentBytes());
				this.Prime2 = new BigNumber(1, reader.ReadContentBytes());
				this.Exponent1 = new BigNumber(1, reader.ReadContentBytes());
				this.Exponent2 = new BigNumber(1, reader.ReadContentBytes());
				this.Coefficient = new BigNumber(1, reader.ReadContentBytes());
			}
			catch (System.Exception)
			{
				message = "Error decoding key: password was incorrect.";
				throw new ServiceException(280, message);
			}
			// Validation and provider key creation need every component, so this call comes last.
			this.InitializeKey(provider);
		}
	}
}
