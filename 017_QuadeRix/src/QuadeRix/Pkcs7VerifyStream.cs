/*
 * Verifies an RSA PKCS#7 SignedData signature over a message that arrives in blocks, in one of two
 * modes chosen from the Content-Type header. With a boundary, ProcessBlock runs a state machine
 * over a multipart/signed body: it hashes the first part, headers and content, and forwards it to
 * the content sink, then keeps the second part as the signature, which Finish decodes and parses.
 * Without a boundary, each block goes to a ContentInfoParser that holds this object as its writer;
 * the block is base64-decoded first if the first block looked like text. Write hashes and forwards
 * the inner content in batches. Callers construct the object, call ProcessBlock for every block,
 * then call Finish, which runs Verify and fills the values the getters return; VerifyDetached runs
 * the same Verify over whole in-memory content.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Verifies a PKCS#7 signature over streamed multipart/signed or embedded signed content.
	/// </summary>
	internal sealed class Pkcs7VerifyStream : IBlockWriter2
	{
		/// <summary>
		/// States of the multipart parser, in the order the body is read: the preamble up to the
		/// first boundary, the signed part's headers, its body, the signature part's headers, the
		/// signature body, then nothing more.
		/// </summary>
		private const int StateFirstBoundary = 0;
		private const int StateContentHeaders = 1;
		private const int StateContent = 2;
		private const int StateSignatureHeaders = 3;
		private const int StateSignature = 4;
		private const int StateDone = 5;

		/// <summary>
		/// Decodes the embedded ContentInfo; in multipart mode it is fed only the signature, and
		/// only in Finish.
		/// </summary>
		private ContentInfoParser contentParser;
		/// <summary>
		/// Bytes the parser has not consumed yet in embedded mode, prepended to the next block.
		/// </summary>
		byte[] leftover;
		/// <summary>
		/// Raw signature part captured in multipart mode and decoded in Finish.
		/// </summary>
		byte[] signatureBytes;
		/// <summary>
		/// Holds "--" plus the boundary parameter; an empty array selects embedded mode in
		/// ProcessBlock and Finish.
		/// </summary>
		byte[] boundaryBytes;
		/// <summary>
		/// Running digests, each null unless the constructor created it; certState holds the
		/// SHA-256, SHA-512 and SHA-224 ones.
		/// </summary>
		HashAlgorithm md5Hash;
		HashAlgorithm sha1Hash;
		HashAlgorithm sha384Hash;
		/// <summary>
		/// Accumulates multipart input so that boundaries and header terminators can be found even
		/// when they span blocks.
		/// </summary>
		ByteBuffer5 contentBuffer;
		int parseState;
		/// <summary>
		/// Receives certificates from the signed message that follow the one matching the signer;
		/// see VerifySigner.
		/// </summary>
		ElementList certificates;
		/// <summary>
		/// Created on the first block only when that block looks like text; otherwise it stays null
		/// and blocks pass through raw.
		/// </summary>
		Base64Decoder base64Decoder;
		/// <summary>
		/// Inner content held back by Write until the 65536-byte buffer would fill; Finish flushes
		/// the rest.
		/// </summary>
		int pendingLength;
		byte[] pendingBuffer;
		string digestAlgorithm;
		/// <summary>
		/// When set, multipart content has its line endings converted to CRLF before it is hashed
		/// and forwarded.
		/// </summary>
		bool canonicalize;
		/// <summary>
		/// Shared holder for the result buffer, the signer certificate, the capabilities label,
		/// three of the digests, the first-block flag, the listener, the content sink and the
		/// certificate stores.
		/// </summary>
		MelmeTro.PortOps.CreateCertificate.CertificateState certState;

		/// <summary>
		/// Create the helper.
		/// </summary>
		/// <param name="signerListener">Receives the signer name and serial number; can be null.</param>
		/// <param name="contentSink">Receives the signed content.</param>
		/// <param name="certs">The certificate stores to look the signer up in; can be null.</param>
		/// <param name="headers">The message headers holding the Content-Type.</param>
		internal Pkcs7VerifyStream(IFileErrorSink signerListener, IBlockSink contentSink, ElementList certs, string headers)
            : base()
		{
			// Result fields start empty or null and are overwritten only by Finish.
			certState = new MelmeTro.PortOps.CreateCertificate.CertificateState();
			leftover = new byte[0];
			certState.Buffer = new byte[0];
			signatureBytes = new byte[0];
			boundaryBytes = new byte[0];
			certState.KeyMaker = null;

			md5Hash = null;
			sha1Hash = null;
			certState.PrimaryHash = null;
			sha384Hash = null;
			certState.SecondaryHash = null;
			certState.TertiaryHash = null;

			contentBuffer = new ByteBuffer5();
			parseState = StateFirstBoundary;
			certificates = new ElementList();
			// Ready marks that the next ProcessBlock call is the first one, where the
			// text-or-binary test runs.
			certState.Ready = true;
			base64Decoder = null;
			pendingLength = 0;
			pendingBuffer = new byte[65536];
			digestAlgorithm = "";
			certState.Label = "";
			canonicalize = false;
			certState.Error = signerListener;
			certState.Signing = contentSink;
			certState.Store = certs;

			// The parser is handed this object as its IBlockWriter2, the role that Write fills.
			contentParser = new ContentInfoParser(this);

			try
			{
				// One-element arrays act as out parameters for ParseContentType.
				string[] micalg = new string[1];
				micalg[0] = "";
				string[] boundary = new string[1];
				boundary[0] = "";
				ParseContentType(headers, micalg, boundary);

				// A boundary parameter switches ProcessBlock into multipart mode; for the boundary
				// xyz the scanned marker is "--xyz".
				if (boundary[0] != null && boundary[0].Length > 0)
				{
					boundaryBytes = EncodingHelper.EncodeDefault("--" + boundary[0]);
				}

				// A recognized micalg creates just that one digest; the match ignores case and
				// accepts both the hyphenated and the plain spelling.
				if (EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha1") || EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha-1"))
				{
					sha1Hash = CryptoHelper.CreateHashTransform("sha1");
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(micalg[0], "md5"))
				{
					md5Hash = CryptoHelper.CreateHashTransform("md5");
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha-256") || EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha256"))
				{
					certState.PrimaryHash = CryptoHelper.CreateHashTransform("sha-256");
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha-384") || EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha384"))
				{
					sha384Hash = CryptoHelper.CreateHashTransform("sha-384");
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha-512") || EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha512"))
				{
					certState.SecondaryHash = CryptoHelper.CreateHashTransform("sha-512");
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha-224") || EncodingHelper.EqualsIgnoreCaseText(micalg[0], "sha224"))
				{
					certState.TertiaryHash = CryptoHelper.CreateHashTransform("sha-224");
				}
				else
				{
					// With no micalg, or an unrecognized one, all six digests run, so Verify can
					// take whichever one the signer's algorithm names.
					sha1Hash = CryptoHelper.CreateHashTransform("sha1");
					md5Hash = CryptoHelper.CreateHashTransform("md5");
					certState.PrimaryHash = CryptoHelper.CreateHashTransform("sha-256");
					sha384Hash = CryptoHelper.CreateHashTransform("sha-384");
					certState.SecondaryHash = CryptoHelper.CreateHashTransform("sha-512");
					certState.TertiaryHash = CryptoHelper.CreateHashTransform("sha-224");
				}
			}
			catch (CryptographicException e)
			{
				// Hash creation failures surface as ConnectionException code 220.
				throw new ConnectionException(220, e.Message);
			}
		}


		/// <summary>
		/// Returns certState.Buffer, which Finish sets to the signed-content digest that Verify
		/// picked; it is an empty array before Finish.
		/// </summary>
		public byte[] GetContent()
		{
			return certState.Buffer;
		}

		/// <summary>
		/// Signer certificate set by Finish; null before then.
		/// </summary>
		public CertificateRecord GetSignerCertificate()
		{
			return certState.KeyMaker as CertificateRecord;
		}

		/// <summary>
		/// Replaces the certificate stores that VerifySigner searches; it takes effect only if
		/// called before Finish.
		/// </summary>
		public void SetCertificates(ElementList value)
		{
			certState.Store = value;
		}

		/// <summary>
		/// Extra certificates found in the message, filled during Finish.
		/// </summary>
		public ElementList GetCertificates()
		{
			return certificates;
		}

		public string GetDigestAlgorithm()
		{
			return digestAlgorithm;
		}

		/// <summary>
		/// Comma-separated algorithm names from the smimeCapabilities attribute, or empty when none
		/// was found.
		/// </summary>
		public string GetSmimeCapabilities()
		{
			return certState.Label;
		}

		public bool IsCanonicalized()
		{
			return canonicalize;
		}

		public void SetCanonicalized(bool value)
		{
			canonicalize = value;
		}

		/// <summary>
		/// Takes the next block of the message; returns 0 in multipart mode, and in embedded mode
		/// returns how many bytes of leftover-plus-block the parser consumed.
		/// </summary>
		public int ProcessBlock(byte[] buffer, int offset, int length)
		{
			try
			{
				// Multipart mode. Each state falls through with goto once its marker is found, so
				// one block can advance several states; setting offset to end after each append
				// makes the later appends add nothing, so bytes are never buffered twice.
				if (boundaryBytes.Length > 0)
				{
					int contentLength = 0;
					int end = offset + length;
					switch (parseState)
					{
						case StateFirstBoundary:
							contentBuffer.AppendRange(buffer, offset, end);
							offset = end;
							contentLength = contentBuffer.FindInContent(boundaryBytes);
							if (contentLength >= 0)
							{
								// Drops the preamble, the boundary and the two bytes that follow
								// the boundary.
								contentBuffer.RemoveRange(0, contentLength + boundaryBytes.Length + 2);
								parseState = StateContentHeaders;
							}
							else break;
							goto case StateContentHeaders;
						case StateContentHeaders:
							contentBuffer.AppendRange(buffer, offset, end);
							offset = end;
							// The signed part's headers run up to the crLfBytesFull terminator;
							// they are hashed and forwarded together with it, since the signed
							// part includes its own headers.
							contentLength = contentBuffer.FindInContent(SessionBase.crLfBytesFull);
							if (contentLength >= 0)
							{
								byte[] content = contentBuffer.GetRange(0, contentLength + SessionBase.crLfBytesFull.Length);
								contentBuffer.RemoveRange(0, contentLength + SessionBase.crLfBytesFull.Length);
								UpdateDigests(content);
								certState.Signing.WriteCompressedLayer(content, 0, content.Length);
								parseState = StateContent;
							}
							else break;
							goto case StateContent;
						case StateContent:
							contentBuffer.AppendRange(buffer, offset, end);
							offset = end;
							contentLength = contentBuffer.FindInContent(boundaryBytes);
							// Boundary not seen yet: flush all but the last boundary length plus 2
							// bytes, which may be the start of a boundary split across blocks,
							// together with its leading line break. For a 10-byte marker and 500
							// buffered bytes, 488 are flushed and 12 kept.
							if (contentLength < 0)
							{
								if (contentBuffer.Length() > boundaryBytes.Length + 2)
								{
									byte[] content = contentBuffer.GetRange(0, contentBuffer.Length() - (boundaryBytes.Length + 2));
									// The raw length is saved before canonicalizing because the
									// buffer must shrink by the bytes taken, not by the possibly
									// longer converted output.
									int flushLength = content.Length;
									if (canonicalize)
									{
										content = Canonicalize(content);
									}
									UpdateDigests(content);
									contentBuffer.RemoveRange(0, flushLength);

									certState.Signing.WriteCompressedLayer(content, 0, content.Length);
								}
								break;
							}
							// Boundary found: the two bytes before it belong to the delimiter, so
							// content stops at contentLength - 2; with contentLength 0 or 1
							// nothing is written, but the state still advances.
							if (contentLength > 1)
							{
								byte[] content = contentBuffer.GetRange(0, contentLength - 2);
								if (canonicalize)
								{
									content = Canonicalize(content);
								}
								UpdateDigests(content);
								contentBuffer.RemoveRange(0, contentLength + boundaryBytes.Length + 2);

								certState.Signing.WriteCompressedLayer(content, 0, content.Length);
							}
							parseState = StateSignatureHeaders;
							goto case StateSignatureHeaders;
						case StateSignatureHeaders:
							contentBuffer.AppendRange(buffer, offset, end);
							offset = end;
							contentLength = contentBuffer.FindInContent(SessionBase.crLfBytesFull);
							if (contentLength >= 0)
							{
								// Skips the signature part's headers and four bytes of terminator
								// without hashing them.
								contentBuffer.RemoveRange(0, contentLength + 4);
								parseState = StateSignature;
							}
							else break;
							goto case StateSignature;
						case StateSignature:
							contentBuffer.AppendRange(buffer, offset, end);
							offset = end;
							contentLength = contentBuffer.FindInContent(boundaryBytes);
							if (contentLength >= 0)
							{
								// The signature body is everything before the closing boundary;
								// StateDone then ignores any later input.
								signatureBytes = contentBuffer.GetRange(0, contentLength);
								parseState = StateDone;
							}
							else break;
							goto case StateDone;
						case StateDone:
							break;
					}
					return 0;
				}
				else
				{
					// Only the first block decides whether the whole embedded stream is base64
					// text.
					if (certState.Ready)
					{
						if (SmimeReader.IsTextContent(buffer, offset, length))
						{
							base64Decoder = new Base64Decoder();
						}
						certState.Ready = false;
					}

					if (base64Decoder != null)
					{
						// The decoded output replaces the block and can be shorter than the input,
						// so offset and length are reset to cover it.
						buffer = base64Decoder.Decode(buffer, offset, length);
						offset = 0;
						length = buffer.Length;
					}
				}

				// Joins the unconsumed bytes with the new block; with 10 leftover and 50 new
				// bytes, of which 40 are consumed, 20 bytes carry over.
				byte[] data = new byte[leftover.Length + length];
				UtilityHelpers.CopyArray(leftover, 0, data, 0, leftover.Length);
				UtilityHelpers.CopyArray(buffer, offset, data, leftover.Length, length);

				int processed = contentParser.Decode(data, 0);

				leftover = new byte[data.Length - processed];
				UtilityHelpers.CopyArray(data, processed, leftover, 0, data.Length - processed);

				return processed;
			}
			catch (Exception e)
			{
                // Write and RAS dial errors pass through unchanged, ConnectionException codes 447
                // and 304 keep their codes, and everything else becomes code 196.
                if (e is WriteException)
                    throw (WriteException)e;
                if (e is RasDialException)
                    throw (RasDialException)e;
                if (e is ConnectionException && ((ConnectionException)e).ReadErrorCode() == 447)
                    throw new ParseException(e, 447, "Missing data.");
                if (e is ConnectionException && ((ConnectionException)e).ReadErrorCode() == 304)
                    throw new ParseException(e, 304, ConnectionException.GetExceptionText(e));
				throw new ParseException(e, 196, "Signature is not a correct PKCS7 signature.");
			}
		}


		public void Finish()
		{
			VerificationResult result;

			try
			{
				// Flushes whatever Write still holds before the digests are finished.
				if (pendingLength > 0)
				{
					UpdateDigests(pendingBuffer, 0, pendingLength);
					certState.Signing.WriteCompressedLayer(pendingBuffer, 0, pendingLength);
				}
				// Multipart mode parses the signature only now, after all content has been hashed.
				if (boundaryBytes.Length > 0)
				{
					signatureBytes = DecodeSignatureBytes(signatureBytes);
					contentParser.DecodeExact(signatureBytes);
				}

				// Digests that were never created finish as null.
				result = Verify(contentParser, certState.Error, certState.Store, certificates, FinishDigest(md5Hash), FinishDigest(sha1Hash), FinishDigest(certState.PrimaryHash), FinishDigest(sha384Hash), FinishDigest(certState.SecondaryHash), FinishDigest(certState.TertiaryHash));
				digestAlgorithm = result.digestAlgorithm;
				certState.Buffer = result.signedDigest;
				certState.KeyMaker = result.certificate;
				certState.Label = result.capabilities;
			}
			catch (Exception e)
			{
				if (e is ConnectionException)
				{
					ConnectionException j = (ConnectionException)e;
					throw new ParseException(j, j.ReadErrorCode(), j.Describe());
				}
				else
				{
					throw new ParseException(e, 196, ConnectionException.GetExceptionText(e));
				}
			}
		}


		/// <summary>
		/// Verifies a detached signature over content already in memory, hashing the content with
		/// all six algorithms up front; extra certificates go to collected.
		/// </summary>
		public static VerificationResult VerifyDetached(byte[] content, byte[] signature, ElementList stores, ElementList collected)
		{
			VerificationResult messageHolder;

			try
			{
				// No writer is given because the content is supplied separately.
				ContentInfoParser parser = new ContentInfoParser((IBlockWriter2)null);
				parser.DecodeExact(signature);

				messageHolder = Verify(parser, null, stores, collected, Hasher.ComputeHashOf("md5", content), Hasher.ComputeHashOf("sha1", content), Hasher.ComputeHashOf("sha-256", content), Hasher.ComputeHashOf("sha-384", content), Hasher.ComputeHashOf("sha-512", content), Hasher.ComputeHashOf("sha-224", content));
				return messageHolder;
			}
			catch (Exception e)
			{
				if (e is ConnectionException)
				{
					ConnectionException j = (ConnectionException)e;
					throw new ParseException(j, j.ReadErrorCode(), j.Describe());
				}
				else
				{
					throw new ParseException(e, 196, ConnectionException.GetExceptionText(e));
				}
			}
		}

		private static VerificationResult Verify(ContentInfoParser parser, IFileErrorSink listener, ElementList stores,
			ElementList collected, byte[] md5, byte[] sha1, byte[] sha256, byte[] sha384, byte[] sha512, byte[] sha224)
		{
			// Requires the parser to have reached the end of the ContentInfo; a truncated
			// signature fails with code 447.
			if (!parser.finished)
			{
				throw new ParseException(447, "No more data.");
			}

			if (!(parser.ContentHandler.inner is SignedData))
			{
				throw new ParseException(196, "Signature is not a correct PKCS7 signature.");
			}
			SignedData signedData = (SignedData)parser.ContentHandler.inner;

			// Zero signer infos are rejected, and exactly one digest algorithm must be listed.
			if (signedData.SignerInfos.GetChildCount() <= 0)
			{
				throw new ParseException(196, "Message was signed by multiple signers, or none.");
			}
			if (signedData.DigestAlgorithms.GetChildCount() != 1)
			{
				throw new ParseException(196, "Signed message contained multiple message digests, or else none.");
			}

			// With several signers the first one that verifies wins; if all fail, the first
			// signer's exception is rethrown, not the last one's.
			if (signedData.SignerInfos.GetChildCount() == 1)
			{
				return VerifySigner(parser, 0, listener, stores, collected, md5, sha1, sha256, sha384, sha512, sha224);
			}

			ParseException multipleSignerException = null;

			for (int count = 0; count < signedData.SignerInfos.GetChildCount(); ++count)
			{
				try
				{
					return VerifySigner(parser, count, listener, stores, collected, md5, sha1, sha256, sha384, sha512, sha224);
				}
				catch (ParseException e)
				{
					// Only keep the first signer's failure.
					if (count == 0)
					{
						multipleSignerException = e;
					}
				}
			}

			throw multipleSignerException;
		}

		/// <summary>
		/// Verifies signer number index: it checks the algorithms, finds the signer certificate,
		/// decrypts the RSA signature and compares it with the content digest, or with the digest
		/// of the signed attributes when they are present.
		/// </summary>
		private static VerificationResult VerifySigner(ContentInfoParser parser, int index, IFileErrorSink listener, ElementList stores,
			ElementList collected, byte[] md5, byte[] sha1, byte[] sha256, byte[] sha384, byte[] sha512, byte[] sha224)
		{
			try
			{
				VerificationResult messageHolder = new VerificationResult();
				SignedData signedData = (SignedData)parser.ContentHandler.inner;
				DigestAlgorithm hashAlg = (DigestAlgorithm)signedData.DigestAlgorithms.GetChild(0);
				SignerInfo signerInfo = (SignerInfo)signedData.SignerInfos.GetChild(index);
				// The signer's digest algorithm must be the single one listed in SignedData.
				if (signerInfo.DigestAlgorithm.i.b != hashAlg.i.b)
				{
					throw new ParseException(220, "Mismatch in message digest algorithm information.");
				}

				// Only rsaEncryption signatures are accepted.
				if (signerInfo.SignatureAlgorithm.i.b != "1.2.840.113549.1.1.1")
				{
					throw new ParseException(220, "Message digest was encrypted with unknown algorithm.");
				}


				byte[] serialBytes = signerInfo.SignerIdentifier.l.i;
				// Produces hex text of the serial read as a positive number, left-padded with
				// zeros to two digits per byte so that leading zero bytes survive; the bytes 00 1A
				// give "1a" and then "001a".
				string signerSerialNumber = new BigNumber(1, serialBytes).ToString(16).Trim();
				for (int count = signerSerialNumber.Length; count < serialBytes.Length * 2; ++count)
				{
					signerSerialNumber = "0" + signerSerialNumber;
				}

				byte[] encryptedDigestData = signerInfo.SignatureValue.i;

				// Builds a name string from the identifier's name entries, each written as
				// TYPE=value and all joined by ", ".
				ElementList certList = (ElementList)signerInfo.SignerIdentifier.I.q.k;
				string signeeName = "";
				for (int count = 0; (count < certList.GetCount()); ++count)
				{
					RdnSequenceCodec certSeq = (RdnSequenceCodec)certList.GetItem(count);
					ElementList cert = (ElementList)certSeq.k;
					for (int name = 0; (name < cert.GetCount()); ++name)
					{
						AlgorithmEnvelopeCodec iname = (AlgorithmEnvelopeCodec)cert.GetItem(name);
						string oid = iname.IdentifierCodec.b;
						string value = "";
						// Tag 30 is the ASN.1 BMPString type, which holds UTF-16 big-endian text.
						if ((iname.ContentCodec.q == 30))
						{
							value = EncodingHelper.DecodeWithCharset(iname.ContentCodec.i, "UTF-16BE");
						}
						else
						{
							value = EncodingHelper.DecodeBytesToText(iname.ContentCodec.i);
						}

						// Values containing commas are quoted so the joined string stays
						// unambiguous, for example O="A, B".
						if (value.IndexOf(",") >= 0)
						{
							value = "\"" + value + "\"";
						}

						// The OID is replaced by its short name when the lookup knows one;
						// otherwise the dotted OID stays.
						string translated = CryptoKeyCodec.LookupOidName(oid);
						if (translated != null)
						{
							oid = translated;
						}

						signeeName = signeeName + (signeeName.Length > 0 ? ", " : "") + oid + "=" + value;
					}
				}


				if (listener != null)
				{
					listener.ReportProgress(signeeName, signerSerialNumber);
				}


				CertificateRecord store = null;
				// Certificate lookup order: first a record whose GetSerialNumber equals the built
				// name and whose GetFriendlyName equals the serial; else records with password
				// value "*", which are asked to import by name and serial; else the first record.
				if (stores != null && stores.GetCount() > 0)
				{
					for (int count = 0; count < stores.GetCount(); ++count)
					{
						store = (CertificateRecord)stores.GetItem(count);
						if (store != null && store.GetSerialNumber() == signeeName && store.GetFriendlyName().Trim() == signerSerialNumber.Trim())
						{
							break;
						}
						store = null;
					}

					if (store == null)
					{
						// This loop does not stop early, so store ends as the last record, and
						// only if that record's password value is "*"; an import failure is
						// reported as code 201.
						for (int count = 0; count < stores.GetCount(); ++count)
						{
							store = (CertificateRecord)stores.GetItem(count);
							if (store != null && store.GetPasswordValue() == "*")
							{
								try
								{
									store.ImportCertificate(signeeName, signerSerialNumber);
								}
								catch (Exception)
								{
									throw new ParseException(201, "The certificate was not found in the specified store. The expected certificate's serial number is: " + signerSerialNumber + ".");
								}
							}
							else
							{
								store = null;
							}
						}
					}

					if (store == null)
					{
						store = (CertificateRecord)stores.GetItem(0);
					}
				}

				ContentSequenceParser certificate = null;
				// With no store, the certificates embedded in the message are searched instead.
				byte[] certBytes = store != null ? store.GetCertBytes() : SessionBase.emptyBytes;

				if (certBytes != null && certBytes.Length > 0)
				{
					certificate = new ContentSequenceParser();
					certificate.DecodeExact(certBytes);

					// A certificate supplied by a store must carry the signer's serial bytes
					// exactly.
					if (!BytesEqual(certificate.SignedData.i.i, serialBytes))
					{
						throw new ParseException(201, "The certificate specified does not match the signature. The expected certificate's serial number is: " + signerSerialNumber + ".");
					}
				}
				else
				{
					if (signedData.Certificates.GetChildCount() == 0)
					{
						throw new ParseException(198, "A certificate was not provided, and was not included in the signed message. The expected certificate's serial number is: " + signerSerialNumber + ".");
					}


					// The first embedded certificate whose serial matches becomes the signer
					// certificate; certificates after it are added to collected, and those before
					// it are skipped.
					for (int count = 0; (count < signedData.Certificates.GetChildCount()); ++count)
					{
						CertificateChoice certholder = (CertificateChoice)signedData.Certificates.GetChild(count);
						ContentSequenceParser cert2 = null;
						if (certholder.Certificate != null)
						{
							cert2 = (ContentSequenceParser)certholder.Certificate;
						}
						else if (certholder.ExtendedCertificate != null)
						{
							cert2 = (ContentSequenceParser)certholder.ExtendedCertificate.Parser.ContentSequence;
						}
						else
						{
							throw new ParseException(196, "Signed content contained an empty certificate.");
						}

						if (certificate == null)
						{
							byte[] serialized = cert2.SignedData.i.i;
							if (BytesEqual(serialized, serialBytes))
							{
								certificate = cert2;
								certBytes = certificate.Encode();
							}
						}
						else
						{
							collected.Add(new CertificateRecord(cert2.Encode()));
						}
					}

					if (certificate == null)
					{
						throw new ParseException(201, "Could not find a certificate matching the signature. The expected certificate's serial number is: " + signerSerialNumber + ".");
					}
				}


				RsaPublicKeyParser publicKey = (RsaPublicKeyParser)certificate.SignedData.s.G;
				// Undoing the PKCS#1 padding with the public key yields the DER DigestInfo the
				// signer encrypted.
				byte[] decryptedDigest = (byte[])RsaPkcs1Padding.Decrypt(encryptedDigestData, publicKey.Modulus.i, publicKey.Exponent.i);

// Digest Algorithm OID Translational Map
// SHA-1 -> 1.3.14.3.2.26
// SHA-256 -> 2.16.840.1.101.3.4.2.1
// SHA-384 -> 2.16.840.1.101.3.4.2.2
// SHA-512 -> 2.16.840.1.101.3.4.2.3
// SHA-224 -> 2.16.840.1.101.3.4.2.4
// MD5 -> 1.2.840.113549.2.5
				if (hashAlg.i.b == "1.2.840.113549.2.5")
				{
					messageHolder.digestAlgorithm = "md5";
					messageHolder.signedDigest = md5;
				}
				else if (hashAlg.i.b == "1.3.14.3.2.26")
				{
					messageHolder.digestAlgorithm = "sha1";
					messageHolder.signedDigest = sha1;
				}
				else if (hashAlg.i.b == "2.16.840.1.101.3.4.2.1")
				{
					messageHolder.digestAlgorithm = "sha-256";
					messageHolder.signedDigest = sha256;
				}
				else if (hashAlg.i.b == "2.16.840.1.101.3.4.2.2")
				{
					messageHolder.digestAlgorithm = "sha-384";
					messageHolder.signedDigest = sha384;
				}
				else if (hashAlg.i.b == "2.16.840.1.101.3.4.2.3")
				{
					messageHolder.digestAlgorithm = "sha-512";
					messageHolder.signedDigest = sha512;
				}
				else if (hashAlg.i.b == "2.16.840.1.101.3.4.2.4")
				{
					messageHolder.digestAlgorithm = "sha-224";
					messageHolder.signedDigest = sha224;
				}

				// Copy of the content digest chosen above by algorithm OID.
				byte[] newDigest = EncodingHelper.CopyBytes(messageHolder.signedDigest);

				byte[] calcdigest = null;
				// Without signed attributes, the signature covers the content digest itself.
				if (!signerInfo.SignedAttributes.lengthKnown)
				{
					calcdigest = newDigest;
				}
				else
				{
					// With signed attributes, the signature covers their DER encoding; the first
					// byte becomes 0x31, the SET OF tag, because the encoded form carries the
					// implicit context tag instead.
					byte[] derHolder = signerInfo.SignedAttributes.Encode();
					derHolder[0] = (byte)(0x31);

					calcdigest = ComputeDigest(derHolder, hashAlg.i.b);

					bool found = false;
					for (int count = 0; count < signerInfo.SignedAttributes.GetChildCount(); ++count)
					{
						// The messageDigest attribute must hold exactly one value, whose octets
						// must equal the content digest.
						if (((MacData)signerInfo.SignedAttributes.GetChild(count)).Version.b == "1.2.840.113549.1.9.4")
						{
							AttributeSetCodec octets = (AttributeSetCodec)((MacData)signerInfo.SignedAttributes.GetChild(count)).Data;
							if ((octets.GetChildCount() != 1))
							{
								throw new ParseException(196, "Could not find Message Digest in authenticatedAttributes.");
							}

							BerElement val = (BerElement)octets.GetChild(0);
							OctetString2 oct = new OctetString2();
							oct.DecodeExact(val.Encode());
							if (!BytesEqual(oct.content, newDigest))
							{
								throw new ParseException(196, "Message digest mismatch in signature.");
							}
							found = true;
						}
						else if (((MacData)signerInfo.SignedAttributes.GetChild(count)).Version.b == "1.2.840.113549.1.9.15")
						{
							// The smimeCapabilities attribute is optional and only fills the
							// capabilities text.
							AttributeSetCodec smime = (AttributeSetCodec)((MacData)signerInfo.SignedAttributes.GetChild(count)).Data;
							if (smime.GetChildCount() >= 1)
							{
								BerElement val = (BerElement)smime.GetChild(0);
								messageHolder.capabilities = ParseCapabilities(val.content);
							}
						}
					}

					// Signed attributes without a messageDigest attribute are rejected.
					if (!found)
					{
						throw new ParseException(196, "Unable to find message digest in signature.");
					}
				}

				AlgorithmWithParameters decrypted = new AlgorithmWithParameters();
				// Takes the digest bytes from the decoded DigestInfo, to be compared with the
				// computed digest.
				decrypted.DecodeExact(decryptedDigest);
				byte[] encryptedDigest = decrypted.Parameters.i;

				if (!BytesEqual(calcdigest, encryptedDigest))
				{
					throw new ParseException(196, "Signature is not valid!");
				}

				// The returned certificate comes from the store's bytes or from the matching
				// embedded certificate's encoding.
				messageHolder.certificate = new CertificateRecord(certBytes);
				return messageHolder;
			}
			catch (Exception e)
			{
				// A ConnectionException keeps its code and description; other exceptions become
				// code 196 with their text.
				if (e is ConnectionException)
				{
					ConnectionException j = (ConnectionException)e;
					throw new ParseException(j, j.ReadErrorCode(), j.Describe());
				}
				else
				{
					throw new ParseException(e, 196, ConnectionException.GetExceptionText(e));
				}
			}
		}

		/// <summary>
		/// Reads concatenated BER elements from the attribute value, maps each one's OID to an
		/// algorithm name and returns the distinct names joined by commas; empty input gives an
		/// empty string.
		/// </summary>
		private static string ParseCapabilities(byte[] tblob)
		{
			ElementList attn = new ElementList();

			while (tblob.Length > 0)
			{
				BerCodec skippable = new BerCodec(tblob);
				skippable.ReadHeader();

				// Stops at the first element without bit 16 set in the value GetVersion returns,
				// or at one that runs past the remaining bytes.
				if ((skippable.GetVersion() & 16) != 16)
				{
					break;
				}
				if (skippable.GetPosition() + skippable.contentLength > tblob.Length)
				{
					break;
				}

				// Splits off one whole element, header plus content, and keeps the rest for the
				// next pass.
				byte[] skip = new byte[skippable.GetPosition() + skippable.contentLength];
				byte[] remainder = new byte[tblob.Length - skip.Length];

				UtilityHelpers.CopyArray(tblob, 0, skip, 0, skip.Length);
				UtilityHelpers.CopyArray(tblob, skip.Length, remainder, 0, remainder.Length);
				tblob = remainder;

				skippable = new BerCodec(skip);
				skippable.TruncateToValue();
				string seq = skippable.ReadObjectIdString();

				string oid = CryptoKeyCodec.MapOidToAlgorithmName(seq);
				bool found = false;
				// Duplicates are skipped, so two entries naming the same algorithm yield one name.
				for (int count = 0; count < attn.GetCount(); ++count)
				{
					if (object.Equals(attn.GetItem(count), oid))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					attn.Add(oid);
				}
			}

			string ret = "";
			for (int count = 0; count < attn.GetCount(); ++count)
			{
				if (count == 0)
				{
					ret = ret + attn.GetItem(count);
				}
				else
				{
					ret = ret + "," + attn.GetItem(count);
				}
			}

			return ret;
		}

		/// <summary>
		/// Receives signed content, hashes it and passes it on to the content sink.
		/// </summary>
		public void Write(byte[] data, int offset, int length)
		{
			// Batches content: if the held bytes plus the new ones would reach 65536, both are
			// hashed and forwarded as one array and the buffer empties. For example, 65000 held
			// plus 600 new flushes 65600 bytes, while 100 plus 200 just leaves 300 held.
			if ((pendingLength + length) >= pendingBuffer.Length)
			{
				byte[] old_buffer = new byte[pendingLength + length];
				UtilityHelpers.CopyArray(pendingBuffer, 0, old_buffer, 0, pendingLength);
				UtilityHelpers.CopyArray(data, offset, old_buffer, pendingLength, length);
				UpdateDigests(old_buffer, 0, old_buffer.Length);

				certState.Signing.WriteCompressedLayer(old_buffer, 0, old_buffer.Length);
				pendingLength = 0;
			}
			else
			{
				UtilityHelpers.CopyArray(data, offset, pendingBuffer, pendingLength, length);
				pendingLength += length;
			}
		}

		/// <summary>
		/// Find the micalg and boundary parameters of the Content-Type header.
		/// </summary>
		/// <param name="headers">The message headers.</param>
		/// <param name="out_micalg">Array where micalg is stored.</param>
		/// <param name="out_boundary">Array where multipart boundary is stored</param>
		private void ParseContentType(string headers, string[] out_micalg, string[] out_boundary)
		{
			// The outputs start empty so the checks below can tell which values are still missing.
			out_micalg[0] = "";
			out_boundary[0] = "";

			ElementList parameters = new ElementList();
			MessageParser2.ParseLines(parameters, headers);

			// Find the boundary and look at the Content-Type information
			for (int count = 0; count < parameters.GetCount(); ++count)
			{
				TextAccumulator2 header = (TextAccumulator2)parameters.GetAt(count);
				if (header.Matches("Content-Type") == true)
				{
					// Later Content-Type headers only fill values that are still empty, and the
					// loop stops once both are found.
					if ((out_micalg[0].Length == 0) || (out_boundary[0].Length == 0))
					{
						string contenttype = header.GetBuffer();
						int splitter = contenttype.IndexOf(';');
						// Parameters follow the first ';'; a header without one, or starting with
						// one, yields nothing.
						if (splitter > 0)
						{
							ElementList parameterHolder = (ElementList)ParamEntry.ParseList(EncodingHelper.SubstringFrom(contenttype, splitter + 1).Trim());
							if (out_micalg[0].Length == 0)
							{
								out_micalg[0] = ParamEntry.FindValue(parameterHolder, "micalg");
							}
							if ((out_boundary[0].Length == 0))
							{
								out_boundary[0] = ParamEntry.FindValue(parameterHolder, "boundary");
							}
						}
					}
					if ((out_micalg[0].Length > 0) && (out_boundary[0].Length > 0))
					{
						break;
					}
				}
			}
		}


		/// <summary>
		/// Special method to help determine if byte-arrays are equal.
		/// </summary>
		/// <param name="a">Byte-array a.</param>
		/// <param name="b">Byte-array b.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public static bool BytesEqual(byte[] a, byte[] b)
		{
			// Two null arrays count as equal; otherwise the lengths must match and bytes are
			// compared in order, stopping at the first difference.
			if ((a == null) && (b == null))
				return true;

			if ((a == null) || (b == null))
				return false;

			if (a.Length != b.Length)
				return false;

			for (int count = 0; count < a.Length; ++count)
			{
				if (a[count] != b[count])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Compute the message digest for the given data using the requested digest algorithm.
		/// </summary>
		/// <param name="data">Byte array containing the data to calculate the digest on.</param>
		/// <param name="mesgDigest">OID of the digest algorithm to use.</param>
		/// <returns>Byte array containing the result of the digest calculation.</returns>
		/// <exception cref="ConnectionException">If the digest could not be computed.</exception>
		private static byte[] ComputeDigest(byte[] data, string mesgDigest)
		{
			// Maps a digest OID to the hash name that Hasher takes; unknown OIDs fail with code
			// 220.
			string objIdentifier = "";

			if (mesgDigest == "1.2.840.113549.2.5") // MD5
				objIdentifier = "md5";
			else if (mesgDigest == "1.3.14.3.2.26") // SHA-1
				objIdentifier = "sha1";
			else if (mesgDigest == "2.16.840.1.101.3.4.2.1") // SHA-256
				objIdentifier = "sha-256";
			else if (mesgDigest == "2.16.840.1.101.3.4.2.2") // SHA-384
				objIdentifier = "sha-384";
			else if (mesgDigest == "2.16.840.1.101.3.4.2.3") // SHA-512
				objIdentifier = "sha-512";
			else if (mesgDigest == "2.16.840.1.101.3.4.2.4") // SHA-224
				objIdentifier = "sha-224";
			else
				throw new ConnectionException(220, "Unable to compute message digest.");

			try
			{
				byte[] result = Hasher.ComputeHashOf(objIdentifier, data);
				return result;
			}
			catch (CryptographicException e)
			{
				throw new ConnectionException(e);
			}
		}

		/// <summary>
		/// Prepares the signature part for parsing, depending on whether its first
		/// 5000 bytes hold only text characters.
		/// </summary>
		/// <param name="senderDigest">The signature part.</param>
		/// <returns>The bytes to parse.</returns>
		private static byte[] DecodeSignatureBytes(byte[] senderDigest)
		{
			// Scans at most the first 5000 bytes; any byte outside '+' through 'z' other than
			// space, CR, LF or tab marks the part as binary, and it is returned as a copy;
			// otherwise the part is passed to ToPemBytes as text.
			int len = 5000;
			if (senderDigest.Length < 5000)
			{
				len = senderDigest.Length;
			}

			for (int count = 0; count < len; ++count)
			{
				if (((senderDigest[count] < 43) && (senderDigest[count] != 32)
					&& (senderDigest[count] != 13) && (senderDigest[count] != 10) && (senderDigest[count] != 9))
					|| (senderDigest[count] > 122))
				{
					return EncodingHelper.CopyBytes(senderDigest);
				}
			}

			return EncodingHelper.ToPemBytes(senderDigest);
		}



		/// <summary>
		/// Method to write data to all the initialized buffers.
		/// </summary>
		/// <param name="buffer">Data to write.</param>
		private void UpdateDigests(byte[] buffer)
		{
			UpdateDigests(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Method to write data to all the initialized buffers.
		/// </summary>
		/// <param name="buffer">Data to write.</param>
		/// <param name="offset">The offset to start taking data from.</param>
		/// <param name="length">The amount of data to take from offset.</param>
		private void UpdateDigests(byte[] buffer, int offset, int length)
		{
			// Feeds the same bytes to every digest that was created, so all of them stay in step;
			// any failure becomes code 220.
			try
			{
				if (md5Hash != null)
				{
					md5Hash.TransformBlock(buffer, offset, length, buffer, 0);
				}

				if (sha1Hash != null)
				{
					sha1Hash.TransformBlock(buffer, offset, length, buffer, 0);
				}


				if (certState.PrimaryHash != null)
				{
					certState.PrimaryHash.TransformBlock(buffer, offset, length, buffer, 0);
				}

				if (sha384Hash != null)
				{
					sha384Hash.TransformBlock(buffer, offset, length, buffer, 0);
				}

				if (certState.SecondaryHash != null)
				{
					certState.SecondaryHash.TransformBlock(buffer, offset, length, buffer, 0);
				}

				if (certState.TertiaryHash != null)
				{
					certState.TertiaryHash.TransformBlock(buffer, offset, length, buffer, 0);
				}
			}
			catch (Exception)
			{
				throw new ConnectionException(220, "Unable to calculate message digest.");
			}
		}

		/// <summary>
		/// Finish calculating the hash for the digest.
		/// </summary>
		/// <param name="digest">The digest engine to call in order to finish the hash.</param>
		/// <returns>The hash produced by digest.</returns>
		private byte[] FinishDigest(HashAlgorithm digest)
		{
			// Returns null for a digest that was never created; otherwise closes it with an empty
			// final block and reads the hash.
			if (digest == null)
			{
				return null;
			}

			try
			{
				byte[] buffer = new byte[0];
				digest.TransformFinalBlock(buffer, 0, 0);
			}
			catch (Exception)
			{
				throw new ConnectionException(220, "Unable to calculate message digest.");
			}

			return CryptoHelper.GetHashValue(digest);
		}

		/// <summary>
		/// Converts all line endings to CRLF.
		/// </summary>
		/// <param name="data">The content to convert.</param>
		/// <returns>The converted content.</returns>
		private static byte[] Canonicalize(byte[] data)
		{
			// Null and empty input are returned unchanged.
			if (data == null || data.Length == 0)
			{
				return data;
			}

			ByteBuffer5 buffer = new ByteBuffer5();
			buffer.SetBytes(data);
			// Bare LF becomes CRLF first, which turns existing CRLF into CR CR LF; the second pass
			// folds those back, so a CR LF b LF c ends as a CR LF b CR LF c.
			buffer.ReplaceAll(SessionBase.lfBytes, SessionBase.crLfBytes);
			buffer.ReplaceAll(new byte[] { 13, 13, 10 }, SessionBase.crLfBytes);
			return buffer.ToArray();
		}

		/// <summary>
		/// Holder with one Payload field and an empty constructor.
		/// </summary>
		internal sealed class SignerHolder
		{
			internal Bzip2InputStream Payload;

			internal SignerHolder()
			{
			}
		}
	}

}
