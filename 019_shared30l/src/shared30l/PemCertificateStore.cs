/*
 * Reads certificate-store data handed to Send and answers certificate and key queries against what
 * was read. Send records the passphrase and calls ParseStoreData. ParseStoreData walks every
 * PEM-style block and sorts it into one of two places: certificate blocks are appended to Entries,
 * and key blocks are decoded by DecodeKey into CurrentKey, where each new key replaces the
 * previous one. OpenFile, Load, Compose, ListItems and Register pick certificates out of Entries,
 * while Lookup, Combine, Exists and GetCount read CurrentKey. SetFilter must come before Send,
 * because the filter name is handed to key objects at parse time. The write and handle operations
 * all throw ServiceException.
 */
using System;
using System.IO;

namespace shared30l
{
	/// <summary>
	/// All state is filled by Send, and no code here clears Entries, so a second Send adds its
	/// certificates to those already held and may replace CurrentKey.
	/// </summary>
	internal class PemCertificateStore : CryptoProviderBase, IArchive
	{
		/// <summary>
		/// Holds the last key decoded, and stays null if no key block was parsed. Its GetState
		/// value drives the algorithm choice elsewhere: 1 selects ServerAuthOid and the RSA PEM
		/// labels, and 2 selects ClientAuthOid and the DSA labels.
		/// </summary>
		protected internal KeyProviderBase CurrentKey = null;
		/// <summary>
		/// Set by SetFilter and passed as the name argument to every key object built in DecodeKey.
		/// An empty value stands for "*".
		/// </summary>
		protected internal string CertificateName = CryptoProviderBase.emptyString;
		/// <summary>
		/// Read by ParseStoreData for blocks that have no type group: a null or empty passphrase
		/// makes such a block be treated as PUBLIC, and anything else as PRIVATE.
		/// </summary>
		protected internal string Passphrase = CryptoProviderBase.emptyString;
		protected internal StringList Entries = new StringList();  // of CertificateEntry
		protected internal string Subject = CryptoProviderBase.emptyString;
		protected internal int Format = 0;
		/// <summary>
		/// Copy of the encoding returned by the most recent OpenFile call.
		/// </summary>
		protected internal byte[] LastEncoded = CryptoProviderBase.emptyBytes;
		protected internal byte[] ScratchBytes = CryptoProviderBase.emptyBytes;
		/// <summary>
		/// Filled only when a public key was parsed. When it is non-empty, OpenFile reports this
		/// key's fingerprints instead of any certificate.
		/// </summary>
		protected internal byte[] PublicKeyData = CryptoProviderBase.emptyBytes;

		protected internal PemCertificateStore() : base(new object())
		{
		}

		/// <summary>
		/// The name is normalised first, and a literal "*" is then stored as the empty string so
		/// that both mean no filter.
		/// </summary>
		public void SetFilter(string name)
		{
			this.CertificateName = ArraySlicer.NormalizeName(name);
			if (StringChecks.AreEqual(this.CertificateName, "*", 0x3f, 0x5c))
			{
				this.CertificateName = CryptoProviderBase.emptyString;
			}
		}

		/// <summary>
		/// Passphrase must be assigned before parsing, because ParseStoreData reads the field
		/// rather than a parameter when it decides whether a headerless block is public or private.
		/// </summary>
		public virtual void Send(int format, byte[] bytes, string passphrase)
		{
			this.Passphrase = passphrase;
			this.Format = format;
			this.ParseStoreData(format, bytes);
		}

		public virtual void Flush()
		{
		}

		/// <summary>
		/// Formats 6 and 8 are always run through DecodeData before matching. Every block matched
		/// by ReaderCache is then handled in turn. When nothing matches, formats 8 and 9 are read
		/// as one raw certificate, and format 10 is read as a single SSH public key. Any other
		/// format throws.
		/// </summary>
		private void ParseStoreData(int format, byte[] bytes)
		{
			string text = ArraySlicer.ToText(bytes);
			// Format 10 text is decoded only when NetworkHelper.IsValidEmail accepts it; otherwise
			// it is matched exactly as given.
			bool isEncoded = (format == 6) || (format == 8) || ((format == 10) && NetworkHelper.IsValidEmail(text));
			if (isEncoded)
			{
				bytes = PemKeyFormatter.DecodeData(text);
				text = ArraySlicer.ToText(bytes);
			}
			// Judging by how the groups are used below: group 0 is the whole block, 3 is the block
			// type, 5 is the label, 7 is the key kind, 8 holds the headers and 9 holds the body.
			MatchCursor mf = PemKeyFormatter.ReaderCache.Match(text);
			if (mf.IsMatching())
			{
				while (true)
				{
					string str = mf.GetGroupValue(0);
					string str2 = mf.GetGroupValue(3);
					string str3 = mf.GetGroupValue(5);
					string str4 = mf.GetGroupValue(7);
					string strB = mf.GetGroupValue(8);
					string data = mf.GetGroupValue(9);
					// Blocks with no type group are refused for formats 6 to 9. For format 10 the
					// label is rebuilt from group 7 before str4 is overwritten, so the label
					// carries the original group 7 text while the kind becomes PUBLIC or PRIVATE.
					if ((str2 == null) || (StringChecks.LengthOf(str2, 0x11, 0x72) == 0))
					{
						switch (format)
						{
							case 6:
							case 7:
							case 8:
							case 9:
								throw new ServiceException(0x10f, "Cannot open certificate store: public key encoding method is unknown.");
							case 10:
								str3 = CryptoParameters.ConcatStrings("SSH2 ", str4, 0x3b7, 0x3a8);
								break;
						}
						if ((Passphrase == null) || (StringChecks.LengthOf(Passphrase, 0x1d6, 0x1b5) <= 0))
						{
							str4 = "PUBLIC";
						}
						else
						{
							str4 = "PRIVATE";
						}
					}
					// Only blocks whose type contains CERTIFICATE become entries; every other
					// block is decoded as a key.
					if ((str2 != null) && (AttributeNameMatcher.Contains(str2, "CERTIFICATE")))
					{
						CertificateEntry item = new CertificateEntry();
						item.CertData = this.ParseCertificate(PemKeyFormatter.EnsureLeadingZero(ArraySlicer.ToBytes(data)));
						Asn1Object.AddOrIndexOf(this.Entries, item, 0x32e, 0x322);
					}
					else
					{
						if (ArraySlicer.EqualsIgnoreCase(str4, "PUBLIC"))
						{
							// The whole matched block text is kept here, not just the body. This
							// is why OpenFile later re-matches it and unwraps it before computing
							// fingerprints.
							this.PublicKeyData = ArraySlicer.ToBytes(str);
						}
						// Each key block overwrites CurrentKey, so with several key blocks only
						// the last one remains.
						this.CurrentKey = PemCertificateStore.DecodeKey(data, this.Passphrase, strB, str4, str3, this.CertificateName);
					}
					if (!mf.MoveNext())
					{
						break;
					}
				}
			}
			else if ((format == 8) || (format == 9))
			{
				try
				{
					CertificateEntry item2 = new CertificateEntry();
					item2.CertData = this.ParseCertificate(PemKeyFormatter.EnsureLeadingZero(bytes));
					Asn1Object.AddOrIndexOf(this.Entries, item2, 0x183, 0x18f);
				}
				catch (ServiceException exception)
				{
					throw new ServiceException(exception, 0x10f, "Invalid certificate.");
				}
			}
			else if (format == 10)
			{
				// If LookupCache matches, group 2 is taken as the key text. Otherwise the bytes
				// from the earlier step are used as they are.
				mf = PemKeyFormatter.LookupCache.Match(text);
				if (mf.IsMatching())
				{
					text = mf.GetGroupValue(2);
					bytes = ArraySlicer.ToBytes(text);
				}
				this.PublicKeyData = bytes;
				// SSH2 PUBLIC is passed as the label, so DecodeKey goes straight to its SSH public
				// key branch with no headers and no passphrase.
				this.CurrentKey = PemCertificateStore.DecodeKey(bytes, "", "", "PUBLIC", "SSH2 PUBLIC", this.CertificateName);
			}
			else
			{
				throw new ServiceException(0x10f, "Cannot open certificate store: could not read store data.");
			}
		}

		private CertificateChoice ParseCertificate(byte[] encoded)
		{
			CertificateChoice sf = new CertificateChoice();
			sf.DecodeBytes(encoded);
			return sf;
		}

		/// <summary>
		/// Converts the block body text with ArraySlicer.ToBytes and defers to the byte-array
		/// overload.
		/// </summary>
		private static KeyProviderBase DecodeKey(string encoded, string passphrase, string headers, string kind, string label, string name)
		{
			return PemCertificateStore.DecodeKey(ArraySlicer.ToBytes(encoded), passphrase, headers, kind, label, name);
		}

		/// <summary>
		/// Chooses a decoder from the label. Labels containing SSH2 ENCRYPTED PRIVATE are handled
		/// first, then SSH2 PUBLIC, then PEM RSA or DSA private or public. Whenever no branch
		/// produces a key object, the method throws the "private key format is unknown" error, even
		/// for public labels.
		/// </summary>
		private static KeyProviderBase DecodeKey(byte[] keyData, string passphrase, string headers, string kind, string label, string name)
		{
			byte[] vector = null;
			string algname = null;
			bool isPrivate = (kind != null) && (AttributeNameMatcher.Contains(kind, "PRIVATE"));
			KeyProviderBase blob = null;
			// Each header name/value pair is scanned, but only DEK-Info is used. For example, a
			// value "DES-EDE3-CBC,<hex>" sets algname to "DES-EDE3-CBC" and turns the second part
			// into the vector via ArraySlicer.Copy with 8. A later DEK-Info header overwrites an
			// earlier one.
			if ((headers != null) && (StringChecks.LengthOf(headers, 0x301, 0x362) > 0))
			{
				MatchCursor strIV = PemKeyFormatter.WriterCache.Match(headers);
				if (strIV.IsMatching())
				{
					do
					{
						string str = strIV.GetGroupValue(1);
						string text4 = strIV.GetGroupValue(2);
						if ((text4 != null) && (StringChecks.LengthOf(text4, 0x10d, 0x16e) > 0))
						{
							text4 = HttpFileService.NormalizePath(text4, 0x30, 0x12);
							if (AttributeNameMatcher.Contains(str, "DEK-Info"))
							{
								string[] strArr = ArraySlicer.Split(text4, ",", true);
								algname = strArr[0];
								vector = ArraySlicer.Copy(8, ArraySlicer.ToBytes(strArr[1]));
							}
						}
					}
					while (strIV.MoveNext());
				}
			}
			// Applied before any branch runs, so every decoder below receives the adjusted bytes.
			keyData = PemKeyFormatter.EnsureLeadingZero(keyData);
			if (AttributeNameMatcher.Contains(label, "SSH2 ENCRYPTED PRIVATE"))
			{
				Packet ec = new Packet(keyData);
				// The first 32-bit value must equal this constant. On a mismatch the error message
				// names the label.
				if (ec.ReadInt32() != 0x3f6ff9eb)
				{
					throw new ServiceException(0x10f, RandomSource.JoinParts("Cannot open certificate store: invalid header in \"", label, "\" data.", 0x25a, 0x22f));
				}
				// The total length is read only to advance the packet. The reads that follow are,
				// in order, the key type string, the cipher name and the encrypted block.
				int totalLength = ec.ReadInt32();
				string str3 = ec.ReadString();
				algname = ec.ReadString();
				keyData = ec.ReadBlock();
				// SSH2 private data is decrypted with no vector and the flag set to true, unlike
				// the PEM branch below, which passes the DEK-Info vector and false.
				keyData = PemKeyFormatter.DecryptBlock(keyData, passphrase, algname, null, true);
				string text5 = EncodedSettingsSequence.TransformText(str3, 0x309, 0x37d);
				// The key type is passed through TransformText before the prefix tests. A type
				// that matches neither prefix leaves blob null and ends in the final throw.
				if (HmacHelper.StartsWithPrefix(text5, "if-modn{sign{rsa", 0x19, 0x14))
				{
					blob = new SerializedKeyBlob(keyData, name);
				}
				else if (HmacHelper.StartsWithPrefix(text5, "dl-modp{sign{dsa", 0xf2, 0xff))
				{
					blob = new RsaPrivateKey(keyData, name);
				}
			}
			else if (AttributeNameMatcher.Contains(label, "SSH2 PUBLIC"))
			{
				Packet ec2 = new Packet(keyData);
				string software = "";
				try
				{
					// The same Packet is later handed to the key constructor, so that constructor
					// continues reading right after the algorithm name.
					software = ec2.ReadString();
				}
				catch (ServiceException exception)
				{
					throw new ServiceException(exception, 0x10f, "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.");
				}
				if (AttributeNameMatcher.Contains(software, "ssh-rsa"))
				{
					blob = new RsaPublicKey(ec2, name);
				}
				else if (AttributeNameMatcher.Contains(software, "ssh-dss"))
				{
					blob = new CertificateKeyBlob(ec2, name);
				}
				else
				{
					throw new ServiceException(0x10f, "Cannot open certificate store: unrecognized SSH public key algorithm.");
				}
			}
			else
			{
				if (isPrivate)
				{
					// Private PEM data is decrypted with the DEK-Info algorithm and vector. Both
					// are null when no DEK-Info header was seen. The label is checked only after
					// decryption.
					keyData = PemKeyFormatter.DecryptBlock(keyData, passphrase, algname, vector, false);
					if (AttributeNameMatcher.Contains(label, "RSA PRIVATE"))
					{
						blob = new PrivateRsaKeyParser(keyData, name);
					}
					else if (AttributeNameMatcher.Contains(label, "DSA PRIVATE"))
					{
						blob = new DsaPrivateKey(keyData, name);
					}
				}
				else if (AttributeNameMatcher.Contains(label, "RSA PUBLIC"))
				{
					blob = new EncryptedRsaKey(keyData, name);
				}
				else if (AttributeNameMatcher.Contains(label, "DSA PUBLIC"))
				{
					blob = new DsaX509Key(keyData, name);
				}
			}
			if (blob == null)
			{
				throw new ServiceException(0x10f, "Cannot open certificate store: the private key format is unknown.");
			}
			return blob;
		}

		/// <summary>
		/// Certificates are chosen in this order. "*" takes each entry in turn, so the last one
		/// wins. A case-insensitive exact issuer match replaces any earlier pick. A substring
		/// match, compared after TransformText on both sides, counts only while nothing has been
		/// picked yet. A publicKey byte match overrides all of these and stops the scan.
		/// </summary>
		public virtual StringChecks OpenFile(string name, byte[] publicKey)
		{
			CertificateEntry item = null;
			for (int i = 0; i < this.Entries.GetSize(); i++)
			{
				CertificateEntry x = (CertificateEntry)this.Entries.GetAt(i);
				string str = this.FormatIssuer(x.CertData);
				if (StringChecks.AreEqual(name, "*", 0x31d, 0x37e))
				{
					item = x;
				}
				else if (ArraySlicer.EqualsIgnoreCase(str, name))
				{
					item = x;
				}
				else if ((item == null) && (IndexFinder.IndexOf(EncodedSettingsSequence.TransformText(str, 0x3b9, 0x3cd), EncodedSettingsSequence.TransformText(name, 0x372, 0x306), 0x3fc, 0x3ad) > -1))
				{
					item = x;
				}
				if (ArraySlicer.BytesEqual(publicKey, this.GetPublicKeyBytes(x.CertData)))
				{
					item = x;
					break;
				}
			}
			StringChecks res = new StringChecks();
			// A parsed public key takes precedence over any certificate chosen above; the
			// certificate details are not reported in that case.
			if ((this.PublicKeyData != null) && (this.PublicKeyData.Length > 0))
			{
				res.SetEncoded(this.PublicKeyData);
				if (this.CurrentKey.GetState() == 1)
				{
					res.SetKeyAlgorithm(Certificate.ServerAuthOid);
				}
				else if (this.CurrentKey.GetState() == 2)
				{
					res.SetKeyAlgorithm(Certificate.ClientAuthOid);
				}
				byte[] buffer = CryptoProviderBase.emptyBytes;
				// PublicKeyData may hold a whole PEM block (from a matched block) or raw bytes
				// (from the format 10 fallback). The re-match decides whether to unwrap it first,
				// and both fingerprints are computed over the result.
				MatchCursor strs = PemKeyFormatter.ReaderCache.Match(ArraySlicer.ToAsciiText(this.PublicKeyData));
				if (strs.IsMatching())
				{
					buffer = PemKeyFormatter.UnwrapKeyData(this.PublicKeyData);
				}
				else
				{
					buffer = PemKeyFormatter.EnsureLeadingZero(this.PublicKeyData);
				}
				res.SetMd5Fingerprint(PemKeyFormatter.ComputeFingerprint("MD5", buffer));
				res.SetSha1Fingerprint(PemKeyFormatter.ComputeFingerprint("SHA1", buffer));
			}
			else
			{
				if (item != null)
				{
					// The Subject field is given the issuer string, and that same value is then
					// passed to SetIssuer, while SetSubject receives FormatSubject.
					this.Subject = this.FormatIssuer(item.CertData);
					byte[] b = this.GetPublicKeyBytes(item.CertData);
					res.SetEncoded(b);
					res.SetNotBefore(this.FormatNotBefore(item.CertData));
					res.SetNotAfter(this.FormatNotAfter(item.CertData));
					res.SetExtensions(this.GetSubjectAttributes(item.CertData));
					res.SetSubject(this.FormatSubject(item.CertData));
					res.SetAlias(item.Alias);
					res.SetKeyAlgorithm(this.GetKeyAlgorithm(item.CertData));
					res.SetKeySize(this.GetKeySize(item.CertData));
					res.SetSerialNumber(this.GetSerialNumber(item.CertData));
					res.SetSignatureAlgorithm(this.GetSignatureAlgorithm(item.CertData));
					res.SetIssuer(this.Subject);
					res.SetMd5Fingerprint(PemKeyFormatter.ComputeFingerprint("MD5", b));
					res.SetSha1Fingerprint(PemKeyFormatter.ComputeFingerprint("SHA1", b));
					res.SetVersion(this.GetVersion(item.CertData));
				}
				else
				{
					// When no certificate is selected but a private key was parsed, an empty
					// result is returned instead of throwing.
					if (this.CurrentKey == null)
					{
						throw new ServiceException(0x110, "Cannot find specified certificate.");
					}
				}
			}
			this.LastEncoded = res.GetEncoded();
			return res;
		}

		public virtual void Unregister(string name)
		{
			throw new ServiceException(0x2be, "Not implemented.");
		}

		/// <summary>
		/// Returns a copy of the entire certificate encoding, so a publicKey argument in the
		/// lookups is compared against full certificate bytes.
		/// </summary>
		protected internal byte[] GetPublicKeyBytes(CertificateChoice cert)
		{
			return ArraySlicer.Copy(cert.GetEncoded());
		}

		protected internal string FormatNotBefore(CertificateChoice cert)
		{
			DateTime time = DateUtil.ParseTime(cert.SignedChoice.ToBeSigned.Validity.NotBefore.Value);
			return DateUtil.Format(time, "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal string FormatNotAfter(CertificateChoice cert)
		{
			DateTime time = DateUtil.ParseTime(cert.SignedChoice.ToBeSigned.Validity.NotAfter.Value);
			return DateUtil.Format(time, "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Each extension becomes an Attribute of its OID and value bytes. The list is empty when
		/// the extensions field is not enabled.
		/// </summary>
		protected internal StringList GetSubjectAttributes(CertificateChoice cert)
		{
			StringList lt = new StringList();
			if (cert.SignedChoice.ToBeSigned.Extensions.Enabled)
			{
				ExtensionCollectionEncoder fk = new ExtensionCollectionEncoder();
				fk.DecodeBytes(cert.SignedChoice.ToBeSigned.Extensions.Content);
				for (int i = 0; i < fk.Items.GetSize(); i++)
				{
					HashAlgorithmEncoder item = (HashAlgorithmEncoder)fk.Items.GetAt(i);
					Asn1Object.AddOrIndexOf(lt, new Attribute(item.Header.Oid, item.Trailer.Bytes), 0x1ca, 0x1c6);
				}
			}
			return lt;
		}

		/// <summary>
		/// Builds a "type=value" string for each RDN entry, joined by ", ". OIDs are replaced by
		/// their alias when LookupAlias knows one, tag 30 (BMPString) values are decoded as
		/// UTF-16BE, and values containing a comma are quoted. For example, with CN and O aliases
		/// known, this gives CN="Test, Inc", O=X.
		/// </summary>
		protected internal string FormatSubject(CertificateChoice cert)
		{
			StringList lt = cert.SignedChoice.ToBeSigned.SubjectName.Sequence.Items;
			string str = CryptoProviderBase.emptyString;
			for (int i = 0; i < lt.GetSize(); i++)
			{
				NameEntryList aa = (NameEntryList)lt.GetAt(i);
				StringList lt2 = aa.Entries;
				for (int j = 0; j < lt2.GetSize(); j++)
				{
					SecBufferSequence av = (SecBufferSequence)lt2.GetAt(j);
					string str2 = ((Asn1ObjectIdentifier)av.Timestamp).Oid;
					string str3 = CryptoProviderBase.emptyString;
					if (av.Nested.Tag == 30)
					{
						str3 = ArraySlicer.DecodeText(av.Nested.Content, "UTF-16BE");
					}
					else
					{
						str3 = ArraySlicer.ToText(av.Nested.Content);
					}
					if (IndexFinder.IndexOf(str3, ",", 0x2d2, 0x283) >= 0)
					{
						str3 = RandomSource.JoinParts("\"", str3, "\"", 0x102, 0x177);
					}
					if (PemKeyFormatter.LookupAlias(str2) != null)
					{
						str2 = PemKeyFormatter.LookupAlias(str2);
					}
					string str4 = str;
					string[] strs = new string[5];
					strs[0] = str4;
					strs[1] = (StringChecks.LengthOf(str, 0x19d, 0x1fe) > 0) ? ", " : CryptoProviderBase.emptyString;
					strs[2] = str2;
					strs[3] = "=";
					strs[4] = str3;
					str = MetadataSection.ConcatStrings(strs, 0x1d2, 0x1bf);
				}
			}
			return str;
		}

		/// <summary>
		/// The subject public key info encoding is wrapped as RSA or DSA PUBLIC KEY PEM. For any
		/// other algorithm, the raw encoding is returned as text.
		/// </summary>
		protected internal static string GetPemPublicKey(CertificateChoice cert)
		{
			byte[] vector = cert.SignedChoice.ToBeSigned.PublicKeyInfo.GetEncoded();
			string str = cert.SignedChoice.ToBeSigned.PublicKeyInfo.Algorithm.Id.Oid;
			if (StringChecks.AreEqual(str, ObjectIdentifiers.RsaEncryption, 0x246, 0x225))
			{
				vector = ArraySlicer.ToPem(vector, "RSA PUBLIC KEY");
			}
			else if (StringChecks.AreEqual(str, ObjectIdentifiers.DsaKey, 0x7a, 0x19))
			{
				vector = ArraySlicer.ToPem(vector, "DSA PUBLIC KEY");
			}
			return ArraySlicer.ToText(vector);
		}

		/// <summary>
		/// Returns the same values that Compose compares against when it picks a PEM label; an
		/// unknown algorithm gives "".
		/// </summary>
		protected internal string GetKeyAlgorithm(CertificateChoice cert)
		{
			string str = cert.SignedChoice.ToBeSigned.PublicKeyInfo.Algorithm.Id.Oid;
			if (StringChecks.AreEqual(str, ObjectIdentifiers.RsaEncryption, 0x1c7, 0x1a4))
			{
				return Certificate.ServerAuthOid;
			}
			if (StringChecks.AreEqual(str, ObjectIdentifiers.DsaKey, 0x37a, 0x319))
			{
				return Certificate.ClientAuthOid;
			}
			return "";
		}

		/// <summary>
		/// An RSA-shaped key reports the bit size of its first value, the one CreateAsymmetricKey
		/// uses as the modulus. An integer key reports the size of that integer. Any other shape
		/// gives 0.
		/// </summary>
		protected internal int GetKeySize(CertificateChoice cert)
		{
			Asn1Object ny = cert.SignedChoice.ToBeSigned.PublicKeyInfo.PublicKey;
			if (ny is ValidityPeriod)
			{
				return this.RoundKeySize(((ValidityPeriod)ny).NotBefore.Value);
			}
			if (ny is Asn1BigInteger)
			{
				return this.RoundKeySize(((Asn1BigInteger)ny).Value);
			}
			return 0;
		}

		/// <summary>
		/// Rounds the bit length up to a multiple of 8. For example, 2047 bits gives (2047 + 7) / 8
		/// = 256, and 256 * 8 = 2048; 1024 stays 1024.
		/// </summary>
		private int RoundKeySize(byte[] value)
		{
			int num = new BigNumber(value).GetBitLength();
			int num2 = ((num + 7) / 8) * 8;
			return num2;
		}

		/// <summary>
		/// Renders the serial number as unsigned, upper-case hex, left-padded with zeros to two
		/// digits per byte. For example, bytes 00 0A give the value 10, which becomes "A" and is
		/// padded to "000A".
		/// </summary>
		protected internal string GetSerialNumber(CertificateChoice cert)
		{
			byte[] vector = cert.SignedChoice.ToBeSigned.SerialNumber.Value;
			string text = PrefixedEntry.ToUpperKey(new BigNumber(1, vector).ToRadixString(0x10), 0x221, 0x205);
			for (int i = StringChecks.LengthOf(text, 0x4e, 0x2d); i < (vector.Length * 2); i++)
			{
				text = CryptoParameters.ConcatStrings("0", text, 0x3b7, 0x3a8);
			}
			return text;
		}

		/// <summary>
		/// Three known OIDs map to fixed names; any other OID is returned unchanged in dotted form.
		/// </summary>
		protected internal string GetSignatureAlgorithm(CertificateChoice cert)
		{
			string str = cert.SignedChoice.SignatureAlgorithm.Id.Oid;
			if (StringChecks.AreEqual(str, ObjectIdentifiers.OiwSha1WithRsa, 0x17b, 0x118))
			{
				return "sha1RSA";
			}
			if (StringChecks.AreEqual(str, ObjectIdentifiers.Sha1WithRsa, 0x3ef, 0x38c))
			{
				return "RSA_SHA1RSA";
			}
			if (StringChecks.AreEqual(str, ObjectIdentifiers.DsaSignatureWithSha1, 0x16b, 0x108))
			{
				return "DATA_STRUCTURE";
			}
			return str;
		}

		protected internal string FormatIssuer(CertificateChoice cert)
		{
			StringList lt = cert.SignedChoice.ToBeSigned.IssuerName.Sequence.Items;
			string str = CryptoProviderBase.emptyString;
			for (int i = 0; i < lt.GetSize(); i++)
			{
				NameEntryList aa = (NameEntryList)lt.GetAt(i);
				StringList lt2 = aa.Entries;
				for (int j = 0; j < lt2.GetSize(); j++)
				{
					SecBufferSequence av = (SecBufferSequence)lt2.GetAt(j);
					string str2 = ((Asn1ObjectIdentifier)av.Timestamp).Oid;
					string str3 = CryptoProviderBase.emptyString;
					if (av.Nested.Tag == 30)
					{
						str3 = ArraySlicer.DecodeText(av.Nested.Content, "UTF-16BE");
					}
					else
					{
						str3 = ArraySlicer.ToText(av.Nested.Content);
					}
					if (IndexFinder.IndexOf(str3, ",", 0x376, 0x327) >= 0)
					{
						str3 = RandomSource.JoinParts("\"", str3, "\"", 0x69, 0x1c);
					}
					if (PemKeyFormatter.LookupAlias(str2) != null)
					{
						str2 = PemKeyFormatter.LookupAlias(str2);
					}
					string str4 = str;
					string[] strs = new string[5];
					strs[0] = str4;
					strs[1] = (StringChecks.LengthOf(str, 0x3f1, 0x392) > 0) ? ", " : CryptoProviderBase.emptyString;
					strs[2] = str2;
					strs[3] = "=";
					strs[4] = str3;
					str = MetadataSection.ConcatStrings(strs, 0x1aa, 0x1c7);
				}
			}
			return str;
		}

		/// <summary>
		/// The X.509 version field counts from zero, so 0, 1 and 2 map to V1, V2 and V3. Any other
		/// value gives "".
		/// </summary>
		protected internal string GetVersion(CertificateChoice cert)
		{
			switch (((Asn1Int)cert.SignedChoice.ToBeSigned.Version.Value).IntValue)
			{
				case 0:
					return "V1";

				case 1:
					return "V2";

				case 2:
					return "V3";
			}
			return "";
		}

		/// <summary>
		/// The name and password are ignored; the result depends only on the key parsed by Send.
		/// </summary>
		public virtual PrivateKey Lookup(string name, string password)
		{
			if (this.CurrentKey != null)
			{
				return this.CurrentKey.GetKey();
			}
			return null;
		}

		/// <summary>
		/// A parsed key takes precedence here. Otherwise entries are chosen as in OpenFile, but
		/// with a case-sensitive exact match and a plain substring test. For example, with name
		/// "CN=Root" and issuers "CN=Root CA" then "CN=Root", the first entry is picked by
		/// substring and then replaced by the exact match on the second.
		/// </summary>
		public virtual KeyExchange Load(string name, byte[] publicKey)
		{
			if (this.CurrentKey != null)
			{
				return this.CurrentKey.GetHandle();
			}
			CertificateEntry item = null;
			for (int i = 0; i < this.Entries.GetSize(); i++)
			{
				CertificateEntry x = (CertificateEntry)this.Entries.GetAt(i);
				if (StringChecks.AreEqual(name, "*", 0x3e6, 0x385))
				{
					item = x;
				}
				else if (StringChecks.AreEqual(this.FormatIssuer(x.CertData), name, 0x70, 0x13))
				{
					item = x;
				}
				else if ((item == null) && (IndexFinder.IndexOf(this.FormatIssuer(x.CertData), name, 0x2d8, 0x289) > -1))
				{
					item = x;
				}
				if (ArraySlicer.BytesEqual(publicKey, this.GetPublicKeyBytes(x.CertData)))
				{
					item = x;
					break;
				}
			}
			if (item == null)
			{
				return null;
			}
			return this.CreateAsymmetricKey(item.CertData);
		}

		/// <summary>
		/// For the RSA shape, the first value is the modulus and the second is the exponent, both
		/// read as unsigned. For the integer shape, the key value and the Header, Body and Trailer
		/// of the algorithm parameters go to DsaKeySpec in that order. Other shapes return null,
		/// and any exception becomes error 0x118.
		/// </summary>
		protected internal KeyExchange CreateAsymmetricKey(CertificateChoice cert)
		{
			if (cert == null)
			{
				return null;
			}
			KeyExchange res = null;
			Asn1Object key = cert.SignedChoice.ToBeSigned.PublicKeyInfo.PublicKey;
			try
			{
				if (key is ValidityPeriod)
				{
					PrivateKeyProvider provider = PrivateKeyProvider.Create("RSA");
					BigNumber mod = new BigNumber(1, ((ValidityPeriod)key).NotBefore.Value);
					BigNumber exp = new BigNumber(1, ((ValidityPeriod)key).NotAfter.Value);
					res = provider.CreateKeyExchange(new CertificatePair(mod, exp));
				}
				else if (key is Asn1BigInteger)
				{
					SecureChannel2 fh = new SecureChannel2();
					fh.DecodeBytes(cert.SignedChoice.ToBeSigned.PublicKeyInfo.Algorithm.Parameters.GetEncoded());
					BigNumber p = new BigNumber(1, ((Asn1BigInteger)key).Value);
					BigNumber g = new BigNumber(1, fh.Header.Value);
					BigNumber q = new BigNumber(1, fh.Body.Value);
					BigNumber y = new BigNumber(1, fh.Trailer.Value);
					KeyEntry publicB = new DsaKeySpec(p, g, q, y);
					PrivateKeyProvider provider2 = PrivateKeyProvider.Create("DSA");
					res = provider2.CreateKeyExchange(publicB);
				}
			}
			catch (Exception)
			{
				throw new ServiceException(0x118, "Could not validate key data.");
			}
			return res;
		}

		/// <summary>
		/// Unlike Load, a selected certificate takes precedence over CurrentKey here. The exported
		/// key gets an RSA or DSA PUBLIC KEY PEM label depending on the algorithm string; an
		/// unknown algorithm leaves the export unwrapped.
		/// </summary>
		public virtual string Compose(string name, byte[] publicKey)
		{
			CertificateEntry item = null;
			for (int i = 0; i < this.Entries.GetSize(); i++)
			{
				CertificateEntry x = (CertificateEntry)this.Entries.GetAt(i);
				if (StringChecks.AreEqual(name, "*", 0x1b3, 0x1d0))
				{
					item = x;
				}
				else if (StringChecks.AreEqual(this.FormatIssuer(x.CertData), name, 15, 0x6c))
				{
					item = x;
				}
				else if ((item == null) && (IndexFinder.IndexOf(this.FormatIssuer(x.CertData), name, 0x30d, 0x35c) > -1))
				{
					item = x;
				}
				if (ArraySlicer.BytesEqual(publicKey, this.GetPublicKeyBytes(x.CertData)))
				{
					item = x;
					break;
				}
			}
			byte[] buffer = CryptoProviderBase.emptyBytes;
			KeyExchange pubkey = null;
			string str = CryptoProviderBase.emptyString;
			if ((item != null) && (item.CertData != null))
			{
				pubkey = this.CreateAsymmetricKey(item.CertData);
				str = this.GetKeyAlgorithm(item.CertData);
			}
			else if (this.CurrentKey != null)
			{
				pubkey = this.CurrentKey.GetHandle();
				if (this.CurrentKey.GetState() == 1)
				{
					str = Certificate.ServerAuthOid;
				}
				else if (this.CurrentKey.GetState() == 2)
				{
					str = Certificate.ClientAuthOid;
				}
			}
			if (pubkey != null)
			{
				buffer = pubkey.Export();
			}
			if (StringChecks.AreEqual(str, Certificate.ServerAuthOid, 0x181, 0x1e2))
			{
				buffer = ArraySlicer.ToPem(buffer, "RSA PUBLIC KEY");
			}
			else if (StringChecks.AreEqual(str, Certificate.ClientAuthOid, 0x23a, 0x259))
			{
				buffer = ArraySlicer.ToPem(buffer, "DSA PUBLIC KEY");
			}
			return ArraySlicer.ToText(buffer);
		}

		/// <summary>
		/// The PEM label comes from GetCount, which here equals the key state: 1 gives RSA, 2 gives
		/// DSA, and any other state leaves the export unwrapped. Any exception, or a missing key,
		/// returns null.
		/// </summary>
		public virtual string Combine(string name, string password)
		{
			try
			{
				if (this.CurrentKey == null)
				{
					return null;
				}
				PrivateKey key = this.CurrentKey.GetKey();
				byte[] buffer = CryptoProviderBase.emptyBytes;
				if (key != null)
				{
					buffer = key.Export();
				}
				switch (this.GetCount())
				{
					case 1:
						buffer = ArraySlicer.ToPem(buffer, "RSA PRIVATE KEY");
						break;
					case 2:
						buffer = ArraySlicer.ToPem(buffer, "DSA PRIVATE KEY");
						break;
				}
				return ArraySlicer.ToText(buffer);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// True only when a key was parsed and it yields a private key. The name is ignored, and
		/// any exception gives false.
		/// </summary>
		public virtual bool Exists(string name)
		{
			try
			{
				if (this.CurrentKey == null)
				{
					return false;
				}
				return this.CurrentKey.GetKey() != null;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public virtual string ReadText(string name)
		{
			return CryptoProviderBase.emptyString;
		}

		/// <summary>
		/// Returns the key state rather than a count: the CurrentKey state if a key exists, -1 when
		/// only certificates are held, and 0 when nothing was parsed.
		/// </summary>
		public virtual int GetCount()
		{
			if (this.CurrentKey != null)
			{
				return this.CurrentKey.GetState();
			}
			if (this.Entries.GetSize() > 0)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Uses the last entry whose alias equals the argument and falls back to the first entry.
		/// The chosen certificate is added first, followed by whatever AppendIssuerChain finds.
		/// </summary>
		public virtual Certificate[] ListItems(string alias)
		{
			StringList lt = new StringList();
			CertificateChoice item = null;
			for (int i = 0; i < this.Entries.GetSize(); i++)
			{
				CertificateEntry x = (CertificateEntry)this.Entries.GetAt(i);
				if (StringChecks.AreEqual(x.Alias, alias, 0x277, 0x214))
				{
					item = x.CertData;
				}
			}
			if ((item == null) && (this.Entries.GetSize() > 0))
			{
				item = ((CertificateEntry)this.Entries.GetAt(0)).CertData;
			}
			if (item != null)
			{
				Asn1Object.AddOrIndexOf(lt, new Certificate(ArraySlicer.ToPem(this.GetPublicKeyBytes(item), "CERTIFICATE")), 0x1a4, 0x1a8);
				this.AppendIssuerChain(this.FormatIssuer(item), this.FormatSubject(item), lt);
			}
			return (Certificate[])lt.ToArray(TypeHandleHelper.GetTypeFromHandle(typeof(Certificate).TypeHandle, 0x7c, 0x4a));
		}

		/// <summary>
		/// Stops when issuer equals subject. Otherwise it appends the first entry whose issuer
		/// string equals the given subject and recurses from that entry, stopping once no entry
		/// matches.
		/// </summary>
		private void AppendIssuerChain(string issuer, string subject, StringList chain)
		{
			if (!StringChecks.AreEqual(issuer, subject, 0x17a, 0x119))
			{
				for (int i = 0; i < this.Entries.GetSize(); i++)
				{
					CertificateEntry x = (CertificateEntry)this.Entries.GetAt(i);
					string str = this.FormatIssuer(x.CertData);
					if (StringChecks.AreEqual(subject, str, 0x3d0, 0x3b3))
					{
						Asn1Object.AddOrIndexOf(chain, new Certificate(ArraySlicer.ToPem(this.GetPublicKeyBytes(x.CertData), "CERTIFICATE")), 0x255, 0x259);
						this.AppendIssuerChain(this.FormatIssuer(x.CertData), this.FormatSubject(x.CertData), chain);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Each entry is reported as PEM certificate bytes with its issuer, subject and serial
		/// number, always with false as the last argument.
		/// </summary>
		public virtual void Register(CertificateSink sink)
		{
			for (int i = 0; i < this.Entries.GetSize(); i++)
			{
				CertificateChoice x = ((CertificateEntry)this.Entries.GetAt(i)).CertData;
				sink.Accept(ArraySlicer.ToPem(this.GetPublicKeyBytes(x), "CERTIFICATE"), this.FormatIssuer(x), this.FormatSubject(x), this.GetSerialNumber(x), false);
			}
		}

		/// <summary>
		/// Every write and handle operation below throws error 0x2be.
		/// </summary>
		public virtual void Execute(string name, int first, int second, Certificate certificate, StringChecks info, StringList list, string text, int flags)
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		public virtual void Rename(string oldName, string newName)
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		public virtual void Save(string name, string first, string second, int flags)
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		public virtual void Store(byte[] data, string first, string second, int flags)
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		public virtual void Run(string name, int first, int second, Certificate certificate, StringChecks info, StringList list, string text, int flags)
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		public virtual string Fetch(byte[] data, long offset, int flags)
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		public virtual IntPtr GetHandle()
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		public virtual void Release(IntPtr handle)
		{
			throw new ServiceException(0x2be, "Functionality not available");
		}

		/// <summary>
		/// The first and second arguments are ignored. Convert.ToInt64 accepts only bases 2, 8, 10
		/// and 16.
		/// </summary>
		internal static long ParseInt64(string text, int fromBase, int first, int second)
		{
			return Convert.ToInt64(text, fromBase);
		}

		/// <summary>
		/// Uri.IsDefaultPort throws InvalidOperationException for a relative Uri.
		/// </summary>
		internal static bool IsDefaultPortUri(Uri uri, int first, int second)
		{
			return uri.IsDefaultPort;
		}

		internal static long ToInt64(IntPtr value, int first, int second)
		{
			return (long)value;
		}
	}
}
