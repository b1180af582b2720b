/*
 * Turns DSA key specs into key objects. Each Generate method accepts only its matching spec type
 * and builds a private key class that wraps p, q and g in a new DsaParameters. Those keys encode
 * themselves as ASN.1 structures assembled over several BerReader passes, and they compare by
 * parameters and key value. The generic static helpers each wrap one file check, table clear or
 * stream hash in a state loop, and most of that loop's moves read shared static tables.
 */
using System;

namespace HttpOpsl
{
	internal sealed class DsaKeyFactory : KeyFactory
	{
		private sealed class DsaParameters : DsaParameterHolder
		{
			private XteaAlgorithm2.NumberPair primes;
			private BigNumber baseValue;

			internal DsaParameters(BigNumber prime, BigNumber subPrime, BigNumber generator)
			{
				primes = new XteaAlgorithm2.NumberPair();
				primes.First = null;
				primes.Second = null;
				baseValue = null;
				primes.First = prime;
				primes.Second = subPrime;
				baseValue = generator;
			}

			public BigNumber GetPrime()
			{
				return primes.First;
			}

			public BigNumber GetSubprime()
			{
				return primes.Second;
			}

			public BigNumber GetGenerator()
			{
				return baseValue;
			}
		}

		private sealed class DsaPublicKey : global::DsaPublicKey, DsaKeyHolder, IPublicKey, IKey
		{
			private LegacyKeyDecoder.KeyState parameters;
			private BigNumber publicValue;

			internal DsaPublicKey(DsaPublicKeySpec a)
			{
				parameters = new LegacyKeyDecoder.KeyState();
				parameters.p = null;
				publicValue = null;
				publicValue = a.GetPublicValue();
				var n = new DsaKeyFactory.DsaParameters(a.GetPrime(), a.GetSubprime(), a.GetGenerator());
				parameters.p = n;
			}

			public BigNumber GetPublicValue()
			{
				return publicValue;
			}

			public DsaParameterHolder GetParameters()
			{
				return parameters.p;
			}

			/// <summary>
			/// Works bottom-up in four BerReader passes. The first writes p, q and g as INTEGERs
			/// (tag 2). The second writes the DSA algorithm OID with those bytes as a SEQUENCE (tag
			/// 48). The third writes the public value as an INTEGER. The last writes the algorithm
			/// part as a SEQUENCE and the padded INTEGER as a BIT STRING (tag 3).
			/// </summary>
			public byte[] GetEncoded()
			{
				var a = new BerReader();
				a.WriteTaggedBytes(parameters.p.GetPrime().d(), 2);
				a.WriteTaggedBytes(parameters.p.GetSubprime().d(), 2);
				a.WriteTaggedBytes(parameters.p.GetGenerator().d(), 2);
				var b = a.GetEncodedBytes();
				a = new BerReader();
				a.WriteOid("1.2.840.10040.4.1");
				a.WriteTaggedBytes(b as byte[], 48);
				var c = a.GetEncodedBytes();
				a = new BerReader();
				a.WriteTaggedBytes(publicValue.d(), 2);
				var d = a.GetEncodedBytes();
				// e is one byte longer than d, and its first byte is set to 0, which is the BIT
				// STRING count of unused bits. A 131-byte INTEGER encoding gives a 132-byte e.
				var e = new byte[((byte[])d).Length + 1];
				CertificateUtilities.o(d, 0, e, 1, (d as byte[]).Length, 298, '\u0123');
				(e as byte[])[0] = 0;
				a = new BerReader();
				a.WriteTaggedBytes(c as byte[], 48);
				a.WriteTaggedBytes(e as byte[], 3);
				a.WriteSequenceStart();
				var f = a.GetEncodedBytes();
				return (byte[])f;
			}

			public override int GetHashCode()
			{
				int rv = base.GetHashCode();
				return rv;
			}

			/// <summary>
			/// Accepts any global::DsaPublicKey, not only this class. p, q and g go through
			/// SequenceCodec.CompareValues and the public values through Equals, and all four must
			/// agree.
			/// </summary>
			public override bool Equals(object b)
			{
				if (!(b is global::DsaPublicKey))
				{
					return false;
				}
				var d = (global::DsaPublicKey)b;
				var c = d.GetParameters();
				bool rv = SequenceCodec.CompareValues(((DsaParameterHolder)c).GetPrime(), parameters.p.GetPrime(), 581, 538) && SequenceCodec.CompareValues(((DsaParameterHolder)c).GetSubprime(), parameters.p.GetSubprime(), 285, 322) &&
					SequenceCodec.CompareValues((c as DsaParameterHolder).GetGenerator(), parameters.p.GetGenerator(), 739, 700) && ((global::DsaPublicKey)d).GetPublicValue().Equals(publicValue);
				return rv;
			}
		}

		private sealed class DsaPrivateKey : DsaPrivateKeyHolder, DsaKeyHolder, IPrivateKey, IKey
		{
			private LegacyKeyDecoder.KeyState parameters;
			private BigNumber privateValue;

			internal DsaPrivateKey(DsaPrivateKeySpec a)
			{
				parameters = new LegacyKeyDecoder.KeyState();
				parameters.p = null;
				privateValue = null;
				privateValue = a.GetPrivateValue();
				var n = new DsaKeyFactory.DsaParameters(a.GetPrime(), a.GetSubprime(), a.GetGenerator());
				parameters.p = n;
			}

			public BigNumber GetPrivateValue()
			{
				return privateValue;
			}

			public DsaParameterHolder GetParameters()
			{
				return parameters.p;
			}

			/// <summary>
			/// The first two passes match the public key's. The outer writer then holds version
			/// INTEGER 0, the algorithm SEQUENCE, and the private value INTEGER wrapped as an OCTET
			/// STRING (tag 4), so no zero byte is prepended.
			/// </summary>
			public byte[] GetEncoded()
			{
				var a = new BerReader();
				a.WriteTaggedBytes(parameters.p.GetPrime().d(), 2);
				a.WriteTaggedBytes(parameters.p.GetSubprime().d(), 2);
				a.WriteTaggedBytes(parameters.p.GetGenerator().d(), 2);
				var b = a.GetEncodedBytes();
				a = new BerReader();
				a.WriteOid("1.2.840.10040.4.1");
				a.WriteTaggedBytes(b as byte[], 48);
				var c = a.GetEncodedBytes();
				a = new BerReader();
				a.WriteTaggedBytes(privateValue.d(), 2);
				var d = a.GetEncodedBytes();
				a = new BerReader();
				a.WriteInteger(0);
				a.WriteTaggedBytes(c as byte[], 48);
				a.WriteTaggedBytes(d as byte[], 4);
				a.WriteSequenceStart();
				var e = a.GetEncodedBytes();
				return (byte[])e;
			}

			public override int GetHashCode()
			{
				int rv = base.GetHashCode();
				return rv;
			}

			public override bool Equals(object b)
			{
				if (!(b is DsaPrivateKeyHolder))
				{
					return false;
				}
				var d = (DsaPrivateKeyHolder)b;
				var c = ((object)d as DsaPrivateKeyHolder).GetParameters();
				bool rv = SequenceCodec.CompareValues(((DsaParameterHolder)c).GetPrime(), parameters.p.GetPrime(), 674, 765) && SequenceCodec.CompareValues(((DsaParameterHolder)c).GetSubprime(), parameters.p.GetSubprime(), 1001, 950) &&
					SequenceCodec.CompareValues((c as DsaParameterHolder).GetGenerator(), parameters.p.GetGenerator(), 477, 386) && ((DsaPrivateKeyHolder)d).GetPrivateValue().Equals(privateValue);
				return rv;
			}
		}

		internal DsaKeyFactory() : base(null)
		{
		}

		internal DsaKeyFactory(string b) : base(b)
		{
		}

		public override IPublicKey GeneratePublic(IKeyParameters b)
		{

			if (!(b is DsaPublicKeySpec))
			{
				throw new System.Exception("KeySpec must be a DSA public key spec.");
			}

			return new DsaKeyFactory.DsaPublicKey((DsaPublicKeySpec)(object)b);
		}

		public override IPrivateKey GeneratePrivate(IKeyParameters b)
		{

			if (!(b is DsaPrivateKeySpec))
			{
				throw new System.Exception("KeySpec must be a DSA public key spec.");
			}

			var rv = new DsaKeyFactory.DsaPrivateKey((DsaPrivateKeySpec)(object)b);
			return (IPrivateKey)(object)rv;
		}

		/// <summary>
		/// Starts at state 5 and leaves only by returning from state 9. info.Exists is read only in
		/// state 2, which state 7 chooses when ((key ^ salt) - 126) ^ attempts is 0, for example
		/// key 65, salt 63, attempts 0. Other moves take their next state from shared static
		/// tables.
		/// </summary>
		internal static bool FileExists<T0>(T0 info, int salt, char key) where T0 : System.IO.FileSystemInfo
		{
			bool exists = false;
			int hash = 0;
			int attempts = 0;
			int[] constants = SubjectPublicKeyInfo.ConstantTable;
			byte[] bytes = ByteBuffers.b;
			byte[] shared = ByteTransform.SharedBuffer;
			char[] separators = SocketConnectionBase.SeparatorChars;
			int state = 5;
			while (true)
			{
				switch (state)
				{
					case 0:
					case 6:
						attempts++;
						// key*key + key equals key*(key+1), a product of consecutive integers, so
						// hash is even, and it stays even after unchecked overflow. State 10
						// therefore always moves to 9. Key 3 gives 12.
						hash = key * key;
						hash = key + hash;
						state = 10;
						break;
					case 2:
						exists = info.Exists;
						state = 6;
						break;
					case 4:
						exists = true;
						state = bytes[548] - 162;
						break;
					case 5:
						attempts = 0;
						state = bytes[375] - 5;
						break;
					case 7:
						state = (((key ^ salt) - 126) ^ attempts) == 0 ? 2 : shared[271] / 8;
						break;
					case 8:
						state = separators[32] - 47125;
						break;
					case 9:
						return exists;
					case 10:
					case 11:
						state = hash % 2 != 0 ? 7 : 9;
						break;
					default:
						state = constants[135] - 51478;
						break;
				}
			}
		}

		/// <summary>
		/// Loops until the state is 9. The starting state 8 falls to the default case, which zeroes
		/// attempts and moves to 1. State 1 takes its table-derived branch only when ((salt ^ key)
		/// - 56) ^ attempts is 0. Only states 2 and 4 clear the table; states 0 and 5 just count.
		/// </summary>
		internal static void ClearTable<T0>(T0 table, char key, int salt) where T0 : System.Collections.Hashtable
		{
			int attempts = 0;
			int hash = 0;
			int[] constants = SubjectPublicKeyInfo.ConstantTable;
			byte[] bytes = ByteBuffers.b;
			byte[] keyBytes = AuthenticatedAttributes.KeyBytes;
			char[] delimiters = PushPromiseFrame.Delimiters;
			int state = 8;
			while (state != 9)
			{
				switch (state)
				{
					case 0:
					case 2:
					case 4:
					case 5:
						if (state == 2 || state == 4)
						{
							table.Clear();
						}
						attempts++;
						char first = key;
						char second = key;
						// Each pass copies a byte from KeyStreamReader.CachedBytes into
						// EcDomainParameters.LookupTable, a static table that the other state
						// loops read.
						EcDomainParameters.LookupTable[48] = KeyStreamReader.CachedBytes[12];
						hash = first * second;
						hash = key + hash;
						state = 7;
						break;
					case 1:
						state = (((salt ^ key) - 56) ^ attempts) == 0 ? constants[12] - 24511 : 3;
						break;
					case 3:
						state = bytes[195] - bytes[254];
						break;
					case 7:
						state = hash % 2 != 0 ? delimiters[243] - 50273 : keyBytes[11] - 142;
						break;
					default:
						attempts = 0;
						state = 1;
						break;
				}
			}
		}

		/// <summary>
		/// Starts at state 11. The stream is hashed only in states 7 and 8, which are reached
		/// through the keyBytes branch taken when ((salt ^ key) - 17) ^ attempts is 0, for example
		/// key 16, salt 1, attempts 0. States 2 and 9 reset hash to null, so the result may be
		/// null.
		/// </summary>
		internal static byte[] ComputeHashOfStream<T0, T1>(T0 algorithm, T1 stream, char key, int salt) where T0 : System.Security.Cryptography.HashAlgorithm where T1 : System.IO.Stream
		{
			object hash = null;
			int mixed = 0;
			int[] sizes = DsaAlgorithmBase.SizeTable;
			byte[] keyBytes = AuthenticatedAttributes.KeyBytes;
			byte[] lookup = EcDomainParameters.LookupTable;
			byte[] buffer = ConfigSession.buffer;
			int[] constants = SubjectPublicKeyInfo.ConstantTable;
			int attempts = 0;
			int state = 11;
			while (true)
			{
				switch (state)
				{
					case 0:
						// mixed starts at 0 and is only ever set to key*(key+1), so it is always
						// even and this case always moves to state 10.
						state = mixed % 2 != 0 ? constants[84] - 26585 : 10;
						break;
					case 2:
					case 9:
						hash = null;
						state = lookup[66];
						break;
					case 3:
						attempts = 0;
						state = 11;
						break;
					case 4:
					case 5:
						attempts++;
						mixed = key * key;
						mixed = key + mixed;
						state = buffer[64] - 117;
						break;
					case 6:
						state = 11;
						break;
					case 7:
					case 8:
						hash = algorithm.ComputeHash(stream);
						state = 4;
						break;
					case 10:
						return hash as byte[];
					case 11:
						state = (((salt ^ key) - 17) ^ attempts) == 0 ? keyBytes[87] : 9;
						break;
					default:
						state = sizes[187] - 53264;
						break;
				}
			}
		}
	}
}
