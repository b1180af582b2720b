using System;
using System.IO;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;
using MelmeTro;
using System.Xml.Serialization;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#nullable disable
namespace QuadeRix;

internal sealed class CertificateCodec
{
	public const int StateStart = 0;

	public const int StateKey = 1;

	public const int StateValue = 2;

	public const int StateQuoted = 3;

	public const int StateComma = 4;

	public const int StateEnd = 5;

	public const int StateHeader = 6;

	public const int StateBody = 7;

	public const int StateFooter = 8;

	public const int StateLabel = 9;

	public const int StateSeparator = 10;

	public const int StateSpace = 11;

	public const int StateError = 12;

	public const int StateDone = 13;

	public const int StateInvalid = -1;

	public const int ClassUniversal = 0;

	public const int ClassApplication = 1;

	public const int ClassContext = 2;

	public const int ClassMask = 255;

	public const int TagEndOfContents = 0;

	public const int TagBoolean = 1;

	public const int TagInteger = 2;

	public const int TagBitString = 3;

	public const int TagOctetString = 4;

	public const int TagNull = 5;

	public const int TagObjectId = 6;

	public const int TagObjectDescriptor = 7;

	public const int TagUtf8String = 8;

	public const int TagSequence = 9;

	public const int TagSet = 10;

	public const string PemLineEndPattern = "(?:\\r\\n|\\r|\\n)";

	public const string WhitespacePattern = "[ \\t]";

	public const string Base64Pattern = "[a-zA-Z0-9+/]+={0,2}";

	public static int[] KeyUsageBits;

	public static string[] KeyUsageNames;

	public static string PemBlockPattern;

	public static string PemHeaderPattern;

	public static string SshKeyPattern;

	public static PatternMatcher2 PemBlockRegex;

	public static PatternMatcher2 PemHeaderRegex;

	public static PatternMatcher2 SshKeyRegex;

	protected internal static ObjectTable OidNames;

	static CertificateCodec()
	{
		KeyUsageBits = new int[8] { 128, 64, 32, 16, 8, 4, 2, 1 };
		KeyUsageNames = new string[8] { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };
		PemBlockPattern = "((-{4,5})[ \\t]?BEGIN ((((.+) (PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\" + 2 + ")(?:\\r\\n|\\r|\\n)*((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:\\r\\n|\\r|\\n)*((?:[a-zA-Z0-9+/]+={0,2}(?:\\r\\n|\\r|\\n)+)+)(\\" + 2 + "[ \\t]?END \\" + 3 + "[ \\t]?\\" + 2 + ")(?:\\r\\n|\\r|\\n)*";
		PemHeaderPattern = "([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)";
		SshKeyPattern = "ssh-(rsa|dsa) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?";
		PemBlockRegex = new PatternMatcher2(PemBlockPattern, 6);
		PemHeaderRegex = new PatternMatcher2(PemHeaderPattern, 6);
		SshKeyRegex = new PatternMatcher2(SshKeyPattern, 6);
		OidNames = new ObjectTable();
		NetworkHelpers.SetValue(OidNames, "1.2.840.113549.1.9.1", "E");
		NetworkHelpers.SetValue(OidNames, "2.5.4.3", "CN");
		NetworkHelpers.SetValue(OidNames, "2.5.4.6", "C");
		NetworkHelpers.SetValue(OidNames, "2.5.4.7", "L");
		NetworkHelpers.SetValue(OidNames, "2.5.4.8", "S");
		NetworkHelpers.SetValue(OidNames, "2.5.4.9", "STREET");
		NetworkHelpers.SetValue(OidNames, "2.5.4.10", "O");
		NetworkHelpers.SetValue(OidNames, "2.5.4.11", "OU");
		NetworkHelpers.SetValue(OidNames, "2.5.4.12", "T");
		NetworkHelpers.SetValue(OidNames, "2.5.4.17", "PostalCode");
	}

	public static string GetOidName(string oid)
	{
		return NetworkHelpers.GetValue(OidNames, oid) as string;
	}

	public static RdnSetEncoder ParseRdnSequence(string text)
	{
		RdnSetEncoder names = new RdnSetEncoder();
		TextBuilder key = new TextBuilder();
		TextBuilder value = new TextBuilder();
		bool readingKey = true;
		bool quoted = false;
		bool complete = false;
		for (int i = 0; i < text.Length; i++)
		{
			char ch = DotStuffedReader.CharAt(text, i, 'Ͱ', 864);
			if (readingKey)
			{
				if (ch == '=')
				{
					readingKey = false;
				}
				else if (ch != ' ')
				{
					key.Append(ch);
				}
			}
			else
			{
				if (quoted)
				{
					if (ch == '"')
					{
						quoted = false;
					}
					else
					{
						value.Append(ch);
					}
				}
				else if (ch == '"')
				{
					quoted = true;
				}
				else if (ch == ',')
				{
					readingKey = true;
					complete = true;
				}
				else
				{
					value.Append(ch);
				}
				if (i == (EncodeStream.GetStringLength(text, 713, 766) - 1))
				{
					complete = true;
				}
				if (complete)
				{
					SubjectNameEncoder name = new SubjectNameEncoder();
					string oid = FindOid(EdiHelpers.FormatAsString<object>(key, 'Ų', 308));
					name.Header.Oid = oid;
					name.Footer.Tag = GetStringTag(oid);
					name.Footer.Content = DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(value, 'Ǔ', 405));
					RdnSequenceEncoder sequence = new RdnSequenceEncoder();
					sequence.AddName(name);
					names.AddSequence(sequence);
					complete = false;
					key = new TextBuilder();
					value = new TextBuilder();
				}
			}
		}
		return names;
	}

	private static string FindOid(string name)
	{
		IEnumerator keys = (IEnumerator)NetworkHelpers.GetDictionaryEnumerator(OidNames);
		while (keys.MoveNext())
		{
			string oid = (string)keys.Current;
			if (TextHelper2.Matches(name, NetworkHelpers.GetValue(OidNames, oid) as string, 34, 21))
			{
				return oid;
			}
		}
		return name;
	}

	private static int GetStringTag(string oid)
	{
		if (TextHelper2.Matches(oid, "1.2.840.113549.1.9.1", 89, 110) || TextHelper2.Matches(oid, "0.9.2342.19200300.100.1.25", 1009, 966) || TextHelper2.Matches(oid, "0.9.2342.19200300.100.1.3", 704, 759) || TextHelper2.Matches(oid, "1.2.840.113549.1.9.2", 456, 511))
		{
			return 22;
		}
		return 19;
	}

	public static string FormatAsn1Time(DateTime time)
	{
		string text = time.ToString("yyMMddHHmmss", (IFormatProvider)CultureUtil.GetInvariantCulture(862, 773)) + "Z";
		string text2 = time.ToString("yyyyMMddHHmmss", (IFormatProvider)CultureUtil.GetInvariantCulture(920, 963)) + "Z";
		if (MailClient.DateFromParts(ref time, ']', 50) >= 2050)
		{
			return text2;
		}
		return text;
	}

	public static object ToRsaParameters(Certificate certificate)
	{
		IEntryReader privateKey = (IEntryReader)certificate.GetKeyInfo();
		IEntryAccessor publicKey = (IEntryAccessor)certificate.GetKeyAlgorithmInfo();
		if (privateKey == null && publicKey == null)
		{
			return null;
		}
		RSAParameters result = default(RSAParameters);
		if (EncodeStream.GetStringLength(certificate.GetIssuerSubject(), 520, 575) > 0)
		{
			result.Modulus = ToBytes(publicKey.GetModulus());
			result.Exponent = ToBytes(publicKey.GetPublicExponent());
		}
		if (certificate.HasPrivateKey())
		{
			result.Modulus = ToBytes(privateKey.GetModulus());
			result.D = ToBytes(privateKey.GetPublicExponent());
			if (privateKey is IEntryBuilder)
			{
				IEntryBuilder fullKey = (IEntryBuilder)privateKey;
				result.Exponent = ToBytes(fullKey.GetPrivateExponent());
				result.P = ToBytes(fullKey.GetPrimeP());
				result.Q = ToBytes(fullKey.GetPrimeQ());
				result.DP = ToBytes(fullKey.GetPrimeExponentP());
				result.DQ = ToBytes(fullKey.GetPrimeExponentQ());
				result.InverseQ = ToBytes(fullKey.GetCrtCoefficient());
			}
		}
		return result;
	}

	public static object ToDsaParameters(Certificate certificate)
	{
		IEntryLoader privateKey = (IEntryLoader)certificate.GetKeyInfo();
		IEntryUpdater publicKey = (IEntryUpdater)certificate.GetKeyAlgorithmInfo();
		if (!(privateKey is IEntryLoader) && publicKey == null)
		{
			return null;
		}
		DSAParameters result = default(DSAParameters);
		object parameters = null;
		if (EncodeStream.GetStringLength(certificate.GetIssuerSubject(), 876, 859) > 0)
		{
			result.Y = ToBytes(publicKey.GetPublicValue());
			parameters = publicKey.GetParameters();
		}
		if (certificate.HasPrivateKey())
		{
			result.X = ToBytes(privateKey.GetPrivateValue());
			parameters = privateKey.GetParameters();
		}
		if ((IEntryGroup)parameters != null)
		{
			IEntryGroup group = (IEntryGroup)parameters;
			result.P = ToBytes(group.GetPrimeP());
			result.G = ToBytes(group.GetGeneratorG());
			result.Q = ToBytes(group.GetSubprimeQ());
		}
		return result;
	}

	private static byte[] ToBytes(BigIntegerValue value)
	{
		if (value != null)
		{
			return value.ToByteArray() as byte[];
		}
		return null;
	}

	public static byte[] ReadFileBytes(string path)
	{
		FileReader reader = null;
		try
		{
			reader = new FileReader(path);
		}
		catch (IOException)
		{
			throw new ProtocolException(303, "Could not open file (" + path + ").");
		}
		FileInfoWrapper fileInfo = new FileInfoWrapper(path);
		byte[] contents = new byte[(int)fileInfo.Length];
		int read;
		int total = 0;
		try
		{
			while ((read = reader.Read(contents, total, contents.Length - total)) > 0 && total < contents.Length)
			{
				total += read;
			}
		}
		catch (IOException)
		{
			throw new ProtocolException(305, "Could not read file contents (" + path + ").");
		}
		finally
		{
			try
			{
				reader.Close();
			}
			catch (IOException)
			{
			}
		}
		if (total < contents.Length)
		{
			throw new ProtocolException(305, "Could not read file contents: reached unexpected EOF (" + path + ").");
		}
		return contents;
	}

	public static string ComputeHashString(string algorithm, byte[] data)
	{
		byte[] hashValue = ProviderBase.EmptyBytes;
		if (data != null && data.Length > 0)
		{
			try
			{
				HashAlgorithm hash = SocketConnectionBase.CreateHashAlgorithm(algorithm, 733, '˵') as HashAlgorithm;
				hashValue = HashComputer.Compute<HashAlgorithm>(hash, data, 816, 869) as byte[];
			}
			catch (Exception)
			{
			}
			return DataCodec.DecodeDefault(DataCodec.TransformRangeRaw(8, hashValue, 0, hashValue.Length));
		}
		return "";
	}

	protected internal static byte[] ReadPrivateKeyInfo(byte[] data)
	{
		MatchReader match = PemBlockRegex.Match(DataCodec.DecodeAsciiOrLatin1(data)) as MatchReader;
		if (!match.HasRows())
		{
			return data;
		}
		return NormalizeIntegerBytes(DataCodec.EncodeAsciiOrLatin1(match.GetGroupValue(9)));
	}

	public static byte[] NormalizeIntegerBytes(byte[] data)
	{
		if (!DataCodec.IsAsciiOnly(data))
		{
			data = DataCodec.TransformBytes(1, data);
		}
		return data;
	}

	public static byte[] Decrypt3Des(byte[] data, string password, string algorithm, byte[] salt, bool zeroIv)
	{
		SymmetricAlgorithm cipher = null;
		byte[] key = null;
		byte[] iv = null;
		if (algorithm != null && !TextCodec.EqualsIgnoreCase(algorithm, "none"))
		{
			if (TextHelper2.Matches(algorithm, "DES-EDE3-CBC", 897, 950) || TextHelper2.Matches(algorithm, "3des-cbc", 152, 175))
			{
				key = new byte[24];
				if (zeroIv)
				{
					iv = new byte[8];
				}
				try
				{
					cipher = (SymmetricAlgorithm)CryptoHelper2.CreateSymmetricAlgorithm("3des");
				}
				catch (Exception ex)
				{
					throw new ProtocolException(271, ProtocolException.GetMessage(ex));
				}
				CryptoHelper2.SetCipherMode(cipher, CipherMode.CBC);
			}
			else
			{
				throw new ProtocolException(271, "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".");
			}
			CryptoHelper2.SetPaddingMode(cipher, PaddingMode.None);
			try
			{
				HashChain deriver = new HashChain();
				deriver.SetPassword(password);
				deriver.SetSalt(salt);
				deriver.ComputeAndCopy(0, key, null, zeroIv);
				ICryptoTransform transform = (ICryptoTransform)CipherRunner.CreateDecryptor<SymmetricAlgorithm>(cipher, key, zeroIv ? iv : salt, 'ï', 161);
				data = transform.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception ex2)
			{
				throw new ProtocolException(271, "Cannot open certificate store: could not decrypt data (" + ProtocolException.GetMessage(ex2) + ").");
			}
		}
		return data;
	}

	public static byte[] Encrypt3Des(byte[] data, string password, byte[] salt)
	{
		SymmetricAlgorithm cipher = null;
		byte[] key = new byte[24];
		try
		{
			cipher = (SymmetricAlgorithm)CryptoHelper2.CreateSymmetricAlgorithm("3des");
		}
		catch (Exception ex)
		{
			throw new ProtocolException(271, ProtocolException.GetMessage(ex));
		}
		CryptoHelper2.SetCipherMode(cipher, CipherMode.CBC);
		CryptoHelper2.SetPaddingMode(cipher, PaddingMode.PKCS7);
		try
		{
			HashChain deriver = new HashChain();
			deriver.SetPassword(password);
			deriver.SetSalt(salt);
			deriver.ComputeAndCopy(0, key, null, false);
			ICryptoTransform transform = (ICryptoTransform)BlockDigest128.CreateTransform<SymmetricAlgorithm>(cipher, key, salt, 'R', 64);
			data = transform.TransformFinalBlock(data, 0, data.Length);
		}
		catch (Exception ex2)
		{
			throw new ProtocolException(271, "Could not encrypt data (" + ProtocolException.GetMessage(ex2) + ").");
		}
		return data;
	}

	public static byte[] EncryptPemPayload(byte[] data, string label, string password)
	{
		byte[] salt = CryptoHelper2.GenerateRandomBytes(8) as byte[];
		byte[] encrypted = Encrypt3Des(data, password, salt);
		string header = "Proc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC," + DataCodec.DecodeAsciiOrLatin1(DataCodec.TransformBytesFlag(8, salt, true)) + "\r\n\r\n";
		return DataCodec.BuildPemBlock(encrypted, label, 5, 64, header) as byte[];
	}

	public static BagAttributesSequence EncodeRsaPrivateKey(RSAParameters parameters)
	{
		RsaPrivateKey3 key = new RsaPrivateKey3();
		key.Version.Value = 0;
		key.Modulus.Magnitude = ToUnsignedInteger(parameters.Modulus);
		key.PublicExponent.Magnitude = ToUnsignedInteger(parameters.Exponent);
		key.PrivateExponent.Magnitude = ToUnsignedInteger(parameters.D);
		key.Prime1.Magnitude = ToUnsignedInteger(parameters.P);
		key.Prime2.Magnitude = ToUnsignedInteger(parameters.Q);
		key.Exponent1.Magnitude = ToUnsignedInteger(parameters.DP);
		key.Exponent2.Magnitude = ToUnsignedInteger(parameters.DQ);
		key.Coefficient.Magnitude = ToUnsignedInteger(parameters.InverseQ);
		key.OtherPrimes.DefiniteLength = false;
		BagAttributesSequence result = new BagAttributesSequence();
		result.header.Value = 0;
		result.localAttributes.ObjectId.Oid = "1.2.840.113549.1.1.1";
		result.extraAttributes.Bytes = key.Encode2();
		result.defaultValue.DefiniteLength = true;
		return result;
	}

	private static BagAttributesSequence EncodeDsaPrivateKey(DSAParameters parameters)
	{
		PublicKeyInfo domain = new PublicKeyInfo();
		domain.PublicKey.Magnitude = ToUnsignedInteger(parameters.G);
		domain.Algorithm.Magnitude = ToUnsignedInteger(parameters.P);
		domain.Parameters.Magnitude = ToUnsignedInteger(parameters.Q);
		Utf8Counter privateValue = new Utf8Counter();
		privateValue.Magnitude = ToUnsignedInteger(parameters.X);
		BagAttributesSequence result = new BagAttributesSequence();
		result.header.Value = 0;
		result.localAttributes.ObjectId.Oid = "1.2.840.10040.4.1";
		result.localAttributes.Parameters = domain;
		result.extraAttributes.Bytes = privateValue.Encode2();
		result.defaultValue.DefiniteLength = true;
		return result;
	}

	public static byte[] BuildPkcs12(string subject, int serialNumber, string password, int validityDays, Certificate issuer, CertificateInfo2 keySource, UntypedList extensions, int keySize, string signatureAlgorithm)
	{
		string keyAlgorithm = "1.2.840.113549.1.1.1";
		string signatureOid = GetSignatureOid(signatureAlgorithm);
		if (issuer != null && TextHelper2.Matches(issuer.GetKeyAlgorithm(), "X957_DSA", 590, 633))
		{
			keyAlgorithm = "1.2.840.10040.4.1";
			signatureOid = "1.2.840.10040.4.3";
		}
		else if (keySource != null && TextHelper2.Matches(keySource.GetKeyAlgorithm(), "X957_DSA", 771, 820))
		{
			keyAlgorithm = "1.2.840.10040.4.1";
			signatureOid = "1.2.840.10040.4.3";
		}
		AsymmetricAlgorithm provider = null;
		BagAttributesSequence privateKey = null;
		if (TextHelper2.Matches(keyAlgorithm, "1.2.840.113549.1.1.1", 38, 17))
		{
			provider = new CustomRsaProvider();
			MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize<AsymmetricAlgorithm>(provider, keySize, 79, 116);
			RSAParameters rsaParameters = RsaKeyExporter.ExportRsaParameters<RSA>((CustomRsaProvider)provider, true, '́', 891);
			privateKey = EncodeRsaPrivateKey(rsaParameters);
		}
		else if (TextHelper2.Matches(keyAlgorithm, "1.2.840.10040.4.1", 925, 938))
		{
			provider = new DsaAlgorithm();
			MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize<AsymmetricAlgorithm>(provider, keySize, 85, 110);
			DSAParameters dsaParameters = ((DsaAlgorithm)provider).ExportKey(true);
			privateKey = EncodeDsaPrivateKey(dsaParameters);
		}
		TaggedSequence pbeParameters = new TaggedSequence();
		byte[] salt = CryptoHelper2.GenerateRandomBytes(8) as byte[];
		CryptoHelper2.FillRandomBytes(salt);
		pbeParameters.header.Bytes = salt;
		pbeParameters.body.Value = 2000;
		ContentTypeSequence encryptedKey = new ContentTypeSequence();
		encryptedKey.EncryptionAlgorithm.ObjectId.Oid = "1.2.840.113549.1.12.1.3";
		encryptedKey.EncryptionAlgorithm.Parameters = pbeParameters;
		encryptedKey.EncryptedData.Bytes = TransformWithPassword(privateKey.Encode2(), "1.2.840.113549.1.12.1.3", pbeParameters.header.Bytes, pbeParameters.body.Value, password);
		FileHandleAttribute localKeyId = new FileHandleAttribute();
		localKeyId.AttributeType.Oid = "1.2.840.113549.1.9.21";
		Asn1OctetString keyId = new Asn1OctetString();
		keyId.Bytes = DataCodec.ToBytesInt32(16777216);
		localKeyId.Values.AddAttribute(keyId);
		FileHandleAttribute friendlyName = new FileHandleAttribute();
		friendlyName.AttributeType.Oid = "1.2.840.113549.1.9.20";
		string nameText = "";
		Random random = new Random();
		for (int i = 0; i < 18; i++)
		{
			nameText = nameText + random.Next(0, 9);
		}
		Asn1Element nameValue = new Asn1Element();
		nameValue.SetTag(30);
		nameValue.Content = DataCodec.EncodeWithName(nameText, "UTF-16BE");
		friendlyName.Values.AddAttribute(nameValue);
		ContentTypeInfo keyBag = new ContentTypeInfo();
		((Asn1ObjectIdentifier)keyBag.contentType).Oid = "1.2.840.113549.1.12.10.1.2";
		keyBag.content.Inner = encryptedKey;
		keyBag.attributes.Add(localKeyId);
		keyBag.attributes.Add(friendlyName);
		SafeContentsList keyContents = new SafeContentsList();
		SessionHandler.CollectState<ArrayList, object>(keyContents.items, keyBag, 47, 74);
		EmptyOptionalEncoder keyData = new EmptyOptionalEncoder();
		keyData.Bytes = keyContents.Encode2();
		ContentInfo3 keyInfo = new ContentInfo3();
		keyInfo.ContentTypeField.Oid = "1.2.840.113549.1.7.1";
		keyInfo.ExplicitContent.Inner = keyData;
		Asn1Integer version = new Asn1Integer();
		version.Value = 2;
		CertificateBody certificate = new CertificateBody();
		certificate.CertificateField.Version.Inner = version;
		certificate.CertificateField.SerialNumber.Magnitude = new BigIntegerValue(1, DataCodec.ToBytesInt32(serialNumber)).ToByteArray();
		if (issuer == null)
		{
			certificate.CertificateField.Issuer.Value = ParseRdnSequence(subject);
		}
		else
		{
			certificate.CertificateField.Issuer.Value = ParseRdnSequence(issuer.GetSubject());
		}
		certificate.CertificateField.Validity.NotBefore.Text = FormatAsn1Time(OpmlReader.GetTimestamp(146, 149));
		Asn1Time notAfter = certificate.CertificateField.Validity.NotAfter;
		DateTime now = OpmlReader.GetTimestamp(659, 660);
		notAfter.Text = FormatAsn1Time(DateHelper.AddDaysTo(ref now, validityDays, 936, 993));
		certificate.CertificateField.Subject.Value = ParseRdnSequence(subject);
		byte[] encoded = null;
		if (TextHelper2.Matches(keyAlgorithm, "1.2.840.113549.1.1.1", 471, 480))
		{
			RSAParameters publicParameters = RsaKeyExporter.ExportRsaParameters<RSA>((CustomRsaProvider)provider, false, 'Ɯ', 422);
			RsaPublicKeyInfo publicKey = new RsaPublicKeyInfo();
			publicKey.ExponentField.Magnitude = ToUnsignedInteger(publicParameters.Exponent);
			publicKey.ModulusField.Magnitude = ToUnsignedInteger(publicParameters.Modulus);
			encoded = publicKey.Encode2();
			byte[] publicKeyBits = new byte[encoded.Length + 1];
			ArrayUtil.Copy(encoded, 0, publicKeyBits, 1, encoded.Length);
			certificate.CertificateField.SubjectPublicKeyInfo.Algorithm.ObjectId.Oid = "1.2.840.113549.1.1.1";
			certificate.CertificateField.SubjectPublicKeyInfo.PublicKey.Data = publicKeyBits;
			certificate.CertificateField.Signature.ObjectId.Oid = signatureOid;
		}
		else if (TextHelper2.Matches(keyAlgorithm, "1.2.840.10040.4.1", 725, 738))
		{
			DSAParameters publicParameters = ((DsaAlgorithm)provider).ExportKey(false);
			PublicKeyInfo domain = new PublicKeyInfo();
			domain.PublicKey.Magnitude = ToUnsignedInteger(publicParameters.G);
			domain.Algorithm.Magnitude = ToUnsignedInteger(publicParameters.P);
			domain.Parameters.Magnitude = ToUnsignedInteger(publicParameters.Q);
			Asn1BigInteger publicValue = new Asn1BigInteger();
			publicValue.Magnitude = ToUnsignedInteger(publicParameters.Y);
			encoded = publicValue.Encode2();
			byte[] publicKeyBits = new byte[encoded.Length + 1];
			ArrayUtil.Copy(encoded, 0, publicKeyBits, 1, encoded.Length);
			certificate.CertificateField.SubjectPublicKeyInfo.Algorithm.ObjectId.Oid = "1.2.840.10040.4.1";
			certificate.CertificateField.SubjectPublicKeyInfo.PublicKey.Data = publicKeyBits;
			certificate.CertificateField.SubjectPublicKeyInfo.Algorithm.Parameters = domain;
			certificate.CertificateField.Signature.ObjectId.Oid = signatureOid;
		}
		if (extensions.CountItems() > 0)
		{
			certificate.CertificateField.Extensions.DefiniteLength = true;
			CertificateList extensionList = new CertificateList();
			for (int j = 0; j < extensions.CountItems(); j++)
			{
				BinaryPayload2 extension = (BinaryPayload2)extensions.PeekAt(j);
				string extensionOid = extension.GetContent();
				KeyUsageExtension entry = new KeyUsageExtension();
				entry.Usages.Oid = extensionOid;
				entry.Extra.Bytes = extension.GetBytes();
				entry.Critical.DefiniteLength = false;
				extensionList.AddEntry(entry);
			}
			certificate.CertificateField.Extensions.Content = extensionList.Encode2();
		}
		if (issuer != null)
		{
			if (issuer.GetKeyUsage() == 1)
			{
				certificate.AlgorithmField.ObjectId.Oid = signatureOid;
				RSAParameters issuerParameters = (RSAParameters)ToRsaParameters(issuer);
				CustomRsaProvider signer = new CustomRsaProvider();
				MelmeTro.pub.Receive_rsb.ImportKeyParameters<RSA>(signer, issuerParameters, 'ͻ', '̣');
				encoded = signer.ComputeSignature(certificate.CertificateField.Encode2(), GetHashAlgorithm(signatureOid));
			}
			else if (issuer.GetKeyUsage() == 2)
			{
				certificate.AlgorithmField.ObjectId.Oid = signatureOid;
				DSAParameters issuerParameters = (DSAParameters)ToDsaParameters(issuer);
				DsaAlgorithm signer = new DsaAlgorithm();
				signer.ImportKey(issuerParameters);
				byte[] signature = signer.SignWithDefaultHash(certificate.CertificateField.Encode2()) as byte[];
				ModulusExponent signatureValue = new ModulusExponent();
				signatureValue.Modulus.Magnitude = ToUnsignedInteger(DataCodec.SliceBytes(signature, 0, 20));
				signatureValue.Exponent.Magnitude = ToUnsignedInteger(DataCodec.SliceBytes(signature, 20, 20));
				encoded = signatureValue.Encode2();
			}
		}
		else if (TextHelper2.Matches(keyAlgorithm, "1.2.840.113549.1.1.1", 261, 306))
		{
			certificate.AlgorithmField.ObjectId.Oid = signatureOid;
			encoded = ((CustomRsaProvider)provider).ComputeSignature(certificate.CertificateField.Encode2(), GetHashAlgorithm(signatureOid));
		}
		else if (TextHelper2.Matches(keyAlgorithm, "1.2.840.10040.4.1", 385, 438))
		{
			certificate.AlgorithmField.ObjectId.Oid = signatureOid;
			byte[] signature = ((DsaAlgorithm)provider).SignWithDefaultHash(certificate.CertificateField.Encode2()) as byte[];
			ModulusExponent signatureValue = new ModulusExponent();
			signatureValue.Modulus.Magnitude = ToUnsignedInteger(DataCodec.SliceBytes(signature, 0, 20));
			signatureValue.Exponent.Magnitude = ToUnsignedInteger(DataCodec.SliceBytes(signature, 20, 20));
			encoded = signatureValue.Encode2();
		}
		byte[] signatureBits = new byte[encoded.Length + 1];
		ArrayUtil.Copy(encoded, 0, signatureBits, 1, encoded.Length);
		certificate.ValueField.Data = signatureBits;
		ContentTypeValue certificateValue = new ContentTypeValue();
		certificateValue.Bytes = certificate.Encode2();
		SafeContentsList certificateContents = new SafeContentsList();
		AddCertificateBag(certificateContents, localKeyId, certificateValue);
		if (issuer != null)
		{
			Certificate[] chain = (Certificate[])issuer.GetChain();
			for (int k = 0; k < chain.Length; k++)
			{
				ContentTypeValue chainValue = new ContentTypeValue();
				chainValue.Bytes = chain[k].GetNativeBytes();
				AddCertificateBag(certificateContents, null, chainValue);
			}
		}
		CryptoHelper2.FillRandomBytes(salt);
		pbeParameters.header.Bytes = salt;
		NamedExtension encryptedData = new NamedExtension();
		encryptedData.Identifier.Value = 0;
		encryptedData.Data.ContentType.Oid = "1.2.840.113549.1.7.1";
		encryptedData.Data.Algorithm.ObjectId.Oid = "1.2.840.113549.1.12.1.6";
		encryptedData.Data.Algorithm.Parameters = pbeParameters;
		encryptedData.Data.EncryptedContent.Bytes = TransformWithPassword(certificateContents.Encode2(), "1.2.840.113549.1.12.1.6", pbeParameters.header.Bytes, pbeParameters.body.Value, password);
		ContentInfo3 certificateInfo = new ContentInfo3();
		certificateInfo.ContentTypeField.Oid = "1.2.840.113549.1.7.6";
		certificateInfo.ExplicitContent.Inner = encryptedData;
		ContentInfoList authenticatedSafe = new ContentInfoList();
		SessionHandler.CollectState<ArrayList, object>(authenticatedSafe.items, keyInfo, 253, 152);
		SessionHandler.CollectState<ArrayList, object>(authenticatedSafe.items, certificateInfo, 554, 591);
		EnvelopedSequence macData = new EnvelopedSequence();
		macData.version.DigestAlgorithm.ObjectId.Oid = "1.3.14.3.2.26";
		macData.version.DigestAlgorithm.Parameters.SetDefiniteLength(false);
		salt = new byte[20];
		CryptoHelper2.FillRandomBytes(salt);
		macData.recipients.Bytes = salt;
		macData.version.Digest.Bytes = ComputeMac(authenticatedSafe.Encode2(), salt, password);
		macData.optionalData.SetDefiniteLength(false);
		SafeBagSequence pfx = new SafeBagSequence();
		pfx.header.Value = 3;
		pfx.bagValue.ContentTypeField.Oid = "1.2.840.113549.1.7.1";
		pfx.bagValue.ExplicitContent.Inner = new Asn1OctetString(authenticatedSafe.Encode2());
		pfx.attributes = macData;
		return pfx.Encode2();
	}

	private static HashAlgorithm GetHashAlgorithm(string signatureOid)
	{
		IDisposable algorithm;
		if (TextHelper2.Matches(signatureOid, "1.2.840.113549.1.1.2", 533, 546))
		{
			algorithm = new Md2Hash();
		}
		else if (TextHelper2.Matches(signatureOid, "1.2.840.113549.1.1.4", 812, 795))
		{
			algorithm = new BlockDigest128();
		}
		else if (TextHelper2.Matches(signatureOid, "1.2.840.113549.1.1.5", 408, 431))
		{
			algorithm = new Sha1HashAlgorithm();
		}
		else
		{
			if (!TextHelper2.Matches(signatureOid, "1.2.840.113549.1.1.11", 477, 490))
			{
				throw new CryptographicException("Unsupported hash.");
			}
			algorithm = new Sha256HashAlgorithm();
		}
		return algorithm as HashAlgorithm;
	}

	public static string GetSignatureOid(string algorithm)
	{
		if (algorithm == null || algorithm.Length == 0)
		{
			return "1.2.840.113549.1.1.5";
		}
		string text = algorithm.ToUpper();
		if (text.IndexOf("MD2") >= 0)
		{
			return "1.2.840.113549.1.1.2";
		}
		if (text.IndexOf("MD5") >= 0)
		{
			return "1.2.840.113549.1.1.4";
		}
		if (text.IndexOf("SHA1") >= 0 || text.IndexOf("SHA-1") >= 0)
		{
			return "1.2.840.113549.1.1.5";
		}
		if (text.IndexOf("SHA256") >= 0 || text.IndexOf("SHA-256") >= 0)
		{
			return "1.2.840.113549.1.1.11";
		}
		if (text.IndexOf("SHA384") >= 0 || text.IndexOf("SHA-384") >= 0)
		{
			return "1.2.840.113549.1.1.12";
		}
		if (text.IndexOf("SHA512") >= 0 || text.IndexOf("SHA-512") >= 0)
		{
			return "1.2.840.113549.1.1.13";
		}
		if (text.IndexOf("SHA224") >= 0 || text.IndexOf("SHA-224") >= 0)
		{
			return "1.2.840.113549.1.1.14";
		}
		return algorithm;
	}

	private static byte[] TransformWithPassword(byte[] data, string algorithmOid, byte[] salt, int iterations, string password)
	{
		int num = 40;
		if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.1", 803, 788))
		{
			num = 128;
		}
		else if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.2", 567, 512))
		{
			num = 40;
		}
		else if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.3", 148, 163))
		{
			num = 192;
		}
		else if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.4", 409, 430))
		{
			num = 128;
		}
		else if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.5", 962, 1013))
		{
			num = 128;
		}
		else if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.6", 955, 908))
		{
			num = 40;
		}
		PasswordDeriver2 deriver = new PasswordDeriver2();
		deriver.SetSalt(salt);
		deriver.SetHashName("SHA1");
		deriver.SetPassword(password);
		try
		{
			byte[] key = deriver.DeriveKeyBytes(iterations, num / 8) as byte[];
			byte[] iv = deriver.DeriveIvBytes(iterations, 8) as byte[];
			if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.1", 997, 978) || TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.2", 544, 535))
			{
				return Rc4Unsupported.DecryptBytes(data, key);
			}
			if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.3", 72, 127) || TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.4", 904, 959))
			{
				return TripleDesHelper.DecryptTripleDes(data, key, iv);
			}
			if (TextHelper2.Matches(algorithmOid, "1.2.840.113549.1.12.1.5", 426, 413) || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
			{
				return Rc2Crypto.DecryptBlock(data, key, iv, num);
			}
		}
		catch (Exception)
		{
			throw new ProtocolException(271, "Cannot open certificate store: The specified password is not correct.");
		}
		return ProviderBase.EmptyBytes;
	}

	private static byte[] ToUnsignedInteger(byte[] value)
	{
		byte[] result;
		if (value[0] >= 128)
		{
			result = new byte[value.Length + 1];
			ArrayUtil.Copy(value, 0, result, 1, value.Length);
		}
		else
		{
			result = value;
		}
		return result;
	}

	private static void AddCertificateBag(SafeContentsList contents, FileHandleAttribute localKeyId, ContentTypeValue certificate)
	{
		EncryptedContentInfo certificateBag = new EncryptedContentInfo();
		certificateBag.header.Oid = "1.2.840.113549.1.9.22.1";
		certificateBag.content.Inner = certificate;
		ContentTypeInfo bag = new ContentTypeInfo();
		((Asn1ObjectIdentifier)bag.contentType).Oid = "1.2.840.113549.1.12.10.1.3";
		bag.content.Inner = certificateBag;
		if (localKeyId != null)
		{
			bag.attributes.Add(localKeyId);
		}
		SessionHandler.CollectState<ArrayList, object>(contents.items, bag, 753, 660);
	}

	private static byte[] ComputeMac(byte[] data, byte[] salt, string password)
	{
		PasswordDeriver2 deriver = new PasswordDeriver2();
		deriver.SetSalt(salt);
		deriver.SetHashName("SHA1");
		deriver.SetPassword(password);
		try
		{
			byte[] macKey = deriver.DeriveMacBytes(1, 20) as byte[];
			HmacSha1 hmac = new HmacSha1(macKey);
			return (byte[])HashComputer.Compute<HashAlgorithm>(hmac, data, 919, 962);
		}
		catch (Exception)
		{
			throw new ProtocolException(222, "The specified password is not correct.");
		}
	}

	public static bool ContainsCommaSeparated(string names, string text)
	{
		if (text.IndexOf(names) >= 0)
		{
			return true;
		}
		string[] parts = DataCodec.SplitStringChecked(names, ", ", true) as string[];
		names = "";
		for (int i = 0; i < parts.Length; i++)
		{
			string part = parts[i];
			names = part + ((names.Length > 0) ? ", " : "") + names;
		}
		return text.IndexOf(names) >= 0;
	}
}
