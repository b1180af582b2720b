/*
 * Decrypts an S/MIME enveloped message as a stream and writes the plaintext to an output writer. W
 * takes raw message bytes, turns them from base64 if the first 512 bytes look like text, and hands
 * them to a ContentInfo parser that was built with this object as its sink. K takes the encrypted
 * content bytes. On its first call, K picks the matching RecipientInfo, unwraps the RSA session
 * key and builds a decryptor. It then decrypts the data in large batches. e must be called last:
 * it flushes what is still buffered and decrypts the final padded block.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace AS2Connector34y
{
	internal sealed class MessageDecryptor : DataSink
	{
		/// <summary>
		/// Parser for the enveloped structure. It is fed through W and handed this object as its
		/// data sink.
		/// </summary>
		private ContentInfo contentInfo;
		/// <summary>
		/// Maps standard X.500 attribute OIDs to short labels such as CN and OU, used when building
		/// readable issuer names.
		/// </summary>
		protected internal Hashtable oidNames;
		/// <summary>
		/// Number of bytes held back in cipher.KeyBytes for the next decrypt call or the final
		/// block.
		/// </summary>
		private int pendingLength;
		/// <summary>
		/// Bytes the parser has not consumed yet. They are put in front of the next chunk W
		/// receives.
		/// </summary>
		private byte[] remainder;
		/// <summary>
		/// Number of encrypted bytes waiting in the 64 KiB cipher.IvBytes buffer.
		/// </summary>
		private int bufferedCount;
		private bool firstChunk;
		/// <summary>
		/// Collects the first bytes so the text or binary check sees at least 512 bytes. It is set
		/// to null once the check has been done.
		/// </summary>
		private ByteBuffer headBuffer;
		private Base64Decoder base64Decoder;
		private string algorithmOid;
		private string recipientCertificate;
		private ContextBase context;
		private InsituReceiveFile.CipherContext cipher;

		internal MessageDecryptor(ContextBase context, IByteWriter output, Certificate certificate, string recipientStore, string recipientCertificate)
		{
			cipher = new InsituReceiveFile.CipherContext();
			cipher.Key = new SegmentArrayList();
			cipher.Iv = null;
			contentInfo = null;
			cipher.Transform = null;
			oidNames = new Hashtable();
			pendingLength = 0;
			cipher.KeyBytes = null;
			remainder = new byte[0];
			bufferedCount = 0;
			cipher.IvBytes = new byte[65536];
			firstChunk = true;
			headBuffer = new ByteBuffer();
			base64Decoder = null;
			this.recipientCertificate = "";
			cipher.Padding = new ByteBuffer();
			this.context = context;
			cipher.Iv = output;
			XmlNode.ClearList<ArrayList>(cipher.Key, 219, 143);
			nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(cipher.Key, certificate, 756, 647);
			contentInfo = new ContentInfo((DataSink)this);
			cipher.Mode = recipientStore;
			this.recipientCertificate = recipientCertificate;
			NetworkHelper.SetItem(oidNames, "1.2.840.113549.1.9.1", "E");
			NetworkHelper.SetItem(oidNames, "2.5.4.3", "CN");
			NetworkHelper.SetItem(oidNames, "2.5.4.6", "C");
			NetworkHelper.SetItem(oidNames, "2.5.4.7", "L");
			NetworkHelper.SetItem(oidNames, "2.5.4.8", "S");
			NetworkHelper.SetItem(oidNames, "2.5.4.9", "STREET");
			NetworkHelper.SetItem(oidNames, "2.5.4.10", "O");
			NetworkHelper.SetItem(oidNames, "2.5.4.11", "OU");
			NetworkHelper.SetItem(oidNames, "2.5.4.12", "T");
			NetworkHelper.SetItem(oidNames, "2.5.4.17", "PostalCode");
			// A certificate with a private key is required, because the session key is unwrapped
			// with it later.
			if (!(certificate != null && certificate.HasPrivateKey()))
			{
				throw new ConnectorException2(222, "No digital id was specified.");
			}
			string serial = certificate.GetSignatureAlgorithm();
			// The check passes when a recipient store or a recipient certificate string is given.
			// Only when both are empty must the certificate's GetSignatureAlgorithm string be
			// non-empty, because that string is later parsed as a hex serial number.
			bool usable = true;
			if (recipientStore == null || HashDeriveBytes.GetStringLength<string>(recipientStore, 'ȿ', 'Ȭ') == 0)
			{
				if (recipientCertificate == null || HashDeriveBytes.GetStringLength<string>(recipientCertificate, 'Ȳ', 'ȡ') == 0)
				{
					usable = serial != null && HashDeriveBytes.GetStringLength<string>(serial, 'Θ', '\u038B') != 0;
				}
			}
			if (!usable)
			{
				throw new ConnectorException2(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
			}
		}

		/// <summary>
		/// Passes another certificate to the same helper the constructor uses for cipher.Key.
		/// InitializeTransform searches these entries for a serial number that matches a
		/// RecipientInfo.
		/// </summary>
		public void O(Certificate certificate)
		{
			nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(cipher.Key, certificate, 948, 967);
		}

		/// <summary>
		/// Returns the content-encryption algorithm OID. It is null until K has run
		/// InitializeTransform.
		/// </summary>
		public string H()
		{
			return algorithmOid;
		}

		/// <summary>
		/// Returns the number of bytes the parser consumed from the remainder plus the new chunk.
		/// It returns 0 while it is still collecting the first 512 bytes.
		/// </summary>
		public int W(byte[] buffer, int offset, int count)
		{
			if (firstChunk)
			{
				if (headBuffer != null)
				{
					headBuffer.AppendRange(buffer, offset, count);
					if (headBuffer.GetLength() < 512)
					{
						return 0;
					}
					// The collected head replaces the current chunk, so the bytes are processed
					// once. Setting headBuffer to null stops further buffering.
					buffer = headBuffer.ToArray();
					offset = 0;
					count = buffer.Length;
					headBuffer = null;
				}
				if (As2Message.IsTextContent(buffer, offset, count))
				{
					base64Decoder = new Base64Decoder();
				}
				firstChunk = false;
			}
			if (base64Decoder != null)
			{
				buffer = base64Decoder.Decode(buffer, offset, count);
				offset = 0;
				count = buffer.Length;
			}
			// The parser may stop in the middle of a structure. The unconsumed tail is kept in
			// remainder and put in front of the next chunk.
			byte[] combined = new byte[remainder.Length + count];
			TimeUtilities.CopyArray(remainder, 0, combined, 0, remainder.Length);
			TimeUtilities.CopyArray(buffer, offset, combined, remainder.Length, count);
			int consumed = contentInfo.oc(combined, 0);
			remainder = new byte[combined.Length - consumed];
			TimeUtilities.CopyArray(combined, consumed, remainder, 0, combined.Length - consumed);
			return consumed;
		}

		/// <summary>
		/// Buffers encrypted content in the 65536-byte cipher.IvBytes array. It decrypts once the
		/// buffered bytes plus the new chunk would reach that size. For example, 65000 buffered
		/// plus 536 incoming gives 65536, which is not below the limit, so all 65536 bytes go to
		/// DecryptBlocks.
		/// </summary>
		public void K(byte[] buffer, int offset, int count)
		{
			if (cipher.Transform == null)
			{
				InitializeTransform();
			}
			if (bufferedCount + count < cipher.IvBytes.Length)
			{
				TimeUtilities.CopyArray(buffer, offset, cipher.IvBytes, bufferedCount, count);
				bufferedCount += count;
			}
			else
			{
				byte[] data = new byte[bufferedCount + count];
				TimeUtilities.CopyArray(cipher.IvBytes, 0, data, 0, bufferedCount);
				TimeUtilities.CopyArray(buffer, offset, data, bufferedCount, count);
				DecryptBlocks(data, 0, data.Length);
				bufferedCount = 0;
			}
		}

		/// <summary>
		/// Checks whether any RDN of the RecipientInfo's issuer has every attribute value found in
		/// the issuer string. An RDN fails as soon as one value returns -1 from the lookup.
		/// distinguishedName is a one-element array that works as an output parameter for the
		/// readable name.
		/// </summary>
		private static bool MatchIssuer(string issuer, CertificateSequenceEncoder sequence, Hashtable names, string[] distinguishedName)
		{
			bool matched = false;
			ArrayList rdns = sequence.TbsCertificate.F.aho;
			for (int rdnIndex = 0; rdnIndex < ((SegmentArrayList)(object)rdns).CountItems(); rdnIndex++)
			{
				RelativeDistinguishedNameEncoder rdn = (RelativeDistinguishedNameEncoder)((SegmentArrayList)(object)rdns).Get(rdnIndex);
				object attributes = rdn.aho;
				bool rdnMatched = (attributes as SegmentArrayList).CountItems() > 0;
				for (int attributeIndex = 0; attributeIndex < ((SegmentArrayList)attributes).CountItems(); attributeIndex++)
				{
					TrailerCodec attribute = (TrailerCodec)(attributes as SegmentArrayList).Get(attributeIndex);
					string type = attribute.Header.u;
					string value;
					// Tag 30 is the ASN.1 BMPString type, so the value is decoded as UTF-16BE.
					// Other types are turned straight into a string.
					if (attribute.Body.u == 30)
					{
						value = CertificateCodec.DecodeWithEncoding(attribute.Body.ahh, "UTF-16BE");
					}
					else
					{
						value = CertificateCodec.BytesToString(attribute.Body.ahh);
					}
					if (StringIndexer.b<string, string>(issuer, value, 93, 122) == -1)
					{
						rdnMatched = false;
					}
					if (NetworkHelper.GetItem((IDictionary)names, type) != null)
					{
						type = (string)NetworkHelper.GetItem((IDictionary)names, type);
					}
					// Each new "type=value" is put in front of the existing text. So C=US followed
					// by CN=X produces "CN=X, C=US".
					distinguishedName[0] = ConcatStrings(type, "=", value, HashDeriveBytes.GetStringLength<string>(distinguishedName[0], 'χ', 'ϔ') > 0 ? ContextHelper.JoinStrings<string, string>(", ", distinguishedName[0], '͗', '̞') : distinguishedName[0]);
				}
				matched |= rdnMatched;
			}
			return matched;
		}

		/// <summary>
		/// Runs on the first call to K, once the parser has read the envelope header. Any failure,
		/// including the ConnectorException2 errors thrown here, is rethrown as SocketCloser 192
		/// with a message that starts with "Unable to decrypt message: ".
		/// </summary>
		private void InitializeTransform()
		{
			string issuer = "";
			IntegerEncoder serial = null;
			try
			{
				// The recipient store string takes precedence over the recipient certificate
				// string. Either one supplies the expected issuer text and a serial parsed as base
				// 16. With neither, at least one certificate in cipher.Key must have a serial
				// string.
				if (cipher.Mode != null && HashDeriveBytes.GetStringLength<string>(cipher.Mode, '9', '*') > 0)
				{
					Certificate certificate = new Certificate(7, cipher.Mode, "", "*");
					issuer = certificate.GetThumbprint();
					serial = new IntegerEncoder(certificate.GetSignatureAlgorithm(), 16);
				}
				else if (recipientCertificate != null && HashDeriveBytes.GetStringLength<string>(recipientCertificate, '˽', 'ˮ') > 0)
				{
					Certificate certificate = new Certificate(6, recipientCertificate, "", "*");
					issuer = certificate.GetThumbprint();
					serial = new IntegerEncoder(certificate.GetSignatureAlgorithm(), 16);
				}
				else
				{
					bool allEmpty = true;
					for (int index = 0; allEmpty && index < cipher.Key.CountItems(); index++)
					{
						Certificate candidate = (Certificate)cipher.Key.Get(index);
						allEmpty = CertificateCodec.IsNullOrEmpty(candidate.GetSignatureAlgorithm());
					}
					if (allEmpty)
					{
						throw new ConnectorException2(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
					}
				}
				if (!((object)contentInfo.Content.anb is CertificateInfoEncoder))
				{
					throw new ConnectorException2(193, "Data is not encrypted data!");
				}
				CertificateInfoEncoder envelope = (CertificateInfoEncoder)(object)contentInfo.Content.anb;
				// The encrypted content type must be the PKCS#7 data OID.
				if (!ConnectorBase.AreEqual<string, string>(envelope.Validity.K.u, "1.2.840.113549.1.7.1", 877, '͔'))
				{
					throw new ConnectorException2(193, "Unrecognized encrypted content type.");
				}
				algorithmOid = envelope.Validity.S.u.u;
				// The accepted OIDs are DES-EDE3-CBC, RC2-CBC, RC4, DES-CBC and
				// AES-128/192/256-CBC.
				bool knownAlgorithm = ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.7", 468, 'ǭ')
					|| ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.2", 364, 'ŕ')
					|| ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.4", 915, 'Ϊ')
					|| ConnectorBase.AreEqual<string, string>(algorithmOid, "1.3.14.3.2.7", 691, 'ʊ')
					|| ConnectorBase.AreEqual<string, string>(algorithmOid, "2.16.840.1.101.3.4.1.2", 150, '¯')
					|| ConnectorBase.AreEqual<string, string>(algorithmOid, "2.16.840.1.101.3.4.1.22", 5, '<')
					|| ConnectorBase.AreEqual<string, string>(algorithmOid, "2.16.840.1.101.3.4.1.42", 790, '̯');
				if (!knownAlgorithm)
				{
					throw new ConnectorException2(194, "Unrecognized encryption algorithm.");
				}
				object parameters = envelope.Validity.S.amz;
				object iv = null;
				// For 3DES, DES and AES, the IV is the raw octets of the algorithm parameters. For
				// RC2, the parameters are a structure that has to be parsed. RC4 has no IV, so iv
				// stays null.
				if (ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.7", 897, 'θ')
					|| ConnectorBase.AreEqual<string, string>(algorithmOid, "1.3.14.3.2.7", 455, 'Ǿ')
					|| FlaggedEnvelope.StartsWithText<string, string>(algorithmOid, "2.16.840.1.101.3.4.1", 49, 'O'))
				{
					iv = ((Asn1Node)parameters).ahh;
				}
				else if (ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.2", 111, 'V'))
				{
					Array encoded = (parameters as Asn1Node).W();
					Rc2ParametersEncoder rc2Parameters = new Rc2ParametersEncoder();
					rc2Parameters.Q(encoded as byte[]);
					iv = rc2Parameters.Padding.ahh;
				}
				if (FlaggedEnvelope.StartsWithText<string, string>(algorithmOid, "2.16.840.1.101.3.4.1", 595, 'ȭ') && (iv as byte[]).Length != 16)
				{
					throw new ConnectorException2(192, "Length of initialization vector must be 16.");
				}
				// Apart from RC4 and the AES family, every algorithm needs an 8-byte IV.
				if (!ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.4", 4, '=')
					&& !FlaggedEnvelope.StartsWithText<string, string>(algorithmOid, "2.16.840.1.101.3.4.1", 522, 'ɴ')
					&& ((byte[])iv).Length != 8)
				{
					throw new ConnectorException2(192, "Length of initialization vector must be 8.");
				}
				if (envelope.Certificates.ItemCount() == 0)
				{
					throw new ConnectorException2(192, "No RecipientInfos specified!");
				}
				CertificateEncoder recipient = null;
				int recipientIndex = -1;
				int certificateIndex = -1;
				string candidates = "";
				for (int index = 0; index < envelope.Certificates.ItemCount(); index++)
				{
					CertificateEncoder info = (CertificateEncoder)(object)envelope.Certificates.GetItem(index);
					object serialBytes = info.CertificateSequence.Extensions.ahh;
					byte[] serialNumber = new IntegerEncoder(1, (byte[])serialBytes).F();
					// The hex serial is padded to an even number of digits for display. For
					// example, "ABC" becomes "0ABC".
					string serialText = GetTaskCommand.TransformString<string>(new IntegerEncoder(1, serialBytes as byte[]).UU(16), 'Ǿ', 'Ǆ');
					serialText = HashDeriveBytes.GetStringLength<string>(serialText, 'ʾ', 'ʭ') % 2 == 1 ? ContextHelper.JoinStrings<string, string>("0", serialText, '²', 'û') : serialText;
					string[] issuerName = new string[] { "" };
					bool serialMatches = false;
					bool issuerMatches = false;
					// When an expected serial exists and matches, this RecipientInfo is picked.
					// Otherwise the serial of each certificate in cipher.Key is compared in turn,
					// and the scan stops at the first certificate whose issuer also matches.
					if (serial != null && V(serialNumber, serial.F()))
					{
						serialMatches = true;
						issuerMatches = MatchIssuer(issuer, info.CertificateSequence, oidNames, issuerName);
						recipientIndex = index;
						certificateIndex = cipher.Key.CountItems() - 1;
					}
					else
					{
						for (int candidateIndex = 0; candidateIndex < cipher.Key.CountItems(); candidateIndex++)
						{
							Certificate candidate = (Certificate)cipher.Key.Get(candidateIndex);
							string candidateSerial = candidate.GetSignatureAlgorithm();
							if (CertificateCodec.IsNullOrEmpty(candidateSerial))
							{
								continue;
							}
							serial = new IntegerEncoder(candidateSerial, 16);
							if (!V(serialNumber, serial.F()))
							{
								continue;
							}
							serialMatches = true;
							recipientIndex = index;
							certificateIndex = candidateIndex;
							issuer = candidate.GetThumbprint();
							issuerMatches = MatchIssuer(issuer, info.CertificateSequence, oidNames, issuerName);
							if (issuerMatches)
							{
								break;
							}
						}
					}
					// If no serial matched, MatchIssuer has not run yet. Running it here fills in
					// the issuer name used for logging and for the candidate list.
					if (CertificateCodec.IsNullOrEmpty(issuerName[0]))
					{
						issuerMatches = MatchIssuer(issuer, info.CertificateSequence, oidNames, issuerName);
					}
					if (context != null)
					{
						context.LogWithSource(issuerName[0], serialText, algorithmOid);
					}
					if (serialMatches && issuerMatches)
					{
						recipient = info;
						break;
					}
					// Each rejected RecipientInfo adds its serial and issuer to the candidate
					// list. The list is reported through OnError if nothing matches.
					candidates = ConcatStrings(candidates, "\r\nRecipient SerialNumber: ", serialText, ";  ");
					candidates = ConcatStrings(candidates, "Recipient Issuer: ", issuerName[0], "");
				}
				// If a serial matched but the issuer never did, the last RecipientInfo whose
				// serial matched is used anyway.
				if (recipient == null && recipientIndex != -1)
				{
					recipient = (CertificateEncoder)(object)envelope.Certificates.GetItem(recipientIndex);
				}
				if (recipient == null)
				{
					string message = ContextHelper.JoinStrings<string, string>("This certificate cannot be used to decrypt this message. The message can be decrypted with one of the following certificates:", candidates, 'ɗ', 'Ȟ');
					if (context != null)
					{
						context.OnError(201, message);
					}
					throw new ConnectorException2(201, "This certificate cannot be used to decrypt this message. Check the error event for more detailed information.");
				}
				// Only RSA key transport is accepted. The encrypted session key is unwrapped with
				// the exponent and modulus of the chosen certificate entry.
				if (!ConnectorBase.AreEqual<string, string>(recipient.Proxy.u.u, "1.2.840.113549.1.1.1", 248, 'Á'))
				{
					throw new ConnectorException2(194, "Unrecognized secret key encryption algorithm. Please use RSA.");
				}
				object encryptedKey = recipient.SubjectKey.ahh;
				Certificate recipientCertificateEntry = (Certificate)cipher.Key.Get(certificateIndex);
				object sessionKey = KeyUnwrapper.M(encryptedKey as byte[], recipientCertificateEntry.GetRsaExponent(), recipientCertificateEntry.GetRsaModulus());
				object algorithm = null;
				if (ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.7", 946, '\u038B'))
				{
					algorithm = BitMath.Y("3des");
				}
				else if (ConnectorBase.AreEqual<string, string>(algorithmOid, "1.2.840.113549.3.2", 587, 'ɲ'))
				{
					algorithm = BitMath.Y("rc2");
				}
				else if (ConnectorBase.AreEqual<string, string>(algorithmOid, "1.3.14.3.2.7", 830, '̇'))
				{
					algorithm = BitMath.Y("des");
				}
				else if (algorithmOid.Equals("1.2.840.113549.3.4"))
				{
					algorithm = BitMath.Y("rc4");
				}
				else if (algorithmOid.StartsWith("2.16.840.1.101.3.4.1"))
				{
					algorithm = BitMath.Y("aes");
				}
				// PKCS7 padding is set so TransformFinalBlock in e removes the padding from the
				// last block.
				BitMath.n(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7);
				cipher.Transform = ((SymmetricAlgorithm)algorithm).CreateDecryptor((byte[])sessionKey, (byte[])iv);
				// KeyBytes holds the tail of the ciphertext, up to one block, that is kept back
				// between calls.
				cipher.KeyBytes = new byte[cipher.Transform.InputBlockSize];
			}
			catch (Exception exception)
			{
				throw new SocketCloser(192, string.Concat("Unable to decrypt message: ", ConnectorException2.GetMessage(exception)));
			}
		}

		/// <summary>
		/// Must be called after all input has arrived. If fewer than 512 bytes ever came in, the
		/// head is processed here first, then buffered ciphertext is decrypted. The held-back final
		/// block is decrypted last and written to the output.
		/// </summary>
		public void e()
		{
			if (firstChunk && headBuffer != null && headBuffer.GetLength() > 0)
			{
				byte[] pending = headBuffer.ToArray();
				headBuffer = null;
				W(pending, 0, pending.Length);
			}
			if (bufferedCount > 0)
			{
				DecryptBlocks(cipher.IvBytes, 0, bufferedCount);
			}
			// The parser must have reported that its content is complete. Otherwise the stream
			// ended early.
			if (!contentInfo.ahk)
			{
				throw new SocketCloser(447, "No more data.");
			}
			byte[] decrypted = null;
			try
			{
				decrypted = cipher.Transform.TransformFinalBlock(cipher.KeyBytes, 0, pendingLength);
			}
			catch (Exception)
			{
				throw new SocketCloser(192, "Could not decode message.");
			}
			cipher.Iv.WriteSegment(decrypted, 0, decrypted.Length);
		}

		/// <summary>
		/// Joins the held-back bytes with the new data and decrypts all of it except the final
		/// block, which is always held back. With a block size of 16: 40 bytes keep 8 and decrypt
		/// 32, and 48 bytes keep 16 and decrypt 32. A full block is kept back so that
		/// TransformFinalBlock can remove the padding.
		/// </summary>
		private void DecryptBlocks(byte[] buffer, int offset, int count)
		{
			cipher.Padding.Reset();
			cipher.Padding.AppendRange(cipher.KeyBytes, 0, pendingLength);
			cipher.Padding.AppendRange(buffer, offset, offset + count);
			pendingLength = cipher.Padding.GetLength() % cipher.Transform.InputBlockSize;
			pendingLength = pendingLength > 0 ? pendingLength : cipher.Transform.InputBlockSize;
			int length = cipher.Padding.GetLength() - pendingLength;
			TimeUtilities.CopyArray(cipher.Padding.ToArray(), length, cipher.KeyBytes, 0, pendingLength);
			byte[] decrypted = new byte[length];
			int written = 0;
			try
			{
				written = cipher.Transform.TransformBlock(cipher.Padding.ToArray(), 0, length, decrypted, 0);
			}
			catch (Exception exception)
			{
				throw new SocketCloser(220, ContextHelper.JoinStrings<string, string>("Unknown crypto error: ", ConnectorException2.GetMessage(exception), '͉', '̀'));
			}
			cipher.Iv.WriteSegment(decrypted, 0, written);
		}

		/// <summary>
		/// Compares two byte arrays element by element. Two nulls count as equal, and arrays of
		/// different lengths never match.
		/// </summary>
		public static bool V(byte[] first, byte[] second)
		{
			if (first == null && second == null)
			{
				return true;
			}
			if (first == null || second == null)
			{
				return false;
			}
			if (first.Length != second.Length)
			{
				return false;
			}
			for (int index = 0; index < first.Length; index++)
			{
				if (first[index] != second[index])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Small wrappers around the framework's encoding lookup, string concatenation and the
		/// scheme of a Uri.
		/// </summary>
		internal static System.Text.Encoding GetEncodingByName(string name)
		{
			return System.Text.Encoding.GetEncoding(name);
		}

		internal static string ConcatStrings(string first, string second, string third, string fourth)
		{
			return string.Concat(first, second, third, fourth);
		}

		internal static string GetScheme(Uri uri)
		{
			return uri.Scheme;
		}
	}
}
