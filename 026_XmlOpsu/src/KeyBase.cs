/*
 * Defines the shared base for decoded keys and its RSA branch. KeyBase exposes Instance, built
 * from the public parts, Parameters, built from the private parts, and a kind code, and it picks
 * the KeyAlgorithm provider. RsaKeyBase holds the RSA numbers that subclasses decode and converts
 * them in ImportKeyData, which each subclass constructor calls last.
 */
using System;
using System.Net.Sockets;

using System.Resources;
using System.Security.Cryptography.X509Certificates;


namespace XmlOpsu
{
	internal abstract class KeyBase
{
	/// <summary>
	/// Stays null unless ImportKeyData had a private value or private exponent.
	/// </summary>
	public KeyParameters GetParameters()
	{
		KeyParameters parameters = Parameters;
		return parameters;
	}

	/// <summary>
	/// Stays null unless ImportKeyData had a public value or public exponent.
	/// </summary>
	public AsymmetricKey GetInstance()
	{
		AsymmetricKey instance = Instance;
		return instance;
	}

	public int GetKeyKind()
	{
		int keyKind = KeyKind;
		return keyKind;
	}



	protected internal KeyParameters Parameters = null;

	protected internal AsymmetricKey Instance = null;

	protected internal int KeyKind = 0;

	protected KeyBase()
	{
	}


	protected internal static KeyAlgorithm CreateProvider(string algorithm, string provider)
	{
		KeyAlgorithm keyAlgorithm;
		// A null provider name, or one whose GetStringLength is not positive, falls back to the
		// default KeyAlgorithm for the algorithm.
		if ((provider != null) && (CryptoProvider.GetStringLength(provider, 541, 638) > 0))
		{
			keyAlgorithm = KeyAlgorithm.CreateFromAlgorithm(algorithm, provider);
		}
		else
		{
			keyAlgorithm = KeyAlgorithm.CreateDefault(algorithm);
		}

		return keyAlgorithm;
	}


	internal static string GetCertificateSubject(X509Certificate certificate, int key, int check)
	{
		while ((check ^ key) != 64)
		{
		}

		return certificate.Subject;
	}
}


	internal abstract class RsaKeyBase : KeyBase
{
	protected internal RsaKeyBase()
	{
		KeyKind = 1;
	}

	protected internal void ImportKeyData(string provider)
	{
		string message;
		if (Modulus == null)
		{
			message = "RSA key data contained no modulus.";
			throw new AsnDecodeException(280, message);
		}

		if ((PublicExponent == null) && (PrivateExponent == null))
		{
			message = "RSA key data contained no public or private values.";
			throw new AsnDecodeException(280, message);
		}

		try
		{
			KeyAlgorithm keyAlgorithm = KeyBase.CreateProvider("RSA", provider);
			if (PublicExponent != null)
			{
				Instance = keyAlgorithm.CreateKeyEncoder(new RsaPublicKeySpec(Modulus, PublicExponent));
			}

			if (PrivateExponent != null)
			{
				// The CRT spec needs the public exponent and both primes. Without them, only the
				// modulus and private exponent are encoded.
				if (((PublicExponent != null) && (Prime1 != null)) && (Prime2 != null))
				{
					// Only absent values are computed, so decoded ones are kept, such as the
					// coefficient read by RsaBlobPrivateKey.
					if (Exponent1 == null)
					{
						Exponent1 = PrivateExponent.T(Prime1.A(KeyInteger.hm));
					}

					if (Exponent2 == null)
					{
						Exponent2 = PrivateExponent.T(Prime2.A(KeyInteger.hm));
					}

					if (Coefficient == null)
					{
						Coefficient = Prime2.e(Prime1);
					}

					Parameters = keyAlgorithm.CreateParamEncoder(new RsaPrivateCrtKeySpec(Modulus, PublicExponent, PrivateExponent, Prime1, Prime2, Exponent1, Exponent2, Coefficient));
				}
				else
				{
					Parameters = keyAlgorithm.CreateParamEncoder(new RsaPrivateKeySpec(Modulus, PrivateExponent));
				}
			}
		}
		catch (Exception)
		{
			message = "Could not validate RSA key data.";
			throw new AsnDecodeException(280, message);
		}
	}



	protected internal KeyInteger Modulus = null;

	protected internal KeyInteger PublicExponent = null;

	protected internal KeyInteger PrivateExponent = null;

	protected internal KeyInteger Prime1 = null;

	protected internal KeyInteger Prime2 = null;

	protected internal KeyInteger Exponent1 = null;

	protected internal KeyInteger Exponent2 = null;

	protected internal KeyInteger Coefficient = null;
}


}
