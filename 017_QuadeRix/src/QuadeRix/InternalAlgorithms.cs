/*
 * Provides ElGamal public-key encryption with key generation, a set of HMAC classes that share one
 * padding scheme, and an IDEA block cipher with its key schedule and modular arithmetic.
 * ElGamalCrypto stores the prime, generator and public value in a ConnectionFacade7.ConfigHolder
 * and the private exponent in the inherited PrivateKey field; export or generation fills them, and
 * encryption and decryption read them. HmacBase derives two padded key blocks from the key. It
 * feeds the inner block and the buffered message to one hash object, then the outer block and the
 * inner digest to a second. IdeaCipher expands a 128-bit key into 52 16-bit subkeys, inverts them
 * for decryption when needed, and applies them to 8-byte blocks in place.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix {

	/// <summary>
	/// Base type for the ElGamal implementation. Ciphertext is a pair of byte arrays rather than a
	/// single block, so Encrypt and Decrypt take and return jagged arrays.
	/// </summary>
	internal abstract class ElGamalAlgorithm : AsymmetricAlgorithm {

		/// <summary>
		/// Private exponent x. It is null when only a public key is loaded, and DecryptBlock
		/// refuses to run in that case.
		/// </summary>
		internal BigNumber PrivateKey = null;

		protected ElGamalAlgorithm() {
		}

		public static AsymmetricAlgorithm Create() {
			return CreateNamed("ElGamal");
		}

		/// <summary>
		/// Only the exact, case-sensitive name "ElGamal" is accepted; any other name throws.
		/// </summary>
		public static AsymmetricAlgorithm CreateNamed(string name) {
			if (name == "ElGamal") {
				return new ElGamalCrypto();
			} else {
				throw new CryptographicException("ElGamal implementation " + name + " is not supported.");
			}

		}

		public override void FromXmlString(string s) {
		}

		public override string ToXmlString(bool b) {
			string tx = "";
			return tx;
		}

		public abstract byte[] Decrypt(byte[][] data);

		public abstract byte[][] Encrypt(byte[] data);

		public abstract ElGamalParameters ExportParameters(bool includePrivateParameters);

		public abstract void ImportParameters(ElGamalParameters parameters);

	}

	internal sealed class ElGamalCrypto : ElGamalAlgorithm {

		private bool validateKeySize;
		/// <summary>
		/// Holds the public key material under these member names: InsertCommand is the prime p,
		/// UpdateCommand the generator g and DeleteCommand the public value y. ExportParameters and
		/// ImportParameters use exactly this mapping.
		/// </summary>
		private ConnectionFacade7.ConfigHolder keyParameters = new ConnectionFacade7.ConfigHolder();

		public ElGamalCrypto()
		 : this(false) {
		}

		/// <summary>
		/// The flag makes ImportParameters check the prime's bit length against the legal sizes:
		/// 512 to 4096 bits in 64-bit steps. The default key size is 1024.
		/// </summary>
		public ElGamalCrypto(bool b)
		 : base() {
			validateKeySize = false;
			validateKeySize = b;
			KeySizes ks0 = new KeySizes(512, 4096, 64);
			LegalKeySizesValue = new KeySizes[] { ks0 };
			KeySizeValue = 1024;
		}

		public override byte[] Decrypt(byte[][] data) {
			return DecryptBlock(data);
		}

		public override byte[][] Encrypt(byte[] data) {
			return EncryptBlock(data);
		}

		/// <summary>
		/// If no generator is set yet, a full key pair is generated first, using an exponent of
		/// KeySizeValue - 1 bits. Reading the parameters therefore never returns empty public
		/// values.
		/// </summary>
		public override ElGamalParameters ExportParameters(bool includePrivateParameters) {
			if (keyParameters.UpdateCommand == null) {
				GenerateKeyPair(true);
			}
			ElGamalParameters rg0 = new ElGamalParameters();
			rg0.Prime = CryptoHelper.ToUnsignedBytes(keyParameters.InsertCommand);
			rg0.Generator = CryptoHelper.ToUnsignedBytes(keyParameters.UpdateCommand);
			rg0.PublicKey = CryptoHelper.ToUnsignedBytes(keyParameters.DeleteCommand);
			if (includePrivateParameters == true) {
				rg0.PrivateKey = CryptoHelper.ToUnsignedBytes(PrivateKey);
			}
			return rg0;
		}

		/// <summary>
		/// With c false and no key yet, this generates a pair with the smaller exponent from
		/// GetExponentBits. With c true it skips that step, and ExportParameters then generates
		/// with the full-size exponent instead.
		/// </summary>
		public ElGamalParameters ExportParametersWithGeneration(bool b, bool c) {
			if (!((keyParameters.UpdateCommand != null) || (c))) {
				GenerateKeyPair(false);
			}
			ElGamalParameters rg0 = ExportParameters(b);
			return rg0;
		}

		public override void ImportParameters(ElGamalParameters parameters) {
			BigNumber rg1;
			// Rejects a missing prime, a prime whose IntValue is 0, a missing generator or a
			// missing public value, all with the same exception.
			if ((!(parameters.Prime == null) && new BigNumber(1, parameters.Prime).IntValue() != 0) && !(parameters.Generator == null) && !(parameters.PublicKey == null)) {
				rg1 = new BigNumber(1, parameters.Prime);
			} else {
				throw new CryptographicException("Specified ElGamal parameters are invalid.");
			}
			// The size check runs only when the object was built with validation on. Either way,
			// KeySizeValue is then taken from the imported prime.
			if (!((validateKeySize == false) || (CryptoHelper.IsValidKeySize(LegalKeySizesValue, rg1.BitLength())))) {
				CryptoHelper.ThrowInvalidKeySize(LegalKeySizesValue);
			}
			KeySizeValue = rg1.BitLength();
			keyParameters.InsertCommand = new BigNumber(1, parameters.Prime);
			keyParameters.UpdateCommand = new BigNumber(1, parameters.Generator);
			if (!(parameters.PublicKey == null)) {
				keyParameters.DeleteCommand = new BigNumber(1, parameters.PublicKey);
			}
			// Importing without a private key clears any earlier one, so the object becomes
			// encrypt-only.
			if (!(parameters.PrivateKey == null)) {
				PrivateKey = new BigNumber(1, parameters.PrivateKey);
			} else {
				PrivateKey = null;
			}
		}

		public override string KeyExchangeAlgorithm {
			get {
				return null;
			}
		}

		public override string SignatureAlgorithm {
			get {
				return "http://www.w3.org/2000/09/xmldsig#elgamal";
			}
		}

		/// <summary>
		/// Dispose(bool) is empty, so the finalizer releases nothing.
		/// </summary>
		~ElGamalCrypto() {
			Dispose(false);
		}

		protected override void Dispose(bool b)
		{
		}

		/// <summary>
		/// Takes the pair (a, b) = (g^k, m·y^k mod p). Raising a to p-1-x gives a^-x mod p for
		/// prime p, and multiplying by b leaves m. The result is then stripped of the padding that
		/// EncryptBlock adds.
		/// </summary>
		private byte[] DecryptBlock(byte[][] b) {
			if (b == null) {
				throw new ArgumentNullException("rgb");
			}
			if (b.Length != 2) {
				throw new CryptographicException("Invlid ElGamal data.");
			}
			if (keyParameters.UpdateCommand == null) {
				throw new CryptographicException("ElGamal parameters not set.");
			}
			if (PrivateKey == null) {
				throw new CryptographicException("Cannot decrypt without a private key.");
			}
			// Byte length of the prime, rounded up: a 1024-bit p gives (1024 + 7) / 8 = 128.
			int v = (keyParameters.InsertCommand.BitLength() + 7) / 8;
			BigNumber rg1 = new BigNumber(1, b[0]);
			BigNumber rg2 = new BigNumber(1, b[1]);
			BigNumber rg3 = (rg1.ModPow(keyParameters.InsertCommand.Subtract(BigNumber.One).Subtract(PrivateKey), keyParameters.InsertCommand) as BigNumber).Multiply(rg2).Mod(keyParameters.InsertCommand) as BigNumber;
			byte[] rg4 = rg3.ToByteArray();
			if (rg4.Length > v) {
				throw new CryptographicException("Invalid cipher text length.");
			}
			// The first byte of the recovered block must be at most 2. Any other value means the
			// key does not match or the data is damaged.
			if (rg4[0] > 2) {
				throw new CryptographicException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
			}
			int i;
			// Scans from index 1 over the nonzero random padding and stops at the first zero byte,
			// the separator before the message.
			for (i = 1; (i < rg4.Length) && (rg4[i] != 0); i++) {
			}
			// The separator must sit at index 9 or later, so at least 8 padding bytes must come
			// before it. This mirrors the v - 11 length limit in EncryptBlock.
			if (i < 9) {
				throw new CryptographicException("Inadequate amount of padding in encrypted message.");
			}
			if (i == rg4.Length) {
				throw new CryptographicException("No delimiter between padding and encrypted data found.");
			}
			// The message is everything after the separator. A separator in the last byte yields
			// an empty array.
			byte[] rg5 = new byte[rg4.Length - i - 1];
			ArrayCopier.o<Array, Array>(rg4, i + 1, rg5, 0, rg5.Length, 688, '\u02D5');
			byte[] rg6 = rg5;
			return rg6;
		}

		/// <summary>
		/// Builds a v-byte block: a 0 byte, a 2 byte, nonzero random padding, a 0 separator, then
		/// the message. It then encrypts that block as an ElGamal pair. Example for v = 128 and a
		/// 20-byte message: padding at indexes 2 to 106, separator at 107, message at 108 to 127.
		/// </summary>
		public byte[][] EncryptBlock(byte[] b) {
			if (b == null) {
				throw new ArgumentNullException("rgb");
			}
			if (keyParameters.UpdateCommand == null) {
				throw new CryptographicException("ElGamal parameters not set.");
			}
			int v = (keyParameters.InsertCommand.BitLength() + 7) / 8;
			// Eleven bytes are reserved: two header bytes, one separator and at least eight
			// padding bytes. A 1024-bit key therefore carries at most 117 message bytes.
			if (b.Length > (v - 11)) {
				throw new CryptographicException("Message too long.");
			}
			byte[] rg3 = new byte[v];
			rg3[1] = 2;
			CryptoHelper.FillRandomRange(rg3, 2, ((v - b.Length) - 3));
			// Random zero bytes in the padding become 1, so the only zero after the header is the
			// separator. The separator's index, v - len - 1, is left untouched.
			for (int i = 2; i < ((v - b.Length) - 1); i++) {
				if (rg3[i] == 0) {
					rg3[i] = (byte)1;
				}
			}
			ArrayCopier.o<Array, Array>(b, 0, rg3, (v - b.Length), b.Length, 920, '\u03FD');
			BigNumber rg4 = new BigNumber(1, rg3);
			// Draws the ephemeral exponent k. If it is larger than p - 1, it is drawn once more,
			// and the second value is used without a further check.
			BigNumber rg5 = new BigNumber(1, CryptoHelper.GenerateRandomBytes((KeySizeValue - 1)));
			if (rg5.CompareTo(keyParameters.InsertCommand.Subtract(BigNumber.One)) > 0) {
				rg5 = new BigNumber(1, CryptoHelper.GenerateRandomBytes((KeySizeValue - 1)));
			}
			byte[][] rg0 = new byte[2][];
			// The first element is g^k mod p and the second is m·y^k mod p. Both are needed to
			// decrypt.
			rg0[0] = keyParameters.UpdateCommand.ModPow(rg5, keyParameters.InsertCommand).ToByteArray();
			BigNumber rg6 = keyParameters.DeleteCommand.ModPow(rg5, keyParameters.InsertCommand) as BigNumber;
			rg0[1] = (rg4.Multiply(rg6)).Mod(keyParameters.InsertCommand).ToByteArray();
			byte[][] rg7 = rg0;
			return rg7;
		}

		/// <summary>
		/// After clearing, the next ExportParameters call generates a fresh key pair.
		/// </summary>
		public void ClearKey() {
			keyParameters.InsertCommand = null;
			keyParameters.UpdateCommand = null;
			keyParameters.DeleteCommand = null;
			PrivateKey = null;
		}

		/// <summary>
		/// With b true the auxiliary value rg1 is built from KeySizeValue - 1 bits; otherwise its
		/// size comes from the GetExponentBits table. p and rg1 are both created with the
		/// constructor that takes a bit count, 100 and the random source.
		/// </summary>
		private void GenerateKeyPair(bool b) {
			Random r = new SecureRandom();
			int i = (KeySizeValue - 1);
			if (b != true) {
				i = GetExponentBits(KeySizeValue);
			}
			BigNumber rg1 = new BigNumber(i, 100, r);
			keyParameters.InsertCommand = new BigNumber(KeySizeValue, 100, r);
			BigNumber rg2;
			BigNumber rg3;
			// Retries the generator until neither g raised to a small random exponent nor g raised
			// to rg1 has an IntValue of 1.
			do {
				keyParameters.UpdateCommand = new BigNumber((KeySizeValue / 2), r);
				rg2 = keyParameters.UpdateCommand.ModPow(new BigNumber(2, r), keyParameters.InsertCommand) as BigNumber;
				rg3 = keyParameters.UpdateCommand.ModPow(rg1, keyParameters.InsertCommand) as BigNumber;
			} while (rg2.IntValue() == 1 || rg3.IntValue() == 1);
			// Redraws the private exponent until it is below p - 1.
			do {
				PrivateKey = new BigNumber(KeySizeValue, r);
			} while (PrivateKey.CompareTo(keyParameters.InsertCommand.Subtract(BigNumber.One)) >= 0);
			// Public value y = g^x mod p, derived only after x is fixed.
			keyParameters.DeleteCommand = keyParameters.UpdateCommand.ModPow(PrivateKey, keyParameters.InsertCommand) as BigNumber;
		}

		/// <summary>
		/// Maps a key size to an exponent bit count using a step table. For example 1024 gives 165
		/// and 2048 gives 225. Sizes above 5120 use xx / 8 + 200, so 6144 gives 968.
		/// </summary>
		private int GetExponentBits(int xx) {
			int i;
			if (xx <= 512) {
				return 119;
			} else {
				if (xx <= 768) {
					return 145;
				} else {
					if (xx <= 1024) {
						return 165;
					} else {
						if (xx <= 1280) {
							return 183;
						} else {
							if (xx <= 1536) {
								return 198;
							} else {
								if (xx <= 1792) {
									return 212;
								} else {
									if (xx <= 2048) {
										return 225;
									} else {
										if (xx <= 2304) {
											return 237;
										} else {
											if (xx <= 2560) {
												return 249;
											} else {
												if (xx <= 2816) {
													return 249;
												} else {
													if (xx <= 3072) {
														return 259;
													} else {
														if (xx <= 3328) {
															return 269;
														} else {
															if (xx <= 3584) {
																return 279;
															} else {
																if (xx <= 3840) {
																	return 288;
																} else {
																	if (xx <= 4096) {
																		return 296;
																	} else {
																		if (xx <= 4352) {
																			return 305;
																		} else {
																			if (xx <= 4608) {
																				return 313;
																			} else {
																				if (xx <= 4864) {
																					return 320;
																				} else {
																					if (xx <= 5120) {
																						return 328;
																					} else {
																						if (xx <= 2560) {
																							return 335;
																						}
																						i = ((xx / 8) + 200);
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return i;
		}

		/// <summary>
		/// A Random subclass that draws all its output from the system cryptographic generator
		/// instead of the seeded default algorithm.
		/// </summary>
		private sealed class SecureRandom : Random {

			private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

			protected override double Sample() {
				byte[] bytes = new byte[8];
				generator.GetBytes(bytes);
				// Keeps the top 53 bits of a random 64-bit value and divides by 2^53. The result
				// is a double in [0, 1) with full mantissa precision.
				return (BitConverter.ToUInt64(bytes, 0) >> 11) / 9007199254740992.0;
			}

			public override int Next() {
				return (int)(Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue) {
				// Scales in long arithmetic, so a span wider than int.MaxValue cannot overflow.
				// The result lies in [minValue, maxValue).
				return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
			}

			public override void NextBytes(byte[] buffer) {
				generator.GetBytes(buffer);
			}

		}

	}

	/// <summary>
	/// Carries ElGamal key material as unsigned byte arrays. Each array is read back with a
	/// positive sign by ImportParameters.
	/// </summary>
	internal sealed class ElGamalParameters {

		public byte[] Prime = null;
		public byte[] Generator = null;
		public byte[] PublicKey = null;
		public byte[] PrivateKey = null;

		public ElGamalParameters() {
		}

		/// <summary>
		/// Calls CertLib.FindCert only when key1 XOR key2 equals 122, for example key1 = 0 and key2
		/// = 122. In every other case the input handle is returned unchanged.
		/// </summary>
		internal static IntPtr FindCertificateHandle<T0>(IntPtr handle, T0 name, byte[] data, short key1, short key2) where T0 : class {
			if (((key2 ^ key1) - 122) == 0) {
				return CertLib.FindCert(handle, (string)(object)name, data);
			}
			return handle;
		}

	}

	/// <summary>
	/// A plain holder of hash working fields with default values. It has no behavior of its own.
	/// </summary>
	internal sealed class HashState {

		public byte[] FirstBytes = null;
		public byte[] SecondBytes = null;
		public byte[] ThirdBytes = null;
		public byte[] FourthBytes = null;
		public uint BlockOffset = 0;
		public int RoundIndex = 0;
		public bool IsFinal = true;
		public ulong TotalLength = 0;
		public ulong BitCount = 0;
		public ulong[] StateWords = null;
		public ulong[] BufferWords = null;
		public byte[] Buffer = null;
		public uint[] WordBuffer = null;
		public int BufferLength = 0;

		public HashState() {
		}

	}

	internal abstract class HmacBase : KeyedHashAlgorithm {

		/// <summary>
		/// HMAC pad constants 0x36 and 0x5C, XORed into the key block for the inner and outer hash.
		/// </summary>
		private const int InnerPadByte = 54;
		private const int OuterPadByte = 92;

		/// <summary>
		/// Set when the inner hash has absorbed the inner pad. While it is set the key cannot
		/// change, and only Initialize clears it.
		/// </summary>
		private bool hashing;
		private string hashName;

		private int blockSize = 64;
		private byte[] innerKeyPad;
		private byte[] buffer;

		private int bufferLength;
		private TextValue2.HashState state;

		public static HashAlgorithm CreateDefault() {
			return CreateByName("HMACSHA1");
		}

		/// <summary>
		/// Names are compared ignoring case. An unknown name throws rather than returning null.
		/// </summary>
		public static HashAlgorithm CreateByName(string c) {
			if (EncodingHelper.EqualsIgnoreCaseText(c, "HMACSHA1")) {
				return new HmacSha1();
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "HMACMD5")) {
				return new HmacMd5();
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "HMACSHA224")) {
				return new HmacSha224();
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "HMACSHA256")) {
				return new HmacSha256();
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "HMACSHA384")) {
				return new HmacSha384();
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "HMACSHA512")) {
				return new HmacSha512();
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "HMACRIPEMD160")) {
				return new HmacRipemd160();
			} else {
				throw new CryptographicException("Keyed hash algorithm " + c + " is not supported.");
			}
		}

		protected HmacBase(string c)
		 : this(c, null) {
		}

		/// <summary>
		/// The order of these steps matters. state must exist before ConfigureBlockSize writes
		/// state.Digest, and SetHashName must create the inner hash before SetKey, because SetKey
		/// uses that hash to shorten long keys.
		/// </summary>
		protected HmacBase(string c, byte[] d)
		 : base() {
			state = new TextValue2.HashState();
			hashing = false;
			state.InnerAlgorithm = null;
			state.OuterAlgorithm = null;
			buffer = null;
			bufferLength = 0;
			ConfigureBlockSize(c);
			SetHashName(c);
			SetKey(d);
		}

		/// <summary>
		/// Block size is 128 bytes for SHA384 and SHA512 and 64 bytes for the other names. The
		/// inner pad and state.Digest, which holds the outer pad, are both resized to match.
		/// </summary>
		public void ConfigureBlockSize(string c) {
			if (EncodingHelper.EqualsIgnoreCaseText(c, "SHA1")) {
				blockSize = 64;
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "SHA224")) {
				blockSize = 64;
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "SHA256")) {
				blockSize = 64;
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "SHA384")) {
				blockSize = 128;
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "SHA512")) {
				blockSize = 128;
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "MD5")) {
				blockSize = 64;
			} else if (EncodingHelper.EqualsIgnoreCaseText(c, "RIPEMD160")) {
				blockSize = 64;
			} else {
				throw new CryptographicException("Keyed hash algorithm " + c + " is not supported.");
			}
			innerKeyPad = new byte[blockSize];
			state.Digest = new byte[blockSize];
		}

		public string GetHashName() {
			return hashName;
		}

		/// <summary>
		/// Replaces both hash objects and resets the hashing flag. HashValue is resized to the
		/// outer hash's output length, for example 32 bytes for SHA256.
		/// </summary>
		public void SetHashName(string c) {
			hashName = c;
			state.InnerAlgorithm = CreateHashAlgorithm(hashName);
			state.OuterAlgorithm = CreateHashAlgorithm(hashName);
			hashing = false;
			HashSizeValue = CryptoHelper.GetHashSize(state.OuterAlgorithm);
			HashValue = new byte[HashSizeValue / 8];
		}

		protected virtual HashAlgorithm CreateHashAlgorithm(string c) {
			return CryptoHelper.CreateHashTransform(c);
		}

		public override byte[] Key {
			get {
				return base.Key;
			}
			set {
				SetKey(value);
			}
		}

		/// <summary>
		/// A null key becomes empty. A key longer than the block size is replaced by its hash, and
		/// a shorter one is copied. The copy is zero-filled to the block size and XORed with 0x36
		/// for the inner pad and 0x5C for the outer pad in state.Digest.
		/// </summary>
		public void SetKey(byte[] c) {
			if (hashing == true) {
				throw new CryptographicException("Cannot set key once hashing has begun.");
			}
			if (c == null) {
				KeyValue = new byte[0];
			} else if (c.Length > blockSize) {
				KeyValue = HashComputer.C<HashAlgorithm>(state.InnerAlgorithm, c, 698, 751);
			} else {
				KeyValue = (byte[])SinkBase.CloneObject<Array>(c, 56, '5');
			}
			for (int d = 0; d < blockSize; d++) {
				innerKeyPad[d] = (byte)0;
				state.Digest[d] = (byte)0;
			}
			ArrayCopier.o<Array, Array>(KeyValue, 0, innerKeyPad, 0, KeyValue.Length, 697, '\u02DC');
			ArrayCopier.o<Array, Array>(KeyValue, 0, state.Digest, 0, KeyValue.Length, 701, '\u02D8');
			for (int d = 0; d < blockSize; d++) {
				innerKeyPad[d] ^= InnerPadByte;
				state.Digest[d] ^= OuterPadByte;
			}
		}

		public string HashName {
			get {
				return GetHashName();
			}
			set {
				SetHashName(value);
			}
		}

		protected override void Dispose(bool c) {
			base.Dispose(c);
		}

		/// <summary>
		/// Resets buffering and both hash objects, so a new message can start and the key can be
		/// set again.
		/// </summary>
		public override void Initialize() {
			hashing = false;
			bufferLength = 0;
			SshClient2.InitializeHash<HashAlgorithm>(state.InnerAlgorithm, 482, '\u019A');
			state.OuterAlgorithm.Initialize();
		}

		/// <summary>
		/// On the first call this starts the inner hash with the inner pad block and allocates a
		/// one-block buffer. Input is then collected until a full block is ready, and each full
		/// block goes to the inner hash.
		/// </summary>
		protected override void HashCore(byte[] data, int offset, int count) {
			int i;
			if (hashing == false) {
				SshClient2.InitializeHash<HashAlgorithm>(state.InnerAlgorithm, 662, '\u02EE');
				ProviderCommand.TransformChunk<HashAlgorithm>(state.InnerAlgorithm, innerKeyPad, 0, blockSize, innerKeyPad, 0, 728, 672);
				buffer = new byte[blockSize];
				hashing = true;
			}
			for (i = 0; i < count; ) {
				// Copies as much as fits in the buffer or as much input as is left, whichever is
				// smaller. For example, 100 bytes into an empty 64-byte buffer go in as 64 and
				// then 36.
				int j = Math.Min(buffer.Length - bufferLength, count - i);
				ArrayCopier.o<Array, Array>(data, (offset + i), buffer, bufferLength, j, 389, '\u01E0');
				bufferLength += j;
				i += j;
				if (bufferLength == buffer.Length) {
					ProviderCommand.TransformChunk<HashAlgorithm>(state.InnerAlgorithm, buffer, 0, buffer.Length, buffer, 0, 953, 961);
					bufferLength = 0;
				}
			}
		}

		protected override byte[] HashFinal() {
			// An empty message still needs the inner pad hashed, so the same start-up path runs
			// with no data.
			if (hashing == false) {
				HashCore(new byte[0], 0, 0);
			}
			// Finishes the inner hash with any partial block still in the buffer. Then the outer
			// hash is computed over the outer pad block followed by the inner digest.
			MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(state.InnerAlgorithm, buffer, 0, bufferLength, 25, 90);
			bufferLength = 0;
			Array ra = CryptoHelper.GetHashValue(state.InnerAlgorithm);
			SshClient2.InitializeHash<HashAlgorithm>(state.OuterAlgorithm, 90, '"');
			ProviderCommand.TransformChunk<HashAlgorithm>(state.OuterAlgorithm, state.Digest, 0, blockSize, state.Digest, 0, 172, 212);
			MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(state.OuterAlgorithm, (byte[])ra, 0, ((byte[])ra).Length, 755, 688);
			// Only HashSizeValue / 8 bytes are copied, matching the size of HashValue set in
			// SetHashName.
			Array.Copy(CryptoHelper.GetHashValue(state.OuterAlgorithm), 0, HashValue, 0, HashSizeValue / 8);
			Array ra2 = HashValue;
			return (byte[])ra2;
		}

	}

	internal sealed class HmacMd5 : HmacBase {

		public HmacMd5()
		 : this(null) {
		}

		public HmacMd5(byte[] b)
		 : base("MD5",b) {
		}

        /// <summary>
        /// MD5 obtains its hash object through CryptoHelper.CreateHashAlgorithm instead of the
        /// CreateHashTransform path the base class uses.
        /// </summary>
        protected override System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(string algorithmName)
		{
			System.IDisposable hashAlgorithm=CryptoHelper.CreateHashAlgorithm(algorithmName);
			return (System.Security.Cryptography.HashAlgorithm)hashAlgorithm;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct RequestState {

			internal System.Web.HttpWorkerRequest t;
			internal byte[] o;
			internal int K;
		}

	}

	internal sealed class HmacRipemd160 : HmacBase {

		public HmacRipemd160()
		 : this(null) {
		}

		public HmacRipemd160(byte[] b)
		 : base("RIPEMD160",b) {
		}

	}

	internal sealed class HmacSha1 : HmacBase {

		public HmacSha1()
		 : this(null) {
		}

		public HmacSha1(byte[] b)
		 : base("SHA1",b) {
		}

	}

	internal sealed class HmacSha224 : HmacBase {

		public HmacSha224()
		 : this(null) {
		}

		public HmacSha224(byte[] b)
		 : base("SHA224",b) {
		}

		internal sealed class HmacSha224Holder {

			internal ISchemaValidationSink Algorithm;

			internal HmacSha224Holder() {
			}

		}

	}

	internal sealed class HmacSha256 : HmacBase {

		public HmacSha256()
		 : this(null) {
		}

		public HmacSha256(byte[] b)
		 : base("SHA256",b) {
		}

		/// <summary>
		/// Selects text by (j XOR i) - 1. A value of 0 gives a line break, for example i = 0 and j
		/// = 1, and 1 gives the formatted last system error. Anything else gives null.
		/// </summary>
		internal static string GetErrorText(int i, short j) {
			string tx = default(string);
			switch ((j ^ i) - 1) {
				case 0:
					tx = Environment.NewLine;
					break;
				case 1:
					tx = NSSystem.FormatLastError();
					break;
				default:
					tx = null;
					break;
			}
			return tx;
		}

	}

	internal sealed class HmacSha384 : HmacBase {

		public HmacSha384()
		 : this(null) {
		}

		public HmacSha384(byte[] b)
		 : base("SHA384",b) {
		}

	}

	internal sealed class HmacSha512 : HmacBase {

		public HmacSha512()
		 : this(null) {
		}

		public HmacSha512(byte[] b)
		 : base("SHA512",b) {
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct Sha512State {

			internal FormatParser Primary;
			internal XPathNode Secondary;
		}

	}

	/// <summary>
	/// Fixes IDEA's single legal key size of 128 bits and block size of 64 bits. The defaults are
	/// CBC mode without padding, so callers must supply whole 8-byte blocks.
	/// </summary>
	internal class IdeaCipherBase : CipherBase {

		public IdeaCipherBase()
		 : base() {
			KeySizes ks0 = new KeySizes(128, 128, 0);
			LegalKeySizesValue = new KeySizes[] { ks0 };
			KeySizes ks1 = new KeySizes(64, 64, 0);
			LegalBlockSizesValue = new KeySizes[] { ks1 };
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] a, byte[] c) {
			return new IdeaDecryptTransform(a,c,ModeValue,PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] a, byte[] c) {
			return new XmppItemStore(a,c,ModeValue,PaddingValue);
		}

		/// <summary>
		/// Key and IV lengths come from the bit sizes: 128 / 8 = 16 key bytes and 64 / 8 = 8 IV
		/// bytes.
		/// </summary>
		public override void GenerateKey() {
			WriteKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV() {
			WriteIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
		}

		public override void WriteKey(byte[] a) {
			base.WriteKey(a);
		}

	}

	internal sealed class IdeaCipher : IdeaCipherBase {

		/// <summary>
		/// Reads two bytes as a big-endian 16-bit word; WriteUInt16 writes one back in the same
		/// order.
		/// </summary>
		private static ushort ReadUInt16(byte[] a, int f) {
			ushort g = (ushort)(((ushort)((a[f] << 8) & 0xFF00) | (a[f + 1] & 0xFF)));
			return g;
		}

		private static void WriteUInt16(ushort a, byte[] f, int h) {
			f[h] = (byte)(a >> 8);
			f[h + 1] = (byte)(a);
		}

		/// <summary>
		/// The first words come straight from the key, 8 for a 16-byte key. Each later word is
		/// assembled from two earlier words using 9-bit and 7-bit shifts, following the IDEA
		/// schedule of repeated 25-bit key rotations.
		/// </summary>
		internal static void ExpandKey(byte[] a, ushort[] f) {
			for (int i = 0; i < f.Length; i++) {
				if (i < (a.Length / 2)) {
					f[i] = ReadUInt16(a, i * 2);
				} else {
					uint l = ((uint)f[((i + 1) % 8 != 0) ? i - 7 : i - 15] & 0xFFFF);
					uint m = ((uint)f[((i + 2) % 8 < 2) ? i - 14 : i - 6] & 0xFFFF);
					f[i] = (ushort)(((l << 9 | m >> 7)) & 0xFFFF);
				}
			}
		}

		/// <summary>
		/// Builds the decryption schedule from the encryption one. Multiplicative keys become
		/// inverses mod 65537 and additive keys become negatives mod 65536, written in reverse
		/// round order.
		/// </summary>
		internal static void InvertKeySchedule(byte[] a, ushort[] f) {
			ushort[] rg1 = new ushort[52];
			ExpandKey(a, rg1);
			int n = 0;
			f[48] = Inverse(rg1[n++]);
			f[49] = (ushort)(-rg1[n++] & 0xFFFF);
			f[50] = (ushort)(-rg1[n++] & 0xFFFF);
			f[51] = Inverse(rg1[n++]);
			for (int j = 42; j >= 0; j -= 6) {
				f[j + 4] = rg1[n++];
				f[j + 5] = rg1[n++];
				f[j + 0] = Inverse(rg1[n++]);
				// The two additive keys swap places in the middle rounds but not in the outermost
				// group. This matches the swap that ProcessBlock leaves out after its last round.
				if (j > 0) {
					f[j + 2] = (ushort)(-rg1[n++] & 0xFFFF);
					f[j + 1] = (ushort)(-rg1[n++] & 0xFFFF);
				} else {
					f[1] = (ushort)(-rg1[n++] & 0xFFFF);
					f[2] = (ushort)(-rg1[n++] & 0xFFFF);
				}
				f[j + 3] = Inverse(rg1[n++]);
			}
		}

		/// <summary>
		/// Runs 8 rounds using 6 subkeys each, then an output step using 4 more, 52 in all. The
		/// block is overwritten in place.
		/// </summary>
		internal static void ProcessBlock(byte[] a, ushort[] f) {
			ushort h = ReadUInt16(a, 0);
			ushort k = ReadUInt16(a, 2);
			ushort m = ReadUInt16(a, 4);
			ushort q = ReadUInt16(a, 6);
			int r = 0, i;
			for (i = 8; i > 0; i--) {
				{
					h = Multiply(h, f[r++]);
					k = (ushort)(k + f[r++] & 0xFFFF);
					m = (ushort)(m + f[r++] & 0xFFFF);
					q = Multiply(q, f[r++]);
					ushort t = (ushort)(h ^ m);
					t = Multiply(t, f[r++]);
					ushort s = (ushort)(t + (k ^ q) & 0xFFFF);
					s = Multiply(s, f[r++]);
					t = (ushort)(s + t & 0xFFFF);
					h ^= s;
					q ^= t;
					t ^= k;
					k = (ushort)(m ^ s);
					m = t;
				}
			}
			h = Multiply(h, f[r++]);
			WriteUInt16(h, a, 0);
			// The two middle words are written in swapped order, undoing the swap made at the end
			// of the final round.
			WriteUInt16((ushort)(m + f[r++] & 0xFFFF), a, 2);
			WriteUInt16((ushort)(k + f[r++] & 0xFFFF), a, 4);
			q = Multiply(q, f[r]);
			WriteUInt16(q, a, 6);
		}

		/// <summary>
		/// Multiplies modulo 65537, with 0 standing for 65536. The product is split into its low
		/// and high 16 bits, and the result is low - high, plus 1 when low &lt;= high. Example: 0 ×
		/// 0 means 65536², the product wraps to 0, low and high are both 0, and the result is 1,
		/// which is (-1)(-1).
		/// </summary>
		private static ushort Multiply(ushort a, ushort f) {
			a = (ushort)(((int)a & 0xFFFF) - 1 & 0xFFFF);
			ushort h = (ushort)(((int)f & 0xFFFF) - 1 & 0xFFFF);
			uint k = (uint)((((int)a & 0xFFFF) * ((int)h & 0xFFFF)
				+ ((int)a & 0xFFFF) + ((int)h & 0xFFFF) + 1)
				& 0xFFFFFFFFL);
			a = (ushort)((int)k & 0xFFFF);
			h = (ushort)((int)(k >> 16) & 0xFFFF);
			int m = ((int)a & 0xFFFF) - ((int)h & 0xFFFF);
			if (((int)a & 0xFFFF) <= ((int)h & 0xFFFF)) {
				m += 1;
			}
			a = (ushort)(m & 0xFFFF);
			ushort q = a;
			return q;
		}

		/// <summary>
		/// Extended Euclid over 65537. Values 0 and 1 are their own inverses and are returned
		/// directly. Example for 2: the coefficient ends at -32768, becomes 32769 after adding
		/// 65537, and 2 × 32769 = 65538 ≡ 1.
		/// </summary>
		private static ushort Inverse(ushort a) {
			int h, k, m, q, r;
			h = 65537;
			k = (int)a & 0xFFFF;
			q = 0;
			r = 1;
			if (k <= 1) {
				return a;
			}
			while (true) {
				m = h % k;
				int s = h / k;
				if (m == 0) {
					// A negative Bezout coefficient is moved into range 0 to 65536 before
					// truncation to 16 bits.
					if (r < 0) {
						r += 65537;
					}
					a = (ushort)(r & 0xFFFF);
					break;
				}
				h = k;
				k = m;
				int t = r;

				r = q - s * r;
				q = t;
			}
			return a;
		}

	}

}
