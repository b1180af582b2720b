/*
 * Performs RSA encryption, decryption, signing and verification. Input comes from a byte array, a
 * file, a caller's stream or a preset hash, and output goes to a file, a caller's stream or an
 * in-memory buffer. Settings and buffers live in a shared MessageBuilder.BuildState, whose Context
 * is the RsaAlgorithm that does the work. Each operation loads a key from a key container or a
 * certificate into Context, then opens streams with OpenStreams and releases them through
 * CloseStreams in a finally block. Sign and Verify first reduce the input to a hash in
 * state.Sender, then sign it into state.Recipient or check it against state.Recipient.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// The bribenexrsa component supports RSA encryption, decryption, signing, and verification.
	/// </summary>
	internal sealed class RsaCryptoProcessor : SessionBase
	{
		protected internal ByteBuffer Buffer;
		private CertificateRecord recipientCertificate;
		/// <summary>
		/// Either supplied by the caller or opened by OpenStreams; CloseStreams sets it back to
		/// null when this class owns it, so the next operation resolves its source again.
		/// </summary>
		protected internal StreamWrapper InputStream;
		private StreamWrapper outputStream;
		private TextBuffer2 inputFileName;
		private TextBuffer2 outputFileName;
		/// <summary>
		/// Byte count reported by the input stream, or -1 when it cannot be read; UpdateProgress
		/// computes a percentage only when this is positive.
		/// </summary>
		private long inputSize;
		/// <summary>
		/// Running total for progress reporting, zeroed by OpenStreams at the start of each
		/// operation.
		/// </summary>
		private long bytesProcessed;
		private bool overwrite;
		private bool detached;
		private int keySize;
		private bool useOaep;
		private int saltLength;
		private bool usePss;
		private TextBuffer2 hashAlgorithm;
		/// <summary>
		/// Set by OpenStreams for each operation. The value is true when this class opened the
		/// stream itself; otherwise it is copied from closeInputStreamAfterProcessing for input and
		/// from state.IsSigned for output. CloseStreams acts only on flagged streams.
		/// </summary>
		private bool closeInput;
		private bool closeOutput;
		private bool closeInputStreamAfterProcessing;
		/// <summary>
		/// Shared operation state: the key containers, certificates, data and hash buffers, the
		/// RsaAlgorithm Context and the optional parent callback.
		/// </summary>
		private MessageBuilder.BuildState state;

		#region Protected Hidden Methods

        /// <summary>
        /// Constructs and initializes an instance of bribenexrsa.
        /// </summary>
        public RsaCryptoProcessor(object parent, object fireError) :  base(fireError)
        {
            this.state = new MessageBuilder.BuildState();
            this.state.SignerKey = new RsaKeyContainer();
            this.state.DecryptKey = new RsaKeyContainer();
            this.state.PrivateKey = new RsaKeyContainer();
            this.Buffer = new ByteBuffer();
            this.state.Recipient = new TextBuffer2();
            this.state.Sender = new TextBuffer2();
            this.state.TimeStamp = null;
            this.state.Nonce = null;
            this.recipientCertificate = null;
            this.state.Algorithm = null;
            this.InputStream = null;
            this.outputStream = null;
            this.inputFileName = new TextBuffer2();
            this.outputFileName = new TextBuffer2();
            this.state.Envelope = new ByteBuffer();
            this.state.Payload = new TextBuffer2();
            this.useOaep = false;
            this.state.Receipt = new TextBuffer2();
            this.hashAlgorithm = new TextBuffer2();
            this.closeInput = false;
            this.closeOutput = false;
            // By default a caller's input stream is closed after processing, and state.IsSigned,
            // which decides whether a caller's output stream is released, starts true.
            this.closeInputStreamAfterProcessing = true;
            this.state.IsSigned = true;

            // Progress and result callbacks reach the parent only when it implements
            // IOffsetWriter2; otherwise OnResult and ReportProgress return at once.
            if (parent is IOffsetWriter2)
            {
                this.state.Algorithm = (IOffsetWriter2)parent;
            }

			// Default key size of 1024 bits. ApplyConfigProperty can change it, but it reaches the
			// provider only through GenerateKey or a rebuild of Context.
			this.keySize = 1024;
			this.state.Context = new RsaAlgorithm(CryptoHelpers.LoadAsymmetricKey("rsa"), this.keySize);

            // The salt length of -1 is passed unchanged to Context.Sign and Context.Verify unless
            // SaltLength is configured.
            this.saltLength = -1;
            this.usePss = false;

			// Reset must run after Context exists because it calls Context.EnsureRsaProvider. It
			// also leaves Mode at 0 and useOaep, overwrite and detached at false.
			Reset();

            this.hashAlgorithm.Set("SHA1");
		}

        public byte[] GetHashValue()
        {
          return (byte[])this.state.Sender.ToArray();
        }

        /// <summary>
        /// Setting a hash directly clears the stream, data and file inputs, so PrepareHashValue
        /// skips hashing and uses this value as it is.
        /// </summary>
        public void SetHashValue(byte[] value)
        {
              this.InputStream = null;
              this.state.Envelope.y();
              this.inputFileName.Reset();
              this.state.Sender.P(value);
        }

        public byte[] GetSignature()
        {
          return (byte[])this.state.Recipient.ToArray();
        }

        public void SetSignature(byte[] value)
        {
          this.state.Recipient.P(value);
        }

        public int GetHashAlgorithmId()
        {
          return this.state.Mode;
        }

        public void SetHashAlgorithmId(int value)
        {
          this.state.Mode = value;
        }

        public bool GetUseOaep() {
			return this.useOaep;
		}

		public void SetUseOaep(bool value) {
			this.useOaep = value;
		}

        public byte[] GetData()
        {
          return (byte[])this.state.Envelope.o();
        }

        /// <summary>
        /// Clearing state.Sender makes the next Sign or Verify hash this data again instead of
        /// reusing an earlier hash; SetInputFileName and SetInputStream do the same.
        /// </summary>
        public void SetData(byte[] value)
        {
          this.state.Sender.Reset();
          this.state.Envelope.j(value);
        }

        public byte[] GetOutputBuffer()
        {
          return (byte[])this.state.Payload.ToArray();
        }

		/// <summary>
		/// Returns the input file name stored by SetInputFileName.
		/// </summary>
		public string GetTimeoutValue()
		{
			return this.inputFileName.GetText();
		}

		public void SetInputFileName(string inFile)
		{
            this.state.Sender.Reset();
			this.inputFileName.Set(inFile);
		}

		public string GetOutputFileName()
		{
			return this.outputFileName.GetText();
		}

		public void SetOutputFileName(string outFile)
		{
			this.outputFileName.Set(outFile);
		}

		public bool GetOverwrite()
		{
			return this.overwrite;
		}

		public void SetOverwrite(bool overwrite)
		{
			this.overwrite = overwrite;
		}

		public bool GetDetached()
		{
			return this.detached;
		}

		public void SetDetached(bool value)
		{
			this.detached = value;
		}

        public string GetHashAlgorithm()
        {
          return this.hashAlgorithm.GetText();
        }

		/// <summary>
		/// Stores the hash name passed as the last argument to Context.Encrypt and Context.Decrypt;
		/// the MGF1HashAlgorithm setting reads and writes this value.
		/// </summary>
		public void SetCulture(string value)
        {
          this.hashAlgorithm.Set(value);
        }

        public string GetOaepParams()
        {
          return this.state.Receipt.GetText();
        }

        /// <summary>
        /// When useOaep is on and this text is non-empty, Encrypt and Decrypt convert it into the
        /// label bytes.
        /// </summary>
        public void SetOaepParams(string value)
        {
          this.state.Receipt.Set(value);
        }

		/// <summary>
		/// LoadKey falls back to this certificate when the key material container is empty.
		/// </summary>
		public void SetCertificate(CertificateRecord cert)
        {
          this.state.TimeStamp = cert;
        }

		public CertificateRecord GetCertificate()
		{
			return this.state.TimeStamp;
		}

		/// <summary>
		/// Verification falls back to this certificate when the signer key container is empty.
		/// </summary>
		public void SetSignerCertificate(CertificateRecord cert)
        {
          this.state.Nonce = cert;
        }

		public CertificateRecord GetSignerCertificate()
		{
			return this.state.Nonce;
		}

		/// <summary>
		/// Decryption falls back to this certificate when the recipient key container is empty.
		/// </summary>
		public void SetRecipientCertificate(CertificateRecord cert)
		{
			this.recipientCertificate = cert;
		}

		public CertificateRecord GetRecipientCertificate()
		{
			return this.recipientCertificate;
		}

        /// <summary>
        /// LoadKey reads this container for Encrypt and signing, and GenerateKey fills it.
        /// </summary>
        public RsaKeyContainer GetKeyMaterial()
        {
          return this.state.SignerKey;
        }

        public void SetKeyMaterial(RsaKeyContainer value)
        {
          this.state.SignerKey = value;
        }

        public RsaKeyContainer GetSignerKey()
        {
          return this.state.PrivateKey;
        }

		public void SetSignerKey(RsaKeyContainer value)
        {
          this.state.PrivateKey = value;
        }

        public RsaKeyContainer GetRecipientKey()
        {
          return this.state.DecryptKey;
        }

        public void SetRecipientKey(RsaKeyContainer value)
        {
          this.state.DecryptKey = value;
        }

		#endregion

		/// <summary>
		/// Each recognised name does one of two things. For a value request it returns the current
		/// value after a fixed prefix; otherwise it stores the node's value and returns an empty
		/// string. Unmatched names, and ExchangeAlgorithm or SignatureAlgorithm when not queried,
		/// go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet confNode)
		{
			if (confNode.Is("UseOAEP"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.useOaep;

				this.useOaep = confNode.AsBool();
			}
			else if (confNode.Is("UsePSS"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.usePss;

				this.usePss = confNode.AsBool();
			}
			else if (confNode.Is("SaltLength"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.saltLength;

				this.saltLength = confNode.AsInt();
			}
			else if (confNode.Is("KeySize"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.GetCurrentKeySize();

				// The new size is only stored here; the provider is resized when GenerateKey runs,
				// while a KeySize query reads the provider's current size.
				this.keySize = confNode.AsInt();
			}
			else if (confNode.Is("ExchangeAlgorithm") && confNode.IsValueRequest())
			{
				return "RSA-PKCS1-KeyEx";
			}
			else if (confNode.Is("SignatureAlgorithm") && confNode.IsValueRequest())
			{
				return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
			}
			else if (confNode.Is("CloseInputStreamAfterProcessing"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.closeInputStreamAfterProcessing;

				this.closeInputStreamAfterProcessing = confNode.AsBool();
			}
			else if (confNode.Is("CloseOutputStreamAfterProcessing"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.state.IsSigned;

				this.state.IsSigned = confNode.AsBool();
			}
			else if (confNode.Is("KeyFormat"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.state.SignerKey.GetMode();

				// One format applies to all three key containers, and a query reports the key
				// material container's mode.
				this.state.SignerKey.SetMode(confNode.AsInt());
				this.state.PrivateKey.SetMode(confNode.AsInt());
				this.state.DecryptKey.SetMode(confNode.AsInt());
			}
			else if (confNode.Is("UseFIPSCompliantAPI"))
			{
				if (confNode.IsValueRequest())
					return base.ApplyConfigProperty(confNode);

				// Only a real change of the setting rebuilds Context with the current keySize,
				// which discards any key already imported into it.
				if (SessionBase.useFipsCompliant != confNode.AsBool())
				{
					base.ApplyConfigProperty(confNode);
					this.state.Context = new RsaAlgorithm(CryptoHelpers.LoadAsymmetricKey("rsa"), this.keySize);
				}
			}
			else if (confNode.Is("MGF1HashAlgorithm"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.GetHashAlgorithm();

				this.SetCulture(confNode.AsString());
			}
			else if (confNode.Is("OAEPparams"))
			{
				if (confNode.IsValueRequest())
					return "\x0002\x0651\x0003\x0651\x0002\x0651\x0004\x0651\x0001\x0651\x0002\x0651\x0001" + this.GetOaepParams();

				this.SetOaepParams(confNode.AsString());
			}
			else
			{
				return base.ApplyConfigProperty(confNode);
			}
			return "";
		}

        /// <summary>
        /// Resizes the provider to keySize, lets EnsureRsaProvider create fresh key material at
        /// that size, then exports it with ExportKey(true, false) into the key material container.
        /// For example, with keySize 2048 the RSACryptoServiceProvider path builds a new 2048-bit
        /// provider before the export.
        /// </summary>
        public void GenerateKey()
        {
            try
            {
                this.SetProviderKeySize(this.keySize);
                this.state.Context.EnsureRsaProvider();
                RSAParameters reference = this.state.Context.ExportKey(true, false);
				this.state.SignerKey.ImportParameters(reference);
			}
            catch (CryptographicException ex)
            {
                throw new ConnectionException((Exception)ex);
            }
        }

        public void Restart()
        {
          this.Reset();
        }

		#region Do encryption and decryption

        /// <summary>
        /// Needs a key from LoadKey and reads the whole input into memory before a single
        /// Context.Encrypt call. CloseStreams runs even on failure, and I/O errors become code 104.
        /// </summary>
        public void Encrypt()
        {
          TextBuffer2 input = new TextBuffer2();
          TextBuffer2 output = new TextBuffer2();
          string hashName = CryptoHelpers.GetHashAlgorithmName(this.state.Mode);
          TextBuffer2 label = new TextBuffer2();
          // The label stays empty unless OAEP is on and OAEP parameters have been set.
          if (this.useOaep && this.state.Receipt.GetLength() > 0)
            CryptoHelpers.WriteAsciiHash(this.state.Receipt.GetText(), label);
          this.LoadKey();
          this.OpenStreams();
          try
          {
            this.ReadInput(input);
            // In detached mode the input is passed through CryptoHelpers.WriteAsciiHash and that
            // result replaces it; Decrypt applies WriteDigestValue to its result in the same mode.
            if (this.detached)
			{
              CryptoHelpers.WriteAsciiHash(input.GetText(), output);
              input.S(output.ToArray(), output.GetLength());
              output.Reset();
            }
            output.b(this.state.Context.Encrypt(input.ToArray(), this.useOaep, label.ToArray(), hashName, this.hashAlgorithm.GetText()));
            this.outputStream.Write(output.ToArray());
          }
          catch (IOException ex)
          {
              throw new ConnectionException(104, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
          }
          catch (CryptographicException ex)
          {
				throw new ConnectionException((Exception)ex);
          }
          finally
          {
            this.CloseStreams();
          }
        }

        public void Decrypt()
        {
          TextBuffer2 input = new TextBuffer2();
          TextBuffer2 output = new TextBuffer2();
          string hashName = CryptoHelpers.GetHashAlgorithmName(this.state.Mode);
          TextBuffer2 label = new TextBuffer2();
          if (this.useOaep && this.state.Receipt.GetLength() > 0)
            CryptoHelpers.WriteAsciiHash(this.state.Receipt.GetText(), label);
          // Decryption uses the recipient key container, or the recipient certificate when that
          // container is empty.
          this.LoadRecipientOrSignerKey(true);
          this.OpenStreams();
          try
          {
            this.ReadInput(input);
            output.b(this.state.Context.Decrypt(input.ToArray(), this.useOaep, label.ToArray(), hashName, this.hashAlgorithm.GetText()));
            if (this.detached)
            {
              input.S(output.ToArray(), output.GetLength());
              output.Reset();
              CryptoHelpers.WriteDigestValue(input.ToArray(), input.GetLength(), output);
            }
            this.outputStream.Write(output.ToArray());
          }
          catch (IOException ex)
          {
			  throw new ConnectionException(104, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
          }
          catch (CryptographicException ex)
          {
				throw new ConnectionException((Exception)ex);
          }
          finally
          {
            this.CloseStreams();
          }
        }

        /// <summary>
		/// Signs the specified data.
		/// </summary>
		public void Sign()
        {
          // The hash is prepared in state.Sender first; the signature then lands in
          // state.Recipient, where GetSignature reads it.
          this.PrepareHashValue();
          this.SignHash();
        }

        public bool Verify()
        {
          this.PrepareHashValue();
          bool result = this.VerifyHash();
		  return result;
        }

		#endregion

		#region IO

        public void SetInputStream(StreamWrapper input)
        {
          this.state.Sender.Reset();
          this.InputStream = input;
        }

        public void SetOutputStream(StreamWrapper output)
        {
          this.outputStream = output;
        }

		#endregion

		#region Internal Methods

		/// <summary>
		/// Returns the instance to a fresh state: new key material in Context, empty containers and
		/// buffers, and cleared file names. Streams are closed according to the last closeInput and
		/// closeOutput flags. Certificates, hash names, key size, PSS, salt and OAEP parameter
		/// settings are kept.
		/// </summary>
		protected internal void Reset()
		{
			this.state.Context.EnsureRsaProvider();
			this.Buffer.y();
			this.state.SignerKey.ClearAll();
			this.state.DecryptKey.ClearAll();
			this.state.PrivateKey.ClearAll();
			this.state.Sender.Reset();
			this.state.Recipient.Reset();
			this.state.Envelope.y();
			this.state.Payload.Reset();
			this.inputFileName.Reset();
			this.outputFileName.Reset();
			this.CloseStreams();
			this.state.Mode = 0;
			this.useOaep = false;
			this.overwrite = false;
			this.detached = false;
			this.inputSize = 0L;
			this.bytesProcessed = 0L;
		}

		/// <summary>
		/// Needs either the certificate or non-empty key material, else code 102. When both exist,
		/// the container wins. Import failures become ConnectionException.
		/// </summary>
		private void LoadKey()
		{
			bool hasCertificate = this.state.TimeStamp != null;
			if (!hasCertificate && this.state.SignerKey.IsEmpty())
			{
				throw new ConnectionException(102, "No Key specified.");
			}

			RSAParameters rsaParameters = new RSAParameters();

			if (hasCertificate && this.state.SignerKey.IsEmpty())
			{
				rsaParameters = this.GetCertificateParameters(this.state.TimeStamp);
			}
			else
			{
				this.state.SignerKey.ExportParameters(ref rsaParameters);
			}

			try
			{
				this.state.Context.ImportParameters2(rsaParameters);
			}
			catch (CryptographicException e)
			{
				throw new ConnectionException((Exception)e);
			}
		}

		/// <summary>
		/// forDecryption selects the recipient pair; false selects the signer pair used by
		/// verification. In both cases the container is preferred over the certificate, and a
		/// missing key gives code 102.
		/// </summary>
		private void LoadRecipientOrSignerKey(bool forDecryption)
		{
			bool hasSignerCertificate = this.state.Nonce != null;
			bool hasRecipientCertificate = this.recipientCertificate != null;

			if (forDecryption && this.state.DecryptKey.IsEmpty() && !hasRecipientCertificate)
			{
				throw new ConnectionException(102, "No RecipientKey specified.");
			}

			if (!forDecryption && this.state.PrivateKey.IsEmpty() && !hasSignerCertificate)
			{
				throw new ConnectionException(102, "No SignerKey specified.");
			}

			RSAParameters rsaParameters = new RSAParameters();

			if (forDecryption)
			{
				if (hasRecipientCertificate && this.state.DecryptKey.IsEmpty())
				{
					rsaParameters = this.GetCertificateParameters(this.recipientCertificate);
				}
				else
				{
					this.state.DecryptKey.ExportParameters(ref rsaParameters);
				}
			}
			else
			{
				if (hasSignerCertificate && this.state.PrivateKey.IsEmpty())
				{
					rsaParameters = this.GetCertificateParameters(this.state.Nonce);
				}
				else
				{
					this.state.PrivateKey.ExportParameters(ref rsaParameters);
				}
			}

			try
			{
				this.state.Context.ImportParameters2(rsaParameters);
			}
			catch (CryptographicException e)
			{
                throw new ConnectionException((Exception)e);
			}
		}

		/// <summary>
		/// Hashes whichever input is present (file name, data or stream) into state.Sender. With no
		/// input, a hash set earlier through SetHashValue must already be there, else code 113. In
		/// detached mode the fresh hash is replaced by its WriteDigestValue form.
		/// </summary>
		private void PrepareHashValue()
		{
		    if (this.inputFileName.GetLength() > 0 || this.state.Envelope.r() > 0 || this.InputStream != null)
			{
                this.ComputeInputHash(this.state.Sender);

                if (this.detached)
                {
                  TextBuffer2 reference = new TextBuffer2();
                  CryptoHelpers.WriteDigestValue(this.state.Sender.ToArray(), this.state.Sender.GetLength(), reference);
                  this.state.Sender.S(reference.ToArray(), reference.GetLength());
                }
			}
			else if (this.state.Sender.GetLength() <= 0)
			{
			    throw new ConnectionException(113, "Input data or HashValue must be specified.");
			}
		}

        /// <summary>
        /// Any failure while reading key parameters from the certificate is reported as code 121.
        /// </summary>
        private RSAParameters GetCertificateParameters(CertificateRecord cert)
        {
              try
              {
                RSAParameters result = (RSAParameters) CryptoKeyCodec.ExportRsaPrivateKey(cert);
                CryptoKeyCodec.NormalizeRsaParameters(ref result);
                return result;
              }
              catch (Exception)
              {
				 throw new ConnectionException(121, "The specified certificate is not suitable for this operation.");
              }
		}

        /// <summary>
        /// Input is taken from the caller's stream, then the input file, then the data buffer.
        /// Output goes to the caller's stream, then the output file, then an in-memory buffer that
        /// CloseStreams copies into state.Payload.
        /// </summary>
        private void OpenStreams()
		{
			this.inputSize = this.bytesProcessed = 0L;

			// Code 111 is raised only when writing to a named file with Overwrite off and
			// CryptoHelpers.IsBase64 accepting the name.
			if (this.outputStream == null && this.outputFileName.GetLength() > 0 && !this.overwrite && CryptoHelpers.IsBase64(this.outputFileName.GetText()))
			{
				throw new ConnectionException(111, "OutputFile already exists and Overwrite is False.");
			}

			this.closeInput = this.closeOutput = false;

			if (this.InputStream == null)
			{
				this.closeInput = true;
				if (this.inputFileName.GetLength() > 0)
				{
					try
					{
						this.InputStream = new FileReadStream(this.inputFileName.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new ConnectionException(SessionBase.CodeReadError, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
					}
				}
				else
				{
					this.InputStream = new ByteArrayStream(this.state.Envelope.o());
				}
			}
			else
			{
				this.closeInput = this.closeInputStreamAfterProcessing;
			}

			try
			{
				// A stream that cannot report its size gives -1, which turns off percentage
				// reporting.
				this.inputSize = this.InputStream.GetAvailable();
			}
			catch (IOException)
			{
				this.inputSize = -1L;
			}

			if (this.outputStream == null)
			{
				this.closeOutput = true;
				if (this.outputFileName.GetLength() > 0)
				{
					try
					{
						this.outputStream = new FileWriteStream(this.outputFileName.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new ConnectionException(306, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
					}
				}
				else
				{
					this.outputStream = new MemoryBufferStream();
				}
			}
			else
			{
				this.closeOutput = this.state.IsSigned;
			}
		}

		/// <summary>
		/// Owned input streams are flushed, closed and dropped. Owned output streams are flushed
		/// and dropped; a memory buffer's bytes are first saved to state.Payload so GetOutputBuffer
		/// can return them. An IOException becomes code 304.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (this.closeInput && this.InputStream != null)
				{
					this.InputStream.Flush();
					this.InputStream.Close();
					this.InputStream = null;
				}

				if (this.closeOutput && this.outputStream != null)
				{
					if (this.outputStream is MemoryBufferStream)
					{
						this.state.Payload.P(((MemoryBufferStream)this.outputStream).ToArray2());
					}
					this.outputStream.Flush();
					this.outputStream = null;
				}
			}
			catch (IOException)
			{
				throw new ConnectionException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Reads the input in blocks of 262,144 bytes, feeds each block to the hash and reports
		/// progress, then ends with an empty final block. The hash name comes from state.Mode, so
		/// the hash algorithm id must be set before signing.
		/// </summary>
		private void ComputeInputHash(TextBuffer2 target)
		{
			string hashName = CryptoHelpers.GetHashAlgorithmName(this.state.Mode);
			byte[] buffer = new byte[256 * 1024];
			int count = 0;
			this.OpenStreams();

			try
			{
				HashAlgorithm hash = (HashAlgorithm)CryptoHelper.CreateHashTransform(hashName);
				do
				{
					count = this.InputStream.Read(buffer);

					if (count > 0)
					{
						CryptoHelpers.ComputeHash(hash, buffer, count, false, target);
					}

					// Also called after the last read, which UpdateProgress ignores because the
					// count is zero or less.
					this.UpdateProgress(count);
				}
				while (count > 0);

				CryptoHelpers.ComputeHash(hash, SessionBase.emptyBytes, 0, true, target);
			}
			catch (IOException ex)
			{
				throw new ConnectionException(104, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
			}
			catch (CryptographicException ex)
			{
				throw new ConnectionException(106, ConnectionException.GetExceptionText(ex));
			}
			finally
			{
				this.CloseStreams();
			}
		}

		/// <summary>
		/// Signs with the key from LoadKey, that is the key material or its certificate.
		/// state.Recipient is cleared first so a failed signing leaves no earlier signature behind.
		/// </summary>
		private void SignHash()
		{
		    string hashName = CryptoHelpers.GetHashAlgorithmName(this.state.Mode);
			this.LoadKey();
			this.state.Recipient.Reset();

            try
			{
				// Detached mode converts the hash text with WriteAsciiHash before signing and
				// stores the signature in its WriteDigestValue form; otherwise the raw hash bytes
				// are signed.
				if (this.detached)
				{
                  TextBuffer2 signature = new TextBuffer2();
                  TextBuffer2 encodedHashValue = new TextBuffer2();
                  CryptoHelpers.WriteAsciiHash(this.state.Sender.GetText(), encodedHashValue);
                  signature.P(this.state.Context.Sign(encodedHashValue.ToArray(), hashName, this.usePss, this.saltLength));
                  CryptoHelpers.WriteDigestValue(signature.ToArray(), signature.GetLength(), this.state.Recipient);
				}
				else
				{
                  this.state.Recipient.P(this.state.Context.Sign(this.state.Sender.ToArray(), hashName, this.usePss, this.saltLength));
				}
			}
			catch (CryptographicException ex)
			{
                    throw new ConnectionException((Exception)ex);
			}
		}

        /// <summary>
        /// Uses the signer key container or signer certificate, and needs a signature in
        /// state.Recipient, else code 124. The provider's result is returned as it is, and a
        /// CryptographicException becomes ConnectionException.
        /// </summary>
        private bool VerifyHash()
        {
            string hashName = CryptoHelpers.GetHashAlgorithmName(this.state.Mode);
			TextBuffer2 hashValue = new TextBuffer2();
			TextBuffer2 signature = new TextBuffer2();
			this.LoadRecipientOrSignerKey(false);

			if (this.state.Recipient.GetLength() <= 0)
			{
				throw new ConnectionException(124, "HashSignature must be specified.");
			}

			// Detached mode converts both stored values with WriteAsciiHash, matching the forms
			// SignHash produces.
			if (this.detached)
			{
                CryptoHelpers.WriteAsciiHash(this.state.Recipient.GetText(), signature);
                CryptoHelpers.WriteAsciiHash(this.state.Sender.GetText(), hashValue);
			}
			else
			{
                hashValue.S(this.state.Sender.ToArray(), this.state.Sender.GetLength());
                signature.S(this.state.Recipient.ToArray(), this.state.Recipient.GetLength());
			}

            try
            {
                return this.state.Context.Verify(hashValue.ToArray(),
                    hashName, signature.ToArray(), this.usePss, this.saltLength);
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException((Exception)ex);
            }
		}

		/// <summary>
		/// Appends every block until Read returns zero or less, so the whole input is held in
		/// memory.
		/// </summary>
		private void ReadInput(TextBuffer2 target)
		{
			byte[] buffer = new byte[256 * 1024];
			int count = 0;

			do
			{
				count = this.InputStream.Read(buffer);

				if (count > 0)
				{
					target.F(buffer, count);
				}
			}
			while (count > 0);
		}

		private int GetCurrentKeySize()
        {
			int reference = this.state.Context.GetKeySize();
			return reference;
		}

		private void SetProviderKeySize(int bitSize)
        {
			this.state.Context.SetKeySize(bitSize);
		}

        /// <summary>
        /// For example, an inputSize of 1,000 and a bytesProcessed of 250 give 25. The result is
        /// capped at 100 and stays -1 when the size is unknown or zero. The arithmetic is done in
        /// long before the cast.
        /// </summary>
        public void UpdateProgress(long progressValue)
        {
          if (progressValue <= 0L)
            return;

          this.bytesProcessed += progressValue;
		  int percentDone = -1;
          if (this.inputSize > 0L)
          {
            percentDone = (int) (this.bytesProcessed * 100L / this.inputSize);
            if (percentDone > 100)
            {
              percentDone = 100;
            }
          }
          this.ReportProgress(this.bytesProcessed, percentDone);
        }

        public override void OnResult(int code, string message)
        {
          if (this.state.Algorithm == null)
            return;

          this.state.Algorithm.SetSource(code, message);
        }

        public void ReportProgress(long bytesDone, int percentDone)
        {
          if (this.state.Algorithm == null)
            return;
          this.state.Algorithm.WriteRange(bytesDone, percentDone);
        }

        /// <summary>
        /// A holder of four int arrays with no logic of its own.
        /// </summary>
        internal sealed class LookupTables
        {
            internal int[] Primary;
            internal int[] Secondary;
            internal int[] Codes;
            internal int[] Masks;
        }

		#endregion
	}
}
