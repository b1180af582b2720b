/*
 * Turns key specs into key info objects for the PrivateKey factory. CreateKey accepts only an
 * RsaPublicKeySpec and wraps its modulus and exponent. GetKeySpec accepts a DsaPublicKeySpec, and
 * builds the eight-value private form when the spec is the DsaPrivateKeySpec subclass. The nested
 * info classes store their numbers, expose them through interface getters and compare equality
 * value by value. The RSA and private forms encode their numbers with Asn1Reader.
 */
namespace SFTPConnector10U
{
	
	internal sealed class RsaPrivateKey2 : PrivateKey
	{
		internal RsaPrivateKey2():base(null)
		{
		}
		
		internal RsaPrivateKey2(string xcalg):base(xcalg)
		{
		}
		
		public override PublicKeyInfo CreateKey(KeySpec p_1)
		{
			// A wrong spec type throws rather than returning null.
			if (!(p_1 is RsaPublicKeySpec))
				throw new System.Exception("KeySpec must be an RSA public key spec.");
			return new RsaPublicKeyInfo((RsaPublicKeySpec) p_1);
		}
		
		public override KeyInfoBase GetKeySpec(KeySpec p_1)
		{
			if (!(p_1 is DsaPublicKeySpec))
				throw new System.Exception("KeySpec must be an RSA public key spec.");
			// DsaPrivateKeySpec derives from DsaPublicKeySpec, so both kinds pass the first check.
			// This test picks the private form, and only plain public specs fall through to the
			// else branch.
			if (p_1 is DsaPrivateKeySpec)
				return new DsaPrivateKeyInfo((DsaPrivateKeySpec)p_1);
			else
				return new DsaPublicKeyInfo((DsaPublicKeySpec)p_1);
		}
		
		/// <summary>
		/// Holds the modulus in values.D and the exponent in values.g. Fetch and GetSecond return
		/// them, and Equals compares another key through those same two getters.
		/// </summary>
		private sealed class RsaPublicKeyInfo:IChannelSource, PublicKeyInfo, IKeyProvider, IResultSource
		{
			private HashBlockFinalizer.W values;
			
			internal RsaPublicKeyInfo(RsaPublicKeySpec pub):base()
			{
				values = new HashBlockFinalizer.W();
				values.D = null;
				values.g = null;
				values.D = pub.GetModulus();
				values.g = pub.GetExponent();
			}
			
			public BigNumber GetSecond()
			{
				object tmp = values.g;
				return tmp as BigNumber;
			}
			
			public BigNumber Fetch()
			{
				object tmp = values.D;
				return tmp as BigNumber;
			}
			
			/// <summary>
			/// Builds the DER in three passes. First comes the rsaEncryption identifier, closed by
			/// rv. Next come the two numbers as INTEGERs (tag 2), wrapped by rw. Last, an outer
			/// structure holds the identifier under tag 48 and the key bytes as a BIT STRING (tag
			/// 3).
			/// </summary>
			public byte[] EncodePublicKey()
			{
				Asn1Reader sas = new Asn1Reader();
				sas.Ob("1.2.840.113549.1.1.1");
				sas.rv();
				byte[] oidEncodedData = sas.GetEncodedBytes();
				sas = new Asn1Reader();
				sas.D(values.D.f(), 2);
				sas.D(values.g.f(), 2);
				sas.rw();
				object keyEncodedData = sas.GetEncodedBytes();
				// The extra leading byte is the BIT STRING unused-bits count, which is zero here,
				// so the key bytes are copied starting at offset 1.
				byte[] keySubjectPublicKeyInfo = new byte[((byte[]) keyEncodedData).Length + 1];
				MdnMessage.S<System.Array, System.Array>((byte[]) keyEncodedData, 0, keySubjectPublicKeyInfo, 1, ((byte[]) keyEncodedData).Length, 369, 361);
				keySubjectPublicKeyInfo[0] = (byte) (0);
				sas = new Asn1Reader();
				sas.D(oidEncodedData, 48);
				sas.D(keySubjectPublicKeyInfo, 3);
				sas.rw();
				object result = sas.GetEncodedBytes();
				return (byte[]) (result);
			}
			
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			
			public override bool Equals(object obj)
			{
				// Accepts any IChannelSource whose Fetch and GetSecond values equal this key's
				// modulus and exponent; the concrete type is not checked.
				if (!(obj is IChannelSource))
					return false;
				IChannelSource other = (IChannelSource) obj;
				return RemoteFileInfo.AreEqual<object, object>(other.Fetch(), values.D, 'M', 101) && RemoteFileInfo.AreEqual<object, object>(other.GetSecond(), values.g, 'Ż', 339);
			}
		}
		
		private sealed class DsaPublicKeyInfo:IChannelBase, KeyInfoBase, IKeyProvider, IResultSource
		{
			private HashBlockFinalizer.W values;
			
			/// <summary>
			/// For a plain DsaPublicKeySpec, GetPrime and GetSubprime return the two constructor
			/// arguments.
			/// </summary>
			internal DsaPublicKeyInfo(DsaPublicKeySpec p_a):base()
			{
				values = new HashBlockFinalizer.W();
				values.D = null;
				values.g = null;
				values.D = p_a.GetPrime();
				values.g = p_a.GetSubprime();
			}
			
			public BigNumber GetSecond()
			{
				BigNumber t = values.g;
				return t as BigNumber;
			}
			
			public BigNumber Fetch()
			{
				BigNumber t = values.D;
				return t as BigNumber;
			}
			
			public byte[] EncodePublicKey()
			{
				System.Array certificates = null;
				return (byte[])certificates;
			}
			
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			
			public override bool Equals(object obj)
			{
				if (!(obj is IChannelBase))
					return false;
				IChannelBase other = (IChannelBase) obj;
				return RemoteFileInfo.AreEqual<object, object>(other.Fetch(), values.D, 'ʆ', 686) && RemoteFileInfo.AreEqual<object, object>(other.GetSecond(), values.g, '\u008C', 164);
			}
		}
		
		private sealed class DsaPrivateKeyInfo:IChannelExtended, IChannelBase, KeyInfoBase, IKeyProvider, IResultSource
		{
			private BigNumber dValue;
			private BigNumber pValue;
			private BigNumber qValue;
			private HmacHelper.KeyParts parts;
			
			/// <summary>
			/// Copies all eight values of a DsaPrivateKeySpec. The getters here return them under
			/// different names than the spec's getters.
			/// </summary>
			internal DsaPrivateKeyInfo(DsaPrivateKeySpec p_a):base()
			{
				parts = new HmacHelper.KeyParts();
				parts.Modulus = null;
				parts.PublicExponent = null;
				parts.PrivateExponent = null;
				parts.Prime = null;
				parts.Remainder = null;
				dValue = null;
				pValue = null;
				qValue = null;
				parts.Modulus = p_a.GetPrime();
				// The cast reaches the hidden base GetSubprime (the privateExponent argument),
				// while the uncast call below gets prime1. The resulting fields are
				// Modulus=modulus, PublicExponent=privateExponent, PrivateExponent=publicExponent,
				// Prime=prime1, Remainder=prime2, dValue=exponent1, pValue=exponent2 and
				// qValue=coefficient.
				parts.PublicExponent = ((DsaPublicKeySpec) p_a).GetSubprime();
				parts.PrivateExponent = p_a.GetModulus();
				parts.Prime = p_a.GetSubprime();
				parts.Remainder = p_a.GetPrime2();
				dValue = p_a.GetSubprime2();
				pValue = p_a.GetCofactor();
				qValue = p_a.GetSeedValue();
			}
			
			public BigNumber GetDp()
			{
				BigNumber t = parts.PrivateExponent;
				return t as BigNumber;
			}
			
			public BigNumber GetDq()
			{
				BigNumber t = parts.Prime;
				return t as BigNumber;
			}
			
			public BigNumber GetQInverse()
			{
				BigNumber t = parts.Remainder;
				return t as BigNumber;
			}
			
			public BigNumber GetD()
			{
				BigNumber t = dValue;
				return t;
			}
			
			public BigNumber GetP()
			{
				BigNumber t = pValue;
				return t as BigNumber;
			}
			
			public BigNumber GetQ()
			{
				BigNumber t = qValue;
				return t;
			}
			
			public BigNumber GetSecond()
			{
				BigNumber t = parts.PublicExponent;
				return t as BigNumber;
			}
			
			public BigNumber Fetch()
			{
				object tmp = parts.Modulus;
				return tmp as BigNumber;
			}
			
			/// <summary>
			/// After Z(0), the eight numbers go out as tag 2 entries in the spec's constructor
			/// argument order: modulus, publicExponent, privateExponent, prime1, prime2, exponent1,
			/// exponent2, coefficient. The swapped field names therefore cancel out. The outer pass
			/// places the identifier under tag 48 before the key bytes under tag 4.
			/// </summary>
			public byte[] EncodePublicKey()
			{
				Asn1Reader sas = new Asn1Reader();
				sas.Ob("1.2.840.113549.1.1.1");
				sas.rv();
				byte[] oidEncodedData = sas.GetEncodedBytes();
				sas = new Asn1Reader();
				sas.Z(0);
				sas.D(parts.Modulus.f(), 2);
				sas.D(parts.PrivateExponent.f(), 2);
				sas.D(parts.PublicExponent.f(), 2);
				sas.D(parts.Prime.f(), 2);
				sas.D(parts.Remainder.f(), 2);
				sas.D(dValue.f(), 2);
				sas.D(pValue.f(), 2);
				sas.D(qValue.f(), 2);
				sas.rw();
				byte[] keyEncodedData = sas.GetEncodedBytes();
				sas = new Asn1Reader();
				sas.Z(0);
				sas.D(oidEncodedData, 48);
				sas.D(keyEncodedData, 4);
				sas.rw();
				object result = sas.GetEncodedBytes();
				return (byte[]) (result);
			}
			
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			
			/// <summary>
			/// Compares all eight values. The last two call Equals on the other key's GetP and GetQ
			/// results directly, so a null from either throws instead of returning false.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (!(obj is IChannelExtended))
					return false;
				IChannelExtended other = (IChannelExtended) obj;
				return RemoteFileInfo.AreEqual<object, object>(other.Fetch(), parts.Modulus, 'ɩ', 577)
					&& RemoteFileInfo.AreEqual<object, object>(other.GetDp(), parts.PrivateExponent, 'ŗ', 383)
					&& RemoteFileInfo.AreEqual<object, object>(other.GetSecond(), parts.PublicExponent, '̴', 796)
					&& RemoteFileInfo.AreEqual<object, object>(other.GetDq(), parts.Prime, 'Ϋ', 899)
					&& RemoteFileInfo.AreEqual<object, object>(other.GetQInverse(), parts.Remainder, 'ˣ', 715)
					&& RemoteFileInfo.AreEqual<object, object>(other.GetD(), dValue, 'λ', 915)
					&& other.GetP().Equals((object) pValue)
					&& other.GetQ().Equals((object) qValue);
			}
		}
		
		internal sealed class KeyEntry
		{
			internal string Name;
			internal int Value;
			
			internal KeyEntry()
			{
			}
		}
	}
}
