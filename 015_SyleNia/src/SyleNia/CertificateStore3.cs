using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using SyleNia;

namespace SyleNia
{
	/// <summary>
	/// Implements a software-based certificate store.
	/// </summary>
	internal class CertificateStore3 : SocketSession, IFileSystemGateway
	{
		internal ObjectList pendingEntries;

		/// <summary>
		/// The RSA or DSA key loaded from the store, if any.
		/// </summary>
		protected internal KeyDataBase keyPair = null;
		
		/// <summary>
		/// A wildcard-containing subject name used to identify the certificate to open.
		/// </summary>
		protected internal string password = "";

		/// <summary>
		/// The password protecting the private key, if applicable.
		/// </summary>
		protected internal string storeAlias = "";
		
		/// <summary>
		/// All the certificates that have been found in the key store.
		/// </summary>
		protected internal ObjectList entries = new ObjectList();
		
		/// <summary>
		/// The subject name of the object's most recently loaded certificate.
		/// </summary>
		protected internal string subjectName = "";

		/// <summary>
		/// The type of store.
		/// </summary>
		protected internal int formatCode = 0;

		/// <summary>
		/// Data of the most recently returned certificate information.
		/// </summary>
		protected internal byte[] resultBytes = SessionBase.EmptyBytes;

		protected internal byte[] publicData = SessionBase.EmptyBytes;

		/// <summary>
		/// Raw key data loaded from the store.
		/// </summary>
		protected internal byte[] keyBytes = SessionBase.EmptyBytes;

		/// <summary>
		/// Main constructor.
		/// </summary>
		protected internal CertificateStore3() : base(new object()) {}

		/// <summary>
		/// Sets the subject name of the certificate that will be opened.
		/// </summary>
		/// <param name="o">The certificate's subject name.</param>
		public void SetPassword(string o)
		{
			// A lone "*" is stored as an empty string, so the match-anything value and an unset
			// value act alike for the key readers that receive it.
			password = ByteArrayHelper.Normalize(o);
			if ( OidMatcher.AreEqual(password, "*", 726, 695) )
				password = "";
		}
        
		/// <summary>
		/// Loads a certificate store.
		/// </summary>
		/// <param name="o">Store type.</param>
		/// <param name="z">Certificate store data.</param>
		/// <param name="aa">Certificate store password (if applicable).</param>
		public virtual void CreateStore(int o, byte[] z, string aa)
		{
			// The alias and format are recorded before parsing, because LoadStoreData reads
			// storeAlias to decide whether an unlabelled block is a private key.
			storeAlias = aa;
			formatCode = o;
			LoadStoreData(o, z);
		}

		/// <summary>
		/// This method does nothing.
		/// </summary>
		public virtual void CloseStore()
		{
		}

		/// <summary>
		/// Validates the incoming PEM data and reads the certificates and keys it holds.
		/// Different keystore formats correspond with different packing of PEM data.
		/// </summary>
		/// <param name="o">The store type.</param>
		/// <param name="z">The certificate data for the store.</param>
		private void LoadStoreData(int o, byte[] z)
		{
			// Store types 6 and 8 always treat the data as a file path, and type 10 does so only
			// when the text passes IsIPAddressString; the file's contents then replace the data
			// before parsing.
			object aa = ByteArrayHelper.GetString(z);
			if ( o == 6 || o == 8
				|| ( o == 10 && SystemHelpers2.IsIPAddressString(aa as string) ) )
			{
				z = PemCodec.ReadAllFileBytes(aa as string);
				aa = ByteArrayHelper.GetString(z);
			}
			
			// Turn unstructured source into individual data blocks.
			object ab = PemCodec.PrivateKeyRegex.Match((string)aa);
			if ( ((MatchReader)ab).HasMatch() )
				do
				{
					// Group 0 is the whole matched block, group 3 the type label, groups 5 and 7
					// the format and packing words, group 8 the header lines and group 9 the
					// encoded body.
					string ag = ((MatchReader)ab).GetGroupValue(0);
					string ah = ((MatchReader)ab).GetGroupValue(3);
					string ai = ((MatchReader)ab).GetGroupValue(5);
					string aj = ((MatchReader)ab).GetGroupValue(7);
					object ak = ((MatchReader)ab).GetGroupValue(8);
					object ao = ((MatchReader)ab).GetGroupValue(9);

					// The block carries no type label.
					if ( ah == null || CharReader.GetStringLength(ah, 1020, '\u03BD') == 0 )
					{
						switch (o)
						{
							case 6:
							case 7:
							case 8:
							case 9:
								throw new SslChainException(271, "Cannot open certificate store: public key encoding method is unknown.");
							
							case 10:
								// For type 10, an unlabelled block gets its format string by
								// prefixing "SSH2 " to the packing word, which ReadKeyBytes then
								// matches against its SSH2 branches.
								ai = DsaKeyBase.JoinStrings("SSH2 ", aj, 529, '\u0225');
								break;
						}
						// A block with no type label is read as a private key when a store
						// password was given and as a public key otherwise, so the password alone
						// decides the key kind here.
						if ( storeAlias != null && CharReader.GetStringLength(storeAlias, 145, '\u00D0') > 0 )
							aj = "PRIVATE";
						else
							aj = "PUBLIC";					
					}

					// Certificate.
					if ( ah != null && TextCodec.EqualsIgnoreCase(ah, "CERTIFICATE") )
					{
						CertificateEntry ap = new CertificateEntry();
						ap.Certificate = ParseCertificate(PemCodec.TrimLeadingZero(ByteArrayHelper.GetBytes((string)ao)));
						Md5HmacKey.AppendToList<ArrayList, object>(entries, ap, 179, 150);
					}
					// Key.
					else
					{
						// Only public-key blocks keep their full matched text in keyBytes;
						// GetCertificateInfo later reports these bytes and hashes them in place of
						// certificate data.
						if ( ByteArrayHelper.EqualsText(aj, "PUBLIC") )
							keyBytes = ByteArrayHelper.GetBytes(ag);
						// Each key block replaces keyPair, so when the data holds several keys
						// only the last one parsed is kept.
						keyPair = ReadKey(ao as string, storeAlias, ak as string, aj, ai, password);
					}
				}
				while (((MatchReader)ab).MoveNextMatch());
			else
			{
				// Store data holding a single certificate.
				if ( o == 8 || o == 9 )
				{
					try
					{
						CertificateEntry ap = new CertificateEntry();
						ap.Certificate = ParseCertificate(PemCodec.TrimLeadingZero(z));
						Md5HmacKey.AppendToList<ArrayList, object>(entries, ap, 777, 812);
					}
					catch (SslChainException aq)
					{
						throw new SslChainException(aq, 271, "Invalid certificate.");
					}
				}
				else
				{
					// SSH2 public key data.
					if ( o == 10 )
					{
						// If the text matches the SSH key pattern, only group 2 is kept as the key
						// body; otherwise the raw input bytes are parsed as they stand.
						ab = PemCodec.SshKeyRegex.Match((string)aa);
						if ( ((MatchReader)ab).HasMatch() )
						{
							aa = ((MatchReader)ab).GetGroupValue(2);
							z = ByteArrayHelper.GetBytes((string)aa);
						}
						keyBytes = z;
						keyPair = ReadKeyBytes(z, "", "", "PUBLIC", "SSH2 PUBLIC", password);
					}
					else
					{
						// Store types that are not 8, 9 or 10 must contain at least one PEM block,
						// or loading fails here.
						throw new SslChainException(271, "Cannot open certificate store: could not read store data.");
					}
				}
			}
		}

		/// <summary>
		/// Decodes a certificate from the specified data.
		/// </summary>
		/// <param name="o">The certificate data.</param>
		private ExtendedCertificateOrCertificate ParseCertificate(byte[] o)
		{
			AsnExtendedElement z = new ExtendedCertificateOrCertificate();
			(z as ExtendedCertificateOrCertificate).DecodeBytes(o);
			return (ExtendedCertificateOrCertificate)z;
		}
        
		/// <summary>
		/// Performs key data validation and returns the key it holds.
		/// </summary>
		/// <param name="o">PEM data sequences forming a public/private key pair.</param>
		/// <param name="z">Password protecting the encrypted key.</param>
		/// <param name="aa">PEM header lines of the key.</param>
		/// <param name="ab">String describing the packing format.</param>
		/// <param name="ag">String describing the key format.</param>
		/// <param name="ah">Wildcard-containing subject name to match.</param>
		private static KeyDataBase ReadKey(string o, string z, string aa, string ab, string ag, string ah)
		{
			return ReadKeyBytes(ByteArrayHelper.GetBytes(o), z, aa, ab, ag, ah);
		}
		
		/// <summary>
		/// Performs key data validation and returns the key it holds.
		/// </summary>
		/// <param name="o">Key data.</param>
		/// <param name="z">Password protecting the encrypted key.</param>
		/// <param name="aa">PEM header lines of the key.</param>
		/// <param name="ab">String describing the packing format.</param>
		/// <param name="ag">String describing the key format.</param>
		/// <param name="ah">Wildcard-containing subject name to match.</param>
		private static KeyDataBase ReadKeyBytes(byte[] o, string z, string aa, string ab, string ag, string ah)
		{
			// Initialization vector.
			Array ai = null;
			// Decryption method.
			string aj = null;
			// Whether we're loading a private key - false means public key.
			bool ak = ab != null && TextCodec.EqualsIgnoreCase(ab, "PRIVATE");
			// Key object we'll be returning to the caller.
			object ao = null;
			// Header lines are optional; when they are missing, the cipher name and IV stay null
			// and the later decrypt call gets nulls.
			if ( aa != null && CharReader.GetStringLength(aa, 956, '\u03FD') > 0 )
			{
				object ap = PemCodec.PemHeaderRegex.Match(aa);
				if ( (ap as MatchReader).HasMatch() )
					do
					{
						string aq = ((MatchReader)ap).GetGroupValue(1);
						string ar = ((MatchReader)ap).GetGroupValue(2);
						if ( ar != null && CharReader.GetStringLength(ar, 574, '\u027F') > 0 )
						{
							ar = ToStringValue.Trim(ar, '\u0360', 864);
							// The key is encrypted.
							if ( TextCodec.EqualsIgnoreCase(aq, "DEK-Info") )
							{
								// DEK-Info holds "cipher,iv-hex"; only the first 8 bytes of the
								// decoded IV are kept, which matches the block size of a 64-bit
								// cipher such as DES or Triple DES.
								string[] @as = ByteArrayHelper.Split(ar, ",", true) as string[];
								aj = @as[0];
								ai = ByteArrayHelper.Take(8, ByteArrayHelper.GetBytes(@as[1]));
							}
						}
					}
					while ( (ap as MatchReader).MoveNextMatch() );
			}
			
			o = PemCodec.TrimLeadingZero(o);
			// SSH2 encrypted private keys.
			if ( TextCodec.EqualsIgnoreCase(ag, "SSH2 ENCRYPTED PRIVATE") )
			{
				PacketBuffer at = new PacketBuffer(o);
				// Check the SSH2 magic number.
				if ( at.ReadInt32() != 1064303083 )
				{
					object au = WideKeyCipher.ConcatThree("Cannot open certificate store: invalid header in \"", ag, "\" data.", 759, '\u02B8');
					throw new SslChainException(271, au as string);
				}
				
				// The total-length field is read only to move past it; the key type and cipher
				// name come next, and then the encrypted block.
				int av = at.ReadInt32();
				object aw = at.ReadPlainString();
				aj = at.ReadPlainString();
				o = at.ReadBlock();
				// The SSH2 path passes no IV and the flag true, while the PEM path passes the
				// DEK-Info IV and false, so the decryptor is told which layout it is handling.
				o = PemCodec.DecryptTripleDes(o, z, aj, null, true);
				aw = Win32ServiceMonitor.NormalizeDirectory((string)aw, 452, 450);
				// The algorithm is chosen by the prefix of the normalized key-type string, so
				// suffixes after these prefixes are accepted.
				if ( MatchReader.StartsWithValue(aw as string, "if-modn{sign{rsa", '\u00AE', '\u00CD') )
					ao = new RsaKeyFromStream(o, ah);
				else
				{
					if ( MatchReader.StartsWithValue(aw as string, "dl-modp{sign{dsa", '\u016B', '\u0108') )
						ao = new EncryptedKeyReader(o, ah);
				}
			}
			else
			{
				if ( TextCodec.EqualsIgnoreCase(ag, "SSH2 PUBLIC") )
				{
					PacketBuffer ax = new PacketBuffer(o);
					string by = "";
					// A failure to read the algorithm name is wrapped with a message hinting at
					// bad PEM encoding, and the original error is kept as its cause.
					try
					{
						by = ax.ReadPlainString();
					}
					catch (SslChainException eh)
					{
						object @do = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
						throw new SslChainException(eh, 271, (string)@do);
					}
					if ( TextCodec.EqualsIgnoreCase(by, "ssh-rsa") )
						ao = new SimpleRsaKey(ax, ah);
					else
					{
						if ( TextCodec.EqualsIgnoreCase(by, "ssh-dss") )
							ao = new DecodedKeyReader(ax, ah);
						else
						{
							object @do = "Cannot open certificate store: unrecognized SSH public key algorithm.";
							throw new SslChainException(271, (string)@do);
						}
					}
				}
				else
				{
					if ( ak )
					{
						// Private key data always passes through the decrypt call, even when no
						// DEK-Info header gave a cipher name or IV.
						o = PemCodec.DecryptTripleDes(o, z, aj, ai as byte[], false);
						if ( TextCodec.EqualsIgnoreCase(ag, "RSA PRIVATE") )
							ao = new EncryptedRsaKey(o, ah);
						else
						{
							if ( TextCodec.EqualsIgnoreCase(ag, "DSA PRIVATE") )
								ao = new DsaKey(o, ah);
						}
					}
					else
					{
						if ( TextCodec.EqualsIgnoreCase(ag, "RSA PUBLIC") )
							ao = new PublicRsaKey(o, ah);
						else
						{
							if ( TextCodec.EqualsIgnoreCase(ag, "DSA PUBLIC") )
								ao = new DsaKeyDecoder(o, ah);
						}
					}
				}
			}
			// Any format string that no branch recognised leaves ao null and ends here, so public
			// keys with unknown formats also get the "private key format" message.
			if ( ao == null )
			{
				object @do = "Cannot open certificate store: the private key format is unknown.";
				throw new SslChainException(271, (string)@do);
			}
			return (KeyDataBase)ao;
		}

		/// <summary>
		/// Finds a certificate matching the subject name and returns its details.
		/// </summary>
		/// <param name="o">string containing the subject name of the cert to look up, or
		/// "*" for the first matching cert.</param>
		/// <param name="z">Byte array representing the Certificate value.</param>
		public virtual EntryMetadata GetCertificateInfo(string o, byte[] z)
		{
			object aa = null;
			int ab;
			
			// Every entry is checked and later matches overwrite earlier ones: "*" picks the last
			// entry, an exact name wins over a substring match, and equal encoded bytes override
			// both.
			for (ab = 0; ab < entries.GetCount(); ++ab)
			{
				object ag = (CertificateEntry)entries.GetValue(ab);
				string ah = GetIssuerName(((CertificateEntry)ag).Certificate);
				if ( OidMatcher.AreEqual(o, "*", 99, 2) )
				{
					aa = ag as CertificateEntry;
				}
				else
				{
					if ( ByteArrayHelper.EqualsText(ah, o) )
						aa = (CertificateEntry)ag;
					else
					{
						// A substring match is used only until some entry has been chosen, so the
						// first partial match holds unless an exact or byte match comes later.
						if ( !(aa is CertificateEntry) && CertificateCodec.IndexOfText(Win32ServiceMonitor.NormalizeDirectory(ah, 858, 860), Win32ServiceMonitor.NormalizeDirectory(o, 699, 701), 811, 832) > -1 )
							aa = (CertificateEntry)ag;
					}
				}
				if ( ByteArrayHelper.ArraysEqual(z, GetCertBytes(((CertificateEntry)ag).Certificate)) )
					aa = (CertificateEntry)ag;
			}
			
			object ai = new EntryMetadata();
			// When public key bytes were loaded, they take priority: no certificate details are
			// filled in, and the fingerprints are computed over the key body.
			if ( keyBytes != null && keyBytes.Length > 0 )
			{
				(ai as EntryMetadata).SetPayload(keyBytes);
				if ( keyPair.GetKeyType() == 1 )
					(ai as EntryMetadata).SetLabel("RSA_RSA");
				else
				{
					if ( keyPair.GetKeyType() == 2 )
						(ai as EntryMetadata).SetLabel("X957_DSA");
				}
			
				Array aj = SessionBase.EmptyBytes;
				// keyBytes holding a PEM block is decoded before hashing; bare bytes only lose a
				// leading zero byte, so both forms hash the same key body.
				object ak = PemCodec.PrivateKeyRegex.Match(ByteArrayHelper.ToText(keyBytes));
				if ( (ak as MatchReader).HasMatch() )
					aj = PemCodec.DecryptPemPayload(keyBytes);
				else
					aj = PemCodec.TrimLeadingZero(keyBytes);
					
				(ai as EntryMetadata).SetTag(PemCodec.ComputeSha1Hex("MD5", aj as byte[]));
				(ai as EntryMetadata).SetSource(PemCodec.ComputeSha1Hex("SHA1", aj as byte[]));
			}
			else
			{
				if ( aa as CertificateEntry != null )
				{
					subjectName = GetIssuerName(((CertificateEntry)aa).Certificate);
					Array ao = GetCertBytes(((CertificateEntry)aa).Certificate);
					(ai as EntryMetadata).SetPayload(ao as byte[]);
					(ai as EntryMetadata).SetTitle(GetNotBefore(((CertificateEntry)aa).Certificate));
					(ai as EntryMetadata).SetComment(GetNotAfter((aa as CertificateEntry).Certificate));
					(ai as EntryMetadata).SetExtras(GetExtensions(((CertificateEntry)aa).Certificate));
					(ai as EntryMetadata).SetName(GetSubjectName(((CertificateEntry)aa).Certificate));
					(ai as EntryMetadata).SetKeyword((aa as CertificateEntry).Alias);
					(ai as EntryMetadata).SetLabel(this.GetKeyAlgorithm(((CertificateEntry)aa).Certificate));
					(ai as EntryMetadata).SetRevision(this.GetKeySize(((CertificateEntry)aa).Certificate));
					(ai as EntryMetadata).SetSubject(GetSerialHex(((CertificateEntry)aa).Certificate));
					(ai as EntryMetadata).SetAlias(GetSignatureAlgorithm((aa as CertificateEntry).Certificate));
					(ai as EntryMetadata).SetDetail(subjectName);
					(ai as EntryMetadata).SetTag(PemCodec.ComputeSha1Hex("MD5", ao as byte[]));
					(ai as EntryMetadata).SetSource(PemCodec.ComputeSha1Hex("SHA1", ao as byte[]));
					(ai as EntryMetadata).SetOwner(GetVersionString(((CertificateEntry)aa).Certificate));
				}
				else
				{
					// Finding no certificate is an error only when no key was loaded either; with
					// a key present, empty metadata is returned.
					if ( keyPair == null )
						throw new SslChainException(272, "Cannot find specified certificate.");
				}
			}
			// The payload of the latest lookup is cached in resultBytes, and it is null or empty
			// when nothing matched.
			resultBytes = (ai as EntryMetadata).GetPayload();
			return ai as EntryMetadata;
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		/// <param name="o">Name of the filter to apply.</param>
		public virtual void RemoveCertificates(string o)
		{
			throw new SslChainException(702, "Not implemented.");
		}

		/// <summary>
		/// Returns the encoded form of a certificate.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal byte[] GetCertBytes(ExtendedCertificateOrCertificate o)
		{
			return (byte[])ByteArrayHelper.CopyOf(o.EncodeToBytes());
		}

		/// <summary>
		/// Returns the start of a certificate's validity period.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetNotBefore(ExtendedCertificateOrCertificate o)
		{
			// The validity start is read from the first date segment and formatted as in
			// "05-Mar-2024 14:07:00".
			DateTime z = DateValue.ParseDate(o.Certificate.TbsCertificate.PublicKey.FirstSegment.ErrorCode);
			return (string)DateValue.FormatOffsetCompact(z, "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Returns the end of a certificate's validity period.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetNotAfter(ExtendedCertificateOrCertificate o)
		{
			DateTime z = DateValue.ParseDate(o.Certificate.TbsCertificate.PublicKey.SecondSegment.ErrorCode);
			return (string)DateValue.FormatOffsetCompact(z, "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Returns the extensions of a certificate.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal ObjectList GetExtensions(ExtendedCertificateOrCertificate o)
		{
			ObjectList z = new ObjectList();
			// Extensions are decoded only when the implicit extensions element is present;
			// otherwise an empty list is returned.
			if ( o.Certificate.TbsCertificate.Extensions.Implicit )
			{
				SerializerList aa = new SerializerList();
				aa.DecodeBytes(o.Certificate.TbsCertificate.Extensions.Payload);
				for (int ab = 0; ab < aa.Items.GetCount(); ab++)
				{
					CompositeSerializer ag = (CompositeSerializer)aa.Items.GetValue(ab);
					Md5HmacKey.AppendToList<ArrayList, object>(z, new NamedBlob(ag.Header.Value, ag.Footer.Strict), 502, 467);
				}
			}
			return z;
		}

		/// <summary>
		/// Returns the distinguished name of a certificate's issuer.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetSubjectName(ExtendedCertificateOrCertificate o)
		{
			ObjectList z = o.Certificate.TbsCertificate.Issuer.Content.Value as ObjectList;
			string aa = "";
			for (int ab = 0; ab < z.GetCount(); ab++)
			{
				RdnSequence ag = (RdnSequence)z.GetValue(ab);
				ObjectList ah = ag.Items as ObjectList;
				for (int ai = 0; ai < ah.GetCount(); ai++)
				{
					RelativeDistinguishedName aj = (RelativeDistinguishedName)ah.GetValue(ai);
					string ak = aj.AttributeTypeValue.Value as string;
					string ao;
					// Tag 30 is the ASN.1 BMPString type, which holds UTF-16 big-endian text;
					// other string types are decoded with the default text conversion.
					if ( aj.Attribute.Tag == 30 )
						ao = ByteArrayHelper.DecodeText(aj.Attribute.Payload, "UTF-16BE");
					else
						ao = ByteArrayHelper.GetString(aj.Attribute.Payload);
					// A value containing a comma is put in quotes so it does not split the ",
					// "-joined name, as in O="Acme, Inc".
					if ( SerializerList.FindIndex(ao, ',', 886, 893) >= 0 )
						ao = WideKeyCipher.ConcatThree("\"", ao, "\"", 596, '\u021B') as string;
					// Known attribute OIDs are swapped for their short names, such as CN; unknown
					// OIDs stay in dotted form.
					if ( PemCodec.GetOidName(ak) != null )
						ak = PemCodec.GetOidName(ak);
					aa = ExtKeyUsage.JoinStrings(new string[] { aa, CharReader.GetStringLength(aa, 649, '\u02C8') > 0 ? ", " : "", ak, "=", ao }, '\u030B', '\u0319');
				}
			}
			return aa;
		}

		/// <summary>
		/// Returns a certificate's public key in PEM form.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal static string GetPublicKeyPem(ExtendedCertificateOrCertificate o)
		{
			Array z = o.Certificate.TbsCertificate.SubjectPublicKey.EncodeToBytes();
			string aa = o.Certificate.TbsCertificate.SubjectPublicKey.AlgorithmId.Oid.Value as string;
			// Only RSA and DSA keys are wrapped as PEM; any other algorithm gives back the raw
			// encoded key turned into a string.
			if ( OidMatcher.AreEqual(aa, "1.2.840.113549.1.1.1", 803, 834) )
				z = ByteArrayHelper.ToPem(z as byte[], "RSA PUBLIC KEY");
			else
			{
				if ( OidMatcher.AreEqual(aa, "1.2.840.10040.4.1", 610, 515) )
					z = ByteArrayHelper.ToPem((byte[])z, "DSA PUBLIC KEY");
			}
			return ByteArrayHelper.GetString((byte[])z);
		}

		/// <summary>
		/// Returns the name of a certificate's key algorithm.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetKeyAlgorithm(ExtendedCertificateOrCertificate o)
		{
			string z = o.Certificate.TbsCertificate.SubjectPublicKey.AlgorithmId.Oid.Value as string;
			string aa;
			if ( OidMatcher.AreEqual(z, "1.2.840.113549.1.1.1", 783, 878) )
				aa = "RSA_RSA";
			else
			{
				if ( OidMatcher.AreEqual(z, "1.2.840.10040.4.1", 107, 10) )
					aa = "X957_DSA";
				else
					aa = "";
			}
			return aa;
		}

		/// <summary>
		/// Returns the size in bits of a certificate's key.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal int GetKeySize(ExtendedCertificateOrCertificate o)
		{
			object z = o.Certificate.TbsCertificate.SubjectPublicKey.Content;
			int aa;
			// An RSA key is measured by its first segment, the modulus; any other octet-string key
			// is measured by its value; all other keys give 0.
			if ( z is RsaKeyCodec )
				aa = this.GetRoundedBitLength(((RsaKeyCodec)z).FirstSegment.content);
			else
			{
				if ( z is AsnOctetElement )
					aa = this.GetRoundedBitLength(((AsnOctetElement)z).content);
				else
					aa = 0;
			}
			return aa;
		}

		/// <summary>
		/// Returns the bit length of a number, rounded up to whole bytes.
		/// </summary>
		/// <param name="o">The number's bytes.</param>
		private int GetRoundedBitLength(byte[] o)
		{
			int z = new BigNumber(o).BitLength();
			// The size is rounded up to whole bytes: a 2047-bit modulus gives (2047+7)/8*8 = 2048,
			// and 1024 stays 1024.
			return (z + 7) / 8 * 8;
		}

		/// <summary>
		/// Returns a certificate's serial number in hexadecimal form.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetSerialHex(ExtendedCertificateOrCertificate o)
		{
			byte[] z = o.Certificate.TbsCertificate.SerialNumber.Content as byte[];
			// The serial is parsed as a positive number, so the sign byte is dropped.
			string aa = EntryNameHelper.Format(new BigNumber(1, z).ToRadixString(16), 240, 207);
			// Leading zeros are added back until the text has two hex digits per stored byte; the
			// bytes 00 0A give "A", which is padded to "000A".
			for (int ab = CharReader.GetStringLength(aa, 799, '\u035E'); ab < z.Length * 2; ab++)
				aa = DsaKeyBase.JoinStrings("0", aa, 209, '\u00E5');
			return aa;
		}

		/// <summary>
		/// Returns the name of a certificate's signature algorithm.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetSignatureAlgorithm(ExtendedCertificateOrCertificate o)
		{
			string z = o.Certificate.SignatureAlgorithm.Oid.Value as string;
			string aa;
			if ( OidMatcher.AreEqual(z, "1.3.14.3.2.29", 484, 389) )
				aa = "sha1RSA";
			else
			{
				if ( OidMatcher.AreEqual(z, "1.2.840.113549.1.1.5", 170, 203) )
					aa = "RSA_SHA1RSA";
				else
				{
					if ( OidMatcher.AreEqual(z, "1.2.840.10040.4.3", 296, 329) )
						aa = "DATA_STRUCTURE";
					else
						aa = z;
				}
			}
			return aa;
		}

		/// <summary>
		/// Returns the distinguished name of a certificate's subject.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetIssuerName(ExtendedCertificateOrCertificate o)
		{
			ObjectList z = o.Certificate.TbsCertificate.Subject.Content.Value as ObjectList;
			string aa = "";
			for (int ab = 0; ab < z.GetCount(); ab++)
			{
				RdnSequence ag = (RdnSequence)z.GetValue(ab);
				ObjectList ah = ag.Items as ObjectList;
				for (int ai = 0; ai < ah.GetCount(); ai++)
				{
					RelativeDistinguishedName aj = (RelativeDistinguishedName)ah.GetValue(ai);
					string ak = aj.AttributeTypeValue.Value as string;
					string ao;
					if ( aj.Attribute.Tag == 30 )
						ao = ByteArrayHelper.DecodeText(aj.Attribute.Payload, "UTF-16BE");
					else
						ao = ByteArrayHelper.GetString(aj.Attribute.Payload);
					if ( SerializerList.FindIndex(ao, ',', 291, 296) >= 0 )
						ao = WideKeyCipher.ConcatThree("\"", ao, "\"", 308, '\u017B') as string;
					if ( PemCodec.GetOidName(ak) != null )
						ak = PemCodec.GetOidName(ak);
					aa = ExtKeyUsage.JoinStrings(new string[] { aa, CharReader.GetStringLength(aa, 1015, '\u03B6') > 0 ? ", " : "", ak, "=", ao }, '\u01B7', '\u01A5');
				}
			}
			return aa;
		}

		/// <summary>
		/// Returns a certificate's version.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal string GetVersionString(ExtendedCertificateOrCertificate o)
		{
			string z;
			// The stored version number is zero-based: 0 means V1 and 2 means V3; values outside
			// that range give an empty string.
			switch (((IdentityReader)o.Certificate.TbsCertificate.VersionTag.Inner).Number)
			{
				case 0:
					z = "V1";
					break;
				case 1:
					z = "V2";
					break;
				case 2:
					z = "V3";
					break;
				default:
					z = "";
					break;
			}
			return z;
		}

		/// <summary>
		/// Returns the private key loaded from the store, if any.
		/// </summary>
		public virtual IPrivateKey GetCryptoKey(string o, string z)
		{
			IByteSource aa;
			if ( keyPair != null )
				aa = keyPair.GetPrimaryKey();
			else
				aa = null;
			return aa as IPrivateKey;
		}

		/// <summary>
		/// Returns the public key loaded from the store, or that of the certificate
		/// matching the subject name.
		/// </summary>
		public virtual PublicKey2 GetPublicCryptoKey(string o, byte[] z)
		{
			object ah;
			if ( keyPair != null )
				ah = keyPair.GetSecondaryKey();
			else
			{
				object aa = null;
				for (int ab = 0; ab < entries.GetCount(); ab++)
				{
					object ag = (CertificateEntry)entries.GetValue(ab);
					// The matching rules are the same as in GetCertificateInfo, except that the
					// substring test here uses the names without normalizing them.
					if ( OidMatcher.AreEqual(o, "*", 219, 186) )
						aa = ag as CertificateEntry;
					else
					{
						if ( OidMatcher.AreEqual(GetIssuerName((ag as CertificateEntry).Certificate), o, 602, 571) )
							aa = (CertificateEntry)ag;
						else
						{
							if ( !(aa is CertificateEntry) && CertificateCodec.IndexOfText(GetIssuerName(((CertificateEntry)ag).Certificate), o, 336, 315) > -1 )
								aa = (CertificateEntry)ag;
						}
					}
					if ( ByteArrayHelper.ArraysEqual(z, GetCertBytes(((CertificateEntry)ag).Certificate)) )
						aa = (CertificateEntry)ag;
				}
				// When no certificate matches, the result is null rather than an error.
				ah = aa is CertificateEntry ? BuildPublicKey(((CertificateEntry)aa).Certificate) : null;
			}
			return (PublicKey2)ah;
		}

		/// <summary>
		/// Builds the public key object of a certificate.
		/// </summary>
		/// <param name="o">The certificate.</param>
		protected internal PublicKey2 BuildPublicKey(ExtendedCertificateOrCertificate o)
		{
			if ( o == null )
				return null;
			IByteSource z = null;
			object aa = o.Certificate.TbsCertificate.SubjectPublicKey.Content;
			object ab;
			try
			{
				if ( aa is RsaKeyCodec )
				{
					ab = KeyAlgorithmFactory.GetInstance("RSA");
					BigNumber ag = new BigNumber(1, ((RsaKeyCodec)aa).FirstSegment.content);
					BigNumber ah = new BigNumber(1, ((RsaKeyCodec)aa).SecondSegment.content);
					z = (ab as KeyAlgorithmFactory).CreatePublicKey(new RsaPublicKeySpec(ag, ah));
				}
				else
				{
					if ( aa is AsnOctetElement )
					{
						FileInfoNode ai = new FileInfoNode();
						ai.DecodeBytes(o.Certificate.TbsCertificate.SubjectPublicKey.AlgorithmId.Parameters.EncodeToBytes());
						BigNumber aj = new BigNumber(1, ((AsnOctetElement)aa).content);
						BigNumber ak = new BigNumber(1, ai.HeaderPart.content);
						BigNumber ao = new BigNumber(1, ai.BodyPart.content);
						BigNumber ap = new BigNumber(1, ai.FooterPart.content);
						object aq = new DsaParameterKeySpec(aj, ak, ao, ap);
						ab = KeyAlgorithmFactory.GetInstance("DSA");
						z = (ab as KeyAlgorithmFactory).CreatePublicKey((KeySpec)aq);
					}
				}
			}
			catch (Exception)
			{
				throw new SslChainException(280, "Could not validate key data.");
			}
			return z as PublicKey2;
		}

		/// <summary>
		/// Returns the public key of the matching certificate, or the loaded key, in PEM form.
		/// </summary>
		public virtual string GetPublicKeyPem(string o, byte[] z)
		{
			object aa = null;
			for (int ab = 0; ab < entries.GetCount(); ab++)
			{
				object ag = (CertificateEntry)entries.GetValue(ab);
				if ( OidMatcher.AreEqual(o, "*", 448, 417) )
					aa = (CertificateEntry)ag;
				else
				{
					if ( OidMatcher.AreEqual(GetIssuerName((ag as CertificateEntry).Certificate), o, 560, 593) )
						aa = ag as CertificateEntry;
					else
					{
						if ( !(aa is CertificateEntry) && CertificateCodec.IndexOfText(GetIssuerName((ag as CertificateEntry).Certificate), o, 954, 977) > -1 )
							aa = (CertificateEntry)ag;
					}
				}
				if ( ByteArrayHelper.ArraysEqual(z, GetCertBytes((ag as CertificateEntry).Certificate)) )
					aa = ag as CertificateEntry;
			}

			Array ah = SessionBase.EmptyBytes;
			object ai = null;
			string aj = "";
			// A matching certificate takes priority over the loaded key, which is the reverse of
			// GetPublicCryptoKey.
			if ( aa is CertificateEntry && ((CertificateEntry)aa).Certificate != null )
			{
				ai = BuildPublicKey(((CertificateEntry)aa).Certificate);
				aj = this.GetKeyAlgorithm(((CertificateEntry)aa).Certificate);
			}
			else
			{
				if ( keyPair != null )
				{
					ai = keyPair.GetSecondaryKey();
					if ( keyPair.GetKeyType() == 1 )
						aj = "RSA_RSA";
					else
					{
						if ( keyPair.GetKeyType() == 2 )
							aj = "X957_DSA";
					}
				}
			}
			if ( ai as PublicKey2 != null )
				ah = (ai as PublicKey2).GetEncoded();
			// An unknown algorithm leaves the encoded bytes unwrapped, and when no key was found
			// the result is built from an empty array.
			if ( OidMatcher.AreEqual(aj, "RSA_RSA", 263, 358) )
				ah = ByteArrayHelper.ToPem((byte[])ah, "RSA PUBLIC KEY");
			else
			{
				if ( OidMatcher.AreEqual(aj, "X957_DSA", 225, 128) )
					ah = ByteArrayHelper.ToPem((byte[])ah, "DSA PUBLIC KEY");
			}
			return ByteArrayHelper.GetString((byte[])ah);
		}

		/// <summary>
		/// Returns the loaded private key in PEM form, or null if there is none.
		/// </summary>
		public virtual string GetPrivateKeyPem(string o, string z)
		{
			try
			{
				if ( keyPair == null )
					return null;
				IByteSource aa = keyPair.GetPrimaryKey();
				object ab = SessionBase.EmptyBytes;
				if ( (IPrivateKey)aa != null )
					ab = ((IPrivateKey)aa).GetEncoded();
				// The PEM label follows GetStatus, so type 1 gives RSA and type 2 gives DSA; other
				// types return the DER bytes as a string.
				switch (GetStatus())
				{
					case 1:
						ab = ByteArrayHelper.ToPem(ab as byte[], "RSA PRIVATE KEY");
						break;
					case 2:
						ab = ByteArrayHelper.ToPem(ab as byte[], "DSA PRIVATE KEY");
						break;
				}
				return ByteArrayHelper.GetString((byte[])ab);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns whether a private key has been loaded.
		/// </summary>
		public virtual bool HasPrivateKey(string o)
		{
			try
			{
				if ( keyPair == null )
					return false;
				// A loaded public-only key returns false, because only the primary (private) part
				// is checked.
				return keyPair.GetPrimaryKey() != null;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns an empty name; this store has no key containers.
		/// </summary>
		public virtual string GetKeyContainerName(string o)
		{
			return "";
		}

		/// <summary>
		/// Returns the type of the loaded key, -1 if only certificates are loaded, or 0 if the store is empty.
		/// </summary>
		public virtual int GetStatus()
		{
			int o;
			if ( keyPair != null )
				o = keyPair.GetKeyType();
			else
			{
				if ( entries.GetCount() > 0 )
					o = -1;
				else
					o = 0;
			}
			return o;
		}

		/// <summary>
		/// Returns the certificate with the given alias, or the first one, followed by its issuers.
		/// </summary>
		public virtual X509Certificate3[] FindCertificates(string o)
		{
			ObjectList z = new ObjectList();
			ExtendedCertificateOrCertificate aa = null;
			for (int ab = 0; ab < entries.GetCount(); ab++)
			{
				CertificateEntry ag = (CertificateEntry)entries.GetValue(ab);
				// Later entries with the same alias overwrite earlier ones, and if nothing matches
				// the first entry is used.
				if ( OidMatcher.AreEqual(ag.Alias, o, 915, 1010) )
					aa = ag.Certificate;
			}
			if ( aa == null && entries.GetCount() > 0 )
				aa = ((CertificateEntry)entries.GetValue(0)).Certificate;
			if ( aa != null )
			{
				Md5HmacKey.AppendToList<ArrayList, object>(z, new X509Certificate3(ByteArrayHelper.ToPem(GetCertBytes(aa), "CERTIFICATE")), 713, 748);
				AddIssuerChain(GetIssuerName(aa), GetSubjectName(aa), z);
			}
			return (X509Certificate3[])z.ToArray(typeof(X509Certificate3));
		}

		/// <summary>
		/// Adds the issuers of a certificate to the list, up to a self-signed one.
		/// </summary>
		/// <param name="o">Subject name of the current certificate.</param>
		/// <param name="z">Issuer name of the current certificate.</param>
		/// <param name="aa">The list to add to.</param>
		private void AddIssuerChain(string o, string z, ObjectList aa)
		{
			// The recursion ends at a self-signed certificate, where subject equals issuer. A
			// cycle of distinct certificates that issue each other would never reach this stop.
			if ( OidMatcher.AreEqual(o, z, 169, 200) )
				return;
			for (int ab = 0; ab < entries.GetCount(); ab++)
			{
				CertificateEntry ag = (CertificateEntry)entries.GetValue(ab);
				string ah = GetIssuerName(ag.Certificate);
				// The first entry whose subject equals the wanted issuer is added, and the search
				// then goes on from that certificate.
				if ( OidMatcher.AreEqual(z, ah, 924, 1021) )
				{
					Md5HmacKey.AppendToList<ArrayList, object>(aa, new X509Certificate3(ByteArrayHelper.ToPem(GetCertBytes(ag.Certificate), "CERTIFICATE")), 552, 525);
					AddIssuerChain(GetIssuerName(ag.Certificate), GetSubjectName(ag.Certificate), aa);
					return;
				}
			}
		}

		/// <summary>
		/// Reports every certificate in the store.
		/// </summary>
		public virtual void EnumerateCertificates(CertificateStore2 o)
		{
			for (int z = 0; z < entries.GetCount(); z++)
			{
				ExtendedCertificateOrCertificate aa = ((CertificateEntry)entries.GetValue(z)).Certificate;
				o.LogEntryWithFlag(ByteArrayHelper.ToPem(GetCertBytes(aa), "CERTIFICATE"), GetIssuerName(aa), GetSubjectName(aa), GetSerialHex(aa), false);
			}
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual void ImportPkcs12(string o, int z, int aa, X509Certificate3 ab, EntryMetadata ag, ObjectList ah, string ai, int aj, string ak)
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual void ExportCertificates(string o, string z)
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual void AddCertificate(string o, string z, string aa, int ab)
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual void InstallCertificateWithKey(byte[] o, string z, string aa, int ab)
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual void ImportPkcs12Direct(string o, int z, int aa, X509Certificate3 ab, EntryMetadata ag, ObjectList ah, string ai, int aj, string ak)
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual string CreateCertificateRequest(byte[] o, long z, int aa)
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual IntPtr GetHandle()
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// Not supported by this store.
		/// </summary>
		public virtual void SetHandle(IntPtr o)
		{
			throw new SslChainException(702, "Functionality not available");
		}

		/// <summary>
		/// The resolver is registered once, before any instance decodes certificates.
		/// </summary>
		static CertificateStore3()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
