using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using BcBigInteger = Org.BouncyCastle.Math.BigInteger;

namespace QuadeRix
{
	/// <summary>
	/// DSA for the keys the framework's DSACryptoServiceProvider does not take (FIPS 186-3 keys of
	/// 2048 and 3072 bits as well as 512 to 1024), on BouncyCastle.Cryptography. A key is made with
	/// the key size on first use. Signatures are r and s side by side, each as long as q (format 0),
	/// or a DER sequence of the two (format 1).
	/// </summary>
	internal sealed class DsaAlgorithm : DSA
	{
		private DsaParameters domain;
		private BcBigInteger y;
		private BcBigInteger x;
		private int format;

		public DsaAlgorithm()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 3072, 64) };
			KeySizeValue = 1024;
		}

		public override string KeyExchangeAlgorithm
		{
			get { return null; }
		}

		public override string SignatureAlgorithm
		{
			get { return "http://www.w3.org/2000/09/xmldsig#dsa-sha1"; }
		}

		public override DSAParameters ExportParameters(bool includePrivateParameters)
		{
			EnsureKey();
			if (includePrivateParameters && x == null)
			{
				throw new CryptographicException("The key holds no private part.");
			}
			DSAParameters parameters = new DSAParameters();
			parameters.P = domain.P.ToByteArrayUnsigned();
			parameters.Q = domain.Q.ToByteArrayUnsigned();
			parameters.G = Pad(domain.G.ToByteArrayUnsigned(), parameters.P.Length);
			parameters.Y = Pad(y.ToByteArrayUnsigned(), parameters.P.Length);
			if (includePrivateParameters)
			{
				parameters.X = Pad(x.ToByteArrayUnsigned(), parameters.Q.Length);
			}
			return parameters;
		}

		public override void ImportParameters(DSAParameters parameters)
		{
			domain = new DsaParameters(new BcBigInteger(1, parameters.P), new BcBigInteger(1, parameters.Q), new BcBigInteger(1, parameters.G));
			y = new BcBigInteger(1, parameters.Y);
			x = parameters.X == null ? null : new BcBigInteger(1, parameters.X);
			KeySizeValue = domain.P.BitLength;
		}

		public override byte[] CreateSignature(byte[] rgbHash)
		{
			EnsureKey();
			if (x == null)
			{
				throw new CryptographicException("Cannot sign without a private key.");
			}
			Org.BouncyCastle.Crypto.Signers.DsaSigner signer = new Org.BouncyCastle.Crypto.Signers.DsaSigner();
			signer.Init(true, new ParametersWithRandom(new DsaPrivateKeyParameters(x, domain), new Org.BouncyCastle.Security.SecureRandom()));
			BcBigInteger[] rs = signer.GenerateSignature(rgbHash);
			if (format != 0)
			{
				return new DerSequence(new DerInteger(rs[0]), new DerInteger(rs[1])).GetEncoded();
			}
			int length = (domain.Q.BitLength + 7) / 8;
			byte[] signature = new byte[length * 2];
			byte[] r = Pad(rs[0].ToByteArrayUnsigned(), length), s = Pad(rs[1].ToByteArrayUnsigned(), length);
			Array.Copy(r, 0, signature, 0, length);
			Array.Copy(s, 0, signature, length, length);
			return signature;
		}

		public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
		{
			EnsureKey();
			BcBigInteger r, s;
			if (format != 0)
			{
				Asn1Sequence sequence = (Asn1Sequence)Asn1Object.FromByteArray(rgbSignature);
				r = DerInteger.GetInstance(sequence[0]).Value;
				s = DerInteger.GetInstance(sequence[1]).Value;
			}
			else
			{
				int length = rgbSignature.Length / 2;
				r = new BcBigInteger(1, rgbSignature, 0, length);
				s = new BcBigInteger(1, rgbSignature, length, length);
			}
			Org.BouncyCastle.Crypto.Signers.DsaSigner signer = new Org.BouncyCastle.Crypto.Signers.DsaSigner();
			signer.Init(false, new DsaPublicKeyParameters(y, domain));
			return signer.VerifySignature(rgbHash, r, s);
		}

		/// <summary>Exports the key (ExportParameters), making one first if there is none.</summary>
		internal DSAParameters ExportKey(bool includePrivate)
		{
			return ExportParameters(includePrivate);
		}

		/// <summary>Exports the key; the second argument is not used.</summary>
		internal DSAParameters ExportKey(bool includePrivate, bool option)
		{
			return ExportParameters(includePrivate);
		}

		/// <summary>Imports a key (ImportParameters).</summary>
		internal void ImportKey(DSAParameters parameters)
		{
			ImportParameters(parameters);
		}

		/// <summary>Drops the key, so the next use makes a new one of the key size.</summary>
		internal void ResetKey()
		{
			domain = null;
			y = null;
			x = null;
		}

		/// <summary>Sets the signature format: 0 r and s side by side, 1 a DER sequence.</summary>
		internal void SetSignatureFormat(int format)
		{
			this.format = format;
		}

		/// <summary>Signs a hash made with the named hash algorithm.</summary>
		internal byte[] SignHash(byte[] hash, string hashName)
		{
			return CreateSignature(hash);
		}

		/// <summary>Verifies the signature of a hash made with the named hash algorithm.</summary>
		internal bool VerifyHash(byte[] hash, string hashName, byte[] signature)
		{
			return VerifySignature(hash, signature);
		}

		/// <summary>Signs data: SHA-1 for a 160-bit q, else SHA-256.</summary>
		internal byte[] SignWithDefaultHash(byte[] data)
		{
			EnsureKey();
			return CreateSignature(HashData(data));
		}

		/// <summary>Verifies the signature of data, hashed as SignWithDefaultHash hashes it.</summary>
		internal bool VerifyWithDefaultHash(byte[] data, byte[] signature)
		{
			EnsureKey();
			return VerifySignature(HashData(data), signature);
		}

		private byte[] HashData(byte[] data)
		{
			using (HashAlgorithm hash = domain.Q.BitLength <= 160 ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
			{
				return hash.ComputeHash(data);
			}
		}

		private void EnsureKey()
		{
			if (domain != null)
			{
				return;
			}
			Org.BouncyCastle.Security.SecureRandom random = new Org.BouncyCastle.Security.SecureRandom();
			DsaParametersGenerator generator;
			if (KeySizeValue <= 1024)
			{
				generator = new DsaParametersGenerator();
				generator.Init(KeySizeValue, 80, random);
			}
			else
			{
				generator = new DsaParametersGenerator(new Sha256Digest());
				generator.Init(new DsaParameterGenerationParameters(KeySizeValue, 256, 80, random));
			}
			domain = generator.GenerateParameters();
			DsaKeyPairGenerator keys = new DsaKeyPairGenerator();
			keys.Init(new DsaKeyGenerationParameters(random, domain));
			Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
			y = ((DsaPublicKeyParameters)pair.Public).Y;
			x = ((DsaPrivateKeyParameters)pair.Private).X;
		}

		internal static byte[] Pad(byte[] value, int length)
		{
			if (value.Length >= length)
			{
				return value;
			}
			byte[] padded = new byte[length];
			Array.Copy(value, 0, padded, length - value.Length, value.Length);
			return padded;
		}
	}
}
