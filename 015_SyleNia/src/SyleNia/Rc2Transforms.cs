/*
 * Runs byte arrays and streams through a symmetric transform that every public method builds the
 * same way. Each first throws a CryptographicException naming RC2 when
 * SessionBase.UseFallbackCharset is set. It then creates a YA, sets the key size through
 * BitWriter.ConfigureKeySize and PKCS7 padding through BitWriter.ConfigurePadding, and obtains an
 * ICryptoTransform from key and iv via IntParser.D or TimeRecord.CreateDecryptorFor. The array
 * methods transform everything in one TransformFinalBlock call. The stream methods move data in
 * chunks of 1000 input blocks and end with a final block; one of them also feeds the untransformed
 * input to hash algorithms.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SyleNia
{
    internal sealed class Rc2Transforms
    {
        /// <summary>
        /// Transforms all of data in a single TransformFinalBlock call, so data must hold the whole
        /// message rather than a piece of it.
        /// </summary>
        public static byte[] DecryptRc2(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (SessionBase.UseFallbackCharset)
            {
                throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            object transform = null;
            IDisposable algorithm = new YA();
            BitWriter.ConfigureKeySize((SymmetricAlgorithm)(YA)algorithm, keySize, '\u023e', '\u0266');
            BitWriter.ConfigurePadding((SymmetricAlgorithm)algorithm, PaddingMode.PKCS7, 803, 780);
            transform = IntParser.D((SymmetricAlgorithm)algorithm, key, iv, 551, '\u0203');
            byte[] result = ((ICryptoTransform)transform).TransformFinalBlock(data, 0, data.Length);
            return result;
        }

        /// <summary>
        /// Same setup as DecryptRc2, except that the transform comes from
        /// TimeRecord.CreateDecryptorFor; the whole array again goes through one
        /// TransformFinalBlock call.
        /// </summary>
        public static byte[] EncryptRc2(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (SessionBase.UseFallbackCharset)
            {
                throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            IDisposable transform;
            IDisposable algorithm;
            byte[] result;
            transform = null;
            algorithm = new YA();
            BitWriter.ConfigureKeySize((SymmetricAlgorithm)algorithm, keySize, '\u018a', '\u01d2');
            BitWriter.ConfigurePadding((SymmetricAlgorithm)algorithm, PaddingMode.PKCS7, 300, 259);
            transform = TimeRecord.CreateDecryptorFor((SymmetricAlgorithm)algorithm, key, iv, 83, 'd');
            result = ((ICryptoTransform)transform).TransformFinalBlock(data, 0, data.Length);
            return result;
        }

        public static void EncryptStreamWithHashes(byte[] prefix, ByteStream input, ByteStream output, byte[] key, byte[] iv, int keySize, HashAlgorithm[] hashes)
        {
            if (SessionBase.UseFallbackCharset)
            {
                throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            IDisposable transform;
            object algorithm;
            byte[] inputBuffer, outputBuffer;
            int inputLength, outputLength, index;
            transform = null;
            algorithm = new YA();
            BitWriter.ConfigureKeySize((SymmetricAlgorithm)(algorithm as SymmetricAlgorithm), keySize, '\u00b2', '\u00ea');
            BitWriter.ConfigurePadding((SymmetricAlgorithm)(algorithm as SymmetricAlgorithm), PaddingMode.PKCS7, 957, 914);
            transform = IntParser.D((SymmetricAlgorithm)algorithm, key, iv, 242, '\u00d6');
            // Each buffer holds 1000 blocks, so every TransformBlock call covers a whole number of
            // input blocks; the output buffer is sized by OutputBlockSize so it can take the
            // transformed chunk.
            inputBuffer = new byte[((ICryptoTransform)transform).InputBlockSize * 1000];
            outputBuffer = new byte[((ICryptoTransform)transform).OutputBlockSize * 1000];
            inputLength = 0;
            outputLength = 0;
            // inputLength starts at the prefix length, so the first read appends after the prefix,
            // and the prefix is transformed and hashed together with the stream data.
            if (prefix.Length > 0)
            {
                SetOfValues.h((byte[])prefix, (byte[])inputBuffer, prefix.Length, '\u03d2', 963);
                inputLength = prefix.Length;
            }
            // Each non-null hash is initialized before any data reaches it; null entries are
            // skipped here and in every later hash loop.
            for (index = 0; index < hashes.Length; index++)
            {
                if (hashes[index] != null)
                {
                    TextHelpers.InitializeHash(hashes[index], 618, 515);
                }
            }
            // Math.Max turns a -1 end-of-stream result into zero added bytes. Only a completely
            // full buffer goes through TransformBlock; a short buffer breaks out, and its bytes go
            // to the final blocks below. Example with an 8-byte input block: the buffer is 8000
            // bytes, and 20000 input bytes read in full chunks give two TransformBlock calls and a
            // final block of 4000 bytes. Input ending exactly on a buffer boundary leaves a final
            // block of zero bytes.
            while ((inputLength += Math.Max(0, input.Read(inputBuffer, inputLength, inputBuffer.Length - inputLength))) > 0)
            {
                if (inputLength != inputBuffer.Length)
                {
                    break;
                }
                outputLength = ((ICryptoTransform)transform).TransformBlock(inputBuffer, 0, inputLength, outputBuffer, 0);
                for (index = 0; index < hashes.Length; index++)
                {
                    if (hashes[index] != null)
                    {
                        // Hashes are fed inputBuffer, the bytes before transformation, not
                        // outputBuffer.
                        HashComputer.y(hashes[index], inputBuffer, 0, inputLength, inputBuffer, 0, 675, 765);
                    }
                }
                output.e(outputBuffer, 0, outputLength);
                // Reset so that the next read fills the buffer from its start.
                inputLength = 0;
            }
            // Transforms whatever remained after the last full buffer, even zero bytes; the hashes
            // are then finished over those same bytes, so together they cover the entire input.
            output.eC(((ICryptoTransform)transform).TransformFinalBlock(inputBuffer, 0, inputLength == -1 ? 0 : inputLength));
            for (index = 0; index < hashes.Length; index++)
            {
                if (hashes[index] != null)
                {
                    hashes[index].TransformFinalBlock(inputBuffer, 0, inputLength == -1 ? 0 : inputLength);
                }
            }
        }

        /// <summary>
        /// Same chunked scheme as EncryptStreamWithHashes, but with no prefix or hashes, using the
        /// TimeRecord.CreateDecryptorFor transform and filling the buffer through input.ee.
        /// </summary>
        public static void EncryptToStream(ByteStream input, ByteStream output, byte[] key, byte[] iv, int keySize)
        {
            if (SessionBase.UseFallbackCharset)
            {
                throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            IDisposable transform;
            object algorithm, inputBuffer;
            int readLength;
            object outputBuffer;
            int outputLength;
            transform = null;
            algorithm = new YA();
            BitWriter.ConfigureKeySize((SymmetricAlgorithm)(algorithm as SymmetricAlgorithm), keySize, '\u0108', '\u0150');
            BitWriter.ConfigurePadding((SymmetricAlgorithm)algorithm, PaddingMode.PKCS7, 336, 383);
            transform = TimeRecord.CreateDecryptorFor((SymmetricAlgorithm)algorithm, key, iv, 396, '\u01bb');
            inputBuffer = new byte[((ICryptoTransform)transform).InputBlockSize * 1000];
            readLength = 0;
            // The loop continues only while a read returns exactly a full buffer, and a fresh
            // output buffer is made for each chunk. A shorter positive count breaks out and goes
            // to TransformFinalBlock. A count of zero or less ends the loop, and -1 is passed on
            // as zero bytes.
            while ((readLength = input.ee(inputBuffer as byte[])) > 0)
            {
                outputBuffer = new byte[((ICryptoTransform)transform).OutputBlockSize * 1000];
                if (readLength == ((byte[])inputBuffer).Length)
                {
                    outputLength = ((ICryptoTransform)transform).TransformBlock(inputBuffer as byte[], 0, readLength, outputBuffer as byte[], 0);
                    output.e((byte[])outputBuffer, 0, outputLength);
                }
                else
                {
                    break;
                }
            }
            output.eC(((ICryptoTransform)transform).TransformFinalBlock(inputBuffer as byte[], 0, readLength == -1 ? 0 : readLength));
        }

        /// <summary>
        /// Builds the transform exactly as the other methods do and reports its InputBlockSize, the
        /// unit the stream methods multiply by 1000 to size their buffers.
        /// </summary>
        public static int GetInputBlockSize(byte[] key, byte[] iv, int keySize)
        {
            if (SessionBase.UseFallbackCharset)
            {
                throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            IDisposable transform;
            object algorithm;
            int blockSize;
            transform = null;
            algorithm = new YA();
            BitWriter.ConfigureKeySize((SymmetricAlgorithm)(algorithm as SymmetricAlgorithm), keySize, '\u001a', '\u0042');
            BitWriter.ConfigurePadding((SymmetricAlgorithm)(algorithm as SymmetricAlgorithm), PaddingMode.PKCS7, 387, 428);
            transform = IntParser.D((SymmetricAlgorithm)algorithm, key, iv, 579, '\u0267');
            blockSize = ((ICryptoTransform)transform).InputBlockSize;
            return blockSize;
        }

        /// <summary>
        /// Returns the certificate's Issuer distinguished name.
        /// </summary>
        internal static string GetIssuer<T0>(T0 certificate, int first, int second) where T0 : X509Certificate
        {
            return certificate.Issuer;
        }

        /// <summary>
        /// Holds a label, a text and an enabled flag with no behavior of its own; a new instance
        /// has null strings and false.
        /// </summary>
        internal sealed class Rc2StateBag
        {
            internal string Label;
            internal string Text;
            internal bool IsEnabled;

            internal Rc2StateBag()
            {
            }
        }

        /// <summary>
        /// Holds one RSAParameters value; in a new instance all of its byte-array fields are null.
        /// </summary>
        internal sealed class RsaKeyHolder
        {
            internal RSAParameters Parameters;

            internal RsaKeyHolder()
            {
            }
        }
    }
}
