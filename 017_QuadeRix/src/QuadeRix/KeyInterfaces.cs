namespace QuadeRix
{
	/// <summary>A private key, as the certificate stores hand it out.</summary>
	internal interface AsymmetricKey : IPayloadSource
	{
	}

	/// <summary>A public key, as the certificate stores hand it out.</summary>
	internal interface CertificateResult : IPayloadSource
	{
	}

	/// <summary>A key specification that KeyFactory turns into a key.</summary>
	internal interface IKeyParameters
	{
	}

	/// <summary>A public key made by KeyFactory.</summary>
	internal interface DsaNativeKey : CertificateResult
	{
	}

	/// <summary>A private key made by KeyFactory.</summary>
	internal interface IKeyInfo : AsymmetricKey
	{
	}

	/// <summary>An RSA public key: GetReader gives the modulus.</summary>
	internal interface IRsaPublicKeyParts : IReaderSource, DsaNativeKey
	{
		BigIntegerValue GetPublicExponent();
	}

	/// <summary>An RSA private key: GetReader gives the modulus.</summary>
	internal interface IRsaPrivateKeyParts : IReaderSource, IKeyInfo
	{
		BigIntegerValue GetPrivateExponent();
	}

	/// <summary>An RSA private key with its CRT values.</summary>
	internal interface IRsaPrivateCrtKeyParts : IRsaPrivateKeyParts
	{
		BigIntegerValue GetPublicExponent();
		BigIntegerValue GetPrime1();
		BigIntegerValue GetPrime2();
		BigIntegerValue GetExponent1();
		BigIntegerValue GetExponent2();
		BigIntegerValue GetCoefficient();
	}

	/// <summary>DSA domain parameters.</summary>
	internal interface IDsaParameters
	{
		BigIntegerValue GetP();
		BigIntegerValue GetQ();
		BigIntegerValue GetG();
	}

	/// <summary>A DSA key and its domain parameters.</summary>
	internal interface IDsaKey
	{
		IDsaParameters GetParameters();
	}

	internal interface IDsaPublicKeyParts : IDsaKey, DsaNativeKey
	{
		BigIntegerValue GetY();
	}

	internal interface IDsaPrivateKeyParts : IDsaKey, IKeyInfo
	{
		BigIntegerValue GetX();
	}

	/// <summary>A key specification that AsymmetricKey2 turns into a key.</summary>
	internal interface KeySpec
	{
	}

	/// <summary>A public key made by AsymmetricKey2.</summary>
	internal interface ICertificate
	{
		byte[] GetEncoded();
	}

	/// <summary>A private key made by AsymmetricKey2.</summary>
	internal interface IPrivateKey
	{
		byte[] GetEncoded();
	}
}
