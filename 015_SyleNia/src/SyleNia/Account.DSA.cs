/*
 * Builds DSA key objects from key specs and writes them out as BER/DER byte arrays. DsaKeyFactory
 * turns a DsaParameterKeySpec into a DsaPublicKeyWithParams and a DsaPublicKeySpec into a
 * DsaPublicKeyFromSpec. Both wrap prime, subprime and generator in a DsaParamsSequence, and both
 * compare equal to another key only when all three parameters and the key value match. Their
 * GetEncoded methods nest the same parameter and algorithm blocks but wrap the key value
 * differently. Every class here calls AsnResolverElement.RegisterResolver from its static
 * constructor before first use.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;

namespace SyleNia
{
	/// <summary>
	/// Carries four numbers in the order x, p, q, g; DsaPublicKeyFromSpec reads them back through
	/// the four getters in that same order.
	/// </summary>
	internal sealed class DsaPublicKeySpec : KeySpec
	{
		private BigNumber _x;
		private BigNumber _p;
		private BigNumber _q;
		private KeyStore.KeyHolder _holder;

		public DsaPublicKeySpec(BigNumber x, BigNumber p, BigNumber q, BigNumber g)
		{
			_x = x;
			_p = p;
			_q = q;
			// g is kept in the holder's K field rather than its own field, and GetHolderValue
			// reads it from there.
			_holder.K = g;
		}

		public BigNumber GetFirstValue()
		{
			return _x;
		}

		public BigNumber GetSecondValue()
		{
			return _p;
		}

		public BigNumber GetThirdValue()
		{
			return _q;
		}

		public BigNumber GetHolderValue()
		{
			return _holder.K;
		}

		/// <summary>
		/// Runs once, before the first use of this type.
		/// </summary>
		static DsaPublicKeySpec()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// check1 and check2 are not read; the call only returns ServicesDependedOn.
		/// </summary>
		internal static ServiceController[] GetDependentServices<T0>(T0 controller, short check1, short check2) where T0 : ServiceController
		{
			return controller.ServicesDependedOn;
		}

		/// <summary>
		/// The cast with as turns a text that is not a string into a null Text.
		/// </summary>
		internal static void SetItemText<T0, T1>(T1 item, T0 text, int check1, int check2) where T0 : class where T1 : ToolStripItem
		{
			item.Text = text as string;
		}
	}

	internal sealed class DsaKeyFactory : KeyAlgorithmFactory
	{
		internal DsaKeyFactory() : base(null)
		{
		}

		internal DsaKeyFactory(string name) : base(name)
		{
		}

		public override PublicKey2 CreatePublicKey(KeySpec keySpec)
		{
			// Any other spec type, null included, fails the is test and throws.
			if (!(keySpec is DsaParameterKeySpec))
			{
				throw new Exception("KeySpec must be a DSA public key spec.");
			}
			return new DsaPublicKeyWithParams((DsaParameterKeySpec)keySpec);
		}

		public override IPrivateKey CreatePrivateKey(KeySpec keySpec)
		{
			if (!(keySpec is DsaPublicKeySpec))
			{
				throw new Exception("KeySpec must be a DSA public key spec.");
			}
			return new DsaPublicKeyFromSpec((DsaPublicKeySpec)keySpec);
		}

		static DsaKeyFactory()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void FlushStream<T0>(T0 stream, char check1, char check2) where T0 : Stream
		{
			stream.Flush();
		}

		/// <summary>
		/// RSA.EncryptValue is called on the data unchanged; the two short arguments are not read.
		/// </summary>
		internal static byte[] EncryptWithRsa<T0>(T0 rsa, byte[] data, short check1, short check2) where T0 : RSA
		{
			return rsa.EncryptValue(data);
		}

		internal static string GetServiceName<T0>(T0 controller, short check1, short check2) where T0 : ServiceController
		{
			return controller.ServiceName;
		}

		/// <summary>
		/// Holds the prime, subprime and generator. Both key classes read them through these
		/// getters when encoding and comparing.
		/// </summary>
		private sealed class DsaParamsSequence : IChainSet
		{
			private BigNumber _p = null;
			private BigNumber _q = null;
			private BigNumber _g = null;

			internal DsaParamsSequence(BigNumber p, BigNumber q, BigNumber g)
			{
				_p = p;
				_q = q;
				_g = g;
			}

			public BigNumber GetPrime()
			{
				return _p;
			}

			public BigNumber GetSubprime()
			{
				return _q;
			}

			public BigNumber GetGenerator()
			{
				return _g;
			}

			static DsaParamsSequence()
			{
				AsnResolverElement.RegisterResolver();
			}
		}

		private sealed class DsaPublicKeyWithParams : IChainReader, IChainSetProvider, PublicKey2, IByteSource
		{
			private StringTokenizer.Cursor _state;

			internal DsaPublicKeyWithParams(DsaParameterKeySpec keySpec)
			{
				_state = new StringTokenizer.Cursor();
				// The value from W becomes the public value. m, P and A fill prime, subprime and
				// generator in that order, which is the order GetEncoded writes them.
				_state.lookup = keySpec.W();
				_state.marker = new DsaParamsSequence(keySpec.m(), keySpec.P(), keySpec.A());
			}

			public BigNumber GetPublicValue()
			{
				return _state.lookup;
			}

			public IChainSet GetParameters()
			{
				return _state.marker;
			}

			public byte[] GetEncoded()
			{
				BerStream encoder = new BerStream();
				// Tag 2 is INTEGER, so each parameter becomes one INTEGER element inside the
				// parameters block.
				encoder.WriteTaggedBytes(_state.marker.GetPrime().Qy(), 2);
				encoder.WriteTaggedBytes(_state.marker.GetSubprime().Qy(), 2);
				encoder.WriteTaggedBytes(_state.marker.GetGenerator().Qy(), 2);
				byte[] parameters = encoder.FinishEncoding();
				encoder = new BerStream();
				// 1.2.840.10040.4.1 is the DSA algorithm identifier. It is followed by the
				// parameters wrapped under tag 48, a SEQUENCE.
				encoder.WriteOid("1.2.840.10040.4.1");
				encoder.WriteTaggedBytes(parameters, 48);
				byte[] algorithm = encoder.FinishEncoding();
				encoder = new BerStream();
				encoder.WriteTaggedBytes(_state.lookup.Qy(), 2);
				byte[] publicValue = encoder.FinishEncoding();
				// The bit-string content is the encoded value moved one byte to the right. A new
				// array starts zeroed, so index 0 holds 0, which a BIT STRING reads as its count
				// of unused bits. For example, a 131-byte value gives a 132-byte array.
				byte[] bitString = new byte[publicValue.Length + 1];
				Array.Copy(publicValue, 0, bitString, 1, publicValue.Length);
				publicValue[0] = 0;
				encoder = new BerStream();
				encoder.WriteTaggedBytes(algorithm, 48);
				// Tag 3 is BIT STRING; the algorithm block comes first and the key bits second.
				encoder.WriteTaggedBytes(bitString, 3);
				encoder.BeginSequence();
				return encoder.FinishEncoding();
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				// A null obj fails the is test, so the method returns false. Any IChainReader can
				// compare equal, not only this class.
				if (!(obj is IChainReader))
				{
					return false;
				}
				IChainReader other = (IChainReader)obj;
				IChainSet parameters = other.GetParameters();
				// Prime, subprime and generator are compared first through EntryMetadata.j, and &&
				// stops at the first mismatch. The public value is compared last with Equals.
				return EntryMetadata.j<object, object>(parameters.GetPrime(), _state.marker.GetPrime(), 511, 490) && EntryMetadata.j<object, object>(parameters.GetSubprime(), _state.marker.GetSubprime(), 956, 937) && EntryMetadata.j<object, object>(parameters.GetGenerator(), _state.marker.GetGenerator(), 840, 861) && other.GetPublicValue().Equals(_state.lookup);
			}

			static DsaPublicKeyWithParams()
			{
				AsnResolverElement.RegisterResolver();
			}
		}

		private sealed class DsaPublicKeyFromSpec : IChainBuilder, IChainSetProvider, IPrivateKey, IByteSource
		{
			private BigNumber _value;
			private SocketHelper.InnerHolder _holder;

			internal DsaPublicKeyFromSpec(DsaPublicKeySpec keySpec)
			{
				_holder = new SocketHelper.InnerHolder();
				_value = keySpec.GetFirstValue();
				// The second, third and holder values of the spec become prime, subprime and
				// generator.
				_holder.Inner = new DsaParamsSequence(keySpec.GetSecondValue(), keySpec.GetThirdValue(), keySpec.GetHolderValue());
			}

			public BigNumber GetPublicValue()
			{
				return _value;
			}

			public IChainSet GetParameters()
			{
				return _holder.Inner;
			}

			public byte[] GetEncoded()
			{
				BerStream encoder = new BerStream();
				encoder.WriteTaggedBytes(_holder.Inner.GetPrime().Qy(), 2);
				encoder.WriteTaggedBytes(_holder.Inner.GetSubprime().Qy(), 2);
				encoder.WriteTaggedBytes(_holder.Inner.GetGenerator().Qy(), 2);
				byte[] parameters = encoder.FinishEncoding();
				encoder = new BerStream();
				encoder.WriteOid("1.2.840.10040.4.1");
				encoder.WriteTaggedBytes(parameters, 48);
				byte[] algorithm = encoder.FinishEncoding();
				encoder = new BerStream();
				encoder.WriteTaggedBytes(_value.Qy(), 2);
				byte[] keyValue = encoder.FinishEncoding();
				encoder = new BerStream();
				// An integer 0 is written ahead of the algorithm block. The key value, already an
				// INTEGER, is then wrapped under tag 4, an OCTET STRING.
				encoder.WriteInt32(0);
				encoder.WriteTaggedBytes(algorithm, 48);
				encoder.WriteTaggedBytes(keyValue, 4);
				encoder.BeginSequence();
				return encoder.FinishEncoding();
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (!(obj is IChainBuilder))
				{
					return false;
				}
				IChainBuilder other = (IChainBuilder)obj;
				IChainSet parameters = other.GetParameters();
				// Mirrors the other Equals: parameters first, then the stored value, against any
				// IChainBuilder.
				return EntryMetadata.j<object, object>(parameters.GetPrime(), _holder.Inner.GetPrime(), 929, 948) && EntryMetadata.j<object, object>(parameters.GetSubprime(), _holder.Inner.GetSubprime(), 918, 899) && EntryMetadata.j<object, object>(parameters.GetGenerator(), _holder.Inner.GetGenerator(), 698, 687) && other.GetPublicValue().Equals(_value);
			}

			static DsaPublicKeyFromSpec()
			{
				AsnResolverElement.RegisterResolver();
			}
		}
	}
}
