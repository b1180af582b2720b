/*
 * Turns RSA key specs into key objects. CreateSignature wraps a KeyPair in an RsaPublicKeyInfo.
 * CreateKeyAgreement wraps an RsaPublicKeySpec2 in an RsaPrivateCrtKeyInfo when the spec is the
 * derived RsaPrivateCrtKeySpec2, and in an RsaPrivateKeyInfo otherwise. The wrappers copy the
 * spec's big integers at construction and expose them through getters. The public and CRT wrappers
 * DER-encode themselves under the RSA encryption OID, and each Equals compares values with any
 * object of the matching interface. ReadStructure is a separate helper over
 * Marshal.PtrToStructure.
 */
using System;

namespace QuadeRix
{
	internal sealed class RsaKeyFactory2: AsymmetricKey2
	{
		/// <summary>
		/// Public RSA key built from a KeyPair: GetFirst becomes the modulus and GetSecond the
		/// public exponent.
		/// </summary>
		private sealed class RsaPublicKeyInfo: IEntryAccessor, ICertificate, IEntryBytes, IEntryNamer
		{
			private readonly BigIntegerValue modulus = null;

			private readonly BigIntegerValue publicExponent = null;

			internal RsaPublicKeyInfo(KeyPair spec)
			{
				this.modulus = spec.GetFirst();
				this.publicExponent = spec.GetSecond();
			}

			public BigIntegerValue GetPublicExponent()
			{
				object @object = this.publicExponent;
				return @object as BigIntegerValue;
			}

			public BigIntegerValue GetModulus()
			{
				object @object = this.modulus;
				return (BigIntegerValue)@object;
			}

			/// <summary>
			/// Encodes the algorithm part as the RSA encryption OID followed by a NULL parameter,
			/// and the key as two INTEGERs, modulus then exponent. Both are then written under a
			/// SEQUENCE (tag 48) and a BIT STRING (tag 3). A null modulus or exponent throws
			/// NullReferenceException at ToByteArray.
			/// </summary>
			public byte[] GetEncoded()
			{
				object @object = new BerCodec2();
				((BerCodec2)@object).WriteObjectIdentifier("1.2.840.113549.1.1.1");
				((BerCodec2)@object).WriteNull();
				object object2 = ((BerCodec2)@object).BuildEncodedValue();
				@object = new BerCodec2();
				((BerCodec2)@object).WriteBytesWithTag(this.modulus.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.publicExponent.ToByteArray(), 2);
				((BerCodec2)@object).BeginSequence();
				object object3 = ((BerCodec2)@object).BuildEncodedValue();
				// BIT STRING content begins with an unused-bits count, so obj is one byte longer
				// to hold that count, which is set to 0 below.
				object obj = new byte[((byte[])object3).Length + 1];
				ArrayCopier.o<Array, Array>((byte[])object3, 0, (byte[])obj, 1, ((byte[])object3).Length, 673, '\u02C4');
				((byte[])obj)[0] = 0;
				@object = new BerCodec2();
				((BerCodec2)@object).WriteBytesWithTag((byte[])object2, 48);
				((BerCodec2)@object).WriteBytesWithTag((byte[])obj, 3);
				((BerCodec2)@object).BeginSequence();
				object object4 = ((BerCodec2)@object).BuildEncodedValue();
				return (byte[])object4;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Any IEntryAccessor with a matching modulus and public exponent under
			/// ConnectionFacade5.ValuesEqual counts as equal. The modulus is checked first, and
			/// &amp;&amp; skips the exponent on a mismatch.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool flag = !(obj is IEntryAccessor);
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					IEntryAccessor other = (IEntryAccessor)obj;
					result = (ConnectionFacade5.ValuesEqual<object, object>(other.GetModulus(), this.modulus, 131, 218) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPublicExponent(), this.publicExponent, 66, 27));
				}
				return result;
			}
		}

		/// <summary>
		/// Key object for an RsaPublicKeySpec2 that is not the CRT subclass. It keeps only the
		/// spec's modulus and public exponent, the latter in a CallbackHolder's target.
		/// </summary>
		private sealed class RsaPrivateKeyInfo: IEntryReader, IPrivateKey, IEntryBytes, IEntryNamer
		{
			private readonly BigIntegerValue modulus;

			private RemoteSession.CallbackHolder exponentHolder = new RemoteSession.CallbackHolder();

			internal RsaPrivateKeyInfo(RsaPublicKeySpec2 spec)
			{
				this.modulus = null;
				object o = null; this.exponentHolder.target = (o as BigIntegerValue);
				this.modulus = spec.GetModulus();
				object o3 = spec.GetPublicExponent(); this.exponentHolder.target = (o3 as BigIntegerValue);
			}

			public BigIntegerValue GetPublicExponent()
			{
				object o = this.exponentHolder.target;
				return (BigIntegerValue)o;
			}

			public BigIntegerValue GetModulus()
			{
				object o = this.modulus;
				return o as BigIntegerValue;
			}

			public byte[] GetEncoded()
			{
				object o = null;
				return (byte[])o;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Equal to any IEntryReader with a matching modulus and public exponent. That includes
			/// RsaPrivateCrtKeyInfo, which also implements IEntryReader. The reverse comparison
			/// differs, because the CRT key's Equals requires IEntryBuilder.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool flag = !(obj is IEntryReader);
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					IEntryReader other = (IEntryReader)obj;
					result = (ConnectionFacade5.ValuesEqual<object, object>(other.GetModulus(), this.modulus, 21, 76) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPublicExponent(), this.exponentHolder.target, 9, 80));
				}
				return result;
			}
		}

		/// <summary>
		/// Full CRT private key. Modulus, public exponent, P and the prime exponent for P sit in
		/// readonly fields; the other four values sit in a ColumnLayout.
		/// </summary>
		private sealed class RsaPrivateCrtKeyInfo: IEntryBuilder, IEntryReader, IPrivateKey, IEntryBytes, IEntryNamer
		{
			private readonly BigIntegerValue modulus;

			private readonly BigIntegerValue publicExponent;

			private readonly BigIntegerValue primeP;

			private readonly BigIntegerValue primeExponentP;

			/// <summary>
			/// Slot map: First holds the private exponent, Second prime Q, Third the prime exponent
			/// for Q and Fourth the CRT coefficient. The getters read them back from these slots.
			/// </summary>
			private CreateTableStatement.ColumnLayout values = new CreateTableStatement.ColumnLayout();

			internal RsaPrivateCrtKeyInfo(RsaPrivateCrtKeySpec2 spec)
			{
				this.modulus = null;
				this.publicExponent = null;
				object o = null; this.values.First = (BigIntegerValue)o;
				this.primeP = null;
				object o3 = null; this.values.Second = (o3 as BigIntegerValue);
				this.primeExponentP = null;
				object o5 = null; this.values.Third = (BigIntegerValue)o5;
				object o7 = null; this.values.Fourth = (o7 as BigIntegerValue);
				this.modulus = spec.GetModulus();
				this.publicExponent = spec.GetPublicExponent();
				object object2 = spec.GetPrivateExponent(); this.values.First = (object2 as BigIntegerValue);
				this.primeP = spec.GetPrimeP();
				object object4 = spec.GetPrimeQ(); this.values.Second = (object4 as BigIntegerValue);
				this.primeExponentP = spec.GetPrimeExponentP();
				object object6 = spec.GetPrimeExponentQ(); this.values.Third = (BigIntegerValue)object6;
				object object8 = spec.GetCrtCoefficient(); this.values.Fourth = (BigIntegerValue)object8;
			}

			public BigIntegerValue GetPrivateExponent()
			{
				object @object = this.values.First;
				return (BigIntegerValue)@object;
			}

			public BigIntegerValue GetPrimeP()
			{
				object @object = this.primeP;
				return @object as BigIntegerValue;
			}

			public BigIntegerValue GetPrimeQ()
			{
				object @object = this.values.Second;
				return @object as BigIntegerValue;
			}

			public BigIntegerValue GetPrimeExponentP()
			{
				object @object = this.primeExponentP;
				return @object as BigIntegerValue;
			}

			public BigIntegerValue GetPrimeExponentQ()
			{
				object @object = this.values.Third;
				return (BigIntegerValue)@object;
			}

			public BigIntegerValue GetCrtCoefficient()
			{
				object @object = this.values.Fourth;
				return @object as BigIntegerValue;
			}

			public BigIntegerValue GetPublicExponent()
			{
				object @object = this.publicExponent;
				return (BigIntegerValue)@object;
			}

			public BigIntegerValue GetModulus()
			{
				object @object = this.modulus;
				return (BigIntegerValue)@object;
			}

			/// <summary>
			/// Builds the algorithm part (RSA OID and NULL), then a SEQUENCE of a version INTEGER 0
			/// and eight key INTEGERs in the order written below. That SEQUENCE is placed, after a
			/// version 0 and the algorithm SEQUENCE, in an OCTET STRING (tag 4). Any null component
			/// throws NullReferenceException at ToByteArray.
			/// </summary>
			public byte[] GetEncoded()
			{
				object @object = new BerCodec2();
				((BerCodec2)@object).WriteObjectIdentifier("1.2.840.113549.1.1.1");
				((BerCodec2)@object).WriteNull();
				object object2 = ((BerCodec2)@object).BuildEncodedValue();
				@object = new BerCodec2();
				((BerCodec2)@object).WriteInteger(0);
				((BerCodec2)@object).WriteBytesWithTag(this.modulus.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.values.First.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.publicExponent.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.primeP.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.values.Second.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.primeExponentP.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.values.Third.ToByteArray(), 2);
				((BerCodec2)@object).WriteBytesWithTag(this.values.Fourth.ToByteArray(), 2);
				((BerCodec2)@object).BeginSequence();
				object object3 = ((BerCodec2)@object).BuildEncodedValue();
				@object = new BerCodec2();
				((BerCodec2)@object).WriteInteger(0);
				((BerCodec2)@object).WriteBytesWithTag((byte[])object2, 48);
				((BerCodec2)@object).WriteBytesWithTag((byte[])object3, 4);
				((BerCodec2)@object).BeginSequence();
				object object4 = ((BerCodec2)@object).BuildEncodedValue();
				return (byte[])object4;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Requires IEntryBuilder and compares all eight components: the first six through
			/// ConnectionFacade5.ValuesEqual, and the last two by calling Equals on the other key's
			/// values. &amp;&amp; stops at the first mismatch.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool flag = !(obj is IEntryBuilder);
				bool result;
				if (flag)
				{
					result = false;
				}
				else
				{
					IEntryBuilder other = (IEntryBuilder)obj;
					result = (ConnectionFacade5.ValuesEqual<object, object>(other.GetModulus(), this.modulus, 331, 274) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPrivateExponent(), this.values.First, 848, 777) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPublicExponent(), this.publicExponent, 614, 575) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPrimeP(), this.primeP, 286, 327) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPrimeQ(), this.values.Second, 102, 63) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPrimeExponentP(), this.primeExponentP, 551, 638) && other.GetPrimeExponentQ().Equals(this.values.Third) && other.GetCrtCoefficient().Equals(this.values.Fourth));
				}
				return result;
			}
		}

		internal RsaKeyFactory2() : base(null)
		{
		}

		internal RsaKeyFactory2(string friendlyName) : base(friendlyName)
		{
		}

		/// <summary>
		/// Only a KeyPair is accepted here; an RsaPublicKeySpec2 or null is rejected with the
		/// exception.
		/// </summary>
		public override ICertificate CreateSignature(KeySpec keySpec)
		{
			bool flag = !(keySpec is KeyPair);
			if (flag)
			{
				throw new System.Exception("KeySpec must be an RSA public key spec.");
			}
			RsaKeyFactory2.RsaPublicKeyInfo result = new RsaKeyFactory2.RsaPublicKeyInfo((KeyPair)keySpec);
			return result;
		}

		/// <summary>
		/// RsaPrivateCrtKeySpec2 derives from RsaPublicKeySpec2, so the first check lets both
		/// through and the second picks the wrapper. A CRT spec yields an RsaPrivateCrtKeyInfo with
		/// eight values, while a plain RsaPublicKeySpec2 yields an RsaPrivateKeyInfo with only
		/// modulus and exponent.
		/// </summary>
		public override IPrivateKey CreateKeyAgreement(KeySpec keySpec)
		{
			bool flag = !(keySpec is RsaPublicKeySpec2);
			if (flag)
			{
				throw new System.Exception("KeySpec must be an RSA public key spec.");
			}
			bool flag2 = keySpec is RsaPrivateCrtKeySpec2;
			object result;
			if (flag2)
			{
				result = new RsaKeyFactory2.RsaPrivateCrtKeyInfo((RsaPrivateCrtKeySpec2)keySpec);
			}
			else
			{
				result = new RsaKeyFactory2.RsaPrivateKeyInfo((RsaPublicKeySpec2)keySpec);
			}
			return (result as IPrivateKey);
		}

		/// <summary>
		/// Copies the unmanaged memory at pointer into a new object of structureType through
		/// Marshal.PtrToStructure and returns it boxed. A type without sequential or explicit
		/// layout makes the call throw.
		/// </summary>
		internal static object ReadStructure(System.IntPtr pointer, System.Type structureType, int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStructure(pointer, structureType);
		}
	}
}
