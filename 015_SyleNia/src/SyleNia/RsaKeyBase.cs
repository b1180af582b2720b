/*
 * Holds RSA key components set by the subclass constructors. ImportKey validates them and builds
 * the provider public and private key objects stored in KeyDataBase.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace SyleNia
{
	internal abstract class RsaKeyBase : KeyDataBase
	{
		protected internal RsaKeyBase()
		{
			this.KeyKind = 1;
		}

		/// <summary>
		/// Needs Modulus plus at least one of Exponent and PrivateExponent, and Exponent yields
		/// SecondaryKey. The eight-value private spec is used only when Exponent, Prime1 and Prime2
		/// all exist; otherwise only the modulus and private exponent are passed. Any failure
		/// becomes the code-280 validation error.
		/// </summary>
		protected internal void ImportKey(string provider)
		{
			if (this.Modulus == null)
			{
				throw new SslChainException(280, "RSA key data contained no modulus." as string);
			}
			if (this.Exponent == null && this.PrivateExponent == null)
			{
				throw new SslChainException(280, "RSA key data contained no public or private values." as string);
			}
			try
			{
				KeyAlgorithmFactory factory = KeyDataBase.CreateAlgorithm("RSA", provider);
				if (this.Exponent != null)
				{
					this.SecondaryKey = factory.CreatePublicKey(new RsaPublicKeySpec(this.Modulus, this.Exponent));
				}
				if (this.PrivateExponent != null)
				{
					if (this.Exponent != null && this.Prime1 != null && this.Prime2 != null)
					{
						// Decoders that leave these values null rely on this derivation.
						// RsaKeyFromStream, for example, never sets Exponent1 or Exponent2.
						if (this.Exponent1 == null)
						{
							this.Exponent1 = this.PrivateExponent.Ig(this.Prime1.Q(BigNumber.akc));
						}
						if (this.Exponent2 == null)
						{
							this.Exponent2 = this.PrivateExponent.Ig(this.Prime2.Q(BigNumber.akc));
						}
						if (this.Coefficient == null)
						{
							this.Coefficient = this.Prime2.IN(this.Prime1);
						}
						this.PrimaryKey = factory.CreatePrivateKey(new RsaPrivateKeySpec(this.Modulus, this.Exponent, this.PrivateExponent, this.Prime1, this.Prime2, this.Exponent1, this.Exponent2, this.Coefficient));
					}
					else
					{
						this.PrimaryKey = factory.CreatePrivateKey(new RsaPrivateSpec(this.Modulus, this.PrivateExponent));
					}
				}
			}
			catch (Exception exception)
			{
				throw new SslChainException(280, "Could not validate RSA key data." as string);
			}
		}

		internal static void ReleaseSecBuffer(SecBuffer buffer, char key, char check)
		{
			// Forwards the buffer to SSLSockFilter.FreeContextBuffer. The key and check arguments
			// do not change the call.
			SSLSockFilter.FreeContextBuffer(buffer);
		}

		protected internal BigNumber Modulus = null;
		protected internal BigNumber Exponent = null;
		protected internal BigNumber PrivateExponent = null;
		protected internal BigNumber Prime1 = null;
		protected internal BigNumber Prime2 = null;
		protected internal BigNumber Exponent1 = null;
		protected internal BigNumber Exponent2 = null;
		protected internal BigNumber Coefficient = null;
	}
}
