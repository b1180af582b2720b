/*
 * Performs S/MIME operations on the message held by an SmimeMessage owner through CryptoAPI-style
 * wrappers: encrypting, signing as detached multipart/signed or opaque signed-data, signing then
 * encrypting, decrypting, and verifying. The owner's encryptionKey field carries the message body
 * through every step. ReadBodyStream fills it from the encryptor stream, each operation replaces
 * it with its result and rewrites the owner's headers or contentTypeHeader, and FinishBody writes
 * it to the output stream. Incoming bytes are judged as text or binary from their first 5000
 * bytes, and decoded results are split into headers and body at the first blank line.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using nsoftware.Sys.Internal.Public;
using MelmeTro;
using MelmeTro.SftpconnectorOps;

namespace SFTPConnector10U
{
	internal sealed class MailMessageProcessor
	{
		public MailMessageProcessor(SmimeMessage owner)
		{
			this.holder = new ArrayFormatter.MessageHolder();
			this.holder.Y = owner;
		}

		protected internal void ReadBodyStream()
		{
			// Reads only when an encryptor stream is set; otherwise encryptionKey keeps whatever
			// body it already holds.
			if (this.holder.Y.encryptor != null)
			{
				int num = 0;
				byte[] array = new byte[65536];
				ByteBuffer buffer = new ByteBuffer();
				// Reads in 64 KiB chunks until Read returns zero or less. If each read fills the
				// buffer, a 150,000-byte source takes reads of 65536, 65536 and 18928 bytes, then
				// a final empty read.
				while ((num = this.holder.Y.encryptor.Read(array)) > 0)
				{
					buffer.AppendRange(array, 0, num);
				}
				this.holder.Y.encryptionKey = PemCodec.CopyBytes(buffer.ToArray());
			}
		}

		protected internal void FinishBody()
		{
			if (this.holder.Y.outputStream != null)
			{
				// Writes whatever the last operation left in encryptionKey as the result.
				this.holder.Y.outputStream.Write(this.holder.Y.encryptionKey);
			}
			if (this.holder.Y.encryptor != null)
			{
				// Resets the body to empty bytes only when it was read from an encryptor stream.
				this.holder.Y.encryptionKey = SftpConnectionBase.EmptyBytes;
			}
		}

		public void EncryptMessage()
		{
			// Only the first recipient is checked here; recipients with empty raw data are skipped
			// later in EncryptContent.
			this.CheckEncryptionCertificates();
			// With no owner headers the plaintext would carry no content type, so a Latin-1
			// text/plain pair with 8bit transfer encoding is supplied first.
			if (this.holder.Y.headers.GetCount() == 0)
			{
				CipherDecryptor.AppendItem<ArrayList, object>(this.holder.Y.headers, new NameValuePair("Content-Type", "text/plain; charset=\"iso-8859-1\""), 'ɺ', 'Ʉ');
				CipherDecryptor.AppendItem<ArrayList, object>(this.holder.Y.headers, new NameValuePair("Content-Transfer-Encoding", "8bit"), '̊', '̴');
			}
			// The plaintext to encrypt is the header text from GetHostName, then a CRLF, then the
			// body bytes.
			byte[] array = new ByteBuffer().Append(PemCodec.EncodeAsciiOrLatin1(this.holder.Y.GetHostName())).Append(SftpConnectionBase.CrLfBytes).Append(this.holder.Y.encryptionKey).ToArray();
			byte[] array2 = this.EncryptContent(array);
			// The hash is taken over the plaintext before encryption, not over the enveloped
			// output.
			this.holder.Y.ComputeHash(array);
			this.holder.Y.contentTypeHeader = this.holder.Y.GetHostName();
			// The original headers are dropped, so the outer entity carries only the
			// enveloped-data headers added below. The transfer-encoding header is added only when
			// applyBase64Encoding is set.
			CompressedOutputStream.ClearList<ArrayList>(this.holder.Y.headers, 378, 331);
			CipherDecryptor.AppendItem<ArrayList, object>(this.holder.Y.headers, new NameValuePair("Mime-Version", "1.0"), '˪', '˔');
			CipherDecryptor.AppendItem<ArrayList, object>(this.holder.Y.headers, new NameValuePair("Content-Type", "application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\""), 'ʆ', 'ʸ');
			if (this.holder.Y.applyBase64Encoding)
			{
				CipherDecryptor.AppendItem<ArrayList, object>(this.holder.Y.headers, new NameValuePair("Content-Transfer-Encoding", "base64"), 'Ǟ', 'Ǡ');
			}
			CipherDecryptor.AppendItem<ArrayList, object>(this.holder.Y.headers, new NameValuePair("Content-Disposition", "attachment; filename=\"smime.p7m\""), 'Ρ', 'Ο');
			// The output body matches those headers: it is passed through PemCodec.Deflate when
			// applyBase64Encoding is set, and is the raw envelope bytes otherwise.
			if (this.holder.Y.applyBase64Encoding)
			{
				this.holder.Y.encryptionKey = PemCodec.Deflate(array2, 0, array2.Length);
				return;
			}
			this.holder.Y.encryptionKey = array2;
		}

		public void SignContent()
		{
			// Signing needs the encryption digital id's native handle, which is handed to
			// SignMessageCore.
			this.CheckDigitalId();
			MimeEncoder2 mime = (MimeEncoder2)(object)this.holder.Y.signerBuilder;
			mime.RunAction(5);
			mime.SetHeaderValue("");
			// The parts list is reset to exactly two parts: index 0 for the content and index 1
			// for the signature.
			CompressedOutputStream.ClearList<ArrayList>(mime.GetPartsList(), 743, 726);
			CipherDecryptor.AppendItem<ArrayList, object>(mime.GetPartsList(), new MimePart(), 'ă', 'Ľ');
			CipherDecryptor.AppendItem<ArrayList, object>(mime.GetPartsList(), new MimePart(), 'ȃ', 'Ƚ');
			// With no owner headers, part 0 is described as Latin-1 text/plain; otherwise part 0
			// takes its headers from the text returned by GetHostName.
			if (this.holder.Y.headers.GetCount() == 0)
			{
				mime.GetPart(0).SetEncodingId(0);
				mime.GetPart(0).SetContentType("text/plain");
				mime.GetPart(0).ParseTypeParameters("charset=\"iso-8859-1\"");
			}
			else
			{
				mime.GetPart(0).SetEncodingId(3);
				mime.GetPart(0).LoadHeadersFrom(this.holder.Y.GetHostName());
			}
			this.holder.Y.contentTypeHeader = mime.GetPart(0).GetHeaderText();
			byte[] obj;
			// useLineWrap selects detached multipart/signed output; when it is false the signature
			// is opaque signed-data wrapping the content.
			if (this.holder.Y.useLineWrap)
			{
				mime.SetBoundary("boundary");
				string text = "";
				// The micalg parameter follows the signature algorithm OID string. An OID outside
				// these six leaves the parameter off the Content-Type.
				if (CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "1.3.14.3.2.26", 'ΐ', 932))
				{
					text = "; micalg=sha1";
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "1.2.840.113549.2.5", ',', 24))
				{
					text = "; micalg=md5";
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.1", 'ǂ', 502))
				{
					text = "; micalg=sha-256";
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.2", 'Ɛ', 420))
				{
					text = "; micalg=sha-384";
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.3", '˷', 707))
				{
					text = "; micalg=sha-512";
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.4", '˜', 744))
				{
					text = "; micalg=sha-224";
				}
				mime.SetContentType(StringJoiner.JoinStrings<string, string>("multipart/signed; protocol=\"application/pkcs7-signature\"", text, 249, '\u008B'));
				mime.GetPart(0).SetContent(this.holder.Y.encryptionKey);
				// The signature part starts empty; the signature bytes are spliced into it after
				// signing.
				mime.GetPart(1).SetContent(SftpConnectionBase.EmptyBytes);
				if (this.holder.Y.noBase64Encoding)
				{
					mime.GetPart(1).SetEncodingId(4);
				}
				else
				{
					mime.GetPart(1).SetEncodingId(2);
				}
				mime.GetPart(1).SetContentType("application/pkcs7-signature");
				mime.GetPart(1).ParseTypeParameters("name=\"smime.p7s\"");
				mime.GetPart(1).SetDisposition("attachment; filename=\"smime.p7s\"");
				// The detached signature must cover part 0 exactly as it appears in the built MIME
				// text, so the signed bytes are cut out of GetContentBytes.
				mime.RunAction(4);
				ByteBuffer buffer = new ByteBuffer();
				buffer.SetBytes(mime.GetContentBytes());
				byte[] array = PemCodec.EncodeAsciiOrLatin1(mime.GetRecordFile());
				// The start is just past the first boundary text and its CRLF. With the boundary
				// found at index 100 and 8 bytes long, the content begins at 110.
				int num = buffer.IndexOf(array) + HttpFileReceiver.GetStringLength<string>(mime.GetRecordFile(), 889, '̬') + 2;
				// The end is the next boundary occurrence minus 4. This drops the "--" before the
				// boundary and the CRLF ahead of that, which belong to the delimiter and not to
				// the content.
				int num2 = buffer.IndexOfFrom(array, num) - 2 - 2;
				obj = buffer.GetRange(num, num2);
			}
			else
			{
				// Opaque signing covers part 0's header text, a CRLF and the body.
				obj = new ByteBuffer().Append(PemCodec.EncodeAsciiOrLatin1(mime.GetPart(0).GetHeaderText())).Append(SftpConnectionBase.CrLfBytes).Append(this.holder.Y.encryptionKey).ToArray();
			}
			this.holder.Y.ComputeHash(obj);
			object obj2 = null;
			// resultBytes is passed to SignMessageCore only for the six listed pairings of
			// hashAlgorithmId and signature OID; for any other combination null is passed.
			if ((this.holder.Y.hashAlgorithmId == 1 && CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "1.3.14.3.2.26", 'Ɠ', 423)) || (this.holder.Y.hashAlgorithmId == 2 && CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "1.2.840.113549.2.5", 'Ǻ', 462)) || (this.holder.Y.hashAlgorithmId == 4 && CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.1", 'ŷ', 323)) || (this.holder.Y.hashAlgorithmId == 5 && CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.2", 'Ŏ', 378)) || (this.holder.Y.hashAlgorithmId == 6 && CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.3", 'Ά', 946)) || (this.holder.Y.hashAlgorithmId == 3 && CodeLengthEncoder.AreStringsEqual<string, string>(this.holder.Y.signatureAlgorithm, "2.16.840.1.101.3.4.2.4", 'ų', 327)))
			{
				obj2 = this.holder.Y.resultBytes;
			}
			byte[] obj3 = (byte[])SystemCrypto.SignMessageCore(obj, (byte[])obj2, this.holder.Y.encryptionId.GetNativeHandle(), this.holder.Y.includeCertificates, PemCodec.EncodeAsciiOrLatin1(this.holder.Y.signatureAlgorithm), this.holder.Y.useLineWrap);
			if (this.holder.Y.useLineWrap)
			{
				ByteBuffer obj4 = new ByteBuffer();
				obj4.SetBytes(mime.GetContentBytes());
				// Removes the closing delimiter, which is "\r\n--", the boundary and "--\r\n", or
				// boundary length plus 8 bytes (16 for an 8-byte boundary). The signature then
				// lands in part 1's empty body, and a fresh closing delimiter follows it.
				obj4.RemoveFrom(mime.GetContentBytes().Length - HttpFileReceiver.GetStringLength<string>(mime.GetRecordFile(), 173, 'ø') - 8);
				obj4.Append(this.holder.Y.noBase64Encoding ? obj3 : PemCodec.Deflate(obj3, 0, obj3.Length));
				obj4.Append(PemCodec.EncodeAsciiOrLatin1(StringJoiner2.K<string, string, string>("\r\n--", mime.GetRecordFile(), "--\r\n", 411, 399)));
				this.holder.Y.encryptionKey = obj4.ToArray();
				// The multipart headers reach the owner through AddHeader, not through the
				// header-list reset used by the opaque branch.
				this.holder.Y.AddHeader(mime.GetContentValue());
				return;
			}
			// The opaque branch replaces all owner headers with signed-data headers, in the same
			// pattern as EncryptMessage.
			CompressedOutputStream.ClearList<ArrayList>(this.holder.Y.headers, 505, 456);
			CipherDecryptor.AppendItem<ArrayList, object>(this.holder.Y.headers, new NameValuePair("Mime-Version", "1.0"), '\u009D', '£');
			this.holder.Y.headers.Add(new NameValuePair("Content-Type", "application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\""));
			if (this.holder.Y.applyBase64Encoding)
			{
				this.holder.Y.headers.Add(new NameValuePair("Content-Transfer-Encoding", "base64"));
			}
			this.holder.Y.headers.Add(new NameValuePair("Content-Disposition", "attachment; filename=\"smime.p7m\""));
			if (this.holder.Y.applyBase64Encoding)
			{
				this.holder.Y.encryptionKey = PemCodec.Deflate(obj3, 0, obj3.Length);
				return;
			}
			this.holder.Y.encryptionKey = obj3;
		}

		public void BuildSignedMime()
		{
			// Forces opaque signing for the inner layer, then restores the caller's useLineWrap
			// value.
			bool z = this.holder.Y.useLineWrap;
			this.holder.Y.useLineWrap = false;
			this.SignContent();
			this.holder.Y.useLineWrap = z;
			// Each header line of the signed-data entity ends in CRLF. The transfer-encoding line
			// is included only when applyBase64Encoding is set.
			this.holder.Y.contentTypeHeader = "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
			if (this.holder.Y.applyBase64Encoding)
			{
				SmimeMessage y = this.holder.Y;
				y.contentTypeHeader = StringJoiner.JoinStrings<string, string>(y.contentTypeHeader, "Content-Transfer-Encoding: base64\r\n", 426, 'ǘ');
			}
			SmimeMessage y2 = this.holder.Y;
			y2.contentTypeHeader = StringJoiner.JoinStrings<string, string>(y2.contentTypeHeader, "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n", 808, '͚');
			// Encryption runs last, so the result is signed data inside enveloped data.
			this.EncryptMessage();
		}

		public void DecryptMessage()
		{
			this.CheckDigitalId();
			// The body is decoded only if its first 5000 bytes look like text (see Base64Decode),
			// then decrypted using the store from encryptionId.
			this.DecryptContent(MailMessageProcessor.Base64Decode(this.holder.Y.encryptionKey));
			this.holder.Y.ComputeHash(this.holder.Y.encryptionKey);
			// The decrypted bytes begin with the inner entity's headers; SplitHeaders moves them
			// to the owner and leaves only the body.
			this.SplitHeaders();
		}

		public void VerifySignature()
		{
			int num2 = 0;
			uint num = 0U;
			MimeEncoder2 mime = (MimeEncoder2)(object)this.holder.Y.signerBuilder;
			SMIMECryptProv smimecryptProv = new SMIMECryptProv(this.holder.Y.O, 4026531840U);
			IntPtr hStore = IntPtr.Zero;
			try
			{
				CRYPT_VERIFY_MESSAGE_PARA para = default(CRYPT_VERIFY_MESSAGE_PARA);
				para.cbSize = SftpFileSession.GetStructSize<object>(para, 'ϰ', 1000);
				para.dwMsgAndCertEncodingType = 65537U;
				para.hCryptProv = smimecryptProv.Deref();
				// With a usable signer certificate, the callback and that certificate's handle are
				// given to the verifier. Otherwise a new Certificate takes its place and no
				// callback is set, so the signer is looked up from the message itself.
				if (this.HasSignerCertificate())
				{
					para.pfnGetSignerCertificate = this.signerCertificateCallback;
					para.pvGetArg = this.holder.Y.signatureDigitalId.GetNativeHandle();
				}
				else
				{
					this.holder.Y.signatureDigitalId = new Certificate();
					para.pfnGetSignerCertificate = null;
					para.pvGetArg = IntPtr.Zero;
				}
				hStore = this.holder.Y.signatureDigitalId.GetNativeHandle();
				mime.RunAction(5);
				mime.SetContentBytes(this.holder.Y.encryptionKey);
				mime.SetDescription(this.holder.Y.GetHostName());
				mime.RunAction(2);
				// One part or none means an opaque signed-data body. Two or more parts mean
				// detached multipart/signed, with the content in part 0 and the signature in part
				// 1.
				if (mime.GetPartCount() <= 1)
				{
					this.holder.Y.encryptionKey = MailMessageProcessor.EnsureBase64(this.holder.Y.encryptionKey);
					// The first call reports the decoded content size in num2, and the second
					// fills a buffer of that size. Either failure raises the Windows last error.
					if (!SystemCrypto.CryptVerifyMessageSignature(ref para, num, this.holder.Y.encryptionKey, ref num2, hStore))
					{
						throw new SftpException2(RtlLib.GetLastError(), RtlLib.FormatLastError());
					}
					byte[] array = new byte[num2];
					if (!SystemCrypto.CryptVerifyMessageSignature(ref para, num, this.holder.Y.encryptionKey, array, num2, hStore))
					{
						throw new SftpException2(RtlLib.GetLastError(), RtlLib.FormatLastError());
					}
					// Copies exactly num2 bytes, as reported by the second call.
					this.holder.Y.encryptionKey = new byte[num2];
					MdnMessage.S<Array, Array>(array, 0, this.holder.Y.encryptionKey, 0, num2, 916, 908);
					this.holder.Y.ComputeHash(this.holder.Y.encryptionKey);
					this.SplitHeaders();
				}
				else
				{
					// The detached signature is checked against part 0 rebuilt as its header text,
					// a CRLF and its content.
					byte[] obj = new ByteBuffer().SetBytes(PemCodec.EncodeAsciiOrLatin1(mime.GetPart(0).GetHeaderText())).Append(SftpConnectionBase.CrLfBytes).Append(mime.GetPartContent(0)).ToArray();
					num2 = obj.Length;
					byte[] obj2 = (byte[])mime.GetPart(1).GetContent();
					if (!SystemCrypto.CryptVerifyDetachedMessageSignature(ref para, num, obj2, obj, num2, hStore))
					{
						throw new SftpException2(RtlLib.GetLastError(), RtlLib.FormatLastError());
					}
					// On success the verified content, headers included, becomes the body until
					// SplitHeaders separates them.
					this.holder.Y.encryptionKey = new byte[num2];
					MdnMessage.S<Array, Array>(obj, 0, this.holder.Y.encryptionKey, 0, num2, 540, 516);
					this.holder.Y.ComputeHash(this.holder.Y.encryptionKey);
					this.SplitHeaders();
				}
				this.holder.Y.signatureDigitalId.SetNativeHandle(hStore);
			}
			finally
			{
				smimecryptProv.Release();
				// Frees the signer certificate context unless the signature digital id holds it.
				if (CachedSession.AreHandlesDifferent(hStore, IntPtr.Zero, 531, 'ɗ') && hStore != this.holder.Y.signatureDigitalId.GetNativeHandle())
				{
					WinSSL.CertFreeCertificateContext(hStore);
				}
			}
		}

		public void DecryptAndVerify()
		{
			// Decryption must come first so that VerifySignature works on the inner signed entity
			// that DecryptMessage leaves in encryptionKey.
			this.DecryptMessage();
			this.VerifySignature();
		}

		/// <summary>
		/// Both overloads throw regardless of their arguments.
		/// </summary>
		public void ThrowNotSupported(string X, string T)
		{
			throw new SystemException("This functionality is not supported with the CAPI configuration option.");
		}

		public void ThrowNotSupportedMessage(string X, string T)
		{
			throw new SystemException("This functionality is not supported with the CAPI configuration option.");
		}

		private byte[] EncryptContent(byte[] T)
		{
			SMIMECryptProv smimecryptProv = new SMIMECryptProv(this.holder.Y.O);
			// There is one handle slot per recipient. Recipients without raw data keep IntPtr.Zero
			// in their slot instead of being removed, so the array length equals the recipient
			// count.
			IntPtr[] iPtrs = new IntPtr[this.holder.Y.recipientCertificates.GetCount()];
			int num = 0;
			for (int i = 0; i < this.holder.Y.recipientCertificates.GetCount(); i++)
			{
				if (((Certificate)this.holder.Y.recipientCertificates.GetItemAt(i)).GetRawData() != null && ((Certificate)this.holder.Y.recipientCertificates.GetItemAt(i)).GetRawData().Length > 0)
				{
					byte[] obj = ((Certificate)this.holder.Y.recipientCertificates.GetItemAt(i)).GetRawData();
					ByteBuffer obj2 = new ByteBuffer().SetBytes(obj);
					byte[] obj3 = PemCodec.EncodeAsciiOrLatin1("-----BEGIN CERTIFICATE-----");
					// PEM input is reduced to the text between the BEGIN and END markers; without
					// both markers the raw data is used whole.
					int start = obj2.IndexOf(obj3);
					if (start != -1)
					{
						byte[] obj4 = PemCodec.EncodeAsciiOrLatin1("-----END CERTIFICATE-----");
						int num2 = obj2.IndexOf(obj4);
						if (num2 != -1)
						{
							obj = obj2.GetRange(start + obj3.Length, num2);
						}
					}
					// Bytes with no value above 127 are treated as textual certificate data and
					// passed through Base64Encode before the context is created; binary data is
					// used as is.
					if (!MailMessageProcessor.ContainsNonAscii(obj))
					{
						obj = MailMessageProcessor.Base64Encode(obj);
					}
					iPtrs[i] = WinSSL.CertCreateCertificateContext(65537U, obj, obj.Length);
					// A failure to build a context aborts the whole encryption with error 10280,
					// which carries the Windows last error.
					if (HandleValidator.O(iPtrs[i], IntPtr.Zero, 738, 735))
					{
						int error = RtlLib.GetLastError();
						throw new SftpException2(10280, StringJoiner2.K<string, string, string>(" Error ", ObjectList.b<string>(ref error, "x", 217, 183), ".", 112, 100));
					}
					num++;
				}
				else
				{
					iPtrs[i] = IntPtr.Zero;
				}
			}
			// The algorithm OID and key size come from the owner, and every handle slot, empty
			// ones included, goes to EncryptData.
			return (byte[])SystemCrypto.EncryptData(PemCodec.EncodeAsciiOrLatin1(this.holder.Y.encryptionAlgorithmOid), T, iPtrs, this.holder.Y.keySize, smimecryptProv);
		}

		private void DecryptContent(byte[] T)
		{
			// The store is built from the encryption id's store type, bytes and password, and is
			// disconnected in the finally block even if decryption throws.
			CertStore store = new CertStore();
			store.SendPacket(this.holder.Y.encryptionId.GetStoreType(), this.holder.Y.encryptionId.GetStoreBytes(), this.holder.Y.encryptionId.GetStorePassword());
			IntPtr handle = store.H();
			if (HandleValidator.O(handle, IntPtr.Zero, 597, 616))
			{
				throw new SftpException2(271, "Error opening certificate store.");
			}
			if (HandleValidator.O(handle, IntPtr.Zero, 912, 941))
			{
				throw new SftpException2(271, "Error opening certificate store.");
			}
			try
			{
				this.holder.Y.encryptionKey = SystemCrypto.DecryptData(T, handle);
			}
			finally
			{
				store.Disconnect();
			}
		}

		/// <summary>
		/// Returns true at the first byte above 127; an empty array gives false.
		/// </summary>
		internal static bool ContainsNonAscii(byte[] A)
		{
			int num = 0;
			while (num < A.Length)
			{
				if (A[num] > 127)
				{
					return true;
				}
				num++;
			}
			return false;
		}

		internal static byte[] EnsureBase64(byte[] A)
		{
			// Only the first 5000 bytes are sampled, so an 8000-byte input is judged on bytes 0 to
			// 4999 only.
			int num = 5000;
			if (A.Length < 5000)
			{
				num = A.Length;
			}
			int num2 = 0;
			while (num2 < num)
			{
				// A byte below 43 other than space, tab, CR or LF, or a byte above 122, marks the
				// data as binary, and it is returned unchanged. A sample of text only, or an empty
				// array, goes through Base64Encode.
				if ((A[num2] < 43 && A[num2] != 32 && A[num2] != 13 && A[num2] != 10 && A[num2] != 9) || A[num2] > 122)
				{
					return A;
				}
				num2++;
			}
			return MailMessageProcessor.Base64Encode(A);
		}

		internal static byte[] Base64Encode(byte[] A)
		{
			Base64Codec codec = new Base64Codec(null, new object());
			codec.G(A);
			codec.u(1);
			codec.H(1);
			object obj = codec.GetRecordFile();
			return (byte[])obj;
		}

		private void CheckDigitalId()
		{
			// Raises error 222 based on HandleValidator's check of the encryption id's native
			// handle against IntPtr.Zero.
			if (HandleValidator.O(this.holder.Y.encryptionId.GetNativeHandle(), IntPtr.Zero, 689, 652))
			{
				throw new SftpException2(222, "The digital id could not be found.");
			}
		}

		private void CheckEncryptionCertificates()
		{
			// Only item 0 is tested, and only for null raw data, so an empty array passes.
			if (((Certificate)this.holder.Y.recipientCertificates.GetItemAt(0)).GetRawData() == null)
			{
				throw new SftpException2(199, "The encryption certificate(s) could not be found.");
			}
		}

		private bool HasSignerCertificate()
		{
			// False when no signature id exists, or when its native handle fails the same
			// HandleValidator check used in CheckDigitalId.
			return this.holder.Y.signatureDigitalId != null && !HandleValidator.O(this.holder.Y.signatureDigitalId.GetNativeHandle(), IntPtr.Zero, 376, 325);
		}

		private void SplitHeaders()
		{
			ByteBuffer obj = new ByteBuffer();
			obj.SetBytes(this.holder.Y.encryptionKey);
			// Headers end at the first CRLF CRLF. If it is found at index 20, num becomes 24,
			// bytes 0 to 21 (keeping one CRLF) go to AddHeader, and the body starts at 24. If it
			// is not found, num is 0, so nothing is added and the whole buffer stays as the body.
			int num = obj.IndexOf(SftpConnectionBase.DoubleCrLfBytes);
			num = ((num == -1) ? 0 : (num + 4));
			if (num >= 2)
			{
				this.holder.Y.AddHeader(PemCodec.BytesToAsciiText(obj.GetRange(0, num - 2)));
			}
			this.holder.Y.encryptionKey = obj.GetRangeFrom(num);
		}

		internal static byte[] Base64Decode(byte[] A)
		{
			// Uses the same 5000-byte sample and byte test as EnsureBase64. Binary-looking input
			// comes back as a copy, and text input is decoded with PemCodec.DecodeBase64Text.
			int num = 5000;
			if (A.Length < 5000)
			{
				num = A.Length;
			}
			int num2 = 0;
			while (num2 < num)
			{
				if ((A[num2] < 43 && A[num2] != 32 && A[num2] != 13 && A[num2] != 10 && A[num2] != 9) || A[num2] > 122)
				{
					return PemCodec.CopyBytes(A) as byte[];
				}
				num2++;
			}
			return PemCodec.DecodeBase64Text(A) as byte[];
		}

		internal static ICredentials ResolveCredentials(int X, char T)
		{
			if (((T ^ X) - 62) != 0)
			{
				return null;
			}
			return CredentialCache.DefaultCredentials;
		}

		private SystemCrypto.CryptGetSignerCertificateCallbackDelegate signerCertificateCallback;

		/// <summary>
		/// Sole link to the owning SmimeMessage, set in the constructor; every method reads and
		/// writes the message state through it.
		/// </summary>
		private ArrayFormatter.MessageHolder holder;

		internal sealed class CallbackContext
		{
			internal CallbackContext()
			{
			}

			internal uint Flags;
		}
	}
}
