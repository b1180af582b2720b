namespace FenreNix
{
	/// <summary>
	/// Settings needed to setup the AES engine.
	/// </summary>
	sealed class AesEncryptionStrength
	{
		private int saltSize;
		private SequenceOptionalCodec.VersionBox keySize;
        public int GetKeySize()
        {
            int result = keySize.Value;
            return result;
        }
        public int GetSaltSize()
        {
            int result = this.saltSize;
            return result;
        }
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="level">
		/// How strong the encryption will be:
		/// 3 = 256-bit
		/// 2 = 192-bit
		/// 1 = 128-bit
		/// </param>
		public AesEncryptionStrength(int level)
		{
			this.keySize = new SequenceOptionalCodec.VersionBox();
            int value = 0;
			keySize.Value = value;
			this.saltSize = 0;
			if (level == 3)
			{
                this.keySize.Value = 32;
			}
			else if (level == 2)
			{
                this.keySize.Value = 24;
			}
			else if (level == 1)
			{
                this.keySize.Value = 16;
			}
			else
			{
				throw new System.IO.IOException("Unknown level of AES encryption strength.");
			}
			this.saltSize = keySize.Value / 2;
		}
	}
}
