/*
 * Encrypts data with AES, DES or triple DES, picked by matching the algorithm name held in
 * primaryBuffer. Encrypt must run first: it gets the IV through GenerateIv, creates and keys one
 * cipher, and passes the IV bytes to writeContext.Header. ParseIntValue2 then encrypts text piece
 * by piece through EncryptChunk, and Finish flushes with final set. Each piece of cipher output
 * becomes text and goes to the writer given to Encrypt, or is gathered in writeContext.Target for
 * GetSigningCertificate when there is no writer.
 */
namespace QuadeRix
{
    internal sealed class Encryptor : XmlCryptoAlgorithms
    {
        private XmlStackWriter outputWriter;
        private StringJoinOperation desCipher;
        private CredentialOperation aesCipher;
        private RequestMessage tripleDesCipher;
        private TreeFileWriter.WriteContext writeContext = new TreeFileWriter.WriteContext();

        public void Encrypt(XmlStackWriter writer, ByteBuffer key, string algorithm)
        {
            TextBuffer2 iv = new TextBuffer2();
            outputWriter = writer;
            GenerateIv(algorithm, iv);
            // Target collects output for GetSigningCertificate and Source holds the level-3 trace;
            // both start empty on every call.
            writeContext.Target.Reset();
            primaryBuffer.Set(algorithm);
            writeContext.Source.Reset();
            int keySize;
            if (writer != null)
            {
                SetTarget(writer.GetTarget());
            }

            SetDefaultNamespace("Starting to encrypt data.");
            SetDefaultNamespace(FormatWithOneArg("Algorithm: {0}.", algorithm));
            // Only the three AES size names are tested here, and no GCM setup is done. DES is
            // checked next, and triple DES takes any other name.
            if (ContainsText(primaryBuffer.GetText(), Aes128Name) || ContainsText(primaryBuffer.GetText(), Aes192Name) || ContainsText(primaryBuffer.GetText(), Aes256Name))
            {
                aesCipher = new CredentialOperation(null, new object());
                // Key size is 128 unless the name matches Aes192Name or Aes256Name. The later test
                // wins when both match.
                keySize = 128;
                if (ContainsText(primaryBuffer.GetText(), Aes192Name))
                {
                    keySize = 192;
                }

                if (ContainsText(primaryBuffer.GetText(), Aes256Name))
                {
                    keySize = 256;
                }

                aesCipher.KeySize(keySize);
                aesCipher.SetExplicitKey(key.o());
                aesCipher.SetDerivedKey(iv.ToArray());
            }
            else if (ContainsText(primaryBuffer.GetText(), DesName))
            {
                desCipher = new StringJoinOperation(null, new object());
                desCipher.SetExplicitKey(key.o());
                desCipher.SetDerivedKey(iv.ToArray());
            }
            else
            {
                tripleDesCipher = new RequestMessage(null, new object());
                tripleDesCipher.SetExplicitKey(key.o());
                tripleDesCipher.SetDerivedKey(iv.ToArray());
            }

            writeContext.Header.n(iv.ToArray(), iv.GetLength());
        }

        public void ParseIntValue2(string text)
        {
            // The text is encoded with EncodeDefault and sent as a non-final chunk; only Finish
            // passes final as true.
            EncryptChunk(EncodingHelper.EncodeDefault(text), false);
        }

        public void EncryptBlock(StreamWrapper input, StreamWrapper output, bool writeIv)
        {
            // Relies on Encrypt having created the matching cipher. When writeIv is set, whatever
            // that cipher's GetOutput returns is written ahead of the encrypted stream.
            if (ContainsText(primaryBuffer.GetText(), Aes128Name) || ContainsText(primaryBuffer.GetText(), Aes192Name) || ContainsText(primaryBuffer.GetText(), Aes256Name))
            {
                if (writeIv)
                {
                    output.Write(aesCipher.GetOutput());
                }

                aesCipher.SetInputSource(input);
                aesCipher.SetOutputSink(output);
                aesCipher.EncryptFile();
            }
            else if (ContainsText(primaryBuffer.GetText(), DesName))
            {
                if (writeIv)
                {
                    output.Write(desCipher.GetOutput());
                }

                desCipher.SetInputSource(input);
                desCipher.SetOutputSink(output);
                desCipher.EncryptFile();
            }
            else
            {
                if (writeIv)
                {
                    output.Write(tripleDesCipher.GetOutput());
                }

                tripleDesCipher.SetInputSource(input);
                tripleDesCipher.SetOutputSink(output);
                tripleDesCipher.EncryptFile();
            }
        }

        public void Finish()
        {
            // Sending an empty chunk with final set lets EncryptChunk take the full r() value of
            // Header instead of a multiple of 3. The trace in Source is then logged and cleared.
            EncryptChunk(SessionBase.emptyBytes, true);
            SetDefaultNamespace("Encrypting finished.");
            SetCulture(FormatWithOneArg("Encrypt result: {0}", writeContext.Source.GetText()));
            writeContext.Source.Reset();
        }

        public string GetSigningCertificate()
        {
            return writeContext.Target.GetText();
        }

        private void EncryptChunk(byte[] data, bool final)
        {
            byte[] output;
            int length;
            if (ContainsText(primaryBuffer.GetText(), Aes128Name) || ContainsText(primaryBuffer.GetText(), Aes192Name) || ContainsText(primaryBuffer.GetText(), Aes256Name))
            {
                output = aesCipher.Encrypt(data, final);
            }
            else if (ContainsText(primaryBuffer.GetText(), DesName))
            {
                output = desCipher.Encrypt(data, final);
            }
            else
            {
                output = tripleDesCipher.Encrypt(data, final);
            }

            if (output.Length > 0)
            {
                writeContext.Header.U(output);
                // Non-final chunks use the r() value rounded down to a multiple of 3 (11 becomes
                // 9); a final chunk uses all of it.
                length = writeContext.Header.r() / 3 * 3;
                TextBuffer2 text = new TextBuffer2();
                ByteBuffer chunk = new ByteBuffer();
                if (final)
                {
                    length = writeContext.Header.r();
                }

                // Those bytes go through ProcessBytes and DecodePlatformText to become text, and
                // SkipOrAdvance is then applied to Header with the same length.
                chunk.n(writeContext.Header.o(), length);
                text.Set(EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(chunk.o(), false)));
                SkipOrAdvance(writeContext.Header, length);
                TraceEncrypted(text.GetText());
                // Output goes to the writer from Encrypt when there is one; otherwise it
                // accumulates in writeContext.Target.
                if (outputWriter != null)
                {
                    outputWriter.WriteNodeText(0, text.GetText());
                }
                else
                {
                    writeContext.Target.Append(text.GetText());
                }
            }
        }

        private void TraceEncrypted(string text)
        {
            // The trace copy is kept only at log level 3.
            if (GetTarget() != null && GetTarget().GetLogLevel() == 3)
            {
                writeContext.Source.Append(text);
            }
        }

        private void GenerateIv(string algorithm, TextBuffer2 iv)
        {
            int size = 0;
            // The IV size in bits is 128 for AES names, 64 for DES or triple DES, and 0 for
            // anything else. Divided by 8 this gives 16, 8 or 0, which is passed to
            // CryptoHelpers.AppendInt after iv is cleared.
            if (ContainsText(algorithm, Aes128Name) || ContainsText(algorithm, Aes192Name) || ContainsText(algorithm, Aes256Name))
            {
                size = 128;
            }

            if (ContainsText(algorithm, DesName) || ContainsText(algorithm, TripleDesName))
            {
                size = 64;
            }

            size /= 8;
            iv.Reset();
            CryptoHelpers.AppendInt(iv, size);
        }

        internal sealed class EncryptionInfo
        {
            internal ElementList KeyCertificate;
            internal TextBuffer2 CipherData;
            internal TextBuffer2 DigestData;
            internal TextBuffer2 EncryptionMethod;
            internal TextBuffer2 KeyValue;
            internal TextBuffer2 Nonce;
            internal int KeySize;
            internal bool IsOaep;
            internal IFileTransferEvents Signature;
            internal EncryptionInfo()
            {
            }
        }
    }
}
