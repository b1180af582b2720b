/*
 * Holds the RSA key parts that the subclasses fill, and ImportKey turns them into factory key
 * objects. It builds a public key whenever the public exponent is present and a private key
 * whenever the private exponent is, using the CRT form when e, p and q are all known.
 */
using System;
using System.Security.Cryptography;
namespace AS2Connector34y
{
	internal abstract class RsaKeyBase : CryptoKeyBase
	{
		public override int GetKeySize()
		{
			// Size is 0 until Modulus is set; after that it comes from Modulus.J.
			if (this.Modulus == null)
			{
				return 0;
			}
			return this.Modulus.J();
		}

		protected internal BigNumber Modulus = null;

		protected internal BigNumber PublicExponent = null;

		protected internal BigNumber PrivateExponent = null;

		protected internal BigNumber PrimeP = null;

		protected internal BigNumber PrimeQ = null;

		protected internal BigNumber ExponentP = null;

		protected internal BigNumber ExponentQ = null;

		protected internal BigNumber Coefficient = null;

		protected internal void ImportKey(string b)
		{
			object obj;
			string text;
			// Modulus is required, plus at least one of the two exponents.
			if (this.Modulus == null)
			{
				obj = "RSA key data contained no modulus.";
				throw new ConnectorException2(280, (string)obj);
			}
			if (this.PublicExponent == null && this.PrivateExponent == null)
			{
				obj = "RSA key data contained no public or private values.";
				throw new ConnectorException2(280, (string)obj);
			}
			try
			{
				object obj2 = CryptoKeyBase.CreateAlgorithm("RSA", b);
				if (this.PublicExponent != null)
				{
					this.VerifierObject = (obj2 as KeyFactory).GeneratePublic(new RsaPublicKeySpec(this.Modulus, this.PublicExponent));
				}
				if (this.PrivateExponent != null)
				{
					// The CRT form needs e, p and q. A missing dP is derived from d and p, a
					// missing dQ from d and q, and a missing coefficient from q and p, so sources
					// that lack them still yield a CRT key.
					if (this.PublicExponent != null && this.PrimeP != null && this.PrimeQ != null)
					{
						if (this.ExponentP == null)
						{
							this.ExponentP = this.PrivateExponent.K(this.PrimeP.D(BigNumber.d));
						}
						if (this.ExponentQ == null)
						{
							this.ExponentQ = this.PrivateExponent.K(this.PrimeQ.D(BigNumber.d));
						}
						if (this.Coefficient == null)
						{
							this.Coefficient = this.PrimeQ.x(this.PrimeP);
						}
						this.KeyObject = (obj2 as KeyFactory).GeneratePrivate(new RsaCrtPrivateKeySpec(this.Modulus, this.PublicExponent, this.PrivateExponent, this.PrimeP, this.PrimeQ, this.ExponentP, this.ExponentQ, this.Coefficient));
					}
					else
					{
						// Without e, p or q, the private key is described only by the modulus and
						// the private exponent.
						this.KeyObject = (obj2 as KeyFactory).GeneratePrivate(new RsaPrivateKeySpec(this.Modulus, this.PrivateExponent));
					}
				}
			}
			catch (Exception)
			{
				// Any derivation or factory failure is reported as the code 280 validation error.
				text = "Could not validate RSA key data.";
				throw new ConnectorException2(280, text);
			}
		}

		protected internal RsaKeyBase()
		{
			// KeyBits 1 tags this key as RSA.
			this.KeyBits = 1;
		}
	}
}
