/*
 * Runs one S/MIME operation at a time over an input stream and an output stream. Execute picks the
 * operation by number. PrepareStreams wraps the bytes in encryptionKey as input and creates an
 * output buffer when the caller set no streams, and FinishStreams copies that buffer back into
 * encryptionKey. The building operations pass the input through MimeBuilder and pump its result to
 * the output, while the reading operations hand it to CmsDecryptStream. In both cases, header text
 * that comes back is merged into the headers list. When useCryptoApi is on, the steps go instead
 * to a MailMessageProcessor created on first use.
 */
namespace SFTPConnector10U
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Security.Cryptography;
	using Microsoft.VisualBasic.CompilerServices;

	// Signs, encrypts, decrypts and verifies S/MIME message data.

	internal sealed class SmimeMessage : SftpConnectionBase, IReporter
	{
		/// <summary>
		/// state caches the processor from GetProcessor. keyBlock holds the optional reporter given
		/// to the constructor, which the report methods and the decoders receive.
		/// </summary>
		private BlowfishDecryptor.ContextState context;
		/// <summary>
		/// The operation number set by Execute. PrepareStreams and FinishStreams read it to treat
		/// operation 8 differently.
		/// </summary>
		protected internal int pendingOperation;
		protected internal int keySize;
		protected internal bool applyBase64Encoding;
		protected internal bool noBase64Encoding;
		protected internal int hashAlgorithmId;
		/// <summary>
		/// Set only when PrepareStreams created the matching stream, so FinishStreams and the error
		/// path drop only streams this object made.
		/// </summary>
		protected internal bool ownsEncryptor;
		protected internal bool ownsOutputStream;
		protected internal bool useLineWrap;
		protected internal bool generateTimestamp;
		protected internal bool includeCertificates;
		protected internal bool useLongLines;
		protected internal bool writeToStreamDirectly;
		protected internal bool includeInternalHeaders;
		protected internal bool parseInternalHeaders;
		protected internal bool useCryptoApi;
		protected internal ObjectList headers;
		protected internal ObjectList recipientCertificates;
		protected internal ObjectList signerCertificates;
		protected internal string tempHeaderValue;
		protected internal string tempHeaderName;
		protected internal string tempBodyText;
		protected internal string encryptionAlgorithmOid;
		protected internal string signatureAlgorithm;
		protected internal string contentTypeHeader;
		protected internal string encodedContent;
		protected internal string recipientCert;
		protected internal string recipientCertFile;
		protected internal string smimeCapabilities;
		/// <summary>
		/// Doubles as the in-memory data buffer. When no input stream is set it becomes the input,
		/// and after an operation with no output stream it receives the result bytes.
		/// </summary>
		protected internal byte[] encryptionKey;
		protected internal byte[] resultBytes;
		/// <summary>
		/// This is the input stream despite its name. The building operations replace it with the
		/// stream returned by MimeBuilder.BuildMessage.
		/// </summary>
		protected internal ChainedStream encryptor;
		protected internal ChainedStream outputStream;
		/// <summary>
		/// Reused across signing runs; GetEncodingFlag resets it with RunAction(5) before each use.
		/// </summary>
		protected internal MimeEncoder2 signerBuilder;
		protected internal HashDigest unusedDigest;
		/// <summary>
		/// RequireDigitalId needs this to hold a private key. Builders receive it as the signing
		/// certificate and decoders as their certificate.
		/// </summary>
		protected internal Certificate encryptionId;
		protected internal Certificate signatureDigitalId;
		protected internal Certificate signingId;
		protected internal Certificate encryptionRecipientId;
		protected internal ObjectList extraCertificates;
		protected internal Hashtable dnAttributeNames;

		/// <summary>
		/// e becomes the reporter only if it implements IReporter; otherwise reports are dropped.
		/// headers and recipientCertificates must exist before ThrowPendingErrors runs, because it
		/// clears them and applies the default algorithms.
		/// </summary>
		public SmimeMessage(object e, object h)
			: base(h)
		{
			context = new BlowfishDecryptor.ContextState();
			applyBase64Encoding = true;
			noBase64Encoding = false;
			hashAlgorithmId = 0;
			ownsEncryptor = false;
			ownsOutputStream = false;
			generateTimestamp = true;
			useLongLines = false;
			writeToStreamDirectly = false;
			includeInternalHeaders = true;
			parseInternalHeaders = true;
			useCryptoApi = false;
			headers = new ObjectList();
			recipientCertificates = new ObjectList();
			signerCertificates = new ObjectList();
			tempHeaderValue = "";
			tempHeaderName = "";
			tempBodyText = "";
			encryptionAlgorithmOid = "";
			signatureAlgorithm = "";
			contentTypeHeader = "";
			encodedContent = "";
			recipientCert = "";
			recipientCertFile = "";
			smimeCapabilities = "";
			encryptionKey = SftpConnectionBase.EmptyBytes;
			resultBytes = SftpConnectionBase.EmptyBytes;
			encryptor = null;
			outputStream = null;
			unusedDigest = null;
			encryptionId = null;
			signatureDigitalId = null;
			signingId = null;
			encryptionRecipientId = null;
			extraCertificates = new ObjectList();
			dnAttributeNames = new Hashtable();
			context.state = null;
			context.keyBlock = null;
			if ((e as IReporter) != null)
			{
				context.keyBlock = (IReporter) e;
			}

			signerBuilder = new MimeEncoder2(null, h);
			ThrowPendingErrors();
			// Maps distinguished-name attribute OIDs to the short labels used for them.
			// Hashtable.Add throws on a repeated key, so each OID is added once.
			dnAttributeNames.Add("1.2.840.113549.1.9.1", "E");
			dnAttributeNames.Add("2.5.4.3", "CN");
			dnAttributeNames.Add("2.5.4.6", "C");
			dnAttributeNames.Add("2.5.4.7", "L");
			dnAttributeNames.Add("2.5.4.8", "S");
			dnAttributeNames.Add("2.5.4.9", "STREET");
			dnAttributeNames.Add("2.5.4.10", "O");
			dnAttributeNames.Add("2.5.4.11", "OU");
			dnAttributeNames.Add("2.5.4.12", "T");
			dnAttributeNames.Add("2.5.4.17", "PostalCode");
		}

		/// <summary>
		/// Handles one named setting. When e.V() is false, the entry's value is stored and "" is
		/// returned; when it is true, the current value is returned as text. Names not matched here
		/// go to the base class.
		/// </summary>
		protected internal override string ApplyConfig(ConfigEntry e)
		{
			string text;

			if (e.u("GenerateSignatureTimestamp"))
			{
				// This check comes before the get/set split, so with the Crypto API on even
				// reading this setting throws.
				if (useCryptoApi)
				{
					throw new SftpException2(204, "Generating timestamps is not configurable when using the Crypto API.");
				}

				if (!e.V())
				{
					generateTimestamp = e.n();
					text = "";
				}
				else
				{
					text = Conversions.ToString(generateTimestamp);
				}
			}
			else if (e.u("IncludeHeaders"))
			{
				// IncludeHeaders drives writeToStreamDirectly. When true, builders write their
				// header text straight to the output, and decoders first read a header block from
				// the input.
				if (!e.V())
				{
					writeToStreamDirectly = e.n();
					text = "";
				}
				else
				{
					text = Conversions.ToString(writeToStreamDirectly);
				}
			}
			else if (e.u("RecipientCert"))
			{
				if (!e.V())
				{
					recipientCert = e.a();
					text = "";
				}
				else
				{
					text = recipientCert;
				}
			}
			else if (e.u("RecipientCertFile"))
			{
				if (!e.V())
				{
					recipientCertFile = e.a();
					text = "";
				}
				else
				{
					text = recipientCertFile;
				}
			}
			else if (e.u("ApplyB64Encoding"))
			{
				if (!e.V())
				{
					applyBase64Encoding = e.n();
					// Keeps noBase64Encoding the inverse of applyBase64Encoding; builders receive
					// that inverse through SetSignedAttributes.
					noBase64Encoding = !applyBase64Encoding;
					text = "";
				}
				else
				{
					text = Conversions.ToString(applyBase64Encoding);
				}
			}
			else if (e.u("ParseInternalHeaders"))
			{
				if (!e.V())
				{
					parseInternalHeaders = e.n();
					text = "";
				}
				else
				{
					text = Conversions.ToString(parseInternalHeaders);
				}
			}
			else if (e.u("IncludeInternalHeaders"))
			{
				if (!e.V())
				{
					includeInternalHeaders = e.n();
					text = "";
				}
				else
				{
					text = Conversions.ToString(includeInternalHeaders);
				}
			}
			else if (e.u("SMIMECapabilities") && e.V())
			{
				// This setting is read-only. A set request fails the test above and falls through
				// to the later branches, reaching base.ApplyConfig.
				text = smimeCapabilities;
			}
			else if (e.u("UseCryptoAPI"))
			{
				if (!e.V())
				{
					useCryptoApi = e.n();
					text = "";
				}
				else
				{
					text = Conversions.ToString(useCryptoApi);
				}
			}
			else if (e.u("CSP"))
			{
				// The CSP value lives in encodedContent, and both reading and writing it require
				// the Crypto API to be on.
				if (!useCryptoApi)
				{
					throw new SftpException2(204, "Getting the CSP is not available when not using the Crypto API.");
				}

				if (!e.V())
				{
					SetEncodedContent(e.D());
					text = "";
				}
				else
				{
					text = GetEncodedContent();
				}
			}
			else
			{
				text = base.ApplyConfig(e);
			}

			return text;
		}

		public void Sign()
		{
			Execute(3);
		}

		public void SetEncryptionId(Certificate e)
		{
			encryptionId = e;
		}

		public void SetEncryptionRecipientId(Certificate e)
		{
			encryptionRecipientId = e;
		}

		/// <summary>
		/// The name first passes through AesTransform.GetUpperExtension, and the matching below is
		/// case-sensitive. Named RC2 and AES variants fix keySize; afterwards a bare RC2 or AES-128
		/// OID with no size gets 128. For example, "RC2" leaves keySize 0, maps to
		/// 1.2.840.113549.3.2 and ends at 128. "AESCBC192" keeps 192, and "3DES" stays 0. Unknown
		/// names are kept as given.
		/// </summary>
		public void SetEncryptionAlgorithm(string e)
		{
			e = AesTransform.GetUpperExtension<string>(e, 735, 'ʙ');
			encryptionAlgorithmOid = PemCodec.NullToEmptyString(e);
			if (Operators.CompareString(encryptionAlgorithmOid, "RC2CBC40", false) == 0)
			{
				keySize = 40;
			}
			else
			{
				if (Operators.CompareString(encryptionAlgorithmOid, "RC2CBC64", false) == 0)
				{
					keySize = 64;
				}
				else
				{
					if (Operators.CompareString(encryptionAlgorithmOid, "RC2CBC128", false) == 0)
					{
						keySize = 128;
					}
					else
					{
						if (Operators.CompareString(encryptionAlgorithmOid, "AESCBC128", false) == 0)
						{
							keySize = 128;
						}
						else
						{
							if (Operators.CompareString(encryptionAlgorithmOid, "AESCBC192", false) == 0)
							{
								keySize = 192;
							}
							else
							{
								if (Operators.CompareString(encryptionAlgorithmOid, "AESCBC256", false) == 0)
								{
									keySize = 256;
								}
								else
								{
									keySize = 0;
								}
							}
						}
					}
				}
			}

			encryptionAlgorithmOid = AlgorithmOidMap.ToOid(encryptionAlgorithmOid);
			if ((Operators.CompareString(encryptionAlgorithmOid, "1.2.840.113549.3.2", false) == 0 || encryptionAlgorithmOid.Equals("2.16.840.1.101.3.4.1.2")) && keySize == 0)
			{
				keySize = 128;
			}
		}

		public byte[] GetEncryptionKey()
		{
			return encryptionKey;
		}

		/// <summary>
		/// Supplies the input for the next operation whenever no input stream is set.
		/// </summary>
		public void SetEncryptionKey(byte[] e)
		{
			encryptionKey = PemCodec.CopyBytes(e);
		}

		/// <summary>
		/// Joins headers as "Name: value" lines ending in CRLF, and a nameless entry becomes "
		/// value" with a leading space. It is used only to search for an existing
		/// Content-Transfer-Encoding header.
		/// </summary>
		public string GetHeadersText()
		{
			string result = "";
			IEnumerator enumerator = default(IEnumerator);

			try
			{
				enumerator = headers.GetEnumerator();
				while (enumerator.MoveNext())
				{
					NameValuePair pair = (NameValuePair) enumerator.Current;
					if (pair.GetName().Length > 0)
					{
						result = result + pair.GetName() + ":";
					}

					result = result + " " + pair.GetValue() + "\r\n";
				}
			}
			finally
			{
				if (enumerator is IDisposable)
				{
					(enumerator as IDisposable).Dispose();
				}
			}

			return result;
		}

		public void AddHeader(string e)
		{
			ObjectList list = headers;
			HeaderCollection.ParseHeaders(list, e);
		}

		public void SetSignatureAlgorithm(string e)
		{
			e = AesTransform.GetUpperExtension<string>(e, 451, 'ƅ');
			signatureAlgorithm = AlgorithmOidMap.ToOid(PemCodec.NullToEmptyString(e));
		}

		protected internal string GetEncodedContent()
		{
			return encodedContent;
		}

		protected internal void SetEncodedContent(string e)
		{
			encodedContent = e;
		}

		/// <summary>
		/// Builds the header block passed to builders and decoders. It matches GetHeadersText
		/// except that a nameless entry gets no leading space, and an empty list yields "".
		/// </summary>
		public string GetHostName()
		{
			string result = "";
			IEnumerator enumerator = default(IEnumerator);

			try
			{
				enumerator = headers.GetEnumerator();
				while (enumerator.MoveNext())
				{
					NameValuePair pair = (NameValuePair) enumerator.Current;
					if (pair.GetName().Length > 0)
					{
						result = result + pair.GetName() + ": ";
					}

					result = result + pair.GetValue() + "\r\n";
				}
			}
			finally
			{
				if (enumerator is IDisposable)
				{
					(enumerator as IDisposable).Dispose();
				}
			}

			return result;
		}

		/// <summary>
		/// Creates the processor once per instance and caches it in context.state. This way the
		/// Crypto API steps in PrepareStreams, the operation and FinishStreams share one processor.
		/// </summary>
		private MailMessageProcessor GetProcessor()
		{
			MailMessageProcessor processor;

			if (context.state == null)
			{
				context.state = new MailMessageProcessor(this);
			}

			processor = (MailMessageProcessor) context.state;
			return processor;
		}

		/// <summary>
		/// Maps hashAlgorithmId to a digest name: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6
		/// sha-512. Any other id, including the 0 that GetEncodingFlag and EncryptOnly set, returns
		/// with resultBytes unchanged.
		/// </summary>
		protected internal void ComputeHash(byte[] e)
		{
			string text;

			if (hashAlgorithmId == 2)
			{
				text = "md5";
			}
			else if (hashAlgorithmId == 1)
			{
				text = "sha1";
			}
			else if (hashAlgorithmId == 4)
			{
				text = "sha-256";
			}
			else if (hashAlgorithmId == 5)
			{
				text = "sha-384";
			}
			else if (hashAlgorithmId == 6)
			{
				text = "sha-512";
			}
			else if (hashAlgorithmId == 3)
			{
				text = "sha-224";
			}
			else
			{
				return;
			}

			try
			{
				resultBytes = HashDigest.ComputeHash2(text, e);
			}
			catch (CryptographicException ex)
			{
				throw new SftpException2(ex);
			}
		}

		/// <summary>
		/// Clears resultBytes; Execute calls this first so no bytes from an earlier run remain.
		/// </summary>
		internal void GetLastError()
		{
			resultBytes = SftpConnectionBase.EmptyBytes;
		}

		/// <summary>
		/// Resets per-message state: an empty data buffer, header list and recipient list, plus
		/// 3DES and SHA1 as algorithms. Signer certificates, extraCertificates and the stream
		/// fields are left as they are.
		/// </summary>
		public void ThrowPendingErrors()
		{
			pendingOperation = 0;
			includeCertificates = true;
			useLineWrap = true;
			encryptionKey = SftpConnectionBase.EmptyBytes;
			headers.Clear();
			recipientCertificates.Clear();
			SetEncryptionAlgorithm("3DES");
			SetSignatureAlgorithm("SHA1");
			contentTypeHeader = "Content-Type: text/plain\r\n";
		}

		/// <summary>
		/// Operations 0 and 1 reset state without touching streams. Operations 2 to 8 set up
		/// streams, run the matching method, then finish the streams. For example, with no streams
		/// set, Execute(3) feeds encryptionKey to GetEncodingFlag and leaves its output in
		/// encryptionKey.
		/// </summary>
		internal void Execute(int e)
		{
			GetLastError();
			pendingOperation = e;
			if (e != 0 && e != 1)
			{
				PrepareStreams();
			}

			try
			{
				switch (e)
				{
				case 0:
				case 1:
					ThrowPendingErrors();
					return;
				case 2:
					EncryptContent();
					break;
				case 3:
					GetEncodingFlag();
					break;
				case 4:
					EncryptOnly();
					break;
				case 5:
					ProcessEnvelope();
					break;
				case 6:
					VerifySignature();
					break;
				case 7:
					SignDetached();
					break;
				case 8:
					SendMessage();
					break;
				}
			}
			catch (SftpException2 ex)
			{
				// Only SftpException2 reaches this cleanup. Owned streams are flushed and dropped
				// so the next Execute creates fresh ones, and cleanup errors are swallowed so the
				// original exception is rethrown.
				if (useCryptoApi)
				{
					GetProcessor().FinishBody();
				}
				else
				{
					try
					{
						if (ownsEncryptor)
						{
							encryptor.Flush();
							encryptor = null;
						}

						if (ownsOutputStream)
						{
							outputStream.Flush();
							outputStream = null;
						}
					}
					catch (Exception)
					{
					}
				}

				throw ex;
			}

			// Runs only after success, and this is where output is copied into encryptionKey.
			FinishStreams();
			pendingOperation = 0;
		}

		/// <summary>
		/// Operation 8 hands the header block and input stream to CertificateDecryptor along with
		/// the reporter. For this operation, PrepareStreams and FinishStreams skip the Crypto API
		/// and do not copy the output back.
		/// </summary>
		public void SendMessage()
		{
			CertificateDecryptor decryptor = new CertificateDecryptor(context.keyBlock);
			decryptor.DecryptStream(GetHostName(), encryptor);
		}

		/// <summary>
		/// Operation 2. Without the Crypto API it needs a recipient with certificate data. It adds
		/// default text/plain and 8bit headers when none are set, then builds with the recipient
		/// list and algorithm OID.
		/// </summary>
		public void EncryptContent()
		{
			MimeBuilder builder;
			int h;
			byte[] b;

			if (useCryptoApi)
			{
				GetProcessor().EncryptMessage();
			}
			else
			{
				RequireEncryptionCert();
				if (headers.GetCount() == 0)
				{
					NameValuePair e = new NameValuePair("Content-Type", "text/plain; charset=\"iso-8859-1\"");
					headers.Add(e);
					NameValuePair h2 = new NameValuePair("Content-Transfer-Encoding", "8bit");
					headers.Add(h2);
				}

				contentTypeHeader = GetHostName();
				builder = new MimeBuilder(SyncRoot);
				builder.SetRecordFile(encryptionAlgorithmOid);
				builder.SetRecipientList(recipientCertificates);
				// includeInternalHeaders decides whether the inner header block is passed to the
				// builder.
				encryptor = builder.BuildMessage(encryptor, true, false, false, includeInternalHeaders ? contentTypeHeader : "", applyBase64Encoding, 0);
				try
				{
					// The builder's header text is either written as UTF-8 ahead of the body,
					// which clears the list, or merged into headers for the caller to read.
					if (writeToStreamDirectly)
					{
						outputStream.Write(PemCodec.EncodeUtf8(builder.GetThreadCulture()));
						headers.Clear();
					}
					else
					{
						AddHeader(builder.GetThreadCulture());
					}

					h = 0;
					b = new byte[65536];
					// Copies the built stream to the output in 64 KiB chunks until Read returns
					// zero or less.
					while (true)
					{
						h = encryptor.Read(b);
						if (h <= 0)
						{
							break;
						}

						outputStream.WriteBlock(b, 0, h);
					}

					encryptor.Flush();
					outputStream.Flush();
				}
				catch (IOException ex)
				{
					throw new SftpException2(220, "Unable to encrypt stream (" + SftpException2.w(ex, true) + ").");
				}
			}
		}

		/// <summary>
		/// Operation 3, run by Sign. It needs encryptionId to hold a private key. signerBuilder is
		/// reset and given two parts, and part 0 takes the caller's headers, or text/plain with
		/// iso-8859-1 when none are set. Part 0's header text then becomes the inner header block.
		/// </summary>
		public void GetEncodingFlag()
		{
			MimeBuilder builder;
			int h;
			byte[] b;

			if (useCryptoApi)
			{
				GetProcessor().SignContent();
			}
			else
			{
				RequireDigitalId();
				signerBuilder.RunAction(5);
				signerBuilder.SetHeaderValue("");
				MimePart e = new MimePart();
				signerBuilder.GetPartsList().Add(e);
				MimePart h2 = new MimePart();
				signerBuilder.GetPartsList().Add(h2);
				if (headers.GetCount() == 0)
				{
					signerBuilder.GetPart(0).SetEncodingId(0);
					signerBuilder.GetPart(0).SetContentType("text/plain");
					signerBuilder.GetPart(0).ParseTypeParameters("charset=\"iso-8859-1\"");
				}
				else
				{
					signerBuilder.GetPart(0).SetEncodingId(3);
					signerBuilder.GetPart(0).LoadHeadersFrom(GetHostName());
				}

				contentTypeHeader = signerBuilder.GetPart(0).GetHeaderText();
				// With id 0, ComputeHash does nothing until the id is set again.
				hashAlgorithmId = 0;
				builder = new MimeBuilder(SyncRoot);
				builder.SetSignedAttributes(noBase64Encoding);
				builder.SetSigningCertificate(encryptionId);
				builder.SetEncryptionCertificate(encryptionRecipientId);
				builder.SetSignEnabled(useLineWrap);
				builder.SetIncludeSigningTime(generateTimestamp);
				builder.SetHashAlgorithm(signatureAlgorithm);
				builder.SetIncludeContentType(includeCertificates);
				builder.SetIncludeCerts(useLongLines);
				encryptor = builder.BuildMessage(encryptor, false, false, true, includeInternalHeaders ? contentTypeHeader : "", applyBase64Encoding, 0);
				try
				{
					if (writeToStreamDirectly)
					{
						outputStream.Write(PemCodec.EncodeUtf8(builder.GetThreadCulture()));
						headers.Clear();
					}
					else
					{
						AddHeader(builder.GetThreadCulture());
					}

					h = 0;
					b = new byte[65536];
					while (true)
					{
						h = encryptor.Read(b);
						if (h <= 0)
						{
							break;
						}

						outputStream.WriteBlock(b, 0, h);
					}

					encryptor.Flush();
					outputStream.Flush();
				}
				catch (IOException ex)
				{
					throw new SftpException2(220, "Unable to encrypt stream (" + SftpException2.w(ex, true) + ").");
				}
			}
		}

		/// <summary>
		/// Operation 4. It configures the builder with both the signing settings used by
		/// GetEncodingFlag and the recipient settings used by EncryptContent. It always passes the
		/// header block, whatever includeInternalHeaders says.
		/// </summary>
		public void EncryptOnly()
		{
			MimeBuilder builder;
			int h;
			byte[] b;

			if (useCryptoApi)
			{
				GetProcessor().BuildSignedMime();
			}
			else
			{
				if (headers.GetCount() == 0)
				{
					NameValuePair e = new NameValuePair("Content-Type", "text/plain; charset=\"iso-8859-1\"");
					headers.Add(e);
					NameValuePair h2 = new NameValuePair("Content-Transfer-Encoding", "7bit");
					headers.Add(h2);
				}
				else if (GetHeadersText().IndexOf("Content-Transfer-Encoding") < 0)
				{
					// Existing headers without a transfer encoding get 8bit, while an empty list
					// gets 7bit instead.
					NameValuePair pair = new NameValuePair("Content-Transfer-Encoding", "8bit");
					headers.Add(pair);
				}

				contentTypeHeader = GetHostName();
				// This check comes after the headers are built, so a missing recipient fails with
				// the default headers already in the list.
				RequireEncryptionCert();
				hashAlgorithmId = 0;
				builder = new MimeBuilder(SyncRoot);
				builder.SetSignedAttributes(noBase64Encoding);
				builder.SetSigningCertificate(encryptionId);
				builder.SetEncryptionCertificate(encryptionRecipientId);
				builder.SetSignEnabled(useLineWrap);
				builder.SetRecordFile(encryptionAlgorithmOid);
				builder.SetIncludeSigningTime(generateTimestamp);
				builder.SetHashAlgorithm(signatureAlgorithm);
				builder.SetIncludeContentType(includeCertificates);
				builder.SetIncludeCerts(useLongLines);
				builder.SetRecipientList(recipientCertificates);
				encryptor = builder.BuildMessage(encryptor, true, false, true, contentTypeHeader, applyBase64Encoding, 0);
				try
				{
					if (writeToStreamDirectly)
					{
						outputStream.Write(PemCodec.EncodeUtf8(builder.GetThreadCulture()));
						headers.Clear();
					}
					else
					{
						AddHeader(builder.GetThreadCulture());
					}

					h = 0;
					b = new byte[65536];
					while (true)
					{
						h = encryptor.Read(b);
						if (h <= 0)
						{
							break;
						}

						outputStream.WriteBlock(b, 0, h);
					}

					encryptor.Flush();
					outputStream.Flush();
				}
				catch (IOException ex)
				{
					throw new SftpException2(220, "Unable to encrypt stream (" + SftpException2.w(ex, true) + ").");
				}
			}
		}

		/// <summary>
		/// Operation 5. With writeToStreamDirectly on, the header lines at the head of the input
		/// are read into headers first, so the decoder receives them through GetHostName. The
		/// decoder writes to outputStream. Afterwards its header text is merged, and its reported
		/// algorithm goes through SetEncryptionAlgorithm, which also recomputes keySize.
		/// </summary>
		public void ProcessEnvelope()
		{
			CmsDecryptStream decryptor;

			if (useCryptoApi)
			{
				GetProcessor().DecryptMessage();
			}
			else
			{
				if (writeToStreamDirectly)
				{
					ReadInputLines();
				}

				decryptor = new CmsDecryptStream(context.keyBlock, SyncRoot, outputStream);
				decryptor.SetIsEncrypted(true);
				decryptor.SetCertificate(encryptionId);
				decryptor.SetRolloverCertificate(signingId);
				decryptor.SetRecipientCert(recipientCert);
				decryptor.SetThreadUICulture(recipientCertFile);
				decryptor.SetUseMasterThread(parseInternalHeaders);
				decryptor.ProcessInput(GetHostName(), encryptor);
				AddHeader(decryptor.GetRecordFile());
				SetEncryptionAlgorithm(decryptor.GetUseMasterThread());
			}
		}

		/// <summary>
		/// Operation 6. It stores the signer, the certificates found and the capabilities text that
		/// ApplyConfig returns for SMIMECapabilities.
		/// </summary>
		public void VerifySignature()
		{
			CmsDecryptStream decryptor;

			if (useCryptoApi)
			{
				GetProcessor().VerifySignature();
			}
			else
			{
				if (writeToStreamDirectly)
				{
					ReadInputLines();
				}

				try
				{
					decryptor = new CmsDecryptStream(context.keyBlock, SyncRoot, outputStream);
					decryptor.SetAbsoluteTimeout(true);
					decryptor.SetCertificates(BuildCertificateList());
					decryptor.SetUseMasterThread(parseInternalHeaders);
					decryptor.ProcessInput(GetHostName(), encryptor);
					AddHeader(decryptor.GetRecordFile());
					signatureDigitalId = decryptor.ReleaseThreadIfUnused();
					signerCertificates = decryptor.GetCertificates();
					smimeCapabilities = decryptor.GetSignatureInfo();
				}
				catch (Exception ex)
				{
					// Every failure becomes a ProtocolException with code 196, except an
					// SftpException2 carrying code 201, which keeps 201.
					if (ex is SftpException2)
					{
						int num = ((SftpException2) ex).a();
						if (num != 201)
						{
							num = 196;
						}

						throw new ProtocolException(ex, num, "Unable to verify signature: " + SftpException2.i(ex));
					}

					throw new ProtocolException(ex, 196, "Unable to verify signature: " + SftpException2.i(ex));
				}
			}
		}

		/// <summary>
		/// Extra certificates come first, then any signer from an earlier verification. If both are
		/// absent, the list is empty.
		/// </summary>
		private ObjectList BuildCertificateList()
		{
			ObjectList list = new ObjectList();
			if (extraCertificates != null && extraCertificates.GetCount() > 0)
			{
				list.Q(extraCertificates);
			}

			if (signatureDigitalId != null)
			{
				list.Add(signatureDigitalId);
			}

			return list;
		}

		/// <summary>
		/// Operation 7 combines the decoder settings of ProcessEnvelope and VerifySignature, and it
		/// needs a digital id with a private key before any input is read. Unlike those two
		/// methods, it does not reapply the algorithm or wrap errors.
		/// </summary>
		public void SignDetached()
		{
			CmsDecryptStream decryptor;

			if (useCryptoApi)
			{
				GetProcessor().DecryptAndVerify();
			}
			else
			{
				RequireDigitalId();
				if (writeToStreamDirectly)
				{
					ReadInputLines();
				}

				decryptor = new CmsDecryptStream(context.keyBlock, SyncRoot, outputStream);
				decryptor.SetIsEncrypted(true);
				decryptor.SetAbsoluteTimeout(true);
				decryptor.SetCertificate(encryptionId);
				decryptor.SetRecipientCert(recipientCert);
				decryptor.SetThreadUICulture(recipientCertFile);
				decryptor.SetCertificates(BuildCertificateList());
				decryptor.ProcessInput(GetHostName(), encryptor);
				AddHeader(decryptor.GetRecordFile());
				signatureDigitalId = decryptor.ReleaseThreadIfUnused();
				signerCertificates = decryptor.GetCertificates();
			}
		}

		/// <summary>
		/// Reads bytes one at a time up to a blank line, meaning LF LF or LF CR LF. For example,
		/// "A: 1\r\n\r\nbody" stops after the second LF, leaving "body" unread for the decoder.
		/// </summary>
		public void ReadInputLines()
		{
			ByteBuffer buffer;
			int h;

			try
			{
				buffer = new ByteBuffer();
				while ((h = encryptor.ReadByte()) > -1)
				{
					buffer.AppendInt32((byte) h);
					if (h == 10)
					{
						h = encryptor.ReadByte();
						buffer.AppendInt32((byte) h);
						if (h == 13)
						{
							h = encryptor.ReadByte();
							buffer.AppendInt32((byte) h);
							if (h == 10)
							{
								break;
							}
						}
						else if (h == 10)
						{
							break;
						}
					}
				}

				// Parses the collected lines, including the blank line, into headers.
				AddHeader(buffer.GetEncodedText());
			}
			catch (IOException ex)
			{
				throw new SftpException2(0, "Error reading data:" + SftpException2.i(ex));
			}
		}

		/// <summary>
		/// For Crypto API operations other than 8, the processor reads the body. Otherwise missing
		/// streams are created and marked as owned, while streams set by the caller are kept as
		/// they are.
		/// </summary>
		protected internal void PrepareStreams()
		{
			if (useCryptoApi && pendingOperation != 8)
			{
				GetProcessor().ReadBodyStream();
			}
			else
			{
				ownsOutputStream = false;
				ownsEncryptor = false;
				if (encryptor == null)
				{
					encryptor = new ByteArrayStream(encryptionKey);
					ownsEncryptor = true;
				}

				if (outputStream == null)
				{
					outputStream = new StreamBuffer();
					ownsOutputStream = true;
				}
			}
		}

		/// <summary>
		/// Owned streams are flushed and cleared. For operations other than 8, the owned output
		/// buffer becomes the new encryptionKey, so GetEncryptionKey returns the result. Streams
		/// supplied by the caller stay set.
		/// </summary>
		protected internal void FinishStreams()
		{
			if (useCryptoApi && pendingOperation != 8)
			{
				GetProcessor().FinishBody();
			}
			else
			{
				try
				{
					if (ownsEncryptor)
					{
						encryptor.Flush();
						encryptor = null;
					}

					if (ownsOutputStream)
					{
						if (pendingOperation != 8)
						{
							encryptionKey = ((StreamBuffer) outputStream).ToArray2();
						}

						outputStream.Flush();
						outputStream = null;
					}
				}
				catch (IOException ex)
				{
					throw new SftpException2(0, "Error writing data (" + SftpException2.w(ex, true) + ").");
				}
			}
		}

		protected internal void RequireDigitalId()
		{
			if (!(encryptionId != null && encryptionId.HasPrivateKey()))
			{
				throw new SftpException2(222, "No digital id was specified.");
			}
		}

		/// <summary>
		/// Counts recipients whose raw data is non-empty. An empty list, or a list of empty
		/// certificates only, throws code 199.
		/// </summary>
		protected internal void RequireEncryptionCert()
		{
			int num = 0;
			for (int index = 0; index < recipientCertificates.GetCount(); index++)
			{
				if (((Certificate) recipientCertificates.GetItemAt(index)).GetRawData().Length > 0)
				{
					num++;
				}
			}

			if (num == 0)
			{
				throw new SftpException2(199, "An encryption certificate was not specified.");
			}
		}

		/// <summary>
		/// Reports are forwarded to the constructor's reporter and silently dropped when there is
		/// none.
		/// </summary>
		public override void WriteValue(int e, string h)
		{
			if (context.keyBlock != null)
			{
				context.keyBlock.WriteValue(e, h);
			}
		}

		public void ReportDetails(string e, string h, string z)
		{
			if (context.keyBlock != null)
			{
				context.keyBlock.ReportDetails(e, h, z);
			}
		}

		public void ReportNote(string e, string h)
		{
			if (context.keyBlock != null)
			{
				context.keyBlock.ReportNote(e, h);
			}
		}

		/// <summary>
		/// Returns "" when the name or value is empty. Otherwise it builds "name: " plus the value
		/// through ConfigStore.g, passing z along, and appends CRLF. BuildHeaderString passes
		/// int.MaxValue as z.
		/// </summary>
		public static string BuildHeaderLine(string e, string h, int z)
		{
			string result;
			if (Operators.CompareString(h, "", false) != 0 && Operators.CompareString(e, "", false) != 0)
			{
				result = ConfigStore.g(e + ": ", h, z, "") + "\r\n";
			}
			else
			{
				result = "";
			}

			return result;
		}

		public static string BuildHeaderString(string e, string h)
		{
			return BuildHeaderLine(e, h, 2147483647);
		}

		/// <summary>
		/// Looks up header h in list e, normalizes it, then passes it through ConfigStore.D.
		/// </summary>
		public static string ExtractHeaderValue(ObjectList e, string h)
		{
			return ConfigStore.D(HeaderCollection.Normalize(HeaderCollection.LookupValue(e, h)));
		}
	}
}
