/*
 * Binds the AES block function in RijndaelCore to the mode loops of CipherTransformBase. The
 * constructor expands the key once and keeps either the encryption or the decryption schedule, and
 * ProcessBlock runs the matching block function over feedbackRegister.
 */
namespace SFTPConnector10U
{
	internal sealed class RijndaelTransform : SFTPConnector10U.CipherTransformBase
	{
    private int roundCount;
    private SFTPConnector10U.TripleDesDecryptor.KeySchedule keySchedule;

    internal RijndaelTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 16, 16, mode, padding)
    {
      this.keySchedule = new SFTPConnector10U.TripleDesDecryptor.KeySchedule();
      // 64 words hold the longest expansion, which writes 64 words for a 256-bit key.
      this.keySchedule.Schedule = new uint[64];
      this.roundCount = 10;

      // CFB and OFB only run the block function forward to make a keystream, so they keep the
      // encryption schedule, while the other modes keep the decryption schedule. The condition in
      // ProcessBlock must stay in step with this one.
      if (this.cipherMode == System.Security.Cryptography.CipherMode.CFB || this.cipherMode == System.Security.Cryptography.CipherMode.OFB)
      {
        this.roundCount = RijndaelCore.ExpandKey(key, this.keySchedule.Schedule, new uint[64]);
      }
      else
        {
        this.roundCount = RijndaelCore.ExpandKey(key, new uint[64], this.keySchedule.Schedule);
      }

      this.isReusable = true;
      this.supportsMultiBlock = true;
    }

    protected override void ProcessBlock()
    {
      if (cipherMode == System.Security.Cryptography.CipherMode.CFB || this.cipherMode == System.Security.Cryptography.CipherMode.OFB) RijndaelCore.EncryptBlock(feedbackRegister, this.keySchedule.Schedule, this.roundCount);
      else
        {
        RijndaelCore.DecryptBlock(feedbackRegister, this.keySchedule.Schedule, this.roundCount);
      }
    }
	}
}
