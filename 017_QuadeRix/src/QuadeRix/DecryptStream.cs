/*
 * Decrypts a length-limited encrypted payload read from another StreamWrapper and hands out the
 * plaintext byte by byte. The constructor parses a little-endian header (IV, header size, key
 * size, flags, a stored key and a verifier). It derives a key from the password hash, decrypts the
 * stored key with it, then derives the session key from the IV and that decrypted data, leaving a
 * CBC transform in context. ReadByte and ReadBlock then take bytes from outputBuffer, which
 * FillBuffer refills from 64 KiB chunks of ciphertext, finishing the transform once the byte count
 * reaches remainingLength. The header must be fully consumed in the constructor before any read,
 * because both use context.cipherSource.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using QuadeRix;
namespace QuadeRix {
    internal sealed class DecryptStream : StreamWrapper
    {
        /// <summary>
        /// Starts as the length passed in; once the header is subtracted, it is the ciphertext byte
        /// count FillBuffer waits for before calling TransformFinalBlock.
        /// </summary>
        private long remainingLength;
        /// <summary>
        /// Number of valid bytes in outputBuffer; context.position runs from 0 up to it.
        /// </summary>
        private int outputLength;
        /// <summary>
        /// Running count of ciphertext bytes FillBuffer has read from the source, compared with
        /// remainingLength.
        /// </summary>
        private int totalRead;
        private byte[] outputBuffer;
        private NameValuePair4.CryptoContext context;

        /// <summary>
        /// Reads the whole header from source, so source must sit at the header start; length
        /// counts header and payload together.
        /// </summary>
        public DecryptStream (StreamWrapper source, byte[] password, long length) {
            context = new NameValuePair4.CryptoContext();
            context.algorithm = null as SymmetricAlgorithm;
            context.transform = (ICryptoTransform) null;
            remainingLength = 0L;
            outputLength = 0;
            context.position = 0;
            totalRead = 0;
            this.outputBuffer = null;
            try {
                context.cipherSource = source;
                remainingLength = length;
                // The IV comes first, after its two-byte length, followed by a four-byte header
                // size.
                var ivLength = ReadUInt16();
                var iv = new byte[ivLength];
                source.ReadBlock(iv, 0, iv.Length);
                var headerSize = ReadUInt32();
                // The 6 covers the two-byte IV length and the four-byte header size just read. For
                // example, length 1000 with a 16-byte IV and a 100-byte header leaves 1000 - 122 =
                // 878 ciphertext bytes, which assumes the fields read below fill exactly
                // headerSize bytes.
                remainingLength -= 6 + ivLength + headerSize;
                var version = ReadUInt16();
                var algorithmId = ReadUInt16();
                var keyBits = ReadUInt16();
                var flags = ReadUInt16();
                // Only headers with bit 0 of flags set are handled; the catch below turns this 702
                // into 199.
                if ((flags & 1) != 1) {
                    throw new ConnectionException(702, "Not implemented.");
                }

                var encryptedKeyLength = ReadUInt16();
                var encryptedKey = new byte[encryptedKeyLength];
                source.ReadBlock(encryptedKey, 0, encryptedKey.Length);
                // These four bytes are read and dropped so the stream is positioned at the
                // verifier length.
                var reserved = new byte[4];
                source.ReadBlock(reserved, 0, reserved.Length);
                var verifierLength = ReadUInt16();
                var verifier = new byte[verifierLength];
                source.ReadBlock(verifier, 0, verifier.Length);
                context.algorithm = CryptoHelper.CreateSymmetricAlgorithm("aes");
                CryptoHelper.SetMode(context.algorithm, CipherMode.CBC);
                var hash = new Hash160Algorithm();
                // The password key: the hash is initialised, fed every password byte and
                // finalised, then expanded by DeriveKey and cut to keyBits / 8 bytes, e.g. 16
                // bytes for 128 key bits.
                SshClient2.InitializeHash<HashAlgorithm>(hash, 155, 'ã');
                MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(hash, password, 0, password.Length, 360, 299);
                var hashValue = HashFinalizer.GetHash<HashAlgorithm>(hash, '˔', 'ʄ');
                var passwordKey = EncodingHelper.SliceBytes(this.DeriveKey((byte[]) (object) hashValue), 0, keyBits / 8);
                context.transform = CipherRunner.CreateTransform<SymmetricAlgorithm>(context.algorithm, (byte[]) passwordKey, iv, 'ɋ', 517) as
                    ICryptoTransform;
                // The whole stored key is decrypted in one call with the password key and the
                // header IV.
                var sessionKeyData = context.transform.TransformFinalBlock(encryptedKey, 0, encryptedKey.Length);
                // The session key hashes the IV and then the decrypted key data without its last
                // 16 bytes, and is expanded and cut the same way; data shorter than 16 bytes fails
                // here and surfaces as error 199.
                SshClient2.InitializeHash<HashAlgorithm>(hash, 46, 'V');
                ProviderCommand.TransformChunk<HashAlgorithm>(hash, iv, 0, iv.Length, iv, 0, 533, 621);
                MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(hash, sessionKeyData, 0, sessionKeyData.Length - 16, 202, 137);
                hashValue = HashFinalizer.GetHash<HashAlgorithm>(hash, 'Ϫ', 'κ');
                var sessionKey = EncodingHelper.SliceBytes(this.DeriveKey((byte[]) (object) hashValue), 0, keyBits / 8);
                // This transform replaces the password one and stays in context for FillBuffer, so
                // the verifier runs through it first and the payload follows on the same object,
                // not on a fresh one.
                context.transform = CipherRunner.CreateTransform<SymmetricAlgorithm>(context.algorithm, (byte[]) sessionKey, iv, 'Â', 140) as ICryptoTransform;
                context.transform.TransformBlock(verifier, 0, verifier.Length, verifier, 0);
            } catch (Exception) {
                throw new ConnectionException(199, "Error creating keys.");
            }
        }

        /// <summary>
        /// Expands a hash to twice its length. The first half is the hash of a 64-byte block of 54s
        /// with hashValue XORed into its start; the second half is the same with 92s. A 20-byte
        /// hash therefore yields 40 bytes, and hashValue bytes past 64 are ignored.
        /// </summary>
        private byte[] DeriveKey(byte[] hashValue) {
            var derived = new byte[hashValue.Length * 2];
            try {
                var pad = new byte[64];
                for (var index = 0; index < pad.Length; index++) {
                    pad[index] = 54;
                    if (index < hashValue.Length) {
                        pad[index] ^= hashValue[index];
                    }
                }

                var hash = new Hash160Algorithm();
                var innerHash = HashComputer.ComputeHash<HashAlgorithm>(hash, pad, 342, 259);
                UtilityHelpers.CopyArray((object) innerHash as byte[], 0, derived, 0, ((byte[]) (object) innerHash).Length);
                pad = new byte[64];
                for (var index = 0; index < pad.Length; index++) {
                    pad[index] = 92;
                    if (index < hashValue.Length) {
                        pad[index] ^= hashValue[index];
                    }
                }

                var outerHash = HashComputer.ComputeHash<HashAlgorithm>(hash, pad, 885, 800);
                UtilityHelpers.CopyArray((object) outerHash as byte[], 0, derived, ((byte[]) (object) innerHash).Length, ((byte[]) (object) outerHash).Length);
            } catch (Exception) {
                throw new ConnectionException(199, "Error creating keys.");
            }

            var result = derived;
            return result;
        }

        private int ReadUInt16() {
            var value = ReadLittleEndian(2);
            return value;
        }

        private int ReadUInt32() {
            var value = ReadLittleEndian(4);
            return value;
        }

        /// <summary>
        /// Reads size bytes straight from the source, one ReadByte at a time, and is used only for
        /// header fields; it fails with IOException if the source ends early.
        /// </summary>
        private int ReadLittleEndian(int size) {
            var bytes = new byte[size];
            var index = 0;
            while (index < size) {
                var next = context.cipherSource.ReadByte();
                if (next == -1) {
                    throw new IOException("Could not read from underlying input stream.");
                }

                bytes[index] = (byte) next;
                index++;
            }

            var value = ToLittleEndianInt(bytes, 0, size);
            return value;
        }

        /// <summary>
        /// Combines bytes from the last back to the first, so the first byte is least significant:
        /// {0x34, 0x12} gives 0x1234. A four-byte value with its top bit set comes out negative.
        /// </summary>
        private int ToLittleEndianInt(byte[] bytes, int offset, int size) {
            var value = 0;
            var index = size - 1;
            while (index >= 0) {
                value = (value << 8) + (bytes[offset + index] & 255);
                index--;
            }

            var result = value;
            return result;
        }

        /// <summary>
        /// Fills target from the decrypted stream; it returns fewer than count only when the
        /// plaintext ends, and 0 if it had already ended.
        /// </summary>
        public override int ReadBlock(byte[] target, int offset, int count) {
            var read = 0;
            while (read < count) {
                var next = ReadByte();
                if (next == -1) {
                    break;
                }

                target[offset + read] = (byte) next;
                read++;
            }

            var result = read;
            return result;
        }

        /// <summary>
        /// Once outputBuffer is used up, the position resets and FillBuffer decrypts the next
        /// chunk; masking returns bytes as 0..255, so -1 only ever signals the end.
        /// </summary>
        public override int ReadByte() {
            if (context.position >= outputLength) {
                context.position = 0;
                if (!FillBuffer()) {
                    return -1;
                }
            }

            var value = this.outputBuffer[context.position++] & 255;
            return value;
        }

        /// <summary>
        /// Reads up to 65536 ciphertext bytes. When totalRead reaches remainingLength, the chunk
        /// goes through TransformFinalBlock; before that, TransformBlock keeps the transform open
        /// for the next chunk.
        /// </summary>
        private bool FillBuffer() {
            var input = new byte[65536];
            var read = context.cipherSource.ReadBlock(input, 0, input.Length);
            if (read < 0) {
                return false;
            }

            totalRead += read;
            if (totalRead == remainingLength) {
                try {
                    this.outputBuffer = context.transform.TransformFinalBlock(input, 0, read);
                } catch (Exception) {
                    throw new ConnectionException(199, "Error decrypting data.");
                }

                outputLength = this.outputBuffer.Length;
            }
            else {
                // 65552 is 65536 plus one 16-byte AES block, leaving room for a block the
                // decrypting transform may hold back in one call and release in the next.
                this.outputBuffer = new byte[65552];
                try {
                    outputLength = context.transform.TransformBlock(input, 0, read, this.outputBuffer, 0);
                } catch (Exception) {
                    throw new ConnectionException(199, "Error decrypting data.");
                }
            }

            return true;
        }
    }
}
