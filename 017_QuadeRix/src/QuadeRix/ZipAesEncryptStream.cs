/*
 * Encrypts AES zip entry data. The constructor derives keys from the password and writes the salt
 * and password verifier straight to the sink. WriteBlocks then encrypts data in 16-byte units with
 * an AesCtrKeystream, feeds the encrypted bytes into a HmacSha1 and forwards them. Bytes that do
 * not fill a 16-byte unit wait in Block until the next write or until Finish, which encrypts the
 * tail, writes it and appends the first 10 bytes of the authentication code. ZipEntryWriter wraps
 * its output in this stream for each AES entry and takes the sink back through FinishAndGetInner
 * when the entry closes.
 */
using System;
using System.IO;

namespace QuadeRix
{
	/// <summary> Stream that encrypts zip entry data with AES and
	/// appends an authentication code.
	/// </summary>
	internal sealed class ZipAesEncryptStream : IReadBuffer
    {
        public const int KeySize16 = 16;

        /// <summary>
        /// AuthKey, taken from GetSessionKey, keys the keystream, and EncryptionKey, taken from
        /// GetSessionIv, keys Hmac. PasswordVerifier comes from GetMacKey and is only written out,
        /// never used as a key.
        /// </summary>
        private void InitializeCipher(int method, byte[] password, CryptoSessionKeys parameters)
        {
            AesKeySettings keyParameters = new AesKeySettings(method);
            parameters.DeriveKeysWithSalt(password, keyParameters);
            this.Salt = parameters.GetSalt();
            this.AuthKey = parameters.GetSessionKey();
            EncryptionKey = parameters.GetSessionIv();
            this.PasswordVerifier = parameters.GetMacKey();

            // create the underlying cipher and the authentication code
            try
            {
                this.Cipher = new AesCtrKeystream(this.AuthKey);
                Hmac = new HmacSha1(EncryptionKey);
                Hmac.Initialize();
            }
            catch (System.Exception e) { throw new System.IO.IOException(ProtocolException.GetMessage(e)); }
        }

        internal IReadBuffer Sink = null;
        internal byte[] AuthKey = null;
        internal byte[] EncryptionKey = null;
        internal byte[] Salt = null;
        internal byte[] PasswordVerifier = null;
        internal AesCtrKeystream Cipher = null;
        internal HmacSha1 Hmac = null;
        /// <summary>
        /// Counts only the salt, the verifier and the 10-byte code, not the encrypted data.
        /// CloseEntry adds this count to a data size it already holds.
        /// </summary>
        internal int BytesWritten = 0;
        /// <summary>
        /// Set by Finish; once it is set, WriteBlocks and FinishOutput refuse to run.
        /// </summary>
        internal bool Finished = false;
        /// <summary>
        /// Block holds plaintext bytes not yet encrypted, and BlockFill says how many are in use.
        /// Between calls BlockFill stays from 0 to 15.
        /// </summary>
        internal byte[] Block = new byte[16];
        internal int BlockFill = 0;

        /// <summary> Creates an AES encryption stream that writes the salt and
        /// password verifier to the given sink.
        /// </summary>
        public ZipAesEncryptStream(IReadBuffer sink, int method, byte[] password, CryptoSessionKeys parameters) : base()
        {
            Sink = sink;
            try { InitializeCipher(method, password, parameters); }
            catch (System.Exception e) { throw new System.IO.IOException(ProtocolException.GetMessage(e)); }
            // The salt and verifier go out unencrypted ahead of any entry data, so they are
            // written before any WriteBlocks call can run.
            sink.WriteBlocks(this.Salt, 0, this.Salt.Length);
            sink.WriteBlocks(this.PasswordVerifier, 0, this.PasswordVerifier.Length);
            BytesWritten += this.Salt.Length + this.PasswordVerifier.Length;
        }

        public int GetBytesWritten()
        {
            int count = BytesWritten;
            return count;
        }
        public void SetCloseInner(bool value) { }

        public void WriteBlocks(byte[] buffer, int offset, int count)
        {
            if (Finished)
            {
                throw new System.IO.IOException("Zip AES output was already finished.");
            }
            try
            {
                // A pending block is completed first. For example, with BlockFill 10 and 40 new
                // bytes, 6 bytes complete the block, which is encrypted and sent. The other 34
                // bytes continue below.
                if (BlockFill > 0)
                {
                    int fill = 0;
                    // Complete the pending block first.
                    fill = 16 - BlockFill;
                    if (count < fill)
                    {
                        fill = count;
                    }
                    ArrayUtil.A(buffer, offset, Block, BlockFill, fill);
                    BlockFill += fill;
                    if (BlockFill == 16)
                    {
                        // The keystream is applied before hashing, so the authentication code
                        // covers the encrypted bytes that reach the sink.
                        this.Cipher.ApplyKeystream(Block);
                        byte[] hashOutput = new byte[Block.Length];
                        Hmac.TransformBlock(Block, 0, Block.Length, hashOutput, 0);
                        Sink.WriteBlocks(Block, 0, 16);
                        BlockFill = 0;
                    }
                    offset += fill;
                    count -= fill;
                }
                if (count > 0)
                {
                    // whole is count rounded down to a multiple of 16. In the example above, 34
                    // bytes give 32 encrypted now and 2 kept in Block.
                    int whole = count - (count % 16);
                    if (whole > 0)
                    {
                        byte[] chunk = (byte[])DataCodec.SliceBytes(buffer, offset, whole);
                        this.Cipher.ApplyKeystream(chunk);
                        Hmac.TransformBlock(chunk, 0, chunk.Length, chunk, 0);
                        Sink.WriteBlocks(chunk, 0, chunk.Length);
                    }
                    // The tail always goes to the start of Block. By this point BlockFill is 0,
                    // because a pending block was either completed above or used up all of count.
                    ArrayUtil.A(buffer, offset + whole, Block, 0, count % 16);
                    BlockFill = count % 16;
                }
            }
            catch (System.Exception e)
            {
                // Errors from the cipher, Hmac or sink all reach the caller as IOException.
                throw new System.IO.IOException(ProtocolException.GetMessage(e));
            }
        }

        public void WriteByteValue(int value)
        {
            byte[] single = new byte[1];
            single[0] = (byte)value;
            this.WriteBlocks(single, 0, 1);
        }

        /// <summary>
        /// Finishes only if needed and then hands back the wrapped sink. Unlike FinishOutput it
        /// does not fail when already finished, so CloseEntry can call it without checking.
        /// </summary>
        public IReadBuffer FinishAndGetInner()
        {
            if (!Finished)
            {
                Finish();
            }
            return Sink;
        }

        private void Finish()
        {
            try
            {
                if (BlockFill > 0)
                {
                    // The last partial unit is encrypted with a full keystream block, but only
                    // BlockFill bytes are hashed and written. The encrypted output is therefore
                    // exactly as long as the input.
                    this.Cipher.ApplyKeystream(Block);
                    Hmac.TransformBlock(Block, 0, BlockFill, Block, 0);
                    Sink.WriteBlocks(Block, 0, BlockFill);
                }

                // Hmac is finalized with no further input. Only the first 10 bytes of its value go
                // to the sink, and those 10 bytes are added to BytesWritten.
                Hmac.TransformFinalBlock(ProviderBase.EmptyBytes, 0, 0);
                byte[] hmacOut = CryptoHelper2.GetHashValue(Hmac);
                Sink.WriteBlocks(hmacOut, 0, 10);
                BytesWritten += 10;
                Finished = true;
            }
            catch (System.Exception e)
            {
                throw new System.IO.IOException(ProtocolException.GetMessage(e));
            }
        }

        public void FinishOutput()
        {	// finish
            // A second FinishOutput call fails, whereas FinishAndGetInner tolerates an already
            // finished stream.
            if (!Finished)
            {
                Finish();
            }
            else
            {
                throw new System.IO.IOException("Zip AES output was already finished.");
            }
        }
        public void FlushInner()
        {
            Sink.FlushInner();
        }

        /// <summary>
        /// This stream offers no restore points: these three methods throw and CanRestore reports
        /// false. CloseEntry therefore unwraps the stream before it calls TryRestore.
        /// </summary>
        public void MarkRestorePoint(System.String name) { throw new System.IO.IOException("Not supported."); }
        public bool TryRestore(System.String name) { throw new System.IO.IOException("Not supported."); }
        public void ResetUnsupported() { throw new System.IO.IOException("Not supported."); }

        public bool CanRestore()
        {
            bool result = false;
            return result;
        }
    }

}
