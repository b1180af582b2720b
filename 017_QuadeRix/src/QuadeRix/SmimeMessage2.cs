/*
 * Runs S/MIME operations on one SmimeMessage and rewrites its Content and Headers in place:
 * Encrypt and Sign produce enveloped-data, signed-data or multipart/signed output, and Decrypt and
 * Verify undo them. All state lives in the shared context.Message, so each step reads what the
 * previous one left there; ReadContent fills Content from InputStream and Flush writes it to
 * OutputStream. Native work goes through Windows CryptoAPI structures and certificate handles held
 * by SigningId, Recipients and VerifiedSigner, and failures surface as ConnectionException.
 * SignOpaque chains Sign then Encrypt, and ProcessMessage chains Decrypt then Verify.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;
using MelmeTro.help.mft;

namespace QuadeRix
{
	internal sealed class SmimeMessage2
	{
		/// <summary>
		/// Built up by the SignerCertificateRequested accessors; Verify passes it to the native
		/// parameters only when a signer handle is already set, and passes null otherwise.
		/// </summary>
		private SystemCrypto.CryptGetSignerCertificateCallbackDelegate signerCertificateCallback;

		/// <summary>
		/// Holds the single message that every operation reads and rewrites; it is set in the
		/// constructor.
		/// </summary>
		private CompositeTerm.SmimeContext context;

		/// <summary>
		/// The accessors are synchronized, so concurrent subscribe and unsubscribe calls update
		/// signerCertificateCallback one at a time.
		/// </summary>
		private event SystemCrypto.CryptGetSignerCertificateCallbackDelegate SignerCertificateRequested
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				signerCertificateCallback = (SystemCrypto.CryptGetSignerCertificateCallbackDelegate)SubjectAltName.CombineDelegates<Delegate, Delegate>(signerCertificateCallback, (Delegate)value, 665, 764);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				signerCertificateCallback = (SystemCrypto.CryptGetSignerCertificateCallbackDelegate)SubjectPublicKeyInfo.RemoveDelegate<Delegate, Delegate>(signerCertificateCallback, (Delegate)value, '̱', '͝');
			}
		}

		public SmimeMessage2(SmimeMessage message)
		{
			context = new CompositeTerm.SmimeContext();
			context.Message = null as SmimeMessage;
			context.Message = message;
		}

		/// <summary>
		/// Drains InputStream in 64 KiB reads until Read returns 0 or less, then stores a copy of
		/// all bytes as Content; with no InputStream, Content is left as it was.
		/// </summary>
		protected internal void ReadContent()
		{
			if (context.Message.InputStream != null)
			{
				int count;
				byte[] array = new byte[65536];
				ByteBuffer5 buffer = new ByteBuffer5();
				while ((count = context.Message.InputStream.Read(array)) > 0)
				{
					buffer.AppendRange(array, 0, count);
				}
				context.Message.Content = EncodingHelper.CopyBytes(buffer.ToArray());
			}
		}

		/// <summary>
		/// The write must come before Content is reset to the empty array when an InputStream is
		/// set, or nothing would be emitted.
		/// </summary>
		protected internal void Flush()
		{
			if (context.Message.OutputStream != null)
			{
				context.Message.OutputStream.Write(context.Message.Content);
			}
			if (context.Message.InputStream != null)
			{
				context.Message.Content = SessionBase.emptyBytes;
			}
		}

		/// <summary>
		/// Requires recipient 0 to have export data. The encrypted payload is the current header
		/// block, a CRLF and Content. Afterwards Headers hold only the enveloped-data wrapper
		/// headers, and ContentHeader keeps the inner block.
		/// </summary>
		public void Encrypt()
		{
			EnsureEncryptionCertificate();
			// When Headers.F() returns 0, default text/plain and 8bit headers are added so the
			// plaintext still starts with a header block.
			if (context.Message.Headers.F() == 0)
			{
				SessionHandler.CollectState<ArrayList, object>(context.Message.Headers, new TextAccumulator2("Content-Type", "text/plain; charset=\"iso-8859-1\""), 903, 994);
				SessionHandler.CollectState<ArrayList, object>(context.Message.Headers, new TextAccumulator2("Content-Transfer-Encoding", "8bit"), 359, 258);
			}
			byte[] array = new ByteBuffer5().Append(EncodingHelper.EncodePlatformText(context.Message.BuildHeaderBlock())).Append(SessionBase.crLfBytes).Append(context.Message.Content).ToArray();
			byte[] array2 = EncryptData(array);
			// The digest covers the same plaintext that was encrypted, taken before the reference
			// is dropped.
			context.Message.ComputeDigest(array);
			array = null;
			// Captured before the headers are cleared, so ContentHeader describes the inner
			// entity, not the smime.p7m wrapper.
			context.Message.ContentHeader = context.Message.BuildHeaderBlock();
			ListClearer.ClearList<ArrayList>(context.Message.Headers, 'd', '7');
			SessionHandler.CollectState<ArrayList, object>(context.Message.Headers, new TextAccumulator2("Mime-Version", "1.0"), 309, 336);
			SessionHandler.CollectState<ArrayList, object>(context.Message.Headers, new TextAccumulator2("Content-Type", "application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\""), 84, 49);
			if (context.Message.ApplyBase64Encoding)
			{
				SessionHandler.CollectState<ArrayList, object>(context.Message.Headers, new TextAccumulator2("Content-Transfer-Encoding", "base64"), 993, 900);
			}
			SessionHandler.CollectState<ArrayList, object>(context.Message.Headers, new TextAccumulator2("Content-Disposition", "attachment; filename=\"smime.p7m\""), 895, 794);
			// The same flag that added the base64 transfer-encoding header decides here whether
			// the ciphertext passes through ReadBytesRange, so header and body agree.
			if (context.Message.ApplyBase64Encoding)
			{
				context.Message.Content = EncodingHelper.ReadBytesRange(array2, 0, array2.Length);
			}
			else
			{
				context.Message.Content = array2;
			}
		}

		/// <summary>
		/// Rebuilds MimePart with part 0 for the content and part 1 for the signature. With
		/// IncludeCertChain it signs bytes cut from a multipart/signed body; otherwise it signs
		/// part 0 headers plus content and wraps the result as signed-data.
		/// </summary>
		public void Sign()
		{
			EnsureSigningId();
			MimeMessage part = (MimeMessage)(object)context.Message.MimePart;
			part.RunAction(5);
			part.SetContentType("");
			// Parts are cleared before two fresh entities are added, so indexes 0 and 1 always
			// refer to the ones created here.
			ListClearer.ClearList<ArrayList>(part.GetParts(), '\u0098', 'Ë');
			SessionHandler.CollectState<ArrayList, object>(part.GetParts(), new MimeEntity(), 736, 645);
			SessionHandler.CollectState<ArrayList, object>(part.GetParts(), new MimeEntity(), 394, 495);
			byte[] array;
			if (context.Message.Headers.F() == 0)
			{
				part.GetPart(0).SetEncodingIndex(0);
				part.GetPart(0).SetContentType("text/plain");
				part.GetPart(0).ParseContentTypeParameters("charset=\"iso-8859-1\"");
			}
			else
			{
				part.GetPart(0).SetEncodingIndex(3);
				part.GetPart(0).SetHeadersFromText(context.Message.BuildHeaderBlock());
			}
			// Saved here because the opaque branch below clears Headers, and the part 0 header
			// text must survive that.
			context.Message.ContentHeader = part.GetPart(0).GetHeadersText();
			if (context.Message.IncludeCertChain)
			{
				part.SetBoundaryInternal("boundary");
				string text = "";
				// micalg follows DigestAlgorithm; for example "2.16.840.1.101.3.4.2.1" adds ";
				// micalg=sha-256", and an OID not listed adds no micalg parameter.
				if (TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "1.3.14.3.2.26", 530, 549))
				{
					text = "; micalg=sha1";
				}
				else if (TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "1.2.840.113549.2.5", 662, 673))
				{
					text = "; micalg=md5";
				}
				else if (TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.1", 448, 503))
				{
					text = "; micalg=sha-256";
				}
				else if (TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.2", 131, 180))
				{
					text = "; micalg=sha-384";
				}
				else if (TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.3", 463, 504))
				{
					text = "; micalg=sha-512";
				}
				else if (TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.4", 175, 152))
				{
					text = "; micalg=sha-224";
				}
				part.SetContentId(PathAndCryptoSupport.JoinPaths<string, string>("multipart/signed; protocol=\"application/pkcs7-signature\"", text, 681, 654));
				part.GetPart(0).SetBody(context.Message.Content);
				part.GetPart(1).SetBody(SessionBase.emptyBytes);
				// NoBase64Encoding picks encoding index 4 for the signature part, otherwise index
				// 2; the same flag later decides whether the signature bytes pass through
				// ReadBytesRange.
				if (context.Message.NoBase64Encoding)
				{
					part.GetPart(1).SetEncodingIndex(4);
				}
				else
				{
					part.GetPart(1).SetEncodingIndex(2);
				}
				part.GetPart(1).SetContentType("application/pkcs7-signature");
				part.GetPart(1).ParseContentTypeParameters("name=\"smime.p7s\"");
				part.GetPart(1).SetContentDisposition("attachment; filename=\"smime.p7s\"");
				// After RunAction(4) the body holds the assembled multipart text, and the bytes to
				// sign are cut out of that text.
				part.RunAction(4);
				ByteBuffer5 buffer = new ByteBuffer5();
				buffer.SetBytes(part.GetBody());
				byte[] array2 = EncodingHelper.EncodePlatformText(part.GetContentType());
				// Start is the first occurrence of the GetContentType text plus its
				// GetStringLength plus 2, and the end value is the next occurrence minus 4; a
				// 20-byte text at offset 10 and again at 200 gives num 32 and num2 196.
				int num = buffer.FindInContent(array2) + EncodeStream.GetStringLength<string>(part.GetContentType(), 385, 438) + 2;
				int num2 = buffer.FindFrom(array2, num) - 2 - 2;
				array = buffer.GetRange(num, num2);
			}
			else
			{
				// Opaque signing covers the part 0 header text, a CRLF and Content, the same shape
				// Encrypt builds.
				array = new ByteBuffer5().Append(EncodingHelper.EncodePlatformText(part.GetPart(0).GetHeadersText())).Append(SessionBase.crLfBytes).Append(context.Message.Content).ToArray();
			}
			context.Message.ComputeDigest(array);
			// A precomputed hash is passed only when HashAlgorithm's code pairs with
			// DigestAlgorithm (1 sha1, 2 md5, 4 sha-256, 5 sha-384, 6 sha-512, 3 sha-224, by the
			// OIDs used for micalg above); any other pairing leaves it null.
			byte[] array3 = null;
			if (context.Message.HashAlgorithm == 1 && TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "1.3.14.3.2.26", 237, 218))
			{
				array3 = context.Message.Result;
			}
			else if (context.Message.HashAlgorithm == 2 && TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "1.2.840.113549.2.5", 231, 208))
			{
				array3 = context.Message.Result;
			}
			else if (context.Message.HashAlgorithm == 4 && TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.1", 450, 501))
			{
				array3 = context.Message.Result;
			}
			else if (context.Message.HashAlgorithm == 5 && TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.2", 318, 265))
			{
				array3 = context.Message.Result;
			}
			else if (context.Message.HashAlgorithm == 6 && TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.3", 902, 945))
			{
				array3 = context.Message.Result;
			}
			else if (context.Message.HashAlgorithm == 3 && TextHelper2.Matches<string, string>(context.Message.DigestAlgorithm, "2.16.840.1.101.3.4.2.4", 862, 873))
			{
				array3 = context.Message.Result;
			}
			object obj = nsoftware.Sys.Internal.Public.CSystemCrypto.SignMessageCore(array, array3, context.Message.SigningId.GetNativeHandle(), context.Message.IncludeCertChain, EncodingHelper.EncodePlatformText(context.Message.DigestAlgorithm), context.Message.DetachedSignature);
			// Both branches below treat the SignMessageCore result as the signature byte array.
			if (context.Message.IncludeCertChain)
			{
				ByteBuffer5 buffer2 = new ByteBuffer5();
				buffer2.SetBytes(part.GetBody());
				// Removes the last text-length + 8 bytes, the size of "\r\n--", the text and
				// "--\r\n" together, so the empty part 1 body can be followed by the signature and
				// a new closing line.
				buffer2.RemoveFrom(part.GetBody().Length - EncodeStream.GetStringLength<string>(part.GetContentType(), 893, 842) - 8);
				buffer2.Append(context.Message.NoBase64Encoding ? ((byte[])obj) : EncodingHelper.ReadBytesRange(obj as byte[], 0, (obj as byte[]).Length));
				buffer2.Append(EncodingHelper.EncodePlatformText(TransferPump.ReplaceText<string, string, string>("\r\n--", part.GetContentType(), "--\r\n", 'ɉ', 'ɂ')));
				context.Message.Content = buffer2.ToArray();
				// Unlike the opaque branch, existing Headers are kept and only the GetBoundaryText
				// line is added.
				context.Message.AddHeaderLine(part.GetBoundaryText());
			}
			else
			{
				// Opaque output: Headers are replaced by signed-data smime.p7m headers, and
				// Content becomes the signature blob.
				ListClearer.ClearList<ArrayList>(context.Message.Headers, '\u008C', 'ß');
				SessionHandler.CollectState<ArrayList, object>(context.Message.Headers, new TextAccumulator2("Mime-Version", "1.0"), 962, 935);
				context.Message.Headers.Add(new TextAccumulator2("Content-Type", "application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\""));
				if (context.Message.ApplyBase64Encoding)
				{
					context.Message.Headers.Add(new TextAccumulator2("Content-Transfer-Encoding", "base64"));
				}
				context.Message.Headers.Add(new TextAccumulator2("Content-Disposition", "attachment; filename=\"smime.p7m\""));
				if (context.Message.ApplyBase64Encoding)
				{
					context.Message.Content = EncodingHelper.ReadBytesRange(obj as byte[], 0, (obj as byte[]).Length);
				}
				else
				{
					context.Message.Content = (obj as byte[]);
				}
			}
		}

		/// <summary>
		/// Sign runs with IncludeCertChain turned off so it takes the signed-data branch, and the
		/// caller's flag is restored right after. Encrypt then envelopes the signed entity, because
		/// Sign left its headers in Headers and Encrypt prepends BuildHeaderBlock to Content.
		/// </summary>
		public void SignOpaque()
		{
			bool includeCertChain = context.Message.IncludeCertChain;
			context.Message.IncludeCertChain = false;
			Sign();
			context.Message.IncludeCertChain = includeCertChain;
			context.Message.ContentHeader = "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
			if (context.Message.ApplyBase64Encoding)
			{
				SmimeMessage message = context.Message;
				message.ContentHeader = PathAndCryptoSupport.JoinPaths<string, string>(message.ContentHeader, "Content-Transfer-Encoding: base64\r\n", 361, 334);
			}
			SmimeMessage message2 = context.Message;
			message2.ContentHeader = PathAndCryptoSupport.JoinPaths<string, string>(message2.ContentHeader, "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n", 688, 663);
			Encrypt();
		}

		/// <summary>
		/// Needs a SigningId handle because DecryptContent opens that identity's store. Content is
		/// normalized, decrypted, digested, and then its leading header block goes to
		/// AddHeaderLine.
		/// </summary>
		public void Decrypt()
		{
			EnsureSigningId();
			DecryptContent(NormalizeEncoding(context.Message.Content));
			context.Message.ComputeDigest(context.Message.Content);
			ExtractHeaders();
		}

		/// <summary>
		/// Parses Content together with the message header block through MimePart, then checks it
		/// either as an opaque signed blob or as a multipart/signed pair. On success Content holds
		/// the signed payload body, and VerifiedSigner keeps the handle used by the native calls.
		/// </summary>
		public void Verify()
		{
			int num = 0;
			uint dwOut = 0u;
			MimeMessage part = (MimeMessage)(object)context.Message.MimePart;
			SMIMECryptProv cryptProv = new SMIMECryptProv(context.Message.CspName, 4026531840u);
			IntPtr ptr = IntPtr.Zero;
			try
			{
				CRYPT_VERIFY_MESSAGE_PARA verifyPara = default(CRYPT_VERIFY_MESSAGE_PARA);
				// cbSize must hold the marshalled struct size, as the native parameter block
				// requires.
				verifyPara.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(verifyPara);
				verifyPara.dwMsgAndCertEncodingType = 65537;
				verifyPara.hCryptProv = EventSinkBase5.DerefHandle<SMIMECryptProv>(cryptProv, 222, 237);
				// With a known signer, the callback and the signer's handle go to the native call;
				// otherwise a fresh CertificateRecord is created and no callback is set.
				if (HasVerifiedSigner())
				{
					verifyPara.pfnGetSignerCertificate = signerCertificateCallback;
					verifyPara.pvGetArg = context.Message.VerifiedSigner.GetNativeHandle();
				}
				else
				{
					context.Message.VerifiedSigner = new CertificateRecord();
					verifyPara.pfnGetSignerCertificate = null;
					verifyPara.pvGetArg = IntPtr.Zero;
				}
				ptr = context.Message.VerifiedSigner.GetNativeHandle();
				part.RunAction(5);
				part.SetBody(context.Message.Content);
				part.SetBoundaryText(context.Message.BuildHeaderBlock());
				part.RunAction(2);
				// A part count of 1 or less after parsing is handled as an opaque signed blob
				// instead of a multipart/signed pair.
				if (part.GetPartCount2() <= 1)
				{
					context.Message.Content = DecodeIfNeeded(context.Message.Content);
					// First of two calls: this one only fills num with the output size, and the
					// second writes that many bytes into array.
					if (!MessageVerifier.VerifyMessageSignature(ref verifyPara, dwOut, context.Message.Content, ref num, ptr, '\u0004', 24))
					{
						throw new ConnectionException(MelmeTro.FeedOps.Range.ResolveErrorCode(583, 572), "Error getting size of decoded data for verification.");
					}
					byte[] array = new byte[num];
					if (!SolviTiaion2.VerifyMessageSignature(ref verifyPara, dwOut, context.Message.Content, array, num, ptr, '˾', 680))
					{
						throw new ConnectionException(MelmeTro.FeedOps.Range.ResolveErrorCode(273, 362), "Error verifying signature for message.");
					}
					context.Message.Content = new byte[num];
					ArrayCopier.o<Array, Array>(array, 0, context.Message.Content, 0, num, 707, 'ʦ');
					context.Message.ComputeDigest(context.Message.Content);
					ExtractHeaders();
				}
				else
				{
					// For multipart input the signed bytes are rebuilt as part 0 headers, a CRLF
					// and part 0 body; part 1's body is the detached signature.
					byte[] array = new ByteBuffer5().SetBytes(EncodingHelper.EncodePlatformText(part.GetPart(0).GetHeadersText())).Append(SessionBase.crLfBytes).Append(part.GetPartBody(0)).ToArray();
					num = array.Length;
					byte[] signature = part.GetPart(1).GetBody();
					if (!SubjectAltName.VerifyDetachedSignature(ref verifyPara, dwOut, signature, array, num, ptr, 'ɋ', 'ɇ'))
					{
						throw new ConnectionException(MelmeTro.FeedOps.Range.ResolveErrorCode(555, 592), "Error verifying MIME signature for message.");
					}
					context.Message.Content = new byte[num];
					ArrayCopier.o<Array, Array>(array, 0, context.Message.Content, 0, num, 834, '̧');
					context.Message.ComputeDigest(context.Message.Content);
					ExtractHeaders();
				}
				// The signer record keeps the handle; it is the record's own, so nothing frees it here.
				context.Message.VerifiedSigner.SetNativeHandle(ptr);
			}
			finally
			{
				// Runs on every exit from the try block, including thrown errors, so the provider
				// opened above is always released.
				cryptProv.Release();
			}
		}

		/// <summary>
		/// Order matters: Decrypt leaves the plaintext in Content, which Verify then parses and
		/// checks.
		/// </summary>
		public void ProcessMessage()
		{
			Decrypt();
			Verify();
		}

		/// <summary>
		/// This method and RejectCapiOperationCheck ignore their arguments and always throw
		/// SystemException.
		/// </summary>
		public void RejectCapiOperation(string input, string output)
		{
			throw new SystemException("This functionality is not supported with the CAPI configuration option.");
		}

		public void RejectCapiOperationCheck(string input, string output)
		{
			throw new SystemException("This functionality is not supported with the CAPI configuration option.");
		}

		/// <summary>
		/// Builds one certificate context per recipient and passes them, with the algorithm name,
		/// KeySizeBits and provider, to SystemCrypto.EncryptData. Recipients with null or empty
		/// export data get IntPtr.Zero in their slot.
		/// </summary>
		private byte[] EncryptData(byte[] data)
		{
			SMIMECryptProv cryptProv = new SMIMECryptProv(context.Message.CspName);
			IntPtr[] array = new IntPtr[context.Message.Recipients.F()];
			for (int i = 0; i < context.Message.Recipients.F(); i++)
			{
				if (((CertificateRecord)context.Message.Recipients.b(i)).GetExportData() != null && ((CertificateRecord)context.Message.Recipients.b(i)).GetExportData().Length > 0)
				{
					byte[] array2 = ((CertificateRecord)context.Message.Recipients.b(i)).GetExportData();
					ByteBuffer5 buffer = new ByteBuffer5().SetBytes(array2);
					byte[] array3 = EncodingHelper.EncodePlatformText("-----BEGIN CERTIFICATE-----");
					// If both BEGIN and END markers are found, only the text between them is kept
					// (GetRange gets the offset after BEGIN and the END offset); a missing marker
					// leaves the data whole.
					int num2 = buffer.FindInContent(array3);
					if (num2 != -1)
					{
						byte[] array4 = EncodingHelper.EncodePlatformText("-----END CERTIFICATE-----");
						int num3 = buffer.FindInContent(array4);
						if (num3 != -1)
						{
							array2 = buffer.GetRange(num2 + array3.Length, num3);
						}
					}
					// Data with no byte above 127 is treated as text and goes through EncodeBase64
					// before CertCreateCertificateContext; other data is passed as is.
					if (!ContainsNonAscii(array2))
					{
						array2 = EncodeBase64(array2);
					}
					array[i] = nsoftware.Sys.Internal.Public.WinSSL.CertCreateCertificateContext(65537, array2, array2.Length);
					// A zero context aborts the whole call with error 10280, and the message
					// carries the resolved code in hex.
					if (WhoisClient2.IsSameHandle(array[i], IntPtr.Zero, 471, 458))
					{
						int errorCode = MelmeTro.FeedOps.Range.ResolveErrorCode(98, 25);
						throw new ConnectionException(10280, TransferPump.ReplaceText<string, string, string>(" Error ", errorCode.ToString("x"), ".", 'ͦ', 'ͭ'));
					}
				}
				else
				{
					array[i] = IntPtr.Zero;
				}
			}
			byte[] array5 = SystemCrypto.EncryptData(EncodingHelper.EncodePlatformText(context.Message.EncryptionAlgorithm), data, array, context.Message.KeySizeBits, cryptProv) as byte[];
			return array5;
		}

		/// <summary>
		/// Opens the store described by SigningId, hands its handle and the data to BZip2Stream.V,
		/// and stores the result as Content; finally closes the store even if V throws.
		/// </summary>
		private void DecryptContent(byte[] data)
		{
			CertificateStore3 store = new CertificateStore3();
			store.OpenStore(context.Message.SigningId.GetStoreType(), context.Message.SigningId.GetStoreBytes(), context.Message.SigningId.GetDotNetLabelText());
			IntPtr ptr = store.GetHandle2();
			if (WhoisClient2.IsSameHandle(ptr, IntPtr.Zero, 467, 462))
			{
				throw new ConnectionException(271, "Error opening certificate store.");
			}
			if (WhoisClient2.IsSameHandle(ptr, IntPtr.Zero, 771, 798))
			{
				throw new ConnectionException(271, "Error opening certificate store.");
			}
			try
			{
				context.Message.Content = BZip2Stream.V(data, ptr, 976, 929);
			}
			finally
			{
				store.CloseStore();
			}
		}

		/// <summary>
		/// Returns its first argument, so a caller that passes a certificate handle as that
		/// argument gets the same handle back.
		/// </summary>
		private IntPtr GetSignerCertificate(IntPtr arg, uint encodingType, IntPtr signerId, IntPtr store)
		{
			IntPtr result = arg;
			return result;
		}

		/// <summary>
		/// Returns true at the first byte above 127; an empty array gives false.
		/// </summary>
		internal static bool ContainsNonAscii(byte[] data)
		{
			int num = 0;
			while (true)
			{
				if (num < data.Length)
				{
					if (data[num] > 127)
					{
						return true;
					}
					num++;
					continue;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// Checks at most the first 5000 bytes. If each is tab, LF, CR, space or in 43..122 ('+' to
		/// 'z', spanning the base64 alphabet), the data goes through EncodeBase64; otherwise it is
		/// returned unchanged. Data starting 0x30 0x82 stops at the second byte, and empty data
		/// counts as text.
		/// </summary>
		internal static byte[] DecodeIfNeeded(byte[] data)
		{
			int num = 5000;
			if (data.Length < 5000)
			{
				num = data.Length;
			}
			int i = 0;
			while (true)
			{
				if (i < num)
				{
					if ((data[i] < 43 && data[i] != 32 && data[i] != 13 && data[i] != 10 && data[i] != 9) || data[i] > 122)
					{
						break;
					}
					i++;
					continue;
				}
				return EncodeBase64(data);
			}
			return data;
		}

		/// <summary>
		/// Loads data as output bytes, runs operation 1 in mode 1 and returns the codec's input
		/// bytes; DecodeBase64 goes the other way with operation 2.
		/// </summary>
		internal static byte[] EncodeBase64(byte[] data)
		{
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());
			codec.SetOutputBytes(data);
			codec.SetMode(1);
			codec.RunOperation(1);
			byte[] array = codec.GetInputBytes();
			return array;
		}

		internal static byte[] DecodeBase64(byte[] data, int offset, int count)
		{
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());
			codec.SetInputBytes(data, offset, count);
			codec.SetMode(1);
			codec.RunOperation(2);
			object result = codec.GetOutputBytes();
			return result as byte[];
		}

		/// <summary>
		/// Sign and Decrypt call this first, so nothing is built without a signing identity handle.
		/// </summary>
		private void EnsureSigningId()
		{
			if (WhoisClient2.IsSameHandle(context.Message.SigningId.GetNativeHandle(), IntPtr.Zero, 788, 777))
			{
				throw new ConnectionException(222, "The digital id could not be found.");
			}
		}

		/// <summary>
		/// Only the record from Recipients.b(0) is checked, and only for null export data.
		/// </summary>
		private void EnsureEncryptionCertificate()
		{
			if (((CertificateRecord)context.Message.Recipients.b(0)).GetExportData() == null)
			{
				throw new ConnectionException(199, "The encryption certificate(s) could not be found.");
			}
		}

		private bool HasVerifiedSigner()
		{
			bool result;
			if (context.Message.VerifiedSigner == null || WhoisClient2.IsSameHandle(context.Message.VerifiedSigner.GetNativeHandle(), IntPtr.Zero, 762, 743))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Splits Content at the first crLfBytesFull match. With the match at 30, num is 34, header
		/// text comes from GetRange(0, 32) and Content from offset 34; with no match num is 0, no
		/// header line is added and Content stays whole.
		/// </summary>
		private void ExtractHeaders()
		{
			ByteBuffer5 buffer = new ByteBuffer5();
			buffer.SetBytes(context.Message.Content);
			int i = buffer.FindInContent(SessionBase.crLfBytesFull);
			i = ((i == -1) ? 0 : (i + 4));
			int num = i;
			if (num >= 2)
			{
				context.Message.AddHeaderLine(EncodingHelper.DecodePlatformText(buffer.GetRange(0, num - 2)));
			}
			context.Message.Content = buffer.GetFrom(num);
		}

		/// <summary>
		/// Uses the same 5000-byte text test as DecodeIfNeeded, but text-like data is copied with
		/// CopyBytes and anything else goes through ToPemBytes.
		/// </summary>
		internal static byte[] NormalizeEncoding(byte[] data)
		{
			int num = 5000;
			if (data.Length < 5000)
			{
				num = data.Length;
			}
			int i = 0;
			while (true)
			{
				if (i < num)
				{
					if ((data[i] < 43 && data[i] != 32 && data[i] != 13 && data[i] != 10 && data[i] != 9) || data[i] > 122)
					{
						break;
					}
					i++;
					continue;
				}
				return EncodingHelper.CopyBytes(data);
			}
			return EncodingHelper.ToPemBytes(data);
		}

		/// <summary>
		/// Casts text to string and searches backward from startIndex; the last two arguments are
		/// not used.
		/// </summary>
		internal static int LastIndexOfChar<T0>(T0 text, char value, int startIndex, short seedA, char seedB) where T0 : class
		{
			return ((string)(object)text).LastIndexOf(value, startIndex);
		}
	}
}
