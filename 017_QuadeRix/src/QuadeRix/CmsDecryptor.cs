/*
 * Decrypts a CMS enveloped-data message that arrives in chunks, in binary or base64 text form, and
 * passes the plaintext to an IBlockSink. ProcessBlock detects the input format, decodes base64
 * when needed, and feeds the bytes to a ContentInfoParser built with this object. Write buffers
 * ciphertext and, on its first call, runs InitializeDecryptor. That method reads the parsed
 * header, finds the RecipientInfo matching one of the held certificates, unwraps the content key
 * with RSA and creates the symmetric decryptor. Finish flushes the buffers and decrypts the
 * withheld last block. The calls share the leftover, state.Buffer and pendingBlock buffers, so
 * they must run in order: ProcessBlock/Write, then Finish.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using static MelmeTro.help.mft.pg_upgradeimport_rst;

namespace QuadeRix
{
	internal sealed class CmsDecryptor : IBlockWriter2
	{
		/// <summary>
		/// ProcessBlock collects input in state.Options until at least this many bytes exist before
		/// checking the format; for example, chunks of 200, 200 and 200 bytes return 0, 0, and then
		/// the whole 600 bytes are processed.
		/// </summary>
		private const int BufferThreshold = 512;

		/// <summary>
		/// Receives plaintext from TransformBlocks and from Finish.
		/// </summary>
		private IBlockSink output;
		/// <summary>
		/// Maps attribute OIDs to short labels in the issuer strings built by MatchIssuerName; an
		/// OID not in the map keeps its dotted form.
		/// </summary>
		protected internal Hashtable OidNameMap;
		/// <summary>
		/// Count of valid bytes in pendingBlock, from 1 to the cipher's block size once
		/// TransformBlocks has run.
		/// </summary>
		private int pendingLength;
		/// <summary>
		/// Last ciphertext block, held back from TransformBlock so that Finish can pass it to
		/// TransformFinalBlock, which strips the PKCS7 padding; it is allocated in
		/// InitializeDecryptor.
		/// </summary>
		private byte[] pendingBlock;
		/// <summary>
		/// Decoded input that state.Header.Decode has not consumed yet; it is placed before the
		/// next chunk.
		/// </summary>
		private byte[] leftover;
		/// <summary>
		/// When non-empty, this is the first choice for the recipient identity in
		/// InitializeDecryptor, ahead of recName and the held certificates.
		/// </summary>
		private string recipientCert;
		/// <summary>
		/// Scratch buffer that TransformBlocks resets and refills on each call.
		/// </summary>
		private ByteBuffer5 workBuffer;
		private CryptoState state;

		#region Constructors

		/// <summary>
		/// Takes rec as the first candidate certificate. Throws 222 when rec is null or has no
		/// private key, and 201 when recCert, recName and rec's friendly name are all empty,
		/// because no recipient could be identified.
		/// </summary>
		internal CmsDecryptor(IFileErrorSink errorSink, IBlockSink sink, CertificateRecord rec, string recCert, string recName)
		{
			state = new CryptoState();
			state.Context = new ElementList();
			state.Transform = null;
			OidNameMap = new Hashtable();
			pendingLength = 0;
			pendingBlock = null;
			leftover = new byte[0];
			state.Offset = 0;
			// Ciphertext buffer used by Write; nothing is decrypted until it would fill or Finish
			// runs.
			state.Buffer = new byte[65536];
			// True until ProcessBlock has checked the input format; ProcessBlock then sets it to
			// false.
			state.IsFinal = true;
			state.Options = new ByteBuffer5();
			state.Output = null;
			workBuffer = new ByteBuffer5();
			state.Mode = errorSink;
			output = sink;
			state.Context.Clear();
			state.Context.Add(rec);
			// The parser gets this object; Finish checks its finished flag, and
			// InitializeDecryptor reads its ContentHandler.
			state.Header = new ContentInfoParser(this);
			this.recipientCert = recCert;
			state.Source = recName;

			// Build subject map
			OidNameMap["1.2.840.113549.1.9.1"] = "E";   //	EmailAddress
			OidNameMap["2.5.4.3"] = "CN";               //	CommonName
			OidNameMap["2.5.4.6"] = "C";                //	CountryName
			OidNameMap["2.5.4.7"] = "L";                //	LocalityName
			OidNameMap["2.5.4.8"] = "S";                //	StateOrProvinceName
			OidNameMap["2.5.4.9"] = "STREET";           //	Street
			OidNameMap["2.5.4.10"] = "O";               //	OrganizationName
			OidNameMap["2.5.4.11"] = "OU";              //	OrganizationalUnitName
			OidNameMap["2.5.4.12"] = "T";               // Title
			OidNameMap["2.5.4.17"] = "PostalCode";    //	PostalCode

			// Check if we have a digital id
			if (rec == null || !rec.HasPrivateKey())
			{
				throw new ConnectionException(222, "No digital id was specified.");
			}

			// The friendly name is the value that InitializeDecryptor parses as a hexadecimal
			// serial number.
			string recSerial = rec.GetFriendlyName();
			if (((recCert == null) || (recCert.Length == 0)) && ((recName == null) || (recName.Length == 0)) &&
				((recSerial == null) || (recSerial.Length == 0)))
			{
				throw new ConnectionException(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
			}
		}

		#endregion

		/// <summary>
		/// Each added certificate becomes another candidate in the serial-number search of
		/// InitializeDecryptor.
		/// </summary>
		public void AddRecipient(CertificateRecord rec)
		{
			state.Context.Add(rec);
		}

		/// <summary>
		/// Returns the content-encryption algorithm OID that InitializeDecryptor stores; it is null
		/// before then.
		/// </summary>
		public string GetContentType()
		{
			return state.Label;
		}

		/// <summary>
		/// The return value counts bytes consumed from leftover plus the decoded new input, not
		/// from outData; it is 0 while the first 512 bytes are still being gathered.
		/// </summary>
		public int ProcessBlock(byte[] outData, int outOffset, int outLen)
		{
			if (state.IsFinal)
			{
				if (state.Options != null)
				{
					state.Options.AppendRange(outData, outOffset, outLen);
					if (state.Options.Length() < BufferThreshold)
						return 0;

					outData = state.Options.ToArray();
					outOffset = 0;
					outLen = outData.Length;
					state.Options = null;
				}

				// Text input selects a Base64Decoder, which stays in state.Output and decodes
				// every later chunk as well.
				if (SmimeReader.IsTextContent(outData, outOffset, outLen))
				{
					state.Output = new Base64Decoder();
				}
				state.IsFinal = false;
			}

			if (state.Output != null)
			{
				outData = state.Output.Decode(outData, outOffset, outLen);
				outOffset = 0;
				outLen = outData.Length;
			}

			// Example: 10 leftover bytes plus 100 new bytes give 110; if the parser consumes 90,
			// the remaining 20 become the new leftover.
			byte[] combined = new byte[leftover.Length + outLen];
			Array.Copy(leftover, 0, combined, 0, leftover.Length);
			Array.Copy(outData, outOffset, combined, leftover.Length, outLen);
			int consumed = state.Header.Decode(combined, 0);
			leftover = new byte[combined.Length - consumed];
			Array.Copy(combined, consumed, leftover, 0, combined.Length - consumed);
			return consumed;
		}

		/// <summary>
		/// The first call needs the header already parsed, because InitializeDecryptor reads it.
		/// Example: with Offset 65000 and outLen 600, 65600 ≥ 65536, so all 65600 bytes go to
		/// TransformBlocks and Offset resets to 0.
		/// </summary>
		public void Write(byte[] outData, int outOffset, int outLen)
		{
			if (state.Transform == null)
			{
				InitializeDecryptor();
			}

			if (state.Offset + outLen >= state.Buffer.Length)
			{
				byte[] combined = new byte[state.Offset + outLen];
				Array.Copy(state.Buffer, 0, combined, 0, state.Offset);
				Array.Copy(outData, outOffset, combined, state.Offset, outLen);
				TransformBlocks(combined, 0, combined.Length);
				state.Offset = 0;
			}
			else
			{
				Array.Copy(outData, outOffset, state.Buffer, state.Offset, outLen);
				state.Offset += outLen;
			}
		}

		/// <summary>
		/// Input shorter than 512 bytes is still in state.Options, so it is pushed through
		/// ProcessBlock first. Buffered ciphertext is then transformed, the header must be complete
		/// (447), and finally the withheld block is decrypted.
		/// </summary>
		public void Finish()
		{
			// First flush out all changes, if any
			if (state.IsFinal && state.Options != null && state.Options.Length() > 0)
			{
				byte[] outData = state.Options.ToArray();
				state.Options = null;
				ProcessBlock(outData, 0, outData.Length);
			}

			if (state.Offset > 0)
			{
				TransformBlocks(state.Buffer, 0, state.Offset);
			}

			if (!state.Header.finished)
			{
				throw new FetchException(447, "No more data.");
			}

			byte[] tmp = null;
			try
			{
				// Any exception here, such as a padding error, becomes error 192.
				tmp = state.Transform.TransformFinalBlock(pendingBlock, 0, pendingLength);
			}
			catch (Exception)
			{
				throw new FetchException(192, "Could not decode message.");
			}
			output.WriteEncrypted(tmp, 0, tmp.Length);
		}

		#region Helpers

		/// <summary>
		/// Within one RDN, every attribute value must occur as a substring of issuerName; the
		/// result is true if any RDN matches fully, and an RDN with no attributes never matches.
		/// Each "type=value" is put in front of matched[0], so CN=A followed by O=B gives "O=B,
		/// CN=A".
		/// </summary>
		private static bool MatchIssuerName(string issuerName, TbsCodec issuerAndSerial, Hashtable names, string[] matched)
		{
			bool result = false;
			ArrayList rdns = issuerAndSerial.HeaderCodec.q.Children;
			for (int i = 0; i < ((ElementList)rdns).GetCount(); i++)
			{
				RdnSequenceCodec rdn = (RdnSequenceCodec)((ElementList)rdns).GetItem(i);
				ArrayList attributes = rdn.Children;
				bool rdnMatched = ((ElementList)attributes).GetCount() > 0;
				for (int j = 0; j < ((ElementList)attributes).GetCount(); j++)
				{
					AlgorithmEnvelopeCodec attribute = (AlgorithmEnvelopeCodec)((ElementList)attributes).GetItem(j);
					string type = attribute.IdentifierCodec.b;
					string val;
					// Tag 30 (BMPString) holds UTF-16 big-endian text; other string types use the
					// default decoding.
					if (attribute.ContentCodec.tag == 30)
					{
						val = EncodingHelper.DecodeWithCharset(attribute.ContentCodec.content, "UTF-16BE");
					}
					else
					{
						val = EncodingHelper.DecodeBytesToText(attribute.ContentCodec.content);
					}

					if (issuerName.IndexOf(val) == -1)
					{
						rdnMatched = false;
					}

					if (names[type] != null)
					{
						type = (string)names[type];
					}
					matched[0] = String.Concat(type, "=", val, matched[0].Length > 0 ? String.Concat(", ", matched[0]) : matched[0]);
				}
				result |= rdnMatched;
			}
			return result;
		}

		/// <summary>
		/// Every exception, including the ConnectionExceptions thrown inside, is rethrown as
		/// FetchException 192 with the original text appended.
		/// </summary>
		private void InitializeDecryptor()
		{
			string issuerName = "";
			BigNumber serialNumber = null;
			CertificateRecord digitalId;

			try
			{
				// recipientCert is loaded as kind 7 and recName as kind 6. The value from
				// GetSerialNumber serves as the issuer text, and GetFriendlyName is parsed as a
				// hexadecimal serial.
				if ((recipientCert != null) && (recipientCert.Length > 0))
				{
					digitalId = new CertificateRecord(7, recipientCert, "", "*");
					issuerName = digitalId.GetSerialNumber();
					serialNumber = new BigNumber(digitalId.GetFriendlyName(), 16);
				}
				else if ((state.Source != null) && (state.Source.Length > 0))
				{
					digitalId = new CertificateRecord(6, state.Source, "", "*");
					issuerName = digitalId.GetSerialNumber();
					serialNumber = new BigNumber(digitalId.GetFriendlyName(), 16);
				}
				else
				{
					// With no explicit identity, this only checks that some held certificate has a
					// serial; matching happens in the loop below.
					bool noSerial = true;
					for (int i = 0; noSerial && i < state.Context.GetCount(); i++)
					{
						digitalId = (CertificateRecord)state.Context.GetItem(i);
						noSerial = String.IsNullOrEmpty(digitalId.GetFriendlyName());
					}
					if (noSerial)
					{
						throw new ConnectionException(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
					}
				}

				// Check that this is in fact encrypted data.
				if (!(state.Header.ContentHandler.inner is EncryptedDataCodec))
				{
					throw new ConnectionException(193, "Data is not encrypted data!");
				}
				EncryptedDataCodec envelopedData = (EncryptedDataCodec)state.Header.ContentHandler.inner;

				if (!envelopedData.PrivateKeyInfo.R.b.Contains("1.2.840.113549.1.7.1"))
				{
					throw new ConnectionException(193, "Unrecognized encrypted content type.");
				}

				state.Label = envelopedData.PrivateKeyInfo.G.i.b;
				// Accepted OIDs, chosen by substring: 3DES, RC2, RC4, DES and three AES variants.
				if (!(state.Label.Contains("1.2.840.113549.3.7") || state.Label.Contains("1.2.840.113549.3.2") ||
					state.Label.Contains("1.2.840.113549.3.4") || state.Label.Contains("1.3.14.3.2.7") ||
					state.Label.Contains("2.16.840.1.101.3.4.1.2") || state.Label.Contains("2.16.840.1.101.3.4.1.22") ||
					state.Label.Contains("2.16.840.1.101.3.4.1.42")))
				{
					throw new ConnectionException(194, "Unrecognized encryption algorithm.");
				}

				// Then grab the initialization vector (if it exists)
				object parameters = envelopedData.PrivateKeyInfo.G.k;
				byte[] iv = null;
				// 3DES, DES and AES carry the IV directly as the parameter content. RC2 parameters
				// are re-encoded and parsed for their IV. RC4 leaves iv null.
				if (state.Label.Contains("1.2.840.113549.3.7") || state.Label.Contains("1.3.14.3.2.7") ||
					state.Label.Contains("2.16.840.1.101.3.4.1"))
				{
					iv = ((BerElement)parameters).content;
				}
				else if (state.Label.Contains("1.2.840.113549.3.2"))
				{
					byte[] encoded = ((BerElement)parameters).Encode();
					Rc2KeyCodec rc2Params = new Rc2KeyCodec();
					rc2Params.DecodeExact(encoded);
					iv = rc2Params.IvCodec.content;
				}

				if (state.Label.Contains("2.16.840.1.101.3.4.1") && iv.Length != 16)
				{
					throw new ConnectionException(192, "Length of initialization vector must be 16.");
				}
				// Every algorithm except RC4 and AES needs an 8-byte IV.
				if (!state.Label.Contains("1.2.840.113549.3.4") && !state.Label.Contains("2.16.840.1.101.3.4.1") && iv.Length != 8)
				{
					throw new ConnectionException(192, "Length of initialization vector must be 8.");
				}

				if (envelopedData.EncryptedAttributes.GetChildCount() == 0)
				{
					throw new ConnectionException(192, "No RecipientInfos specified!");
				}

				SignedInfoCodec recipientInfo = null;
				int recipientIndex = -1;
				int certIndex = -1;
				string issuerNameString = "";

				// Only use a recipient info if both serial number and issuer match
				for (int index = 0; index < envelopedData.EncryptedAttributes.GetChildCount(); index++)
				{
					SignedInfoCodec info = (SignedInfoCodec)envelopedData.EncryptedAttributes.GetChild(index);
					byte[] serialBytes = info.SignedAlgorithm.BodyCodec.content;
					byte[] ks = new BigNumber(1, serialBytes).ToByteArray();
					// An odd-length hex string gets a leading zero, so "abc" becomes "0abc" in
					// reports and messages.
					string ksHexStr = new BigNumber(1, serialBytes).ToString(16).Trim();
					if (ksHexStr.Length % 2 == 1)
					{
						ksHexStr = "0" + ksHexStr;
					}

					string[] arr = new string[1];
					arr[0] = "";
					bool foundSerial = false;
					bool foundRecipient = false;

					// An explicit serial from recipientCert or recName is tried first. Otherwise
					// each held certificate is tried, and issuerName is updated at every serial
					// match; the search stops at the first certificate whose issuer also matches.
					if (serialNumber != null && ByteArraysEqual(ks, serialNumber.ToByteArray()))
					{
						foundSerial = true;
						foundRecipient = MatchIssuerName(issuerName, info.SignedAlgorithm, OidNameMap, arr);
						recipientIndex = index;
						certIndex = state.Context.GetCount() - 1;
					}
					else
					{
						for (int i = 0; i < state.Context.GetCount(); i++)
						{
							digitalId = (CertificateRecord)state.Context.GetItem(i);
							string recInfoSerial = digitalId.GetFriendlyName();
							if (!String.IsNullOrEmpty(recInfoSerial))
							{
								serialNumber = new BigNumber(recInfoSerial, 16);
								if (ByteArraysEqual(ks, serialNumber.ToByteArray()))
								{
									foundSerial = true;
									recipientIndex = index;
									certIndex = i;
									issuerName = digitalId.GetSerialNumber();
									foundRecipient = MatchIssuerName(issuerName, info.SignedAlgorithm, OidNameMap, arr);
									if (foundRecipient)
									{
										break;
									}
								}
							}
						}
					}

					// Read the issuer name for the error report
					if (String.IsNullOrEmpty(arr[0]))
					{
						foundRecipient = MatchIssuerName(issuerName, info.SignedAlgorithm, OidNameMap, arr);
					}

					if (state.Mode != null)
					{
						state.Mode.ReportMessage(arr[0], ksHexStr, state.Label);
					}

					// Only a match on both serial and issuer ends the search early; otherwise the
					// entry is added to the error text.
					if (foundSerial && foundRecipient)
					{
						recipientInfo = info;
						break;
					}

					issuerNameString = String.Concat(issuerNameString, "\r\nRecipient SerialNumber: ", ksHexStr, ";  ");
					issuerNameString = String.Concat(issuerNameString, "Recipient Issuer: ", arr[0], "");
				}

				// A serial match without an issuer match is still used; recipientIndex then holds
				// the last such entry.
				if (recipientInfo == null && recipientIndex != -1)
				{
					recipientInfo = (SignedInfoCodec)envelopedData.EncryptedAttributes.GetChild(recipientIndex);
				}

				if (recipientInfo == null)
				{
					string issueMessage = String.Concat("This certificate cannot be used to " +
						"decrypt this message. The message can be decrypted with " +
						"one of the following certificates:", issuerNameString);

					if (state.Mode != null)
					{
						state.Mode.OnResult(201, issueMessage);
					}
					throw new ConnectionException(201, "This certificate cannot be used to decrypt this message. Check the error event for more detailed information.");
				}

				// Decrypt the encoded secret key
				byte[] encryptedContent = recipientInfo.SignedExtra.content;
				CertificateRecord recInfo = (CertificateRecord)state.Context.GetItem(certIndex);
				byte[] secretKey = null;

				// rsaEncryption is unwrapped with PKCS#1 v1.5 from the modulus and exponent.
				// RSAES-OAEP uses the exported private key, and true selects OAEP padding.
				if (recipientInfo.SignedSignature.i.b.Contains("1.2.840.113549.1.1.1"))
				{
					secretKey = RsaPkcs1Padding.Decrypt(encryptedContent, recInfo.GetRsaModulus(), recInfo.GetRsaExponent());
				}
				else if (recipientInfo.SignedSignature.i.b.Contains("1.2.840.113549.1.1.7"))
				{
					RsaOaepProvider rsaProvider = new RsaOaepProvider();
					rsaProvider.ImportParameters((RSAParameters)CryptoKeyCodec.ExportRsaPrivateKey(recInfo));
					secretKey = rsaProvider.Decrypt(encryptedContent, true);
				}
				else
				{
					throw new ConnectionException(194, String.Concat("Unrecognized secret key encryption algorithm (OID: ",
						recipientInfo.SignedSignature.i.b, "). Please use RSA."));
				}

				// Depending on the algorithm, use the appropriate decryption algorithm
				SymmetricAlgorithm symAlg = null;

				// 3DES and RC2 are matched by substring, DES and RC4 by exact OID, and AES by
				// prefix.
				if (state.Label.Contains("1.2.840.113549.3.7"))
					symAlg = CryptoHelper.CreateSymmetricAlgorithm("3des");
				else if (state.Label.Contains("1.2.840.113549.3.2"))
					symAlg = CryptoHelper.CreateSymmetricAlgorithm("rc2");
				else if (state.Label.Equals("1.3.14.3.2.7"))
					symAlg = CryptoHelper.CreateSymmetricAlgorithm("des");
				else if (state.Label.Equals("1.2.840.113549.3.4"))
					symAlg = CryptoHelper.CreateSymmetricAlgorithm("rc4");
				else if (state.Label.StartsWith("2.16.840.1.101.3.4.1"))
					symAlg = CryptoHelper.CreateSymmetricAlgorithm("aes");

				CryptoHelper.SetPadding(symAlg, PaddingMode.PKCS7);
				state.Transform = symAlg.CreateDecryptor(secretKey, iv);
				// pendingBlock is sized to one block, which matches the most bytes TransformBlocks
				// leaves in it.
				pendingBlock = new byte[state.Transform.InputBlockSize];
			}
			catch (Exception e)
			{
				string error = String.Concat("Unable to decrypt message: ", ConnectionException.GetExceptionText(e));
				throw new FetchException(192, error);
			}
		}

		// Convenient method to take the input byte array, plus any left over stuff from
		// the last pass and do the necessary transform cycle.
		private void TransformBlocks(byte[] outData, int outOffset, int outLen)
		{
			// Block size 8 example: 8 pending plus 20 new bytes make 28, so 4 are withheld and 24
			// transformed. With 32 bytes, a full block of 8 is withheld, so a final block always
			// remains for Finish.
			workBuffer.ResetCapacity();
			// Put any remaining data from last pass into the buffer
			workBuffer.AppendRange(pendingBlock, 0, pendingLength);
			workBuffer.AppendRange(outData, outOffset, outOffset + outLen);

			pendingLength = workBuffer.Length() % state.Transform.InputBlockSize;
			pendingLength = pendingLength > 0 ? pendingLength : state.Transform.InputBlockSize;

			// Save new bytes into pendingBlock
			int backStart = workBuffer.Length() - pendingLength;

			Array.Copy(workBuffer.ToArray(), backStart, pendingBlock, 0, pendingLength);

			byte[] tmpIn = new byte[backStart];
			int len = 0;

			try
			{
				// TransformBlock may return fewer bytes than it was given, so only len bytes are
				// written.
				len = state.Transform.TransformBlock(workBuffer.ToArray(), 0, backStart, tmpIn, 0);
			}
			catch (Exception e)
			{
				throw new FetchException(220,
					String.Concat("Unknown crypto error: ", ConnectionException.GetExceptionText(e)));
			}
			output.WriteEncrypted(tmpIn, 0, len);
		}

		#endregion

		#region Static Comparison methods

		// Convenient byte array comparison methods
		public static bool ByteArraysEqual(byte[] left, byte[] right)
		{
			// Check if both null or one is null.
			if ((left == null) && (right == null))
				return true;
			else if ((left == null) || (right == null))
				return false;

			// Different lengths return false.
			if (left.Length != right.Length)
				return false;

			// Now compare each element.
			for (int i = 0; i < left.Length; i++)
			{
				// Returns false at the first differing byte; arrays of different length never
				// reach this loop.
				if (left[i] != right[i])
					return false;
			}

			return true;
		}

		#endregion
	}
}
