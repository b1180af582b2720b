/*
 * Supplies the Rijndael block function over 16-byte blocks to BlockCipherTransform. The key is
 * expanded once in the constructor, and every ProcessBlock call reuses the stored schedule.
 */
namespace AS2Connector34y {
    internal sealed class RijndaelTransform : BlockCipherTransform {
        private DeletePartnerOperation.ValueTable keySchedule;

        internal RijndaelTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
: base(iv, 16, 16, mode, padding)
{
keySchedule = new DeletePartnerOperation.ValueTable();
bool useInverse;
uint[] keys = new uint[64];
keySchedule.values = keys;
Rounds = 10;
// CFB and OFB run the forward cipher in both directions, so they keep the encryption schedule; the
// other modes keep the decryption schedule, and the unchosen one is discarded.
useInverse = CipherModeValue != System.Security.Cryptography.CipherMode.CFB && !(CipherModeValue == System.Security.Cryptography.CipherMode.OFB);
if (!useInverse)
{
Rounds = RijndaelCore.ExpandKey(key, keySchedule.values, new uint[64]);
}
else {
Rounds = RijndaelCore.ExpandKey(key, new uint[64], keySchedule.values);
}
ReuseAllowed = true;MultiBlockAllowed = true;
}

protected override void ProcessBlock()
{
// This test must match the constructor's, or the stored schedule meets the wrong block function.
bool useInverse = CipherModeValue != System.Security.Cryptography.CipherMode.CFB && !(CipherModeValue == System.Security.Cryptography.CipherMode.OFB);
if (!useInverse)
{
RijndaelCore.EncryptBlock(Register, keySchedule.values, Rounds);
}
else {
RijndaelCore.DecryptBlock(Register, keySchedule.values, Rounds);
}
}

        internal static string GetFullName<T0>(T0 file, System.Int32 selector, System.Int16 seed)
where T0 : System.IO.FileSystemInfo
        {
            return file.FullName;
        }

        internal static string[] SplitText<T0>(T0 text, string[] separators, System.StringSplitOptions options, char selector, System.Int32 seed)
where T0 : class
        {
            // A text that is not a string makes this cast throw InvalidCastException.
            return ((string)(object)text).Split(separators, options);
        }
    }
}
