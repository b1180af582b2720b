using System.Security.Cryptography;

namespace QuadeRix
{
	internal class ShortKeyCipher : CipherBase
	{
		public ShortKeyCipher()
		{
			LegalKeySizesValue = new KeySizes[] { new KeySizes(
					8, 128, 8) };
			LegalBlockSizesValue = new KeySizes[] 
				  {	new KeySizes(64, 64, 0) };

			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 64;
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
			return new DecryptTransform(rgbKey, 
					rgbIV, ModeValue, 
					PaddingValue);
		}
		
		public override ICryptoTransform CreateEncryptor(
					 byte[] rgbKey, byte[] rgbIV)
		{
			return new EncryptTransform(rgbKey, 
					rgbIV, ModeValue, 
					PaddingValue);
		}

        #region D E S O P S
        internal static string ReadUserName<T0>(T0 parameters, char key1, char key2) where T0 : nsoftware.Sys.Internal.Public.RASDIALPARAMS
        {
            return parameters.szUserName;
        }
        #endregion
	}
}
