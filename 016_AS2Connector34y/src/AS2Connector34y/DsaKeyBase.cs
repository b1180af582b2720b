/*
 * Holds the DSA domain parameters and key values that the subclasses decode. InitializeKey, which
 * the subclass constructors call after decoding, turns them into factory key objects.
 */
using System;
namespace AS2Connector34y
{
	internal abstract class DsaKeyBase : CryptoKeyBase
	{
		protected internal BigNumber PrivateValue = null;

		protected internal BigNumber Prime = null;

		protected internal BigNumber SubPrime = null;

		protected internal BigNumber Generator = null;

		protected internal BigNumber PublicValue = null;

		protected internal void InitializeKey(string a)
		{
			// p, q and g are all required, and a missing one throws before any factory work.
			if (this.Prime == null || this.SubPrime == null || this.Generator == null)
			{
				string text = "DSA key data is missing one or more parameters.";
				throw new ConnectorException2(280, text);
			}
			if (this.PublicValue == null && this.PrivateValue == null)
			{
				string text = "DSA key data contained no public or private values.";
				throw new ConnectorException2(280, text);
			}
			// When only x was supplied, y is filled from g, x and p through i, so a verifier can
			// still be built from private-only input.
			if (this.PublicValue == null)
			{
				this.PublicValue = this.Generator.i(this.PrivateValue, this.Prime);
			}
			// Any factory or spec failure is reported as the code 280 validation error. KeyObject
			// is set only when x is present.
			try
			{
				object obj = CryptoKeyBase.CreateAlgorithm("DSA", a);
				if (this.PublicValue != null)
				{
					this.VerifierObject = (obj as KeyFactory).GeneratePublic(new DsaPublicKeySpec(this.PublicValue, this.Prime, this.SubPrime, this.Generator));
				}
				if (this.PrivateValue != null)
				{
					this.KeyObject = (obj as KeyFactory).GeneratePrivate(new DsaPrivateKeySpec(this.PrivateValue, this.Prime, this.SubPrime, this.Generator));
				}
			}
			catch (Exception)
			{
				string text = "Could not validate DSA key data.";
				throw new ConnectorException2(280, text);
			}
		}

		public override int GetKeySize()
		{
			// Size is 0 until Prime is set.
			if (this.Prime == null)
			{
				return 0;
			}
			return this.Prime.J();
		}

		protected internal DsaKeyBase()
		{
			// KeyBits 2 tags this key as DSA, where RSA keys use 1.
			this.KeyBits = 2;
		}
	}
}
