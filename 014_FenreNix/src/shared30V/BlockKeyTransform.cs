/*
 * Encrypting transform over 8-byte blocks: the constructor passes the key through CipherKeyOps.G
 * once and keeps the result in eg, and ProcessKeyBlock then hands the base's al buffer and eg to
 * CipherKeyOps.j for each block.
 */
namespace shared30v
{
	internal sealed partial class BlockKeyTransform : EncryptorBase
	{
		internal BlockKeyTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			this.eg = CipherKeyOps.G(key);
			this.ah = true;
			this.ai = true;
		}

		static BlockKeyTransform()
		{
			RuntimeInitializer.O();
		}

		protected override void ProcessKeyBlock()
		{
			CipherKeyOps.j(this.al, this.eg);
		}

		internal static byte[] RsaEncryptBlock(System.Security.Cryptography.RSA rsa, byte[] data, int check, int mask)
		{
			return rsa.EncryptValue(data);
		}

		internal static byte[] MemoryStreamToArray(System.IO.MemoryStream stream, int check, int mask)
		{
			return stream.ToArray();
		}
	}
}
