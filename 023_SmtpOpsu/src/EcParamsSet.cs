/*
 * Combines key handle, encoding and AsymmetricKeyInfo, and adds a public exponent BigNum.
 */
namespace SmtpOpsu
{
	internal interface EcParamsSet : IKeyHandle, IEncodableKey, AsymmetricKeyInfo
	{
		BigNum PublicExponent();
	}
}
