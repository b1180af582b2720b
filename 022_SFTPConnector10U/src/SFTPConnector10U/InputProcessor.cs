/*
 * Unwraps an incoming message layer by layer: CMS decryption, then optional decompression before
 * or after signature checking, then signature verification, then base64 transfer decoding, before
 * writing the result to the output stream. ProcessInput reads the input in blocks and pushes them
 * into the chain DecryptChunk → SignedChunk → VerifyChunk → DecodeChunk, where each stage either
 * hands bytes to a helper object or falls through to the next method. Each stage may strip a MIME
 * header block from its data, collecting header text in m_State.UserName until a blank line is
 * found, and the next stage decides what kind of layer comes next from those headers. An optional
 * digest is computed over unsigned content, and Base64Decoder keeps its partial groups between
 * calls so encoded text may be split across blocks.
 */
using System;
using System.IO;

namespace SFTPConnector10U {
	
	internal sealed class CmsDecryptStream : ChannelSession, IByteStreamWriter
	{
		/// <summary>
		/// The shorter constructors turn off auto-detection, the encryption requirement and the
		/// signature requirement.
		/// </summary>
		internal CmsDecryptStream(IReporter reporter, object owner, ChainedStream output) : this(reporter, owner, output, false, false, false){
		}
		internal CmsDecryptStream(IReporter reporter, object owner, ChainedStream output, bool autoDetect) : this(reporter, owner, output, autoDetect, false, false){
		}
		/// <summary>
		/// Resets all shared state, then stores the reporter, the output stream and the three
		/// flags. The flags are written last, so they override the defaults set above them.
		/// </summary>
		internal CmsDecryptStream(IReporter reporter, object owner, ChainedStream output, bool autoDetect, bool requireEncryption, bool requireSignature) : base(owner) {
			m_State = new WebRequestHelpers.ConnectionState();
			m_State.IsConnected = false;
			m_State.IsAuthenticated = false;
			m_State.IsSecure = false;
			m_State.IsCompressed = false;
			m_State.IsClosed = false;
			m_State.IsReadOnly = false;
			m_State.IsDirty = false;
			m_State.HostName = "";
			m_State.UserName = "";
			m_State.Password = "";
			m_State.Transport = null;
			m_State.Certificate = null;
			m_State.Logger = null;
			Counter = 0;
			Tag = "";
			SessionParser = null;
			// Set to true so that the first call to DecodeChunk checks the headers once for base64
			// transfer encoding and then clears it.
			IsCanceled = true;
			IsCompleted = false;
			m_LenientHeaders = true;
			m_StripHeaders = true;
			m_DecryptHash = new byte[0];
			m_HdrFileName = "";
			m_EncryptedHeaders = "";
			m_RecipientCert = "";
			m_RecipientCertFile = "";
			m_DigestAlgorithm = "";
			m_SignedHeaders = "";
			m_SignerName = "";
			m_Connector = reporter;
			CallbackHandler = output;
			// IsConnected holds autoDetect; when it is false, encryption and signatures are only
			// handled when SetIsEncrypted or SetAbsoluteTimeout force them.
			m_State.IsConnected = autoDetect;
			m_RequireEncryption = requireEncryption;
			// IsReadOnly holds requireSignature, which SignedChunk checks before it throws.
			m_State.IsReadOnly = requireSignature;
		}
		
		private bool m_DecompressAfterVerify;
		private bool m_LenientHeaders;
		private bool m_DecompressHeadersDone;
		private bool m_DecryptHeadersDone;
		private bool m_HashHeadersWritten;
		private bool m_StripHeaders;
		private bool m_RequireEncryption;
		private byte[] m_DecryptHash;
		private string m_HdrFileName;
		private string m_EncryptedHeaders;
		private string m_RecipientCert;
		private string m_RecipientCertFile;
		private string m_DigestAlgorithm;
		private string m_SignedHeaders;
		private string m_SignerName;
		private Certificate m_DecryptorCert;
		private Certificate m_RolloverCert;
		private ObjectList m_SignedAttributes;
		private EnumeratorCurrent m_CompressionProcessor;
		private Base64Decoder B64StreamReader;
		private IBlockReader m_Logger;
		private IReporter m_Connector;
		/// <summary>
		/// Shared state stored under unrelated names. IsSecure marks encryption, IsAuthenticated
		/// marks compression, IsDirty marks a signature, and IsCompressed marks that the signed
		/// headers are done. UserName holds the current header text, Certificate holds the
		/// decryptor and Logger holds the verifier.
		/// </summary>
		private WebRequestHelpers.ConnectionState m_State;
		
		/// <summary>
		/// Returns an empty array when no algorithm was chosen (Counter 0). Otherwise it passes
		/// m_DecryptHash, filled by FinishHash or taken from the verifier, through
		/// PemCodec.Decompress.
		/// </summary>
		public byte[] GetDigest()
		{
			return Counter != 0 ? PemCodec.Decompress(m_DecryptHash, false) : new byte[0];
		}
		
		public void SetAlgorithm(int value)
		{
			Counter = value;
		}
		
		public void SetCertificate(Certificate value)
		{
			m_DecryptorCert = value;
		}
		
		public void SetRolloverCertificate(Certificate value)
		{
			m_RolloverCert = value;
		}
		
		public string GetSynchronizeEvents()
		{
			return m_State.HostName;
		}
		
		/// <summary>
		/// This getter and the next three only return data once DecodeChunk has wrapped the output
		/// in an EdiintMessageStream, which happens after SetFirstChunk(true). Otherwise they
		/// return null or "".
		/// </summary>
		public byte[] UpdateElapsed()
		{
			if (CallbackHandler is EdiintMessageStream)
				return ((EdiintMessageStream)CallbackHandler).GetBodyBytes();
			return null;
		}
		
		public string PopThread()
		{
			if (CallbackHandler is EdiintMessageStream)
				return ((EdiintMessageStream)CallbackHandler).GetContentType();
			return "";
		}
		
		public string GetTimeout()
		{
			if (CallbackHandler is EdiintMessageStream)
				return ((EdiintMessageStream)CallbackHandler).GetContentId();
			return "";
		}
		
		public string GetContentName()
		{
			if (CallbackHandler is EdiintMessageStream)
				return ((EdiintMessageStream)CallbackHandler).GetFileName();
			return "";
		}
		
		public void SetLenientHeaders(bool value)
		{
			m_LenientHeaders = value;
		}
		
		public void SetFilenameHint(string value)
		{
			m_HdrFileName = value;
		}
		
		/// <summary>
		/// Stored in m_State.Password and passed as the first argument when DecodeChunk builds the
		/// EdiintMessageStream.
		/// </summary>
		public void SetContentEncoding(string value)
		{
			m_State.Password = value;
		}
		
		public void SetLogSink(IBlockReader value)
		{
			m_Logger = value;
		}
		
		public void SetIsEncrypted(bool value)
		{
			m_State.IsSecure = value;
		}
		
		public string GetLabel()
		{
			return m_EncryptedHeaders;
		}
		
		public string GetUseMasterThread()
		{
			return Tag;
		}
		
		/// <summary>
		/// Returns the header text as it is now. Each detected layer clears it to "", and
		/// StripHeaders replaces it with the next inner header block.
		/// </summary>
		public string GetRecordFile()
		{
			return m_State.UserName;
		}
		
		public void SetUseMasterThread(bool value)
		{
			m_StripHeaders = value;
		}
		
		/// <summary>
		/// When true, DecodeChunk wraps the output once, just before the first write.
		/// </summary>
		public void SetFirstChunk(bool value)
		{
			m_State.IsClosed = value;
		}
		
		public void SetRecipientCert(string value)
		{
			m_RecipientCert = value;
		}
		
		public void SetThreadUICulture(string value)
		{
			m_RecipientCertFile = value;
		}
		
		public string GetSignedContent()
		{
			return m_SignedHeaders;
		}
		
		public string GetSignatureInfo()
		{
			return m_SignerName;
		}
		
		/// <summary>
		/// Forces the content to be treated as signed. It also turns off the local digest in
		/// DecodeChunk and FinishHash.
		/// </summary>
		public void SetAbsoluteTimeout(bool value)
		{
			m_State.IsDirty = value;
		}
		
		public Certificate ReleaseThreadIfUnused()
		{
			return m_State.Logger != null ? m_State.Logger.GetSignerCertificate() as Certificate : null;
		}
		
		/// <summary>
		/// Kept for any verifier created later, and also forwarded to a verifier that already
		/// exists.
		/// </summary>
		public void SetCertificates(ObjectList value)
		{
			m_State.Transport = value;
			if (m_State.Logger != null)
				m_State.Logger.SetCertificates(value);
		}
		
		public string GetUseCustomEventQueue()
		{
			return m_DigestAlgorithm;
		}
		
		public ObjectList GetCertificates()
		{
			return m_SignedAttributes;
		}
		
		public void SetTrustedMode(bool value)
		{
			IsCompleted = value;
		}
		
		/// <summary>
		/// Top-level entry point; call it once per message, after the setters. It chooses the
		/// outermost layer from headers, pumps every block through the chain, then finishes the
		/// helpers in chain order before closing the output. IO errors are rethrown as
		/// SftpException2.
		/// </summary>
		public void ProcessInput(string headers, ChainedStream input)
		{
			m_State.UserName = headers;
			LogText(".input", StringJoiner.JoinStrings<string, string>("==Headers==\r\n", headers, 911, 'Ͻ'));
			
			// Encrypted when forced, or when auto-detect is on and text derived from the headers
			// contains both "application/pkcs7-mime" and "enveloped-data".
			bool isEncrypted = m_State.IsSecure || (m_State.IsConnected
				&& TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 69, 49), "application/pkcs7-mime", 81, 59) != -1
				&& TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 967, 947), "enveloped-data", 685, 711) != -1);
			
			if (isEncrypted)
			{
				m_EncryptedHeaders = m_State.UserName;
				m_State.IsSecure = true;
				// The decryptor receives this instance together with the configured certificate
				// and recipient details. An optional rollover certificate is added as another
				// recipient.
				m_State.Certificate = new CmsDecryptStream2(m_Connector, this, m_DecryptorCert, m_RecipientCert, m_RecipientCertFile);
				if (m_RolloverCert != null)
					m_State.Certificate.AddRecipient(m_RolloverCert);
				
				string[] parts = new string[8];
				parts[0] = "==Decryptor==\r\n   Cert         : ";
				parts[1] = m_DecryptorCert != null
					? KeyValueEncoder.JoinStrings(new string[] { "Issuer(", m_DecryptorCert.GetIssuerName(), ") SeriNum(", m_DecryptorCert.GetSignatureAlgorithm(), ") Subject(", m_DecryptorCert.GetSubjectName(), ")" }, '͑', '̠')
					: "Null";
				parts[2] = "\r\n   RecipientCert: ";
				parts[3] = m_RecipientCert;
				parts[4] = "\r\n   RecipCertFile: ";
				parts[5] = m_RecipientCertFile;
				parts[6] = "\r\n   RolloverCert : ";
				parts[7] = m_RolloverCert != null
					? KeyValueEncoder.JoinStrings(new string[] { "Issuer(", m_RolloverCert.GetIssuerName(), ") SeriNum(", m_RolloverCert.GetSignatureAlgorithm(), ") Subject(", m_RolloverCert.GetSubjectName(), ")" }, 'Ķ', 'Ň')
					: "Null";
				LogText(".input", KeyValueEncoder.JoinStrings(parts, 'Š', 'đ'));
				
				// Clears the outer headers so that StripHeaders in DecryptChunk collects the
				// decrypted content's own header block from scratch.
				m_State.UserName = "";
				StartHash();
			}
			else if (m_RequireEncryption)
			{
				throw new SftpException2(773, "Encryption was expected, and an unencrypted message was received.");
			}
			
			LogText(".input", "\r\n\r\n==Input Content==\r\n");
			int read = 0;
			// Reads in blocks of 262144 bytes until Read returns 0 or less.
			byte[] buffer = new byte[262144];
			try
			{
				while ((read = input.Read(buffer)) > 0)
				{
					LogBytes(".input", buffer, 0, read);
					LogText(".debug", DsaPrivateKeySpec.Describe<object, object, object>("\r\n===Read ", read, " bytes===\r\n", 'ʡ', 691));
					LogBytes(".debug", buffer, 0, read);
					// With a decryptor, the raw block goes to it; without one, it enters the chain
					// directly at DecryptChunk.
					if (m_State.Certificate != null)
						m_State.Certificate.ProcessBlock(buffer, 0, read);
					else
						DecryptChunk(buffer, 0, read);
					WaitForTimeout(0);
				}
				
				// Finishing the decryptor first flushes any remaining plaintext into the later
				// stages before they are finished.
				if (m_State.Certificate != null)
				{
					LogText(".debug", "\r\n===Start decryptor.finish()===\r\n");
					m_State.Certificate.Finish();
					LogText(".debug", "\r\n===End decryptor.finish()===\r\n");
					Tag = m_State.Certificate.GetAlgorithmOid();
				}
				
				// Decompression set up before verification sits upstream of the verifier, so it is
				// finished first. Decompression set up after verification is finished only after
				// FinishVerification below.
				if (!m_DecompressAfterVerify && m_CompressionProcessor != null)
					m_CompressionProcessor.M();
				
				if (m_State.Logger != null)
				{
					m_State.Logger.FinishVerification();
					m_DigestAlgorithm = m_State.Logger.GetDigestAlgorithm();
					m_SignedAttributes = m_State.Logger.GetAttributes();
					m_DecryptHash = m_State.Logger.GetComputedDigest();
					m_SignerName = m_State.Logger.GetSignerName();
				}
				
				if (m_DecompressAfterVerify && m_CompressionProcessor != null)
					m_CompressionProcessor.M();
				
				// For signed content the digest comes from the verifier above, so the local hash
				// is finalized only for unsigned content.
				if (!m_State.IsDirty)
					FinishHash();
				
				UpdateRemainingTimeout();
				
				if (CallbackHandler != null)
				{
					try
					{
						CallbackHandler.Close();
					}
					catch (IOException ex)
					{
						throw new SftpException2(304, "Error writing data (" + SftpException2.w(ex, true) + ").");
					}
				}
			}
			catch (IOException ex)
			{
				throw new SftpException2(ex);
			}
		}
		
		/// <summary>
		/// Stage that follows decryption. It strips the decrypted header block if needed and, when
		/// no compression or signature layer exists yet, checks those headers for a compressed
		/// layer.
		/// </summary>
		public void DecryptChunk(byte[] Buffer, int Index, int Length)
		{
			if (m_State.Certificate != null)
				LogBytes(".decrypt", Buffer, Index, Length);
			
			// Returns early while the blank line is still missing; the block has been absorbed
			// into the header text, so no content is lost.
			if (m_State.IsSecure && !m_DecryptHeadersDone && m_StripHeaders)
			{
				Buffer = StripHeaders(Buffer, Index, Length);
				Index = 0;
				Length = Buffer.Length;
				if (!m_DecryptHeadersDone)
					return;
			}
			
			// A compressed layer found here is decompressed before verification (flag false). The
			// hash restarts for the new layer.
			if (m_CompressionProcessor == null && m_State.Logger == null)
			{
				if (TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 686, 730), "application/pkcs7-mime", 428, 454) != -1
					&& TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 714, 702), "compressed-data", 599, 573) != -1)
				{
					m_State.HostName = m_State.UserName;
					m_State.IsAuthenticated = true;
					m_DecompressAfterVerify = false;
					m_CompressionProcessor = new EnumeratorCurrent(this, m_State.UserName, m_DecompressAfterVerify);
					m_State.UserName = "";
					StartHash();
				}
			}
			
			// Decompression before verification takes the bytes now; otherwise they go straight on
			// to the signature stage.
			if (!m_DecompressAfterVerify && m_CompressionProcessor != null)
				m_CompressionProcessor.B(Buffer, Index, Length);
			else
				SignedChunk(Buffer, Index, Length);
		}
		
		/// <summary>
		/// Signature stage. It receives either bytes from DecryptChunk or, judging by the
		/// ".decompress" log, output from pre-verification decompression, whose header block it
		/// strips first.
		/// </summary>
		public void SignedChunk(byte[] Buffer, int Index, int Length)
		{
			if (!m_DecompressAfterVerify && m_CompressionProcessor != null)
				LogBytes(".decompress", Buffer, Index, Length);
			
			if (m_State.IsAuthenticated && !m_DecompressAfterVerify && !m_DecompressHeadersDone && m_StripHeaders)
			{
				Buffer = StripHeaders(Buffer, Index, Length);
				Index = 0;
				Length = Buffer.Length;
				if (!m_DecompressHeadersDone)
					return;
			}
			
			if (m_State.Logger == null)
			{
				// Signed when forced, or when auto-detect is on and the headers contain
				// "multipart/signed" or "signed-data".
				bool isSigned = m_State.IsDirty || (m_State.IsConnected
					&& (TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 225, 149), "multipart/signed", 477, 439) != -1
					|| TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 460, 440), "signed-data", 987, 945) != -1));
				if (isSigned)
				{
					m_SignedHeaders = m_State.UserName;
					m_State.IsDirty = true;
					// The verifier receives the stored certificates and the signed headers.
					// IsCompleted, set through SetTrustedMode, controls its line-ending
					// normalization.
					m_State.Logger = new Pkcs7StreamVerifier(m_Connector, this, m_State.Transport, m_State.UserName);
					m_State.Logger.SetNormalizeLineEndings(IsCompleted);
					m_State.UserName = "";
				}
				else if (m_State.IsReadOnly)
				{
					// Only reached when no verifier exists and the content is not signed while a
					// signature was required.
					throw new SftpException2(773, "A signature was expected and not provided.");
				}
			}
			
			if (m_State.Logger != null)
				m_State.Logger.ReadDecoded(Buffer, Index, Length);
			else
				VerifyChunk(Buffer, Index, Length);
		}
		
		/// <summary>
		/// Stage after the verifier. It strips the signed part's inner header block and can start
		/// decompression after verification.
		/// </summary>
		public void VerifyChunk(byte[] Buffer, int Index, int Length)
		{
			if (m_State.Logger != null)
				LogBytes(".verify", Buffer, Index, Length);
			
			if (m_State.IsDirty && !m_State.IsCompressed && m_StripHeaders)
			{
				Buffer = StripHeaders(Buffer, Index, Length);
				Index = 0;
				Length = Buffer.Length;
				if (!m_State.IsCompressed)
					return;
			}
			
			// Only checked when a verifier exists and no compression has been set up yet, so at
			// most one decompression layer is created per message.
			if (m_CompressionProcessor == null && m_State.Logger != null)
			{
				if (TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 811, 863), "application/pkcs7-mime", 266, 352) != -1
					&& TextSearchHelper.FindTextIndex<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(m_State.UserName, 610, 534), "compressed-data", 997, 911) != -1)
				{
					m_State.HostName = m_State.UserName;
					m_State.IsAuthenticated = true;
					m_DecompressAfterVerify = true;
					m_CompressionProcessor = new EnumeratorCurrent(this, m_State.UserName, m_DecompressAfterVerify);
					m_State.UserName = "";
					StartHash();
				}
			}
			
			if (m_DecompressAfterVerify && m_CompressionProcessor != null)
				m_CompressionProcessor.B(Buffer, Index, Length);
			else
				DecodeChunk(Buffer, Index, Length);
		}
		
		/// <summary>
		/// Last stage. It strips any post-verification header block, hashes unsigned content,
		/// decodes base64 if needed and writes to the output.
		/// </summary>
		public void DecodeChunk(byte[] Buffer, int Index, int Length)
		{
			if (m_DecompressAfterVerify && m_CompressionProcessor != null)
				LogBytes(".decompress", Buffer, Index, Length);
			
			if (m_DecompressAfterVerify && !m_DecompressHeadersDone && m_StripHeaders)
			{
				Buffer = StripHeaders(Buffer, Index, Length);
				Index = 0;
				Length = Buffer.Length;
				if (!m_DecompressHeadersDone)
					return;
			}
			
			// The header text plus a blank line is hashed once, then each content block is hashed
			// as it arrives. This happens before base64 decoding, so the digest covers the
			// still-encoded content.
			if (!m_State.IsDirty && Counter != 0)
			{
				if (!m_HashHeadersWritten)
				{
					HashBytes(PemCodec.EncodeAsciiOrLatin1(StringJoiner.JoinStrings<string, string>(m_State.UserName, "\r\n\r\n", 912, 'Ϣ')));
					m_HashHeadersWritten = true;
				}
				Buffer = PemCodec.Slice(Buffer, Index, Length);
				Index = 0;
				Length = Buffer.Length;
				HashRange(Buffer, Index, Length);
			}
			
			// The check runs only on the first call. The headers must contain both
			// "content-transfer-encoding" and "base64", in lowercase form, anywhere in the text.
			if (IsCanceled)
			{
				if (TextSearchHelper.FindTextIndex<string, string>(m_State.UserName.ToLowerInvariant(), "content-transfer-encoding", 756, 670) != -1
					&& TextSearchHelper.FindTextIndex<string, string>(m_State.UserName.ToLowerInvariant(), "base64", 434, 472) != -1)
				{
					B64StreamReader = new Base64Decoder();
				}
				IsCanceled = false;
			}
			
			if (B64StreamReader != null)
			{
				Buffer = B64StreamReader.DecodeBytes(Buffer, Index, Length);
				Index = 0;
				Length = Buffer.Length;
			}
			
			// Runs once. The existing output becomes the inner stream of an EdiintMessageStream,
			// which is built from the current headers and the filename hint.
			if (m_State.IsClosed)
			{
				m_State.IsClosed = false;
				CallbackHandler = new EdiintMessageStream(m_State.Password, m_State.UserName, m_LenientHeaders, m_HdrFileName, CallbackHandler, m_Connector);
			}
			
			try
			{
				CallbackHandler.WriteBlock(Buffer, Index, Length);
			}
			catch (IOException ex)
			{
				throw new SftpException2(304, "Error writing data (" + SftpException2.w(ex, true) + ").");
			}
		}
		
		/// <summary>
		/// Flushes the output and maps IO errors to SftpException2 with code 304.
		/// </summary>
		public void FinishWrite()
		{
			if (CallbackHandler != null)
			{
				try
				{
					CallbackHandler.Flush();
				}
				catch (IOException ex)
				{
					throw new SftpException2(304, StringJoiner2.K<string, string, string>("Error writing data (", SftpException2.w(ex, true), ").", 953, 941));
				}
			}
		}
		
		/// <summary>
		/// Replaces the current header text, which the detection checks in the chain read.
		/// </summary>
		public void SetHeaders(string headers)
		{
			m_State.UserName = headers;
		}
		
		/// <summary>
		/// Chooses the digest from Counter: 1 sha1, 2 md5 (only outside FIPS mode), 3 sha-224, 4
		/// sha-256, 5 sha-384, 6 sha-512. It is called again for each detected layer, so the hash
		/// covers only the innermost content.
		/// </summary>
		private void StartHash()
		{
			try
			{
				if (Counter == 2 && !SftpConnectionBase.UseFipsCompliant)
					SessionParser = new HashDigest("md5");
				if (Counter == 1)
					SessionParser = new HashDigest("sha1");
				if (Counter == 4)
					SessionParser = new HashDigest("sha-256");
				if (Counter == 5)
					SessionParser = new HashDigest("sha-384");
				if (Counter == 6)
					SessionParser = new HashDigest("sha-512");
				if (Counter == 3)
					SessionParser = new HashDigest("sha-224");
				if (SessionParser != null)
					SessionParser.Initialize();
			}
			catch (Exception ex)
			{
				throw new SftpException2(220, StringJoiner.JoinStrings<string, string>("Unknown crypto error: ", SftpException2.i(ex), 727, 'ʥ'));
			}
		}
		
		private void HashBytes(byte[] Bytes)
		{
			if (SessionParser != null)
				SessionParser.Append(Bytes);
		}
		
		private void HashRange(byte[] Buffer, int Index, int Length)
		{
			if (SessionParser != null)
				SessionParser.AppendRange(Buffer, Index, Length);
		}
		
		/// <summary>
		/// Leaves m_DecryptHash as it was when no digest was started.
		/// </summary>
		private void FinishHash()
		{
			if (SessionParser != null)
				m_DecryptHash = SessionParser.FinalizeHash();
		}
		
		/// <summary>
		/// Pure 7-bit bytes go straight to BytesToAsciiText. Otherwise the TrimNullTerminator text
		/// is kept only if EncodeWithFallback gives back exactly the original bytes.
		/// </summary>
		private string DecodeHeaderText(byte[] Bytes)
		{
			bool isAscii = true;
			for (int i = 0; i < Bytes.Length; i++)
			{
				if ((Bytes[i] & 128) != 0)
				{
					isAscii = false;
					break;
				}
			}
			
			if (!isAscii)
			{
				string text = PemCodec.TrimNullTerminator(Bytes);
				byte[] encoded = PemCodec.EncodeWithFallback(text);
				if (PemCodec.BytesEqual(Bytes, encoded))
					return text;
			}
			
			return PemCodec.BytesToAsciiText(Bytes);
		}
		
		/// <summary>
		/// Joins the pending header text, encoded as ISO-8859-1, with the new bytes and searches
		/// for SftpConnectionBase.DoubleCrLfBytes. Example: with no pending text and a block
		/// "Content-Type: x\r\n\r\nBODY", headerEnd is 15, the headers become "Content-Type: x" and
		/// "BODY" is returned.
		/// </summary>
		private byte[] StripHeaders(byte[] Buffer, int Index, int Length)
		{
			ByteBuffer data = new ByteBuffer();
			data.SetBytes(PemCodec.EncodeText(m_State.UserName, "ISO-8859-1"));
			data.AppendRange(Buffer, Index, Length);
			int headerEnd = data.IndexOf(SftpConnectionBase.DoubleCrLfBytes);
			byte[] result = new byte[0];
			
			// A separator at position 0 does not count as a match, so the block is kept as header
			// text.
			if (headerEnd > 0)
			{
				m_State.UserName = DecodeHeaderText(data.GetRange(0, headerEnd));
				result = data.GetRangeFrom(headerEnd + 4);
				
				// Sets the done flag of the first layer still waiting, in the same order as the
				// callers' conditions. Callers return early while their own flag stays false.
				if (m_State.IsSecure && !m_DecryptHeadersDone)
					m_DecryptHeadersDone = true;
				else if (m_State.IsAuthenticated && !m_DecompressAfterVerify && !m_DecompressHeadersDone)
					m_DecompressHeadersDone = true;
				else if (m_State.IsDirty && !m_State.IsCompressed)
					m_State.IsCompressed = true;
				else
					m_DecompressHeadersDone = true;
			}
			else
			{
				// No separator yet: the block is added to the header text and an empty array is
				// returned.
				m_State.UserName = m_State.UserName + PemCodec.DecodeAsciiOrLatin1(Buffer, Index, Length);
			}
			
			return result;
		}
		
		/// <summary>
		/// Logs only when a sink is set and enabled. Source tags such as ".input" and ".debug"
		/// label each entry.
		/// </summary>
		private void LogText(string Source, string Message)
		{
			if (m_Logger != null && m_Logger.IsEnabled())
			{
				byte[] bytes = PemCodec.EncodeUtf8(Message);
				m_Logger.WriteDataFile(Source, bytes, 0, bytes.Length);
			}
		}
		
		private void LogBytes(string Source, byte[] Bytes, int Offset, int Length)
		{
			if (m_Logger != null && m_Logger.IsEnabled())
				m_Logger.WriteDataFile(Source, Bytes, Offset, Length);
		}
		
		/// <summary>
		/// Checks at most the first 5000 bytes. Allowed are bytes 43 to 122 plus space, CR, LF and
		/// tab. For example, with Index 0 and Length 100 it checks bytes 0 to 99; a byte of 33
		/// gives false.
		/// </summary>
		public static bool IsTextual(byte[] Buffer, int Index, int Length)
		{
			int limit = 5000;
			if (Length < 5000)
				limit = Length;
			
			for (int i = Index; i < limit; i++)
			{
				bool allowed = (Buffer[i] >= 43 || Buffer[i] == 32 || Buffer[i] == 13 || Buffer[i] == 10 || Buffer[i] == 9) && Buffer[i] <= 122;
				if (!allowed)
					return false;
			}
			
			return true;
		}
	}
	
	
	/// <summary>
	/// Streaming base64 decoder. Incomplete four-character groups stay in m_Buffer between calls.
	/// </summary>
	internal sealed class Base64Decoder
	{
		/// <summary>
		/// Negative entries are skipped by DecodeBytes; the entry 99 is treated as padding.
		/// </summary>
		private static sbyte[] DECODE = new sbyte[128];
		private static int DECODE_LENGTH = DECODE.Length;
		
		private SecurityCredentials.J m_Buffer;
		
		
		static Base64Decoder()
		{
			int i = 0;
			DECODE[i++] = -1; // 0x00
			DECODE[i++] = -1; // 0x01
			DECODE[i++] = -1; // 0x02
			DECODE[i++] = -1; // 0x03
			DECODE[i++] = -1; // 0x04
			DECODE[i++] = -1; // 0x05
			DECODE[i++] = -1; // 0x06
			DECODE[i++] = -1; // 0x07
			DECODE[i++] = -1; // 0x08
			DECODE[i++] = -1; // 0x09
			DECODE[i++] = -1; // 0x0a
			DECODE[i++] = -1; // 0x0b
			DECODE[i++] = -1; // 0x0c
			DECODE[i++] = -1; // 0x0d
			DECODE[i++] = -1; // 0x0e
			DECODE[i++] = -1; // 0x0f
			DECODE[i++] = -1; // 0x10
			DECODE[i++] = -1; // 0x11
			DECODE[i++] = -1; // 0x12
			DECODE[i++] = -1; // 0x13
			DECODE[i++] = -1; // 0x14
			DECODE[i++] = -1; // 0x15
			DECODE[i++] = -1; // 0x16
			DECODE[i++] = -1; // 0x17
			DECODE[i++] = -1; // 0x18
			DECODE[i++] = -1; // 0x19
			DECODE[i++] = -1; // 0x1a
			DECODE[i++] = -1; // 0x1b
			DECODE[i++] = -1; // 0x1c
			DECODE[i++] = -1; // 0x1d
			DECODE[i++] = -1; // 0x1e
			DECODE[i++] = -1; // 0x1f
			DECODE[i++] = -1; // 0x20
			DECODE[i++] = -1; // 0x21
			DECODE[i++] = -1; // 0x22
			DECODE[i++] = -1; // 0x23
			DECODE[i++] = -1; // 0x24
			DECODE[i++] = -1; // 0x25
			DECODE[i++] = -1; // 0x26
			DECODE[i++] = -1; // 0x27
			DECODE[i++] = -1; // 0x28
			DECODE[i++] = -1; // 0x29
			DECODE[i++] = -1; // 0x2a
			DECODE[i++] = 62; // 0x2b
			DECODE[i++] = -1; // 0x2c
			DECODE[i++] = -1; // 0x2d
			DECODE[i++] = -1; // 0x2e
			DECODE[i++] = 63; // 0x2f
			DECODE[i++] = 52; // 0x30
			DECODE[i++] = 53; // 0x31
			DECODE[i++] = 54; // 0x32
			DECODE[i++] = 55; // 0x33
			DECODE[i++] = 56; // 0x34
			DECODE[i++] = 57; // 0x35
			DECODE[i++] = 58; // 0x36
			DECODE[i++] = 59; // 0x37
			DECODE[i++] = 60; // 0x38
			DECODE[i++] = 61; // 0x39
			DECODE[i++] = -1; // 0x3a
			DECODE[i++] = -1; // 0x3b
			DECODE[i++] = -1; // 0x3c
			DECODE[i++] = 99; // 0x3d
			DECODE[i++] = -1; // 0x3e
			DECODE[i++] = -1; // 0x3f
			DECODE[i++] = -1; // 0x40
			DECODE[i++] = 0; // 0x41
			DECODE[i++] = 1; // 0x42
			DECODE[i++] = 2; // 0x43
			DECODE[i++] = 3; // 0x44
			DECODE[i++] = 4; // 0x45
			DECODE[i++] = 5; // 0x46
			DECODE[i++] = 6; // 0x47
			DECODE[i++] = 7; // 0x48
			DECODE[i++] = 8; // 0x49
			DECODE[i++] = 9; // 0x4a
			DECODE[i++] = 10; // 0x4b
			DECODE[i++] = 11; // 0x4c
			DECODE[i++] = 12; // 0x4d
			DECODE[i++] = 13; // 0x4e
			DECODE[i++] = 14; // 0x4f
			DECODE[i++] = 15; // 0x50
			DECODE[i++] = 16; // 0x51
			DECODE[i++] = 17; // 0x52
			DECODE[i++] = 18; // 0x53
			DECODE[i++] = 19; // 0x54
			DECODE[i++] = 20; // 0x55
			DECODE[i++] = 21; // 0x56
			DECODE[i++] = 22; // 0x57
			DECODE[i++] = 23; // 0x58
			DECODE[i++] = 24; // 0x59
			DECODE[i++] = 25; // 0x5a
			DECODE[i++] = -1; // 0x5b
			DECODE[i++] = -1; // 0x5c
			DECODE[i++] = -1; // 0x5d
			DECODE[i++] = -1; // 0x5e
			DECODE[i++] = -1; // 0x5f
			DECODE[i++] = -1; // 0x60
			DECODE[i++] = 26; // 0x61
			DECODE[i++] = 27; // 0x62
			DECODE[i++] = 28; // 0x63
			DECODE[i++] = 29; // 0x64
			DECODE[i++] = 30; // 0x65
			DECODE[i++] = 31; // 0x66
			DECODE[i++] = 32; // 0x67
			DECODE[i++] = 33; // 0x68
			DECODE[i++] = 34; // 0x69
			DECODE[i++] = 35; // 0x6a
			DECODE[i++] = 36; // 0x6b
			DECODE[i++] = 37; // 0x6c
			DECODE[i++] = 38; // 0x6d
			DECODE[i++] = 39; // 0x6e
			DECODE[i++] = 40; // 0x6f
			DECODE[i++] = 41; // 0x70
			DECODE[i++] = 42; // 0x71
			DECODE[i++] = 43; // 0x72
			DECODE[i++] = 44; // 0x73
			DECODE[i++] = 45; // 0x74
			DECODE[i++] = 46; // 0x75
			DECODE[i++] = 47; // 0x76
			DECODE[i++] = 48; // 0x77
			DECODE[i++] = 49; // 0x78
			DECODE[i++] = 50; // 0x79
			DECODE[i++] = 51; // 0x7a
		}
		
		
		/// <summary>
		/// Starts with an empty group of four slots.
		/// </summary>
		public Base64Decoder()
		{
			m_Buffer.F = new sbyte[4];
			m_Buffer.V = 0;
		}
		
		/// <summary>
		/// Collects valid values four at a time and emits up to three bytes per full group.
		/// Example: values 19, 22, 4, 99 give 2 bytes, (19&lt;&lt;2 | 22&gt;&gt;4) = 77 and
		/// ((22&lt;&lt;4 | 4&gt;&gt;2) &amp; 0xff) = 97.
		/// </summary>
		public byte[] DecodeBytes(byte[] Bytes, int Index, int Length)
		{
			int ubound = Index + Length;
			MemoryStream output = new MemoryStream();
			
			for (int i = Index; i < ubound; i++)
			{
				// Bytes of 128 or more, and bytes mapped to negative values such as CR or LF, are
				// dropped without affecting the group.
				if (Bytes[i] < DECODE_LENGTH && DECODE[Bytes[i]] >= 0)
				{
					m_Buffer.F[m_Buffer.V++] = DECODE[Bytes[i]];
				}
				
				if (m_Buffer.V >= 4)
				{
					int decodeAmount;
					
					// A padding value (99) in the last slot shortens the output to 2 bytes, or to
					// 1 byte if the third slot is also padding.
					if (m_Buffer.F[3] == '\x0063')
						decodeAmount = (m_Buffer.F[2] == '\x0063') ? 1 : 2;
					else
						decodeAmount = 3;
					
					switch (decodeAmount)
					{
						case 1: output.WriteByte((byte) ((m_Buffer.F[0] << 2 | m_Buffer.F[1] >> 4) & '\x00ff')); break;
						case 2: output.WriteByte((byte) ((m_Buffer.F[0] << 2 | m_Buffer.F[1] >> 4) & '\x00ff'));
							output.WriteByte((byte) ((m_Buffer.F[1] << 4 | m_Buffer.F[2] >> 2) & '\x00ff')); break;
						case 3: output.WriteByte((byte) ((m_Buffer.F[0] << 2 | m_Buffer.F[1] >> 4) & '\x00ff'));
							output.WriteByte((byte) ((m_Buffer.F[1] << 4 | m_Buffer.F[2] >> 2) & '\x00ff'));
							output.WriteByte((byte) ((m_Buffer.F[2] << 6 | (byte) m_Buffer.F[3]) & '\x00ff')); break;
					}
					
					// Resets the group count after each group of four, so a group split across
					// blocks is finished by the next call.
					m_Buffer.V = 0;
				}
			}
			
			return output.ToArray();
		}
	}
}
