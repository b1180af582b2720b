using System.Security.Cryptography;

namespace QuadeRix
{
	internal class LongKeyCipher : CipherBase
	{
		public LongKeyCipher() 
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(
					8, 2048, 8) };
		 	LegalBlockSizesValue = new KeySizes[] { new KeySizes(
					8, 2048, 8) };
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			WriteKey(CryptoHelper.GenerateRandomBytes(KeySizeValue  / 8));
		}
		
		public override void GenerateIV()
		{
			WriteIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue  / 8));
		}

		public override ICryptoTransform CreateDecryptor(
				byte[] rgbKey, byte[] rgbIV)
		{
			return new LongDecryptTransform(rgbKey, 
					rgbIV, ModeValue, 
					PaddingValue);
		}
		
		public override ICryptoTransform CreateEncryptor(
				byte[] rgbKey, byte[] rgbIV)
		{
			return new LongEncryptTransform(rgbKey, 
					rgbIV, ModeValue, 
					PaddingValue);
		}

        #region S e c u r i t y P a c k a g e O p s

        internal static int FreeCredentials<T0>(T0 handle, char key, int value) where T0 : nsoftware.Sys.Internal.Public.SecHandle
        {
            return nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(handle);
        }
        #endregion
	}
}
