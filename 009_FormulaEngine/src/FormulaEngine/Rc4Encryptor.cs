/*
 * Encrypts by XORing dgg in place with an RC4 keystream whose S and counter state carries over
 * between EncryptCore calls, matching Rc4Decryptor for the same key.
 */
#region

using System.Security.Cryptography;

#endregion

namespace FormulaEngine
{
    internal sealed class Rc4Encryptor : BlockCipherBase
    {
        #region Fields and Constructors

        private int[] S;
        private int[] counter;

        internal Rc4Encryptor(byte[] rgbKey, byte[] rgbIV, CipherMode m, PaddingMode p) : base(rgbIV, 8, 8, m, p)
        {
            S = Rc4Core.CreateSBox(rgbKey);
            // The indices start at zero, so each new instance begins the keystream at its first
            // byte.
            counter = new[] {0, 0};
            dgk = true;
            dgc = true;
            dgd = true;
        }

        #endregion

        protected override void EncryptCore()
        {
            Rc4Core.XorWithKeystream(dgg, S, counter);
        }
    }
}
