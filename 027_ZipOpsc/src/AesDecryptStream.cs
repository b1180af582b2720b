using FenreNix;
using System;
using System.IO;
using System.Security.Cryptography;

using ZipOpsc;

namespace ZipOpsc
{

    /**
     * An input stream that decrypts and authenticates the AES-encrypted data
     * of an archive entry.
     */
    internal sealed class AesDecryptStream : ReadStream
    {
        /**
         * The source input stream that is filtered by this stream.
         */
        internal ReadStream BaseStream;

        internal byte[] Salt = null;

        internal byte[] Verifier = new byte[2];

        internal byte[] EncryptionKey = null;

        internal byte[] AuthenticationKey = null;

        internal AesCtrTransform Cipher = null;

        internal AesStrength Header = null;

        internal byte[] Buffer = new byte[16 * 1000];
        internal int BufferPosition = 0;
        internal int BufferLength = 0;

        internal bool FinalBlockRead = false;
        internal long ArchiveSize = 0;
        internal long StreamPosition = 0;

        internal byte[] AuthCode = null;

        internal HmacSha1 Authenticator = null;

        /**
         * Reads the salt and the password verifier from the underlying stream,
         * derives the keys and prepares decryption and authentication.
         *
         * @exception ZipException
         *                if the password is wrong or the keys cannot be created.
         */
        public AesDecryptStream(ReadStream input, byte[] password, int strength, long size, AesKeyMaterial keys)
        {
            try
            {
                BaseStream = input;

                AuthCode = new byte[10];

                Header = new AesStrength(strength);
                Salt = new byte[Header.SaltSize()];

                ReadFully(input, Salt, Header.SaltSize());

                ReadFully(input, Verifier, 2);

                keys.DeriveKeys(password, Salt, Header);

                EncryptionKey = keys.GetEncryptionKey();
                AuthenticationKey = keys.GetAuthKey();

                object verifier = keys.GetPasswordVerifier();

                /* Check the password verifier */
                if (!PemEncoding.BytesEqual(verifier as byte[], Verifier))
                    throw new ZipException(105, "The password is missing or incorrect.");

                Cipher = new AesCtrTransform(EncryptionKey);

                Authenticator = new HmacSha1(AuthenticationKey);

                FileEntry.ResetHash<HashAlgorithm>(Authenticator, '#', 44);
            }
            catch (CryptographicException)
            {
                throw new ZipException(199, "Error creating keys.");
            }

            ArchiveSize = size;
            // The position starts past the salt and the 2-byte verifier, so it counts bytes of the
            // entry's stored data, whose last 10 bytes are the authentication code.
            StreamPosition = Salt.Length + 2; // 2 for password verification
        }

        private int RoundUp(int value, int multiple)
        {
            // Rounds up to the next multiple. For example, RoundUp(37, 16) gives 48.
            int rounded = ((value + (multiple - 1)) / multiple) * multiple;

            return rounded;
        }

        private static void ReadFully(ReadStream input, byte[] data, int length)
        {
            int offset = 0;
            while (offset < length)
            {
                int read = input.Read(data, offset, length - offset);
                if (read <= 0)
                    throw new System.IO.IOException("Unexpected EOF; AES header not found.");
                offset += read;
            }
        }

        private int FillBuffer(int count)
        {

            // Once the whole buffer has been consumed it is reused from the start; partially
            // consumed data is kept in place.
            if (BufferPosition == Buffer.Length)
            {
                BufferPosition = 0;
                BufferLength = 0;
            }


            int start = BufferLength;
            int available = BufferLength - this.BufferPosition;


            if (available >= count)
                return count;

            // After the last read nothing more comes from the source, so only leftover bytes are
            // returned, then -1.
            if (FinalBlockRead)
            {
                if (available > 0)
                    return available;
                else
                    return -1;
            }


            int toRead = 0;
            bool last = false;
            if (BufferLength < Buffer.Length)
            {
                toRead = 1024;
                if (count > toRead + available)
                    toRead = RoundUp(count - available, Cipher.GetBlockSize());

                if (toRead > Buffer.Length - BufferLength)
                    toRead = Buffer.Length - BufferLength;

                // Ten bytes are held back for the trailing authentication code; if this read would
                // reach into them, it is cut to end exactly at the code and marked as the last
                // read. For example, with ArchiveSize 1000, StreamPosition 18 and nothing
                // buffered, toRead becomes 972.
                if (StreamPosition + available + 10 + toRead >= ArchiveSize)
                {
                    // The cast is valid because the preceding check keeps the remaining length
                    // within the space left in the buffer.
                    toRead = (int)(ArchiveSize - available - 10 - StreamPosition);
                    last = true;
                }
            }

            // The base stream may return fewer bytes than asked, so reading loops until the
            // planned amount has arrived.
            while (toRead > 0)
            {
                int read = BaseStream.Read(Buffer, BufferLength, toRead);

                if (read == -1)
                {
                    throw new System.IO.IOException("Unexpected EOF; AES footer not found.");
                }

                toRead -= read;
                BufferLength += read;
            }

            int filled = BufferLength - start;

            if (last)
            {
                this.FinalBlockRead = true;

                // The final read may end mid-block; rounding up lets the cipher work on whole
                // blocks. For example, 37 bytes with a 16-byte block become 48.
                filled = RoundUp(filled, Cipher.GetBlockSize());

                for (int i = 0; i < 10; i++)
                {
                    int value = BaseStream.ReadByte();
                    if (value == -1)
                    {
                        throw new System.IO.IOException("Unexpected end of AES data: could not read footer.");
                    }
                    else
                        AuthCode[i] = (byte)value;
                }
            }

            try
            {
                // The MAC is computed over the ciphertext, so this update must run before the
                // buffer is decrypted in place below.
                CryptoTransformHelper.s<HashAlgorithm>(Authenticator, Buffer, start, BufferLength - start, Buffer, start, 75, 111);


                if (last)
                {
                    ZipOutputStream.H<HashAlgorithm>(Authenticator, ConfigurableBase.EmptyBytes, 0, 0, 461, 470);
                    byte[] computed = (byte[])FenreNix.CryptoHelper.GetHash(Authenticator);
                    // Only the 10 stored bytes are compared against the start of the computed
                    // code.
                    for (int i = 0; i < AuthCode.Length; i++)
                    {
                        if (AuthCode[i] != computed[i])
                            throw new System.IO.IOException("Authentication code mismatch in AES block.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while authenticating, including a mismatch, surfaces as an
                // IOException.
                throw new System.IO.IOException(ZipException.GetMessage(ex));
            }

            Cipher.TransformRange(Buffer, start, filled);

            available = BufferLength - BufferPosition;
            if (available >= count)
                return count;
            return available;
        }

        /**
         * Read the next byte of decrypted data from the input stream.
         *
         * @return the next byte of the input stream, or <code>-1</code>if the
         *         end of the source stream has been reached.
         *
         * @exception IOException
         *                if the data cannot be read or fails authentication.
         */
        public override int ReadByte()
        {
            if (FillBuffer(1) == -1)
                return -1;
            // The stream ends where the 10-byte authentication code begins.
            if (StreamPosition + 10 == ArchiveSize)
                return -1;

            StreamPosition++;
            return Buffer[BufferPosition++];
        }

        /**
         * Reads up to <code>count</code> bytes of decrypted data from the
         * underlying stream.
         *
         *
         * @return the number of bytes read into the output buffer, or
         *         <code>-1</code>if the end of the source stream has been
         *         reached.
         * @exception IOException
         *                if the data cannot be read or fails authentication.
         */
        public override int Read(byte[] buffer, int offset, int count)
        {

            if (count == 0)
                return 0;


            int available = FillBuffer(count);
            if (available == -1)
                return -1;

            ZipUtilities.CopyBlock(Buffer, BufferPosition, buffer, offset, available);
            BufferPosition += available;
            StreamPosition += available;

            return available;
        }
    }
}
