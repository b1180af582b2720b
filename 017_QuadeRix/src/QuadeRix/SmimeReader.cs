/*
 * Reads an incoming message block by block and removes S/MIME layers in a fixed nesting order. The
 * layers are enveloped (decrypted), an outer compressed layer, signed (verified), and an inner
 * compressed layer; the remaining content is optionally base64-decoded and written to the output
 * stream. ProcessHeaders drives the pass: it reads the input, sends blocks to the decryptor or to
 * WriteEncrypted, and then finishes each layer. Each Write method parses its layer's MIME header
 * into the shared header text, detects the next layer from it, and hands the body on to the next
 * method. Setters must run before ProcessHeaders, because layer detection, hashing and output
 * wrapping read them when the first blocks arrive.
 */
namespace QuadeRix {
	using System;
	using System.IO;
	
	/// <summary>
	/// Detection, routing and finishing state is split between the fields below and the shared
	/// CatchState in state, so a change to a flag's meaning must be followed through every Write
	/// method and decodeHeader.
	/// </summary>
	internal sealed class SmimeReader : ExpectSession, IBlockSink {
		/// <summary>
		/// Same value as the literal code thrown when required encryption or a required signature
		/// is missing.
		/// </summary>
		public const int ExpectedMessageErrorCode=773;
		/// <summary>
		/// Tags passed to the log sink so input, decrypted, decompressed, verified and debug data
		/// can be told apart.
		/// </summary>
		public const String InputTag=".input";
		public const String DecryptTag=".decrypt";
		public const String DecompressTag=".decompress";
		public const String VerifyTag=".verify";
		public const String DebugTag=".debug";
		/// <summary>
		/// Set once a compressed-data layer is found at either level; together with state.quoted it
		/// tells decodeHeader which layer's header has just ended.
		/// </summary>
		private bool compressed;
		/// <summary>
		/// When false, no layer's header is parsed out of the stream, and blocks pass on unchanged.
		/// </summary>
		private bool ifFlag;
		private bool requireEncryption;
		private bool requireSignature;
		private bool isSigned;
		/// <summary>
		/// Filled either by FinishHash from the local hasher or, for signed messages, from the
		/// verifier's GetContent.
		/// </summary>
		private byte[] digest;
		private String savedHeaders;
		/// <summary>
		/// Header text of the layer being parsed; decodeHeader builds it up across blocks, and it
		/// is cleared whenever a new layer is detected.
		/// </summary>
		private String headers;
		private String contentType;
		private String decryptedContentType;
		private String smimeCapabilities;
		private CertificateRecord recipientCert;
		private CertificateRecord rolloverCert;
		private ElementList certificates;
		private CmsDecryptor decryptor;
		private CmsCompressionStream decompressor;
		private IFileErrorSink errorSink;
		/// <summary>
		/// Shared state: position is the digest algorithm code, quoted marks compression inside the
		/// signed layer, valueType is the output stream, nodeRef the verifier, metaInfo the hasher,
		/// buffer the base64 decoder and item the log sink.
		/// </summary>
		private CatchStatement.CatchState state;
		
		internal SmimeReader(IFileErrorSink passObj, Object parent, StreamWrapper passHandler) : this(passObj, parent, passHandler, false, false, false) {
		}
		
		internal SmimeReader(IFileErrorSink passObj, Object parent, StreamWrapper passHandler, bool passUnsafe) : this(passObj, parent, passHandler, passUnsafe, false, false) {
		}
		
		/// <summary>
		/// Every field starts from a known value. state.flagged starts true so the base64 check
		/// runs on the first plain block, and the unsafe flag permits detecting layers from header
		/// text.
		/// </summary>
		internal SmimeReader(IFileErrorSink passObj, Object parent, StreamWrapper passHandler, bool passUnsafe, bool passRequireEncryption, bool passRequireSignature) : base(parent) {
			state=new CatchStatement.CatchState();
			state.hasLocal=false;
			state.position=0;
			compressed=false;
			state.quoted=false;
			state.isGlobal=true;
			state.isEmpty=false;
			state.isActive=false;
			base.isDisposed=false;
			state.isExpanded=false;
			state.isOpen=false;
			ifFlag=true;
			state.isUnique=false;
			requireEncryption=false;
			requireSignature=false;
			isSigned=false;
			digest=new byte[0];
			savedHeaders="";
			this.headers="";
			contentType="";
			state.rawName="";
			decryptedContentType="";
			state.targetName="";
			state.where="";
			state.source="";
			state.format="";
			state.header="";
			smimeCapabilities="";
			state.valueType=null;
			recipientCert=null;
			state.dataSet=null;
			rolloverCert=null;
			this.certificates=null;
			state.metaInfo=null;
			decryptor=null;
			decompressor=null;
			state.nodeRef=null;
			state.flagged=true;
			state.buffer=null;
			state.keyFilter=false;
			state.item=null;
			errorSink=null;
			errorSink=passObj;
			state.valueType=passHandler;
			state.hasLocal=passUnsafe;
			requireEncryption=passRequireEncryption;
			requireSignature=passRequireSignature;
		}
		
		/// <summary>
		/// ProcessBytes runs over the digest only when an algorithm code has been set; otherwise
		/// the result is an empty array.
		/// </summary>
		public byte[] GetDigestIfEnabled() {
			return (state.position!=0) ? EncodingHelper.ProcessBytes(digest, false) : new byte[0];
		}
		
		/// <summary>
		/// The opposite of GetDigestIfEnabled: with code 0, no local hasher exists, so any digest
		/// here came from the verifier.
		/// </summary>
		public byte[] GetTimeoutValue() {
			return (state.position==0) ? EncodingHelper.ProcessBytes(digest, false) : new byte[0];
		}
		
		/// <summary>
		/// Codes used by InitializeHasher: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6
		/// sha-512. Set the code before ProcessHeaders, since the hasher is created when a layer is
		/// detected.
		/// </summary>
		public void SetDigestAlgorithm(int algorithm) {
			state.position=algorithm;
		}
		
		public void SetRecipientCert(CertificateRecord cert) {
			recipientCert=cert;
		}
		
		public void SetRolloverCert(CertificateRecord cert) {
			rolloverCert=cert;
		}
		
		public String GetSavedHeaders() {
			return savedHeaders;
		}
		
		/// <summary>
		/// The four getters below return values only after SetPassThrough(true) has made the output
		/// a MimeDecodingStream; otherwise they return null or an empty string.
		/// </summary>
		public byte[] GetEnvelopeBytes() {
			return (state.valueType is MimeDecodingStream) ? ((MimeDecodingStream)state.valueType).GetDecodedBytes() : null;
		}
		
		public String HasValidHeader() {
			return (state.valueType is MimeDecodingStream) ? ((MimeDecodingStream)state.valueType).GetContentType() : "";
		}
		
		public String GetEnvelopeText() {
			return (state.valueType is MimeDecodingStream) ? ((MimeDecodingStream)state.valueType).GetFileName() : "";
		}
		
		public String GetSigningCertificate() {
			return (state.valueType is MimeDecodingStream) ? ((MimeDecodingStream)state.valueType).GetOutputPath() : "";
		}
		
		public void SetStrictMode(bool value) {
			state.isGlobal=value;
		}
		
		public void SetContentType(String value) {
			contentType=value;
		}
		
		public void SetOutputName(String value) {
			state.targetName=value;
		}
		
		public void SetLogSink(IReader sink) {
			state.item=sink;
		}
		
		/// <summary>
		/// True forces the input to be treated as enveloped data, whatever its headers say.
		/// </summary>
		public void SetEnvelopeFlag(bool value) {
			state.isEmpty=value;
		}
		
		public String GetSigningCertificate2() {
			return state.rawName;
		}
		
		public String GenerateKeyParameters() {
			return decryptedContentType;
		}
		
		public String GetAttachments() {
			return this.headers;
		}
		
		public void SetProcessingEnabled(bool value) {
			ifFlag=value;
		}
		
		/// <summary>
		/// When true, the first plain block wraps the output stream in a MimeDecodingStream; the
		/// flag then resets so the wrapping happens once.
		/// </summary>
		public void SetPassThrough(bool value) {
			state.isUnique=value;
		}
		
		public void SetCertFileName(String value) {
			state.where=value;
		}
		
		public void WriteString(String value) {
			state.source=value;
		}
		
		public String GetSignatureHeader() {
			return state.header;
		}
		
		public String GetSignedContent() {
			return smimeCapabilities;
		}
		
		/// <summary>
		/// True forces a signed layer to be assumed, and it also keeps FinishHash from replacing
		/// the verifier's digest.
		/// </summary>
		public void SetCloseStream(bool value) {
			isSigned=value;
		}
		
		public CertificateRecord GetSignerCert() {
			return (state.nodeRef!=null) ? state.nodeRef.GetSignerCertificate() as CertificateRecord : null;
		}
		
		/// <summary>
		/// Stored for a verifier created later, and also passed to one that already exists.
		/// </summary>
		public void SetRecipients(ElementList passCerts) {
			state.dataSet=passCerts;
			if (state.nodeRef!=null) {
				state.nodeRef.SetCertificates(passCerts);
			}
		}
		
		public String GetSyncObject() {
			return state.format;
		}
		
		public ElementList GetRecipients() {
			return this.certificates;
		}
		
		public bool IsVerifyEnabled() {
			return state.keyFilter;
		}
		
		/// <summary>
		/// Read only when the verifier is created, so it must be set before the signed layer
		/// begins.
		/// </summary>
		public void SetVerifyEnabled(bool value) {
			state.keyFilter=value;
		}
		
		/// <summary>
		/// Before the headers are checked, requireEncryption is enforced only when the message is
		/// not recognised as enveloped.
		/// </summary>
		public void ProcessHeaders(String passHeaders, StreamWrapper input) {
			this.headers=passHeaders;
			LogText(SmimeReader.InputTag, PathAndCryptoSupport.Concat2<String, String>("==Headers==\r\n", passHeaders, 255, 216));
			// Enveloped data is detected either by the forced flag or, when the unsafe flag is
			// set, by the header text containing both the pkcs7-mime type and the enveloped-data
			// marker.
			if (state.isEmpty || (state.hasLocal && ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, 'ɼ', 615), "application/pkcs7-mime", 892, 788)!=-1 && ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, 'ɐ', 587), "enveloped-data", 318, 342)!=-1)) {
				state.rawName=this.headers;
				state.isEmpty=true;
				decryptor=new CmsDecryptor(errorSink, this, recipientCert, state.where, state.source);
				if (rolloverCert!=null) {
					decryptor.AddRecipient(rolloverCert);
				}
				LogText(SmimeReader.InputTag, "==Decryptor==\r\n   Cert         : "+((recipientCert!=null) ? "Issuer("+recipientCert.GetSerialNumber()+") SeriNum("+recipientCert.GetFriendlyName()+") Subject("+recipientCert.GetSubjectName()+")" : "Null")+"\r\n   RecipientCert: "+state.where+"\r\n   RecipCertFile: "+state.source+"\r\n   RolloverCert : "+((rolloverCert!=null) ? "Issuer("+rolloverCert.GetSerialNumber()+") SeriNum("+rolloverCert.GetFriendlyName()+") Subject("+rolloverCert.GetSubjectName()+")" : "Null"));
				// Cleared so that decodeHeader collects the header of the decrypted part from
				// scratch.
				this.headers="";
				InitializeHasher();
			}
			else if (requireEncryption) {
				String exStr="Encryption was expected, and an unencrypted message was received.";
				throw new ConnectionException(773, exStr);
			}
			LogText(SmimeReader.InputTag, "\r\n\r\n==Input Content==\r\n");
			int count;
			// Input is read in 262144-byte (256 KiB) blocks until Read returns zero or less.
			byte[] buffer=new byte[262144];
			try {
				while ((count=input.Read(buffer))>0) {
					LogData(SmimeReader.InputTag, buffer, 0, count);
					LogText(SmimeReader.DebugTag, "\r\n===Read "+count+" bytes===\r\n");
					LogData(SmimeReader.DebugTag, buffer, 0, count);
					if (decryptor!=null) {
						decryptor.ProcessBlock(buffer, 0, count);
					}
					else {
						WriteEncrypted(buffer, 0, count);
					}
					WaitForMilliseconds(0);
				}
				// Layers finish from the outside in: the decryptor, then an outer decompressor
				// (quoted false), then the verifier, then an inner decompressor (quoted true).
				if (decryptor!=null) {
					LogText(SmimeReader.DebugTag, "\r\n===Start decryptor.finish()===\r\n");
					decryptor.Finish();
					LogText(SmimeReader.DebugTag, "\r\n===End decryptor.finish()===\r\n");
					decryptedContentType=decryptor.GetContentType();
				}
				if ((!(state.quoted) && decompressor!=null)) {
					decompressor.y();
				}
				if (state.nodeRef!=null) {
					state.nodeRef.Finish();
					// After verification, the algorithm name, certificates, digest and
					// capabilities all come from the verifier.
					state.format=(String)state.nodeRef.GetDigestAlgorithm();
					this.certificates=state.nodeRef.GetCertificates();
					digest=state.nodeRef.GetContent();
					smimeCapabilities=state.nodeRef.GetSmimeCapabilities();
				}
				if ((state.quoted && decompressor!=null)) {
					decompressor.y();
				}
				// A signed message keeps the verifier's digest; only an unsigned one uses the
				// local hasher's result.
				if (!(isSigned)) {
					FinishHash();
				}
				WaitRemaining();
				if (state.valueType!=null) {
					try {
						state.valueType.Close();
					}
					catch (IOException ioEx) {
						// Close failures are reported with code 304, the same as write failures.
						throw new ConnectionException(304, "Error writing data ("+ConnectionException.GetTrimmedMessage(ioEx, true)+").");
					}
				}
			}
			catch (IOException exA) {
				throw new ConnectionException((Exception)exA);
			}
		}
		
		/// <summary>
		/// Receives decrypted bytes, or raw input when there is no decryptor. The enveloped layer's
		/// inner header is stripped first, and then the data goes to the outer decompressor or to
		/// WriteSignedLayer.
		/// </summary>
		public void WriteEncrypted(byte[] buffer, int offset, int count) {
			if (decryptor!=null) {
				LogData(SmimeReader.DecryptTag, buffer, offset, count);
			}
			// Until the enveloped header ends (isDisposed false), blocks are absorbed. For
			// "Content-Type: x\r\n\r\nABC", headers becomes "Content-Type: x" and only "ABC"
			// continues; with no blank line, the whole block is held as header text and nothing
			// continues.
			if ((state.isEmpty && base.isDisposed==false && ifFlag==true)) {
				buffer=decodeHeader(buffer, offset, count);
				offset=0;
				count=buffer.Length;
				if (base.isDisposed==false) {
					return;
				}
			}
			// Outer compression is checked only while no decompressor or verifier exists;
			// quoted=false records that it lies outside any signature.
			if ((decompressor==null && state.nodeRef==null)) {
				if (ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, '\u000E', 21), "application/pkcs7-mime", 407, 511) != -1 && ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, 'Ū', 369), "compressed-data", 524, 612) != -1) {
					savedHeaders=this.headers;
					compressed=true;
					state.quoted=false;
					decompressor=new CmsCompressionStream(this, this.headers, state.quoted);
					this.headers="";
					InitializeHasher();
				}
			}
			if ((!(state.quoted) && decompressor!=null)) {
				decompressor.H(buffer, offset, count);
			}
			else {
				WriteSignedLayer(buffer, offset, count);
			}
		}
		
		/// <summary>
		/// Receives decompressed output from an outer compressed layer, or WriteEncrypted's data,
		/// and strips the compressed layer's inner header first.
		/// </summary>
		public void WriteSignedLayer(byte[] buffer, int offset, int count) {
			if ((!(state.quoted) && decompressor!=null)) {
				LogData(SmimeReader.DecompressTag, buffer, offset, count);
			}
			if ((compressed && state.quoted==false && state.isActive==false && ifFlag==true)) {
				buffer=decodeHeader(buffer, offset, count);
				offset=0;
				count=buffer.Length;
				if (state.isActive==false) {
					return;
				}
			}
			if (state.nodeRef==null) {
				// A signature is detected when isSigned forces it or, with the unsafe flag, when
				// the headers contain multipart/signed or signed-data.
				if (isSigned || (state.hasLocal && (ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, '\u001D', 6), "multipart/signed", 772, 876)!=-1 || ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, 'Ɨ', 396), "signed-data", 264, 352)!=-1))) {
					state.header=this.headers;
					isSigned=true;
					state.nodeRef=new Pkcs7VerifyStream(errorSink, this, state.dataSet, this.headers);
					state.nodeRef.SetCanonicalized(state.keyFilter);
					this.headers="";
				}
				else if (requireSignature) {
					String exStr="A signature was expected and not provided.";
					throw new ConnectionException(773, exStr);
				}
			}
			if (state.nodeRef!=null) {
				state.nodeRef.ProcessBlock(buffer, offset, count);
			}
			else {
				WriteCompressedLayer(buffer, offset, count);
			}
		}
		
		/// <summary>
		/// Receives verified content; while isExpanded is false, the signed layer's inner header is
		/// parsed off first.
		/// </summary>
		public void WriteCompressedLayer(byte[] buffer, int offset, int count) {
			if (state.nodeRef!=null) {
				LogData(SmimeReader.VerifyTag, buffer, offset, count);
			}
			if ((isSigned && state.isExpanded==false && ifFlag==true)) {
				buffer=decodeHeader(buffer, offset, count);
				offset=0;
				count=buffer.Length;
				if (state.isExpanded==false) {
					return;
				}
			}
			// Inner compression is checked only once a verifier exists; quoted=true makes it
			// finish after the verifier.
			if ((decompressor==null && state.nodeRef!=null)) {
				if (ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, '͋', 848), "application/pkcs7-mime", 898, 1002) != -1 && ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, 'Ą', 287), "compressed-data", 838, 814) != -1) {
					savedHeaders=this.headers;
					compressed=true;
					state.quoted=true;
					decompressor=new CmsCompressionStream(this, this.headers, state.quoted);
					this.headers="";
					InitializeHasher();
				}
			}
			if ((state.quoted && decompressor!=null)) {
				decompressor.H(buffer, offset, count);
			}
			else {
				WritePlainContent(buffer, offset, count);
			}
		}
		
		/// <summary>
		/// Innermost step: it hashes, base64-decodes and writes the content to the output stream.
		/// </summary>
		public void WritePlainContent(byte[] buffer, int offset, int count) {
			if ((state.quoted && decompressor!=null)) {
				LogData(SmimeReader.DecompressTag, buffer, offset, count);
			}
			// The header inside an inner compressed layer is parsed here; decodeHeader's final
			// branch sets isActive for this case.
			if ((state.quoted && state.isActive==false && ifFlag==true)) {
				buffer=decodeHeader(buffer, offset, count);
				offset=0;
				count=buffer.Length;
				if (state.isActive==false) {
					return;
				}
			}
			// Hashing happens only for unsigned content with an algorithm set. The header text and
			// a blank line are hashed once (guarded by isOpen) before the body.
			if ((!(isSigned) && state.position!=0)) {
				if (state.isOpen==false) {
					UpdateHash(EncodingHelper.EncodePlatformText(PathAndCryptoSupport.Concat2<String, String>(this.headers, "\r\n\r\n", 571, 540)));
					state.isOpen=true;
				}
				buffer=EncodingHelper.SliceBytes(buffer, offset, count);
				offset=0;
				count=buffer.Length;
				UpdateHashRange(buffer, offset, count);
			}
			// The transfer-encoding check runs once, on the first plain block, against the header
			// text present at that moment.
			if (state.flagged==true) {
				if ((ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, 'ɼ', 615), "content-transfer-encoding", 27, 115)!=-1 && ConnectionHandlerBase2.IndexOf2<String, String>(TransferEventsBase.SubstringAt<String>(this.headers, 'ɐ', 587), "base64", 233, 129)!=-1)) {
					state.buffer=new Base64Decoder();
				}
				state.flagged=false;
			}
			if (state.buffer!=null) {
				buffer=state.buffer.Decode(buffer, offset, count);
				offset=0;
				count=buffer.Length;
			}
			if (state.isUnique==true) {
				state.isUnique=false;
				state.valueType=new MimeDecodingStream(state.targetName, this.headers, state.isGlobal, contentType, state.valueType, errorSink);
			}
			try {
				state.valueType.WriteBlock(buffer, offset, count);
			}
			catch (IOException ioEx) {
				throw new ConnectionException(304, "Error writing data ("+ConnectionException.GetTrimmedMessage(ioEx, true)+").");
			}
		}
		
		public void FlushOutput() {
			if (state.valueType!=null) {
				try {
					state.valueType.Flush();
				}
				catch (IOException ioEx) {
					throw new ConnectionException(304, TransferPump.FormatMessage<String, String, String>("Error writing data (", ConnectionException.GetTrimmedMessage(ioEx, true), ").", 'Ͽ', 'ϴ'));
				}
			}
		}
		
		public void SetPendingText(String passHeaders) {
			this.headers=passHeaders;
		}
		
		/// <summary>
		/// Algorithm codes outside 1 to 6 create no new hasher. Code 2 (md5) is skipped in
		/// FIPS-compliant mode. Any failure is rethrown with code 220.
		/// </summary>
		private void InitializeHasher() {
			try {
				if (state.position==2 && !SessionBase.useFipsCompliant) {
					state.metaInfo=new Hasher("md5");
				}
				if (state.position==1) {
					state.metaInfo=new Hasher("sha1");
				}
				if (state.position==4) {
					state.metaInfo=new Hasher("sha-256");
				}
				if (state.position==5) {
					state.metaInfo=new Hasher("sha-384");
				}
				if (state.position==6) {
					state.metaInfo=new Hasher("sha-512");
				}
				if (state.position==3) {
					state.metaInfo=new Hasher("sha-224");
				}
				if (state.metaInfo!=null) {
					state.metaInfo.Initialize();
				}
			}
			catch (Exception exA) {
				throw new ConnectionException(220, "Unknown crypto error: "+ConnectionException.GetExceptionText(exA));
			}
		}
		
		private void UpdateHash(byte[] data) {
			if (state.metaInfo!=null) {
				state.metaInfo.Update(data);
			}
		}
		
		private void UpdateHashRange(byte[] data, int offset, int count) {
			if (state.metaInfo!=null) {
				state.metaInfo.UpdateRange(data, offset, count);
			}
		}
		
		private void FinishHash() {
			if (state.metaInfo!=null) {
				digest=state.metaInfo.Finish();
			}
		}
		
		/// <summary>
		/// If any byte has its high bit set, the header is kept as ASCII text only when an ASCII
		/// round trip reproduces the same bytes; otherwise, including all 7-bit input, platform
		/// decoding is used.
		/// </summary>
		private String DecodeHeaderText(byte[] data) {
			bool mime_token=true;
			{
				int idx=0;
				for (; idx<data.Length; idx++) {
					if ((data[idx] & 128)!=0) {
						mime_token=false;
						break;
					}
				}
			}
			if (mime_token==false) {
				String mimeheader=EncodingHelper.DecodeAsciiText(data);
				byte[] mimeheadervalue=EncodingHelper.EncodeAsciiText(mimeheader);
				if (EncodingHelper.BytesEqual(data, mimeheadervalue)==true) {
					return mimeheader;
				}
			}
			return EncodingHelper.DecodePlatformText(data);
		}
		
		/// <summary>
		/// The header text collected so far is re-encoded as ISO-8859-1 and placed in front of the
		/// new bytes, so a separator split across blocks is still found.
		/// </summary>
		private byte[] decodeHeader(byte[] buffer, int index, int len) {
			ByteBuffer5 unprocessed=new ByteBuffer5();
			unprocessed.SetBytes(EncodingHelper.EncodeWithCharset(this.headers, "ISO-8859-1"));
			unprocessed.AppendRange(buffer, index, len);
			int offset=unprocessed.FindInContent(SessionBase.crLfBytesFull);
			byte[] result=new byte[0];
			// A separator at index 0 does not count as the end of the header. When one is found,
			// the four separator bytes are skipped and the matching layer's parsed flag is set.
			if (offset>0) {
				this.headers=DecodeHeaderText(unprocessed.GetRange(0, offset));
				result=unprocessed.GetFrom(offset+4);
				if ((state.isEmpty && base.isDisposed==false)) {
					base.isDisposed=true;
				}
				else if ((compressed && state.quoted==false && state.isActive==false)) {
					state.isActive=true;
				}
				else if ((isSigned && state.isExpanded==false)) {
					state.isExpanded=true;
				}
				else {
					state.isActive=true;
				}
			}
			else {
				// With no separator yet, the whole block is added to the header text, and an empty
				// array is returned.
				this.headers=this.headers+EncodingHelper.DecodePlatformRange(buffer, index, len);
			}
			return result;
		}
		
		private void LogText(String tag, String text) {
			if (state.item!=null && state.item.IsEnabled()) {
				byte[] buffer=EncodingHelper.EncodeDefault(text);
				state.item.WriteDataFile(tag, buffer, 0, buffer.Length);
			}
		}
		
		private void LogData(String tag, byte[] data, int offset, int count) {
			if (state.item!=null && state.item.IsEnabled()) {
				state.item.WriteDataFile(tag, data, offset, count);
			}
		}
		
		/// <summary>
		/// Scans from offset up to index min(count, 5000). It accepts only space, CR, LF, tab and
		/// codes 43 ('+') to 122 ('z'), so '!' (33) or '{' (123) returns false.
		/// </summary>
		public static bool IsTextContent(byte[] buffer, int offset, int count) {
			int len;
			if (count>=5000) {
				len=5000;
			}
			else {
				len=count;
			}
			int idx;
			{
				for (idx=offset; idx<len; idx++) {
					if ((buffer[idx]<'+' && buffer[idx]!='\u0020' && buffer[idx]!='\r' && buffer[idx]!='\n' && buffer[idx]!='\u0009') || buffer[idx]>'\u007A') {
						return false;
					}
				}
			}
			return true;
		}
	}
	
	/// <summary>
	/// Streaming base64 decoder: a partial four-character group is kept in quad between calls, so
	/// input split across blocks still decodes.
	/// </summary>
	internal sealed class Base64Decoder {
		private static sbyte[] decodeTable;
		private static int tableLength;
		private sbyte[] quad=new sbyte[4];
		private int quadCount=0;
		
		/// <summary>
		/// Alphabet values go from 0 to 63, letters and digits through 'z' outside the alphabet map
		/// to -1, and '=' maps to the padding marker 99.
		/// </summary>
		static Base64Decoder() {
			decodeTable=new sbyte[128];
			tableLength=decodeTable.Length;
			for (int pad=0; pad<='z'; pad++) {
				decodeTable[pad]=-1;
			}
			for (int pad=0; pad<26; pad++) {
				decodeTable['A'+pad]=(sbyte)pad;
				decodeTable['a'+pad]=(sbyte)(26+pad);
			}
			for (int pad=0; pad<10; pad++) {
				decodeTable['0'+pad]=(sbyte)(52+pad);
			}
			decodeTable['+']=62;
			decodeTable['/']=63;
			decodeTable['=']=99;
		}
		
		public Base64Decoder() {
		}
		
		/// <summary>
		/// Reads from index b up to index c; characters with no table value, such as CR and LF, are
		/// skipped.
		/// </summary>
		public byte[] Decode(byte[] a, int b, int c) {
			int max_index=c;
			ByteBuffer5 result=new ByteBuffer5();
			int i=b;
			while (i<max_index) {
				while (quadCount<4) {
					if (i>=max_index) {
						return result.ToArray();
					}
					if (a[i]<tableLength && decodeTable[a[i]]>=0) {
						quad[quadCount++]=decodeTable[a[i]];
					}
					i++;
				}
				// Padding sets the byte count: "QQ==" gives 16,16,99,99, so one byte, (16<<2 |
				// 16>>4) = 65. "QUI=" gives 16,20,8,99, so two bytes, 65 and (20<<4 | 8>>2) & 255
				// = 66.
				int nibble_count=(quad[3]==99) ? ((quad[2]==99) ? 1 : 2) : 3;
				switch (nibble_count)
				{
				case 1:
					result.AppendByte((byte)((quad[0]<<2 | quad[1]>>4) & 255));
					break;
				case 2:
					result.AppendByte((byte)((quad[0]<<2 | quad[1]>>4) & 255));
					result.AppendByte((byte)((quad[1]<<4 | quad[2]>>2) & 255));
					break;
				case 3:
					result.AppendByte((byte)((quad[0]<<2 | quad[1]>>4) & 255));
					result.AppendByte((byte)((quad[1]<<4 | quad[2]>>2) & 255));
					result.AppendByte((byte)((quad[2]<<6 | quad[3]) & 255));
					break;
				}
				quadCount=0;
			}
			return result.ToArray();
		}
	}
}
