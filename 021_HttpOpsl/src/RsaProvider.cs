/*
 * Wraps one asymmetric algorithm and the key size it was built with. It sends reset, key import
 * and signing either to RSACryptoServiceProvider or to PaddedRsaProvider, and an algorithm of any
 * other type fails the cast.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal sealed class RsaProvider
	{
		private KeyState.KeyHolder keyHolder;

		internal RsaProvider(AsymmetricAlgorithm algorithm, int keySize)
		{
			keyHolder = new KeyState.KeyHolder();

			keyHolder.Key = null;

			keyHolder.Key = algorithm;

			keyHolder.Index = keySize;
		}

		public int GetKeySize()
		{
			try
			{
				return CryptoHelpers.GetKeySize(keyHolder.Key);
			}
			catch (CryptographicException e)
			{
				throw new HttpOpsException(e);
			}
		}

		/// <summary>
		/// An RSACryptoServiceProvider is replaced by a new one of the size given at construction,
		/// which later KeySize settings do not change. The other type keeps its instance and only
		/// clears its keys.
		/// </summary>
		public void ResetProvider()
		{
			if (keyHolder.Key is RSACryptoServiceProvider)
			{
				keyHolder.Key = new RSACryptoServiceProvider(keyHolder.Index);
			}
			else
			{
				((PaddedRsaProvider)(object)keyHolder.Key).ClearKeys();
			}
		}

		public void ImportKey(RSAParameters rsaParams)
		{
			if (keyHolder.Key is RSACryptoServiceProvider)
			{
				Hash128Algorithm.LoadRsaKey<RSA>((RSACryptoServiceProvider) keyHolder.Key, rsaParams, '\u0099', 'ð');
			}
			else
			{
				((PaddedRsaProvider)(object)keyHolder.Key).ImportParameters(rsaParams);
			}
		}

		/// <summary>
		/// On the RSACryptoServiceProvider path, PSS is refused with error 101. The other path
		/// receives the salt length and passes the hash name for both of its name parameters.
		/// </summary>
		public byte[] ComputeSignature(byte[] hash, string hashAlgorithm, bool usePss, int saltLength)
		{
			byte[] result;

			if (keyHolder.Key is RSACryptoServiceProvider)
			{
				if (usePss)
				{
					throw new HttpOpsException(101, "Not supported.");
				}

				result = DigestAlgorithmSet.SignHash<string, RSACryptoServiceProvider>((RSACryptoServiceProvider) keyHolder.Key, hash, hashAlgorithm, 775, 869);
			}
			else
			{
				result = ((PaddedRsaProvider)(object)keyHolder.Key).SignHashWithPadding(hash, hashAlgorithm, usePss, hashAlgorithm, saltLength);
			}
			return result;
		}

		internal sealed class ProgressState
		{
			internal long BytesDone;
			internal long BytesTotal;
			internal long StartOffset;
			internal bool IsFinal;

			internal ProgressState()
			{
			}
		}
	}
}
