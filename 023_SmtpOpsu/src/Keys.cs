/*
 * Builds RSA and DSA key objects from several encodings: DER structures parsed with Asn1Codec,
 * length-prefixed fields read from a PacketBuffer, and .NET RSAParameters. Each concrete
 * constructor decodes its format into the BigNum fields of RsaKeyBase or DsaKeyBase, reports most
 * decoding failures as SmtpException code 280, and then calls the base BuildKey. BuildKey checks
 * which values are present and derives missing ones where it can. It then asks the provider chosen
 * by CreateProvider for a public key, stored in KeyData, and a private key, stored in KeyObject.
 * Callers read the results through GetKeyData, GetKeyObject, GetKind and KeySize.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

#pragma warning disable 1591

namespace SmtpOpsu
{
	#region KeyBase
	/// <summary>
	/// Shared result state for every key. KeyData holds the public key and KeyObject the private
	/// key, and each stays null when the decoded data lacks the matching values, so a public-only
	/// key has a null KeyObject.
	/// </summary>
	internal abstract class KeyBase
	{
		/// <summary>
		/// Key length in bits as each subclass defines it, or 0 before the value it depends on has
		/// been set.
		/// </summary>
		public abstract int KeySize();

		/// <summary>
		/// A non-empty provider name selects PrivateKey.CreateFromAlgorithm with both names. A null
		/// or empty one falls back to PrivateKey.CreateFromName with only the algorithm name, such
		/// as "RSA".
		/// </summary>
		protected internal static PrivateKey CreateProvider(String type, String provider)
		{
			if (provider != null && provider.Length > 0)
			{
				return PrivateKey.CreateFromAlgorithm(type, provider);
			}

			return PrivateKey.CreateFromName(type);
		}

		public IPrivateKey GetKeyObject()
		{
			return KeyObject;
		}

		public IKeyHandle GetKeyData()
		{
			return KeyData;
		}

		public int GetKind()
		{
			return Kind;
		}

		/// <summary>
		/// Stays null until BuildKey finds private values.
		/// </summary>
		protected internal IPrivateKey KeyObject = null;

		/// <summary>
		/// Stays null until BuildKey finds a public value.
		/// </summary>
		protected internal IKeyHandle KeyData = null;

		/// <summary>The key algorithm: 1 for RSA, 2 for DSA.</summary>
		protected internal int Kind = 0;
	}
	#endregion

	#region RsaKeyBase
	/// <summary>
	/// Holds RSA values in CRT order: modulus n, exponents e and d, primes p (Prime1) and q
	/// (Prime2), d mod (p-1), d mod (q-1) and q^-1 mod p. Subclasses set whichever values their
	/// format carries and then call BuildKey.
	/// </summary>
	internal abstract class RsaKeyBase : KeyBase
	{
		protected internal BigNum Modulus = null;

		protected internal BigNum PublicExponent = null;

		protected internal BigNum PrivateExponent = null;

		protected internal BigNum Prime1 = null;

		protected internal BigNum Prime2 = null;

		protected internal BigNum Exponent1 = null;

		protected internal BigNum Exponent2 = null;

		protected internal BigNum Coefficient = null;

		protected internal RsaKeyBase()
		{
			Kind = 1;
		}

		/// <summary>
		/// Needs the modulus and at least one exponent. With e, the public key goes to KeyData.
		/// With d, the private key goes to KeyObject: in CRT form when e, p and q are all present,
		/// otherwise from n and d alone. Any failure inside the provider calls comes back as
		/// SmtpException 280.
		/// </summary>
		protected internal void BuildKey(String provider)
		{
			if (Modulus == null) 
			{
				String error = "RSA key data contained no modulus.";
				throw new SmtpException(280, error);
			}

			if (PublicExponent == null && PrivateExponent == null)
			{
				String error = "RSA key data contained no public or private values.";
				throw new SmtpException(280, error);
			}

			try
			{
				PrivateKey ctx = CreateProvider("RSA", provider);

				if (PublicExponent != null)
				{
					KeyData = ctx.CreatePublicKey(new RsaPublicKeySpec(Modulus, PublicExponent));
				}

				if (PrivateExponent != null)
				{
					// Missing CRT values are derived and stored back in the fields. Example: p=11,
					// q=3, n=33, e=3, d=7 gives Exponent1 = 7 mod 10 = 7, Exponent2 = 7 mod 2 = 1
					// and Coefficient = 3^-1 mod 11 = 4, since 3*4 = 12 ≡ 1.
					if (PublicExponent != null && Prime1 != null && Prime2 != null) 
					{
						if (Exponent1 == null)
						{
							Exponent1 = PrivateExponent.Remainder(Prime1.Subtract(BigNum.One));
						}

						if (Exponent2 == null)
						{
							Exponent2 = PrivateExponent.Remainder(Prime2.Subtract(BigNum.One));
						}

						if (Coefficient == null)
						{
							// This is the inverse of Prime2 modulo Prime1, so which prime a
							// subclass stores in which field changes the result.
							Coefficient = Prime2.ModInverse(Prime1);
						}

						KeyObject = ctx.CreatePrivateKey(new RsaCrtKeySpec(Modulus,
							PublicExponent, PrivateExponent, Prime1, Prime2, Exponent1, Exponent2, Coefficient));
					}
					else
					{
						KeyObject = ctx.CreatePrivateKey(new RsaKeySpec(Modulus, PrivateExponent));
					}
				}
			}
			catch (Exception ex)
			{
				String error = "Could not validate RSA key data.";
				throw new SmtpException(280, error);
			}

		}

		public override int KeySize()
		{
			// Bit length of n: a 2048-bit modulus gives 2048, and n=33 from the example above
			// gives 6.
			return Modulus != null ? Modulus.BitLength() : 0;
		}
	}
	#endregion

	#region EncryptedRsaKey
	/**
		* PKCS#1 RSAPrivateKey structure parser.
		*/
	internal sealed class EncryptedRsaKey : RsaKeyBase
	{
		internal static long ParseLong<T0>(T0 a, int c, int d) where T0 : class { return long.Parse((string)(object)a); }

		/// <summary>
		/// Accepts either a bare RSAPrivateKey sequence or one wrapped with a version, an algorithm
		/// identifier and an octet string that holds it. Both paths end with data holding the first
		/// INTEGER, the modulus, and ap positioned on the remaining fields.
		/// </summary>
		public EncryptedRsaKey(byte[] der, String provider)
		{
			Asn1Codec ap = new Asn1Codec(der);

			try
			{
				ap.TrimToElement();
				// Skips the leading version INTEGER. A failure in these first reads is reported as
				// SmtpException 280.
				ap.ReadInteger();
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			byte[] data = ap.ReadBytes();

			// Tags are tested with bit masks: 16 matches a SEQUENCE (0x30), 4 an OCTET STRING, 2
			// an INTEGER and 3 a BIT STRING. A SEQUENCE here is the algorithm identifier; its OID
			// and NULL are read but not compared against anything.
			if ((ap.GetTag() & 16) == 16)
			{
				Asn1Codec algorithm = new Asn1Codec(data);
				algorithm.ReadOidText();
				algorithm.ReadNull();
				data = ap.ReadBytes();

				if ((ap.GetTag() & 4) == 4)
				{
					// The octet string content is parsed as its own sequence, and its version
					// INTEGER is skipped before the modulus is read.
					ap = new Asn1Codec(data);
					ap.TrimToElement();
					ap.ReadInteger();
					data = ap.ReadBytes();
				}
			}

			if ((ap.GetTag() & 2) != 2)
			{
				String error = "Unknown ASN.1 format for RSA key.";
				throw new SmtpException(280, error);
			}

			try
			{
				// Fields follow the RSAPrivateKey order n, e, d, p, q, d mod (p-1), d mod (q-1),
				// q^-1 mod p, so BuildKey derives nothing and takes the CRT path.
				Modulus = new BigNum(1, data);
				PublicExponent = new BigNum(1, ap.ReadBytes());
				PrivateExponent = new BigNum(1, ap.ReadBytes());
				Prime1 = new BigNum(1, ap.ReadBytes());
				Prime2 = new BigNum(1, ap.ReadBytes());
				Exponent1 = new BigNum(1, ap.ReadBytes());
				Exponent2 = new BigNum(1, ap.ReadBytes());
				Coefficient = new BigNum(1, ap.ReadBytes());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(provider);
		}
	}
	#endregion

	#region RsaPkcs1Key
	internal sealed class RsaPkcs1Key : RsaKeyBase
	{
		/// <summary>
		/// Reads an RSA public key either bare, as a sequence of modulus and exponent, or wrapped
		/// with an algorithm identifier and a bit string containing that sequence. Only n and e are
		/// set, so BuildKey fills KeyData and leaves KeyObject null.
		/// </summary>
		public RsaPkcs1Key(byte[] der, String provider)
		{
			Asn1Codec ap = new Asn1Codec(der);
			byte[] data = null;

			try
			{
				ap.TrimToElement();

				data = ap.ReadBytes();
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			if ((ap.GetTag() & 16) == 16)
			{
				Asn1Codec algorithm = new Asn1Codec(data);
				algorithm.ReadOidText();
				algorithm.ReadNull();
				data = ap.ReadBytes();
			}

			if ((ap.GetTag() & 3) == 3)
			{
				// The first byte of a BIT STRING is its unused-bit count; the inner DER sequence
				// starts after it.
				int unusedBits = data[0];

				ap = new Asn1Codec(CertificateCodec.SafeSlice(data, 1, data.Length - 1));
				ap.TrimToElement();

				data = ap.ReadBytes();
			}

			if ((ap.GetTag() & 2) != 2)
			{
				String error = "Unknown ASN.1 format for RSA key.";
				throw new SmtpException(280, error);
			}

			try
			{
				Modulus = new BigNum(1, data);
				PublicExponent = new BigNum(1, ap.ReadBytes());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(provider);
		}
	}
	#endregion

	#region RsaComponentsKey
	internal sealed class RsaComponentsKey : RsaKeyBase
	{
		/// <summary>
		/// Skips a leading 32-bit value, then reads six ReadBitField values in the order e, d, n,
		/// coefficient, q, p, so Prime2 is read before Prime1. The coefficient is kept as read,
		/// because BuildKey computes it only when it is null. Since e, p and q are present,
		/// BuildKey derives both CRT exponents and builds both keys.
		/// </summary>
		public RsaComponentsKey(byte[] key, String provider)
		{
			try
			{
				PacketBuffer input = new PacketBuffer(key);
				input.ReadInt32();

				PublicExponent = new BigNum(1, input.ReadBitField());
				PrivateExponent = new BigNum(1, input.ReadBitField());
				Modulus = new BigNum(1, input.ReadBitField());
				Coefficient = new BigNum(1, input.ReadBitField());
				Prime2 = new BigNum(1, input.ReadBitField());
				Prime1 = new BigNum(1, input.ReadBitField());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(provider);
		}

		internal sealed class ContextHolder
		{
			internal ExtendedArrayList Context;

			internal ContextHolder()
			{
			}
		}
	}
	#endregion

	#region RsaPublicKey
	internal sealed class RsaPublicKey : RsaKeyBase
	{
		internal static void WriteBytes<T0>(T0 a, byte[] buffer, int offset, int count, int c, int d) where T0 : System.IO.Stream { a.Write(buffer, offset, count); }

		/// <summary>
		/// Reads two length-prefixed values, e first and then n; only KeyData is built.
		/// </summary>
		public RsaPublicKey(PacketBuffer s, String provider)
		{
			try{
				PublicExponent = new BigNum(1, s.ReadLengthPrefixedBytes());
				Modulus = new BigNum(1, s.ReadLengthPrefixedBytes());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}
			
			BuildKey(provider);
		}

		internal sealed class HeaderContainer
		{
			internal ExtendedArrayList Headers;

			internal HeaderContainer()
			{
			}
		}
	}
	#endregion

	#region RsaSplitKey
	internal sealed class RsaSplitKey : RsaKeyBase
	{
		/// <summary>
		/// The public part holds e then n; the private part holds d, p, q and the coefficient, each
		/// length-prefixed. Neither CRT exponent is present, so BuildKey computes both from d, p
		/// and q.
		/// </summary>
		public RsaSplitKey(PacketBuffer publicPart, PacketBuffer privatePart, String provider)
		{
			try
			{
				PublicExponent = new BigNum(1, publicPart.ReadLengthPrefixedBytes());
				Modulus = new BigNum(1, publicPart.ReadLengthPrefixedBytes());
				PrivateExponent = new BigNum(1, privatePart.ReadLengthPrefixedBytes());
				Prime1 = new BigNum(1, privatePart.ReadLengthPrefixedBytes());
				Prime2 = new BigNum(1, privatePart.ReadLengthPrefixedBytes());
				Coefficient = new BigNum(1, privatePart.ReadLengthPrefixedBytes());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(provider);
		}

		internal sealed class KeyHeader
		{
			internal string Label;

			internal long Offset;

			internal long Length;

			internal KeyHeader()
			{
			}
		}
	}
	#endregion

	#region RsaParametersKey
	/// <summary>
	/// An RSA key generated from RSAParameters.
	/// </summary>
	internal sealed class RsaParametersKey : RsaKeyBase
	{
		internal static int GetCaptureLength<T0>(T0 a, int c, int d) where T0 : System.Text.RegularExpressions.Capture { return a.Length; }

		/// <summary>
		/// Copies each non-empty RSAParameters array, and null or empty arrays leave their field
		/// null. DP and DQ are not copied, so BuildKey recomputes them when Exponent, P and Q are
		/// present. A parameter set without Modulus fails in BuildKey, and one with only Modulus
		/// and Exponent yields only a public key.
		/// </summary>
		public RsaParametersKey(RSAParameters rsaParams, String provider)
		{
			try
			{
				if (rsaParams.Exponent != null && rsaParams.Exponent.Length > 0)
				{
					PublicExponent = new BigNum(1, rsaParams.Exponent);
				}

				if (rsaParams.Modulus != null && rsaParams.Modulus.Length > 0)
				{
					Modulus = new BigNum(1, rsaParams.Modulus);
				}

				if (rsaParams.D != null && rsaParams.D.Length > 0)
				{
					PrivateExponent = new BigNum(1, rsaParams.D);
				}

				if (rsaParams.P != null && rsaParams.P.Length > 0)
				{
					this.Prime1 = new BigNum(1, rsaParams.P);
				}

				if (rsaParams.Q != null && rsaParams.Q.Length > 0)
				{
					this.Prime2 = new BigNum(1, rsaParams.Q);
				}

				if (rsaParams.InverseQ != null && rsaParams.InverseQ.Length > 0)
				{
					// InverseQ is q^-1 mod p with Q stored as Prime2, the same value BuildKey
					// would derive.
					Coefficient = new BigNum(1, rsaParams.InverseQ);
				}
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(provider);
		}
	}
	#endregion

	#region DsaKeyBase
	/// <summary>
	/// Holds the DSA domain parameters p (Prime), q (SubPrime) and g (Generator), with the private
	/// value x and the public value y.
	/// </summary>
	internal abstract class DsaKeyBase : KeyBase
	{
		protected internal BigNum PrivateValue = null;

		protected internal BigNum Prime = null;

		protected internal BigNum SubPrime = null;

		protected internal BigNum Generator = null;

		protected internal BigNum PublicValue = null;

		protected internal DsaKeyBase()
		{
			Kind = 2;
		}

		/// <summary>
		/// Requires all three domain parameters and at least one of y or x. Because y is derived
		/// first when it is missing, a key with only x still gets KeyData. KeyObject is built only
		/// when x is present.
		/// </summary>
		protected internal void BuildKey(String provider)
		{
			if (Prime == null || SubPrime == null || Generator == null)
			{
				String error = "DSA key data is missing one or more parameters.";
				throw new SmtpException(280, error);
			}

			if (PublicValue == null && PrivateValue == null)
			{
				String error = "DSA key data contained no public or private values.";
				throw new SmtpException(280, error);
			}

			if (PublicValue == null)
			{
				// y = g^x mod p. Example: p=23, g=4, x=3 gives 64 mod 23 = 18. This step runs
				// before the try, so an error here is not rewrapped as code 280.
				PublicValue = Generator.ModPow(PrivateValue, Prime);
			}

			try
			{
				PrivateKey ctx = CreateProvider("DSA", provider);

				if (PublicValue != null)
				{
					KeyData = ctx.CreatePublicKey(new DsaKeySpec(PublicValue, Prime, SubPrime, Generator));
				}

				if (PrivateValue != null)
				{
					KeyObject = ctx.CreatePrivateKey(new EcKeySpec(PrivateValue, Prime, SubPrime, Generator));
				}
			}
			catch (Exception ex)
			{
				String error = "Could not validate DSA key data.";
				throw new SmtpException(280, error);
			}

		}

		public override int KeySize()
		{
			// Bit length of p; p=23 from the example above gives 5.
			return Prime != null ? Prime.BitLength() : 0;
		}
	}
	#endregion

	#region DsaEncodedKey
	/**
		* ASN1 encoded DSA private key.
		*/
	internal sealed class DsaEncodedKey : DsaKeyBase
	{
		internal static int TransformHashBlock<T0>(T0 a, byte[] c, int d, int e, byte[] f, int g, int h, int i) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return a.TransformBlock(c, d, e, f, g);
		}

		/// <summary>
		/// Handles two private key layouts. In the flat layout the outer sequence holds version, p,
		/// q, g, y and x, and seq stays the outer codec. In the wrapped layout, a SEQUENCE after
		/// the version carries an OID and a nested sequence of p, q and g, followed by an octet
		/// string whose content holds x. The password argument is passed on as the provider name.
		/// Every exception in the block, including the format errors thrown inside it, surfaces as
		/// the outer SmtpException.
		/// </summary>
		internal DsaEncodedKey(byte[] key, String password)
		{
			try
			{
				Asn1Codec dinp = new Asn1Codec(key);
				Asn1Codec seq = dinp;

				try
				{
					dinp.TrimToElement();
					dinp.ReadInteger();
				}
				catch (Exception ex)
				{
					String error = "Error decoding key: password was incorrect.";
					throw new SmtpException(280, error);
				}

				byte[] obj = dinp.ReadBytes();

				if ((dinp.GetTag() & 16) == 16)
				{
					Asn1Codec algorithm = new Asn1Codec(obj);
					algorithm.ReadOidText();
					// The parameters follow the OID. From here seq reads p, q and g from them,
					// while dinp stays on the outer sequence.
					seq = new Asn1Codec(algorithm.ReadBytes());
					obj = seq.ReadBytes();
				}

				if ((seq.GetTag() & 2) != 2)
				{
					String error = "Unknown ASN.1 format for DSA key.";
					throw new SmtpException(280, error);
				}

				Prime = new BigNum(1, obj);
				SubPrime = new BigNum(1, seq.ReadBytes());
				Generator = new BigNum(1, seq.ReadBytes());

				obj = dinp.ReadBytes();

				if ((dinp.GetTag() & 4) == 4)
				{
					// The octet string content is read directly as an INTEGER, with no trim to a
					// sequence first.
					dinp = new Asn1Codec(obj);
					obj = dinp.ReadBytes();
				}

				if ((dinp.GetTag() & 2) != 2)
				{
					String error = "Unknown ASN.1 format for DSA key.";
					throw new SmtpException(280, error);
				}

				// If another element follows, the current INTEGER is stored as PublicValue and
				// the next one becomes PrivateValue. With a single INTEGER, only PrivateValue is
				// set.
				if (dinp.HasMoreElements())
				{
					PublicValue = new BigNum(1, obj);
					obj = dinp.ReadBytes();

					if ((dinp.GetTag() & 2) != 2)
					{
						String error = "Unknown ASN.1 format for DSA key.";
						throw new SmtpException(280, error);
					}

				}
				PrivateValue = new BigNum(1, obj);
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(password);
		}

		internal sealed class DecodeState
		{
			internal int Depth;

			internal string Tag;

			internal bool IsTagged;

			internal DecodeState()
			{
			}
		}
	}
	#endregion

	#region DsaRawKey
	internal sealed class DsaRawKey : DsaKeyBase
	{
		internal static bool IsDigitChar(char a, char c, int d) { return char.IsDigit(a); }

		/// <summary>
		/// Reads a DSA public key in one of two forms. Either p, q, g and y sit directly in the
		/// outer sequence, or an algorithm identifier holding p, q and g is followed by a bit
		/// string containing y. Only y is set, so BuildKey produces only KeyData.
		/// </summary>
		internal DsaRawKey(byte[] key, String password)
		{
			try
			{
				Asn1Codec dinp = new Asn1Codec(key);
				Asn1Codec seq = dinp;
				byte[] data = null;

				try
				{
					dinp.TrimToElement();
					data = dinp.ReadBytes();
				}
				catch (Exception ex)
				{
					String error = "Error decoding key: password was incorrect.";
					throw new SmtpException(280, error);
				}

				if ((dinp.GetTag() & 16) == 16)
				{
					Asn1Codec algorithm = new Asn1Codec(data);
					algorithm.ReadOidText();
					seq = new Asn1Codec(algorithm.ReadBytes());
					data = seq.ReadBytes();
				}

				if ((seq.GetTag() & 2) != 2)
				{
					String error = "Unknown ASN.1 format for DSA key.";
					throw new SmtpException(280, error);
				}

				Prime = new BigNum(1, data);
				SubPrime = new BigNum(1, seq.ReadBytes());
				Generator = new BigNum(1, seq.ReadBytes());

				data = dinp.ReadBytes();

				if ((dinp.GetTag() & 3) == 3)
				{
					// Skips the bit string's unused-bit count byte before the INTEGER is read.
					int unusedBits = data[0];

					dinp = new Asn1Codec(CertificateCodec.SafeSlice(data, 1, data.Length - 1));
					data = dinp.ReadBytes();
				}

				if ((dinp.GetTag() & 2) != 2)
				{
					String error = "Unknown ASN.1 format for DSA key.";
					throw new SmtpException(280, error);
				}

				PublicValue = new BigNum(1, data);
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(password);
		}

		internal sealed class HashState
		{
			internal bool IsHashed;

			internal HashAlgorithm Hasher;

			internal byte[] Buffer;

			internal int Position;

			internal HashState()
			{
			}
		}
	}
	#endregion

	#region DsaSequenceKey
	internal sealed class DsaSequenceKey : DsaKeyBase
	{
		/// <summary>
		/// Skips two leading 32-bit values, then reads p, g, q, y and x; in this format g comes
		/// before q. Both keys are built.
		/// </summary>
		public DsaSequenceKey(byte[] key, String password)
		{
			PacketBuffer input = new PacketBuffer(key);

			try
			{
				input.ReadInt32();
				input.ReadInt32();

				Prime = new BigNum(1, input.ReadBitField());
				Generator = new BigNum(1, input.ReadBitField());
				SubPrime = new BigNum(1, input.ReadBitField());
				PublicValue = new BigNum(1, input.ReadBitField());
				PrivateValue = new BigNum(1, input.ReadBitField());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(password);
		}
	}
	#endregion

	#region DsaComponentsKey
	internal sealed class DsaComponentsKey : DsaKeyBase
	{
		internal static object CloneValue<T0>(T0 a, int c, int d) where T0 : class { return ((System.Array)(object)a).Clone(); }

		/// <summary>
		/// Reads length-prefixed values from the buffer's current position in the order p, q, g, y,
		/// so BuildKey leaves KeyObject null.
		/// </summary>
		public DsaComponentsKey(PacketBuffer key, String password)
		{
			try
			{
				// Only p, q, g and one key value are read. PrivateValue stays null.
				Prime = new BigNum(1, key.ReadLengthPrefixedBytes());
				SubPrime = new BigNum(1, key.ReadLengthPrefixedBytes());
				Generator = new BigNum(1, key.ReadLengthPrefixedBytes());
				PublicValue = new BigNum(1, key.ReadLengthPrefixedBytes());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}

			BuildKey(password);
		}
	}
	#endregion

	#region DsaSplitKey
	internal sealed class DsaSplitKey : DsaKeyBase
	{
		/// <summary>
		/// The first buffer carries p, q, g and y, and the second only x, all length-prefixed, so
		/// both keys are built without any derivation.
		/// </summary>
		public DsaSplitKey(PacketBuffer input, PacketBuffer key, String password)
		{
			try{
				Prime = new BigNum(1, input.ReadLengthPrefixedBytes());
				SubPrime = new BigNum(1, input.ReadLengthPrefixedBytes());
				Generator = new BigNum(1, input.ReadLengthPrefixedBytes());
				PublicValue = new BigNum(1, input.ReadLengthPrefixedBytes());
				PrivateValue = new BigNum(1, key.ReadLengthPrefixedBytes());
			}
			catch (Exception ex)
			{
				String error = "Error decoding key: password was incorrect.";
				throw new SmtpException(280, error);
			}
			BuildKey(password);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct KeySlot
		{
			internal int Slot;

			internal Hashtable Table;
		}
	}
	#endregion
}

#pragma warning restore 1591
