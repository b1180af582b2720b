/*
 * Decrypts symmetric XML-encryption content that arrives in pieces, choosing AES (with GCM
 * variants), DES or triple DES by matching the algorithm name. Decrypt must be called first: it
 * creates and keys one cipher, puts the IV length in state.Version and resets stage to StageIv.
 * ReadFile then feeds text, ProcessInput first collects IV bytes and afterwards passes data to
 * DecryptChunk, and Finish flushes with final set to true. Plain text goes to the writer given to
 * Decrypt, or into state.Parent for GetResult when that writer is null.
 */
namespace QuadeRix
{
    internal sealed class Decryptor : XmlCryptoAlgorithms
    {
        /// <summary>
        /// These are the stages of ProcessInput: while in StageIv, incoming bytes fill ivBuffer,
        /// and once state.Version bytes are collected it switches to StageData.
        /// </summary>
        private const int StageIv = 0;
        private const int StageData = 1;
        private TextBuffer2 algorithm;
        private StringJoinOperation desCipher;
        private CredentialOperation aesCipher;
        private RequestMessage tripleDesCipher;
        private ByteBuffer inputBuffer;
        private ByteBuffer ivBuffer;
        private int stage;
        private MelmeTro.DatabaseOps.ResetHistory.HistoryState state;

        public void Decrypt(XmlStackWriter writer, ByteBuffer key, string algorithmName)
        {
            state.State = writer;
            state.Parent.Reset();
            if (writer != null)
            {
                SetTarget(writer.GetTarget());
            }

            algorithm.Set(algorithmName);
            ivBuffer.y();
            state.Owner.Reset();
            SetDefaultNamespace("Starting to decrypt data.");
            SetDefaultNamespace(FormatWithOneArg("Algorithm: {0}.", algorithmName));
            // Each Decrypt call restarts IV collection, so every new EncryptedData element gets
            // its own IV.
            stage = StageIv;
            if (IsAes())
            {
                aesCipher = new CredentialOperation(null, new object());
                // Key size defaults to 128. A name matching Aes256Name wins over Aes192Name
                // because it is tested last.
                int keySize = 128;
                if (ContainsText(algorithm.GetText(), Aes192Name))
                {
                    keySize = 192;
                }

                if (ContainsText(algorithm.GetText(), Aes256Name))
                {
                    keySize = 256;
                }

                aesCipher.KeySize(keySize);
                aesCipher.SetExplicitKey(key.o());
                // state.Version holds the IV length in bytes: 16 for AES, 12 for the GCM names,
                // and 8 for DES and triple DES.
                state.Version = 16;
                if (IsAesGcm())
                {
                    state.Version = 12;
                    // For GCM, the cipher is also told that a 128-bit authentication tag ends the
                    // data.
                    aesCipher.EndWithGcmTag(true);
                    aesCipher.AuthTagLength(128);
                    aesCipher.CipherMode(6);
                }
            }
            else if (ContainsText(algorithm.GetText(), DesName))
            {
                desCipher = new StringJoinOperation(null, new object());
                desCipher.SetExplicitKey(key.o());
                state.Version = 8;
            }
            else
            {
                tripleDesCipher = new RequestMessage(null, new object());
                tripleDesCipher.SetExplicitKey(key.o());
                state.Version = 8;
            }
        }

        public void ReadFile(string text)
        {
            inputBuffer.q(text);
            ProcessInput(false);
        }

        public void DecryptBlock(StreamWrapper input, StreamWrapper output)
        {
            // Decrypt must have run first, because it sets state.Version and creates the cipher. A
            // single Read must return the whole IV, otherwise ConnectionException is thrown.
            byte[] iv = new byte[state.Version];
            int read = input.Read(iv);
            if (read != iv.Length)
            {
                throw new ConnectionException("Can not read IV");
            }

            if (IsAes())
            {
                aesCipher.SetDerivedKey(iv);
                aesCipher.SetInputSource(input);
                aesCipher.SetOutputSink(output);
                aesCipher.DecryptFile();
            }
            else if (ContainsText(algorithm.GetText(), DesName))
            {
                desCipher.SetDerivedKey(iv);
                desCipher.SetInputSource(input);
                desCipher.SetOutputSink(output);
                desCipher.DecryptFile();
            }
            else
            {
                tripleDesCipher.SetDerivedKey(iv);
                tripleDesCipher.SetInputSource(input);
                tripleDesCipher.SetOutputSink(output);
                tripleDesCipher.DecryptFile();
            }
        }

        public void Finish()
        {
            ProcessInput(true);
            SetDefaultNamespace("Decrypting finished.");
            SetCulture(FormatWithOneArg("Decrypt result: {0}", state.Owner.GetText()));
        }

        public string GetResult()
        {
            return state.Parent.GetText();
        }

        private void ProcessInput(bool final)
        {
            // The value from r() is rounded down to a multiple of 4 (10 becomes 8), and
            // SkipOrAdvance is then applied to inputBuffer with that same length.
            int length = inputBuffer.r() / 4 * 4;
            ByteBuffer data = new ByteBuffer();
            data.U(inputBuffer.o(), length);
            data.c();
            SkipOrAdvance(inputBuffer, length);
            switch (stage)
            {
                case StageIv:
                {
                    // count is the smaller of the data's r() value and the number of IV bytes
                    // still missing. With state.Version 16, ivBuffer giving 4 and data giving 20,
                    // count is 12.
                    int count = data.r() > state.Version - ivBuffer.r()
                        ? state.Version - ivBuffer.r()
                        : data.r();
                    if (count > 0)
                    {
                        ivBuffer.U(data.o(), count);
                        SkipOrAdvance(data, count);
                    }

                    // Once the IV is complete, the rest of the same data is decrypted at once;
                    // until then nothing reaches the cipher.
                    if (ivBuffer.r() == state.Version)
                    {
                        SetIv(ivBuffer.o());
                        stage = StageData;
                        DecryptChunk(data.o(), final);
                    }

                    break;
                }

                case StageData:
                {
                    DecryptChunk(data.o(), final);
                    break;
                }
            }
        }

        private void SetIv(byte[] iv)
        {
            if (IsAes())
            {
                aesCipher.SetDerivedKey(iv);
            }
            else if (ContainsText(algorithm.GetText(), DesName))
            {
                desCipher.SetDerivedKey(iv);
            }
            else
            {
                tripleDesCipher.SetDerivedKey(iv);
            }
        }

        /// <summary>
        /// Uses the same name order as Decrypt (AES, then DES, then triple DES), so it works with
        /// the cipher that Decrypt created. Empty output writes nothing.
        /// </summary>
        private void DecryptChunk(byte[] data, bool final)
        {
            byte[] output;
            if (IsAes())
            {
                output = aesCipher.Decrypt(data, final);
            }
            else if (ContainsText(algorithm.GetText(), DesName))
            {
                output = desCipher.Decrypt(data, final);
            }
            else
            {
                output = tripleDesCipher.Decrypt(data, final);
            }

            if (output.Length > 0)
            {
                TraceDecrypted(output);
                // When XmlDecryptionHandler is the writer, its WriteNodeText receives the decoded
                // text; otherwise the text accumulates in state.Parent.
                if (state.State != null)
                {
                    state.State.WriteNodeText(0, EncodingHelper.DecodeBytesToText(output));
                }
                else
                {
                    state.Parent.Append(EncodingHelper.DecodeBytesToText(output));
                }
            }
        }

        private void TraceDecrypted(byte[] data)
        {
            // Plain text is copied for tracing only at log level 3, and Finish logs this copy.
            if (GetTarget() != null && GetTarget().GetLogLevel() == 3)
            {
                state.Owner.Append(EncodingHelper.DecodeBytesToText(data));
            }
        }

        private bool IsAes()
        {
            // The GCM names count as AES too, so SetIv, DecryptChunk and DecryptBlock route them
            // to aesCipher.
            return ContainsText(algorithm.GetText(), Aes128Name) || ContainsText(algorithm.GetText(), Aes192Name) || ContainsText(algorithm.GetText(), Aes256Name) || IsAesGcm();
        }

        private bool IsAesGcm()
        {
            return ContainsText(algorithm.GetText(), Aes128GcmName) || ContainsText(algorithm.GetText(), Aes256GcmName);
        }
    }
}
