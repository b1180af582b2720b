/*
 * Holds RSA key parts that subclasses decode, and builds the public key context and the private
 * key handle from them in InitializeKey, which subclasses call at the end of their constructors. A
 * public key is created whenever the public exponent is known. A private key uses the CRT form
 * when the public exponent and both primes are present, and the plain modulus and exponent form
 * otherwise. GetAuthToken passes its string arguments and handles on to
 * SystemNTLM.GetAuthenticationToken.
 */
namespace FenreNix
{
	internal abstract class RsaKeyBase : AsymmetricKeyBase
	{
		protected internal BigIntegerWrapper Modulus = null;
		protected internal BigIntegerWrapper PublicExponent = null;
		protected internal BigIntegerWrapper PrivateExponent = null;
		protected internal BigIntegerWrapper Prime1 = null;
		protected internal BigIntegerWrapper Prime2 = null;
		protected internal BigIntegerWrapper Exponent1 = null;
		protected internal BigIntegerWrapper Exponent2 = null;
		protected internal BigIntegerWrapper Coefficient = null;
		protected internal RsaKeyBase()
		{
			KeyType = 1;
		}

		protected internal void InitializeKey(string provider)
		{
			if ((Modulus == null))
			{
				throw new CodecException(280, "RSA key data contained no modulus.");
			}
			if (((PublicExponent == null) && (PrivateExponent == null)))
			{
				throw new CodecException(280, "RSA key data contained no public or private values.");
			}
			try
			{
				KeyAlgorithm factory = AsymmetricKeyBase.CreateProvider("RSA", provider);
				if ((PublicExponent != null))
				{
					KeyContext = factory.CreatePublicKey(new PublicKeySpec(Modulus, PublicExponent));
				}
				if ((PrivateExponent != null))
				{
					// Missing CRT values are derived: Exponent1 = PrivateExponent mod (Prime1 -
					// 1), Exponent2 = PrivateExponent mod (Prime2 - 1), and Coefficient = the
					// inverse of Prime2 modulo Prime1. For example, with Prime1 = 11, Prime2 = 3
					// and PrivateExponent = 7: Exponent1 = 7 mod 10 = 7, Exponent2 = 7 mod 2 = 1,
					// and Coefficient = 4, because 3 × 4 = 12 ≡ 1 mod 11.
					if (((PublicExponent != null) && ((Prime1 != null) && (Prime2 != null))))
					{
						if ((Exponent1 == null))
						{
							Exponent1 = PrivateExponent.Mod(Prime1.Subtract(BigIntegerWrapper.One));
						}
						if ((Exponent2 == null))
						{
							Exponent2 = PrivateExponent.Mod(Prime2.Subtract(BigIntegerWrapper.One));
						}
						if ((Coefficient == null))
						{
							Coefficient = Prime2.ModInverse(Prime1);
						}
						KeyHandle = factory.CreatePrivateKey(new PrivateCrtKeySpec(Modulus, PublicExponent, PrivateExponent, Prime1, Prime2, Exponent1, Exponent2, Coefficient));
					}
					else
					{
						KeyHandle = factory.CreatePrivateKey(new PrivateKeySpec(Modulus, PrivateExponent));
					}
				}
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Could not validate RSA key data.");
			}
		}

		internal static byte[] GetAuthToken<T0, T1, T2, T3, T4>(T4 value1, T1 value2, T0 value3, T2 value4, T3 value5, byte[] token, bool flag, ref nsoftware.Sys.Internal.Public.SecHandle firstHandle, ref nsoftware.Sys.Internal.Public.SecHandle secondHandle, int check1, short check2) where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class
		{
			return nsoftware.Sys.Internal.Public.SystemNTLM.GetAuthenticationToken((string)(object)value1, (string)(object)value2, (string)(object)value3, (string)(object)value4, (string)(object)value5, token, flag, ref firstHandle, ref secondHandle);
		}
	}
}
