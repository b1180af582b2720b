/*
 * Runs an 8-byte-block cipher engine inside a feedback transform. The constructor expands the key
 * into a word schedule and a byte table, then keeps the returned round count as the schedule's
 * length; each ProcessBlock call runs the engine over the base class's work block.
 */
namespace HttpOpsl
{
    internal sealed class CipherModeTransform : FeedbackTransformBase
    {
        private byte[] keyTable;
        private ByteBuffer.WordState keySchedule;
	internal CipherModeTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
	{
		this.keySchedule = new ByteBuffer.WordState();
		System.Array words = new uint[16];
		this.keySchedule.Words = (uint[])(object)words;
		keyTable = new byte[16];
		int initialLength = 16;
		this.keySchedule.Length = initialLength;
		int rounds = BlockCipherEngine.ExpandKeyAndGetRounds(key, this.keySchedule.Words, keyTable);
		// The round count returned by the expansion replaces the initial 16 and is passed to every
		// block call.
		this.keySchedule.Length = rounds;
		isReusable = true;
		canTransformMultipleBlocks = true;
	}
        protected override void ProcessBlock()
	{
		// CFB and OFB build their keystream with the forward cipher alone, so only these modes
		// call EncryptBlock.
		bool useDecrypt = cipherMode != System.Security.Cryptography.CipherMode.CFB && !(cipherMode == System.Security.Cryptography.CipherMode.OFB);
		if (!useDecrypt)
		{
			BlockCipherEngine.EncryptBlock(workBlock, this.keySchedule.Words, keyTable, this.keySchedule.Length);
		}
		else
		{
			BlockCipherEngine.DecryptBlock(workBlock, this.keySchedule.Words, keyTable, this.keySchedule.Length);
		}
	}
    }
}
