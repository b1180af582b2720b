/*
 * Builds DSA public and private key objects from key spec objects and encodes them as DER.
 * CreateKey accepts only a DiffieHellmanKeySpec and wraps it in DsaPublicKey, while GetKeySpec
 * accepts only a DhParameterSpec and wraps it in DsaPrivateKey; any other spec throws. Both key
 * classes hold a shared-shape DsaKeyParameters triple (prime, subprime, generator) plus one
 * BigNumber. They build the same DSA AlgorithmIdentifier and compare equal when all three
 * parameters and the value match.
 */
using System;

namespace SFTPConnector10U
{
	internal sealed class DsaKeyFactory : PrivateKey
	{
		internal DsaKeyFactory()
			: base(null)
		{
		}

		internal DsaKeyFactory(string name)
			: base(name)
		{
		}

		public override PublicKeyInfo CreateKey(KeySpec keySpec)
		{
			// The type test runs before the cast, so a wrong spec type fails with this message
			// instead of an InvalidCastException.
			if (!(keySpec is DiffieHellmanKeySpec))
			{
				throw new Exception("KeySpec must be a DSA public key spec.");
			}
			// The spec's first value becomes the public value and the next three become prime,
			// subprime and generator, in that order.
			IKeyProvider dSAPublicKey = new DsaPublicKey((DiffieHellmanKeySpec)keySpec);
			return dSAPublicKey as PublicKeyInfo;
		}

		public override KeyInfoBase GetKeySpec(KeySpec keySpec)
		{
			if (!(keySpec is DhParameterSpec))
			{
				throw new Exception("KeySpec must be a DSA public key spec.");
			}
			// Order matters: GetModulus supplies the private value, and GetPublicExponent,
			// GetPrivateExponent and GetCoefficient supply prime, subprime and generator.
			IKeyProvider dSAPrivateKey = new DsaPrivateKey((DhParameterSpec)keySpec);
			return (KeyInfoBase)dSAPrivateKey;
		}

		/// <summary>
		/// Immutable holder for the three DSA domain parameters; the fields are set once in the
		/// constructor and only read afterwards.
		/// </summary>
		private sealed class DsaKeyParameters : IStateActions
		{
			private BigNumber subPrime;

			private BigNumber prime;

			private BigNumber generator;

			internal DsaKeyParameters(BigNumber p, BigNumber q, BigNumber g)
			{
				this.prime = null;
				this.generator = null;
				this.prime = p;
				this.subPrime = q;
				this.generator = g;
			}

			public BigNumber Prime()
			{
				return prime;
			}

			public BigNumber SubPrime()
			{
				return subPrime;
			}

			public BigNumber Generator()
			{
				return generator;
			}
		}

		private sealed class DsaPublicKey : IChannelReader, IStateProvider, PublicKeyInfo, IKeyProvider
		{
			private IStateActions keyParams;

			private BigNumber publicValue;

			internal DsaPublicKey(DiffieHellmanKeySpec keySpec)
			{
				publicValue = null;
				keyParams = null;
				publicValue = keySpec.GetFirst();
				keyParams = new DsaKeyParameters(keySpec.GetSecond(), keySpec.GetThird(), keySpec.GetFourth());
			}

			public BigNumber PublicValue()
			{
				return publicValue;
			}

			public IStateActions Parameters()
			{
				return keyParams;
			}

			public byte[] EncodePublicKey()
			{
				// Tag 2 is a DER INTEGER and 48 (0x30) a SEQUENCE, so p, q and g are each written
				// as an INTEGER and then wrapped in a SEQUENCE.
				Asn1Reader primeSequence = new Asn1Reader();
				primeSequence.D(keyParams.Prime().f(), 2);
				primeSequence.D(keyParams.SubPrime().f(), 2);
				primeSequence.D(keyParams.Generator().f(), 2);
				byte[] param_S1 = primeSequence.GetEncodedBytes();
				Asn1Reader AlgId = new Asn1Reader();
				// This is the standard DSA object identifier, and the parameter SEQUENCE follows
				// it inside the AlgorithmIdentifier.
				AlgId.Ob("1.2.840.10040.4.1");
				AlgId.D(param_S1, 48);
				byte[] param_param1 = AlgId.GetEncodedBytes();
				Asn1Reader pubkey = new Asn1Reader();
				pubkey.D(publicValue.f(), 2);
				byte[] param_Y1 = pubkey.GetEncodedBytes();
				// Y0 is one byte longer than the encoded INTEGER. Its first byte keeps the zero
				// from allocation, which is the unused-bits count that BIT STRING content (tag 3)
				// begins with.
				byte[] Y0 = new byte[param_Y1.Length + 1];
				Array.Copy(param_Y1, 0, Y0, 1, param_Y1.Length);
				param_Y1[0] = 0;
				Asn1Reader outSeq = new Asn1Reader();
				outSeq.D(param_param1, 48);
				outSeq.D(Y0, 3);
				// rw is called only after every part has been added, and the bytes are read
				// afterwards.
				outSeq.rw();
				byte[] encoded = outSeq.GetEncodedBytes();
				return encoded;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override bool Equals(object o)
			{
				if (!(o is IChannelReader))
				{
					return false;
				}
				// Any IChannelReader is accepted, not only this class, so keys from other
				// implementations can compare equal.
				IStateProvider dSAPublicKey = (IChannelReader)o;
				IStateActions dSAParams = dSAPublicKey.Parameters();
				// The domain parameters are checked first, and the public value is compared only
				// when all three match.
				if (RemoteFileInfo.AreEqual<object, object>(dSAParams.Prime(), keyParams.Prime(), 'ϒ', 1018) && RemoteFileInfo.AreEqual<object, object>(dSAParams.SubPrime(), keyParams.SubPrime(), 'B', 106) && RemoteFileInfo.AreEqual<object, object>(dSAParams.Generator(), keyParams.Generator(), 'Ä', 236))
				{
					return ((IChannelReader)dSAPublicKey).PublicValue().Equals((object)publicValue);
				}
				return false;
			}
		}

		private sealed class DsaPrivateKey : IChannelFactory, IStateProvider, KeyInfoBase, IKeyProvider
		{
			private IStateActions keyParams;

			private BigNumber privateValue;

			internal DsaPrivateKey(DhParameterSpec keySpec)
			{
				privateValue = null;
				keyParams = null;
				privateValue = keySpec.GetModulus();
				keyParams = new DsaKeyParameters(keySpec.GetPublicExponent(), keySpec.GetPrivateExponent(), keySpec.GetCoefficient());
			}

			public BigNumber PrivateValue()
			{
				return privateValue;
			}

			public IStateActions Parameters()
			{
				return keyParams;
			}

			public byte[] EncodePublicKey()
			{
				Asn1Reader primeSequence = new Asn1Reader();
				primeSequence.D(keyParams.Prime().f(), 2);
				primeSequence.D(keyParams.SubPrime().f(), 2);
				primeSequence.D(keyParams.Generator().f(), 2);
				byte[] param_S0 = primeSequence.GetEncodedBytes();
				Asn1Reader AlgId = new Asn1Reader();
				AlgId.Ob("1.2.840.10040.4.1");
				AlgId.D(param_S0, 48);
				byte[] param_param0 = AlgId.GetEncodedBytes();
				Asn1Reader xs = new Asn1Reader();
				xs.D(privateValue.f(), 2);
				byte[] param_x0 = xs.GetEncodedBytes();
				Asn1Reader outSeq = new Asn1Reader();
				// The layout follows a PKCS#8 PrivateKeyInfo: the leading 0 comes first, then the
				// AlgorithmIdentifier, then an OCTET STRING (tag 4) holding the DER INTEGER of the
				// private value.
				outSeq.Z(0);
				outSeq.D(param_param0, 48);
				outSeq.D(param_x0, 4);
				outSeq.rw();
				byte[] encoded = outSeq.GetEncodedBytes();
				return encoded;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override bool Equals(object o)
			{
				if (!(o is IChannelFactory))
				{
					return false;
				}
				KeyInfoBase dSAPrivateKey = (IChannelFactory)o;
				IStateActions dSAParams = ((IChannelFactory)dSAPrivateKey).Parameters();
				// Equality works like the public key's: prime, subprime and generator must all
				// match before the private value is compared.
				if (RemoteFileInfo.AreEqual<object, object>(dSAParams.Prime(), keyParams.Prime(), 'ϟ', 1015) && RemoteFileInfo.AreEqual<object, object>(dSAParams.SubPrime(), keyParams.SubPrime(), 'Ɋ', 610) && RemoteFileInfo.AreEqual<object, object>(dSAParams.Generator(), keyParams.Generator(), 'ͤ', 844))
				{
					return ((IChannelFactory)dSAPrivateKey).PrivateValue().Equals((object)privateValue);
				}
				return false;
			}
		}
	}
}
