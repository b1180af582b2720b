/*
 * Decrypts and authenticates an AES-encrypted entry read from an inner stream. The constructor
 * reads a header of IV length and two check bytes, derives keys from the password, rejects a wrong
 * password, and sets up the counter-mode keystream and the hmac. FillBuffer reads ciphertext into
 * a 16000-byte buffer in block-aligned chunks, hashes each chunk before decrypting it in place,
 * and on the last chunk checks the 10-byte footer. ReadByte and ReadBlock serve bytes from that
 * buffer while position2 tracks progress through the entry.
 */
using System;
using System.Windows.Forms;
using System.Web;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;

namespace QuadeRix
{
    internal sealed class AesDecryptStream : StreamWrapper
    {
        internal const int TagSize = 10;
        internal StreamWrapper innerStream;
        internal byte[] header = null;
        internal byte[] passwordCheck = new byte[2];
        internal byte[] key = null;
        internal byte[] macKey = null;
        internal AesCtrKeystream keystream = null;
        internal AesKeySettings headerInfo = null;
        internal byte[] buffer2 = new byte[16000];
        internal int bufferPos2 = 0;
        internal int bufferCount = 0;
        internal bool finalBlock = false;
        /// <summary>
        /// Full entry length, counting header, check bytes, data and the 10-byte footer. FillBuffer
        /// and ReadByte use it to find where the data ends.
        /// </summary>
        internal long totalLength = 0L;
        internal long position2 = 0L;
        internal byte[] footerTag = null;
        internal HmacSha1 hmac = null;

        public AesDecryptStream(StreamWrapper input, byte[] password, int strength, long length, CryptoSessionKeys keys)
        {
try
{
this.innerStream = input;
this.footerTag = new byte[AesDecryptStream.TagSize];
this.headerInfo = new AesKeySettings(strength);
this.header = new byte[this.headerInfo.GetIvLength()];
input.ReadBlock(this.header, 0, this.headerInfo.GetIvLength());
input.ReadBlock(this.passwordCheck, 0, 2);
keys.DeriveKeys(password, this.header, this.headerInfo);
this.key = keys.GetSessionKey();
this.macKey = keys.GetSessionIv();
object verifier = keys.GetMacKey();
// A mismatch throws ConnectionException 105. That is not a CryptographicException, so it passes
// through the catch below unchanged.
if (!EncodingHelper.BytesEqual((byte[])verifier, this.passwordCheck))
{
throw new ConnectionException(105, "The password is missing or incorrect.");
}
this.keystream = new AesCtrKeystream(this.key);
this.hmac = new HmacSha1(this.macKey);
SshClient2.InitializeHash<HashAlgorithm>(this.hmac, 37, ']');
}
catch (CryptographicException)
{
throw new ConnectionException(199, "Error creating keys.");
}
this.totalLength = length;
// Position counts from the start of the entry, so the header and check bytes just read are already
// included.
this.position2 = (long)(this.header.Length + 2);
}

        private int RoundUp(int value, int multiple)
        {
            int rounded = (value + (multiple - 1)) / multiple * multiple;
            return rounded;
        }
        private int FillBuffer(int needed)
        {
            int start, available, toRead;
            bool isLast;
            int read, decryptLength, index, value;
            object mac;
            int result;

            // Once the reader has used the whole buffer, filling starts over at index 0. Until
            // then a full buffer gets no more reads, and only the bytes left in it are returned.
            if (this.bufferPos2 == this.buffer2.Length)
            {
                this.bufferPos2 = 0;

                bufferCount = 0;
            }
            start = bufferCount;

            available = bufferCount - this.bufferPos2;

            if (available >= needed)
            {
                result = needed;
            }
            else if (this.finalBlock)
            {
                if (available > 0)
                {
                    result = available;
                }
                else
                {
                    result = -1;
                }
            }
            else
            {
                toRead = 0;
                isLast = false;

                if (bufferCount < this.buffer2.Length)
                {
                    toRead = 1024;

                    if (needed > toRead + available)
                    {
                        toRead = this.RoundUp(needed - available, this.keystream.GetBlockSize());
                    }

                    if (toRead > this.buffer2.Length - bufferCount)
                    {
                        toRead = this.buffer2.Length - bufferCount;
                    }

                    // Stops short of the footer. With position2 18, totalLength 128 and nothing
                    // buffered, toRead 1024 is cut to 128 - 0 - 10 - 18 = 100, and this chunk is
                    // the last.
                    if (position2 + (long)available + 10L + (long)toRead >= this.totalLength)
                    {
                        toRead = (int)(this.totalLength - (long)available - 10L - this.position2);

                        isLast = true;
                    }
                }
                // The inner ReadBlock may return fewer bytes than asked, so this loops until the
                // chunk is complete.
                while (toRead > 0)
                {
                    read = this.innerStream.ReadBlock(this.buffer2, bufferCount, toRead);

                    if (read == -1)
                    {
                        throw new IOException("Unexpected EOF; AES footer not found.");
                    }
                    toRead -= read;
                    bufferCount += read;
                }

                decryptLength = bufferCount - start;

                if (isLast)
                {
                    finalBlock = true;

                    // Earlier chunks stay multiples of 16 (1024, rounded sizes, a 16000-byte
                    // buffer), which keeps the counter aligned with the data. Only the last chunk
                    // may be short, so 100 bytes are rounded to 112 because ApplyKeystreamRange
                    // takes whole blocks.
                    decryptLength = RoundUp(decryptLength, this.keystream.GetBlockSize());

                    for (index = 0; index < AesDecryptStream.TagSize; index++)
                    {
                        value = this.innerStream.ReadByte();

                        if (value == -1)
                        {
                            throw new IOException("Unexpected end of AES data: could not read footer.");
                        }
                        footerTag[index] = (byte)value;
                    }
                }
                try
                {
                    // The bytes reach the hmac while still encrypted, so the MAC covers the
                    // ciphertext; decryption happens afterwards.
                    ProviderCommand.TransformChunk<HashAlgorithm>(this.hmac, this.buffer2, start, bufferCount - start, this.buffer2, start, 871, 799);

                    if (isLast)
                    {
                        MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(this.hmac, SessionBase.emptyBytes, 0, 0, 603, 536);

                        mac = CryptoHelper.GetHashValue(this.hmac);

                        // Only the first 10 bytes of the hash are compared with the footer.
                        for (index = 0; index < footerTag.Length; index++)
                        {
                            if (footerTag[index] != ((byte[])mac)[index])
                            {
                                throw new IOException("Authentication code mismatch in AES block.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure here, including the mismatch above, surfaces as an IOException
                    // with text from GetExceptionText.
                    throw new IOException(ConnectionException.GetExceptionText(ex as Exception));
                }
                this.keystream.ApplyKeystreamRange(this.buffer2, start, decryptLength);

                available = this.bufferCount - this.bufferPos2;

                if (available >= needed)
                {
                    result = needed;
                }
                else
                {
                    result = available;
                }
            }
            // Returns needed when enough bytes are buffered and fewer when the buffer or data runs
            // short. It returns -1 only after the last chunk is used up.
            return result;
        }

        public override int ReadByte()
        {
            int result;

            if (this.FillBuffer(1) == -1)
            {
                result = -1;
            }
            else if (position2 + 10L == totalLength)
            {
                result = -1;
            }
            else
            {
                position2 += 1L;

                byte[] data = this.buffer2;
                int current;

                this.bufferPos2 = (current = this.bufferPos2) + 1;
                result = data[current];
            }
            return result;
        }

        public override int ReadBlock(byte[] destination, int offset, int count)
{
if (count == 0)
{
return 0;
}
// May return fewer bytes than count; -1 means the data is exhausted.
int read = this.FillBuffer(count);
if (read == -1)
{
return -1;
}
UtilityHelpers.CopyArray(this.buffer2, this.bufferPos2, destination, offset, read);
this.bufferPos2 += read;
this.position2 += (long)read;
return read;
}
    }
}
