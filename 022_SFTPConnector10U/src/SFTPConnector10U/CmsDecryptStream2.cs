/*
 * Decrypts a CMS enveloped message as it streams in and passes the plaintext to an
 * IByteStreamWriter. ProcessBlock first gathers up to 512 bytes to decide whether the input is
 * Base64 text, then hands the bytes to a ContentTypeSelector parser and keeps whatever it did not
 * consume. Write takes content bytes and builds the symmetric decryptor on its first call from the
 * envelope already parsed. It then decrypts in batches while holding back the last block. Finish
 * flushes the rest and removes padding, so it must come last. All state between calls lives in the
 * shared CipherContext.
 */
namespace SFTPConnector10U {
	using System;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using System.Text;
	using System.Collections;
	using System.IO;
	using System.Web;
	using System.Xml.Xsl;
	using System.Xml.XPath;
	using System.Collections.Generic;
	/// <summary>
	/// Holds the candidate certificates, the configured recipient certificates and the buffers that
	/// carry data between ProcessBlock, Write and Finish.
	/// </summary>
	internal sealed class CmsDecryptStream2: IBufferWriter {
		#region Sub-classes
		/// <summary>
		/// Auto layout lets the runtime order these fields, so the struct must not be handed to
		/// native code that expects a fixed layout.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ParseContext {
			internal ObjectList Entries;
			internal int Depth;
			internal int Offset;
			internal int Position;
			internal int Length;
			internal string Text;
			internal string Label;
			internal string Prefix;
			internal string Suffix;
			internal string Name;
			internal System.IO.StringWriter Writer;
			internal string Value;
		}
		#endregion
		/// <summary>
		/// Receives plaintext through DecryptChunk, both from DecryptBlocks and from the final
		/// block in Finish.
		/// </summary>
		private IByteStreamWriter output;
		protected internal System.Collections.Hashtable oidNames = new Hashtable();
		/// <summary>
		/// Shared state for every stage: the key list, the format-check buffer Source and the
		/// Base64 decoder Mode, the parser in Parameters, and the cipher Transform with its
		/// held-back Buffer and Position. It also holds the fill level Count, the scratch buffer
		/// Target, the algorithm OID in Label and the reporter in Options.
		/// </summary>
		private TextHelpers.CipherContext context;
		/// <summary>
		/// Parser input left unconsumed by the previous ProcessBlock call; it is put in front of
		/// the next call's bytes so a structure split across calls is parsed whole.
		/// </summary>
		private byte[] pending = new byte[0];
		/// <summary>
		/// Collects Write input until 65536 bytes would be reached, so the cipher runs on large
		/// batches; context.Count is its fill level.
		/// </summary>
		private byte[] inputBuffer = new byte[65536];
		/// <summary>
		/// Checked first in InitializeDecryptor; alternateRecipientCert is used only when this one
		/// is null or empty.
		/// </summary>
		private string recipientCert;
		private string alternateRecipientCert;
		/// <summary>
		/// Requires a certificate with a private key (error 222) and at least one non-empty source
		/// of a recipient serial: recipientCert, alternateRecipientCert or the certificate's own
		/// serial string (error 201). The certificate becomes the first entry in context.Keys.
		/// </summary>
		internal CmsDecryptStream2(IReporter reporter, IByteStreamWriter writer, Certificate certificate, string recipientCert, string alternateRecipientCert) {
			
			System.Collections.IEnumerable serial;
			bool valid;
			context = new TextHelpers.CipherContext();
			context.Keys = new ObjectList();
			output = null;
			context.Parameters = null as ContentTypeSelector;
			context.Transform = null as System.Security.Cryptography.ICryptoTransform;
			oidNames = new Hashtable();
			context.Position = 0;
			context.Buffer = null as byte[];
			pending = new byte[0];
			context.Count = 0;
			inputBuffer = new byte[65536];
			// True while the input format is still undecided; ProcessBlock clears it once it has
			// examined the first bytes.
			context.IsFinal = true;
			context.Source = new ByteBuffer();
			context.Mode = null as Base64Decoder;
			this.alternateRecipientCert = "";
			context.Target = new ByteBuffer();
			context.Options = reporter;
			output = writer;
			CompressedOutputStream.ClearList<System.Collections.ArrayList>(context.Keys, 959, 910);
			CipherDecryptor.AppendItem<System.Collections.ArrayList, object>(context.Keys, certificate, 'ȗ', 'ȩ');
			context.Parameters = new ContentTypeSelector(this);
			this.recipientCert = recipientCert;
			this.alternateRecipientCert = alternateRecipientCert;
			MimeTypeTable.j(oidNames, "1.2.840.113549.1.9.1", "E");
			MimeTypeTable.j(oidNames, "2.5.4.3", "CN");
			MimeTypeTable.j(oidNames, "2.5.4.6", "C");
			MimeTypeTable.j(oidNames, "2.5.4.7", "L");
			MimeTypeTable.j(oidNames, "2.5.4.8", "S");
			MimeTypeTable.j(oidNames, "2.5.4.9", "STREET");
			MimeTypeTable.j(oidNames, "2.5.4.10", "O");
			MimeTypeTable.j(oidNames, "2.5.4.11", "OU");
			MimeTypeTable.j(oidNames, "2.5.4.12", "T");
			MimeTypeTable.j(oidNames, "2.5.4.17", "PostalCode");
			valid = certificate != null && certificate.HasPrivateKey();
			if (!valid) {
				throw new SftpException2(222, "No digital id was specified.");
			}
			// The string from GetSignatureAlgorithm serves as the certificate's serial number in
			// hex; InitializeDecryptor parses such strings with base 16.
			serial = certificate.GetSignatureAlgorithm();
			if (recipientCert == null || HttpFileReceiver.GetStringLength<string>(recipientCert, 471, 'Ƃ') == 0) {
				if (alternateRecipientCert == null || HttpFileReceiver.GetStringLength<string>(alternateRecipientCert, 956, 'ϩ') == 0) {
					if (!(serial is string && HttpFileReceiver.GetStringLength<string>((string)serial, 657, '˄') != 0)) {
						throw new SftpException2(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
					}
				}
			}
		}
		/// <summary>
		/// Appends another key candidate; when a configured recipient serial matches in
		/// InitializeDecryptor, the last key in the list is used, so call order matters.
		/// </summary>
		public void AddRecipient(Certificate recipient) {
			CipherDecryptor.AppendItem<System.Collections.ArrayList, object>(context.Keys, recipient, 'Ń', 'Ž');
		}
		/// <summary>
		/// Null until InitializeDecryptor has read the content-encryption algorithm OID from the
		/// envelope.
		/// </summary>
		public string GetAlgorithmOid() {
			return (string)context.Label;
		}
		/// <summary>
		/// Returns how many of the combined pending-plus-new bytes the parser consumed, not how
		/// many of the caller's bytes, and returns 0 while the first 512 bytes are still being
		/// gathered.
		/// </summary>
		public int ProcessBlock(byte[] b, int c, int e) {
			// Bytes pile up in Source until there are at least 512, so the textual check sees
			// enough data; Source is then set to null and the gathered bytes are processed as one
			// block.
			if (context.IsFinal) {
				if (context.Source != null) {
					context.Source.AppendRange(b, c, e);
					if (context.Source.Length() < 512) {
						return 0;
					}
					b = context.Source.ToArray();
					c = 0;
					e = b.Length;
					context.Source = null;
				}
				// If the start looks textual, this block and every later one are Base64-decoded
				// before parsing.
				if (CmsDecryptStream.IsTextual(b, c, e)) {
					context.Mode = new Base64Decoder();
				}
				context.IsFinal = false;
			}
			if (context.Mode != null) {
				b = context.Mode.DecodeBytes(b, c, e);
				c = 0;
				e = b.Length;
			}
			// Example: with 10 pending bytes and 100 new ones, h holds 110; if Decode consumes 96,
			// the last 14 become pending.
			byte[] h = new byte[pending.Length + e];
			NetworkHelpers.CopyArray((System.Array)pending, 0, (System.Array)h, 0, pending.Length);
			NetworkHelpers.CopyArray((System.Array)b, c, (System.Array)h, pending.Length, e);
			int i = context.Parameters.Decode(h, 0);
			pending = new byte[h.Length - i];
			NetworkHelpers.CopyArray(h, i, (System.Array)pending, 0, h.Length - i);
			return i;
		}
		/// <summary>
		/// The first call builds the decryptor, so the envelope header must already be parsed into
		/// context.Parameters. Input is copied into inputBuffer until Count plus e reaches 65536;
		/// then buffered and new bytes are decrypted together and the buffer restarts empty.
		/// Example: Count 60000 and e 6000 give one 66000-byte batch.
		/// </summary>
		public void Write(byte[] b, int c, int e) {
			if (context.Transform == null) {
				this.InitializeDecryptor();
			}
			if (context.Count + e >= inputBuffer.Length) {
				byte[] j = new byte[context.Count + e];
				NetworkHelpers.CopyArray(inputBuffer, 0, j, 0, context.Count);
				NetworkHelpers.CopyArray(b, c, j, context.Count, e);
				this.DecryptBlocks(j, 0, j.Length);
				context.Count = 0;
			} else {
				NetworkHelpers.CopyArray(b, c, inputBuffer, context.Count, e);
				context.Count = context.Count + e;
			}
		}
		/// <summary>
		/// Returns true when at least one RDN set has components and FindTextIndex finds every
		/// component's value text against the issuer name b. Along the way it rebuilds h[0] from
		/// each component's label, "=", value and the earlier text. Callers therefore get printable
		/// issuer text even when nothing matches.
		/// </summary>
		private static bool MatchesIssuer(string b, CompositeEncoder c, System.Collections.Hashtable e, string[] h) {
			bool i = false;
			ObjectList j = (ObjectList)c.Header.U.F;

			for (int k = 0; k < j.GetCount(); k++) {
				RdnSequence2 l = (RdnSequence2)j.GetElementAt(k);
				ObjectList m = (ObjectList)l.Children;
				bool n = m.GetCount() > 0;
				for (int p = 0; p < m.GetCount(); p++) {
					NameComponent q = (NameComponent)m.GetElementAt(p);
					string s = ((AsnObjectIdentifierElement)q.Encoder).ObjectIdentifier as string;
					string t = "";
					// Tag 30 is the ASN.1 BMPString type, stored as UTF-16 big-endian; any other
					// string type is read as UTF-8.
					if (q.InnerEncoder.Tag == 30) {
						t = PemCodec.DecodeText(q.InnerEncoder.Content, "UTF-16BE");
					} else {
						t = PemCodec.BytesToUtf8Text(q.InnerEncoder.Content);
					}
					if (TextSearchHelper.FindTextIndex<string, string>(b, t, 1004, 902) == -1) {
						n = false;
					}
					if (MimeTypeTable.D(e, (object)s) != null) {
						s = (string)MimeTypeTable.D(e, (object)s);
					}
					h[0] = ConcatHelper.D<string, string, string, string>(s, "=", t, HttpFileReceiver.GetStringLength<string>(h[0], 186, 'ï') > 0 ? StringJoiner.JoinStrings<string, string>(", ", h[0], 522, 'ɸ') : h[0], '\u000E', '=');
				}
				// A set with no components starts with n false and can never count as a match.
				i |= n;
			}
			return i;
		}
		/// <summary>
		/// Picks the serial and issuer to look for, checks the envelope's content type, algorithm
		/// and IV, and finds the matching RecipientInfo. It then unwraps the content key with the
		/// matching certificate's RSA values and builds the decryptor. Every exception, including
		/// the SftpException2 errors raised here, is rethrown as SftpConnection2 192 with its text
		/// after "Unable to decrypt message: ".
		/// </summary>
		private void InitializeDecryptor() {
			string issuerName = "";
			object serial = null;
			
			try {
				if (this.recipientCert != null && HttpFileReceiver.GetStringLength<string>(this.recipientCert, 575, 'ɪ') > 0) {
					Certificate recipient = new Certificate(7, this.recipientCert, "", "*");
					issuerName = (string)recipient.GetIssuerName();
					serial = new BigNumber(recipient.GetSignatureAlgorithm(), 16);
				} else {
					if (alternateRecipientCert != null && HttpFileReceiver.GetStringLength<string>(alternateRecipientCert, 162, '÷') > 0) {
						Certificate recipient = new Certificate(6, alternateRecipientCert, "", "*");
						issuerName = (string)recipient.GetIssuerName();
						serial = new BigNumber(recipient.GetSignatureAlgorithm(), 16);
					} else {
						// Without a configured certificate, at least one key must have a non-empty
						// serial, or no RecipientInfo could ever match.
						bool missing = true;
						for (int i = 0; missing && i < context.Keys.GetCount(); i++) {
							Certificate key = (Certificate)context.Keys.GetElementAt(i);
							missing = PemCodec.IsNullOrEmpty(key.GetSignatureAlgorithm());
						}
						if (missing) {
							throw new SftpException2(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
						}
					}
				}
				if (!(context.Parameters.ContentType.j is SignedDataBlock)) {
					throw new SftpException2(193, "Data is not encrypted data!");
				}
				SignedDataBlock envelope = (SignedDataBlock)context.Parameters.ContentType.j;
				// Only the PKCS #7 plain data content type is accepted inside the envelope.
				if (!CodeLengthEncoder.AreStringsEqual<string, string>(envelope.Content5.X.U, "1.2.840.113549.1.7.1", 'ʘ', 684)) {
					throw new SftpException2(193, "Unrecognized encrypted content type.");
				}
				context.Label = envelope.Content5.e.V.U as string;
				// The accepted OIDs are exactly those mapped further down to 3des, rc2, des, rc4
				// and the three AES entries under 2.16.840.1.101.3.4.1.
				if (!CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.7", 'ż', 328) && !CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.2", 'Ŕ', 352) && !CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.4", 'ɐ', 612) && !CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.3.14.3.2.7", '\u0014', 32) && !CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "2.16.840.1.101.3.4.1.2", 'Ɵ', 427) && !CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "2.16.840.1.101.3.4.1.22", 'ʹ', 653) && !CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "2.16.840.1.101.3.4.1.42", 'ɨ', 604)) {
					throw new SftpException2(194, "Unrecognized encryption algorithm.");
				}
				object algorithmParameters = envelope.Content5.e.g;
				object iv = null;
				int keySize = 0;
				// For 3DES, DES and AES the algorithm parameters are the IV itself; RC2 wraps the
				// IV in a parameter structure, and RC4 has none, so iv stays null.
				if (CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.7", '͒', 870) || CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.3.14.3.2.7", 'ɴ', 576) || NameComponent.CheckPrefix<string, string>(context.Label, "2.16.840.1.101.3.4.1", 'ː', 'ʟ')) {
					iv = ((AsnElement)algorithmParameters).Content;
				} else {
					if (CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.2", '»', 143)) {
						byte[] encoded = ((AsnElement)algorithmParameters).GetValueBytes() as byte[];
						Rc2Parameters rc2 = new Rc2Parameters();
						rc2.G(encoded);
						iv = rc2.Core.Content;
						keySize = rc2.GetKeySize();
					}
				}
				// AES needs a 16-byte IV, and DES, 3DES and RC2 need an 8-byte one; RC4 is
				// excluded before the cast, so its null iv is never read.
				if (NameComponent.CheckPrefix<string, string>(context.Label, "2.16.840.1.101.3.4.1", 'ˉ', 'ʆ') && ((byte[])iv).Length != 16) {
					throw new SftpException2(192, "Length of initialization vector must be 16.");
				}
				if (!CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.4", 'ϑ', 997) && !NameComponent.CheckPrefix<string, string>(context.Label, "2.16.840.1.101.3.4.1", 'Ϧ', 'Ω') && ((byte[])iv).Length != 8) {
					throw new SftpException2(192, "Length of initialization vector must be 8.");
				}
				if (envelope.Issuer.ChildCount() == 0) {
					throw new SftpException2(192, "No RecipientInfos specified!");
				}
				ContentSequence selected = null;
				int matchedIndex = -1;
				int keyIndex = -1;
				string summary = "";
				// RecipientInfos are checked in order. The first whose serial and issuer both
				// match is selected at once, while serial-only matches are remembered in
				// matchedIndex, the last one winning.
				for (int r = 0; r < envelope.Issuer.ChildCount(); r++) {
					byte[] rawSerial = (byte[])((ContentSequence)envelope.Issuer.GetChild(r)).Certificates.T.Content;
					byte[] serialValue = new BigNumber(1, rawSerial).f();
					string serialHex = (string)AesTransform.GetUpperExtension<string>(new BigNumber(1, rawSerial).bb(16), 807, '͡');
					// The hex text is only for reports and is padded to an even length, e.g. ABC
					// becomes 0ABC.
					serialHex = HttpFileReceiver.GetStringLength<string>(serialHex, 491, 'ƾ') % 2 == 1 ? StringJoiner.JoinStrings<string, string>("0", serialHex, 816, '͂') : serialHex;
					string[] issuerText = {
						""
					};
					bool serialMatched = false;
					bool issuerMatched = false;
					// A configured serial that matches selects the last entry in context.Keys as
					// the unwrapping key.
					if (serial is BigNumber && BytesEqual(serialValue, ((BigNumber)serial).f())) {
						serialMatched = true;
						issuerMatched = MatchesIssuer(issuerName, ((ContentSequence)envelope.Issuer.GetChild(r)).Certificates, oidNames, issuerText);
						matchedIndex = r;
						keyIndex = context.Keys.GetCount() - 1;
					} else {
						// Otherwise each key's serial is tried; a serial match is kept even with a
						// differing issuer, but the loop stops early only when the issuer matches
						// too.
						for (int i = 0; i < context.Keys.GetCount(); i++) {
							Certificate key = (Certificate)context.Keys.GetElementAt(i);
							string keySerial = key.GetSignatureAlgorithm();
							if (!PemCodec.IsNullOrEmpty(keySerial)) {
								serial = new BigNumber(keySerial, 16);
								if (BytesEqual(serialValue, ((BigNumber)serial).f())) {
									serialMatched = true;
									matchedIndex = r;
									keyIndex = i;
									issuerName = (string)key.GetIssuerName();
									issuerMatched = MatchesIssuer(issuerName, ((ContentSequence)envelope.Issuer.GetChild(r)).Certificates, oidNames, issuerText);
									if (issuerMatched) {
										break;
									}
								}
							}
						}
					}
					// When no serial matched, MatchesIssuer still runs so the report and the
					// summary can show this recipient's issuer.
					if (PemCodec.IsNullOrEmpty(issuerText[0])) {
						issuerMatched = MatchesIssuer(issuerName, ((ContentSequence)envelope.Issuer.GetChild(r)).Certificates, oidNames, issuerText);
					}
					// The reporter hears about every RecipientInfo examined, including the one
					// that ends up selected.
					if (context.Options != null) {
						context.Options.ReportDetails(issuerText[0], serialHex, context.Label);
					}
					if (serialMatched && issuerMatched) {
						selected = (ContentSequence)envelope.Issuer.GetChild(r);
						break;
					}
					summary = ConcatHelper.D<string, string, string, string>(summary, "\r\nRecipient SerialNumber: ", serialHex, ";  ", '͑', '͢');
					summary = ConcatHelper.D<string, string, string, string>(summary, "Recipient Issuer: ", issuerText[0], "", 'a', 'R');
				}
				// A serial-only match is used when no recipient matched on both serial and issuer.
				if (selected == null && matchedIndex != -1) {
					selected = (ContentSequence)envelope.Issuer.GetChild(matchedIndex);
				}
				// With no match at all, the full recipient summary goes to the reporter as error
				// 201, and the exception only points there.
				if (selected == null) {
					string message = StringJoiner.JoinStrings<string, string>("This certificate cannot be used to decrypt this message. The message can be decrypted with one of the following certificates:", summary, 612, 'Ȗ');
					if (context.Options != null) {
						context.Options.WriteValue(201, message);
					}
					throw new SftpException2(201, "This certificate cannot be used to decrypt this message. Check" +
							" the error event for more detailed information.");
				}
				// Key transport must be rsaEncryption; the chosen key's RSA exponent and modulus
				// are then used on the encrypted key.
				if (!CodeLengthEncoder.AreStringsEqual<string, string>(selected.Digests.V.U, "1.2.840.113549.1.1.1", '͓', 871)) {
					throw new SftpException2(194, "Unrecognized secret key encryption algorithm. Please use RSA.");
				}
				byte[] encryptedKey = selected.ContentInfo.Content as byte[];
				Certificate decryptingKey = (Certificate)context.Keys.GetElementAt(keyIndex);
				byte[] symmetricKey = CharDecoder.H(encryptedKey, decryptingKey.GetRsaExponent(), decryptingKey.GetRsaModulus()) as byte[];
				System.Security.Cryptography.SymmetricAlgorithm algorithm = null;
				if (CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.7", 'ȫ', 543)) {
					algorithm = (System.Security.Cryptography.SymmetricAlgorithm)CryptoHelper.r("3des");
				} else {
					if (CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.2.840.113549.3.2", 'ȍ', 569)) {
						algorithm = (System.Security.Cryptography.SymmetricAlgorithm)CryptoHelper.r("rc2");
					} else {
						if (CodeLengthEncoder.AreStringsEqual<string, string>(context.Label, "1.3.14.3.2.7", 'Ͷ', 834)) {
							algorithm = (System.Security.Cryptography.SymmetricAlgorithm)CryptoHelper.r("des");
						} else {
							if (context.Label.Equals("1.2.840.113549.3.4")) {
								algorithm = (System.Security.Cryptography.SymmetricAlgorithm)CryptoHelper.r("rc4");
							} else {
								if (context.Label.StartsWith("2.16.840.1.101.3.4.1")) {
									algorithm = (System.Security.Cryptography.SymmetricAlgorithm)CryptoHelper.r("aes");
								}
							}
						}
					}
				}
				CryptoHelper.a(algorithm, PaddingMode.PKCS7);
				context.Transform = algorithm.CreateDecryptor(symmetricKey, iv as byte[]);
				// Sized to one cipher block, the most that DecryptBlocks ever holds back.
				context.Buffer = new byte[context.Transform.InputBlockSize];
			} catch (System.Exception ex) {
				string message = string.Concat("Unable to decrypt message: ", SftpException2.i(ex));
				throw new SftpConnection2(192, message);
			}
		}
		/// <summary>
		/// Handles input still held for the format check when fewer than 512 bytes ever arrived,
		/// then decrypts what remains in inputBuffer. It requires the parser to report a complete
		/// structure (error 447). TransformFinalBlock then processes the held-back bytes with PKCS7
		/// padding. Any failure there, such as invalid padding, becomes error 192.
		/// </summary>
		public void Finish() {
			object b, c;
			if (context.IsFinal && context.Source != null && context.Source.Length() > 0) {
				b = context.Source.ToArray();
				context.Source = null;
				this.ProcessBlock((byte[])b, 0, (b as byte[]).Length);
			}
			if (context.Count > 0) {
				this.DecryptBlocks(inputBuffer, 0, context.Count);
			}
			if (!context.Parameters.IsComplete) {
				throw new SftpConnection2(447, "No more data.");
			}
			c = null;
			try {
				c = context.Transform.TransformFinalBlock(context.Buffer, 0, context.Position);
			} catch (System.Exception) {
				throw new SftpConnection2(192, "Could not decode message.");
			}
			output.DecryptChunk((byte[])c, 0, ((byte[])c).Length);
		}
		/// <summary>
		/// Joins the held-back bytes with the new data and decrypts all but a final tail, which
		/// moves into context.Buffer for the next batch or for Finish.
		/// </summary>
		private void DecryptBlocks(byte[] b, int c, int e) {
			int h;
			object i;
			int j;
			context.Target.Reset();
			context.Target.AppendRange(context.Buffer, 0, context.Position);
			context.Target.AppendRange(b, c, c + e);
			// The tail is the length modulo the block size, or a whole block when the length
			// divides evenly, so at least one block is always left for TransformFinalBlock.
			// Example with 8-byte blocks: 24 bytes keep 8 and decrypt 16; 21 bytes keep 5 and
			// decrypt 16.
			context.Position = context.Target.Length() % context.Transform.InputBlockSize;
			context.Position = context.Position > 0 ? context.Position : context.Transform.InputBlockSize;
			h = context.Target.Length() - context.Position;
			NetworkHelpers.CopyArray(context.Target.ToArray(), h, (System.Array)context.Buffer, 0, context.Position);
			i = new byte[h];
			j = 0;
			try {
				// TransformBlock may return fewer bytes than it was given, so only j bytes are
				// passed on.
				j = context.Transform.TransformBlock(context.Target.ToArray(), 0, h, (byte[])i, 0);
			} catch (System.Exception s) {
				throw new SftpConnection2(220, StringJoiner.JoinStrings<string, string>("Unknown crypto error: ", SftpException2.i(s), 663, '˥'));
			}
			output.DecryptChunk(i as byte[], 0, j);
		}
		/// <summary>
		/// Two null arrays count as equal; otherwise both must be non-null with equal length and
		/// identical bytes.
		/// </summary>
		public static bool BytesEqual(byte[] b, byte[] c) {
			if (b == null && c == null) {
				return true;
			}
			if (b == null || c == null) {
				return false;
			}
			if (b.Length != c.Length) {
				return false;
			}
			for (int e = 0; e < b.Length; ++e) {
				if (b[e] != c[e]) {
					return false;
				}
			}
			return true;
		}
	}
}
