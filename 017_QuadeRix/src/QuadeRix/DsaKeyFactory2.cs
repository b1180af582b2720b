/*
 * Builds DSA key objects from key specs. CreateSignature accepts only a DsaPublicKeySpec2 and
 * wraps it in a DsaPublicKeyInfo, and CreateKeyAgreement accepts only a DsaPrivateKeySpec2 and
 * wraps it in a DsaPrivateKeyInfo; any other spec throws. Each wrapper copies its key value out of
 * the spec and bundles the spec's P, Q and G into a DsaParameters group kept in a
 * DsaParameterHolder. GetEncoded on either wrapper writes the parameters as DER integers under the
 * DSA algorithm OID and then adds the key value. Equals compares the parameter triple and the key
 * value with any object of the matching interface.
 */
using System;
using static MelmeTro.SftpportOps.SendFile;

namespace QuadeRix
{
	internal sealed class DsaKeyFactory2: AsymmetricKey2
	{
		/// <summary>
		/// Holds the DSA domain triple P, Q and G. P and G are readonly fields, while Q lives in
		/// the target field of a CallbackHolder, and that field is not readonly.
		/// </summary>
		private sealed class DsaParameters: IEntryGroup
		{
			private readonly BigIntegerValue primeP;

			private readonly BigIntegerValue generatorG;

			private RemoteSession.CallbackHolder subprimeHolder = new RemoteSession.CallbackHolder();

			/// <summary>
			/// Takes P, Q and G in that order without checks. A null is stored as given and only
			/// fails later, when GetEncoded calls ToByteArray on it.
			/// </summary>
			internal DsaParameters(BigIntegerValue p, BigIntegerValue q, BigIntegerValue g)
			{
				this.primeP = null;
				object o = null; this.subprimeHolder.target = (BigIntegerValue)o;
				this.generatorG = null;
				this.primeP = p;
				object o3 = q; this.subprimeHolder.target = (BigIntegerValue)o3;
				this.generatorG = g;
			}

			public BigIntegerValue GetPrimeP()
			{
				object @object = this.primeP;
				return (BigIntegerValue)@object;
			}

			public BigIntegerValue GetSubprimeQ()
			{
				object @object = this.subprimeHolder.target;
				return (BigIntegerValue)@object;
			}

			public BigIntegerValue GetGeneratorG()
			{
				object @object = this.generatorG;
				return @object as BigIntegerValue;
			}
		}

		/// <summary>
		/// Public DSA key returned by CreateSignature. Equals treats any IEntryUpdater as a
		/// possible match.
		/// </summary>
		private sealed class DsaPublicKeyInfo: IEntryUpdater, IEntrySource, ICertificate, IEntryBytes
		{
			private readonly BigIntegerValue publicValue;

			/// <summary>
			/// GetParameters, GetEncoded and Equals all read the parameter group through H.
			/// </summary>
			private DsaParameterHolder parameterHolder = new DsaParameterHolder();

			internal DsaPublicKeyInfo(DsaPublicKeySpec2 spec)
			{
				this.publicValue = null;
				object o = null; this.parameterHolder.H = (o as IEntryGroup);
				this.publicValue = spec.GetPublicValue();
				// P, Q and G are read from the spec's getters and bundled in the same
				// DsaParameters type that DsaPrivateKeyInfo uses.
				object o3 = new DsaKeyFactory2.DsaParameters(spec.GetPrimeP(), spec.GetSubprimeQ(), spec.GetGeneratorG()); this.parameterHolder.H = (o3 as IEntryGroup);
			}

			public BigIntegerValue GetPublicValue()
			{
				object @object = this.publicValue;
				return (BigIntegerValue)@object;
			}

			public IEntryGroup GetParameters()
			{
				object @object = this.parameterHolder.H;
				return @object as IEntryGroup;
			}

			/// <summary>
			/// Builds three pieces in turn, each with a fresh BerCodec2: the parameters as three
			/// INTEGERs (tag 2), the algorithm part as the OID followed by those integers under tag
			/// 48 (SEQUENCE), and the public value as one INTEGER. The last codec then writes the
			/// algorithm part as a SEQUENCE and the key as a BIT STRING (tag 3). A null P, Q, G or
			/// public value throws NullReferenceException.
			/// </summary>
			public byte[] GetEncoded()
			{
				BerCodec2 encoder = new BerCodec2();
				encoder.WriteBytesWithTag(this.parameterHolder.H.GetPrimeP().ToByteArray(), 2);
				encoder.WriteBytesWithTag(this.parameterHolder.H.GetSubprimeQ().ToByteArray(), 2);
				encoder.WriteBytesWithTag(this.parameterHolder.H.GetGeneratorG().ToByteArray(), 2);
				object object2 = encoder.BuildEncodedValue();
				encoder = new BerCodec2();
				// 1.2.840.10040.4.1 is the standard DSA algorithm identifier.
				encoder.WriteObjectIdentifier("1.2.840.10040.4.1");
				encoder.WriteBytesWithTag((byte[])object2, 48);
				object object3 = encoder.BuildEncodedValue();
				encoder = new BerCodec2();
				encoder.WriteBytesWithTag(this.publicValue.ToByteArray(), 2);
				object object4 = encoder.BuildEncodedValue();
				// obj is one byte longer than the encoded integer and is zero-filled on
				// allocation, so its byte 0 is 0. In a DER BIT STRING that leading byte is the
				// count of unused trailing bits.
				object obj = new byte[((byte[])object4).Length + 1];
				ArrayCopier.o<Array, Array>((byte[])object4, 0, (byte[])obj, 1, ((byte[])object4).Length, 502, '\u0193');
				((byte[])object4)[0] = 0;
				encoder = new BerCodec2();
				encoder.WriteBytesWithTag((byte[])object3, 48);
				encoder.WriteBytesWithTag((byte[])obj, 3);
				encoder.BeginSequence();
				object object5 = encoder.BuildEncodedValue();
				return (byte[])object5;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Returns false for null or any non-IEntryUpdater. Otherwise it compares P, Q and G
			/// through ConnectionFacade5.ValuesEqual and the public value with Equals, and
			/// &amp;&amp; stops at the first mismatch. An other whose GetParameters returns null
			/// throws NullReferenceException.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool flag = !(obj is IEntryUpdater);
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					IEntryUpdater other = (IEntryUpdater)obj;
					object object2 = other.GetParameters();
					result = (ConnectionFacade5.ValuesEqual<object, object>(((IEntryGroup)object2).GetPrimeP(), this.parameterHolder.H.GetPrimeP(), 439, 494) && ConnectionFacade5.ValuesEqual<object, object>(((IEntryGroup)object2).GetSubprimeQ(), this.parameterHolder.H.GetSubprimeQ(), 483, 442) && ConnectionFacade5.ValuesEqual<object, object>(((IEntryGroup)object2).GetGeneratorG(), this.parameterHolder.H.GetGeneratorG(), 538, 579) && other.GetPublicValue().Equals(this.publicValue));
				}
				return result;
			}
		}

		/// <summary>
		/// Private DSA key returned by CreateKeyAgreement. It mirrors DsaPublicKeyInfo but holds
		/// the private value and matches IEntryLoader in Equals.
		/// </summary>
		private sealed class DsaPrivateKeyInfo: IEntryLoader, IEntrySource, IPrivateKey, IEntryBytes
		{
			private readonly BigIntegerValue privateValue;

			private DsaParameterHolder parameterHolder = new DsaParameterHolder();

			internal DsaPrivateKeyInfo(DsaPrivateKeySpec2 spec)
			{
				this.privateValue = null;
				object o = null; this.parameterHolder.H = (o as IEntryGroup);
				this.privateValue = spec.GetPrivateValue();
				object o3 = new DsaKeyFactory2.DsaParameters(spec.GetPrimeP(), spec.GetSubprimeQ(), spec.GetGeneratorG()); this.parameterHolder.H = (o3 as IEntryGroup);
			}

			public BigIntegerValue GetPrivateValue()
			{
				object @object = this.privateValue;
				return (BigIntegerValue)@object;
			}

			public IEntryGroup GetParameters()
			{
				object @object = this.parameterHolder.H;
				return (IEntryGroup)@object;
			}

			/// <summary>
			/// The parameter and algorithm steps match DsaPublicKeyInfo.GetEncoded. The private
			/// value is then encoded as an INTEGER and, after a version INTEGER 0 and the algorithm
			/// SEQUENCE, placed in an OCTET STRING (tag 4), which needs no unused-bits byte.
			/// </summary>
			public byte[] GetEncoded()
			{
				BerCodec2 encoder = new BerCodec2();
				encoder.WriteBytesWithTag(this.parameterHolder.H.GetPrimeP().ToByteArray(), 2);
				encoder.WriteBytesWithTag(this.parameterHolder.H.GetSubprimeQ().ToByteArray(), 2);
				encoder.WriteBytesWithTag(this.parameterHolder.H.GetGeneratorG().ToByteArray(), 2);
				object object2 = encoder.BuildEncodedValue();
				encoder = new BerCodec2();
				encoder.WriteObjectIdentifier("1.2.840.10040.4.1");
				encoder.WriteBytesWithTag((byte[])object2, 48);
				object object3 = encoder.BuildEncodedValue();
				encoder = new BerCodec2();
				encoder.WriteBytesWithTag(this.privateValue.ToByteArray(), 2);
				object object4 = encoder.BuildEncodedValue();
				encoder = new BerCodec2();
				encoder.WriteInteger(0);
				encoder.WriteBytesWithTag((byte[])object3, 48);
				encoder.WriteBytesWithTag((byte[])object4, 4);
				encoder.BeginSequence();
				object object5 = encoder.BuildEncodedValue();
				return (byte[])object5;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Follows the same rule as the public key's Equals, but requires IEntryLoader and
			/// compares private values.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool flag = !(obj is IEntryLoader);
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					IEntryLoader other = (IEntryLoader)obj;
					object object2 = other.GetParameters();
					result = (ConnectionFacade5.ValuesEqual<object, object>(((IEntryGroup)object2).GetPrimeP(), this.parameterHolder.H.GetPrimeP(), 962, 923) && ConnectionFacade5.ValuesEqual<object, object>(((IEntryGroup)object2).GetSubprimeQ(), this.parameterHolder.H.GetSubprimeQ(), 412, 453) && ConnectionFacade5.ValuesEqual<object, object>(((IEntryGroup)object2).GetGeneratorG(), this.parameterHolder.H.GetGeneratorG(), 83, 10) && other.GetPrivateValue().Equals(this.privateValue));
				}
				return result;
			}
		}

		/// <summary>
		/// Passes null as the name to AsymmetricKey2; the other constructor passes the given
		/// friendly name.
		/// </summary>
		internal DsaKeyFactory2() : base(null)
		{
		}

		internal DsaKeyFactory2(string friendlyName) : base(friendlyName)
		{
		}

		/// <summary>
		/// null also fails the is test, so it throws System.Exception rather than a null-reference
		/// error.
		/// </summary>
		public override ICertificate CreateSignature(KeySpec keySpec)
		{
			bool flag = !(keySpec is DsaPublicKeySpec2);
			if (flag)
			{
				throw new System.Exception("KeySpec must be a DSA public key spec.");
			}
			DsaKeyFactory2.DsaPublicKeyInfo result = new DsaKeyFactory2.DsaPublicKeyInfo((DsaPublicKeySpec2)keySpec);
			return (ICertificate)result;
		}

		/// <summary>
		/// Accepts only DsaPrivateKeySpec2; null or any other spec throws System.Exception with the
		/// message shown.
		/// </summary>
		public override IPrivateKey CreateKeyAgreement(KeySpec keySpec)
		{
			bool flag = !(keySpec is DsaPrivateKeySpec2);
			if (flag)
			{
				throw new System.Exception("KeySpec must be a DSA public key spec.");
			}
			DsaKeyFactory2.DsaPrivateKeyInfo result = new DsaKeyFactory2.DsaPrivateKeyInfo((DsaPrivateKeySpec2)keySpec);
			return (result as IPrivateKey);
		}
	}
}
