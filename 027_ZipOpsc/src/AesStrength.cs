/*
 * Maps an AES strength code to key and salt lengths in bytes, which callers read through KeySize
 * and SaltSize.
 */
using System.IO;

namespace ZipOpsc
{
    sealed class AesStrength
    {
        StrengthParameters parameters;

        public int KeySize()
        {
            return parameters.KeyLength;
        }

        public int SaltSize()
        {
            return parameters.SaltLength;
        }

        public AesStrength(int strength)
        {
            parameters = new StrengthParameters();

            parameters.KeyLength = 0;
            parameters.SaltLength = 0;

            if ((strength == 3))
            {
                this.parameters.KeyLength = 32;
            }
            else if ((strength == 2))
            {
                this.parameters.KeyLength = 24;
            }
            else if ((strength == 1))
            {
                this.parameters.KeyLength = 16;
            }
            else
            {
                throw new IOException("Unknown level of AES encryption strength.");
            }
            // The salt is half the key, so codes 1, 2 and 3 give keys of 16, 24 and 32 bytes and
            // salts of 8, 12 and 16; any other code has already thrown above.
            this.parameters.SaltLength = (this.parameters.KeyLength / 2);
        }
    }
}
