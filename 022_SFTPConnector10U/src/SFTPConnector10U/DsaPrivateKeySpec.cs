/*
 * Extends DsaPublicKeySpec with six more BigNumbers. The base keeps modulus and privateExponent,
 * three values go into a KeySpecParts instance, and three go into the inherited Prime, Subprime
 * and Generator fields. The getters return values by storage position rather than by parameter
 * name, and DsaPrivateKeyInfo in RsaPrivateKey2 reads them back through those getters. Each static
 * helper makes its library call only when two key arguments XOR to a fixed value.
 */
namespace SFTPConnector10U
{
	
	internal sealed class DsaPrivateKeySpec : DsaPublicKeySpec
	{
		private CharDecoder.KeySpecParts parts;
		
		/// <summary>
		/// The base receives modulus and privateExponent. So the inherited GetPrime returns
		/// modulus, and the base GetSubprime returns privateExponent, while publicExponent is held
		/// in parts.
		/// </summary>
		public DsaPrivateKeySpec(BigNumber modulus, BigNumber publicExponent, BigNumber privateExponent, BigNumber prime1, BigNumber prime2, BigNumber exponent1, BigNumber exponent2, BigNumber coefficient):base(modulus, privateExponent)
		{
			parts = new CharDecoder.KeySpecParts();
			parts.PublicExponent = null;
			parts.Prime1 = null;
			Prime = null;
			Subprime = null;
			parts.Exponent2 = null;
			Generator = null;
			parts.PublicExponent = publicExponent;
			parts.Prime1 = prime1;
			Prime = prime2;
			Subprime = exponent1;
			parts.Exponent2 = exponent2;
			Generator = coefficient;
		}
		
		public BigNumber GetModulus()
		{
			object t = parts.PublicExponent;
			return t as BigNumber;
		}

		/// <summary>
		/// Hides the base GetSubprime, so the result depends on the static type of the reference.
		/// Through this type it returns prime1; through a DsaPublicKeySpec reference it returns
		/// privateExponent.
		/// </summary>
		public new BigNumber GetSubprime()
		{
			object t = parts.Prime1;
			return t as BigNumber;
		}
		
		public BigNumber GetPrime2()
		{
			BigNumber t = Prime;
			return t as BigNumber;
		}
		
		public BigNumber GetSubprime2()
		{
			BigNumber t = Subprime;
			return t as BigNumber;
		}
		
		public BigNumber GetCofactor()
		{
			object t = parts.Exponent2;
			return t as BigNumber;
		}
		
		public BigNumber GetSeedValue()
		{
			BigNumber t = Generator;
			return t as BigNumber;
		}
		
		/// <summary>
		/// Concatenates the string forms of first, second and third only when key1 XOR key2 is 18;
		/// otherwise it returns null.
		/// </summary>
		internal static string Describe<T0, T1, T2>(T2 first, T0 second, T1 third, char key1, short key2)
		{
			if ((key1 ^ key2) != 18)
				return null;
			return string.Concat((object)first, (object)second, (object)third);
		}
		
		internal static void WriteInt(System.IntPtr address, int offset, int value, int key1, short key2)
		{
			// For any key pair other than XOR 64, memory is left untouched.
			if ((key1 ^ key2) == 64)
				System.Runtime.InteropServices.Marshal.WriteInt32(address, offset, value);
		}
		
		internal static System.IO.Stream GetResponseStream<T0>(T0 response, int key1, short key2) where T0 : System.Net.WebResponse
		{
			// Returns null without opening the stream unless the keys XOR to 64.
			if ((key1 ^ key2) != 64)
				return null;
			return response.GetResponseStream();
		}
		
		internal static System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificate<T0>(T0 certificates, int index, short key1, int key2) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2Collection
		{
			// Indexes the collection only when the keys XOR to 3; otherwise it returns null.
			if ((key2 ^ key1) != 3)
				return null;
			return certificates[index] as System.Security.Cryptography.X509Certificates.X509Certificate2;
		}
	}
}
