/*
 * Wraps .NET cryptography objects for the rest of the program: property accessors for
 * SymmetricAlgorithm, AsymmetricAlgorithm, HashAlgorithm, KeySizes and ICryptoTransform, plus
 * factories that ask CryptoProvider.GetActiveProvider() for an algorithm by name and cast the
 * result. Signing, verification and RSA encryption take a key as a boxed RSAParameters or
 * DSAParameters, build a fresh algorithm through those factories, import the key, and then call
 * either the framework CryptoServiceProvider class or the program's RsaOaepProvider or
 * DsaAlgorithm type. Every byte-filling random helper ends in GetRandomBytesInto. TransformStream
 * pumps a stream through a transform, and FindCandidate with GenerateCandidate search a numeric
 * range for a probable prime or a shared factor.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace QuadeRix
{

	/// <summary>
	/// Groups four consecutive integer constants with a nested struct that bundles seven references
	/// of program types.
	/// </summary>
	internal sealed class StatusCodes
	{
		internal const int Pending = 2800;
		internal const int Active = 2801;
		internal const int Completed = 2802;
		internal const int Failed = 2803;

		public StatusCodes()
		{
		}

		/// <summary>
		/// Auto layout lets the runtime reorder these fields, so the struct has no fixed memory
		/// layout and cannot be marshalled to native code as is.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct Slots
		{
			internal FormatParser Primary;
			internal FormatParser Secondary;
			internal FormatParser Tertiary;
			internal FormatParser Quaternary;
			internal ChannelInfo Fifth;
			internal XPathNode Sixth;
			internal ItemCallback Seventh;
		}
	}

	internal sealed class CryptoHelper
	{
		/// <summary>
		/// Casting to uint makes the shift fill with zeros instead of copying the sign bit, so -8
		/// shifted by 28 gives 15, not -1; C# uses only the low 5 bits of aCount.
		/// </summary>
		public static int UnsignedShiftRight(int aValue, int aCount)
		{
			int result = (int)((uint)aValue >> aCount);
			return result;
		}

		/// <summary>
		/// Same zero-fill shift for 64-bit values; here only the low 6 bits of aCount are used.
		/// </summary>
		public static long UnsignedShiftRightLong(long aValue, int aCount)
		{
			long result = (long)((ulong)aValue >> aCount);
			return result;
		}

		public static void SetMode(SymmetricAlgorithm aSymAlgo, CipherMode aMode)
		{
			aSymAlgo.Mode = aMode;
		}

		public static CipherMode GetMode(SymmetricAlgorithm aSymAlgo)
		{
			CipherMode result = aSymAlgo.Mode;
			return result;
		}

		public static void SetPadding(SymmetricAlgorithm aSymAlgo, PaddingMode aMode)
		{
			aSymAlgo.Padding = aMode;
		}

		public static PaddingMode GetPadding(SymmetricAlgorithm aSymAlgo)
		{
			PaddingMode result = aSymAlgo.Padding;
			return result;
		}

		public static void SetKey(SymmetricAlgorithm aSymAlgo, byte[] aKey)
		{
			aSymAlgo.Key = aKey;
		}

		public static byte[] GetKey(SymmetricAlgorithm aSymAlgo)
		{
			// The array is only viewed through ICloneable and cast back, so this returns what the
			// Key property returned, without a Clone call.
			ICloneable clone = aSymAlgo.Key;
			return (byte[])clone;
		}

		public static void SetIV(SymmetricAlgorithm aSymAlgo, byte[] aVector)
		{
			aSymAlgo.IV = aVector;
		}

		public static byte[] GetIV(SymmetricAlgorithm aSymAlgo)
		{
			ICloneable clone = aSymAlgo.IV;
			return (byte[])clone;
		}

		public static void SetFeedbackSize(SymmetricAlgorithm aSymAlgo, int aFeedbackSize)
		{
			aSymAlgo.FeedbackSize = aFeedbackSize;
		}

		public static void SetKeySize(SymmetricAlgorithm aSymAlgo, int aKeySize)
		{
			aSymAlgo.KeySize = aKeySize;
		}

		public static int GetBlockSize(SymmetricAlgorithm aSymAlgo)
		{
			int result = aSymAlgo.BlockSize;
			return result;
		}

		public static int GetFeedbackSize(SymmetricAlgorithm aSymAlgo)
		{
			int result = aSymAlgo.FeedbackSize;
			return result;
		}

		public static int GetKeySize(SymmetricAlgorithm aSymAlgo)
		{
			int result = aSymAlgo.KeySize;
			return result;
		}

		public static void SetAsymmetricKeySize(AsymmetricAlgorithm aAsymAlgo, int aKeySize)
		{
			aAsymAlgo.KeySize = aKeySize;
		}

		public static int GetAsymmetricKeySize(AsymmetricAlgorithm aAsymAlgo)
		{
			int result = aAsymAlgo.KeySize;
			return result;
		}

		public static int GetOutputBlockSize(ICryptoTransform aTransform)
		{
			int result = aTransform.OutputBlockSize;
			return result;
		}

		public static int GetInputBlockSize(ICryptoTransform aTransform)
		{
			int result = aTransform.InputBlockSize;
			return result;
		}

		public static int GetHashSize(HashAlgorithm aHashing)
		{
			int result = aHashing.HashSize;
			return result;
		}

		public static byte[] GetHashValue(HashAlgorithm aHashing)
		{
			// Array.Clone gives the caller its own array, so changing the result leaves the
			// algorithm's Hash untouched.
			byte[] result = (byte[])aHashing.Hash.Clone();
			return result;
		}

		public static void SetHashKey(KeyedHashAlgorithm aHmac, byte[] aKey)
		{
			aHmac.Key = aKey;
		}

		public static byte[] GetHashKey(KeyedHashAlgorithm aHmac)
		{
			// Returns a cloned array, unlike GetKey, which returns the property value directly.
			byte[] result = (byte[])aHmac.Key.Clone();
			return result;
		}

		public static bool AreEqualIgnoreCase(string aFirstOid, string aSecondOid)
		{
			// Ordinal comparison ignores culture rules; string.Compare treats two nulls as equal
			// and null as less than any string.
			bool result = string.Compare(aFirstOid, aSecondOid, StringComparison.OrdinalIgnoreCase) == 0;
			return result;
		}

		public static Type GetAesProviderType()
		{
			// Type.GetType without throwOnError returns null when the assembly or type cannot be
			// loaded, so callers must handle a null result.
			Type result = Type.GetType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
			return result;
		}

		public static SymmetricAlgorithm CreateSymmetricAlgorithm(string aOid)
		{
			// The name is matched against cipherPattern; only when IsFinished() returns true is
			// capture group 1 passed to the provider, otherwise the method throws.
			MatchEnumerator m = CryptoHelper.cipherPattern.b(aOid) as MatchEnumerator;
			bool success = m.IsFinished();
			if (success)
			{
				// The 'as' cast gives null rather than an exception if the provider returns
				// something that is not a SymmetricAlgorithm.
				SymmetricAlgorithm result = CryptoProvider.GetActiveProvider().CreateSymmetricAlgorithm(m.GetGroupValue(1)) as SymmetricAlgorithm;
				return result;
			}
			throw new CryptographicException("Symmetric algorithm \"" + aOid + "\" is not supported.");
		}

		public static RandomNumberGenerator CreateRandomNumberGenerator(string aOid)
		{
			RandomNumberGenerator result = CryptoProvider.GetActiveProvider().CreateRandomGenerator(aOid) as RandomNumberGenerator;
			return result;
		}

		public static RandomNumberGenerator TryCreateRandomNumberGenerator(string aOid)
		{
			RandomNumberGenerator result = null;
			try
			{
				// Only CryptographicException is swallowed; in that case the result stays null,
				// and other exceptions still propagate.
				result = (CryptoProvider.GetActiveProvider().CreateRandomGenerator(aOid) as RandomNumberGenerator);
			}
			catch (CryptographicException)
			{
			}
			return result;
		}

		public static HashAlgorithm CreateHashTransform(string aOid)
		{
			// Uses the provider's CreateHashAlgorithm, while CreateHashAlgorithm below calls
			// CreateTlsHashAlgorithm; the two method names do not match the provider calls they
			// make.
			HashAlgorithm result = CryptoProvider.GetActiveProvider().CreateHashAlgorithm(aOid) as HashAlgorithm;
			return result;
		}

		public static HashAlgorithm CreateHashAlgorithm(string aOid)
		{
			HashAlgorithm result = CryptoProvider.GetActiveProvider().CreateTlsHashAlgorithm(aOid) as HashAlgorithm;
			return result;
		}

		public static byte[] ComputeHashRange(string aHashingAlgoOid, byte[] aData, int aOffset, int aCount)
		{
			// A new hash object is created for every call, so no hashing state carries over
			// between calls.
			return CryptoHelper.CreateHashTransform(aHashingAlgoOid).ComputeHash(aData, aOffset, aCount) as byte[];
		}

		public static byte[] ComputeHash(string aHashingAlgoOid, byte[] aData)
		{
			byte[] result = CryptoHelper.ComputeHashRange(aHashingAlgoOid, aData, 0, aData.Length);
			return result;
		}

		public static KeyedHashAlgorithm CreateKeyedHashAlgorithm(string aOid)
		{
			HashAlgorithm hashAlgorithm = CryptoProvider.GetActiveProvider().CreateKeyedHashAlgorithm(aOid) as HashAlgorithm;
			// Returns null when the provider's object is a HashAlgorithm but not a
			// KeyedHashAlgorithm.
			return hashAlgorithm as KeyedHashAlgorithm;
		}

		public static AsymmetricAlgorithm CreateAsymmetricAlgorithm(string aOid)
		{
			AsymmetricAlgorithm result = (AsymmetricAlgorithm)CryptoProvider.GetActiveProvider().CreateAsymmetricAlgorithm(aOid);
			return result;
		}

		public static byte[] GenerateRandomBytes(int aCount)
		{
			byte[] result = null;
			byte[] randBytes = new byte[aCount];
			// Fills the whole new array through the default "RNG" generator; a count of zero
			// yields an empty array.
			CryptoHelper.FillRandomRange(randBytes, 0, aCount);
			result = randBytes;
			return result;
		}

		public static byte[] GetRandomBytes(RandomNumberGenerator aRng, int aCount)
		{
			byte[] result = null;
			byte[] randBytes = new byte[aCount];
			CryptoHelper.GetRandomBytesInto(aRng, randBytes, 0, aCount);
			result = (byte[])randBytes;
			return result;
		}

		public static void FillRandomBytes(byte[] aBuffer)
		{
			CryptoHelper.FillRandomRange(aBuffer, 0, aBuffer.Length);
		}

		public static void FillRandomBytesWith(RandomNumberGenerator aRng, byte[] aBuffer)
		{
			CryptoHelper.GetRandomBytesInto(aRng, aBuffer, 0, aBuffer.Length);
		}

		public static void FillRandomRange(byte[] aBuffer, int aOffset, int aCount)
		{
			// Asks for the generator named "RNG" through the Try variant, so provider failures
			// that throw CryptographicException surface as a null generator argument.
			CryptoHelper.GetRandomBytesInto(CryptoHelper.TryCreateRandomNumberGenerator("RNG"), aBuffer, aOffset, aCount);
		}

		public static void GetRandomBytesInto(RandomNumberGenerator aRng, byte[] aBuffer, int aOffset, int aCount)
		{
			// Clamps the count to the space left after aOffset: a 10-byte buffer with offset 6 and
			// count 8 gets only 4 bytes.
			aCount = Math.Min(aCount, aBuffer.Length - aOffset);
			byte[] temp = null;
			// Random bytes go into a separate array first and are then copied, so only the range
			// [aOffset, aOffset + aCount) of aBuffer changes.
			aRng.GetBytes(temp = new byte[aCount]);
			Array.Copy(temp, 0, aBuffer, aOffset, aCount);
		}

		public static byte[] SignData(object aData, byte[] aBuffer, string aOid)
		{
			// The buffer is hashed with the algorithm named by aOid, and the same name is then
			// passed to SignHash as the hash identifier for the signature.
			HashAlgorithm hashing = CryptoHelper.CreateHashTransform(aOid);
			byte[] aData2 = hashing.ComputeHash(aBuffer);
			return CryptoHelper.SignHash(aData, aData2, aOid) as byte[];
		}

		public static byte[] SignHash(object aData, byte[] aBuffer, string aOid)
		{
			byte[] result = null;
			// The key type picks the algorithm: boxed RSAParameters selects "RSA", DSAParameters
			// selects "DSA", and anything else throws CryptographicException.
			bool flag = aData is RSAParameters;
			if (flag)
			{
				AsymmetricAlgorithm asymmetricAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm("RSA");
				bool flag2 = asymmetricAlgorithm is RSACryptoServiceProvider;
				if (flag2)
				{
					RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)asymmetricAlgorithm;
					rSACryptoServiceProvider.ImportParameters((RSAParameters)aData);
					result = rSACryptoServiceProvider.SignHash(aBuffer, aOid);
				}
				else
				{
					// When the provider does not give the framework RSA class, its object is cast
					// to RsaOaepProvider and signed through SignHashByName.
					RsaOaepProvider asymmetricAlgorithm2 = (RsaOaepProvider)(object)asymmetricAlgorithm;
					asymmetricAlgorithm2.ImportParameters((RSAParameters)aData);
					result = asymmetricAlgorithm2.SignHashByName(aBuffer, aOid);
				}
			}
			else
			{
				bool flag3 = aData is DSAParameters;
				if (flag3)
				{
					AsymmetricAlgorithm asymmetricAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm("DSA");
					bool flag4 = asymmetricAlgorithm is DSACryptoServiceProvider;
					if (flag4)
					{
						DSACryptoServiceProvider dSACryptoServiceProvider = (DSACryptoServiceProvider)asymmetricAlgorithm;
						dSACryptoServiceProvider.ImportParameters((DSAParameters)aData);
						result = dSACryptoServiceProvider.SignHash(aBuffer, aOid);
					}
					else
					{
						// The DSA fallback imports the key with ImportKey rather than
						// ImportParameters.
						DsaAlgorithm asymmetricAlgorithm3 = (DsaAlgorithm)(object)asymmetricAlgorithm;
						asymmetricAlgorithm3.ImportKey((DSAParameters)aData);
						result = asymmetricAlgorithm3.SignHash(aBuffer, aOid);
					}
				}
				else
				{
					throw new CryptographicException("Cannot use \"" + aData.ToString() + "\" algorithm for data signing.");
				}
			}
			return (byte[])result;
		}

		public static bool VerifyData(object aData, byte[] aBuffer, byte[] aSignData, string aOid)
		{
			bool result;
			try
			{
				HashAlgorithm hashing = CryptoHelper.CreateHashTransform(aOid);
				// The hash computed here is of aSignData, and the result is handed to VerifyHash
				// together with aBuffer.
				byte[] hashValue = hashing.ComputeHash(aSignData);
				result = CryptoHelper.VerifyHash(aData, aBuffer, hashValue, aOid);
			}
			catch (CryptographicException)
			{
				// A CryptographicException from hashing or verification is reported as false, so a
				// bad key and a non-matching signature look the same to callers.
				result = false;
			}
			return result;
		}

		public static bool VerifyHash(object aData, byte[] aBuffer, byte[] aSignData, string aOid)
		{
			bool result;
			try
			{
				// Only RSAParameters is tested; every other object goes to the DSA branch and is
				// cast to DSAParameters.
				bool flag = aData is RSAParameters;
				if (flag)
				{
					AsymmetricAlgorithm asymmetricAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm("RSA");
					bool flag2 = asymmetricAlgorithm is RSACryptoServiceProvider;
					if (flag2)
					{
						RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)asymmetricAlgorithm;
						rSACryptoServiceProvider.ImportParameters((RSAParameters)aData);
						// The arguments are passed in the order rgbHash, algorithm name,
						// signature, so aSignData is used as the hash and aBuffer as the
						// signature.
						result = rSACryptoServiceProvider.VerifyHash(aSignData, aOid, aBuffer);
					}
					else
					{
						RsaOaepProvider asymmetricAlgorithm2 = (RsaOaepProvider)(object)asymmetricAlgorithm;
						asymmetricAlgorithm2.ImportParameters((RSAParameters)aData);
						result = asymmetricAlgorithm2.VerifyHashByName(aSignData, aOid, aBuffer);
					}
				}
				else
				{
					AsymmetricAlgorithm asymmetricAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm("DSA");
					bool flag3 = asymmetricAlgorithm is DSACryptoServiceProvider;
					if (flag3)
					{
						DSACryptoServiceProvider dSACryptoServiceProvider = (DSACryptoServiceProvider)asymmetricAlgorithm;
						dSACryptoServiceProvider.ImportParameters((DSAParameters)aData);
						result = dSACryptoServiceProvider.VerifyHash(aSignData, aOid, aBuffer);
					}
					else
					{
						DsaAlgorithm asymmetricAlgorithm3 = (DsaAlgorithm)(object)asymmetricAlgorithm;
						asymmetricAlgorithm3.ImportKey((DSAParameters)aData);
						result = asymmetricAlgorithm3.VerifyHash(aSignData, aOid, aBuffer);
					}
				}
			}
			catch (CryptographicException)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// aAlgo is passed as the framework's fOAEP flag: true selects OAEP padding and false
		/// PKCS#1 v1.5 padding.
		/// </summary>
		public static byte[] RsaEncrypt(object aData, byte[] aBuffer, bool aAlgo)
		{
			string algo = "UNKNOWN";
			byte[] result;
			if (aData is RSAParameters)
			{
				algo = "RSA";
				AsymmetricAlgorithm asymmetricAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm(algo);
				bool flag = asymmetricAlgorithm is RSACryptoServiceProvider;
				if (flag)
				{
					RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)asymmetricAlgorithm;
					rSACryptoServiceProvider.ImportParameters((RSAParameters)aData);
					result = rSACryptoServiceProvider.Encrypt(aBuffer, aAlgo);
				}
				else
				{
					RsaOaepProvider asymmetricAlgorithm2 = (RsaOaepProvider)(object)asymmetricAlgorithm;
					asymmetricAlgorithm2.ImportParameters((RSAParameters)aData);
					result = asymmetricAlgorithm2.Encrypt(aBuffer, aAlgo);
				}
			}
			else
			{
				// The DSA check only changes the name shown in the message; DSA keys and unknown
				// objects both throw.
				if (aData is DSAParameters)
				{
					algo = "DSA";
				}
				throw new CryptographicException("Algorithm \"" + algo + "\" cannot be used to for public-key data encryption.");
			}
			return result;
		}

		public static byte[] RsaDecrypt(object aData, byte[] aBuffer, bool aAlgo)
		{
			string algo = "UNKNOWN";
			byte[] result;
			// Mirrors RsaEncrypt: only RSA keys are accepted and aAlgo is again the OAEP flag.
			if (aData is RSAParameters)
			{
				algo = "RSA";
				AsymmetricAlgorithm asymmetricAlgorithm = CryptoHelper.CreateAsymmetricAlgorithm(algo);
				bool flag = asymmetricAlgorithm is RSACryptoServiceProvider;
				if (flag)
				{
					RSACryptoServiceProvider rSACryptoServiceProvider = (RSACryptoServiceProvider)asymmetricAlgorithm;
					rSACryptoServiceProvider.ImportParameters((RSAParameters)aData);
					result = rSACryptoServiceProvider.Decrypt(aBuffer, aAlgo);
				}
				else
				{
					RsaOaepProvider asymmetricAlgorithm2 = (RsaOaepProvider)(object)asymmetricAlgorithm;
					asymmetricAlgorithm2.ImportParameters((RSAParameters)aData);
					result = asymmetricAlgorithm2.Decrypt(aBuffer, aAlgo);
				}
			}
			else
			{
				if (aData is DSAParameters)
				{
					algo = "DSA";
				}
				throw new CryptographicException("Algorithm \"" + algo + "\" cannot be used to for public-key data decryption.");
			}
			return result;
		}

		public static byte[] ToUnsignedBytes(BigNumber Value)
		{
			// Removes one leading zero byte from BigNumber.ToByteArray output so the value can be
			// used as an unsigned magnitude.
			return CryptoHelper.StripLeadingZero(Value.ToByteArray());
		}

		public static byte[] StripLeadingZero(byte[] aBytes)
		{
			// Only the first byte is checked and at most one byte is removed: {0x00, 0x80} becomes
			// {0x80}, while {0x00, 0x00, 0x01} becomes {0x00, 0x01}; an empty array throws
			// IndexOutOfRangeException.
			bool flag = aBytes[0] == 0;
			if (flag)
			{
				byte[] array = new byte[aBytes.Length - 1];
				Array.Copy(aBytes, 1, array, 0, array.Length);
				aBytes = array;
			}
			return aBytes;
		}

		public static byte[] ToSignedBytes(BigNumber Value)
		{
			return CryptoHelper.AddLeadingZero(Value.ToByteArray());
		}

		public static byte[] AddLeadingZero(byte[] aBytes)
		{
			// A first byte above 127 has its high bit set and would read as negative, so a zero
			// byte is prepended: {0x80} becomes {0x00, 0x80}.
			bool flag = aBytes[0] > 127;
			if (flag)
			{
				byte[] array = new byte[aBytes.Length + 1];
				Array.Copy(aBytes, 0, array, 1, aBytes.Length);
				array[0] = 0;
				aBytes = array;
			}
			return (byte[])aBytes;
		}

		public static int GetMinSize(KeySizes aKeySizes)
		{
			int result = aKeySizes.MinSize;
			return result;
		}

		public static int GetMaxSize(KeySizes aKeySizes)
		{
			int result = aKeySizes.MaxSize;
			return result;
		}

		public static int GetSkipSize(KeySizes aKeySizes)
		{
			int result = aKeySizes.SkipSize;
			return result;
		}

		/// <summary>
		/// Accepts aSize if any entry has it in [MinSize, MaxSize] and on a SkipSize step from
		/// MinSize; with 128..256 step 64, 192 passes and 160 fails. An empty array gives false.
		/// </summary>
		public static bool IsValidKeySize(KeySizes[] aKeys, int aSize)
		{
			for (int i = 0; i < aKeys.Length; i++)
			{
				KeySizes keys = aKeys[i];
				bool flag2 = aSize >= CryptoHelper.GetMinSize(keys) && aSize <= CryptoHelper.GetMaxSize(keys);
				if (flag2)
				{
					int num = aSize - CryptoHelper.GetMinSize(keys);
					int skip = CryptoHelper.GetSkipSize(keys);
					// A SkipSize of zero means the entry allows only its MinSize, which also
					// avoids a modulo by zero.
					bool flag3 = skip == 0 ? num == 0 : num % skip == 0;
					if (flag3)
					{
						return true;
					}
				}
			}
			return false;
		}

		public static void ThrowInvalidKeySize(KeySizes[] aKeys)
		{
			// Always throws; the message reports the smallest MinSize, the largest MaxSize, and
			// the first non-zero SkipSize across all entries, and zeros when the array is empty.
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			foreach (KeySizes keys in aKeys)
			{
				bool flag = num == 0 || CryptoHelper.GetMinSize(keys) < num;
				if (flag)
				{
					num = CryptoHelper.GetMinSize(keys);
				}
				bool flag2 = num2 == 0 || CryptoHelper.GetMaxSize(keys) > num2;
				if (flag2)
				{
					num2 = CryptoHelper.GetMaxSize(keys);
				}
				bool flag3 = num3 == 0;
				if (flag3)
				{
					num3 = CryptoHelper.GetSkipSize(keys);
				}
			}
			throw new CryptographicException(string.Concat(new object[]
			{
				"Invalid key size: must be a multiple of ",
				num3,
				" bits between ",
				num,
				" and ",
				num2,
				"."
			}));
		}

		/// <summary>
		/// Feeds all of aInput through aTransform and returns the total bytes written. The last
		/// partial or whole block is always held back in inputBuffer, so it reaches
		/// TransformFinalBlock after the stream ends.
		/// </summary>
		public static int TransformStream(ICryptoTransform aTransform, Stream aInput, Stream aOutput)
		{
			int blockSize = CryptoHelper.GetInputBlockSize(aTransform);
			// The work buffer holds 1000 input blocks; inputBuffer holds the one block held back
			// for the final call.
			byte[] aInput2 = new byte[blockSize * 1000];
			byte[] inputBuffer = new byte[blockSize];
			bool lastFinalBlock = false;
			int startIndex = 0;
			int outputStored = 0;
			int onReadBytes = inputBuffer.Length;
			int cnt;
			for (;;)
			{
				// New data is appended after any bytes kept from the previous round, which start
				// at index startIndex.
				cnt = aInput.Read(aInput2, startIndex, aInput2.Length - startIndex);
				bool flag = cnt <= 0;
				if (flag)
				{
					break;
				}
				int onBytes = startIndex + cnt;
				startIndex = 0;
				// A block held back last round turned out not to be final, so it is completed with
				// new bytes if it was short and then passed to TransformBlock.
				bool flag2 = lastFinalBlock;
				if (flag2)
				{
					bool flag3 = onReadBytes < blockSize;
					if (flag3)
					{
						// With a 16-byte block and 8 bytes held, a 20-byte read supplies 8 bytes
						// here, leaving 12; if the read fills only part of the gap, the loop reads
						// again before transforming.
						int onRead = Math.Min(onBytes, blockSize - onReadBytes);
						Array.Copy(aInput2, 0, inputBuffer, onReadBytes, onRead);
						onBytes -= onRead;
						onReadBytes += onRead;
						bool flag4 = onBytes == 0;
						if (flag4)
						{
							continue;
						}
						startIndex = onRead;
					}
					// The held block is transformed in place, with the output written back into
					// inputBuffer.
					int num = aTransform.TransformBlock(inputBuffer, 0, onReadBytes, inputBuffer, 0);
					aOutput.Write(inputBuffer, 0, num);
					outputStored += num;
					lastFinalBlock = false;
				}
				// Holds back the remainder after whole blocks, or a whole block when the data is
				// block-aligned: 40 bytes with a 16-byte block keeps 8, and 48 bytes keeps 16.
				onReadBytes = onBytes % blockSize;
				bool flag5 = onReadBytes == 0;
				if (flag5)
				{
					onReadBytes = Math.Min(onBytes, inputBuffer.Length);
				}
				Array.Copy(aInput2, startIndex + onBytes - onReadBytes, inputBuffer, 0, onReadBytes);
				onBytes -= onReadBytes;
				lastFinalBlock = true;
				// The whole blocks before the held tail go through TransformBlock, and its output
				// overwrites the start of the work buffer.
				cnt = aTransform.TransformBlock(aInput2, startIndex, onBytes, aInput2, 0);
				aOutput.Write(aInput2, 0, cnt);
				outputStored += cnt;
				// When the transform returns as many bytes as it consumed, this copies nothing and
				// the next read starts at index 0.
				Array.Copy(aInput2, startIndex + onBytes - cnt, aInput2, 0, onBytes - cnt);
				startIndex = onBytes - cnt;
			}
			// For an empty input the loop breaks on the first read, so TransformFinalBlock is
			// never called and 0 is returned.
			bool flag6 = lastFinalBlock;
			if (flag6)
			{
				byte[] finalbuffer = aTransform.TransformFinalBlock(inputBuffer, 0, onReadBytes);
				aOutput.Write(finalbuffer, 0, finalbuffer.Length);
				outputStored += finalbuffer.Length;
			}
			int result = outputStored;

			return result;
		}

		/// <summary>
		/// Looks in [aLow, aHigh] for a number congruent to aBase modulo aModulus that passes
		/// IsProbablePrime(20), and returns null when none is found. If aBase and aModulus share a
		/// factor, that factor is returned instead, if it lies in range.
		/// </summary>
		private static BigNumber FindCandidate(BigNumber aLow, BigNumber aHigh, BigNumber aBase, BigNumber aModulus)
		{
			BigNumber remainder = aBase.Gcd(aModulus);
			BigNumber two = BigNumber.ValueOf(2L);
			if (!object.Equals(remainder, BigNumber.One))
			{
				if (aLow.CompareTo(remainder) > 0 || remainder.CompareTo(aHigh) > 0)
				{
					return null;
				}
				return remainder;
			}
			if (aModulus.TestBit(0))
			{
				// An odd modulus is doubled, and the base is adjusted by a parity term computed
				// from (1 - base) * modulus mod 2, so the search continues with an even modulus.
				return CryptoHelper.FindCandidate(aLow, aHigh, BigNumber.One.Subtract(aBase).Multiply(aModulus).Mod(two).Add(aBase), aModulus.Multiply(two));
			}
			// Moves aLow to a value congruent to aBase modulo aModulus: with base 11, low 5 and
			// modulus 4, (6 mod 4) + 5 gives 7, and 7 and 11 both leave 3.
			aLow = aBase.Subtract(aLow).Mod(aModulus).Add(aLow);
			if (aLow.CompareTo(aHigh) == 1)
			{
				return null;
			}
			CandidateGenerator generator = new CandidateGenerator(aLow, aHigh, aModulus);
			BigNumber candidate = generator.g();
			while (candidate != null)
			{
				// Returns the first value from the generator that passes 20 rounds of the
				// probable-prime test; the loop ends when g() returns null.
				if (candidate.IsProbablePrime(20))
				{
					return candidate;
				}
				candidate = generator.g();
			}
			return null;
		}

		/// <summary>
		/// Makes repeated random tries at a window of [aLow, aHigh] through FindCandidate and
		/// returns the first hit. It only leaves the loop by returning.
		/// </summary>
		public static BigNumber GenerateCandidate(BigNumber aLow, BigNumber aHigh, BigNumber aBase, BigNumber aModulus, Random rnd)
		{
			int attempts = 0;
			for (;;)
			{
				// attempts passes 16 only once, so only the 16th round searches the whole range.
				// It returns null if that search finds nothing, and returns the found value if no
				// later match exists between it and aHigh.
				if (++attempts == 16)
				{
					BigNumber candidate = CryptoHelper.FindCandidate(aLow, aHigh, aBase, aModulus);
					if (candidate == null)
					{
						return null;
					}
					if (CryptoHelper.FindCandidate(candidate, aHigh, aBase, aModulus) == null)
					{
						return candidate;
					}
				}
				BigNumber range = aHigh.Subtract(aLow);
				BigNumber random;
				do
				{
					// Rejection sampling: numbers with as many bits as the range are drawn until
					// one is at most the range, so after adding aLow the start lies in [aLow,
					// aHigh].
					random = new BigNumber(range.BitLength(), rnd);
				}
				while (random.CompareTo(range) > 0);
				random = random.Add(aLow);
				// The window spans aModulus times the bit length of aHigh, capped at aHigh; for a
				// 10-bit aHigh and modulus 6, the window is 60 wide.
				BigNumber upper = random.Add(aModulus.Multiply(BigNumber.ValueOf((long)aHigh.BitLength())));
				if (upper.CompareTo(aHigh) > 0)
				{
					upper = aHigh;
				}
				BigNumber result = CryptoHelper.FindCandidate(random, upper, aBase, aModulus);
				if (result != null)
				{
					return result;
				}
			}
		}

		public CryptoHelper()
		{
		}

		/// <summary>
		/// Matches a cipher family name with an optional key size and mode suffix; group 1 is the
		/// family name handed to the provider by CreateSymmetricAlgorithm.
		/// </summary>
		private static ListingPatternParser cipherPattern = new ListingPatternParser("((?:3|triple)?des|aes|rc2|cast5|cast128|(?:blow|two)fish|rc4|idea|arcfour|(?:xx|x)?tea)((?<=aes)128|192|256)?((?<=arcfour)[128|256])?(?:(?<=(?:3|triple)des)-ede)?(?:-(cbc|ecb))?", 4);
	}
}
