/*
 * Holds RSA numbers filled by subclass constructors and turns them into key objects in
 * BuildRsaKey. The modulus and public exponent become KeyHandle, and the private exponent becomes
 * KeyParameters. When both primes are known, the private key is built in CRT form, deriving any
 * missing CRT values. Otherwise it uses only the modulus and private exponent.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using MelmeTro;

namespace QuadeRix
{
	internal abstract class RsaKeyBase2 : KeyParserBase
	{
		protected internal BigIntegerValue Modulus = null;

		protected internal BigIntegerValue PublicExponent = null;

		protected internal BigIntegerValue PrivateExponent = null;

		protected internal BigIntegerValue Prime1 = null;

		protected internal BigIntegerValue Prime2 = null;

		protected internal BigIntegerValue Exponent1 = null;

		protected internal BigIntegerValue Exponent2 = null;

		protected internal BigIntegerValue Coefficient = null;

		protected internal RsaKeyBase2()
		{
			this.KeyType = 1;
		}

		protected internal void BuildRsaKey(string keyFormat)
		{
			// The modulus and at least one exponent are checked before the try, so these errors
			// keep their own messages.
			bool flag = this.Modulus == null;
			if (flag)
			{
				object obj = "RSA key data contained no modulus.";
				throw new ProtocolException(280, obj as string);
			}
			flag = (this.PublicExponent == null && this.PrivateExponent == null);
			if (flag)
			{
				object obj = "RSA key data contained no public or private values.";
				throw new ProtocolException(280, obj as string);
			}
			try
			{
				object obj2 = KeyParserBase.CreateProvider("RSA", keyFormat);
				flag = (this.PublicExponent != null);
				if (flag)
				{
					this.KeyHandle = ((AsymmetricKey2)obj2).CreateSignature(new KeyPair(this.Modulus, this.PublicExponent));
				}
				flag = (this.PrivateExponent != null);
				if (flag)
				{
					// CRT form needs e, p and q; if any of them is missing, the else branch uses
					// only n and d.
					bool flag2 = this.PublicExponent == null || this.Prime1 == null || this.Prime2 == null;
					if (!flag2)
					{
						flag2 = (this.Exponent1 == null);
						if (flag2)
						{
							// Example with p = 61, q = 53, d = 2753: Exponent1 = 2753 mod 60 = 53
							// and Exponent2 = 2753 mod 52 = 49. Coefficient = 53^-1 mod 61 = 38,
							// since 53 * 38 = 2014 = 33 * 61 + 1. Values already read from the
							// input are kept.
							this.Exponent1 = this.PrivateExponent.Mod(this.Prime1.Subtract(BigIntegerValue.One));
						}
						flag2 = (this.Exponent2 == null);
						if (flag2)
						{
							this.Exponent2 = this.PrivateExponent.Mod(this.Prime2.Subtract(BigIntegerValue.One));
						}
						flag2 = (this.Coefficient == null);
						if (flag2)
						{
							this.Coefficient = this.Prime2.ModInverse(this.Prime1);
						}
						this.KeyParameters = ((AsymmetricKey2)obj2).CreateKeyAgreement(new RsaPrivateCrtKeySpec2(this.Modulus, this.PublicExponent, this.PrivateExponent, this.Prime1, this.Prime2, this.Exponent1, this.Exponent2, this.Coefficient));
					}
					else
					{
						this.KeyParameters = ((AsymmetricKey2)obj2).CreateKeyAgreement(new RsaPublicKeySpec2(this.Modulus, this.PrivateExponent));
					}
				}
			}
			catch (Exception)
			{
				object obj = "Could not validate RSA key data.";
				throw new ProtocolException(280, obj as string);
			}
		}

		/// <summary>
		/// Returns UTF-8 only when selector XOR key equals 114, and null otherwise.
		/// </summary>
		internal static Encoding GetEncoding(short selector, char key)
		{
			Encoding result = null;
			if (((selector ^ key) - 114) == 0)
			{
				result = Encoding.UTF8;
			}
			return result;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct KeyState
		{
			internal string Algorithm;

			internal ObjectTable Source;

			internal RSBContext Context;

			internal string Label;

			internal string Format;

			internal string Secret;

			internal string Hint;

			internal string Digest;
		}
	}
}
