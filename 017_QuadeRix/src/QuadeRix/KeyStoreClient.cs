using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Certificate manager of the port operations: loads a certificate from a store (a PFX, PEM or
	/// DER file) and reads its subject, issuer, usages, expiry and encoding; creates a self-signed
	/// certificate with a new RSA key and saves it as a PFX file and a public .cer file. Settings
	/// go through ReadEntryEnumerable as "Name=value" (CertValidityTime in days, CertKeyLength,
	/// CertSignatureAlgorithm); "Name" alone reads a setting back.
	/// </summary>
	public class KeyStoreClient
	{
		private readonly Hashtable settings = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private int storeType = 2;
		private string storePassword = "";
		private string storePath = "";
		private CertificateRecord certificate;
		private Org.BouncyCastle.X509.X509Certificate createdCertificate;
		private Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair createdKey;

		public KeyStoreClient()
		{
			ClearEntries();
		}

		/// <summary>Sets ("Name=value", returning "") or reads ("Name") a setting.</summary>
		public string ReadEntryEnumerable(string setting)
		{
			int separator = setting.IndexOf('=');
			if (separator < 0)
			{
				return settings[setting.Trim()] as string ?? "";
			}
			settings[setting.Substring(0, separator).Trim()] = setting.Substring(separator + 1).Trim();
			return "";
		}

		public void SetStorageIndex(int type)
		{
			storeType = type;
		}

		public void SetCommitText(string password)
		{
			storePassword = password ?? "";
		}

		public void CommitText(string path)
		{
			storePath = path ?? "";
		}

		/// <summary>Loads the certificate matching subject ("*" any) from the store.</summary>
		public void WriteRecord(int type, string store, string password, string subject)
		{
			storeType = type;
			storePath = store;
			storePassword = password ?? "";
			certificate = new CertificateRecord(type, store, storePassword, subject);
			settings["CertIsGenerated"] = "False";
		}

		/// <summary>The DER encoding of the certificate.</summary>
		public byte[] ReadBlob()
		{
			return createdCertificate != null ? createdCertificate.GetEncoded() : certificate.GetCertBytes();
		}

		public string ReadKeyComparableAlt()
		{
			return createdCertificate != null ? createdCertificate.SubjectDN.ToString() : certificate.GetSubjectName();
		}

		public string ReadKeyCharSequence()
		{
			return createdCertificate != null ? createdCertificate.IssuerDN.ToString() : certificate.GetIssuerText();
		}

		/// <summary>The expiry date.</summary>
		public string ReadKeyText()
		{
			return createdCertificate != null ? createdCertificate.NotAfter.ToString("yyyy-MM-dd HH:mm:ss") : certificate.GetValidToText();
		}

		public string ReadKeyConvertibleTwo()
		{
			return certificate == null ? "" : certificate.GetKeyUsageText();
		}

		public string ReadKeyChars()
		{
			return certificate == null ? "" : certificate.GetEnhancedKeyUsage();
		}

		/// <summary>
		/// Creates a self-signed certificate for subject ("CN=..., O=..., S=..., E=...") with the
		/// serial number, a new RSA key of CertKeyLength bits, valid for CertValidityTime days and
		/// signed with CertSignatureAlgorithm (SHA256 by default).
		/// </summary>
		public void SetEntry(string subject, int serialNumber)
		{
			int keyLength = FileUtils.ParseIntOrDefault(settings["CertKeyLength"] as string, 1024);
			int validity = FileUtils.ParseIntOrDefault(settings["CertValidityTime"] as string, 365);
			string algorithm = (settings["CertSignatureAlgorithm"] as string ?? "SHA256").Replace("-", "").ToUpperInvariant();
			Org.BouncyCastle.Security.SecureRandom random = new Org.BouncyCastle.Security.SecureRandom();
			Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
			keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(random, keyLength));
			createdKey = keys.GenerateKeyPair();
			Org.BouncyCastle.Asn1.X509.X509Name name = new Org.BouncyCastle.Asn1.X509.X509Name(NormalizeSubject(subject));
			Org.BouncyCastle.X509.X509V3CertificateGenerator generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
			generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(serialNumber == 0 ? DateTime.UtcNow.Ticks : serialNumber));
			generator.SetIssuerDN(name);
			generator.SetSubjectDN(name);
			generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			generator.SetNotAfter(DateTime.UtcNow.AddDays(validity));
			generator.SetPublicKey(createdKey.Public);
			createdCertificate = generator.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory(algorithm + "WITHRSA", createdKey.Private, random));
			settings["CertIsGenerated"] = "True";
		}

		/// <summary>Saves the created certificate and its key as a PFX file.</summary>
		public void MoveEntry(string pfxFile, string password)
		{
			Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
			Org.BouncyCastle.Pkcs.X509CertificateEntry entry = new Org.BouncyCastle.Pkcs.X509CertificateEntry(createdCertificate);
			store.SetKeyEntry("certificate", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(createdKey.Private), new Org.BouncyCastle.Pkcs.X509CertificateEntry[] { entry });
			using (System.IO.FileStream output = System.IO.File.Create(pfxFile))
			{
				store.Save(output, (password ?? "").ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
			}
		}

		/// <summary>Saves the created certificate's public part as a DER .cer file.</summary>
		public void WriteKeyTag(string cerFile)
		{
			System.IO.File.WriteAllBytes(cerFile, createdCertificate.GetEncoded());
		}

		public void ClearEntries()
		{
			certificate = null;
			createdCertificate = null;
			createdKey = null;
			settings.Clear();
			settings["CertValidityTime"] = "365";
			settings["CertKeyLength"] = "1024";
			settings["CertSignatureAlgorithm"] = "SHA256";
			settings["CertIsGenerated"] = "False";
		}

		/// <summary>The subject's short names as X.509 knows them: S (state) is ST.</summary>
		private static string NormalizeSubject(string subject)
		{
			string[] parts = subject.Split(',');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				if (part.StartsWith("S=", StringComparison.OrdinalIgnoreCase))
				{
					part = "ST=" + part.Substring(2);
				}
				parts[i] = part;
			}
			return string.Join(",", parts);
		}
	}
}
