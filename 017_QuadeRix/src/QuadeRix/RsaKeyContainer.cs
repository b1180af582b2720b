/*
 * Holds the parts of an RSA key as byte buffers and converts them between raw bytes,
 * RSAParameters, PEM text and XML text. The exponent lives in EncryptKey, the modulus in
 * DecryptKey, P in MacKey, Q in ClientIv, DP in ServerIv, DQ in dqBuffer, InverseQ in ClientMacKey
 * and D in ServerMacKey. output and Padding serve as export scratch. All setters go through
 * SetBytes, and conversions pass through ExportParametersPart or ImportParametersPart, so
 * RSAParameters is the shared form. KeyLength, read and set as the mode, chooses the export
 * writer.
 */
using MelmeTro;
using MelmeTro.src;

namespace QuadeRix
{
    internal sealed class RsaKeyContainer : EdiNodeBase
    {
        private TextBuffer2 dqBuffer;
        private TextBuffer2 output;
        private CryptoSessionKeys.KeyBundle keys;

        /// <summary>
        /// ClearAll runs only after every buffer exists because it resets each of them; KeyLength
        /// is set here because ClearAll leaves it alone.
        /// </summary>
        public RsaKeyContainer()
        {
            this.keys.EncryptKey = new TextBuffer2();
            this.keys.DecryptKey = new TextBuffer2();
            this.keys.MacKey = new TextBuffer2();
            this.keys.ClientIv = new TextBuffer2();
            this.keys.ServerIv = new TextBuffer2();
            this.dqBuffer = new TextBuffer2();
            this.keys.ClientMacKey = new TextBuffer2();
            this.keys.ServerMacKey = new TextBuffer2();
            this.output = new TextBuffer2();
            this.keys.Padding = new TextBuffer2();
            this.ClearAll();
            this.keys.KeyLength = 0;
        }

        /// <summary>
        /// This public-key form fills only the modulus and exponent buffers, through P.
        /// </summary>
        public RsaKeyContainer(byte[] modulusBytes, byte[] exponentBytes) : this()
        {
            this.keys.DecryptKey.P(modulusBytes);
            this.keys.EncryptKey.P(exponentBytes);
        }

        /// <summary>
        /// This private form fills neither the exponent nor InverseQ, so those stay empty until
        /// set; HasPublicKeyOnly still reports false because D is present.
        /// </summary>
        public RsaKeyContainer(byte[] modulusBytes, byte[] dBytes, byte[] pBytes, byte[] qBytes, byte[] dpBytes, byte[] dqBytes) : this()
        {
            this.keys.DecryptKey.P(modulusBytes);
            this.keys.ServerMacKey.P(dBytes);
            this.keys.MacKey.P(pBytes);
            this.keys.ClientIv.P(qBytes);
            this.keys.ServerIv.P(dpBytes);
            this.dqBuffer.P(dqBytes);
        }

        /// <summary>
        /// Returns the bytes of EncryptKey, the exponent buffer; ExportParametersPart uses it for
        /// Exponent.
        /// </summary>
        public byte[] GetFrameworkLabel()
        {
            return this.GetBytes(this.keys.EncryptKey);
        }

        /// <summary>
        /// A null array gives length 0, which SetBytes turns into clearing the buffer; every
        /// whole-array setter below follows this pattern.
        /// </summary>
        public void SetExponent(byte[] bytes)
        {
            this.SetBytes(this.keys.EncryptKey, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        /// <summary>
        /// The range setters copy length bytes starting at index and throw when the range runs past
        /// the end of the array.
        /// </summary>
        public void SetExponentRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.keys.EncryptKey, arr, index, length);
        }

        public byte[] GetModulus()
        {
            return this.GetBytes(this.keys.DecryptKey);
        }

        public void SetModulus(byte[] bytes)
        {
            this.SetBytes(this.keys.DecryptKey, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void SetModulusRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.keys.DecryptKey, arr, index, length);
        }

        public byte[] GetPrimeQ()
        {
            return this.GetBytes(this.keys.ClientIv);
        }

        public void SetPrimeQ(byte[] bytes)
        {
            this.SetBytes(this.keys.ClientIv, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void SetPrimeQRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.keys.ClientIv, arr, index, length);
        }

        public byte[] GetPrimeP()
        {
            return this.GetBytes(this.keys.MacKey);
        }

        public void SetPrimeP(byte[] bytes)
        {
            this.SetBytes(this.keys.MacKey, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void SetPrimePRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.keys.MacKey, arr, index, length);
        }

        public byte[] GetDp()
        {
            return this.GetBytes(this.keys.ServerIv);
        }

        public void SetDp(byte[] bytes)
        {
            this.SetBytes(this.keys.ServerIv, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void SetDpRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.keys.ServerIv, arr, index, length);
        }

        /// <summary>
        /// Returns dqBuffer, the DQ part; ExportParametersPart reads DQ through it.
        /// </summary>
        public byte[] GetOsMajorVersion()
        {
            return this.GetBytes(this.dqBuffer);
        }

        public void SetDq(byte[] bytes)
        {
            this.SetBytes(this.dqBuffer, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void SetDqRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.dqBuffer, arr, index, length);
        }

        public byte[] GetInverseQ()
        {
            return this.GetBytes(this.keys.ClientMacKey);
        }

        public void SetInverseQ(byte[] bytes)
        {
            this.SetBytes(this.keys.ClientMacKey, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void SetInverseQRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.keys.ClientMacKey, arr, index, length);
        }

        public byte[] GetPrivateD()
        {
            return this.GetBytes(this.keys.ServerMacKey);
        }

        public void SetPrivateD(byte[] bytes)
        {
            this.SetBytes(this.keys.ServerMacKey, bytes, 0, (bytes == null) ? 0 : bytes.Length);
        }

        public void SetPrivateDRange(byte[] arr, int index, int length)
        {
            this.SetBytes(this.keys.ServerMacKey, arr, index, length);
        }

        /// <summary>
        /// 0 selects WritePemKey in ExportPem and ExportXml; any other value selects ExportKeyData.
        /// </summary>
        public int GetMode()
        {
            var mode = this.keys.KeyLength;
            return mode;
        }

        public void SetMode(int method)
        {
            this.keys.KeyLength = method;
        }

        public string ExportPem()
        {
            string result;
            // An empty key exports as an empty string rather than throwing.
            if (this.IsEmpty())
            {
                result = "";
            }
            else
            {
                // output is reset first because WritePemKey appends to its target.
                this.output.Reset();
                // Both calls get false, so only public parts are exported.
                if (this.keys.KeyLength == 0)
                {
                    this.WritePemKey(false, this.output);
                }
                else
                {
                    this.ExportKeyData(false, this.output);
                }

                result = this.output.GetText();
            }

            return result;
        }

        public void ImportPem(string keyString)
        {
            // Null or empty text is ignored and the current key is kept; otherwise ValidateKeyText
            // throws ConnectionException 122 before anything is imported.
            if (keyString != null && keyString.Length > 0)
            {
                this.ValidateKeyText(keyString, false);
                // Text that CryptoHelpers.IsPemEncoded accepts goes through ImportKeyFile, and
                // other text through ImportKeyString; either way only the public parts are kept.
                if (CryptoHelpers.IsPemEncoded(keyString))
                {
                    this.ImportKeyFile(keyString, false);
                }
                else
                {
                    this.ImportKeyString(keyString, false);
                }
            }
        }

        public string ExportXml()
        {
            string result;
            // Without D, or without the full set of P, Q, DP and DQ, nothing is exported and the
            // result is an empty string.
            if (this.HasPublicKeyOnly())
            {
                result = "";
            }
            else
            {
                // Padding is the scratch buffer for this export and is reset first because
                // WritePemKey appends.
                this.keys.Padding.Reset();
                if (this.keys.KeyLength == 0)
                {
                    // Both calls get true, so private parts are included.
                    this.WritePemKey(true, this.keys.Padding);
                }
                else
                {
                    this.ExportKeyData(true, this.keys.Padding);
                }

                result = this.keys.Padding.GetText();
            }

            return result;
        }

        public void ImportXml(string keyString)
        {
            // This follows the same path as ImportPem, except that ValidateKeyText requires
            // private content and ImportParametersPart keeps the private parts.
            if (keyString != null && keyString.Length > 0)
            {
                this.ValidateKeyText(keyString, true);
                if (CryptoHelpers.IsPemEncoded(keyString))
                {
                    this.ImportKeyFile(keyString, true);
                }
                else
                {
                    this.ImportKeyString(keyString, true);
                }
            }
        }

        public void ImportParameters(System.Security.Cryptography.RSAParameters parameters)
        {
            this.ImportParametersPart(parameters, true);
        }

        public void ImportParametersPart(System.Security.Cryptography.RSAParameters parameters, bool includePrivateParameters)
        {
            // Exponent and modulus are written on every call, so a null Exponent or Modulus clears
            // the stored one; private parts change only when includePrivateParameters is true.
            this.SetExponent(parameters.Exponent);
            this.SetModulus(parameters.Modulus);
            if (includePrivateParameters)
            {
                this.SetPrivateD(parameters.D);
                this.SetPrimeP(parameters.P);
                this.SetPrimeQ(parameters.Q);
                this.SetDp(parameters.DP);
                this.SetDq(parameters.DQ);
                this.SetInverseQ(parameters.InverseQ);
            }
        }

        public void ExportParameters(ref System.Security.Cryptography.RSAParameters parameters)
        {
            this.ExportParametersPart(ref parameters, true);
        }

        public void ExportParametersPart(ref System.Security.Cryptography.RSAParameters parameters, bool includePrivateParameters)
        {
            // Only non-empty buffers are copied out; fields for empty parts keep whatever the
            // caller's struct already held.
            if (this.keys.EncryptKey.GetLength() > 0)
            {
                parameters.Exponent = this.GetFrameworkLabel();
            }

            if (this.keys.DecryptKey.GetLength() > 0)
            {
                parameters.Modulus = this.GetModulus();
            }

            if (includePrivateParameters)
            {
                if (this.keys.ServerMacKey.GetLength() > 0)
                {
                    parameters.D = this.GetPrivateD();
                }

                if (this.keys.MacKey.GetLength() > 0)
                {
                    parameters.P = this.GetPrimeP();
                }

                if (this.keys.ClientIv.GetLength() > 0)
                {
                    parameters.Q = this.GetPrimeQ();
                }

                if (this.keys.ServerIv.GetLength() > 0)
                {
                    parameters.DP = this.GetDp();
                }

                if (this.dqBuffer.GetLength() > 0)
                {
                    parameters.DQ = this.GetOsMajorVersion();
                }

                if (this.keys.ClientMacKey.GetLength() > 0)
                {
                    parameters.InverseQ = this.GetInverseQ();
                }
            }

            // The struct is passed to CryptoKeyCodec.NormalizeRsaParameters last, after all parts
            // are set.
            CryptoKeyCodec.NormalizeRsaParameters(ref parameters);
        }

        public void ClearAll()
        {
            this.keys.EncryptKey.Reset();
            this.keys.DecryptKey.Reset();
            this.keys.MacKey.Reset();
            this.keys.ClientIv.Reset();
            this.keys.ServerIv.Reset();
            this.dqBuffer.Reset();
            this.keys.ClientMacKey.Reset();
            this.keys.ServerMacKey.Reset();
            this.output.Reset();
            this.keys.Padding.Reset();
        }

        public bool IsEmpty()
        {
            bool result;
            // output and Padding are not checked, so export text alone does not make the key
            // non-empty; any one of the eight key parts does.
            if (this.keys.DecryptKey.GetLength() > 0 || this.keys.EncryptKey.GetLength() > 0 || this.keys.MacKey.GetLength() > 0 || this.keys.ClientIv.GetLength() > 0 || this.keys.ServerIv.GetLength() > 0 || this.dqBuffer.GetLength() > 0 || this.keys.ClientMacKey.GetLength() > 0 || this.keys.ServerMacKey.GetLength() > 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        public bool HasPublicKeyOnly()
        {
            bool result;
            // Private parts count as present when D exists, or when P, Q, DP and DQ all exist;
            // InverseQ is not checked. For example, P, Q and DP without DQ and without D gives
            // true.
            if (this.IsEmpty() || (this.keys.ServerMacKey.GetLength() <= 0 && (this.keys.MacKey.GetLength() <= 0 || this.keys.ClientIv.GetLength() <= 0 || this.keys.ServerIv.GetLength() <= 0 || this.dqBuffer.GetLength() <= 0)))
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        public void CopyFrom(RsaKeyContainer key)
        {
            // Only the modulus and exponent are taken from key; the other parts of this container
            // stay as they were.
            this.keys.DecryptKey.S(key.keys.DecryptKey.ToArray(), key.keys.DecryptKey.GetLength());
            this.keys.EncryptKey.S(key.keys.EncryptKey.ToArray(), key.keys.EncryptKey.GetLength());
        }

        private byte[] GetBytes(TextBuffer2 buffer)
        {
            var bytes = buffer.ToArray();
            return (byte[])bytes;
        }

        private void SetBytes(TextBuffer2 buffer, byte[] arr, int index, int length)
        {
            // A null array or a non-positive length clears the buffer instead of failing.
            if (arr == null || length <= 0)
            {
                buffer.Reset();
            }
            else
            {
                // For a 4-byte array, index 2 and length 3 give 5 > 4 and throw
                // ConnectionException 105.
                if (index + length > arr.Length)
                {
                    throw new ConnectionException(105, "RSA key parameters incorrect.");
                }

                buffer.P(EncodingHelper.SliceBytes(arr, index, length));
            }
        }

        private void WritePemKey(bool includePrivateParameters, TextBuffer2 target)
        {
            System.Security.Cryptography.RSAParameters parameters = new System.Security.Cryptography.RSAParameters();
            // ExportParametersPart fills the struct, and WriteParameters appends the text from
            // CryptoKeyCodec.ExportRsaPem.
            this.ExportParametersPart(ref parameters, includePrivateParameters);
            WriteParameters(parameters, target);
        }

        private void ImportKeyString(string keyString, bool includePrivateParameters)
        {
            var buffer = new TextBuffer2();
            buffer.Set(keyString);

            // The buffer only tests for length; parsing uses ParseKeyString on the original
            // string.
            if (buffer.GetLength() > 0)
            {
                System.Security.Cryptography.RSAParameters parameters = ParseKeyString(keyString);
                this.ImportParametersPart(parameters, includePrivateParameters);
            }
        }

        public void ExportKeyData(bool includePrivateParameters, TextBuffer2 target)
        {
            // Unlike ExportPem, this public method throws ConnectionException 102 on an empty key
            // instead of returning empty text.
            if (this.IsEmpty())
            {
                throw new ConnectionException(102, "No Key specified.");
            }

            var parameters = new System.Security.Cryptography.RSAParameters();
            this.ExportParametersPart(ref parameters, includePrivateParameters);
            // target is given the XML text through Set rather than Append.
            target.Set(CryptoKeyCodec.RsaParametersToXml(parameters, includePrivateParameters));
        }

        public void ImportKeyFile(string keyString, bool includePrivateParameters)
        {
            // The text is wrapped in a CertificateRecord and read back as RSAParameters by
            // CryptoKeyCodec.ExportRsaPrivateKey; includePrivateParameters then decides how much
            // of it is kept.
            CertificateRecord record = new CertificateRecord(17, keyString, "", "*");
            var parameters = (System.Security.Cryptography.RSAParameters)CryptoKeyCodec.ExportRsaPrivateKey(record);
            this.ImportParametersPart(parameters, includePrivateParameters);
        }

        private void ValidateKeyText(string keyString, bool includePrivateParameters)
        {
            bool valid = false;

            var buffer = new TextBuffer2();
            buffer.Set(keyString);
            buffer.X();

            if (includePrivateParameters)
            {
                // With private parts required, text passes dE with one of the two private-key
                // headers, or passes dE with "<RSAKeyValue>" and holds "<D>" or "<d>" at a
                // position above 0.
                valid = buffer.dE("-----BEGIN RSA PRIVATE") || buffer.dE("-----BEGIN PRIVATE");
                if (!valid && buffer.dE("<RSAKeyValue>"))
                {
                    valid = buffer.IndexOf("<D>") > 0 || buffer.IndexOf("<d>") > 0;
                }
            }
            else
            {
                // In the public case, passing dE with any one of these three prefixes is enough.
                valid = buffer.dE("-----BEGIN RSA") || buffer.dE("-----BEGIN PUBLIC") || buffer.dE("<RSAKeyValue>");
            }
            if (!valid)
            {
                throw new ConnectionException(122, "The specified key is invalid.");
            }
        }

        public static void WriteParameters(System.Security.Cryptography.RSAParameters xmlKey, TextBuffer2 pemKey)
        {
            // Appends rather than replaces, so callers reset the target first.
            pemKey.Append(CryptoKeyCodec.ExportRsaPem(xmlKey));
        }

        public static System.Security.Cryptography.RSAParameters ParseKeyString(string pem)
        {
            // This is the same conversion as ImportKeyFile, but with a different first argument to
            // CertificateRecord and no filtering of parts.
            CertificateRecord record = new CertificateRecord(7, pem, "", "*");

            var result = (System.Security.Cryptography.RSAParameters)CryptoKeyCodec.ExportRsaPrivateKey(record);
            return result;
        }

        public override object Clone()
        {
            // Each buffer is copied, so a change to one key is not seen by the other.
            var clone = (RsaKeyContainer)this.MemberwiseClone();
            clone.keys.EncryptKey = CopyBuffer(this.keys.EncryptKey);
            clone.keys.DecryptKey = CopyBuffer(this.keys.DecryptKey);
            clone.keys.MacKey = CopyBuffer(this.keys.MacKey);
            clone.keys.ClientIv = CopyBuffer(this.keys.ClientIv);
            clone.keys.ServerIv = CopyBuffer(this.keys.ServerIv);
            clone.dqBuffer = CopyBuffer(this.dqBuffer);
            clone.keys.ClientMacKey = CopyBuffer(this.keys.ClientMacKey);
            clone.keys.ServerMacKey = CopyBuffer(this.keys.ServerMacKey);
            clone.output = CopyBuffer(this.output);
            clone.keys.Padding = CopyBuffer(this.keys.Padding);
            return clone;
        }

        private static TextBuffer2 CopyBuffer(TextBuffer2 source)
        {
            // A new TextBuffer2 is made on each call, so the clone and the original never share a
            // buffer object.
            var copy = new TextBuffer2();
            copy.S(source.ToArray(), source.GetLength());
            return copy;
        }
    }
}
