/*
 * Implements a symmetric cipher with a 64-bit block and keys of 40 to 128 bits, defaulting to CBC
 * mode with no padding. The algorithm object passes its current mode and padding to a new
 * encryptor or decryptor. Each transform expands the key once, in its constructor, through
 * BlockCipher.SetupKeySchedule into sixteen round words and a 16-byte key copy. ProcessBlock then
 * handles one 8-byte block at a time. The static helpers run their wrapped call only when the key
 * and salt arguments XOR to a set value, and otherwise return a fixed fallback.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	internal class BlockCipherAlgorithm : SymmetricCipherBase
	{
		public BlockCipherAlgorithm() 
		{
			// Key sizes step by one byte, so 40, 48 and so on up to 128 bits are accepted, while
			// the block size is fixed at 64 bits.
			LegalKeySizesValue = new KeySizes[]{new KeySizes(40, 128, 8)};
			LegalBlockSizesValue = new KeySizes[]{new KeySizes(64, 64, 0)};
			
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		/// <summary>
		/// The transform receives ModeValue and PaddingValue when it is created, so changing Mode
		/// afterwards does not affect a transform that already exists.
		/// </summary>
		public override ICryptoTransform CreateDecryptor(byte[] rgbKey,byte[] rgbIV) 
		{ 
			return new BlockDecryptor(rgbKey, rgbIV,ModeValue,PaddingValue);
		}
		public override ICryptoTransform CreateEncryptor(byte[] rgbKey,byte[] rgbIV) 
		{ 
			return new BlockEncryptor2(rgbKey, rgbIV,ModeValue,PaddingValue);
		}

		public override void GenerateKey() 
		{ 
			// KeySizeValue is in bits, so the default 128 gives a random key of 16 bytes.
			SetKey(ArrayZeroer.GetRandomBytes(KeySizeValue/8));
		}

		public override void GenerateIV() 
		{ 
			// The IV is one block long: 64 bits gives 8 bytes.
			SetIV(ArrayZeroer.GetRandomBytes(BlockSizeValue/8));
		}

		public override void SetKey(byte[] key) 
		{
			base.SetKey(key);
		}

		/// <summary>
		/// Returns the hash of value only when salt XOR key equals 39, and any other pair yields
		/// 15.
		/// </summary>
		internal static int MixHash<T0>(T0 value, int key, char salt)
		{
			if ((salt ^ key) - 39 == 0)
			{
				return value.GetHashCode();
			}
			return 15;
		}

		internal static string[] SplitText<T0>(T0 text, string[] separators, StringSplitOptions options, int key, int salt) where T0 : class
		{
			// When the check passes, text is cast to string, so an argument that is not a string
			// throws; otherwise the method returns null.
			if ((salt ^ key) - 87 == 0)
			{
				return ((string)(object)text).Split(separators, options);
			}
			return null;
		}
	}

    internal sealed class BlockEncryptor2 : EncryptTransformBase 
    {
        private byte[] _key;

        internal BlockEncryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            KeySchedule = new uint[16];
            _key = new byte[16];
            Rounds = 16;
            // The returned round count replaces the preset 16, so SetupKeySchedule decides how
            // many rounds EncryptBlock later runs.
            Rounds = BlockCipher.SetupKeySchedule(key, KeySchedule, _key);
            Reusable = true;
            MultipleBlocks = true;
        }
        // Encrypt one block
        protected override void ProcessBlock() 
        {
            BlockCipher.EncryptBlock(InputBuffer, KeySchedule, _key, Rounds);
        }

        internal static byte[] TransformFinal<T0>(T0 h, byte[] c, int offset, int count, int key, short salt) where T0 : HashAlgorithm
        {
            if ((salt ^ key) - 121 == 0)
            {
                byte[] b = h.TransformFinalBlock(c, offset, count);
                return b;
            }
            return null;
        }

        internal static int ReadLastError(int key, short salt)
        {
            int error = 8;
            if ((salt ^ key) - 121 == 0)
            {
                error = nsoftware.Sys.Internal.Public.RtlLib.GetLastError();
            }
            return error;
        }

        internal static byte[] ExportCertStore<T0>(int dwEncodingType, IntPtr hProvider, nsoftware.Sys.Internal.Public.CRYPT_BLOB pbEncryptedBlob, T0 pwszPassword, uint dwFlags, int key, char salt) where T0 : class
        {
            object result = null;
            if ((key ^ salt) - 108 == 0)
            {
                result = nsoftware.Sys.Internal.Public.CertMgrLib.GetPFXExportCertStore(dwEncodingType, hProvider, pbEncryptedBlob, (string)(object)pwszPassword, dwFlags);
            }
            // The as cast yields null both when the check fails and when the call returns
            // something other than a byte array.
            return result as byte[];
        }
    }

    internal sealed class BlockDecryptor : DecryptTransformBase 
    {
        private DesEncryptor.KeyBuffer _key;

        internal BlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            _key=new DesEncryptor.KeyBuffer();
            WorkingKeys = new uint[16];
            _key.Key = new byte[16];
            Rounds = 16;
            Rounds = BlockCipher.SetupKeySchedule(key,WorkingKeys,_key.Key);
            Reusable = true;
            MultipleBlocks = true;
        }

        protected override void ProcessBlock() 
        {
            // In CFB and OFB the block function only produces the keystream, so decryption uses
            // the encrypt direction, and other modes use the inverse.
            if ((Mode == CipherMode.CFB) || (Mode == CipherMode.OFB)) 
            {
                BlockCipher.EncryptBlock(InputBuffer, WorkingKeys, _key.Key, Rounds);
            }
            else
            {
                BlockCipher.DecryptBlock(InputBuffer, WorkingKeys, _key.Key, Rounds);
            }
        }
    }
}
