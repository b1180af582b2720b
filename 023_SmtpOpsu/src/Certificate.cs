using System;

namespace SmtpOpsu
{
	/// <summary>
	/// One certificate as the certificate manager, the TLS session and the SSL outputs use it: a
	/// store (type, bytes, password) opened through the ICertificateStore handler for its type and
	/// the entry picked by subject; its fields are read from the MessageData the store returns
	/// (Name the subject, Recipient the issuer, Organization the serial, Sender/ReplyTo the
	/// validity dates, From/To the MD5/SHA-1 thumbprints, Attachments the extensions).
	/// </summary>
	internal sealed class Certificate
	{
		internal static int[] KeyUsageBits = { 128, 64, 32, 16, 8, 4, 2, 1 };
		internal static string[] KeyUsageNames = { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };

		private byte[] store = CertificateCodec.EncodeDefault("MY");
		private byte[] encoded = CodecBase.EmptyBytes;
		private string password = "";
		private string subject = "";
		private int storeType;
		private int keyAlgorithmId = -1;
		private ICertificateStore handler;
		private MessageData info;
		private ExtendedArrayList extensions;
		// A certificate made here (not loaded from a store) can be edited; IsReadOnly reports this flag.
		private bool editable = true;

		public Certificate()
		{
			info = new MessageData();
		}

		/// <summary>Raw bytes load as store type 9 and text as type 8, with subject "*".</summary>
		public Certificate(byte[] data) : this(9, data, "*")
		{
		}

		public Certificate(string data) : this(8, CertificateCodec.EncodeDefault(data), "*")
		{
		}

		private Certificate(int type, byte[] data, string selector)
		{
			editable = false;
			storeType = type;
			store = CertificateCodec.CopyBytesOrEmpty(data);
			subject = selector;
			CreateStore();
			info = handler.FindCertificateByKey(subject, encoded);
		}

		private void CreateStore()
		{
			if (storeType == 11 || storeType == 12)
			{
				handler = new P7bCertificateStore();
			}
			else if (CodecBase.UsePlatformSecurityApi)
			{
				handler = new FileStore();
			}
			else if (storeType == 0 || storeType == 1)
			{
				handler = new RegistryStoreHandler();
			}
			else if (storeType >= 6)
			{
				handler = new CertificateStore2();
				// For file types other than 6 and 8 the store bytes are the certificate itself.
				if (store.Length > 0 && storeType != 6 && storeType != 8)
				{
					encoded = CertificateCodec.CopyBytesOrEmpty(store);
				}
			}
			else if (storeType == 3 || storeType == 2)
			{
				handler = new Pkcs12CertificateStore();
			}
			else
			{
				throw new SmtpException(271, "Store type not supported.");
			}
			handler.Load(storeType, store, password);
		}

		public bool IsReadOnly()
		{
			return editable;
		}

		public void SetReadOnly(bool value)
		{
			editable = value;
		}

		public Certificate[] GetChain()
		{
			if (handler == null)
			{
				return null;
			}
			try
			{
				return handler.GetCertificateChain(info.GetHost());
			}
			catch (Exception ex)
			{
				throw new SmtpException(274, "Unable to retrieve certificate chain: " + ex.Message);
			}
		}

		/// <summary>The certificate as PEM (the store's DER payload wrapped), cached once made.</summary>
		public byte[] GetData()
		{
			if (encoded == null || encoded.Length == 0)
			{
				byte[] payload = GetPublicKey();
				if (payload.Length > 0)
				{
					encoded = CertificateCodec.ExtractPemBlock(payload, "CERTIFICATE");
				}
			}
			return encoded;
		}

		public byte[] LoadToken()
		{
			return GetData();
		}

		/// <summary>The certificate bytes the store holds for this entry.</summary>
		public byte[] GetPublicKey()
		{
			return info == null ? CodecBase.EmptyBytes : info.GetPayload();
		}

		public string GetSubjectAlternativeName()
		{
			byte[] value = GetExtension("2.5.29.17");
			string text = "";
			if (value.Length == 0)
			{
				return text;
			}
			SubjectAltNameListEncoder names = new SubjectAltNameListEncoder();
			names.DecodeExact(value);
			for (int i = 0; i < names.Frames.GetSize(); i++)
			{
				SubjectAltName name = (SubjectAltName)names.Frames.ItemAt(i);
				int kind = Array.IndexOf(AltNameKinds, name.TagNumber);
				if (kind < 0)
				{
					throw new SmtpException("SubjectAltName type is not supported.");
				}
				text += (text.Length > 0 ? "," : "") + AltNameLabels[kind] + ":" + name.Text;
			}
			return text;
		}

		public void SetSubjectAlternativeName(string value)
		{
			SubjectAltNameListEncoder names = new SubjectAltNameListEncoder();
			foreach (string part in CertificateCodec.SplitTextSimple(value, ","))
			{
				int colon = part.IndexOf(':');
				if (colon <= 0)
				{
					throw new SmtpException("Bad format in SubjectAltNames");
				}
				string label = part.Substring(0, colon).Trim().ToLower();
				int kind = Array.IndexOf(AltNameLabels, label);
				if (kind < 0 || label == "dirname")
				{
					throw new SmtpException(label + " not supported.");
				}
				SubjectAltName name = new SubjectAltName();
				name.Text = part.Substring(colon + 1);
				name.SetTag(AltNameKinds[kind] | 128);
				names.Frames.AddItem(name);
			}
			SetExtension("2.5.29.17", names.GetContentBytes());
		}

		private static readonly int[] AltNameKinds = { 1, 2, 4, 6, 7, 8 };
		private static readonly string[] AltNameLabels = { "email", "dns", "dirname", "uri", "ip", "rid" };

		private byte[] GetExtension(string oid)
		{
			LoadExtensions();
			for (int i = 0; extensions != null && i < extensions.GetSize(); i++)
			{
				Attachment item = (Attachment)extensions.ItemAt(i);
				if (item.GetName2() == oid)
				{
					return item.GetData();
				}
			}
			return CodecBase.EmptyBytes;
		}

		private void SetExtension(string oid, byte[] value)
		{
			if (!editable)
			{
				throw new SmtpException(202, "This property may not be set when a certificate is loaded.");
			}
			LoadExtensions();
			for (int i = 0; i < extensions.GetSize(); i++)
			{
				Attachment item = (Attachment)extensions.ItemAt(i);
				if (item.GetName2() == oid)
				{
					item.SetData(value);
					return;
				}
			}
			extensions.AddItem(new Attachment(oid, CertificateCodec.CopyBytesOrEmpty(value), false));
		}

		public ExtendedArrayList LoadExtensions()
		{
			if (extensions == null && info != null)
			{
				extensions = info.GetAttachments();
			}
			return extensions;
		}

		public string GetNotBefore()
		{
			return info == null ? "" : info.GetSender();
		}

		public string GetNotAfter()
		{
			return info == null ? "" : info.GetReplyTo();
		}

		/// <summary>The subject; before a store entry is found, the subject asked for.</summary>
		public string GetFriendlyName()
		{
			return info == null ? subject : info.GetName();
		}

		/// <summary>The issuer.</summary>
		public string GetSignatureAlgorithm()
		{
			return info == null ? "" : info.GetRecipient();
		}

		/// <summary>The serial number in hex.</summary>
		public string GetPublicKeyParameters()
		{
			return info == null ? "" : info.GetOrganization();
		}

		/// <summary>The friendly name the store keeps for the entry.</summary>
		public string GetSerialNumber()
		{
			return info.GetSubjectLine();
		}

		/// <summary>MD5 and SHA-1 thumbprints.</summary>
		public string GetRawSerialNumber()
		{
			return info == null ? "" : info.GetFromAddress();
		}

		public string GetSubjectKeyIdentifier()
		{
			return info == null ? "" : info.GetToAddress();
		}

		public bool HasPrivateKey()
		{
			return handler != null && handler.HasPrivateKey(info.GetHost());
		}

		/// <summary>The public key as text (PEM), as the store exports it.</summary>
		public string GetKeyAlias()
		{
			return handler == null ? "" : handler.ExportPublicKeyText(subject, encoded);
		}

		/// <summary>True for a certificate the store reports as made here (its enabled flag).</summary>
		public bool IsArchived()
		{
			return info != null && info.GetIsEnabled();
		}

		/// <summary>1 RSA, 2 DSA, 3 EC, 255 another, 0 none; asked of the store once, then by name.</summary>
		public int GetKeyAlgorithmId()
		{
			if (handler == null)
			{
				return 0;
			}
			if (keyAlgorithmId == -1)
			{
				keyAlgorithmId = handler.GetKeyType();
				if (keyAlgorithmId == -1)
				{
					string name = info.GetUserName();
					keyAlgorithmId = string.IsNullOrEmpty(name) ? 0 : name == "RSA_RSA" ? 1 : name == "X957_DSA" ? 2 : name == "IdEcPublicKey" ? 3 : 255;
				}
			}
			return keyAlgorithmId;
		}

		public string GetKeyUsages()
		{
			int flags = GetKeyUsageFlags();
			string text = "";
			for (int i = 0; flags != 0 && i < KeyUsageBits.Length; i++)
			{
				if ((flags & KeyUsageBits[i]) == KeyUsageBits[i])
				{
					text += (text.Length > 0 ? ", " : "") + KeyUsageNames[i];
				}
				flags &= ~KeyUsageBits[i];
			}
			return text;
		}

		public void SetKeyUsages(string value)
		{
			if (!editable)
			{
				throw new SmtpException(202, "This property may not be set when a certificate is loaded.");
			}
			int flags = 0;
			foreach (string part in CertificateCodec.SplitTextSimple(value, ","))
			{
				for (int j = 0; j < KeyUsageNames.Length; j++)
				{
					if (CertificateCodec.EqualsIgnoreCase(part.Trim(), KeyUsageNames[j]))
					{
						flags |= KeyUsageBits[j];
					}
				}
			}
			SetKeyUsageFlags(flags);
		}

		/// <summary>The key usage extension (2.5.29.15), a bit string: its low byte.</summary>
		public int GetKeyUsageFlags()
		{
			byte[] value = GetExtension("2.5.29.15");
			if (value.Length == 0)
			{
				return 0;
			}
			ValueFrame bits = new ValueFrame();
			bits.DecodeExact(value);
			return CertificateCodec.ReadBigEndianInt(bits.Content, 0, bits.Content.Length) & 255;
		}

		/// <summary>Zero or less removes the extension; else it is written as two bytes (unused-bits byte 0, then the flags).</summary>
		public void SetKeyUsageFlags(int flags)
		{
			if (!editable)
			{
				throw new SmtpException(202, "This property may not be set when a certificate is loaded.");
			}
			if (flags > 0)
			{
				SetExtension("2.5.29.15", new ValueFrame(CertificateCodec.LongToBytes(flags, 2)).GetContentBytes());
				return;
			}
			LoadExtensions();
			for (int i = 0; extensions != null && i < extensions.GetSize(); i++)
			{
				if (((Attachment)extensions.ItemAt(i)).GetName2() == "2.5.29.15")
				{
					extensions.RemoveAtIndex(i);
					return;
				}
			}
		}

		public IPrivateKey GetPrivateKey()
		{
			return handler == null ? null : handler.GetKeyHandle(info.GetHost(), password);
		}

		public IKeyHandle GetKeyEntry()
		{
			return handler == null ? null : handler.FindCertificateForKey(subject, encoded);
		}

		public IntPtr GetNativeHandle()
		{
			return handler == null ? IntPtr.Zero : handler.GetNativeHandle();
		}
	}
}
