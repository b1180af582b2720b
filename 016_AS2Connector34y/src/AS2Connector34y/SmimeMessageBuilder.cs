/*
 * Builds an outbound S/MIME pipeline by stacking streams around an input EdiStream: compression
 * before or after signing, signing as multipart/signed or opaque signed-data, and encryption to a
 * list of recipient certificates. Each layer gets its own MIME header block, which BuildMessage
 * keeps in state.Reason, so after the call GetText returns the headers of the outermost layer. The
 * setters configure certificates, recipients, algorithms and flags and must run before
 * BuildMessage. When SetContext supplies a reader that reports HasMore, every layer is also
 * wrapped in a DigestingStream labelled with its stage.
 */
using System;

namespace AS2Connector34y
{
	using System.Text;

	internal sealed class SmimeMessageBuilder : ExpectSession
	{
		/// <summary>
		/// True selects multipart/signed with a generated boundary; false selects opaque
		/// application/pkcs7-mime signed-data. Set through SetSignEnabled.
		/// </summary>
		private bool multipartSigned;
		private bool envelopealways;
		private bool requireServerCert;
		private bool signing;
		/// <summary>
		/// Chooses whether compression wraps the content before signing (true) or wraps the signed
		/// output (false).
		/// </summary>
		private bool compressFirst;
		private string serversymcrypt;
		/// <summary>
		/// Key length in bits that goes with serversymcrypt; 0 when the algorithm was not
		/// recognised.
		/// </summary>
		private int serversymkeylen;
		private SegmentArrayList souts;
		private Certificate senderCert;
		private Certificate senderpubkey;
		/// <summary>
		/// Holds the signer flags, the current header text (Reason) and the innermost InputStream
		/// (Info). Info stays null until BuildMessage runs.
		/// </summary>
		private StringPacketBuffer.PacketState state;

		internal SmimeMessageBuilder(object owner) : base(owner)
		{
			state.IsSigned = false;
			state.IsEncrypted = false;
			multipartSigned = true;
			Trace = false;
			envelopealways = true;
			requireServerCert = true;
			state.IsCompressed = false;
			signing = false;
			compressFirst = false;
			state.Reason = "";
			serversymcrypt = "";
			serversymkeylen = 0;
			Command = "";
			souts = new SegmentArrayList();
			senderCert = null;
			senderpubkey = null;
			state.Info = null;
			Transport = null;
		}

		public byte[] GetCulture()
		{
			// Reads the digest from state.Info, so BuildMessage must be called first. With
			// compress-first, this is the digest of the compressed part.
			byte[] v = state.Info.GetDigest();
			return v;
		}

		public SegmentArrayList AttachCurrentThread()
		{
			SegmentArrayList v = souts;
			return v;
		}

		public void SetRecipients(SegmentArrayList s)
		{
			souts = s;
		}

		public Certificate GetSigningCertificate()
		{
			Certificate v = senderCert;
			return v;
		}

		public void SetEncryptCertificate(Certificate s)
		{
			senderpubkey = s;
		}

		public void SetSigningCertificate(Certificate S)
		{
			senderCert = S;
		}

		public string GetAlgorithmOid()
		{
			string v = serversymcrypt;
			return v;
		}

		/// <summary>
		/// Maps the transformed name to a key length: RC2 names give 40, 64 or 128, and AES names
		/// or their OIDs give 128, 192 or 256. Anything else gives 0. For example, "AESCBC192"
		/// gives 192.
		/// </summary>
		public void SetRecordFile(string S)
		{
			S = GetTaskCommand.TransformString(S, 'ϙ', 'ϣ');
			serversymcrypt = CertificateCodec.NullToEmpty(S);
			if (ConnectorBase.AreEqual(serversymcrypt, "RC2CBC40", 72, 'q'))
			{
				serversymkeylen = 40;
			}
			else
			{
				if (ConnectorBase.AreEqual(serversymcrypt, "RC2CBC64", 487, 'Ǟ'))
				{
					serversymkeylen = 64;
				}
				else
				{
					if (ConnectorBase.AreEqual(serversymcrypt, "RC2CBC128", 497, 'ǈ') || ConnectorBase.AreEqual(serversymcrypt, "1.2.840.113549.3.2", 932, 'Ν'))
					{
						serversymkeylen = 128;
					}
					else
					{
						if (ConnectorBase.AreEqual(serversymcrypt, "AESCBC128", 153, '\u00A0') || ConnectorBase.AreEqual(serversymcrypt, "2.16.840.1.101.3.4.1.2", 686, 'ʗ'))
						{
							serversymkeylen = 128;
						}
						else
						{
							if (ConnectorBase.AreEqual(serversymcrypt, "AESCBC192", 704, '˹') || ConnectorBase.AreEqual(serversymcrypt, "2.16.840.1.101.3.4.1.22", 395, 'Ʋ'))
							{
								serversymkeylen = 192;
							}
							else
							{
								if (ConnectorBase.AreEqual(serversymcrypt, "AESCBC256", 760, 'ˁ') || ConnectorBase.AreEqual(serversymcrypt, "2.16.840.1.101.3.4.1.42", 431, 'Ɩ'))
								{
									serversymkeylen = 256;
								}
								else
								{
									serversymkeylen = 0;
								}
							}
						}
					}
				}
			}
			// After conversion to OID form, the RC2 or AES-128 OID still at length 0 defaults to
			// 128. This covers names that FindOid resolves but the list above does not match.
			serversymcrypt = AlgorithmEntry.FindOid(serversymcrypt);
			if ((serversymcrypt.Equals("1.2.840.113549.3.2") || serversymcrypt.Equals("2.16.840.1.101.3.4.1.2")) && (serversymkeylen == 0))
			{
				serversymkeylen = 128;
			}
		}

		public void SetCustomEventQueue(bool ae)
		{
			state.IsSigned = ae;
		}

		public void SetSignEnabled(bool ae)
		{
			multipartSigned = ae;
		}

		public void SetDetached(bool ae)
		{
			envelopealways = ae;
		}

		public void SetIncludeCerts(bool ae)
		{
			requireServerCert = ae;
		}

		public void SetSecureFlag(bool ae)
		{
			state.IsCompressed = ae;
		}

		public void SetName(string ae)
		{
			Command = ae;
		}

		public void SetMimeHeaders(string ae, string S, string s, string q)
		{
			// Requires state.Info, which exists only after BuildMessage.
			state.Info.SetHeaders(ae, S, s, q);
		}

		public string GetText()
		{
			string v = state.Reason;
			return v;
		}

		public bool IsCompressEnabled()
		{
			bool v = compressFirst;
			return v;
		}

		public void SetCompress(bool ae)
		{
			compressFirst = ae;
		}

		public void SetContext(IChunkReader S)
		{
			Transport = S;
		}

		public bool HasContext()
		{
			// Evaluated anew at every stage of BuildMessage, so a reader that stops reporting
			// HasMore stops later stages from being tapped.
			bool v = Transport != null && Transport.HasMore();
			return v;
		}

		public EdiStream BuildMessage(EdiStream sin, bool encrypt, bool compress, bool sign, string headers, bool base64, int hashAlgVal)
		{
			bool base64Part = base64;
			Trace = encrypt;
			state.IsEncrypted = compress;
			signing = sign;
			// With signing and no explicit id, the hash comes from the name set by SetName. An
			// unrecognised name throws ConnectorException2 before any stream is built.
			if (sign && hashAlgVal == 0)
			{
				hashAlgVal = GetHashAlgorithmId(Command);
			}
			if (HasContext())
			{
				// The raw input is tapped first, under ".input" with the caller's headers.
				sin = new DigestingStream(sin, Transport, ".input", headers);
			}
			state.Info = new InputStream(sin, headers, hashAlgVal);
			state.Reason = headers;
			EdiStream current = state.Info;
			// Compress-first gives the compressed part its own headers. Base64 is used only if no
			// signing or encryption will wrap it afterwards.
			if (compress && compressFirst)
			{
				current = new EnvelopedStream(current, state.Reason);
				base64Part = (base64 && !sign && !encrypt);
				state.Reason = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Disposition: attachment; filename=smime.p7z\r\n", '˶', 'ʿ');
				state.Reason = MessageDecryptor.ConcatStrings<string, string, string, string>(state.Reason, "Content-Transfer-Encoding: ", base64Part ? "base64" : "binary", "\r\n\r\n", 617, 'Ȅ');
				if (base64Part)
				{
					current = new Base64EncodingStream(current);
				}
				if (HasContext())
				{
					current = new DigestingStream(current, Transport, ".compress", state.Reason);
				}
				// state.Info is replaced so that signing covers the compressed entity and its
				// headers rather than the raw input.
				state.Info = new InputStream(current, state.Reason, hashAlgVal);
			}
			if (sign)
			{
				string micAlgorithm = GetMicAlgorithmName(hashAlgVal);
				// The signed part is base64 only when nothing wraps it later: no encryption, and
				// no compression after signing.
				base64Part = (base64 && !encrypt && (!compress || compressFirst));
				if (multipartSigned)
				{
					string boundary = CreateBoundary();
					// Signing always wraps state.Info: the raw input, or the compressed part in
					// compress-first mode.
					current = new SignedPartStream(state.Info, boundary, state.IsSigned, envelopealways, requireServerCert, state.IsCompressed, hashAlgVal, senderCert, senderpubkey);
					state.Reason = "MIME-Version: 1.0\r\n";
					string[] parts = new string[]
					{
						state.Reason,
						"Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=",
						micAlgorithm,
						"; boundary=\"",
						boundary,
						"\"\r\n\r\n"
					};
					// The micalg value comes from GetMicAlgorithmName; for example, hashAlgVal 4
					// gives micalg=sha-256.
					state.Reason = StringPacketBuffer.JoinStrings(parts, 'Ϟ', 912);
				}
				else
				{
					current = new global::CharTable(state.Info, envelopealways, requireServerCert, state.IsCompressed, hashAlgVal, senderCert, senderpubkey);
					state.Reason = "Mime-Version: 1.0\r\n";
					state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n", 'S', '\u001A');
					if (base64Part)
					{
						state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Transfer-Encoding: base64\r\n", 'Ø', '\u0091');
					}
					state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n", 'ǰ', 'ƹ');
					// The base64 encoder is added only together with the matching
					// Content-Transfer-Encoding header written above.
					if (base64Part)
					{
						current = new Base64EncodingStream(current);
					}
				}
				if (HasContext())
				{
					current = new DigestingStream(current, Transport, ".sign", state.Reason);
				}
			}
			if (compress && !compressFirst)
			{
				// Compress-after-signing wraps the current output of the signing stage, or the raw
				// input when signing is off, using the current headers.
				current = new EnvelopedStream(current, state.Reason);
				base64Part = (base64 && !encrypt);
				state.Reason = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Disposition: attachment; filename=smime.p7z\r\n", '-', 'd');
				state.Reason = MessageDecryptor.ConcatStrings<string, string, string, string>(state.Reason, "Content-Transfer-Encoding: ", base64Part ? "base64" : "binary", "\r\n\r\n", 890, '̗');
				if (base64Part)
				{
					current = new Base64EncodingStream(current);
				}
				if (HasContext())
				{
					current = new DigestingStream(current, Transport, ".compress", state.Reason);
				}
			}
			if (encrypt)
			{
				// Collects the item data of each recipient certificate; an empty recipient list
				// gives a zero-length array.
				byte[][] bytearrrec = new byte[souts.CountItems()][];
				for (int i = 0; i < souts.CountItems(); i++)
				{
					Certificate ref1 = (Certificate)souts.GetAt(i);
					bytearrrec[i] = ref1.GetItemData();
				}
				current = new EnvelopedWriter(current, state.Reason, bytearrrec, souts.CountItems(), serversymcrypt, serversymkeylen);
				state.Reason = "Mime-Version: 1.0\r\n";
				state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n", ':', 's');
				// Encryption is the outermost layer, so base64 here depends only on the caller's
				// flag.
				if (base64)
				{
					state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Transfer-Encoding: base64\r\n", 'Ï', '\u0086');
				}
				state.Reason = ContextHelper.JoinStrings(state.Reason, "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n", 'ǁ', 'ƈ');
				if (base64)
				{
					current = new Base64EncodingStream(current);
				}
				if (HasContext())
				{
					current = new DigestingStream(current, Transport, ".encrypt", state.Reason);
				}
			}
			// The outermost stream is returned, and reading it drives every inner layer.
			// state.Reason now holds the headers that belong in front of it.
			return current;
		}

		/// <summary>
		/// Maps hash names or OIDs to ids: sha1 gives 1, md5 2, sha-224 3, sha-256 4, sha-384 5 and
		/// sha-512 6. Any other value throws ConnectorException2.
		/// </summary>
		private static int GetHashAlgorithmId(string ae)
		{
			int v = 0;
			if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, 'Λ', '\u03A2'), "sha1", 976, 'ϩ') || ConnectorBase.AreEqual(ae, "1.3.14.3.2.26", 957, '΄'))
			{
				v = 1;
			}
			else
			{
				if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, 'ˉ', '˰'), "md5", 771, '̺') || ConnectorBase.AreEqual(ae, "1.2.840.113549.2.5", 484, 'ǝ'))
				{
					v = 2;
				}
				else
				{
					if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, 'ʪ', 'ʓ'), "sha-256", 264, 'ı') || ConnectorBase.AreEqual(ae, "2.16.840.1.101.3.4.2.1", 334, 'ŷ'))
					{
						v = 4;
					}
					else
					{
						if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, '>', '\u0007'), "sha-384", 873, '͐') || ConnectorBase.AreEqual(ae, "2.16.840.1.101.3.4.2.2", 235, 'Ò'))
						{
							v = 5;
						}
						else
						{
							if (ConnectorBase.AreEqual(GetTaskCommand.TransformString(ae, '*', '\u0013'), "sha-512", 735, '˦') || ConnectorBase.AreEqual(ae, "2.16.840.1.101.3.4.2.3", 269, 'Ĵ'))
							{
								v = 6;
							}
							else
							{
								if (ae.ToLower().Equals("sha-224") || ae.Equals("2.16.840.1.101.3.4.2.4"))
								{
									v = 3;
								}
								else
								{
									throw new ConnectorException2(194, "Unrecognized hash algorithm.");
								}
							}
						}
					}
				}
			}
			int v_ = v;
			return v_;
		}

		private static string GetMicAlgorithmName(int ae)
		{
			// Reverses GetHashAlgorithmId; for example, 5 gives "sha-384". An id outside 1 to 6
			// gives an empty string.
			string v = "";
			if (ae == 1)
			{
				v = "sha1";
			}
			else
			{
				if (ae == 2)
				{
					v = "md5";
				}
				else
				{
					if (ae == 4)
					{
						v = "sha-256";
					}
					else
					{
						if (ae == 5)
						{
							v = "sha-384";
						}
						else
						{
							if (ae == 6)
							{
								v = "sha-512";
							}
							else
							{
								if (ae == 3)
								{
									v = "sha-224";
								}
							}
						}
					}
				}
			}
			return v;
		}

		private string CreateBoundary()
		{
			// The seed is an int from ReadContentTypeValue on this builder, reduced to its minimal
			// bytes and run through MultiFormatCodec in format 1, mode 2.
			byte[] seed = CertificateCodec.IntToMinimalBytes(ContentTypeAttribute.ReadContentTypeValue<object>(this, 620, 532));
			MultiFormatCodec codec = new MultiFormatCodec(null, new object());
			codec.SetPayload(seed);
			try
			{
				codec.SetFormat(1);
				codec.RunMode(2);
			}
			catch (ConnectorException2)
			{
			}
			// A ConnectorException2 from the codec is caught, so a boundary is still built from
			// whatever GetException returns, decoded as Latin text and prefixed with "boundary".
			string info = ContextHelper.JoinStrings("boundary", CertificateCodec.DecodeLatin(codec.GetException()), 'ϒ', 'Λ');
			return info;
		}

		internal static string ConvertToString<T0>(T0 value, short short_83, short short_84)
		{
			string ref6;
			// A null value gives null, not an empty string; otherwise the result is the value's
			// ToString.
			if (value == null)
			{
				ref6 = null;
			}
			else
			{
				ref6 = value.ToString();
			}
			return ref6;
		}
	}
}
