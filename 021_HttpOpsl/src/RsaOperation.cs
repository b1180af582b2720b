/*
 * Signs data with RSA: it hashes input from a file, a byte buffer or a caller stream, loads a key
 * into an RsaProvider and stores the signature. Execute drives the flow. PrepareInput hashes
 * through HashInput, which opens streams in OpenStreams, reports progress and closes them in
 * CloseStreams; DoSign then imports the key through PrepareSigningParams and calls the provider.
 * The shared ConnectionState holds the key slots, the input digest, the certificate, the hash id
 * and the stream ownership flags. ApplyConfigProperty reads and writes the options by name.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal sealed class RsaOperation : ConfigurableBase
	{
		private RsaKeyParams alternateKey;
		protected internal KeySizeGuard bufferStream;
		private OperationHandler Signature;
		private StoreCertificate CertSigning;
		private StoreCertificate CertVerification;
		private RsaEventSink eventSink;
		protected internal StreamAdapter inputSource;
		private StreamAdapter outputStream;
		private OperationHandler InputFile;
		private OperationHandler OutputFile;
		private long processedBytes;
		private bool inputIsHash;
		private bool useOaep;
		private bool usePss;
		private HtmlAttribute.ConnectionState state;

		/// <summary>
		/// The provider has to exist before Reset runs, because Reset resets it. Both ownership
		/// flags start false, so the CloseStreams call inside Reset closes nothing. Reset sets the
		/// hash id to 2 (SHA256), the key size starts at 1024, and the MGF1 name is set after
		/// Reset.
		/// </summary>
		public RsaOperation(object EventSink, object Log) : base(Log)
		{
			state = new HtmlAttribute.ConnectionState();
			state.Target = new RsaKeyParams();
			alternateKey = new RsaKeyParams();
			state.Output = new RsaKeyParams();
			bufferStream = new KeySizeGuard();
			Signature = new OperationHandler();
			state.Input = new OperationHandler();
			state.Token = null;

			CertSigning = null;
			CertVerification = null;
			eventSink = null;
			inputSource = null;
			outputStream = null;
			InputFile = new OperationHandler();
			OutputFile = new OperationHandler();
			state.Buffer = new KeySizeGuard();
			output = new OperationHandler();
			useOaep = false;
			inputQueue = new OperationHandler();
			state.Owner = new OperationHandler();
			state.IsPending = false;
			state.Limit = false;
			isPaused = true;
			isConnected = true;

			if (EventSink is RsaEventSink)
			{
				eventSink = (RsaEventSink) EventSink;
			}

			sequence = 1024;
			state.Source = new RsaProvider(CryptoHelpers2.LoadKeyContainer("rsa"), sequence);
			state.Count = -1;
			usePss = false;
			state.IsActive = true;

			Reset();

			state.Owner.SetString("SHA256");
		}

		/// <summary>
		/// Raw input replaces any stream, buffer or file source. With all three cleared,
		/// PrepareInput does not hash and uses this value as the digest to sign.
		/// </summary>
		public void SetInputData(byte[] newValue)
		{
			inputSource = null;
			state.Buffer.Clear();
			InputFile.Clear();

			state.Input.SetBytes(newValue);
		}

		public new byte[] GetLastError()
		{
			object V = Signature.GetBytes();
			return (byte[]) V;
		}

		public void SetSignature(byte[] newValue)
		{
			Signature.SetBytes(newValue);
		}

		public void SetHashAlgorithmId(int newValue)
		{
			state.Status = newValue;
		}

		/// <summary>
		/// Clears the direct input so that PrepareInput hashes this buffer. A set InputFile still
		/// takes priority over it in OpenStreams.
		/// </summary>
		public void SetStreamData(byte[] newValue)
		{
			state.Input.Clear();
			state.Buffer.SetBytes(newValue);
		}

		public void SetInputFile(string newValue)
		{
			state.Input.Clear();
			InputFile.SetString(newValue);
		}

		public void SetOutputFile(string newValue)
		{
			OutputFile.SetString(newValue);
		}

		/// <summary>
		/// Stored as state.IsFinal, which OpenStreams checks before refusing to write over an
		/// existing OutputFile.
		/// </summary>
		public void SetOverwrite(bool newValue)
		{
			state.IsFinal = newValue;
		}

		public void SetInputIsHash(bool newValue)
		{
			inputIsHash = newValue;
		}

		public new string GetTimeoutMilliseconds()
		{
			object V = state.Owner.GetString();
			return V as string;
		}

		public void SetMgf1HashAlgorithm(string newValue)
		{
			state.Owner.SetString(newValue);
		}

		public string GetOaepParams()
		{
			string V = inputQueue.GetString();
			return (string) V;
		}

		public void SetOaepParams(string newValue)
		{
			inputQueue.SetString(newValue);
		}

		public void SetCertificate(StoreCertificate newValue)
		{
			state.Token = newValue;
		}

		public StoreCertificate GetCertificate()
		{
			object V = state.Token;
			return (StoreCertificate)V;
		}

		/// <summary>
		/// On a query, each recognized name returns its current value as a string; otherwise it
		/// stores the new value and returns an empty string. ExchangeAlgorithm and
		/// SignatureAlgorithm only answer queries, so setting them falls through to the base class,
		/// as does any unknown name.
		/// </summary>
		protected internal override string ApplyConfigProperty(ParameterSet ConfigurationString)
		{
			if (ConfigurationString.Is("UseOAEP"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + useOaep;
				}
				useOaep = ConfigurationString.GetBool();
			}
			else if (ConfigurationString.Is("UsePSS"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + usePss;
				}
				usePss = ConfigurationString.GetBool();
			}
			else if (ConfigurationString.Is("SaltLength"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + state.Count;
				}
				state.Count = ConfigurationString.GetInt();
			}
			else if (ConfigurationString.Is("KeySize"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + sequence;
				}
				sequence = ConfigurationString.GetInt();
			}
			else if (ConfigurationString.Is("ExchangeAlgorithm") && ConfigurationString.IsQuery())
			{
				return "RSA-PKCS1-KeyEx";
			}
			else if (ConfigurationString.Is("SignatureAlgorithm") && ConfigurationString.IsQuery())
			{
				return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
			}
			else if (ConfigurationString.Is("CloseInputStreamAfterProcessing"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + isPaused;
				}
				isPaused = ConfigurationString.GetBool();
			}
			else if (ConfigurationString.Is("CloseOutputStreamAfterProcessing"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + isConnected;
				}
				isConnected = ConfigurationString.GetBool();
			}
			else if (ConfigurationString.Is("KeyFormat"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + state.Target.GetKeySize();
				}
				// The same value is written to all three key holders so they stay in step.
				state.Target.SetKeySize(ConfigurationString.GetInt());
				state.Output.SetKeySize(ConfigurationString.GetInt());
				alternateKey.SetKeySize(ConfigurationString.GetInt());
			}
			else if (ConfigurationString.Is("UseFIPSCompliantAPI"))
			{
				if (ConfigurationString.IsQuery())
				{
					return base.ApplyConfigProperty(ConfigurationString);
				}
				// Only an actual change is passed to the base class. The provider is then rebuilt
				// with the current key size, so any key imported into the old provider is dropped.
				if (ConfigurableBase.UseFipsCompliantApi != ConfigurationString.GetBool())
				{
					base.ApplyConfigProperty(ConfigurationString);
					state.Source = new RsaProvider(CryptoHelpers2.LoadKeyContainer("rsa"), sequence);
				}
			}
			else if (ConfigurationString.Is("MGF1HashAlgorithm"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + GetTimeoutMilliseconds();
				}
				SetMgf1HashAlgorithm(ConfigurationString.GetValue());
			}
			else if (ConfigurationString.Is("OAEPparams"))
			{
				if (ConfigurationString.IsQuery())
				{
					return "" + GetOaepParams();
				}
				SetOaepParams(ConfigurationString.GetValue());
			}
			else if (ConfigurationString.Is("CheckDigestInfo"))
			{
				if (ConfigurationString.IsQuery())
				{
					return string.Concat((object) "", (object) state.IsActive);
				}
				state.IsActive = ConfigurationString.GetBool();
			}
			else
			{
				return base.ApplyConfigProperty(ConfigurationString);
			}
			return "";
		}

		public void Execute()
		{
			PrepareInput();
			DoSign();
		}

		/// <summary>
		/// Clears keys, input, output and file names, closes the streams the operation owns, and
		/// sets the hash id back to 2. usePss, the salt length, the MGF1 name, the OAEP params and
		/// the CheckDigestInfo flag keep their values.
		/// </summary>
		protected internal void Reset()
		{
			state.Source.ResetProvider();
			bufferStream.Clear();

			state.Target.ClearComponents();
			alternateKey.ClearComponents();
			state.Output.ClearComponents();

			state.Input.Clear();
			Signature.Clear();
			state.Buffer.Clear();
			output.Clear();

			InputFile.Clear();
			OutputFile.Clear();

			CloseStreams();

			state.Status = 2;
			useOaep = false;
			state.IsFinal = false;
			inputIsHash = false;
			state.Total = 0;
			processedBytes = 0;
		}

		/// <summary>
		/// Key slots win over the certificate: the certificate is read only when no slot is filled,
		/// and with neither present error 102 is thrown. After the import, sequence is refreshed
		/// from the provider so the KeySize query reports the loaded key.
		/// </summary>
		private void PrepareSigningParams()
		{
			bool hasCertificate = state.Token != null;
			RSAParameters sigParams;
			if (state.Target.IsEmpty() && !hasCertificate)
			{
				throw new HttpOpsException(102, "No Key specified.");
			}

			sigParams = default(RSAParameters);
			if (hasCertificate && state.Target.IsEmpty())
			{
				sigParams = GetPublicKeyParameters(state.Token, true);
			}
			else
			{
				state.Target.ExportParameters(ref sigParams);
			}

			try
			{
				state.Source.ImportKey(sigParams);
			}
			catch (CryptographicException e)
			{
				throw new HttpOpsException(e);
			}

			sequence = state.Source.GetKeySize();
		}

		/// <summary>
		/// Input from a file, buffer or stream is hashed into state.Input. With inputIsHash, the
		/// digest is then replaced by its transform-8 string form, which DoSign turns back into
		/// bytes. With no such source, the SetInputData value is used unchanged, and an empty one
		/// raises error 113.
		/// </summary>
		private void PrepareInput()
		{
			if (InputFile.GetLength() > 0 || state.Buffer.GetLength() > 0 || inputSource != null)
			{
				HashInput(state.Input);
				if (inputIsHash)
				{
					OperationHandler encoded = new OperationHandler();
					CryptoHelpers2.ApplyDigest(state.Input.GetBytes(), state.Input.GetLength(), encoded);
					state.Input.SetBytes(encoded.GetBytes(), encoded.GetLength());
				}
			}
			else if (state.Input.GetLength() <= 0)
			{
				throw new HttpOpsException(113, "Input data or HashValue must be specified.");
			}
		}

		/// <summary>
		/// Any failure while extracting or normalizing is reported as error 121.
		/// </summary>
		private RSAParameters GetPublicKeyParameters(StoreCertificate cert, bool isPrivate)
		{
			RSAParameters publicKeyParameters;

			try
			{
				publicKeyParameters = (RSAParameters) KeyConverter.ExtractRsaKey(cert, isPrivate);
				KeyConverter.NormalizeRsaParameters(ref publicKeyParameters);
				return publicKeyParameters;
			}
			catch (Exception)
			{
				throw new HttpOpsException(121, "The specified certificate is not suitable for this operation.");
			}
		}

		/// <summary>
		/// Without a caller input stream, one is opened here from InputFile, or else from the byte
		/// buffer. state.IsPending and state.Limit decide whether CloseStreams may close the input
		/// and the output. They are true for streams opened here and follow the
		/// CloseInputStreamAfterProcessing or CloseOutputStreamAfterProcessing setting for caller
		/// streams.
		/// </summary>
		private void OpenStreams()
		{
			state.Total = processedBytes = 0;
			// An existing OutputFile is refused only when Overwrite is false and no caller output
			// stream is set.
			if (outputStream == null && OutputFile.GetLength() > 0 && !state.IsFinal && CryptoHelpers2.IsFileValid(OutputFile.GetString()))
			{
				throw new HttpOpsException(111, "OutputFile already exists and Overwrite is False.");
			}

			state.IsPending = state.Limit = false;
			if (inputSource == null)
			{
				state.IsPending = true;
				if (InputFile.GetLength() > 0)
				{
					try
					{
						inputSource = new FileBackedStream(InputFile.GetString());
					}
					catch (FileNotFoundException e)
					{
						throw new HttpOpsException(305, "An I/O exception has occurred: " + HttpOpsException.GetMessage(e));
					}
				}
				else
				{
					inputSource = new BytesStream(state.Buffer.GetBytes());
				}
			}
			else
			{
				state.IsPending = isPaused;
			}

			try
			{
				// A length of -1 marks an unknown total, which makes ReportProgress send -1 as the
				// percentage.
				state.Total = inputSource.GetLength32();
			}
			catch (IOException)
			{
				state.Total = -1;
			}

			if (outputStream == null)
			{
				state.Limit = true;
				if (OutputFile.GetLength() > 0)
				{
					try
					{
						outputStream = new FileWriteStream(OutputFile.GetString());
					}
					catch (FileNotFoundException e)
					{
						throw new HttpOpsException(306, "An I/O exception has occurred: " + HttpOpsException.GetMessage(e));
					}
				}
				else
				{
					outputStream = new StreamBuffer();
				}
			}
			else
			{
				state.Limit = isConnected;
			}
		}

		/// <summary>
		/// An in-memory output is copied into output before closing, so its bytes stay readable
		/// afterwards. Any IOException raised while closing becomes error 304.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (state.IsPending && inputSource != null)
				{
					inputSource.CloseStream();
					inputSource = null;
				}

				if (state.Limit && outputStream != null)
				{
					if ((object)outputStream is StreamBuffer)
					{
						output.SetBytes(((StreamBuffer)(object)outputStream).ToByteArray());
					}

					outputStream.CloseStream();
					outputStream = null;
				}
			}
			catch (IOException)
			{
				throw new HttpOpsException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Reads the input in chunks of 262,144 bytes and feeds each non-empty chunk to the hash.
		/// It then finishes with an empty final block, which writes the digest into hash. The
		/// finally block closes the streams even when reading or hashing fails.
		/// </summary>
		private void HashInput(OperationHandler hash)
		{
			string id = CryptoHelpers2.GetHashAlgorithmName(state.Status);

			byte[] bytes = new byte[256 * 1024];
			int read = 0;

			OpenStreams();

			try
			{
				try
				{
					HashAlgorithm algorithm = CryptoHelpers.CreateHashAlgorithm(id) as HashAlgorithm;

					do
					{
						read = inputSource.ReadInto(bytes);
						if (read > 0)
						{
							CryptoHelpers2.UpdateHash(algorithm, bytes, read, false, hash);
						}

						// Called for every read, but ReportProgress ignores the closing
						// zero-length read.
						ReportProgress(read);
					}
					while (read > 0);

					CryptoHelpers2.UpdateHash(algorithm, EmptyBytes, 0, true, hash);
				}
				catch (IOException e)
				{
					throw new HttpOpsException(104, "An I/O exception has occurred: " + HttpOpsException.GetMessage(e));
				}
				catch (CryptographicException t)
				{
					throw new HttpOpsException(106, HttpOpsException.GetMessage(t));
				}
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// With inputIsHash, state.Input holds a string, so it is turned back into bytes before
		/// signing and the signature is stored in the same string form. Otherwise the bytes are
		/// signed and stored as they are. The hash name comes from the same id used to hash the
		/// input.
		/// </summary>
		private void DoSign()
		{
			string hashStr = CryptoHelpers2.GetHashAlgorithmName(state.Status);

			PrepareSigningParams();

			Signature.Clear();

			try
			{
				if (inputIsHash)
				{
					OperationHandler signed = new OperationHandler();
					OperationHandler decoded = new OperationHandler();

					CryptoHelpers2.AppendFileDigest(state.Input.GetString(), decoded);

					signed.SetBytes(state.Source.ComputeSignature(decoded.GetBytes(), hashStr, usePss, state.Count));

					CryptoHelpers2.ApplyDigest(signed.GetBytes(), signed.GetLength(), Signature);
				}
				else
				{
					Signature.SetBytes(state.Source.ComputeSignature(state.Input.GetBytes(), hashStr, usePss, state.Count));
				}
			}
			catch (CryptographicException t)
			{
				throw new HttpOpsException(t);
			}
		}

		/// <summary>
		/// Adds the bytes to a running count and computes a percentage capped at 100, or -1 when
		/// the total is unknown. For example, 300,000 of 1,200,000 bytes gives 30,000,000 /
		/// 1,200,000 = 25.
		/// </summary>
		public void ReportProgress(long bytesRead)
		{
			int percentage;

			if (bytesRead <= 0)
			{
				return;
			}

			processedBytes += bytesRead;

			percentage = -1;

			if (state.Total > 0)
			{
				percentage = (int)(processedBytes * 100 / state.Total);

				if (percentage > 100)
				{
					percentage = 100;
				}
			}

			NotifyProgress(processedBytes, percentage);
		}

		public override void OnError(int ConnectionId, string Message)
		{
			if (eventSink != null)
			{
				eventSink.DebugHandler(ConnectionId, Message);
			}
		}

		public void NotifyProgress(long BytesProcessed, int PercentDone)
		{
			if (eventSink != null)
			{
				eventSink.ProcessingProgress(BytesProcessed, PercentDone);
			}
		}

		/// <summary>
		/// Non-null arguments that are not strings fail the casts with InvalidCastException before
		/// File.Move runs.
		/// </summary>
		internal static void MoveFile<T0, T1>(T1 source, T0 destination, short first, short second) where T0 : class where T1 : class
		{
			File.Move((string)(object)source, (string)(object)destination);
		}
	}
}
