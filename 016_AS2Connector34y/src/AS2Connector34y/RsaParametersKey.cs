/*
 * Builds an RSA key from an RSAParameters structure, copying Exponent, Modulus, D, P, Q and
 * InverseQ when they are non-null and non-empty, then calls ImportKey.
 */
using System;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal sealed class RsaParametersKey : RsaKeyBase
	{
		public RsaParametersKey(RSAParameters di, string passPhrase)
		{
			try
			{
				// DP and DQ are never read, so ImportKey derives both CRT exponents when D, P, Q
				// and Exponent are present. Absent members stay null, and that decides which key
				// objects get built.
				if (di.Exponent != null && di.Exponent.Length > 0)
				{
					this.PublicExponent = new BigNumber(1, di.Exponent);
				}
				if (di.Modulus != null && di.Modulus.Length > 0)
				{
					this.Modulus = new BigNumber(1, di.Modulus);
				}
				if (di.D != null && di.D.Length > 0)
				{
					this.PrivateExponent = new BigNumber(1, di.D);
				}
				if (di.P != null && di.P.Length > 0)
				{
					this.PrimeP = new BigNumber(1, di.P);
				}
				if (di.Q != null && di.Q.Length > 0)
				{
					this.PrimeQ = new BigNumber(1, di.Q);
				}
				if (di.InverseQ != null && di.InverseQ.Length > 0)
				{
					this.Coefficient = new BigNumber(1, di.InverseQ);
				}
			}
			catch (Exception)
			{
				string text = "Error decoding key: password was incorrect.";
				throw new ConnectorException2(280, text);
			}
			this.ImportKey(passPhrase);
		}
	}
}
