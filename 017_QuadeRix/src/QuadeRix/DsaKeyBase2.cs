/*
 * Holds the DSA numbers p (Prime), q (SubPrime), g (Generator), x (PrivateValue) and y
 * (PublicValue), which a subclass constructor fills from its input format. The constructor then
 * calls BuildDsaKey, which turns them into key objects. BuildDsaKey stores the public result in
 * KeyHandle and the private one in KeyParameters, so it must run after every field the input
 * supplies has been set.
 */
using System;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix
{
	internal abstract class DsaKeyBase2 : KeyParserBase
	{
		protected internal BigIntegerValue PrivateValue = null;

		protected internal BigIntegerValue Prime = null;

		protected internal BigIntegerValue SubPrime = null;

		protected internal BigIntegerValue Generator = null;

		protected internal BigIntegerValue PublicValue = null;

		protected internal DsaKeyBase2()
		{
			// KeyType 2 marks DSA; the RSA parsers use 1.
			this.KeyType = 2;
		}

		protected internal void BuildDsaKey(string keyFormat)
		{
			// p, q and g are required. These checks and the derivation of y run before the try, so
			// their errors keep their own messages.
			bool flag = this.Prime == null || this.SubPrime == null || this.Generator == null;
			if (flag)
			{
				object obj = "DSA key data is missing one or more parameters.";
				throw new ProtocolException(280, obj as string);
			}
			flag = (this.PublicValue == null && this.PrivateValue == null);
			if (flag)
			{
				object obj = "DSA key data contained no public or private values.";
				throw new ProtocolException(280, (string)obj);
			}
			flag = (this.PublicValue == null);
			if (flag)
			{
				// Derives y = g^x mod p when only x was supplied. For example, p = 23, g = 5 and x
				// = 6 give 5^6 = 15625, and 15625 mod 23 = 8. q is not used here.
				this.PublicValue = this.Generator.ModPow(this.PrivateValue, this.Prime);
			}
			try
			{
				object obj2 = KeyParserBase.CreateProvider("DSA", keyFormat);
				flag = (this.PublicValue != null);
				if (flag)
				{
					this.KeyHandle = ((AsymmetricKey2)obj2).CreateSignature(new DsaPublicKeySpec2(this.PublicValue, this.Prime, this.SubPrime, this.Generator));
				}
				flag = (this.PrivateValue != null);
				if (flag)
				{
					this.KeyParameters = ((AsymmetricKey2)obj2).CreateKeyAgreement(new DsaPrivateKeySpec2(this.PrivateValue, this.Prime, this.SubPrime, this.Generator));
				}
			}
			catch (Exception)
			{
				object obj = "Could not validate DSA key data.";
				throw new ProtocolException(280, obj as string);
			}
		}
	}
}
