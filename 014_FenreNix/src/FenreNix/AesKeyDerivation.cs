using System;
using FenreNix;

using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// Derives the AES key, the authentication key and the password verifier from a password and a salt.
	/// </summary>
	sealed class AesKeyDerivation
	{
		/// <summary>
		/// The derived AES encryption key.
		/// </summary>
		internal byte[] Key = null;

		/// <summary>
		/// The derived key used for the authentication code.
		/// </summary>
		internal byte[] AuthKey = null;

		/// <summary>
		/// PasswordVerifier is a 2-byte value derived from salt and password.
		/// </summary>
		internal byte[] Verifier = null;

		/// <summary>
		/// The key size the keys were last derived for.
		/// </summary>
		internal int KeySize = 0;

		/// <summary>
		/// The salt the keys were last derived from.
		/// </summary>
		internal byte[] LastSalt;

		/// <summary>
		/// The password the keys were last derived from.
		/// </summary>
		internal byte[] LastPassword;

		/// <summary>
		/// If true, the salt of the previous derivation is reused when its size fits.
		/// </summary>
		internal bool SaltValid = false;

		public AesKeyDerivation()
		{
			// Empty arrays rather than null, so the first DeriveKeys comparison has something to
			// compare against and triggers a derivation.
			this.LastPassword = new byte[0];
			this.LastSalt = new byte[0];
		}

		/// <summary>
		/// Sets SaltValid to the value given in <i>valid</i>.
		/// </summary>
		/// <param name="valid">new value for SaltValid</param>
		public void SetSaltValid(bool valid)
		{
			this.SaltValid = valid;
		}

		/// <summary>
		/// Returns the derived AES key.
		/// </summary>
		public byte[] GetKey()
		{
			byte[] retval = this.Key;
			return (byte[])(retval);
		}

		/// <summary>
		/// Returns the derived authentication key.
		/// </summary>
		public byte[] GetAuthKey()
		{
			byte[] retval = this.AuthKey;
			return (byte[])retval;
		}

		/// <summary>
		/// Returns the derived password verifier.
		/// </summary>
		public byte[] GetVerifier()
		{
			byte[] retval = this.Verifier;
			return (byte[])(retval);
		}

		/// <summary>
		/// Returns the salt the keys were last derived from.
		/// </summary>
		public byte[] GetSalt()
		{
			byte[] retval = this.LastSalt;
			return (byte[])retval;
		}

		/// <summary>
		/// Derivation is skipped when password, salt and key size all match the previous call, so
		/// repeated entries with the same salt reuse the cached keys.
		/// </summary>
		public void DeriveKeys(byte[] password, byte[] salt, AesEncryptionStrength strength)
		{
			if (!PemConverter.BytesEqual(password, this.LastPassword) || !PemConverter.BytesEqual(salt, LastSalt) || this.KeySize != strength.GetKeySize())
			{
				// One derivation of 2 + 2*l bytes, split in order: l bytes AES key, l bytes
				// authentication key, then 2 verifier bytes. For l = 32 that is 66 bytes: 0..31,
				// 32..63, 64..65.
				KeyDerivation bgr = new KeyDerivation(password, salt, 1000);
				int l = strength.GetKeySize();
				byte[] derived = bgr.DeriveBytes(2 + (l * 2));
				this.Key = new byte[l];
				this.AuthKey = new byte[l];
				this.Verifier = new byte[2];

				Buffer.BlockCopy(derived, 0, this.Key, 0, l);
				Buffer.BlockCopy(derived, l, this.AuthKey, 0, l);
				Buffer.BlockCopy(((byte[])derived), (l * 2), this.Verifier, 0, 2);
				// The arrays are stored by reference; a caller changing them afterwards alters the
				// cache comparison.
				this.LastPassword = password;
				this.LastSalt = salt;
				this.KeySize = strength.GetKeySize();
			}
		}

		public void Initialize(byte[] password, AesEncryptionStrength strength)
		{
			byte[] salt = null;
			// The previous salt is reused only when SaltValid is set and its length matches the
			// salt size of the requested strength; otherwise a fresh salt of that size is
			// obtained.
			if (this.SaltValid && this.LastSalt.Length == strength.GetSaltSize())
				salt = this.LastSalt;
			else
				salt = ((byte[])(CryptoHelper.GetRandomBytes(strength.GetSaltSize())));

			this.DeriveKeys(password, salt, strength);
		}

		internal static object LookupValue<T0, T1>(T0 list, T1 key, int check1, char check2) where T0 : SortedList
		{
			return list[key];
		}

		internal static void SetScopeId<T0>(T0 address, long scopeId, int check1, char check2) where T0 : System.Net.IPAddress
		{
			address.ScopeId = scopeId;
		}

		internal sealed class Holder
		{
			internal Holder() { }
			internal BigIntegerWrapper Value;
		}
	}
}
