using System.Security.Cryptography;

namespace AS2Connector34y
{

	internal sealed class EncryptorBlock : BlockCipherEngine
	{

		private RsaPrivateKeySpec.WordBuffer implParams;


		internal EncryptorBlock(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
		{

			// Both tables are allocated here because BlockCipherCore.S receives them as arguments
			// and needs the 40 and 1024 sizes.
			implParams.Words = new uint[40];

			KeyTable = new uint[1024];
			BlockCipherCore.S(key, implParams.Words, KeyTable);

			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}


		/// <summary>
		/// Takes the same call in every mode.
		/// </summary>
		protected override void ProcessRound()
		{
			BlockCipherCore.E(Register, implParams.Words, KeyTable);
		}

	}
}
