/*
 * Turns KeySpec objects into RSA key objects and writes them out as ASN.1 bytes through BerStream.
 * CreatePublicKey accepts only an RsaPublicKeySpec and wraps its modulus and public exponent.
 * CreatePrivateKey accepts any RsaPrivateSpec: the full RsaPrivateKeySpec becomes a CRT key with
 * all eight values, and any other spec becomes a key with only the modulus and private exponent.
 * Each key class copies its values out of the spec once, in its constructor, and exposes them
 * through short accessors that Equals calls on the other key. GetEncoded on the public key and on
 * the CRT key follows the X.509 SubjectPublicKeyInfo and PKCS#8 PrivateKeyInfo field orders.
 */
using System;

namespace SyleNia
{
	internal sealed class RsaKeyFactory : KeyAlgorithmFactory
	{
		internal RsaKeyFactory() : base(null)
		{
		}

		internal RsaKeyFactory(string providerName) : base(providerName)
		{
		}

		public override PublicKey2 CreatePublicKey(KeySpec keySpec)
		{
			IByteSource key;
			// A null spec also fails the is test, so it throws the same exception as a spec of the
			// wrong type.
			if (!((object)keySpec is RsaPublicKeySpec))
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			key = new RsaPublicKey((RsaPublicKeySpec)(object)keySpec);
			return (object)key as PublicKey2;
		}

		public override IPrivateKey CreatePrivateKey(KeySpec keySpec)
		{
			object key;
			// RsaPrivateKeySpec derives from RsaPrivateSpec, so this test admits both kinds; null
			// or any other spec throws.
			if (!((object)keySpec is RsaPrivateSpec))
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			// The most derived type decides the key form. A spec built as RsaPrivateSpec(n, d)
			// yields RsaPrivateKey. An RsaPrivateKeySpec that also carries the primes and CRT
			// values yields RsaCrtPrivateKey.
			if (!((object)keySpec is RsaPrivateKeySpec))
			{
				key = new RsaPrivateKey((RsaPrivateSpec)(object)keySpec);
			}
			else
			{
				key = new RsaCrtPrivateKey((RsaPrivateKeySpec)(object)keySpec);
			}
			return (IPrivateKey)key;
		}

		static RsaKeyFactory()
		{
			AsnResolverElement.RegisterResolver();
		}

		private sealed class RsaPublicKey : IChainFeeder, PublicKey2, IByteSource, IChainProvider
		{
			private BigNumber publicExponent;

			/// <summary>
			/// The modulus lives in the K member of this KeyHolder. Cv returns it, and Cf returns
			/// the public exponent.
			/// </summary>
			private KeyStore.KeyHolder modulusHolder;

			internal RsaPublicKey(RsaPublicKeySpec spec)
			{
				object emptyModulus = null;
				modulusHolder.K = emptyModulus as BigNumber;
				publicExponent = null;
				object modulus = spec.GetModulus();
				modulusHolder.K = (BigNumber)modulus;
				publicExponent = spec.GetPublicExponent();
			}

			public BigNumber Cf()
			{
				object value = publicExponent;
				return value as BigNumber;
			}

			public BigNumber Cv()
			{
				object value = modulusHolder.K;
				return (BigNumber)value;
			}

			/// <summary>
			/// Builds the algorithm identifier first: the rsaEncryption OID followed by an ASN.1
			/// NULL. Next comes the key body, two INTEGERs (tag 2) with the modulus before the
			/// public exponent. Both parts are then placed in an outer structure. Swapping any of
			/// these writes changes the encoding.
			/// </summary>
			public byte[] GetEncoded()
			{
				object stream = new BerStream();
				((BerStream)stream).WriteOid("1.2.840.113549.1.1.1");
				((BerStream)stream).WriteNull();
				object algorithm = ((BerStream)stream).FinishEncoding();
				// Each nesting level gets a fresh BerStream, so that level's finished bytes can be
				// embedded whole in the next one.
				stream = new BerStream();
				((BerStream)stream).WriteTaggedBytes(modulusHolder.K.Qy(), 2);
				((BerStream)stream).WriteTaggedBytes(publicExponent.Qy(), 2);
				(stream as BerStream).BeginSequence();
				object keyData = ((BerStream)stream).FinishEncoding();
				// A BIT STRING's content starts with a count of unused bits. The extra leading
				// byte, set to 0, says none are unused, so a 140-byte key body becomes a 141-byte
				// bit string.
				object bitString = new byte[(keyData as byte[]).Length + 1];
				Cookie.O<Array, Array>(keyData as byte[], 0, bitString as byte[], 1, ((byte[])keyData).Length, 573, 602);
				((byte[])bitString)[0] = 0;
				stream = new BerStream();
				(stream as BerStream).WriteTaggedBytes(algorithm as byte[], 48);
				(stream as BerStream).WriteTaggedBytes(bitString as byte[], 3);
				(stream as BerStream).BeginSequence();
				object encoded = (stream as BerStream).FinishEncoding();
				return encoded as byte[];
			}

			public override int GetHashCode()
			{
				int hash = base.GetHashCode();
				return hash;
			}

			public override bool Equals(object other)
			{
				IByteSource key;
				bool result;
				// Anything that does not implement IChainFeeder, null included, is unequal.
				// Otherwise the other key's Cv is checked against the modulus, and its Cf is
				// checked against the public exponent only if that first check passes.
				if (!(other is IChainFeeder))
				{
					result = false;
				}
				else
				{
					key = (IChainFeeder)other;
					result = EntryMetadata.j<object, object>(((IChainFeeder)(object)key).Cv(), modulusHolder.K, 751, 762) && EntryMetadata.j<object, object>(((object)key as IChainFeeder).Cf(), publicExponent, 999, 1010);
				}
				return result;
			}

			static RsaPublicKey()
			{
				AsnResolverElement.RegisterResolver();
			}
		}

		private sealed class RsaPrivateKey : IChainSource, IPrivateKey, IByteSource, IChainProvider
		{
			private BigNumber privateExponent;

			/// <summary>
			/// Holds only the modulus, in K. Cv returns the modulus and Cp returns the private
			/// exponent.
			/// </summary>
			private KeyStore.KeyHolder modulusHolder;

			internal RsaPrivateKey(RsaPrivateSpec spec)
			{
				object emptyModulus = null;
				modulusHolder.K = emptyModulus as BigNumber;
				privateExponent = null;
				object modulus = spec.GetModulus();
				modulusHolder.K = (BigNumber)modulus;
				privateExponent = spec.GetPrivateExponent();
			}

			public BigNumber Cp()
			{
				object value = privateExponent;
				return (BigNumber)value;
			}

			public BigNumber Cv()
			{
				object value = modulusHolder.K;
				return value as BigNumber;
			}

			public byte[] GetEncoded()
			{
				Array encoded = null;
				return (object)encoded as byte[];
			}

			public override int GetHashCode()
			{
				int hash = base.GetHashCode();
				return hash;
			}

			public override bool Equals(object other)
			{
				IByteSource key;
				bool result;
				// Same shape as the public key's Equals, but it requires IChainSource and pairs Cv
				// with the modulus and Cp with the private exponent.
				if (!(other is IChainSource))
				{
					result = false;
				}
				else
				{
					key = (IChainSource)other;
					result = EntryMetadata.j<object, object>(((IChainSource)(object)key).Cv(), modulusHolder.K, 698, 687) && EntryMetadata.j<object, object>(((IChainSource)(object)key).Cp(), privateExponent, 600, 589);
				}
				return result;
			}

			static RsaPrivateKey()
			{
				AsnResolverElement.RegisterResolver();
			}
		}

		private sealed class RsaCrtPrivateKey : IChainManager, IChainSource, IPrivateKey, IByteSource, IChainProvider
		{
			private BigNumber modulus;

			private BigNumber publicExponent;

			private BigNumber primeP;

			private BigNumber primeExponentP;

			private BigNumber crtCoefficient;

			/// <summary>
			/// Three of the eight RSA values share this triple: First is the private exponent,
			/// Second the prime Q and Third the prime exponent Q. The other five have fields of
			/// their own.
			/// </summary>
			private DigestAlgorithmSet.AlgorithmTriple values;

			internal RsaCrtPrivateKey(RsaPrivateKeySpec spec)
			{
				modulus = null;
				object emptyPrivateExponent = null;
				values.First = (BigNumber)emptyPrivateExponent;
				publicExponent = null;
				this.primeP = null;
				object emptyPrimeQ = null;
				values.Second = (BigNumber)emptyPrimeQ;
				primeExponentP = null;
				object emptyPrimeExponentQ = null;
				values.Third = (BigNumber)emptyPrimeExponentQ;
				crtCoefficient = null;
				modulus = ((RsaPrivateSpec)spec).GetModulus();
				object privateExponent = spec.GetPrivateExponent();
				values.First = (BigNumber)privateExponent;
				publicExponent = spec.GetPublicExponent();
				this.primeP = spec.GetPrimeP();
				object primeQ = spec.GetPrimeQ();
				values.Second = (BigNumber)primeQ;
				primeExponentP = spec.GetPrimeExponentP();
				object primeExponentQ = spec.GetPrimeExponentQ();
				values.Third = primeExponentQ as BigNumber;
				crtCoefficient = spec.GetCrtCoefficient();
			}

			/// <summary>
			/// Accessor map: Cz gives the public exponent, MK prime P, Me prime Q, MC prime
			/// exponent P, MM prime exponent Q, My the CRT coefficient, Cp the private exponent and
			/// Cv the modulus.
			/// </summary>
			public BigNumber Cz()
			{
				object value = publicExponent;
				return (BigNumber)value;
			}

			public BigNumber MK()
			{
				object value = this.primeP;
				return value as BigNumber;
			}

			public BigNumber Me()
			{
				object value = values.Second;
				return (BigNumber)value;
			}

			public BigNumber MC()
			{
				object value = primeExponentP;
				return (BigNumber)value;
			}

			public BigNumber MM()
			{
				object value = values.Third;
				return (BigNumber)value;
			}

			public BigNumber My()
			{
				object value = crtCoefficient;
				return (BigNumber)value;
			}

			public BigNumber Cp()
			{
				object value = values.First;
				return (BigNumber)value;
			}

			public BigNumber Cv()
			{
				object value = modulus;
				return value as BigNumber;
			}

			/// <summary>
			/// The inner body is version 0 followed by eight INTEGERs in PKCS#1 order: modulus,
			/// public exponent, private exponent, P, Q, exponent P, exponent Q, coefficient.
			/// Reordering these writes yields a body that readers of that format would parse
			/// wrongly.
			/// </summary>
			public byte[] GetEncoded()
			{
				object stream = new BerStream();
				(stream as BerStream).WriteOid("1.2.840.113549.1.1.1");
				(stream as BerStream).WriteNull();
				object algorithm = ((BerStream)stream).FinishEncoding();
				stream = new BerStream();
				(stream as BerStream).WriteInt32(0);
				(stream as BerStream).WriteTaggedBytes(modulus.Qy(), 2);
				(stream as BerStream).WriteTaggedBytes(publicExponent.Qy(), 2);
				((BerStream)stream).WriteTaggedBytes(values.First.Qy(), 2);
				(stream as BerStream).WriteTaggedBytes(this.primeP.Qy(), 2);
				(stream as BerStream).WriteTaggedBytes(values.Second.Qy(), 2);
				(stream as BerStream).WriteTaggedBytes(primeExponentP.Qy(), 2);
				(stream as BerStream).WriteTaggedBytes(values.Third.Qy(), 2);
				((BerStream)stream).WriteTaggedBytes(crtCoefficient.Qy(), 2);
				((BerStream)stream).BeginSequence();
				Array keyData = (stream as BerStream).FinishEncoding();
				// The outer level holds version 0, the algorithm identifier as a SEQUENCE (tag 48)
				// and the inner body as an OCTET STRING (tag 4), in PKCS#8 PrivateKeyInfo order.
				stream = new BerStream();
				((BerStream)stream).WriteInt32(0);
				(stream as BerStream).WriteTaggedBytes((byte[])algorithm, 48);
				(stream as BerStream).WriteTaggedBytes((byte[])(object)keyData, 4);
				(stream as BerStream).BeginSequence();
				object encoded = (stream as BerStream).FinishEncoding();
				return (byte[])encoded;
			}

			public override int GetHashCode()
			{
				int hash = base.GetHashCode();
				return hash;
			}

			public override bool Equals(object other)
			{
				IPrivateKey key;
				bool result;
				// Only an IChainManager can be equal. Its eight values are then checked in turn
				// against this key's, and the first failing check ends the chain.
				if (!(other is IChainManager))
				{
					result = false;
				}
				else
				{
					key = (IChainManager)other;
					result = EntryMetadata.j<object, object>(((IChainManager)(object)key).Cv(), modulus, 758, 739) && EntryMetadata.j<object, object>(((IChainManager)(object)key).Cz(), publicExponent, 234, 255) && EntryMetadata.j<object, object>(((object)key as IChainManager).Cp(), values.First, 193, 212) && EntryMetadata.j<object, object>(((IChainManager)(object)key).MK(), this.primeP, 945, 932) && EntryMetadata.j<object, object>(((IChainManager)(object)key).Me(), values.Second, 960, 981) && EntryMetadata.j<object, object>(((IChainManager)(object)key).MC(), primeExponentP, 783, 794) && ((IChainManager)(object)key).MM().Equals((object)values.Third) && ((object)key as IChainManager).My().Equals((object)crtCoefficient);
				}
				return result;
			}

			static RsaCrtPrivateKey()
			{
				AsnResolverElement.RegisterResolver();
			}
		}

		internal sealed class PpmdOptions
		{
			internal bool enabled;

			internal int order;

			internal PpmdOptions()
			{
			}
		}
	}
}
