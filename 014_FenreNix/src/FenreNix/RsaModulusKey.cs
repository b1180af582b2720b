/*
 * Builds an RSA public key from a packet buffer that holds two length-prefixed unsigned integers,
 * the public exponent first and the modulus second, and then validates them through InitializeKey.
 * Read errors become a CodecException.
 */
namespace FenreNix
{
	internal sealed class RsaModulusKey : RsaKeyBase
	{
		public RsaModulusKey(PacketBuffer buffer, string provider)
		{
			try
			{
				PublicExponent = new BigIntegerWrapper(1, buffer.ReadLengthPrefixedBytes());
				Modulus = new BigIntegerWrapper(1, buffer.ReadLengthPrefixedBytes());
			}
			catch (System.Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}
			InitializeKey(provider);
		}

		internal static void SetAllowAutoRedirect<T0>(T0 request, bool allow, int check1, char check2) where T0 : System.Net.HttpWebRequest
		{
			request.AllowAutoRedirect = allow;
		}
	}
}
