using HttpOpsl;

/// <summary>A DSA public key: its public value y and its domain parameters.</summary>
internal interface DsaPublicKey : DsaKeyHolder
{
	BigNumber GetPublicValue();
}

namespace HttpOpsl
{
	/// <summary>A key of the RSA and DSA key factories.</summary>
	internal interface IKey
	{
	}

	internal interface IPublicKey : IKey
	{
	}

	internal interface IPrivateKey : IKey
	{
	}

	/// <summary>A key that has an encoded form.</summary>
	internal interface IEncodable
	{
	}

	/// <summary>The parts a key factory builds a key from.</summary>
	internal interface IKeyParameters
	{
	}

	internal interface IRsaPublicKey : IPublicKey
	{
		BigNumber GetModulus();

		BigNumber GetExponent();
	}

	internal interface IPrivateKeyParameters : IPrivateKey
	{
		BigNumber GetModulus();

		BigNumber GetPrivateExponent();
	}

	internal interface IRsaPrivateCrtKey : IPrivateKeyParameters
	{
		BigNumber GetPublicExponent();

		BigNumber GetPrimeP();

		BigNumber GetPrimeQ();

		BigNumber GetPrimeExponentP();

		BigNumber GetPrimeExponentQ();

		BigNumber GetCrtCoefficient();
	}

	/// <summary>The DSA domain parameters p, q and g.</summary>
	internal interface DsaParameterHolder
	{
		BigNumber GetPrime();

		BigNumber GetSubprime();

		BigNumber GetGenerator();
	}

	/// <summary>A DSA key and its domain parameters.</summary>
	internal interface DsaKeyHolder
	{
		DsaParameterHolder GetParameters();
	}

	internal interface DsaPrivateKeyHolder : DsaKeyHolder
	{
		BigNumber GetPrivateValue();
	}

	/// <summary>The key parts under the names the TLS and certificate code read them by.</summary>
	internal static class KeyParts
	{
		internal static BigNumber g(this IRsaPublicKey key) { return key.GetModulus(); }

		internal static BigNumber m(this IRsaPublicKey key) { return key.GetExponent(); }

		internal static BigNumber GetPublicExponent(this IRsaPublicKey key) { return key.GetExponent(); }

		internal static BigNumber g(this IPrivateKeyParameters key) { return key.GetModulus(); }

		internal static BigNumber P(this IPrivateKeyParameters key) { return key.GetPrivateExponent(); }

		internal static BigNumber GetExponent(this IPrivateKeyParameters key) { return key.GetPrivateExponent(); }

		internal static BigNumber O(this IRsaPrivateCrtKey key) { return key.GetPublicExponent(); }

		internal static BigNumber U(this IRsaPrivateCrtKey key) { return key.GetPrimeP(); }

		internal static BigNumber n(this IRsaPrivateCrtKey key) { return key.GetPrimeQ(); }

		internal static BigNumber Q(this IRsaPrivateCrtKey key) { return key.GetPrimeExponentP(); }

		internal static BigNumber C(this IRsaPrivateCrtKey key) { return key.GetPrimeExponentQ(); }

		internal static BigNumber Y(this IRsaPrivateCrtKey key) { return key.GetCrtCoefficient(); }

		internal static BigNumber T(this DsaParameterHolder parameters) { return parameters.GetPrime(); }

		internal static BigNumber z(this DsaParameterHolder parameters) { return parameters.GetSubprime(); }

		internal static BigNumber Ha(this DsaParameterHolder parameters) { return parameters.GetGenerator(); }

		internal static DsaParameterHolder HH(this DsaKeyHolder key) { return key.GetParameters(); }

		internal static BigNumber Hx(this DsaPrivateKeyHolder key) { return key.GetPrivateValue(); }

		internal static BigNumber Hb(this DsaPublicKey key) { return key.GetPublicValue(); }
	}
}
