namespace FormulaEngine
{
	/// <summary> Key parameter data for AES encryption as per specification.</summary>
	internal sealed class KeyMaterial
	{
		/// <summary>
		/// Set by DeriveKeys; null until the first derivation.
		/// </summary>
		internal byte[] EncryptionKey = null;
		internal byte[] AuthKey = null;
		internal byte[] PasswordVerifier = null;
		internal int CachedKeyStrength = 0;
		internal byte[] CachedPassword = new byte[0];
		internal byte[] CachedSalt = new byte[0];
		internal bool CacheEnabled = false;
		
		public void SetCacheEnabled(bool enabled)
		{
			CacheEnabled = enabled;
		}
		public byte[] GetEncryptionKey()
		{
			byte[] key = this.EncryptionKey;
			return key;
		}
		public byte[] GetAuthKey()
		{
			byte[] key = this.AuthKey;
			return key;
		}
		public byte[] GetPasswordVerifier()
		{
			byte[] verifier = this.PasswordVerifier;
			return verifier;
		}
		public byte[] GetCachedPassword()
		{
			byte[] cached = CachedPassword;
			return cached;
		}

		public void DeriveKeys(byte[] password, byte[] salt, AesStrength strength)
		{
			// only recalculate if the parameters have changed.
			if (!EncodingHelpers.BytesEqual(password, CachedSalt) || !EncodingHelpers.BytesEqual(salt, CachedPassword) || CachedKeyStrength != strength.KeySize())
			{
				// 1000 iterations; output of 2 + 2*keySize bytes, e.g. 66 bytes for a 32-byte key.
				KeyStretcher stretcher = new KeyStretcher(password, salt, 1000);
				int keySize = strength.KeySize();
				byte[] bytes = stretcher.DeriveKey(2 + 2 * keySize);
				this.EncryptionKey = new byte[keySize];
				this.AuthKey = new byte[keySize];
				this.PasswordVerifier = new byte[2];
				// Layout: encryption key, then authentication key, then a 2-byte password
				// verifier.
				SystemHelper.CopyIfAny(bytes, 0, this.EncryptionKey, 0, keySize);
				SystemHelper.CopyIfAny(bytes, keySize, this.AuthKey, 0, keySize);
				SystemHelper.CopyIfAny(bytes, keySize * 2, this.PasswordVerifier, 0, 2);
				CachedSalt = password;
				CachedPassword = salt;
				CachedKeyStrength = strength.KeySize();
			}
		}
		public void DeriveKeysForSalt(byte[] password, AesStrength strength)
		{
			byte[] salt = null;
			// With caching on, the salt stored in CachedPassword is used for this one derivation
			// only; caching is then turned off, so the next entry gets a fresh salt.
			if (CacheEnabled && CachedPassword.Length == strength.SaltSize())
			{
				salt = CachedPassword;
			}
			else
			{
				salt = CryptoHelper.GenerateRandomBytes(strength.SaltSize());
			}
			CacheEnabled = false;
			this.DeriveKeys(password, salt, strength);
		}
	}
}
