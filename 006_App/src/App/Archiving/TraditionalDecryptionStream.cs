/*
 * Undoes the traditional ZIP byte cipher over an inner stream. Each ciphertext byte is XORed with
 * cipherKeys.Kp(), and the resulting plain byte is fed to cipherKeys.KK, so bytes must be
 * decrypted strictly in order. The constructor consumes the 12-byte encryption header before any
 * data is read, and the last byte of that header doubles as the password check.
 */
namespace App.Archiving {
sealed class TraditionalDecryptionStream: ManagedStream 
    {
        internal ManagedStream innerStream;
        internal CipherKeys cipherKeys;
        internal long crcValue;
        internal long lastModifiedValue;

        public TraditionalDecryptionStream (ManagedStream input, byte[] password, long crc, long lastModified)
        {
            this.innerStream = input;
            cipherKeys = new CipherKeys (password);
            crcValue = crc;
            this.lastModifiedValue = lastModified;
            this.ReadEncryptionHeader ();
        }

        private void ReadEncryptionHeader ()
        {
            for (int index = 0; index < 12; index++)
            {
                int num = this.innerStream.ReadByte();
                // Once decrypted, the last header byte must equal either bits 24–31 of the CRC or
                // bits 8–15 of the last-modified value; matching neither raises error 105.
                if (index == 11)
                {
                    byte num1 = (byte)(num ^ cipherKeys.Kp());
                    byte num2 = (byte)(this.crcValue >> 24);
                    byte num3 = (byte) (this.lastModifiedValue >> 8);
                    if (num1 != num2 && num1 != num3)
                        throw new ProviderException(105, 
                            "The password supplied is incorrect.");
                }
                cipherKeys.KK((byte)(num ^ cipherKeys.Kp()));
            }
        }

        public override int ReadByte()
        {
            int num = this.innerStream.ReadByte();
            int result;
            if (num == -1)
            {
                result = -1;
            }
            else 
            {
                int num1 = num & 255 ^ cipherKeys.Kp();
                cipherKeys.KK((byte) num1);
                result = num1 & 255;
            }
            return result;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int num = this.innerStream.Read(buffer, offset, count);
            for (int index = 0; index < num; index++)
            {
                // Decrypts in place over only the num bytes actually read, then feeds each plain
                // byte to KK.
                buffer[offset + index] = (byte)((int)buffer[offset + index] & 255 ^ cipherKeys.Kp());
                cipherKeys.KK(buffer[offset + index]);
            }
            return num;
        }
    }
}
