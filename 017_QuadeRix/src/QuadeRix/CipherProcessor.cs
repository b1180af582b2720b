namespace QuadeRix
{
    using MelmeTro;
    using System;
    using System.Security.Cryptography;

    internal class CipherProcessor : SessionBase
    {
		/// <summary>The name of the assembly in a file; the last two arguments are not used.</summary>
		internal static System.Reflection.AssemblyName LoadAssemblyName<T0>(T0 path, int key1, int key2) where T0 : class
		{
			return System.Reflection.AssemblyName.GetAssemblyName((string)(object)path);
		}

        public const int AlgorithmAes = 0;

        public const int AlgorithmBlowfish = 1;

        public const int AlgorithmCast5 = 2;

        public const int AlgorithmDes = 3;

        public const int AlgorithmIdea = 4;

        public const int AlgorithmRc2 = 5;

        public const int AlgorithmRc4 = 6;

        public const int AlgorithmTea = 7;

        public const int AlgorithmTripleDes = 8;

        public const int AlgorithmTwofish = 9;

        public const int PaddingPkcs7 = 0;

        public const int PaddingZeros = 1;

        public const int PaddingNone = 2;

        public const int PaddingAnsiX923 = 3;

        public const int PaddingIso10126 = 4;

        public const int CipherModeCbc = 0;

        public const int CipherModeEcb = 1;

        public const int CipherModeOfb = 2;

        public const int CipherModeCfb = 3;

        public const int CipherModeCts = 4;

        public const int CipherModeOfbAlias = 5;

        public const int CipherModeUnsupported = 6;

        protected internal const int OperationNone = 0;

        protected internal const int OperationEncrypt = 1;

        protected internal const int OperationDecrypt = 2;

        private const int OptionDisabled = 0;

        private const int OptionEnabled = 1;

        private const int StageNone = 0;

        private const int StageReadingIv = 1;

        private const int StageEncrypting = 2;

        private const int StageDecrypting = 3;

        private const int DefaultKeyIterations = 10;

        private const int HmacKeyIterations = 10000;

        private int algorithmId;

        protected internal SymmetricAlgorithm Algorithm;

        protected internal TextBuffer2 DerivedKey = new TextBuffer2();

        protected internal TextBuffer2 InitVector = new TextBuffer2();

        private TextBuffer2 explicitKey = new TextBuffer2();

        private TextBuffer2 inputData = new TextBuffer2();

        private TextBuffer2 inputFileName = new TextBuffer2();

        private TextBuffer2 outputFileName = new TextBuffer2();

        private TextBuffer2 password = new TextBuffer2();

        private StreamWrapper inputStream = null;

        private StreamWrapper outputStream = null;

        private long totalBytes;

        private long processedBytes;

        private bool overwrite = false;

        private bool isStreaming = false;

        private TextBuffer2 additionalAuthData = new TextBuffer2();

        private bool closeInputStream = false;

        private bool closeOutputStream = false;

        private bool closeInputAfterProcessing = true;

        private TextBuffer2 keyPasswordSalt = new TextBuffer2();

        private bool endWithGcmTag = false;

        private int digestPasswordIterations;

        /// <summary>The cipher mode, padding mode and TEA rounds set through CipherMode, PaddingMode and the rounds setter.</summary>
        private int UX;

        private int Ua;

        private int Uy;

        private ConnectionFacade6.TransformState state = new ConnectionFacade6.TransformState();

        public CipherProcessor(object eventSink, object owner, int algorithm)
            : base(owner)
        {
            this.state.InputState = new TextBuffer2();
            this.state.ReadStage = new ByteBuffer();
            this.state.WriteStage = new ByteBuffer();
            this.state.OutputState = new TextBuffer2();
            this.state.IsFinal = true;
            this.state.PendingState = new TextBuffer2();
            if (eventSink is IOffsetReader)
            {
                (this).state.Result = (IOffsetReader)eventSink;
            }

            this.algorithmId = algorithm;
            this.state.IsClosed = false;
            this.endWithGcmTag = false;
            this.state.Flags = 0;
            this.HashAlgorithmName("MD5");
            this.InitializeAlgorithm();
            this.ResetState();
            this.PaddingMode(0);
        }

        public byte[] GetOutput()
        {
            Array output;
            if ((this).DerivedKey.GetLength() > 0)
            {
                output = (this).DerivedKey.ToArray();
            }
            else
            {
                output = (this).InitVector.ToArray();
            }

            return (byte[])output;
        }

        public void SetDerivedKey(byte[] value)
        {
            this.ClearStage();
            (this).DerivedKey.P(value);
        }

        public byte[] GetExplicitKey()
        {
            Array key = (this).explicitKey.ToArray();
            return key as byte[];
        }

        public void SetExplicitKey(byte[] value)
        {
            this.ClearStage();
            (this).explicitKey.P(value);
        }

        public int DigestPasswordIterations()
        {
            int iterations = (this).digestPasswordIterations;
            return iterations;
        }

        public void DigestPasswordIterations(int value)
        {
            (this).digestPasswordIterations = value;
        }

        public int CipherMode()
        {
            int mode = (this).UX;
            return mode;
        }

        public void CipherMode(int value)
        {
            (this).UX = value;
        }

        public int PaddingMode()
        {
            int mode = (this).Ua;
            return mode;
        }

        public void PaddingMode(int value)
        {
            (this).Ua = value;
        }

        public int BlockSize()
        {
            int size = CryptoHelper.GetFeedbackSize((this).Algorithm);
            return size;
        }

        public void BlockSize(int value)
        {
            try
            {
                CryptoHelper.SetFeedbackSize((this).Algorithm, value);
            }
            catch (CryptographicException)
            {
                this.state.Flags = 0;
                throw new ConnectionException(107, "Block size is not valid for this algorithm.");
            }

            (this).DerivedKey.bt(value / 8);
            (this).InitVector.bt(value / 8);
            this.ApplyBlockSize(value);
        }

        public void ApplyBlockSize(int value)
        {
            CipherSetup.V<SymmetricAlgorithm>((this).Algorithm, value, 835, '̮');
        }

        public int KeySize()
        {
            try
            {
                return CryptoHelper.GetBlockSize((this).Algorithm);
            }
            catch (CryptographicException)
            {
                throw new ConnectionException(108, "Key size is not valid for this algorithm.");
            }
        }

        public void KeySize(int value)
        {
            try
            {
                CryptoHelper.SetFeedbackSize((this).Algorithm, value);
            }
            catch (CryptographicException)
            {
                throw new ConnectionException(108, "Key size is not valid for this algorithm.");
            }
        }

        public byte[] InputData()
        {
            Array data = (this).inputData.ToArray();
            return data as byte[];
        }

        public void InputData(byte[] value)
        {
            this.ClearStage();
            (this).inputData.P(value);
        }

        public byte[] GetIv()
        {
            Array output = (this).state.InputState.ToArray();
            return (byte[])output;
        }

        public string InputFileName()
        {
            IComparable<String> name = (this).inputFileName.GetText();
            return name as string;
        }

        public void InputFileName(string value)
        {
            this.ClearStage();
            (this).inputFileName.Set(value);
        }

        public string OutputFileName()
        {
            ICloneable name = (this).outputFileName.GetText();
            return (string)name;
        }

        public void AddSignedElementId(string value)
        {
            this.ClearStage();
            (this).outputFileName.Set(value);
        }

        public void AlgorithmId(int value)
        {
            (this).algorithmId = value;
        }

        public int AlgorithmId()
        {
            int id = (this).algorithmId;
            return id;
        }

        public bool IsStreaming()
        {
            bool value = (this).isStreaming;
            return value;
        }

        public void IsStreaming(bool value)
        {
            (this).isStreaming = value;
        }

        public bool Overwrite()
        {
            bool value = (this).overwrite;
            return value;
        }

        public void Overwrite(bool value)
        {
            (this).overwrite = value;
        }

        public bool IncludeIv()
        {
            bool value = (this).state.IsClosed;
            return value;
        }

        public void IncludeIv(bool value)
        {
            this.state.IsClosed = value;
        }

        public bool EndWithGcmTag()
        {
            bool value = (this).endWithGcmTag;
            return value;
        }

        public void EndWithGcmTag(bool value)
        {
            (this).endWithGcmTag = value;
        }

        public void AuthTagLength(int value)
        {
            this.state.Count = value;
        }

        public int AuthTagLength()
        {
            int length = (this).state.Count;
            return length;
        }

        public void Password(string value)
        {
            (this).password.Set(value);
        }

        public string Password()
        {
            Object value = (this).password.GetText();
            return (string)value;
        }

        public void SetTeaVariant(int variant)
        {
            this.state.Length = variant;
            try
            {
                if (this.state.Length == 0)
                {
                    this.Algorithm = CryptoHelper.CreateSymmetricAlgorithm("xxtea");
                }
                else
                {
                    if (this.state.Length == 1)
                    {
                        this.Algorithm = CryptoHelper.CreateSymmetricAlgorithm("xtea");
                    }
                    else
                    {
                        if (this.state.Length == 2)
                        {
                            this.Algorithm = CryptoHelper.CreateSymmetricAlgorithm("tea");
                        }
                    }
                }
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(101, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 4, 87));
            }
        }

        public int TeaVariant()
        {
            int variant = (this).state.Length;
            return variant;
        }

        public void SetTeaRounds(int rounds)
        {
            (this).Uy = rounds;
            if (this.state.Length == 2)
            {
                ((TeaTransform)(this).Algorithm).SetRounds((this).Uy);
            }
            else
            {
                if (this.state.Length == 1)
                {
                    ((XteaTransform)(this).Algorithm).SetRounds((this).Uy);
                }
            }
        }

        public void HashAlgorithmName(string name)
        {
            (this).state.PendingState.Set(name);
        }

        public void AuthTag(string tag)
        {
            (this).state.OutputState.Set(tag);
        }

        public void EncryptFile()
        {
            this.ProcessFile(true);
        }

        public void DecryptFile()
        {
            this.ProcessFile(false);
        }

        public byte[] Encrypt(byte[] data, bool isFinal)
        {
            Object result = this.TransformData(true, data, data.Length, isFinal);
            return result as byte[];
        }

        public byte[] Decrypt(byte[] data, bool isFinal)
        {
            Object result = this.TransformData(false, data, data.Length, isFinal);
            return result as byte[];
        }

        public void Reset()
        {
            this.ResetState();
        }

        public void SetInputSource(StreamWrapper stream)
        {
            (this).inputStream = stream;
        }

        public void SetOutputSink(StreamWrapper stream)
        {
            (this).outputStream = stream;
        }

        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("CloseInputStreamAfterProcessing"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)this.closeInputAfterProcessing, 567, 570);
                }

                (this).closeInputAfterProcessing = option.AsBool();
            }
            else if (option.Is("CloseOutputStreamAfterProcessing"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)this.state.IsFinal, 578, 591);
                }

                this.state.IsFinal = option.AsBool();
            }
            else if (option.Is("BlockSize")
                && (this.algorithmId != 6))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)this.BlockSize(), 632, 629);
                }

                this.state.Flags = option.AsInt();
            }
            else if (option.Is("KeySize"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)this.KeySize(), 3, 14);
                }

                this.KeySize(option.AsInt());
            }
            else if (option.Is("IncludeIV")
                && (this.algorithmId != 6))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)this.IncludeIv(), 813, 800);
                }

                this.IncludeIv(option.AsBool());
            }
            else if (option.Is("endWithGCMTag"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)this.EndWithGcmTag(), 608, 621);
                }

                this.EndWithGcmTag(option.AsBool());
            }
            else if (option.Is("TeaRounds"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)(this).Uy, 416, 429);
                }

                this.SetTeaRounds(option.AsInt());
            }
            else if (option.Is("XTEAAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)this.state.Offset, 499, 510);
                }

                this.state.Offset = option.AsInt();
            }
            else if (option.Is("KeyPasswordAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return (string)PathAndCryptoSupport.JoinPaths<String, String>("", this.state.PendingState.GetText(), 867, 836);
                }

                this.HashAlgorithmName(option.AsString());
            }
            else if (option.Is("UseFIPSCompliantAPI"))
            {
                if (option.IsValueRequest())
                {
                    return base.ApplyConfigProperty(option);
                }

                if (SessionBase.useFipsCompliant != option.AsBool())
                {
                    base.ApplyConfigProperty(option);
                    this.InitializeAlgorithm();
                }
            }
            else if (option.Is("CipherMode"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)(this).CipherMode(), 340, 345);
                }

                this.CipherMode(option.AsInt());
            }
            else if (option.Is("KeyPasswordSalt"))
            {
                if (option.IsValueRequest())
                {
                    return (string)PathAndCryptoSupport.JoinPaths<String, String>("", (this).keyPasswordSalt.GetText(), 859, 892);
                }

                (this).keyPasswordSalt.Set(option.AsString());
            }
            else if (option.Is("DigestPasswordIterations"))
            {
                if (option.IsValueRequest())
                {
                    return (string)MelmeTro.BeldeVio.Profile.ToStringOf<Object, Object>("", (Object)(this).digestPasswordIterations, 99, 110);
                }

                (this).digestPasswordIterations = option.AsInt();
            }
            else if (option.Is("AdditionalAuthData"))
            {
                if (option.IsValueRequest())
                {
                    return (string)PathAndCryptoSupport.JoinPaths<String, String>("", (this).additionalAuthData.GetText(), 637, 602);
                }

                (this).additionalAuthData.Set(option.AsString());
            }
            else if (option.Is("AuthTag"))
            {
                if (option.IsValueRequest())
                {
                    return (string)PathAndCryptoSupport.JoinPaths<String, String>("", this.state.OutputState.GetText(), 495, 456);
                }

                this.state.OutputState.Set(option.AsString());
            }
            else if (option.Is("AuthTagLength"))
            {
                if (option.IsValueRequest())
                {
                    return (this).state.Count + "";
                }

                this.state.Count = option.AsInt();
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }

            return "";
        }

        protected internal virtual void ResetState()
        {
            this.ClearStage();
            (this).inputData.Reset();
            (this).state.InputState.Reset();
            (this).inputFileName.Reset();
            (this).outputFileName.Reset();
            (this).state.ReadStage.y();
            (this).state.WriteStage.y();
            (this).explicitKey.Reset();
            (this).DerivedKey.Reset();
            (this).InitVector.Reset();
            (this).password.Reset();
            (this).keyPasswordSalt.Reset();
            (this).additionalAuthData.Reset();
            (this).state.OutputState.Reset();
            this.CloseStreams();
            this.totalBytes = 0L;
            this.processedBytes = 0L;
            this.state.Count = 96;
            (this).overwrite = false;
            (this).isStreaming = false;
            (this).Ua = 0;
            (this).UX = 0;
            this.state.Offset = 0;
            (this).Uy = 64;
            this.state.Length = 0;
            (this).digestPasswordIterations = -1;
        }

        protected internal virtual void InitializeAlgorithm()
        {
            try
            {
                int id = this.algorithmId;
                switch (id)
                {
                    case 0:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("aes");
                        break;

                    case 3:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("des");
                        break;

                    case 4:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("idea");
                        break;

                    case 5:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("rc2");
                        break;

                    case 6:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("rc4");
                        break;

                    case 8:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("3des");
                        break;

                    case 1:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("blowfish");
                        break;

                    case 9:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("twofish");
                        break;

                    case 2:
                        (this).Algorithm = CryptoHelper.CreateSymmetricAlgorithm("cast5");
                        break;

                    case 7:
                        if ((((this).state.Length == 0) || ((this).state.Length == 1)) || ((this).state.Length == 2))
                        {
                            this.SetTeaVariant((this).state.Length);
                        }
                        else
                        {
                            throw new ConnectionException(101, "Unsupported algorithm");
                        }

                        break;

                    default:
                        throw new ConnectionException(101, "Unsupported algorithm");

                }

            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(101, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 689, 738));
            }
        }

        protected internal virtual void ValidateAlgorithmSettings(bool encrypt)
        {
            if ((this).algorithmId == 7)
            {
                if ((this).state.Length == 0)
                {
                    if (((this).BlockSize() > 2048) && (((this).PaddingMode() == 0) || ((this).PaddingMode() == 3) || ((this).PaddingMode() == 4)))
                    {
                        throw new ConnectionException(119, "Invalid PaddingMode.");
                    }
                }

                this.SetTeaRounds((this).Uy);
                if (this.state.Length == 1)
                {
                    ((XteaTransform)(this).Algorithm).SetVariant((this).state.Offset);
                }
            }
        }

        private void OpenStreams()
        {
            this.totalBytes = (this).processedBytes = 0L;
            if (((this).outputStream == null) && ((this).outputFileName.GetLength() > 0) && !(this).overwrite && CryptoHelpers.IsBase64((this).outputFileName.GetText()))
            {
                throw new ConnectionException(111, "OutputFile already exists and Overwrite is False.");
            }

            (this).closeInputStream = (this).closeOutputStream = false;
            if ((this).inputStream == null)
            {
                this.closeInputStream = true;
                if ((this).inputFileName.GetLength() > 0)
                {
                    try
                    {
                        (this).inputStream = new FileReadStream((this).inputFileName.GetText());
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        throw new ConnectionException(SessionBase.CodeReadError, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
                    }
                }
                else
                {
                    (this).inputStream = new ByteArrayStream((this).inputData.ToArray());
                }
            }
            else
            {
                (this).closeInputStream = (this).closeInputAfterProcessing;
            }

            try
            {
                this.totalBytes = (this).inputStream.GetAvailable();
            }
            catch (System.IO.IOException)
            {
                (this).totalBytes = -1L;
            }

            if ((this).outputStream == null)
            {
                (this).closeOutputStream = true;
                if ((this).outputFileName.GetLength() > 0)
                {
                    try
                    {
                        (this).outputStream = new FileWriteStream((this).outputFileName.GetText());
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        throw new ConnectionException(306, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
                    }
                }
                else
                {
                    (this).outputStream = new MemoryBufferStream();
                }
            }
            else
            {
                (this).closeOutputStream = (this).state.IsFinal;
            }
        }

        private void CloseStreams()
        {
            try
            {
                if (((this).closeInputStream && ((this).inputStream != null)))
                {
                    (this).inputStream.Flush();
                    (this).inputStream.Close();
                    (this).inputStream = null;
                }

                if (((this).closeOutputStream && ((this).outputStream != null)))
                {
                    if ((this).outputStream is MemoryBufferStream)
                    {
                        (this).state.InputState.P(((MemoryBufferStream)(this).outputStream).ToArray2());
                    }

                    (this).outputStream.Flush();
                    (this).outputStream = null;
                }
            }
            catch (System.IO.IOException)
            {
                throw new ConnectionException(304, "Error writing data.");
            }
        }

        private void InitializeTransform(bool encrypt)
        {
            this.ValidateAlgorithmSettings(encrypt);
            bool isGcm = (((this).UX == 6) && ((this).algorithmId == 0));
            if (isGcm)
            {
                try
                {
                    (this).Algorithm = AeadCipher.CreateDefault();
                }
                catch (CryptographicException)
                {
                }
            }

            this.ApplyCipherMode((this).UX);
            this.ApplyPaddingMode((this).Ua);
            if ((this).state.Flags > 0)
            {
                this.BlockSize((this).state.Flags);
            }

            try
            {
                int keyLength = this.KeySize() / 8;
                int blockLength = this.BlockSize() / 8;
                int ivLength = isGcm ? 12 : blockLength;
                if ((this).password.GetLength() > 0)
                {
                    byte[] key = new byte[keyLength];
                    byte[] iv = new byte[ivLength];
                    this.ValidateKeyPasswordAlgorithm();
                    TextBuffer2 hashName = new TextBuffer2();
                    hashName.Set(this.state.PendingState.GetText());
                    hashName.NX("-", "");
                    hashName.NX("_", "");
                    hashName.D();
                    var iterations = (this).digestPasswordIterations;
                    if (this.digestPasswordIterations == -1)
                    {
                        iterations = DefaultKeyIterations;
                        if (hashName.IndexOf("HMAC") >= 0)
                        {
                            iterations = HmacKeyIterations;
                        }
                    }
                    else
                    {
                        iterations = (this).digestPasswordIterations;
                    }
                    TextBuffer2 salt = new TextBuffer2();
                    if ((((this).keyPasswordSalt.GetLength() >= 2) && CryptoHelpers.IsAlphanumeric((this).keyPasswordSalt.CharAt(0))) && CryptoHelpers.IsAlphanumeric((this).keyPasswordSalt.CharAt(1)))
                    {
                        salt.P(EncodingHelper.TransformWithKey(8, (this).keyPasswordSalt.ToArray()));
                    }

                    KeyDerivation derivation = new KeyDerivation();
                    if (salt.GetLength() > 0)
                    {
                        derivation.SetSalt(salt.ToArray());
                    }

                    derivation.SetHashName(hashName.GetText());
                    derivation.SetPassword((this).password.GetText());
                    derivation.DeriveKeyWithCount(iterations, key, iv);
                    (this).DerivedKey.S(iv, ivLength);
                    (this).explicitKey.S(key, keyLength);
                }

                if ((this).explicitKey.GetLength() <= 0)
                {
                    throw new ConnectionException(102, "No Key specified.");
                }

                SocketConnectionBase.InitializeCipher<SymmetricAlgorithm>((this).Algorithm, (this).explicitKey.ToArray(), 211, 'ú');
                (this).InitVector.bo((this).DerivedKey);
                if (((this).algorithmId != 6) && (this.CipherMode() != 1) && ((this).InitVector.GetLength() <= 0))
                {
                    if (!(encrypt))
                    {
                        throw new ConnectionException(103, "IV must be specified.");
                    }

                    CryptoHelpers.AppendInt((this).InitVector, ivLength);
                }

                if ((this).InitVector.GetLength() > 0)
                {
                    if (isGcm)
                    {
                        ((AeadCipher)(this).Algorithm).WriteIV((this).InitVector.ToArray());
                    }
                    else
                    {
                        (this).Algorithm.IV = (this).InitVector.ToArray();
                    }
                }

                if (isGcm)
                {
                    TextBuffer2 buffer = new TextBuffer2();
                    if ((this).additionalAuthData.GetLength() > 0)
                    {
                        if (!CryptoHelpers.IsHexString((this).additionalAuthData.GetText()))
                        {
                            throw new ConnectionException(127, "AdditionalAuthData must be hex encoded.");
                        }

                        CryptoHelpers.WriteAsciiHash((this).additionalAuthData.GetText(), buffer);
                        ((AeadCipher)(this).Algorithm).SetAssociatedData(buffer.ToArray());
                    }

                    if (encrypt)
                    {
                        if ((this).state.Count > 0)
                        {
                            try
                            {
                                ((AeadCipher)(this).Algorithm).SetTagLength((this).state.Count);
                            }
                            catch (CryptographicException tagError)
                            {
                                throw new ConnectionException(125, ConnectionException.GetExceptionText(tagError));
                            }
                        }
                    }
                    else
                    {
                        if ((this).state.OutputState.GetLength() > 0)
                        {
                            buffer.Reset();
                            CryptoHelpers.WriteAsciiHash((this).state.OutputState.GetText(), buffer);
                            try
                            {
                                ((AeadCipher)(this).Algorithm).SetTag(buffer.ToArray());
                            }
                            catch (CryptographicException tagError)
                            {
                                throw new ConnectionException(125, ConnectionException.GetExceptionText(tagError));
                            }
                        }
                        else
                        {
                            if (!((this).endWithGcmTag))
                            {
                                throw new ConnectionException(126, "AuthTag must be specified.");
                            }
                        }
                    }
                }

                if (!(isGcm))
                {
                    if (encrypt)
                    {
                        this.state.Transform = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>((this).Algorithm, 826, 'Ͳ') as ICryptoTransform;
                    }
                    else
                    {
                        this.state.Transform = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>((this).Algorithm, 662, 'ˑ') as ICryptoTransform;
                    }
                }
                else
                {
                    if (encrypt)
                    {
                        this.state.Transform = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>((AeadCipher)this.Algorithm, 910, 'φ') as ICryptoTransform;
                    }
                    else
                    {
                        this.state.Transform = DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>((AeadCipher)this.Algorithm, 375, 'İ') as ICryptoTransform;
                    }
                }

                if ((this.CipherMode() == 5) && ((this).state.Transform is BlockCipherTransform))
                {
                    ((BlockCipherTransform)this.state.Transform).SetFeedbackSize(8);
                }
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(ex);
            }
        }

        private byte[] TransformData(bool encrypt, byte[] data, int length, bool isFinal)
        {
            int blockLength, ivLength;
            int consumed = 0;
            int count = 0;
            int tagLength = (this).state.Count / 8;
            int written = 0;
            bool isGcm = (((this).UX == 6) && ((this).algorithmId == 0));
            (this).state.ReadStage.y();
            if ((((this).state.Position == 2) || ((this).state.Position == 3)) && ((this).state.Position != (encrypt ? 2 : 3)))
            {
                this.state.Position = 0;
            }

            if (encrypt && ((this).state.Position == 1))
            {
                this.state.Position = 0;
            }

            blockLength = this.BlockSize() / 8;
            ivLength = isGcm ? 12 : blockLength;
            if (((this).state.Position == 0) || ((this).state.Position == 1))
            {
                if ((this).state.IsClosed && !(encrypt))
                {
                    if ((this).state.Position == 0)
                    {
                        (this).DerivedKey.Reset();
                        this.state.Position = 1;
                    }

                    consumed = 0;
                    while ((((this).DerivedKey.GetLength() < ivLength) && (consumed < length)))
                    {
                        (this).DerivedKey.@do(data[consumed++]);
                    }

                    if ((this).DerivedKey.GetLength() < ivLength)
                    {
                        return (byte[])SessionBase.emptyBytes;
                    }

                    length -= consumed;
                    Array remaining = new byte[length];
                    NetworkHelper.CopyBuffer(data, consumed, (byte[])remaining, 0, length);
                    data = remaining as byte[];
                }

                this.InitializeTransform(encrypt);
                (this).state.WriteStage.y();
                if (((this).state.IsClosed && encrypt))
                {
                    (this).state.ReadStage.n((this).InitVector.ToArray(), (this).InitVector.GetLength());
                }

                this.state.Position = encrypt ? 2 : 3;
            }

            (this).state.WriteStage.U(data, length);
            if (((isGcm && !(encrypt)) && (this).endWithGcmTag))
            {
                count = (((this).state.WriteStage.r() - tagLength) / blockLength - 1) * blockLength;
            }
            else
            {
                count = ((this).state.WriteStage.r() / blockLength - 1) * blockLength;
            }

            if (count > 0)
            {
                try
                {
                    Array block = new byte[count];
                    written = (this).state.Transform.TransformBlock((this).state.WriteStage.o(), 0, count, (byte[])block, 0);
                    (this).state.ReadStage.U(block as byte[], written);
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(0, ConnectionException.GetExceptionText(ex));
                }

                (this).state.WriteStage.Uk(count);
            }

            if (isFinal)
            {
                count = (this).state.WriteStage.r();
                if (((isGcm && !(encrypt)) && (this).endWithGcmTag))
                {
                    if (count < tagLength)
                    {
                        throw new ConnectionException(128, "No AuthTag found!");
                    }

                    count -= tagLength;
                    ((ITransformWrapper)this.state.Transform).SetTag((this).state.WriteStage.Uj(count));
                }

                Array finalBlock;
                try
                {
                    finalBlock = (this).state.Transform.TransformFinalBlock((this).state.WriteStage.o(), 0, count);
                    (this).state.ReadStage.U(finalBlock as byte[], ((byte[])finalBlock).Length);
                }
                catch (Exception ex)
                {
                    int code = ConnectionException.GetErrorCode(ex);
                    if (code == 2001)
                    {
                        throw new ConnectionException(128, "Invalid cipher text.");
                    }

                    throw new ConnectionException(code, ConnectionException.GetExceptionText(ex));
                }

                this.ClearStage();
                if (isGcm && encrypt)
                {
                    (this).state.OutputState.Reset();
                    Array tag = ((ITransformWrapper)this.state.Transform).GetTag();
                    if ((this).endWithGcmTag)
                    {
                        (this).state.ReadStage.U(tag as byte[]);
                    }

                    CryptoHelpers.WriteDigestValue((byte[])tag, ((byte[])tag).Length, (this).state.OutputState);
                }
            }

            Array output = (this).state.ReadStage.o();
            return (byte[])output;
        }

        private void ProcessFile(bool encrypt)
        {
            byte[] chunk = new byte[262144];
            int read = 0;
            TextBuffer2 encoded = new TextBuffer2();
            this.OpenStreams();
            try
            {
                object result;
                try
                {
                    do
                    {
                        read = (this).inputStream.Read(chunk);
                        if (read > 0)
                        {
                            if ((this).isStreaming)
                            {
                                encoded.Reset();
                                if (encrypt)
                                {
                                    result = this.TransformData(encrypt, chunk, read, false);
                                    CryptoHelpers.WriteDigestValue((byte[])result, (result as byte[]).Length, encoded);
                                    (this).outputStream.WriteBlock(encoded.ToArray(), 0, encoded.GetLength());
                                }
                                else
                                {
                                    CryptoHelpers.WriteHashedBytes(chunk, 0, read, encoded);
                                    (this).outputStream.Write(this.TransformData(encrypt, encoded.ToArray(), encoded.GetLength(), false));
                                }
                            }
                            else
                            {
                                (this).outputStream.Write(this.TransformData(encrypt, chunk, read, false));
                            }
                        }

                        (this).UpdateProgress(read);
                    }
                    while (read > 0);

                    if ((read <= 0) && !(encrypt) && ((this).state.Position != 3) && ((this).algorithmId != 6))
                    {
                        throw new ConnectionException(112, "Input cannot be empty.");
                    }

                    chunk = this.TransformData(encrypt, (byte[])SessionBase.emptyBytes, 0, true);
                    if ((this).isStreaming && encrypt)
                    {
                        encoded.Reset();
                        CryptoHelpers.WriteDigestValue(chunk, chunk.Length, encoded);
                    }
                    else
                    {
                        encoded.P(chunk);
                    }

                    (this).outputStream.WriteBlock(encoded.ToArray(), 0, encoded.GetLength());
                }
                catch (System.IO.IOException ex)
                {
                    throw new ConnectionException(104, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
                }
            }
            finally
            {
                this.CloseStreams();
            }
        }

        private void ClearStage()
        {
            this.state.Position = 0;
        }

        private void ApplyPaddingMode(int mode)
        {
            this.ClearStage();
            int padding = -1;
            if (mode == 0)
            {
                padding = 2;
            }
            else
            {
                if (mode == 1)
                {
                    padding = 3;
                }
                else
                {
                    if (mode == 2)
                    {
                        padding = 1;
                    }
                    else
                    {
                        if (mode == 3)
                        {
                            padding = 4;
                        }
                        else
                        {
                            if (mode == 4)
                            {
                                padding = 5;
                            }
                        }
                    }
                }
            }

            CryptoHelper.SetPadding((this).Algorithm, (System.Security.Cryptography.PaddingMode)padding);
        }

        private void ApplyCipherMode(int mode)
        {
            this.ClearStage();
            int cipherMode = 0;
            switch (mode)
            {
                case 0:
                    cipherMode = 1;
                    break;

                case 1:
                    cipherMode = 2;
                    break;

                case 2:
                case 5:
                    cipherMode = 3;
                    break;

                case 3:
                    cipherMode = 4;
                    break;

                case 4:
                    cipherMode = 5;
                    break;

                case 6:
                    return;

                default:
                    throw new ConnectionException(101, "Invalid CipherMode.");

            }

            CryptoHelper.SetMode((this).Algorithm, (System.Security.Cryptography.CipherMode)cipherMode);
        }

        private void ValidateKeyPasswordAlgorithm()
        {
            TextBuffer2 name = new TextBuffer2();
            name.Set(this.state.PendingState.GetText());
            name.z();
            if ((name.IndexOf("hmac") != 0) || ((name.IndexOf("ripemd160") < 0) && (name.IndexOf("sha1") < 0) && (name.IndexOf("md5") < 0) && (name.IndexOf("sha224") < 0) && (name.IndexOf("sha256") < 0) && (name.IndexOf("sha384") < 0) && (name.IndexOf("sha512") < 0)))
            {
                if (!name.dn("sha1") && !name.dn("md5") && !name.dn("md2"))
                {
                    throw new ConnectionException(101, "Invalid KeyPasswordAlgorithm.");
                }
            }
        }

        public virtual void UpdateProgress(long bytes)
        {
            int percent;
            if (bytes <= 0)
            {
                return;
            }

            (this).processedBytes += bytes;
            percent = -1;
            if ((this).totalBytes > 0)
            {
                percent = (int)((this).processedBytes * 100 / ((this).totalBytes));
                if (percent > 100)
                {
                    percent = 100;
                }
            }

            this.ReportProgress((this).processedBytes, percent);
        }

        public override void OnResult(int code, string message)
        {
            if ((this).state.Result != null)
            {
                (this).state.Result.SetSource(code, message);
            }
        }

        public virtual void ReportProgress(long bytes, int percent)
        {
            if ((this).state.Result != null)
            {
                (this).state.Result.ReadRange(bytes, percent);
            }
        }

    }

}
