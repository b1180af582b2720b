/*
 * Wraps an X509Store behind the ISessionClient operations. It looks up certificates by subject,
 * issuer and serial, friendly name or key bytes, and describes them as HostConfig records. It also
 * exports keys as PEM, moves certificates in and out of PFX files, builds issuer chains and signs
 * a certificate from a PEM request. SendPacket must run first: it opens the store that every other
 * method reads and saves the password. SearchEntry then stores the subject, key bytes and
 * resulting HostConfig in shared state that EncodeBlock and RenameItem read later. The methods
 * that add certificates reopen the store and close it again.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SFTPConnector10U
{
	/// <summary>
	/// Every lookup walks the whole store collection and keeps the last certificate that matches. A
	/// later match therefore replaces an earlier one unless a condition says otherwise.
	/// </summary>
	internal sealed class CertificateStore : SftpConnectionBase, ISessionClient
	{
		/// <summary>
		/// Null until SendPacket runs and again after Disconnect. Most members dereference it
		/// without a null check, so SendPacket must come first.
		/// </summary>
		private X509Store store;
		/// <summary>
		/// Shared state between calls. Suffix holds the password from SendPacket, Prefix holds the
		/// subject from the last SearchEntry, and Tag holds the HostConfig that SearchEntry built
		/// last.
		/// </summary>
		private TextBuilder.Token settings;

		/// <summary>
		/// Closes the store only on explicit disposal, then lets the base class release its own
		/// resources.
		/// </summary>
		public override void DisposeResources(bool disposing)
		{
			bool flag = disposing;
			if (flag)
			{
				this.Disconnect();
			}
			base.DisposeResources(disposing);
		}

		/// <summary>
		/// Zero selects the current-user location and any other value selects the local machine.
		/// The store name arrives as UTF-8 bytes, and the store is opened read-write so that later
		/// removals and additions work.
		/// </summary>
		public void SendPacket(int location, byte[] storeName, string password)
		{
			// Saved so that OpenSession, SendSession and EncodeBlock can use the same password
			// later without taking it again.
			this.settings.Suffix = password;
			this.store = new X509Store(PemCodec.BytesToUtf8Text(storeName), ((location != 0) ? StoreLocation.LocalMachine : StoreLocation.CurrentUser));
			this.store.Open(OpenFlags.ReadWrite);
		}

		/// <summary>
		/// Safe to call repeatedly: the null check makes a second call a no-op.
		/// </summary>
		public void Disconnect()
		{
			bool flag = this.store != null;
			if (flag)
			{
				this.store.Close();
				this.store = null;
			}
		}

		/// <summary>
		/// Looks up by subject text or key bytes; the issuer and serial are left empty so
		/// SearchEntry skips that mode.
		/// </summary>
		public HostConfig ReadRecord(string subject, byte[] data)
		{
			return this.SearchEntry("", "", subject, data);
		}

		/// <summary>
		/// Looks up by issuer and serial only. Both must be non-empty, or SearchEntry falls back to
		/// the subject and key-byte tests.
		/// </summary>
		public HostConfig ReadRecordText(string issuer, string serialNumber)
		{
			return this.SearchEntry(issuer, serialNumber, "", null);
		}

		/// <summary>
		/// Always replaces settings.Tag with a new HostConfig, even when nothing matches, and then
		/// the record stays empty. EncodeBlock later reads Tag, Prefix and Buffer, so this call
		/// must come before it.
		/// </summary>
		public HostConfig SearchEntry(string issuer, string serialNumber, string subject, byte[] data)
		{
			X509Certificate2 x509Certificate = null;
			// Saved for EncodeBlock and RenameItem, which use this subject as the issuer name and
			// as the export filter.
			this.settings.Prefix = subject;
			Buffer = PemCodec.CopyBytes(data);
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 x509Certificate2 = (X509Certificate2)enumerator.Current;
				// Issuer-and-serial mode applies only when both strings are non-empty. For
				// example, issuer "CN=A" with an empty serial sends every certificate to the
				// subject and key-byte tests instead.
				bool flag = issuer.Length <= 0 || !(serialNumber.Length > 0);
				if (!flag)
				{
					bool flag2 = issuer == x509Certificate2.Issuer && serialNumber == x509Certificate2.SerialNumber;
					if (flag2)
					{
						x509Certificate = x509Certificate2;
					}
				}
				else
				{
					// An exact subject match always wins and overrides any earlier choice.
					bool flag3 = subject.Length > 0 && subject == x509Certificate2.Subject;
					if (flag3)
					{
						x509Certificate = x509Certificate2;
					}
					else
					{
						// A KeyCodec.a match on the subject counts only while nothing has been
						// chosen yet, so it never displaces an earlier match.
						bool flag4 = x509Certificate == null && subject.Length > 0 && KeyCodec.a(subject, x509Certificate2.Subject);
						if (flag4)
						{
							x509Certificate = x509Certificate2;
						}
						else
						{
							// The last test compares the transformed input bytes with the
							// certificate's DER export. Because it runs for every certificate that
							// failed the subject tests, it can replace a looser earlier match.
							bool flag5 = PemCodec.BytesEqual(KeyCodec.D(data), x509Certificate2.Export(X509ContentType.Cert));
							if (flag5)
							{
								x509Certificate = x509Certificate2;
							}
						}
					}
				}
			}
			this.settings.Tag = new HostConfig();
			if (x509Certificate != null)
			{
				// The HostConfig gets the raw DER bytes, validity dates, extensions and algorithm
				// names. Issuer and subject are stored in reversed RDN order. MD5, SHA1 and SHA256
				// values are computed over the raw certificate bytes.
				this.settings.Tag.SetPayload(PemCodec.CopyBytes(x509Certificate.RawData));
				this.settings.Tag.SetPrimaryName(this.FormatNotBefore(x509Certificate));
				this.settings.Tag.SetSecondaryName(this.FormatNotAfter(x509Certificate));
				this.settings.Tag.SetEntries(this.GetExtensions(x509Certificate));
				this.settings.Tag.SetHost(this.ReverseNameOrder(x509Certificate.Issuer));
				this.settings.Tag.SetComment(this.GetFriendlyName(x509Certificate));
				this.settings.Tag.SetTag(this.GetKeyAlgorithm(x509Certificate));
				// Reads the key size through PublicKey.Key, which needs an algorithm type that the
				// platform can load.
				this.settings.Tag.SetDepth(x509Certificate.PublicKey.Key.KeySize);
				this.settings.Tag.SetOwner(x509Certificate.SerialNumber);
				this.settings.Tag.SetRoot(this.GetSignatureAlgorithm(x509Certificate));
				this.settings.Tag.SetMode(this.ReverseNameOrder(x509Certificate.Subject));
				this.settings.Tag.SetLabel(KeyCodec.u("MD5", x509Certificate.RawData));
				this.settings.Tag.SetHostName(KeyCodec.u("SHA1", x509Certificate.RawData));
				this.settings.Tag.SetAlias(KeyCodec.u("SHA256", x509Certificate.RawData));
				this.settings.Tag.SetNote(this.GetVersion(x509Certificate));
				this.settings.Tag.SetKey(x509Certificate.FriendlyName);
			}
			return this.settings.Tag;
		}

		/// <summary>
		/// Splits the name on ", " and rebuilds it with the parts in reverse order. For example,
		/// "CN=Host, O=Org, C=US" gives "CN=Host", then "O=Org, CN=Host", then "C=US, O=Org,
		/// CN=Host". Stray commas at the ends of each part are trimmed, and an empty name returns
		/// "".
		/// </summary>
		private string ReverseNameOrder(string name)
		{
			string[] array = name.Split(new string[]
			{
				", "
			}, StringSplitOptions.RemoveEmptyEntries);
			string text = "";
			for (int i = 0; i < array.Length; i++)
			{
				string value;
				// The first part placed has no separator. Every later part gets ", " appended and
				// is then put in front of the text built so far.
				if (text.Length <= 0)
				{
					value = array[i].Trim(new char[]
					{
						','
					});
				}
				else
				{
					value = string.Concat(array[i].Trim(new char[]
					{
						','
					}), ", ");
				}
				text = string.Concat(value, text);
			}
			return text;
		}

		/// <summary>
		/// Removes every certificate whose friendly name or subject equals the name, not just the
		/// first. If none match, nothing changes.
		/// </summary>
		public void DeleteItem(string name)
		{
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 x509Certificate = (X509Certificate2)enumerator.Current;
				bool flag = name != x509Certificate.FriendlyName && name != x509Certificate.Subject;
				if (!flag)
				{
					this.store.Remove(x509Certificate);
				}
			}
		}

		/// <summary>
		/// Formats the start of validity with a day, abbreviated month, four-digit year and 24-hour
		/// time pattern, using the HttpDateTime helper.
		/// </summary>
		protected internal string FormatNotBefore(X509Certificate2 certificate)
		{
			return HttpDateTime.FormatOffsetCompact(certificate.NotBefore, "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Uses the same pattern as FormatNotBefore, applied to the end of validity.
		/// </summary>
		protected internal string FormatNotAfter(X509Certificate2 certificate)
		{
			return HttpDateTime.FormatOffsetCompact(certificate.NotAfter, "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Returns one NamedBytes per extension, holding its OID, raw value and critical flag, in
		/// the certificate's own order. A certificate without extensions yields an empty list.
		/// </summary>
		protected internal ObjectList GetExtensions(X509Certificate2 certificate)
		{
			ObjectList list = new ObjectList();
			X509ExtensionEnumerator enumerator = certificate.Extensions.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Extension extension = enumerator.Current;
				list.Add(new NamedBytes(extension.Oid.Value, extension.RawData, extension.Critical));
			}
			return list;
		}

		/// <summary>
		/// Falls back to the subject when no friendly name is set. SearchEntry uses this as the
		/// HostConfig comment, and EncodeBlock later looks up the signing key with that comment.
		/// </summary>
		protected internal string GetFriendlyName(X509Certificate2 certificate)
		{
			string text;
			if (certificate.FriendlyName.Length > 0)
			{
				text = certificate.FriendlyName;
			}
			else
			{
				text = certificate.Subject;
			}
			return text;
		}

		/// <summary>
		/// Returns the private key of the last certificate whose friendly name or subject equals
		/// the name, encoded as PEM. It returns "" if no certificate matches or the key is neither
		/// RSA nor DSA.
		/// </summary>
		public string GetText(string name, string password)
		{
			X509Certificate2 x509Certificate = null;
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 candidate = (X509Certificate2)enumerator.Current;
				bool flag = name == candidate.FriendlyName || name == candidate.Subject;
				if (flag)
				{
					x509Certificate = candidate;
				}
			}
			string text2 = "";
			if (x509Certificate != null)
			{
				bool flag3 = x509Certificate.PrivateKey is RSA;
				if (flag3)
				{
					// ExportParameters(true) includes the private values, so the key must have
					// been stored as exportable, as the import methods here request.
					RSAParameters rsaparameters = ((RSA)x509Certificate.PrivateKey).ExportParameters(true);
					RsaPrivateKey privateKey = new RsaPrivateKey();
					// The RSA structure is filled in field order: version 0, modulus, public
					// exponent, private exponent, the two primes, the two CRT exponents and the
					// coefficient. The other-primes field is switched off.
					privateKey.Version.IntegerValue = 0;
					privateKey.Modulus.Content = new BigNumber(1, rsaparameters.Modulus).f();
					privateKey.PublicExponent.Content = new BigNumber(1, rsaparameters.Exponent).f();
					privateKey.PrivateExponent.Content = new BigNumber(1, rsaparameters.D).f();
					privateKey.Prime1.Content = new BigNumber(1, rsaparameters.P).f();
					privateKey.Prime2.Content = new BigNumber(1, rsaparameters.Q).f();
					privateKey.Exponent1.Content = new BigNumber(1, rsaparameters.DP).f();
					privateKey.Exponent2.Content = new BigNumber(1, rsaparameters.DQ).f();
					privateKey.Coefficient.Content = new BigNumber(1, rsaparameters.InverseQ).f();
					privateKey.OtherPrimes.AcceptsInput = false;
					ArrayListWrapper keyInfo = new ArrayListWrapper();
					// The encoded RSA key is wrapped in an outer structure with version 0 and the
					// OID that GetKeyAlgorithm maps to RSA_RSA, and the result is PEM-encoded.
					keyInfo.R.IntegerValue = 0;
					keyInfo.j.V.ObjectIdentifier = "1.2.840.113549.1.1.1";
					keyInfo.K.Content = privateKey.GetValueBytes();
					keyInfo.L.AcceptsInput = false;
					text2 = PemCodec.BytesToUtf8Text(PemCodec.ExtractPem(keyInfo.GetValueBytes(), "RSA PRIVATE KEY"));
				}
				else
				{
					bool flag5 = x509Certificate.PrivateKey is DSA;
					if (flag5)
					{
						DSAParameters dsaparameters = ((DSACryptoServiceProvider)x509Certificate.PrivateKey).ExportParameters(true);
						// The DSA domain values P, Q and G go into the algorithm parameters. The
						// private value X alone becomes the key content.
						TaggedValue domainParameters = new TaggedValue();
						domainParameters.Tag2.Content = new BigNumber(1, dsaparameters.P).f();
						domainParameters.Length.Content = new BigNumber(1, dsaparameters.Q).f();
						domainParameters.Content2.Content = new BigNumber(1, dsaparameters.G).f();
						StringUtilities privateValue = new StringUtilities();
						privateValue.Content = new BigNumber(1, dsaparameters.X).f();
						ArrayListWrapper keyInfo = new ArrayListWrapper();
						keyInfo.R.IntegerValue = 0;
						keyInfo.j.V.ObjectIdentifier = "1.2.840.10040.4.1";
						keyInfo.j.g.SetAcceptsInput(true);
						keyInfo.j.g = domainParameters;
						keyInfo.K.Content = privateValue.GetValueBytes();
						keyInfo.L.AcceptsInput = false;
						text2 = PemCodec.BytesToUtf8Text(PemCodec.ExtractPem(keyInfo.GetValueBytes(), "DSA PRIVATE KEY"));
					}
				}
			}
			return text2;
		}

		/// <summary>
		/// Returns true only when a certificate matches by friendly name or subject and that last
		/// match has a private key. A missing certificate gives false rather than an error.
		/// </summary>
		public bool Exists(string name)
		{
			X509Certificate2 found = null;
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			bool result;
			while (enumerator.MoveNext())
			{
				X509Certificate2 x509Certificate = (X509Certificate2)enumerator.Current;
				bool flag = name == x509Certificate.FriendlyName || name == x509Certificate.Subject;
				if (flag)
				{
					found = x509Certificate;
				}
			}
			bool flag3 = found != null;
			if (flag3)
			{
				result = found.HasPrivateKey;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns the CSP key container name, read from the private key when the certificate has
		/// one and from the public key otherwise. It returns "" when nothing matches.
		/// </summary>
		public string GetRemoteName(string name)
		{
			X509Certificate2 found = null;
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			string result;
			while (enumerator.MoveNext())
			{
				X509Certificate2 x509Certificate = (X509Certificate2)enumerator.Current;
				bool flag = name == x509Certificate.FriendlyName || name == x509Certificate.Subject;
				if (flag)
				{
					found = x509Certificate;
				}
			}
			bool flag2 = found != null;
			if (flag2)
			{
				// The cast requires a CSP-backed key. A key from any other provider type throws
				// InvalidCastException here.
				result = ((ICspAsymmetricAlgorithm)(found.HasPrivateKey ? found.PrivateKey : found.PublicKey.Key)).CspKeyContainerInfo.KeyContainerName;
			}
			else
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Uses the same subject and KeyCodec.a tests as SearchEntry, but compares the raw public
		/// key value with the given bytes. It returns the key as PEM, or "" when nothing matches or
		/// the algorithm is neither RSA nor DSA. EncodeBlock uses only the emptiness of the result.
		/// </summary>
		public string ComputeHash(string subject, byte[] publicKey)
		{
			X509Certificate2 x509Certificate = null;
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 candidate = (X509Certificate2)enumerator.Current;
				bool flag = subject == candidate.Subject;
				if (flag)
				{
					x509Certificate = candidate;
				}
				else
				{
					bool flag2 = x509Certificate == null && KeyCodec.a(subject, candidate.Subject);
					if (flag2)
					{
						x509Certificate = candidate;
					}
					else
					{
						bool flag4 = PemCodec.BytesEqual(publicKey, candidate.PublicKey.EncodedKeyValue.RawData);
						if (flag4)
						{
							x509Certificate = candidate;
						}
					}
				}
			}
			string result = "";
			if (x509Certificate != null)
			{
				bool flag7 = x509Certificate.PublicKey.Oid.Value == "1.2.840.113549.1.1.1";
				if (flag7)
				{
					byte[] keyData = x509Certificate.GetPublicKey();
					// The key bytes are shifted one position to the right, leaving a leading zero
					// byte. In a DER BIT STRING that first byte is the count of unused bits.
					byte[] keyBits = new byte[keyData.Length + 1];
					Array.Copy(keyData, 0, keyBits, 1, keyData.Length);
					SubjectPublicKeyInfo keyInfo = new SubjectPublicKeyInfo();
					keyInfo.AlgorithmId.V.ObjectIdentifier = "1.2.840.113549.1.1.1";
					keyInfo.KeyBits.Content = keyBits;
					result = PemCodec.BytesToUtf8Text(PemCodec.ExtractPem(keyInfo.GetValueBytes(), "RSA PUBLIC KEY"));
				}
				else
				{
					bool flag9 = x509Certificate.PublicKey.Oid.Value == "1.2.840.10040.4.1";
					if (flag9)
					{
						// The DSA parameters are decoded from the certificate as a SEQUENCE (tag
						// 48) and placed in the algorithm identifier. DecodeOrThrow raises an
						// error on bad input, so a malformed parameter block aborts the export.
						AsnElement parameters = new AsnElement();
						parameters.SetTag(48);
						parameters.DecodeOrThrow(x509Certificate.PublicKey.EncodedParameters.RawData);
						byte[] keyData = x509Certificate.GetPublicKey();
						byte[] keyBits = new byte[keyData.Length + 1];
						Array.Copy(keyData, 0, keyBits, 1, keyData.Length);
						SubjectPublicKeyInfo keyInfo = new SubjectPublicKeyInfo();
						keyInfo.AlgorithmId.V.ObjectIdentifier = "1.2.840.10040.4.1";
						keyInfo.AlgorithmId.g.AcceptsInput = true;
						keyInfo.AlgorithmId.g.Tag = 48;
						keyInfo.AlgorithmId.g = parameters;
						keyInfo.KeyBits.Content = keyBits;
						result = PemCodec.BytesToUtf8Text(PemCodec.ExtractPem(keyInfo.GetValueBytes(), "DSA PUBLIC KEY"));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Maps only two key algorithm OIDs to names. Any other algorithm gives "".
		/// </summary>
		protected internal string GetKeyAlgorithm(X509Certificate2 certificate)
		{
			string algorithm = certificate.GetKeyAlgorithm();
			string result;
			if (algorithm == "1.2.840.113549.1.1.1")
			{
				result = "RSA_RSA";
			}
			else
			{
				bool flag = algorithm == "1.2.840.10040.4.1";
				if (flag)
				{
					result = "X957_DSA";
				}
				else
				{
					result = "";
				}
			}
			return result;
		}

		/// <summary>
		/// Three signature OIDs get fixed names, and every other OID is passed to KeyCodec.JB.
		/// </summary>
		protected internal string GetSignatureAlgorithm(X509Certificate2 certificate)
		{
			string result;
			bool flag = certificate.SignatureAlgorithm.Value == "1.3.14.3.2.29";
			if (flag)
			{
				result = "sha1RSA";
			}
			else
			{
				bool flag2 = certificate.SignatureAlgorithm.Value == "1.2.840.113549.1.1.5";
				if (flag2)
				{
					result = "RSA_SHA1RSA";
				}
				else
				{
					bool flag3 = certificate.SignatureAlgorithm.Value.Equals("1.2.840.10040.4.3");
					if (flag3)
					{
						result = "DATA_STRUCTURE";
					}
					else
					{
						result = KeyCodec.JB(certificate.SignatureAlgorithm.Value);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Handles only certificate versions 1 to 3; any other value yields "".
		/// </summary>
		protected internal string GetVersion(X509Certificate2 certificate)
		{
			string result;
			switch (certificate.Version)
			{
			case 1:
				result = "V1";
				break;
			case 2:
				result = "V2";
				break;
			case 3:
				result = "V3";
				break;
			default:
				result = "";
				break;
			}
			return result;
		}

		/// <summary>
		/// Reports every certificate in the store to the session in index order. Each one is
		/// PEM-wrapped and parsed first so that its subject, issuer, signature algorithm and
		/// private-key flag can be passed along.
		/// </summary>
		public void ApplyOptions(CertStoreSession session)
		{
			int num = 0;
			while (num < this.store.Certificates.Count)
			{
				byte[] array = PemCodec.ExtractPem(this.store.Certificates[num].RawData, "CERTIFICATE");
				Certificate certificate = new Certificate(array);
				session.WriteEntryFlag(array, certificate.GetSubjectName(), certificate.GetIssuerName(), certificate.GetSignatureAlgorithm(), certificate.HasPrivateKey());
				num++;
			}
		}

		/// <summary>
		/// Builds a key object from the last certificate matched by friendly name or subject. It
		/// returns null when nothing matches or the key is neither RSA nor DSA, and the password is
		/// not consulted.
		/// </summary>
		public KeyInfoBase OpenItem(string name, string password)
		{
			X509Certificate2 found = null;
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			IKeyProvider key = null;
			while (enumerator.MoveNext())
			{
				X509Certificate2 candidate = (X509Certificate2)enumerator.Current;
				bool flag = name == candidate.FriendlyName || name == candidate.Subject;
				if (flag)
				{
					found = candidate;
				}
			}
			bool flag3 = found != null;
			if (flag3)
			{
				bool flag4 = found.PrivateKey is RSA;
				if (flag4)
				{
					RSAParameters rsaparameters = ((RSA)found.PrivateKey).ExportParameters(true);
					// The eight RSA parameters are passed in the order modulus, exponent, D, P, Q,
					// DP, DQ and InverseQ, which the spec constructor expects.
					object spec = new DsaPrivateKeySpec(new BigNumber(1, rsaparameters.Modulus), new BigNumber(1, rsaparameters.Exponent), new BigNumber(1, rsaparameters.D), new BigNumber(1, rsaparameters.P), new BigNumber(1, rsaparameters.Q), new BigNumber(1, rsaparameters.DP), new BigNumber(1, rsaparameters.DQ), new BigNumber(1, rsaparameters.InverseQ));
					PrivateKey factory = (PrivateKey)PrivateKey.CreateForAlgorithm("RSA");
					key = factory.GetKeySpec((KeySpec)spec);
				}
				else
				{
					bool flag6 = found.PrivateKey is DSA;
					if (flag6)
					{
						DSAParameters dsaparameters = ((DSA)found.PrivateKey).ExportParameters(true);
						// The DSA values are passed as X, P, Q, G.
						object spec = new DhParameterSpec(new BigNumber(1, dsaparameters.X), new BigNumber(1, dsaparameters.P), new BigNumber(1, dsaparameters.Q), new BigNumber(1, dsaparameters.G));
						PrivateKey factory = (PrivateKey)PrivateKey.CreateForAlgorithm("DSA");
						key = factory.GetKeySpec((KeySpec)spec);
					}
				}
			}
			return (KeyInfoBase)key;
		}

		/// <summary>
		/// Matches the same way as ComputeHash. The RSA and DSA branches require
		/// CryptoServiceProvider key types, so other key classes leave the result null.
		/// </summary>
		public PublicKeyInfo ExportItem(string subject, byte[] publicKey)
		{
			X509Certificate2 found = null;
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			IKeyProvider result = null;
			while (enumerator.MoveNext())
			{
				X509Certificate2 candidate = (X509Certificate2)enumerator.Current;
				bool flag = subject == candidate.Subject;
				if (flag)
				{
					found = candidate;
				}
				else
				{
					bool flag2 = found == null && KeyCodec.a(subject, candidate.Subject);
					if (flag2)
					{
						found = candidate;
					}
					else
					{
						bool flag4 = PemCodec.BytesEqual(publicKey, candidate.PublicKey.EncodedKeyValue.RawData);
						if (flag4)
						{
							found = candidate;
						}
					}
				}
			}
			bool flag6 = found != null;
			if (flag6)
			{
				bool flag7 = found.PublicKey.Key is RSACryptoServiceProvider;
				if (flag7)
				{
					RSAParameters rsaparameters = ((RSA)found.PublicKey.Key).ExportParameters(false);
					BigNumber modulus = new BigNumber(1, rsaparameters.Modulus);
					BigNumber exponent = new BigNumber(1, rsaparameters.Exponent);
					object spec = new RsaPublicKeySpec(modulus, exponent);
					PrivateKey factory = (PrivateKey)PrivateKey.CreateForAlgorithm("RSA");
					result = factory.CreateKey((KeySpec)spec);
				}
				else
				{
					bool flag9 = found.PublicKey.Key is DSACryptoServiceProvider;
					if (flag9)
					{
						DSAParameters dsaparameters = ((DSACryptoServiceProvider)found.PublicKey.Key).ExportParameters(false);
						BigNumber y = new BigNumber(1, dsaparameters.Y);
						BigNumber p = new BigNumber(1, dsaparameters.P);
						BigNumber q = new BigNumber(1, dsaparameters.Q);
						BigNumber g = new BigNumber(1, dsaparameters.G);
						object spec = new DiffieHellmanKeySpec(y, p, q, g);
						PrivateKey factory = (PrivateKey)PrivateKey.CreateForAlgorithm("DSA");
						result = factory.CreateKey((KeySpec)spec);
					}
				}
			}
			// The "as" cast returns null instead of throwing when the factory's result is not a
			// PublicKeyInfo.
			return result as PublicKeyInfo;
		}

		/// <summary>
		/// Handle access is not supported by this store type and always throws error 702.
		/// </summary>
		public IntPtr GetHandleValue()
		{
			throw new SftpException2(702, "Functionality not available");
		}

		public void SetTimeout(IntPtr handle)
		{
			throw new SftpException2(702, "Functionality not available");
		}

		/// <summary>
		/// This implementation has no error code to report, so it always returns -1.
		/// </summary>
		public int GetErrorCode()
		{
			return -1;
		}

		/// <summary>
		/// Returns the matched certificate followed by its issuers, walking up toward the root. If
		/// no certificate matches, it returns an empty array.
		/// </summary>
		public Certificate[] ListItems(string name)
		{
			ObjectList chain = new ObjectList();
			X509Certificate2 found = null;
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 x509Certificate = (X509Certificate2)enumerator.Current;
				bool flag = name == x509Certificate.FriendlyName || name == x509Certificate.Subject;
				if (flag)
				{
					found = x509Certificate;
				}
			}
			if (found != null)
			{
				byte[] array = PemCodec.ExtractPem(found.RawData, "CERTIFICATE");
				chain.Add(new Certificate(array));
				this.AppendIssuerChain(found, chain);
			}
			return (Certificate[])chain.ToArray(typeof(Certificate));
		}

		/// <summary>
		/// Stops at a self-signed certificate, where the subject equals the issuer. Otherwise it
		/// searches the current-user stores named by the session, then the local-machine stores,
		/// for an issuer certificate. On the first accepted candidate it appends that certificate,
		/// recurses on it and returns.
		/// </summary>
		private void AppendIssuerChain(X509Certificate2 certificate, ObjectList chain)
		{
			string subject = certificate.Subject;
			string issuer = certificate.Issuer;
			bool flag = subject == issuer;
			if (flag)
			{
				return;
			}
			CertStoreSession session = new CertStoreSession(null, new object());
			// The session returns store names as one CRLF-separated string, which is split into
			// individual names here.
			string[] array = PemCodec.SplitText(session.GetHostName(), "\r\n", true, false);
			int num = 0;
			while (num < array.Length)
			{
				X509Store x509Store = new X509Store(array[num], StoreLocation.CurrentUser);
				x509Store.Open(OpenFlags.ReadOnly);
				IEnumerator enumerator = x509Store.Certificates.GetEnumerator();
				while (enumerator.MoveNext())
				{
					X509Certificate2 x509Certificate = (X509Certificate2)enumerator.Current;
					bool flag3 = issuer == x509Certificate.Subject;
					if (flag3)
					{
						byte[] array2 = PemCodec.ExtractPem(x509Certificate.RawData, "CERTIFICATE");
						// The store is closed before the KeyCodec.n check. Its certificates were
						// already fetched into the collection being enumerated, so a rejected
						// candidate lets the loop continue with the same collection.
						x509Store.Close();
						bool flag5 = KeyCodec.n(certificate.RawData, array2);
						if (flag5)
						{
							chain.Add(new Certificate(array2));
							this.AppendIssuerChain(x509Certificate, chain);
							return;
						}
					}
				}
				x509Store.Close();
				num++;
			}
			array = PemCodec.SplitText(session.ListLocalMachineStores(), "\r\n", true, false);
			num = 0;
			while (num < array.Length)
			{
				X509Store x509Store3 = new X509Store(array[num], StoreLocation.LocalMachine);
				x509Store3.Open(OpenFlags.ReadOnly);
				IEnumerator enumerator5 = x509Store3.Certificates.GetEnumerator();
				while (enumerator5.MoveNext())
				{
					X509Certificate2 x509Certificate2 = (X509Certificate2)enumerator5.Current;
					bool flag7 = issuer == x509Certificate2.Subject;
					if (flag7)
					{
						byte[] array3 = PemCodec.ExtractPem(x509Certificate2.RawData, "CERTIFICATE");
						x509Store3.Close();
						bool flag9 = KeyCodec.n(certificate.RawData, array3);
						if (flag9)
						{
							chain.Add(new Certificate(array3));
							this.AppendIssuerChain(x509Certificate2, chain);
							return;
						}
					}
				}
				x509Store3.Close();
				num++;
			}
		}

		/// <summary>
		/// KeyCodec.i produces bytes that are loaded as a certificate using the stored password, or
		/// with no password when it is empty. They are loaded into persisted, exportable machine
		/// key storage, so GetText and OpenItem can export the key later. The store is reopened for
		/// writing and closed after the add.
		/// </summary>
		public void OpenSession(string subject, int first, int second, Certificate signer, HostConfig info, ObjectList extensions, string provider, int days, string algorithm)
		{
			object data = KeyCodec.i(subject, first, this.settings.Suffix, second, signer, info, extensions, days, algorithm);
			X509Certificate2 certificate = null;
			bool flag = this.settings.Suffix.Length > 0;
			if (flag)
			{
				certificate = new X509Certificate2((byte[])data, this.settings.Suffix, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			else
			{
				certificate = new X509Certificate2((byte[])data, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			this.store.Open(OpenFlags.ReadWrite);
			this.store.Add(certificate);
			this.store.Close();
		}

		/// <summary>
		/// Exports every certificate that matches the subject saved by SearchEntry to a PFX file; a
		/// Prefix of "*" selects all of them. If nothing matches, no file is written. An empty
		/// password encrypts the PFX with no password.
		/// </summary>
		public void RenameItem(string fileName, string password)
		{
			this.store.Open(OpenFlags.ReadWrite);
			IEnumerator enumerator = this.store.Certificates.GetEnumerator();
			X509Certificate2Collection matches = new X509Certificate2Collection();
			while (enumerator.MoveNext())
			{
				X509Certificate2 x509Certificate = (X509Certificate2)enumerator.Current;
				bool flag = this.settings.Prefix == "*" || KeyCodec.a(this.settings.Prefix, x509Certificate.Subject);
				if (flag)
				{
					matches.Add(x509Certificate);
				}
			}
			if (matches.Count > 0)
			{
				File.WriteAllBytes(fileName, matches.Export(X509ContentType.Pfx, (password.Length == 0) ? null : password));
			}
			this.store.Close();
		}

		/// <summary>
		/// Imports the PFX file into persisted, exportable machine key storage and adds it to the
		/// store. An empty password is passed as null.
		/// </summary>
		public void CopyItem(string fileName, string password, string name, int flags)
		{
			this.store.Open(OpenFlags.ReadWrite);
			X509Certificate2 certificate = new X509Certificate2(File.ReadAllBytes(fileName), (password.Length == 0) ? null : password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			this.store.Add(certificate);
			this.store.Close();
		}

		/// <summary>
		/// Performs the same generate, load and add steps as OpenSession.
		/// </summary>
		public void SendSession(string subject, int first, int second, Certificate signer, HostConfig info, ObjectList extensions, string provider, int days, string algorithm)
		{
			object data = KeyCodec.i(subject, first, this.settings.Suffix, second, signer, info, extensions, days, algorithm);
			X509Certificate2 certificate = null;
			bool flag = this.settings.Suffix.Length > 0;
			if (flag)
			{
				certificate = new X509Certificate2((byte[])data, this.settings.Suffix, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			else
			{
				certificate = new X509Certificate2((byte[])data, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			this.store.Open(OpenFlags.ReadWrite);
			this.store.Add(certificate);
			this.store.Close();
		}

		/// <summary>
		/// Builds and signs a certificate from a PEM request that carries the "NEW CERTIFICATE
		/// REQUEST" label. The issuer name comes from the subject that SearchEntry stored. The
		/// signing key is found through the comment of the last HostConfig, which is the friendly
		/// name or the subject. It returns PEM text, or null when no private key is found.
		/// </summary>
		public string EncodeBlock(byte[] request, long serialNumber, int validityDays)
		{
			byte[] requestData = PemCodec.ReadPemBlock(request, "NEW CERTIFICATE REQUEST");
			RequestFinisher csr = new RequestFinisher();
			csr.G(requestData);
			AsnIntegerElement version = new AsnIntegerElement();
			// The version field holds 2, which in X.509 encoding stands for a version-3
			// certificate.
			version.IntegerValue = 2;
			CertificateList certificate = new CertificateList();
			certificate.Certificates.F.j = version;
			// The serial is converted to bytes by PemCodec.Int64ToBytes and wrapped in a BigNumber
			// with sign 1 before encoding.
			certificate.Certificates.aht.Content = new BigNumber(1, PemCodec.Int64ToBytes(serialNumber)).f();
			certificate.Certificates.R.V.ObjectIdentifier = "1.2.840.113549.1.1.11";
			certificate.Certificates.N.ObjectIdentifier = KeyCodec.t(this.settings.Prefix);
			certificate.Certificates.ahu.M.TimeText = KeyCodec.r(HmacMd5Hash.ComputeTimestamp(7, 100));
			AsnUtcTimeElement notAfter = certificate.Certificates.ahu.w;
			DateTime issued = HmacMd5Hash.ComputeTimestamp(618, 521);
			notAfter.TimeText = KeyCodec.r(issued.AddDays(validityDays));
			// The subject name and the public key bits are copied unchanged from the parsed
			// request.
			certificate.Certificates.ahv = csr.Primary.S;
			certificate.Certificates.ahw.AlgorithmId.V.ObjectIdentifier = "1.2.840.113549.1.1.1";
			certificate.Certificates.ahw.KeyBits = csr.Primary.t.KeyBits;
			certificate.Crls.V.ObjectIdentifier = "1.2.840.113549.1.1.11";
			AsnConstructedElement attributes = csr.Primary.x;
			bool flag = attributes != null && attributes.ChildCount() > 0;
			if (flag)
			{
				certificate.Certificates.j.AcceptsInput = true;
				ExtensionList extensions = new ExtensionList();
				for (int k = 0; k < attributes.ChildCount(); k++)
				{
					CipherFactory attribute = (CipherFactory)attributes.GetChild(k);
					string attributeOid = ((AsnObjectIdentifierElement)attribute.I).ObjectIdentifier;
					// Only the request attribute with this OID is read, and each entry inside it
					// is copied as a non-critical extension.
					bool flag3 = attributeOid == "1.2.840.113549.1.9.14";
					if (flag3)
					{
						AsnElement value = (AsnElement)attribute.E.GetChild(0);
						Asn1Reader reader = new Asn1Reader(value.Content);
						int l = 0;
						while (true)
						{
							Asn1Reader entry;
							try
							{
								// GetSubReader throws once the index passes the last entry, and
								// the catch uses that as the loop's end.
								entry = reader.GetSubReader(l);
							}
							catch (Exception)
							{
								break;
							}
							string extensionOid = (string)entry.ReadOidAt(0);
							Asn1Reader extensionValue = entry.GetSubReader(1);
							Extension extension = new Extension();
							extension.SubjectField.ObjectIdentifier = extensionOid;
							extension.ValueField.Content = extensionValue.Data;
							extension.CriticalField.AcceptsInput = false;
							extensions.AddChild(extension);
							l++;
						}
					}
				}
				certificate.Certificates.j.Content = extensions.GetValueBytes();
			}
			IChannelBase privateKey = (IChannelBase)this.OpenItem(this.settings.Tag.GetComment(), this.settings.Suffix);
			IChannelSource publicKey = (IChannelSource)this.ExportItem(this.settings.Prefix, Buffer);
			string csrSigned;
			bool flag5 = privateKey != null;
			if (flag5)
			{
				RSAParameters rsaparameters = default(RSAParameters);
				// The public modulus and exponent are taken only when ComputeHash found a public
				// key for the stored subject and key bytes.
				bool flag6 = this.ComputeHash(this.settings.Prefix, Buffer).Length > 0;
				if (flag6)
				{
					rsaparameters.Modulus = CertificateStore.ToBytes(publicKey.N());
					rsaparameters.Exponent = CertificateStore.ToBytes(publicKey.GetSecond());
				}
				// When the comment matches a certificate with a private key, the modulus and
				// private exponent are overwritten from the private key. The other fields are
				// added only when the key offers the extended getters.
				bool flag7 = this.Exists(this.settings.Tag.GetComment());
				if (flag7)
				{
					rsaparameters.Modulus = CertificateStore.ToBytes(privateKey.N());
					rsaparameters.D = CertificateStore.ToBytes(privateKey.GetSecond());
					bool flag8 = privateKey is IChannelExtended;
					if (flag8)
					{
						IChannelExtended extended = (IChannelExtended)privateKey;
						rsaparameters.Exponent = CertificateStore.ToBytes(extended.GetDp());
						rsaparameters.P = CertificateStore.ToBytes(extended.GetDq());
						rsaparameters.Q = CertificateStore.ToBytes(extended.GetQInverse());
						rsaparameters.DP = CertificateStore.ToBytes(extended.GetD());
						rsaparameters.DQ = CertificateStore.ToBytes(extended.GetP());
						rsaparameters.InverseQ = CertificateStore.ToBytes(extended.GetQ());
					}
				}
				PaddedRsa rsa = new PaddedRsa();
				rsa.ImportParameters(rsaparameters);
				byte[] array = rsa.SignData(certificate.Certificates.GetValueBytes(), new Sha256Hasher());
				// A zero byte is prepended to the signature only when its first byte is non-zero.
				// A signature that already starts with zero is stored as it is.
				bool flag9 = array != null && array.Length > 0 && array[0] != 0;
				if (flag9)
				{
					byte[] array2 = new byte[array.Length + 1];
					NetworkHelpers.CopyArray(array, 0, array2, 1, array.Length);
					certificate.SignerInfos.Content = array2;
				}
				else
				{
					certificate.SignerInfos.Content = array;
				}
				csrSigned = PemCodec.BytesToUtf8Text(PemCodec.ExtractPem(certificate.GetValueBytes(), "CERTIFICATE"));
			}
			else
			{
				csrSigned = null;
			}
			return csrSigned;
		}

		/// <summary>
		/// Attaches the RSA key in a named CSP container to a PEM certificate and adds the pair to
		/// the store. If the container cannot be accessed, it throws error 221 before anything is
		/// read.
		/// </summary>
		public void WriteBytesTo(byte[] certificateData, string containerName, string providerName, int keyNumber)
		{
			// Resolves the provider type from its name. The name is passed by reference, so it may
			// be changed before it is used in the CSP parameters.
			uint providerType = CryptoKeyContainer.ProviderTypeFromName(ref providerName);
			CspKeyContainerInfo keyContainerInfo = new CspKeyContainerInfo(new CspParameters((int)providerType, providerName, containerName));
			bool flag = !keyContainerInfo.Accessible;
			if (flag)
			{
				string message = "Could not find key: a key with that name does not exist.";
				throw new SftpException2(221, message);
			}
			CspParameters parameters = new CspParameters((int)providerType, providerName, containerName);
			parameters.KeyNumber = keyNumber;
			RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider(parameters);
			byte[] certByteArray = PemCodec.ReadPemBlock(certificateData, "CERTIFICATE");
			X509Certificate2 x509CertificateSigned = new X509Certificate2(certByteArray);
			// The public key check runs only when a container name is given. A mismatch between
			// the certificate's key and the container's key throws error 282, and nothing is
			// added.
			bool flag28 = !PemCodec.IsNullOrEmpty(containerName);
			if (flag28)
			{
				bool flag30 = PemCodec.BytesEqual((x509CertificateSigned.PublicKey.Key as RSACryptoServiceProvider).ExportCspBlob(false), rSACryptoServiceProvider.ExportCspBlob(false));
				if (!flag30)
				{
					throw new SftpException2(282, "The public key doesn't match!");
				}
			}
			x509CertificateSigned.PrivateKey = rSACryptoServiceProvider;
			this.store.Open(OpenFlags.ReadWrite);
			this.store.Add(x509CertificateSigned);
			this.store.Close();
		}

		/// <summary>
		/// Passes null through so that a missing key component stays unset in RSAParameters instead
		/// of causing an error here.
		/// </summary>
		private static byte[] ToBytes(BigNumber number)
		{
			byte[] result;
			if (number == null)
			{
				result = null;
			}
			else
			{
				result = number.f();
			}
			return result;
		}
	}
}
