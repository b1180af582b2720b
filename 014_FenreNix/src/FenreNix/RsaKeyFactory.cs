/*
 * Turns an algorithm name and a key spec into RSA key objects that can compare themselves and
 * produce encoded bytes. SelectFactory picks a factory from the name. The RSA factory checks the
 * spec's runtime type and hands the spec to a key class, whose constructor reads the spec's
 * getters into its own fields. Those fields then drive the key's Equals and its BER encoding in
 * GetBytes. The spec classes only hold big integers for the key constructors to read. Small static
 * helpers with key parameters sit beside them and forward to a single library call or property.
 */
using System;

namespace FenreNix
{


	/// <summary>
	/// Base for key factories: a subclass turns a KeySpec into a key object, and the static
	/// SelectFactory chooses the subclass by algorithm name.
	/// </summary>
	internal abstract class KeyAlgorithm
	{
		/// <summary>
		/// Returns whatever EventWaitHandle.Set returns for the given handle, which is true when
		/// the handle was signaled.
		/// </summary>
		internal static bool SignalHandle<T0>(T0 handle, char key1, char key2) where T0 : System.Threading.EventWaitHandle {
			return handle.Set();
		}

		/// <summary>
		/// Passes certContext to CertLib.GetIssuer and returns the issuer string that call gives
		/// back.
		/// </summary>
		internal static string GetCertIssuer(IntPtr certContext, int key1, int key2) {
			return nsoftware.Sys.Internal.Public.CertLib.GetIssuer(certContext);
		}


		/// <summary>
		/// The RSA override below accepts only a PublicKeySpec and throws for any other spec.
		/// </summary>
		public abstract IPublicKey CreatePublicKey(KeySpec spec);

		public abstract IPrivateKey CreatePrivateKey(KeySpec spec);

		/// <summary>
		/// SelectFactory passes its provider argument into this field, so it holds a provider name,
		/// not the algorithm name. It is null when the factory comes from GetFactory.
		/// </summary>
		protected string Algorithm;

		protected KeyAlgorithm ( string algorithm) {
			Algorithm = algorithm;
		}

		/// <summary>
		/// This is SelectFactory with no provider. The as-cast never yields null, because
		/// SelectFactory either returns a KeyAlgorithm or throws.
		/// </summary>
		public static KeyAlgorithm GetFactory(string algorithm) {
			object factory = SelectFactory(algorithm, null);
			KeyAlgorithm result = factory as KeyAlgorithm;
			return result;
		}

		/// <summary>
		/// The name is matched through StringMatcher.StringEquals. A match on "RSA" or "DSA" yields
		/// a factory, and any other name throws an Exception that includes the name. For example,
		/// SelectFactory("RSA", p) returns an RsaKeyFactory whose Algorithm field is p.
		/// </summary>
		public static KeyAlgorithm SelectFactory(string algorithm, string provider) {
			object factory;
			bool notRsa = !StringMatcher.StringEquals<string, string>(algorithm, "RSA", 'Ò', 'Æ');
			// notRsa == false means the name matched "RSA".
			if (notRsa==false) {
				factory = new RsaKeyFactory(provider);
			} else {
				bool notDsa = !StringMatcher.StringEquals<string, string>(algorithm, "DSA", '͖', '͂');
				if (notDsa==false) {
					factory = new DsaKeyFactory(provider);
				} else {
					throw new Exception("Unknown private key algorithm: " + algorithm);
				}
			}
			return (KeyAlgorithm)factory;
		}

internal sealed class OperationState
{
internal bool IsSet;
internal OperationState()
{
}
}
	}

 	/// <summary>
 	/// Holds the two big integers of an RSA public key. RsaPublicKeyImpl encodes the first before
 	/// the second, and its Equals compares them in that same pairing.
 	/// </summary>
 	internal sealed class PublicKeySpec : KeySpec
	{
		/// <summary>
		/// Fills info through SSLSockFilter.QueryContextAttributes on the context and returns that
		/// call's int result.
		/// </summary>
		internal static int QueryConnectionInfo<T0>(T0 context, ref nsoftware.Sys.Internal.Public.SecPkgContext_ConnectionInfo info, int key1, char key2) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
			return nsoftware.Sys.Internal.Public.SSLSockFilter.QueryContextAttributes(context, ref info);
		}

		private BigIntegerWrapper secondKey;

		private AesKeyDerivation.Holder firstKey;

		/// <summary>
		/// The null writes are replaced at once by the arguments, so the spec ends up holding first
		/// and second exactly as passed, nulls included. No value is checked here.
		/// </summary>
		public PublicKeySpec(BigIntegerWrapper first, BigIntegerWrapper second) {
			firstKey = new AesKeyDerivation.Holder();
			object emptyFirst = null;
			firstKey.Value = emptyFirst as BigIntegerWrapper;
			secondKey = null;
			object firstValue = (object)first;
			firstKey.Value = firstValue as BigIntegerWrapper;
			secondKey = second;
		}

		public BigIntegerWrapper GetFirstKey() {
			object value = firstKey.Value;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetSecondKey() {
			object value = secondKey;
			return (BigIntegerWrapper)value;
		}

	}
	
	/// <summary>
	/// Base for RSA private specs. The constructor stores only the modulus and public exponent, as
	/// the Primary and Secondary of a DsaParams pair.
	/// </summary>
	internal class PrivateKeySpec : KeySpec
	{
		private DsaKey.DsaParams parameters;

		/// <summary>
		/// In a plain PrivateKeySpec, PrivateExponent, Prime1 and Prime2 stay null. The only code
		/// that assigns them is the PrivateCrtKeySpec constructor.
		/// </summary>
		internal BigIntegerWrapper PrivateExponent;

		internal BigIntegerWrapper Prime1;

		internal BigIntegerWrapper Prime2;

		public PrivateKeySpec(BigIntegerWrapper modulus, BigIntegerWrapper publicExponent) {
			parameters = new DsaKey.DsaParams();
			object emptyPrimary = null;
			parameters.Primary = emptyPrimary as BigIntegerWrapper;
			object emptySecondary = null;
			parameters.Secondary = emptySecondary as BigIntegerWrapper;
			object modulusValue = (object)modulus;
			parameters.Primary = (BigIntegerWrapper)modulusValue;
			object exponentValue = (object)publicExponent;
			parameters.Secondary = exponentValue as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetModulus() {
			object value = parameters.Primary;
			return (BigIntegerWrapper)value;
		}

		public BigIntegerWrapper GetPublicExponent() {
			object value = parameters.Secondary;
			return (BigIntegerWrapper)value;
		}


		/// <summary>
		/// The length of the stream when key1 ^ key2 is 49, else its position.
		/// </summary>
		internal static long GetStreamLength<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream {
			// Worked example: for key1 = 17 and key2 = 32, 17 ^ 32 = 49, so Length is returned.
			// For key1 = 17 and key2 = 33, the result is 48, so Position is returned.
			return (key1 ^ key2) == 49 ? stream.Length : stream.Position;
		}
	}
	
	/// <summary>
	/// Adds the CRT values. dp, dq and the coefficient go into KeyComponents First, Second and
	/// Third. The private exponent and both primes go into the inherited fields.
	/// </summary>
	internal sealed class PrivateCrtKeySpec : PrivateKeySpec
	{
		private RsaPrivateKey.KeyComponents components;
		/// <summary>
		/// The arguments are not in the usual modulus, exponent, private exponent order: dp comes
		/// second and the public exponent third. Callers must pass them exactly in this order,
		/// because every value is a BigIntegerWrapper and a swap still compiles.
		/// </summary>
		public PrivateCrtKeySpec(BigIntegerWrapper modulus, BigIntegerWrapper dp, BigIntegerWrapper publicExponent, BigIntegerWrapper dq, BigIntegerWrapper privateExponent, BigIntegerWrapper coefficient, BigIntegerWrapper prime1, BigIntegerWrapper prime2) : base(modulus, publicExponent) {
			// Every slot is cleared first and then assigned from the arguments. As a result, each
			// getter returns exactly the argument passed under its parameter name.
			components = new RsaPrivateKey.KeyComponents();
			object emptyFirst = null;
			components.First = emptyFirst as BigIntegerWrapper;
			object emptySecond = null;
			components.Second = emptySecond as BigIntegerWrapper;
			base.PrivateExponent = null;
			object emptyThird = null;
			components.Third = emptyThird as BigIntegerWrapper;
			Prime1 = null;
			Prime2 = null;
			object dpValue = (object)dp;
			components.First = (BigIntegerWrapper)dpValue;
			object dqValue = (object)dq;
			components.Second = dqValue as BigIntegerWrapper;
			base.PrivateExponent = privateExponent;
			object coefficientValue = (object)coefficient;
			components.Third = (BigIntegerWrapper)coefficientValue;
			Prime1 = prime1;
			Prime2 = prime2;
		}

		public BigIntegerWrapper GetDp() {
			object value = components.First;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetDq() {
			object value = components.Second;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetPrivateExponent() {
			object value = base.PrivateExponent;
			return (BigIntegerWrapper)value;
		}

		public BigIntegerWrapper GetCoefficient() {
			object value = components.Third;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetPrime1() {
			object value = Prime1;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetPrime2() {
			object value = Prime2;
			return (BigIntegerWrapper)value;
		}

	}
	
	/// <summary>
	/// The RSA factory. The key classes nested inside it are created only through CreatePublicKey
	/// and CreatePrivateKey.
	/// </summary>
	internal sealed class RsaKeyFactory : KeyAlgorithm
	{
		internal RsaKeyFactory() : base(null) {
		}

		internal RsaKeyFactory(string algorithm) : base(algorithm) {
		}

		/// <summary>
		/// Only a PublicKeySpec gets through. A DsaPublicKeySpec, or any other KeySpec, throws
		/// before a key is built.
		/// </summary>
		public override IPublicKey CreatePublicKey(KeySpec spec) {
			IBytesSource key;
			bool isPublicSpec = (object)spec is PublicKeySpec;
			if (!isPublicSpec) {
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			key = new RsaKeyFactory.RsaPublicKeyImpl((PublicKeySpec)(object)spec);
			return (object)key as IPublicKey;
		}

		/// <summary>
		/// PrivateCrtKeySpec derives from PrivateKeySpec, so the general check must come first and
		/// the CRT check second. A PrivateCrtKeySpec passes both checks and gets the CRT key. A
		/// plain PrivateKeySpec gets the two-value key, and anything else throws.
		/// </summary>
		public override IPrivateKey CreatePrivateKey(KeySpec spec) {
			IBytesSource key;
			bool isPrivateSpec = (object)spec is PrivateKeySpec;
			if (!isPrivateSpec) {
				throw new Exception("KeySpec must be an RSA private key spec.");
			}
			// isPrivateSpec is reused here with the opposite meaning: it becomes false when spec
			// is a PrivateCrtKeySpec.
			isPrivateSpec = !((object)spec is PrivateCrtKeySpec);
			if (!isPrivateSpec) {
				key = new RsaKeyFactory.RsaPrivateCrtKeyImpl((PrivateCrtKeySpec)(object)spec);
			} else {
				key = new RsaKeyFactory.RsaPrivateKeyImpl((PrivateKeySpec)(object)spec);
			}
			return (object)key as IPrivateKey;
		}

		/// <summary>
		/// Public key built from a PublicKeySpec. GetState returns the spec's first value and
		/// GetReaderState returns its second, and both values feed Equals and GetBytes.
		/// </summary>
		private sealed class RsaPublicKeyImpl : IStateReader, IPublicKey, IBytesSource, IStateProvider
		{
			private DsaKey.DsaParams parameters;

			internal RsaPublicKeyImpl(PublicKeySpec spec) {
				parameters = new DsaKey.DsaParams();
				object emptyPrimary = null;
				parameters.Primary = (BigIntegerWrapper)emptyPrimary;
				object emptySecondary = null;
				parameters.Secondary = (BigIntegerWrapper)emptySecondary;
				object firstValue = (object)spec.GetFirstKey();
				parameters.Primary = firstValue as BigIntegerWrapper;
				object secondValue = (object)spec.GetSecondKey();
				parameters.Secondary = (BigIntegerWrapper)secondValue;
			}

			public BigIntegerWrapper GetReaderState() {
				object value = parameters.Secondary;
				return (BigIntegerWrapper)value;
			}

			public BigIntegerWrapper GetState() {
				object value = parameters.Primary;
				return value as BigIntegerWrapper;
			}

			/// <summary>
			/// Builds the output in three codec passes. The first pass encodes an algorithm
			/// identifier: the rsaEncryption object identifier followed by NULL. The second writes
			/// Primary and Secondary as INTEGERs (tag 2), then calls BeginSequence. The third
			/// writes the identifier under tag 48 and the key bytes as a BIT STRING (tag 3), then
			/// calls BeginSequence. ToByteArray is called on both values, so neither may be null.
			/// </summary>
			public byte[] GetBytes() {
				object codec = new BerCodec();
				(codec as BerCodec).WriteObjectIdText("1.2.840.113549.1.1.1");
				((object)codec as BerCodec).WriteNull();
				System.Array algorithmId = ((object)codec as BerCodec).ToEncodedBytes();
				codec = new BerCodec();
				((BerCodec)codec).WriteTaggedBytes(parameters.Primary.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(parameters.Secondary.ToByteArray(), 2);
				((object)codec as BerCodec).BeginSequence();
				System.Array keyBytes = ((object)codec as BerCodec).ToEncodedBytes();
				// A BIT STRING's content begins with a count of unused bits. The array is one byte
				// longer than keyBytes so that keyBytes can start at index 1, and byte 0 is set to
				// 0 because the key fills whole bytes.
				System.Array bitString = new byte[(keyBytes as byte[]).Length + 1];
				ZipArchive.M<System.Array, System.Array>(keyBytes as byte[], 0, (object)bitString as byte[], 1, (keyBytes as byte[]).Length, 930, 945);
				((object)bitString as byte[])[0] = 0;
				codec = new BerCodec();
				(codec as BerCodec).WriteTaggedBytes((algorithmId as byte[]), 48);
				(codec as BerCodec).WriteTaggedBytes((bitString as byte[]), 3);
				((object)codec as BerCodec).BeginSequence();
				System.Array encoded = ((object)codec as BerCodec).ToEncodedBytes();
				return (byte[])encoded;
			}

			public override int GetHashCode() {
				int hash = base.GetHashCode();
				return (int)hash;
			}

			/// <summary>
			/// Any IStateReader is compared, not only this class. The result is true when its
			/// GetState matches Primary and its GetReaderState matches Secondary, both checked
			/// through EqualitySettings.AreEqual. A null or a non-reader gives false.
			/// </summary>
			public override bool Equals(object other) {
				IStateProvider candidate;
				bool result;
				bool notReader = !(other is IStateReader);
				if (notReader) {
					result = false;
				} else {
					candidate = (IStateReader)other;
					result = (EqualitySettings.AreEqual<object, object>(((IStateReader)(object)candidate).GetState(), parameters.Primary, 473, 'Ʈ') && EqualitySettings.AreEqual<object, object>(((IStateReader)(object)candidate).GetReaderState(), parameters.Secondary, 794, 'ͭ'));
				}
				return result;
			}

		}

		/// <summary>
		/// Two-value private key: state holds the spec's modulus and outputHolder holds its public
		/// exponent. They are read back by GetState and GetOutputState.
		/// </summary>
		private sealed class RsaPrivateKeyImpl : IStateOutput, IPrivateKey, IBytesSource, IStateProvider
		{
			private BigIntegerWrapper state;

			private AesKeyDerivation.Holder outputHolder;

			internal RsaPrivateKeyImpl(PrivateKeySpec spec) {
				outputHolder = new AesKeyDerivation.Holder();
				state = null;
				object emptyOutput = null;
				outputHolder.Value = emptyOutput as BigIntegerWrapper;
				state = spec.GetModulus();
				object outputValue = (object)spec.GetPublicExponent();
				outputHolder.Value = outputValue as BigIntegerWrapper;
			}

			public BigIntegerWrapper GetOutputState() {
				object value = outputHolder.Value;
				return value as BigIntegerWrapper;
			}

			public BigIntegerWrapper GetState() {
				object value = state;
				return (BigIntegerWrapper)value;
			}

			public byte[] GetBytes() {
				object bytes = null;
				return (byte[])bytes;
			}


			public override int GetHashCode() {
				int hash = base.GetHashCode();
				return (int)hash;
			}

			/// <summary>
			/// Any IStateOutput qualifies, and RsaPrivateCrtKeyImpl is one. So this key equals a
			/// CRT key that has the same modulus and public exponent. The CRT key's own Equals
			/// requires an IFullState, so the comparison in the other direction returns false.
			/// </summary>
			public override bool Equals(object other) {
				IStateOutput candidate;
				bool result;
				bool notOutput = !(other is IStateOutput);
				if (notOutput) {
					result = false;
				} else {
					candidate = (IStateOutput)other;
					result = (EqualitySettings.AreEqual<object, object>(((IStateOutput)(object)candidate).GetState(), state, 586, 'Ƚ') && EqualitySettings.AreEqual<object, object>(((IStateOutput)(object)candidate).GetOutputState(), outputHolder.Value, 945, 'φ'));
				}
				return result;
			}

		}

		/// <summary>
		/// Field-to-getter map: GetState returns the modulus (PrimaryFilter) and GetOutputState the
		/// public exponent (SecondaryFilter). GetPrimaryState returns the GetDp value
		/// (TertiaryFilter) and GetSecondaryState the GetDq value (QuaternaryFilter).
		/// GetTertiaryState returns the private exponent, GetBackupState the coefficient,
		/// GetCachedState prime1 (QuinaryFilter) and GetSharedState prime2.
		/// </summary>
		private sealed class RsaPrivateCrtKeyImpl : IFullState, IStateOutput, IPrivateKey, IBytesSource, IStateProvider
		{
			private BigIntegerWrapper tertiaryState;

			private BigIntegerWrapper backupState;

			private BigIntegerWrapper sharedState;

			private AspNetServerHost.PathSettings settings;

			/// <summary>
			/// Every slot is cleared first and then filled from the spec getter with the matching
			/// name. Nothing is checked, so a null passes through to GetBytes and Equals.
			/// </summary>
			internal RsaPrivateCrtKeyImpl(PrivateCrtKeySpec spec) {
				settings = new AspNetServerHost.PathSettings();
				object emptyPrimary = null;
				settings.PrimaryFilter = (BigIntegerWrapper)emptyPrimary;
				object emptySecondary = null;
				settings.SecondaryFilter = emptySecondary as BigIntegerWrapper;
				object emptyTertiary = null;
				settings.TertiaryFilter = emptyTertiary as BigIntegerWrapper;
				object emptyQuaternary = null;
				settings.QuaternaryFilter = (BigIntegerWrapper)emptyQuaternary;
				tertiaryState = null;
				backupState = null;
				object emptyQuinary = null;
				settings.QuinaryFilter = emptyQuinary as BigIntegerWrapper;
				sharedState = null;
				object modulusValue = (object)spec.GetModulus();
				settings.PrimaryFilter = (BigIntegerWrapper)modulusValue;
				object exponentValue = (object)spec.GetPublicExponent();
				settings.SecondaryFilter = (BigIntegerWrapper)exponentValue;
				object dpValue = (object)spec.GetDp();
				settings.TertiaryFilter = (BigIntegerWrapper)dpValue;
				object dqValue = (object)spec.GetDq();
				settings.QuaternaryFilter = (BigIntegerWrapper)dqValue;
				tertiaryState = spec.GetPrivateExponent();
				backupState = spec.GetCoefficient();
				object prime1Value = (object)spec.GetPrime1();
				settings.QuinaryFilter = (BigIntegerWrapper)prime1Value;
				sharedState = spec.GetPrime2();
			}

			public BigIntegerWrapper GetPrimaryState() {
				object value = settings.TertiaryFilter;
				return (BigIntegerWrapper)value;
			}

			public BigIntegerWrapper GetSecondaryState() {
				object value = settings.QuaternaryFilter;
				return (BigIntegerWrapper)value;
			}

			public BigIntegerWrapper GetTertiaryState() {
				object value = tertiaryState;
				return (BigIntegerWrapper)value;
			}

			public BigIntegerWrapper GetBackupState() {
				object value = backupState;
				return (BigIntegerWrapper)value;
			}

			public BigIntegerWrapper GetCachedState() {
				object value = settings.QuinaryFilter;
				return value as BigIntegerWrapper;
			}

			public BigIntegerWrapper GetSharedState() {
				object value = sharedState;
				return value as BigIntegerWrapper;
			}

			public BigIntegerWrapper GetOutputState() {
				object value = settings.SecondaryFilter;
				return value as BigIntegerWrapper;
			}

			public BigIntegerWrapper GetState() {
				object value = settings.PrimaryFilter;
				return value as BigIntegerWrapper;
			}

			/// <summary>
			/// The inner pass writes INTEGER 0, then eight INTEGERs in this order: the modulus, the
			/// GetDp value, the public exponent, the GetDq value, the private exponent, the
			/// coefficient, prime1 and prime2. The outer pass writes INTEGER 0, the algorithm
			/// identifier under tag 48, and the inner bytes as an OCTET STRING (tag 4). All eight
			/// values must be non-null, because ToByteArray is called on each.
			/// </summary>
			public byte[] GetBytes() {
				object codec = new BerCodec();
				(codec as BerCodec).WriteObjectIdText("1.2.840.113549.1.1.1");
				((object)codec as BerCodec).WriteNull();
				System.Array algorithmId = ((object)codec as BerCodec).ToEncodedBytes();
				codec = new BerCodec();
				((BerCodec)codec).WriteInteger(0);
				(codec as BerCodec).WriteTaggedBytes(settings.PrimaryFilter.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(settings.TertiaryFilter.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(settings.SecondaryFilter.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(settings.QuaternaryFilter.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(tertiaryState.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(backupState.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(settings.QuinaryFilter.ToByteArray(), 2);
				(codec as BerCodec).WriteTaggedBytes(sharedState.ToByteArray(), 2);
				((object)codec as BerCodec).BeginSequence();
				System.Array keyBytes = ((object)codec as BerCodec).ToEncodedBytes();
				codec = new BerCodec();
				((BerCodec)codec).WriteInteger(0);
				(codec as BerCodec).WriteTaggedBytes((algorithmId as byte[]), 48);
				(codec as BerCodec).WriteTaggedBytes((keyBytes as byte[]), 4);
				((object)codec as BerCodec).BeginSequence();
				System.Array encoded = ((BerCodec)codec).ToEncodedBytes();
				return (byte[])encoded;
			}

			public override int GetHashCode() {
				int hash = base.GetHashCode();
				return (int)hash;
			}

			/// <summary>
			/// Only an IFullState can be equal. The first six values are compared through
			/// EqualitySettings.AreEqual. Prime1 and prime2 are compared by calling Equals on the
			/// candidate's GetCachedState and GetSharedState results, so those results must be
			/// non-null. The &amp;&amp; chain stops at the first mismatch.
			/// </summary>
			public override bool Equals(object other) {
				object candidate;
				bool result;
				bool notFullState = !(other is IFullState);
				if (notFullState) {
					result = false;
				} else {
					candidate = (IFullState)other;
					result = (EqualitySettings.AreEqual<object, object>(((IFullState)(object)candidate).GetState(), settings.PrimaryFilter, 838, '̱') && EqualitySettings.AreEqual<object, object>(((IFullState)(object)candidate).GetPrimaryState(), settings.TertiaryFilter, 141, 'ú') && EqualitySettings.AreEqual<object, object>(((IFullState)(object)candidate).GetOutputState(), settings.SecondaryFilter, 861, '̪') && EqualitySettings.AreEqual<object, object>(((IFullState)(object)candidate as IFullState).GetSecondaryState(), settings.QuaternaryFilter, 8, '\u007F') && EqualitySettings.AreEqual<object, object>(((IFullState)(object)candidate as IFullState).GetTertiaryState(), tertiaryState, 780, 'ͻ') && EqualitySettings.AreEqual<object, object>(((IFullState)(object)candidate as IFullState).GetBackupState(), backupState, 101, '\u0012') && ((IFullState)(object)candidate as IFullState).GetCachedState().Equals((object)settings.QuinaryFilter) && ((IFullState)(object)candidate as IFullState).GetSharedState().Equals((object)sharedState));
				}
				return result;
			}

		}

	}
	
	/// <summary>
	/// Holds the DSA prime, subprime and generator in plain fields and the public value in a
	/// Holder. The matching getters return each value as it was passed in.
	/// </summary>
	internal sealed class DsaPublicKeySpec : KeySpec
	{
		private BigIntegerWrapper prime;

		private BigIntegerWrapper subprime;

		private BigIntegerWrapper generator;

		private AesKeyDerivation.Holder valueHolder;

		public DsaPublicKeySpec(BigIntegerWrapper primeValue, BigIntegerWrapper subprimeValue, BigIntegerWrapper generatorValue, BigIntegerWrapper publicValue) {
			valueHolder = new AesKeyDerivation.Holder();
			prime = null;
			subprime = null;
			generator = null;
			object emptyValue = null;
			valueHolder.Value = emptyValue as BigIntegerWrapper;
			prime = primeValue;
			subprime = subprimeValue;
			generator = generatorValue;
			object keyValue = (object)publicValue;
			valueHolder.Value = (BigIntegerWrapper)keyValue;
		}

		public BigIntegerWrapper GetPrime() {
			object value = prime;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetSubprime() {
			object value = subprime;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetGenerator() {
			object value = generator;
			return (BigIntegerWrapper)value;
		}

		public BigIntegerWrapper GetValue() {
			object value = valueHolder.Value;
			return value as BigIntegerWrapper;
		}


		/// <summary>
		/// Casts version to System.Version and returns its Major. Any other class type for T0
		/// throws InvalidCastException.
		/// </summary>
		internal static int j<T0>(T0 version, int key1, int key2) where T0 : class {
			return ((System.Version) (object) version).Major;
		}
	}
	
	internal sealed class DsaPrivateKeySpec : KeySpec
	{
		/// <summary>
		/// Returns FileBuildPart, the third part of the file's version number.
		/// </summary>
		internal static int D(System.Diagnostics.FileVersionInfo info, int key1, int key2) {
			return info.FileBuildPart;
		}

		private BigIntegerWrapper prime;

		private BigIntegerWrapper subprime;

		private BigIntegerWrapper generator;

		private AesKeyDerivation.Holder privateValueHolder;

		/// <summary>
		/// The private value comes first here, while DsaPublicKeySpec takes its public value last.
		/// All four arguments share one type, so a swapped order still compiles, and callers must
		/// keep each order.
		/// </summary>
		public DsaPrivateKeySpec(BigIntegerWrapper privateValue, BigIntegerWrapper primeValue, BigIntegerWrapper subprimeValue, BigIntegerWrapper generatorValue) {
			privateValueHolder = new AesKeyDerivation.Holder();
			object emptyValue = null;
			privateValueHolder.Value = emptyValue as BigIntegerWrapper;
			prime = null;
			subprime = null;
			generator = null;
			object keyValue = (object)privateValue;
			privateValueHolder.Value = keyValue as BigIntegerWrapper;
			prime = primeValue;
			subprime = subprimeValue;
			generator = generatorValue;
		}

		public BigIntegerWrapper GetPrivateValue() {
			object value = privateValueHolder.Value;
			return (BigIntegerWrapper)value;
		}

		public BigIntegerWrapper GetPrime() {
			object value = prime;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetSubprime() {
			object value = subprime;
			return value as BigIntegerWrapper;
		}

		public BigIntegerWrapper GetGenerator() {
			object value = generator;
			return (BigIntegerWrapper)value;
		}

	}
	
}
