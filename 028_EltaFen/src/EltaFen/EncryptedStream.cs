/*
 * Decrypts an archive entry's payload as it is read. The constructor parses a little-endian header
 * from the wrapped stream and hashes the password into a key that decrypts an embedded record. It
 * then derives a second key from the IV and that record, and leaves the resulting decryptor in
 * state.H. Read and ReadByte take bytes one at a time from a decrypted buffer that FillBuffer
 * refills in chunks of up to 65536 bytes. FillBuffer switches to TransformFinalBlock once its
 * running byte count equals state.n. ReadByte advances state.e and compares it with state.U, which
 * FillBuffer sets to the count of bytes in the buffer.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EltaFen {
    internal sealed class EncryptedStream : StreamAdapter2 {
        /// <summary>
        /// Wrapped source; the constructor parses the header from it, and FillBuffer later reads
        /// encrypted chunks from it.
        /// </summary>
        private StreamAdapter2 input;

        /// <summary>
        /// Running total of encrypted bytes FillBuffer has taken from input; when it equals
        /// state.n, the chunk is finalized instead of streamed.
        /// </summary>
        private int bytesRead;

        /// <summary>
        /// Decrypted bytes of the latest chunk; null until the first FillBuffer call.
        /// </summary>
        private byte[] output;

        private FeedState.Q state = new FeedState.Q();

        /// <summary>
        /// Expects length to be the full size of the encrypted entry, header included, and the
        /// header fields to arrive in the order read below.
        /// </summary>
        public EncryptedStream(StreamAdapter2 stream, byte[] password, long length) {
            this.Cipher = null;
            this.state.H = null;
            this.state.n = 0L;
            this.state.U = 0;
            this.state.e = 0;
            this.bytesRead = 0;
            this.output = null;
            // Any failure below, including the 702 thrown when the password flag is missing,
            // reaches callers as ArchiveException 199, because the catch wraps every exception.
            try {
                this.input = stream;
                this.state.n = length;
                int ivLength = this.ReadUInt16();
                byte[] iv = new byte[ivLength];
                stream.Read(iv, 0, iv.Length);
                int headerLength = this.ReadUInt32();
                // The 6 covers the 2-byte IV length field and the 4-byte header length field; e.g.
                // length 1000, a 16-byte IV and headerLength 100 leave state.n = 878.
                this.state.n -= 6 + ivLength + headerLength;
                this.ReadUInt16();
                this.ReadUInt16();
                // bitLength / 8 is the number of bytes kept from each derived key, e.g. 256 keeps
                // 32.
                int bitLength = this.ReadUInt16();
                int flags = this.ReadUInt16();
                // Only bit 0 of flags is examined.
                bool passwordRequired = (flags & 1) == 1;
                if (!passwordRequired) {
                    throw new ArchiveException(702, "Not implemented.");
                }
                int recordLength = this.ReadUInt16();
                byte[] record = new byte[recordLength];
                stream.Read(record, 0, record.Length);
                byte[] reserved = new byte[4];
                stream.Read(reserved, 0, reserved.Length);
                int verifyLength = this.ReadUInt16();
                byte[] verifyData = new byte[verifyLength];
                stream.Read(verifyData, 0, verifyData.Length);
                this.Cipher = KeyUtility.J("aes");
                KeyUtility.c(this.Cipher, CipherMode.CBC);
                // First stage: hash the password, expand the hash with DeriveKey, and use the
                // result with the IV to decrypt record into sessionData.
                Sha1Algorithm sha = new Sha1Algorithm();
                DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(sha, 25, 35);
                MatchElement.HashBytes<HashAlgorithm>(sha, password, 0, password.Length, 135, 'ó');
                byte[] hash = CombinedHashAlgorithm.ReadHashBytes<HashAlgorithm>(sha, 586, 513);
                byte[] masterKey = CertificateCodec.CopyBytesRange(this.DeriveKey(hash), 0, bitLength / 8);
                this.state.H = RestrictBlock.CreateDecryptor<SymmetricAlgorithm>(this.Cipher, masterKey, iv, 552, 'ɽ') as ICryptoTransform;
                byte[] sessionData = this.state.H.TransformFinalBlock(record, 0, record.Length);
                // Second stage hashes the IV followed by sessionData without its last 16 bytes; a
                // sessionData shorter than 16 bytes makes that count negative and ends in
                // exception 199.
                DigestAlgorithmIdentifier.ResetHash<HashAlgorithm>(sha, 0, 58);
                DigestAlgorithmIdentifiers.TransformBlock<HashAlgorithm>(sha, iv, 0, iv.Length, iv, 0, 'ǆ', 389);
                MatchElement.HashBytes<HashAlgorithm>(sha, sessionData, 0, sessionData.Length - 16, 498, 'Ɔ');
                hash = CombinedHashAlgorithm.ReadHashBytes<HashAlgorithm>(sha, 286, 341);
                byte[] fileKey = CertificateCodec.CopyBytesRange(this.DeriveKey(hash), 0, bitLength / 8);
                // This decryptor replaces the first one and is the transform FillBuffer uses for
                // the payload.
                this.state.H = RestrictBlock.CreateDecryptor<SymmetricAlgorithm>(this.Cipher, fileKey, iv, 559, 'ɺ') as ICryptoTransform;
                // verifyData is decrypted in place through the same transform before any payload
                // byte is read.
                this.state.H.TransformBlock(verifyData, 0, verifyData.Length, verifyData, 0);
            } catch (Exception) {
                throw new ArchiveException(199, "Error creating keys.");
            }
        }

        /// <summary>
        /// Builds two 64-byte pads, 0x36 and then 0x5C, each XORed with the hash, digests each pad,
        /// and places the digests one after the other; hash bytes past the 64th never enter a pad.
        /// With a 20-byte hash and 20-byte digests the result is 40 bytes, of which a bitLength of
        /// 256 keeps 32.
        /// </summary>
        private byte[] DeriveKey(byte[] hash) {
            byte[] result = new byte[hash.Length * 2];
            try {
                byte[] pad = new byte[64];
                for (int i = 0; i < pad.Length; i++) {
                    pad[i] = 54;
                    if (i < hash.Length) {
                        pad[i] ^= hash[i];
                    }
                }
                Sha1Algorithm sha = new Sha1Algorithm();
                byte[] first = HashComputer.ComputeDigest<HashAlgorithm>(sha, pad, '˔', 765);
                ArrayCopier.w(first, 0, result, 0, first.Length);
                pad = new byte[64];
                for (int i = 0; i < pad.Length; i++) {
                    pad[i] = 92;
                    if (i < hash.Length) {
                        pad[i] ^= hash[i];
                    }
                }
                byte[] second = HashComputer.ComputeDigest<HashAlgorithm>(sha, pad, 'ˆ', 751);
                ArrayCopier.w(second, 0, result, first.Length, second.Length);
            } catch (Exception) {
                throw new ArchiveException(199, "Error creating keys.");
            }
            return result;
        }

        private int ReadUInt16() {
            return this.ReadLittleEndian(2);
        }

        private int ReadUInt32() {
            return this.ReadLittleEndian(4);
        }

        /// <summary>
        /// Throws IOException if the input ends before count bytes arrive.
        /// </summary>
        private int ReadLittleEndian(int count) {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++) {
                int value = this.input.ReadByte();
                if (value == -1) {
                    throw new IOException("Could not read from underlying input stream.");
                }
                bytes[i] = (byte)value;
            }
            return this.ToInt(bytes, 0, count);
        }

        /// <summary>
        /// Treats the bytes as little-endian by walking from the last byte to the first: {0x34,
        /// 0x12} gives 0x1234. Four bytes with the top bit set give a negative int.
        /// </summary>
        private int ToInt(byte[] bytes, int offset, int count) {
            int value = 0;
            for (int i = count - 1; i >= 0; i--) {
                value = (value << 8) + (bytes[offset + i] & 0xFF);
            }
            return value;
        }

        /// <summary>
        /// Returns fewer than count bytes only when ReadByte reports -1.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) {
            int read = 0;
            while (read < count) {
                int value = this.ReadByte();
                if (value == -1) {
                    break;
                }
                buffer[offset + read] = (byte)value;
                read++;
            }
            return read;
        }

        public override int ReadByte() {
            // When the buffer is used up, the position resets and FillBuffer decrypts the next
            // chunk; -1 comes back only when FillBuffer returns false.
            if (this.state.e >= this.state.U) {
                this.state.e = 0;
                if (!this.FillBuffer()) {
                    return -1;
                }
            }
            return this.output[this.state.e++] & 0xFF;
        }

        /// <summary>
        /// Returns false only for a negative count from input.Read.
        /// </summary>
        private bool FillBuffer() {
            byte[] chunk = new byte[65536];
            int count = this.input.Read(chunk, 0, chunk.Length);
            if (count < 0) {
                return false;
            }
            this.bytesRead += count;
            if (this.bytesRead != this.state.n) {
                // The buffer is 16 bytes larger than the chunk, and state.U records how many bytes
                // TransformBlock wrote into it.
                this.output = new byte[65552];
                try {
                    this.state.U = this.state.H.TransformBlock(chunk, 0, count, this.output, 0);
                } catch (Exception) {
                    throw new ArchiveException(199, "Error decrypting data.");
                }
            }
            else {
                // Once the running total reaches state.n, TransformFinalBlock finishes decryption
                // and returns a new array, whose whole length becomes the fill count.
                try {
                    this.output = this.state.H.TransformFinalBlock(chunk, 0, count);
                } catch (Exception) {
                    throw new ArchiveException(199, "Error decrypting data.");
                }
                this.state.U = this.output.Length;
            }
            return true;
        }
    }
}
