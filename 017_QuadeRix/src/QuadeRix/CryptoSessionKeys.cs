using System.Runtime.InteropServices;

namespace QuadeRix
{
	internal sealed class CryptoSessionKeys
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct KeyBundle
		{
			internal TextBuffer2 EncryptKey;

			internal TextBuffer2 DecryptKey;

			internal TextBuffer2 MacKey;

			internal TextBuffer2 ClientIv;

			internal TextBuffer2 ServerIv;

			internal TextBuffer2 ClientMacKey;

			internal TextBuffer2 ServerMacKey;

			internal TextBuffer2 Padding;

			internal int KeyLength;
		}

		internal byte[] sessionKey = null;

		internal byte[] sessionIv = null;

		internal byte[] macKey = null;

		internal int keyHash = 0;

		internal byte[] salt = new byte[0];

		internal byte[] lastInput = new byte[0];

		internal bool reuseSalt = false;

		public CryptoSessionKeys()
		{
		}

		public void SetReuseSalt(bool value)
		{
			reuseSalt = value;
		}

		public byte[] GetSessionKey()
		{
			return sessionKey;
		}

		public byte[] GetSessionIv()
		{
			return sessionIv;
		}

		public byte[] GetMacKey()
		{
			return macKey;
		}

		public byte[] GetSalt()
		{
			return salt;
		}

		/// <summary>
		/// Derivation is skipped when the password, salt and key length all match the last call,
		/// since 1000 PBKDF2 iterations are costly.
		/// </summary>
		public void DeriveKeys(byte[] password, byte[] saltValue, AesKeySettings settings)
		{
			if (EncodingHelper.BytesEqual(password, lastInput) && EncodingHelper.BytesEqual(saltValue, salt) && keyHash == settings.GetKeyLength())
			{
				return;
			}
			Pbkdf2Key pbkdf2 = new Pbkdf2Key(password, saltValue, 1000);
			int num = settings.GetKeyLength();
			// The derived output is laid out as key, then IV, then a 2-byte MAC value. For a
			// 32-byte key this is 66 bytes: the key at 0, the IV at 32 and the MAC value at 64.
			byte[] array = (byte[])pbkdf2.DeriveBytes(2 + 2 * num);
			sessionKey = new byte[num];
			sessionIv = new byte[num];
			macKey = new byte[2];
			UtilityHelpers.CopyArray(array, 0, sessionKey, 0, num);
			UtilityHelpers.CopyArray(array, num, sessionIv, 0, num);
			UtilityHelpers.CopyArray(array, num * 2, macKey, 0, 2);
			// The caller's arrays are stored, not copied. If the caller changes them later, the
			// cache check above is affected.
			lastInput = password;
			salt = saltValue;
			keyHash = settings.GetKeyLength();
		}

		public void DeriveKeysWithSalt(byte[] password, AesKeySettings settings)
		{
			byte[] newSalt = null;
			// The stored salt is reused only when reuse is on and its length matches the current
			// IV length. Otherwise a fresh random salt of IV length is made, which forces new
			// keys. Reuse holds for this one call, so the next entry gets a fresh salt.
			newSalt = ((!reuseSalt || salt.Length != settings.GetIvLength()) ? CryptoHelper.GenerateRandomBytes(settings.GetIvLength()) : salt);
			reuseSalt = false;
			DeriveKeys(password, newSalt, settings);
		}
	}
}
