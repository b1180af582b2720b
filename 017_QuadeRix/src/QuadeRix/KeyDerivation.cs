using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class KeyDerivation
	{
		private string _algorithm = "MD5";
		private string _key = "";
		private byte[] _inputKey = new byte[0];
		private static byte[] EmptyBytes = new byte[0];

		public KeyDerivation ()
		{
		}

		public string GetHashName()
		{
			return this._algorithm;
		}

		public void SetHashName(string value)
		{
			this._algorithm = value;
		}

		public string GetPassword()
		{
			return this._key;
		}

		public void SetPassword(string value)
		{
			this._key = value;
		}

		public byte[] GetSalt()
		{
			return this._inputKey;
		}

		public void SetSalt(byte[] value)
		{
			this._inputKey = value;
		}

		/// <summary>
		/// Fills the buffers with key material derived with a single iteration.
		/// </summary>
		/// <param name="salt">Buffer that receives the first derived bytes.</param>
		/// <param name="pad">Buffer that receives the following derived bytes.</param>
		public void DeriveKey(
			byte[] salt, byte[] pad)
		{
			FillDerivedKey(1, salt, pad, false);
		}

		/// <summary>
		/// Fills the buffers with key material derived with the given number of iterations.
		/// </summary>
		/// <param name="iterations">Number of hash iterations.</param>
		/// <param name="salt">Buffer that receives the first derived bytes.</param>
		/// <param name="pad">Buffer that receives the following derived bytes.</param>
		public void DeriveKeyWithCount(
			int iterations, byte[] salt, byte[] pad)
		{
			FillDerivedKey(iterations, salt, pad, false);
		}

		/// <summary>
		/// Fills the buffers with key material derived from the password and salt.
		/// </summary>
		/// <param name="iterations">Number of hash iterations.</param>
		/// <param name="salt">Buffer that receives the first derived bytes.</param>
		/// <param name="pad">Buffer that receives the following derived bytes.</param>
		/// <param name="digestAfterKey">
		/// If true the previous digest is hashed after the password,
		/// otherwise before it.
		/// </param>
		public void FillDerivedKey(
			int iterations, byte[] salt, byte[] pad, 
			bool digestAfterKey)
		{
			int aiCount = 0;

			if (salt != null) aiCount += salt.Length;
			if (pad != null)   aiCount += pad.Length;

			byte[] funcParamVal0 = DeriveKeyCore(
				iterations, this._algorithm, this._key, this._inputKey, aiCount, digestAfterKey);
			
			int pos = 0;

			if (salt != null)
			{
				Array.Copy(funcParamVal0, pos, salt, 0, salt.Length);
				pos += salt.Length;
			}
			if (pad != null)
			{
				Array.Copy(funcParamVal0, pos, pad, 0, pad.Length);
				pos += pad.Length;
			}
		}

		public static byte[] DeriveKeyBytes(
			int iterations, string algorithm, string key, 
			byte[] salt, int padLength)
		{
			return DeriveKeyCore(iterations, algorithm, key, salt, 
				padLength, false);
		}

		/// <summary>
		/// Derives padLength bytes from the password and salt, using HMAC based
		/// derivation when the algorithm name contains "hmac" and iterated hashing otherwise.
		/// </summary>
		public static byte[] DeriveKeyCore(
			int iterations, string algorithm, string key, 
			byte[] salt, int padLength, bool digestAfterKey)
		{
			bool pred = (ConnectionHandlerBase2.FindTextIndex<string, string>(
				TransferEventsBase.EncodeValue<string>(algorithm, 'ɍ', 598), "hmac", 512, 616) < 0);
			if (!pred)
			{
				HmacHash hm = new HmacHash();
				hm.SetAlgorithm(algorithm);
				hm.SetKeyBits(padLength * 8);
				hm.SetPassword(EncodingHelper.EncodeDefault(key));
				hm.SetIterations(iterations);
				hm.SetSalt(salt);

				return hm.DeriveKey();
			}
			else
			{
				HashAlgorithm hashType = CryptoHelper.CreateHashTransform(algorithm) as HashAlgorithm;
				byte[] keyByte = EmptyBytes;

				if (key != null && EncodeStream.GetStringLength<string>(key, 195, 244) > 0)
				{
					keyByte = EncodingHelper.EncodeDefault(key);
				}
				if (salt == null)
				{
					salt = EmptyBytes;
				}
			
				byte[] status = new byte[padLength];
				byte[] actionType = EmptyBytes;

				int m = 0, position = 0;
				while (position < padLength) 
				{
					// each block hashes the previous digest, the password and the salt
					SshClient2.InitializeHash<HashAlgorithm>(hashType, 988, 'Τ');
					if (!digestAfterKey)
					{
						ProviderCommand.TransformChunk<HashAlgorithm>(hashType, actionType, 0, actionType.Length, actionType, 0, 530, 618);
					}
					ProviderCommand.TransformChunk<HashAlgorithm>(hashType, keyByte, 0, keyByte.Length, keyByte, 0, 653, 757);
					if (digestAfterKey)
					{
						ProviderCommand.TransformChunk<HashAlgorithm>(hashType, actionType, 0, actionType.Length, actionType, 0, 519, 639);
					}

					MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(hashType, salt, 0, salt.Length, 810, 873);

					// result of this one hash.
					actionType = CryptoHelper.GetHashValue(hashType);
					
					// keep hashing the result
					// start at the second iteration.
					for (int round = 1; round < iterations; round++)
					{
						SshClient2.InitializeHash<HashAlgorithm>(hashType, 612, 'Ȝ');
						actionType = HashComputer.C<HashAlgorithm>(
							hashType, actionType, 487, 434);
					}

					// copy the block result to the output
					for (m = 0; (position < padLength) && (m < actionType.Length); m++)
					{
						status[position++] = actionType[m];
					}
				}

				return status; 
			}
		}
	}
}
