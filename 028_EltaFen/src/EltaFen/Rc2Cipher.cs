/*
 * Runs a SymmetricAlgorithm built as DesCore with PKCS7 padding and a caller-chosen key size. It
 * works either on whole byte arrays or by streaming between StreamAdapter2 objects in buffers of
 * 1000 blocks. Every method first throws CryptographicException when
 * TextProcessorBase.IsInitialized is true. The stream encryptor also feeds the plaintext through
 * optional hash algorithms, giving ciphertext and digests in one pass.
 */
namespace EltaFen
{
    using System;
    using System.Security.Cryptography;

    internal sealed class Rc2Cipher
    {
        public static byte[] Rc2Encrypt(byte[] data, byte[] key, byte[] iv, int keySize)
        {
			#pragma warning disable 618
            if (TextProcessorBase.IsInitialized)
            {
                 throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            ICryptoTransform transform = null;
            SymmetricAlgorithm algorithm = new DesCore();

    		algorithm.KeySize = keySize;
            algorithm.Padding = PaddingMode.PKCS7;
            transform = algorithm.CreateEncryptor(key, iv);
    		byte[] result;

            // The whole array is one final block, so PKCS7 padding is added and the output grows
            // to the next multiple of the block size, by at least one byte.
            result = transform.TransformFinalBlock(data, 0, data.Length);
			#pragma warning restore 618
            return result;
        }

        public static byte[] Rc2Decrypt(byte[] data, byte[] key, byte[] iv, int keySize)
        {
			#pragma warning disable 618
            if (TextProcessorBase.IsInitialized)
            {
                 throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            ICryptoTransform transform = null;
            SymmetricAlgorithm algorithm = new DesCore();

            algorithm.KeySize = keySize;
            algorithm.Padding = PaddingMode.PKCS7;
            transform = algorithm.CreateDecryptor(key, iv);
            byte[] result;

            // Decryption strips the PKCS7 padding, so input must be whole blocks ending in valid
            // padding.
            result = transform.TransformFinalBlock(data, 0, data.Length);
			#pragma warning restore 618
            return result;
        }

        public static void TransformStreamWithHashes(byte[] prefix, StreamAdapter2 source, StreamAdapter2 destination, byte[] key, byte[] iv, int keySize, HashAlgorithm[] hashes)
        {
			#pragma warning disable 618
            if (TextProcessorBase.IsInitialized)
            {
                 throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            ICryptoTransform transform = null;
            SymmetricAlgorithm algorithm = new DesCore();

            algorithm.KeySize = keySize;
            algorithm.Padding = PaddingMode.PKCS7;
            transform = algorithm.CreateEncryptor(key, iv);
            byte[] input = new byte[transform.InputBlockSize * 1000];
            byte[] output = new byte[transform.OutputBlockSize * 1000];
            int numRead = 0;
            int outBytes = 0;
            // Prefix bytes sit at the start of the first buffer and count as already read, so they
            // are encrypted and hashed ahead of source data. The prefix must fit in the 1000-block
            // buffer.
            if (prefix.Length > 0)
            {
                Array.Copy(prefix, input, prefix.Length);
                numRead = prefix.Length;
            }
            for (int ii = 0; ii < hashes.Length; ii++)
            {
                if (hashes[ii] != null)
                {
                    hashes[ii].Initialize();
                }
            }
            // Math.Max turns the -1 end marker into 0. Only a full buffer goes through
            // TransformBlock and the hashes; the first pass that leaves it short ends the loop,
            // and its bytes go to TransformFinalBlock. Example: with an 8-byte block the buffer
            // holds 8000 bytes, so 20000 source bytes, read in full buffers, give two full buffers
            // and then a final 4000 bytes plus padding.
            while ((numRead = numRead + Math.Max(source.Read(input, numRead, input.Length - numRead), 0)) > 0)
            {
                if (numRead == input.Length)
                {
                    outBytes = transform.TransformBlock(input, 0, numRead, output, 0);
                    for (int ii = 0; ii < hashes.Length; ii++)
                    {
                        if (hashes[ii] != null)
                        {
                            // The hashes see the plaintext in input, not the ciphertext.
                            hashes[ii].TransformBlock(input, 0, numRead, input, 0);
                        }
                    }
                    destination.WriteBytes(output, 0, outBytes);
                }
                else
                {
                    break;
                }
                numRead = 0;
            }
            destination.Write(transform.TransformFinalBlock(input, 0, numRead));
            // Each non-null hash is finished with the same tail bytes, so its result covers the
            // prefix plus all source bytes.
            for (int ii = 0; ii < hashes.Length; ii++)
            {
                if (hashes[ii] != null)
                {
                    hashes[ii].TransformFinalBlock(input, 0, numRead);
                }
            }
			#pragma warning restore 618
        }

        public static void TransformStream(StreamAdapter2 source, StreamAdapter2 destination, byte[] key, byte[] iv, int keySize)
        {
			#pragma warning disable 618
            if (TextProcessorBase.IsInitialized)
            {
                 throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            ICryptoTransform transform = null;
            SymmetricAlgorithm algorithm = new DesCore();

            algorithm.KeySize = keySize;
            algorithm.Padding = PaddingMode.PKCS7;
            transform = algorithm.CreateDecryptor(key, iv);
            byte[] input = new byte[transform.InputBlockSize * 1000];
            int numRead = 0;
            // Full buffers are decrypted block by block. A short read or end of stream leaves
            // numRead for the final call, where -1 is mapped to 0.
            while ((numRead = source.Read(input)) > 0)
            {
                byte[] output = new byte[transform.OutputBlockSize * 1000];
                if (numRead == input.Length)
                {
                    int outBytes = transform.TransformBlock(input, 0, numRead, output, 0);
                    destination.WriteBytes(output, 0, outBytes);
                }
                else
                {
                    break;
                }
            }
            destination.Write(transform.TransformFinalBlock(input, 0, numRead == -1 ? 0 : numRead));
			#pragma warning restore 618
        }

        public static int GetInputBlockSize(byte[] key, byte[] iv, int keySize)
        {
			#pragma warning disable 618
            if (TextProcessorBase.IsInitialized)
            {
                 throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            ICryptoTransform transform = null;
            SymmetricAlgorithm algorithm = new DesCore();

            algorithm.KeySize = keySize;
            algorithm.Padding = PaddingMode.PKCS7;
			#pragma warning restore 618
            transform = algorithm.CreateEncryptor(key, iv);

            // This is the unit one TransformBlock call works in, which the stream methods multiply
            // by 1000 for their buffers.
            int blockSize = transform.InputBlockSize;
            return blockSize;
        }
    }
}
