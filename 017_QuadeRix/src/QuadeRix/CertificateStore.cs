using System;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Microsoft.Win32;

namespace QuadeRix
{
internal sealed class CertificateStore: SessionBase
    {
		private const string SystemCertificatesKey = "Software\\Microsoft\\SystemCertificates";
		public const int DefaultBufferSize = 1024;

		private ElementList extensions;
		private int importAction;
		private string providerName;
		private bool replaceKey;
		private StringWriter output;
		private CertificateSource certificateSource;
		private MultiplyOperator.TokenDetails details;

		internal CertificateStore(object source, object owner):base(owner)
		{
			this.details = new MultiplyOperator.TokenDetails();
			this.details.Owner = (object)((EdiNodeBase)(new CertificateRecord())) as CertificateRecord;
			this.extensions = new ElementList();
			this.details.StartIndex = 1024;
			this.importAction = 3;
			this.details.EndIndex = 0;
			this.exponent = 0;
			this.details.Depth = 0;
			this.details.Rank = 365;
			this.details.Prefix = "";
			this.details.Suffix = "";
			this.subject = "";
			this.signatureAlgorithm = "SHA256";
			this.details.Middle = "";
			this.details.Infix = "";
			this.providerName = "Microsoft Base Cryptographic Provider v1.0";
			this.replaceKey = false;
			this.details.Payload = (byte[])EncodingHelper.EncodeDefault("MY");
			this.details.Parts = new string[]{""};
			this.output = null;
			this.certificateSource = null;
			this.details.Description = "";
			if (source is CertificateSource)
			{
				this.certificateSource = (CertificateSource)source;
			}
			this.storeEnumCallback = new nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate(OnStoreEnumerated);
			ResetDefaults();
		}
		private nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate storeEnumCallback;
		internal ElementList GetSigningCertificate()
		{
			return this.extensions;
		}
		internal CertificateRecord GetCertificate()
		{
			return this.details.Owner;
		}
		internal void SetCertificate(CertificateRecord certificate)
		{
			this.details.Owner = certificate;
			if (certificate != null)
			{
				this.extensions = certificate.EnsureExtensions();
			}
		}
		internal void SetStoreType(int storeType)
		{
			this.details.Depth = storeType;
		}
		internal int GetStoreType()
		{
			return this.details.Depth;
		}
		internal void SetData(byte[] data)
		{
			SetDataSegment(data, 0, data.Length);
		}
		internal void SetDataSegment(byte[] data, int offset, int count)
		{
			this.details.Payload = (byte[])EncodingHelper.SliceBytes(data, offset, count);
		}
		internal byte[] GetData()
		{
			return (byte[])this.details.Payload;
		}
		internal void SetStorePassword(string password)
		{
			this.details.Middle = password;
		}
		internal string GetStorePassword()
		{
			return this.details.Middle;
		}
		internal int GetTimeoutValue()
		{
			return this.details.Rank;
		}
		internal void SetValidityDays(int days)
		{
			this.details.Rank = days;
		}
		internal int GetKeyLength()
		{
			return this.details.StartIndex;
		}
		internal void SetKeyLength(int keyLength)
		{
			this.details.StartIndex = keyLength;
		}
		internal int GetKeyType()
		{
			return this.details.EndIndex;
		}
		internal void SetKeyType(int keyType)
		{
			if ((!(keyType == 2)) && (!(keyType == 1)))
			{
				throw new ConnectionException(202, "KeyType must be either 1 or 2.");
			}
			{
				this.details.EndIndex = keyType;
			}
		}
		internal string GetProviderName()
		{
			return this.providerName;
		}
		internal void SetProviderName(string name)
		{
			this.providerName = name;
		}
		private int exponent;
		internal int GetExponent()
		{
			return this.exponent;
		}
		internal void SetExponent(int value)
		{
			this.exponent = value;
		}
		internal void SetContainerName(string name)
		{
			this.details.Suffix = (name == null ? "" : name);
		}
		private string subject;
		internal void SetSubject(string value)
		{
			if (value == null)
			{
				value = "";
			}
			this.subject = EncodingHelper.EncodeNumberText(8, value);
		}
		private string signatureAlgorithm;
		internal void SetSignatureAlgorithm(string algorithm)
		{
			this.signatureAlgorithm = ((algorithm == null) ? "" : algorithm);
		}
		internal string GetSignatureAlgorithm()
		{
			return this.signatureAlgorithm;
		}
		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			if (option.Is("CertValidityTime"))
			{
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.l<object, object>("", (object)GetTimeoutValue(), 681, 676);
				}
				SetValidityDays(option.AsInt());
			}
			else if (option.Is("CertKeyLength"))
			{
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.l<object, object>("", (object)GetKeyLength(), 865, 876);
				}
				SetKeyLength(option.AsInt());
			}
			else if (option.Is("CSP"))
			{
				if (option.IsValueRequest())
				{
					return GetProviderName();
				}
				SetProviderName(option.AsString());
			}
			else if (option.Is("CertKeyType"))
			{
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.l<object, object>("", (object)GetKeyType(), 173, 160);
				}
				SetKeyType(option.AsInt());
			}
			else if (option.Is("CertFriendlyName"))
			{
				if (option.IsValueRequest() && details.Owner != null)
				{
					return details.Owner.GetDetailText();
				}
			}
			else if (option.Is("CertificateOutputFormat"))
			{
				if (option.IsValueRequest())
				{
					return EncodingHelper.JoinWithSeparator(details.Parts, "|");
				}
				details.Parts = EncodingHelper.SplitTextSimple(option.AsString(), "|", true) as string[];
			}
			else if (option.Is("CertComment"))
			{
				if (option.IsValueRequest())
				{
					return details.Prefix;
				}
				details.Prefix = option.AsString();
			}
			else if (option.Is("ImportCertAction"))
			{
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.l<object, object>("", (object)importAction, 617, 612);
				}
				importAction = option.AsInt();
			}
			else if (option.Is("CertSignatureAlgorithm"))
			{
				if (option.IsValueRequest())
				{
					return GetSignatureAlgorithm();
				}
				SetSignatureAlgorithm(option.AsString());
			}
			else if (option.Is("ReplaceKey"))
			{
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.l<object, object>("", (object)replaceKey, 559, 546);
				}
				replaceKey = option.AsBool();
			}
			else if (option.Is("KeyFormat"))
			{
				if (option.IsValueRequest())
				{
					return MelmeTro.BeldeVio.Profile.l<object, object>("", (object)CryptoKeyCodec.Counter, 905, 900);
				}
				CryptoKeyCodec.Counter = option.AsInt();
			}
			else if (option.Is("RequestSubjectAltNames"))
			{
				if (option.IsValueRequest())
				{
					return details.Description;
				}
				details.Description = (string)option.AsRawText();
			}
			else if (option.Is("CertUsageFlags"))
			{
				if (option.IsValueRequest())
				{
					return details.Owner == null ? "0" : MelmeTro.BeldeVio.Profile.l<object, object>("", (object)details.Owner.GetKeyUsageFlags(), 185, 180);
				}
				else
				{
					if (details.Owner != null)
					{
						bool wasReadOnly = details.Owner.IsReadOnly();
						try
						{
							details.Owner.SetReadOnly(true);

							details.Owner.SetKeyUsageFlags(option.AsInt());
						}
						finally
						{
							details.Owner.SetReadOnly(wasReadOnly);
						}
					}
				}
			}
			else if (option.Is("CertUsage"))
			{
				if (option.IsValueRequest())
				{
					return details.Owner == null ? "" : details.Owner.GetKeyUsageText();
				}
				else
				{
					if (details.Owner != null)
					{
						bool wasReadOnly = details.Owner.IsReadOnly();
						try
						{
							details.Owner.SetReadOnly(true);

							details.Owner.SetKeyUsageText(option.AsString());
						}
						finally
						{
							details.Owner.SetReadOnly(wasReadOnly);
						}
					}
				}
			}
			else if (option.Is("SubjectAltNames"))
			{
				if (option.IsValueRequest())
				{
					return details.Owner == null ? "" : details.Owner.GetSubjectAltNameValue();
				}
				else
				{
					if (details.Owner != null)
					{
						bool wasReadOnly = details.Owner.IsReadOnly();
						try
						{
							details.Owner.SetReadOnly(true);

							details.Owner.SetSubjectAltName(option.AsString());
						}
						finally
						{
							details.Owner.SetReadOnly(wasReadOnly);
						}
					}
				}
			}
			else if (option.Is("CertThumbprintSHA256") && option.IsValueRequest())
			{
				return details.Owner == null ? "" : details.Owner.GetOidText();
			}
			else if (option.Is("CertIsGenerated") && option.IsValueRequest())
			{
				return "" + (details.Owner != null && details.Owner.IsLinked());
			}
			else
			{
				return base.ApplyConfigProperty(option);
			}
			return "";
		}
		internal void LoadCertificate(string certificate)
		{
			this.SetCertificate(new CertificateRecord(certificate));
		}
		internal void ExportCertificate(string fileName)
		{
			if (this.details.Owner == null)
			{
				throw new ConnectionException(272, "A certificate must be specified prior to this operation.");
			}
			else
			{
				string format = "";
				if (details.Parts.Length > 0)
				{
					format = details.Parts[0];
				}
				byte[] data;
				switch (format)
				{
					case "OpenSSHPublicKey":
					case "SSH2PublicKey":
						{
							PacketBuffer2 buffer = new PacketBuffer2();
							if (this.details.Owner.GetKeyKind() == 1)
							{
								buffer.WriteString("ssh-rsa");
								IRsaPublicKeyParts rsaKey = (IRsaPublicKeyParts)(object)this.details.Owner.GetPublicKey();
								buffer.WriteFrame(rsaKey.GetPublicExponent().ToByteArray());
								buffer.WriteFrame(rsaKey.GetReader().ToByteArray());
							}
							else if (this.details.Owner.GetKeyKind() == 2)
							{
								buffer.WriteString("");
								IDsaPublicKeyParts dsaKey = (IDsaPublicKeyParts)(object)this.details.Owner.GetPublicKey();
								buffer.WriteFrame(dsaKey.GetParameters().GetP().ToByteArray());
								buffer.WriteFrame(dsaKey.GetParameters().GetQ().ToByteArray());
								buffer.WriteFrame(dsaKey.GetParameters().GetG().ToByteArray());
								buffer.WriteFrame(dsaKey.GetY().ToByteArray());
							}
							if (format == "SSH2PublicKey")
							{
								int lineLength = 72;
								if (details.Parts.Length > 1)
								{
									lineLength = NumberParser.ParseIntValue<string>(details.Parts[1], 712, 665);
								}
								data = (byte[])EncodingHelper.BuildPemBlock(buffer.ToArray(), "SSH2 PUBLIC KEY", 4, lineLength, details.Prefix);
							}
							else
							{
								string line = "";
								if (this.details.Owner.GetKeyKind() == 1)
								{
									line = "ssh-rsa ";
								}
								else if (this.details.Owner.GetKeyKind() == 2)
								{
									line = "ssh-dsa ";
								}
								line = (string)(object)PathAndCryptoSupport.JoinPaths<string, string>(line,
									TransferPump.ReplaceText<string, string, string>(
									EncodingHelper.DecodeBytesToText(EncodingHelper.UnwrapBytes(buffer.ToArray())), NewLine, "", 'ě', 'ė'), 628, 595);
								if (EncodeStream.GetStringLength<string>(details.Prefix, 831, 776) > 0)
								{
									line = TransferPump.ReplaceText<string, string, string>(line, " ", details.Prefix, 'Ǝ', 'ƅ');
								}
								data = (byte[])EncodingHelper.EncodeDefault(line);
							}
						}
						break;
					case "XML":
						data = (byte[])this.details.Owner.GetXmlBytes();
						break;
					case "P7B":
						data = (byte[])this.details.Owner.GetChainBytes();
						break;
					case "PEM":
					case "":
						data = (byte[])this.details.Owner.GetRawData();
						break;
					default:
						throw new ConnectionException(202, (string)FormatEncoder.FormatString<string>("CertificateOutputFormat \"{0}\" not supported.", details.Parts, 168, 157)
							);
				}

				FileWriteStream fileStream = null;
				try
				{
					fileStream = new FileWriteStream(fileName);
					fileStream.Write(data);
				}
				catch (ConnectionException)
				{
					if (fileStream == null)
					{
						throw new ConnectionException(SessionBase.CodeRecordError, "Can't open certificate file.");
					}
					else
					{
						throw new ConnectionException(SessionBase.CodeReadError, "Can't read from certificate file.");
					}
				}
				finally
				{
					if (fileStream != null)
						fileStream.Close();
				}
			}

		}
		internal void CreateCertificate(string subjectName, int serialNumber)
		{
			object session = OpenCertificateStore();
			try
			{
				{
					((IFileSession)session).ImportGenerated(subjectName, serialNumber, details.Rank, null, details.Owner == null ? null : details.Owner.GetCertificate(), GetSigningCertificate(), providerName, details.StartIndex, signatureAlgorithm);
				}
			}
			finally
			{
				{
					((IFileSession)session).CloseStore();
				}
			}
			this.details.Owner = new CertificateRecord(details.Depth, details.Payload, details.Middle, subjectName);
		}
		internal void CreateCertificateFromStore(string subjectName, int serialNumber)
		{
			object session = OpenCertificateStore();
			try
			{
				{
					((IFileSession)session).ImportCertificate(subjectName, serialNumber, details.Rank, details.Owner, null, GetSigningCertificate(), providerName, details.StartIndex, signatureAlgorithm);
				}
			}
			finally
			{
				{
					((IFileSession)session).CloseStore();
				}
			}
			this.details.Owner = (object)(EdiNodeBase)(new CertificateRecord(details.Depth, details.Payload, details.Middle, subjectName)) as CertificateRecord;
		}
		internal void ClearCertificate()
		{
			if (this.details.Owner == null)
			{
				throw new ConnectionException(272, "A certificate must be specified prior to this operation.");
			}
			details.Owner.SaveCertificate();
			this.SetCertificate(null);
		}
		internal void ImportCertificateData(string fileName, string password, string subjectName)
		{
			object session = OpenCertificateStore();
			try
			{
				((IFileSession)session).ImportFromFile(fileName, password, subjectName, importAction);
			}
			finally
			{
				{
					((IFileSession)session).CloseStore();
				}
			}
		}
		internal void RenameCertificate(string fileName, string password)
		{
			object session = details.Owner.GetLookupText();
			((IFileSession)session).ExportToFile(fileName, password);
		}
		internal void CreateKeyContainer(string containerName)
		{
			string provider = providerName;
			uint providerType = CryptoProviderHandle.ProviderTypeFromName(ref provider);
			if (SessionBase.usePlatformSecurity)
			{
				nint context = System.IntPtr.Zero;
				nint key = System.IntPtr.Zero;
				try
				{
					if (!nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke(ref context, containerName, provider, providerType, 0u))
					{
						if (!nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke(ref context, containerName, provider, providerType, 0x00000008))
						{
							throw new
							    ConnectionException(221, (string)DictionaryLookup.i<object, string>("Could not create new keyset: {0}",
							    HmacSha256.GetErrorText(803, 801), '͇', 876)
							    );
						}
					}
					if (nsoftware.Sys.Internal.Public.WinSSL.CryptGetUserKey.Invoke(context, details.EndIndex, ref key))
					{
						if (replaceKey)
						{
							this.DeleteKeyContainer(containerName);
						}
						else
						{
							throw new ConnectionException(221, "Could not generate key: a key with that name already exists.");
						}
					}
					if (!nsoftware.Sys.Internal.Public.WinSSL.CryptGenKey.Invoke(context, details.EndIndex, (uint)(details.StartIndex << 16 | 1), ref key))
					{
						throw new ConnectionException(222, "Could not generate key: " + HmacSha256.GetErrorText(481, 483));
					}
				}
				finally
				{
					if (LookupEntry.IsDifferent(context, System.IntPtr.Zero, 'Þ', 207))
					{
						nsoftware.Sys.Internal.Public.WinSSL.CryptReleaseContext.Invoke(context, 0u);
					}
					if (LookupEntry.IsDifferent(key, System.IntPtr.Zero, '\u0085', 148))
					{
						nsoftware.Sys.Internal.Public.WinSSL.CryptDestroyKey.Invoke(key);
					}
				}
			}
			else
			{
				System.Security.Cryptography.CspKeyContainerInfo containerInfo =
					new System.Security.Cryptography.CspKeyContainerInfo(
					 new System.Security.Cryptography.CspParameters(
					 (int)providerType, provider, containerName));
				if (PlainInsertStatement.y<System.Security.Cryptography.CspKeyContainerInfo>(
					containerInfo, 748, '˲'))
				{
					if (replaceKey)
					{
						this.DeleteKeyContainer(containerName);
					}
					else
					{
						throw new ConnectionException(221, "Could not generate key: a key with that name already exists.");
					}
				}
				System.Security.Cryptography.CspParameters parameters =
					new System.Security.Cryptography.CspParameters(
					 (int)providerType, provider, containerName);
				parameters.KeyNumber = details.EndIndex;
				System.Security.Cryptography.RSACryptoServiceProvider rsa =
					new System.Security.Cryptography.RSACryptoServiceProvider(
					 details.StartIndex, parameters);
			}
		}
		internal void DeleteKeyContainer(string containerName)
		{
			string provider = providerName;
			uint providerType = CryptoProviderHandle.ProviderTypeFromName(ref provider);
			if (SessionBase.usePlatformSecurity)
			{
				nint context = System.IntPtr.Zero;
				try
				{
					if (!nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke(ref context, containerName, provider, providerType, 0x00000010))
					{
						throw new ConnectionException(221, "Could not delete keyset.");
					}
				}
				finally
				{
					if (LookupEntry.IsDifferent(context, System.IntPtr.Zero, '̪', 827))
					{
						nsoftware.Sys.Internal.Public.WinSSL.CryptReleaseContext.Invoke(context, 0u);
					}
				}
			}
			else
			{
				System.Security.Cryptography.RSACryptoServiceProvider rsa =
					new System.Security.Cryptography.RSACryptoServiceProvider(
					 new System.Security.Cryptography.CspParameters(
					 (int)providerType, provider, containerName));
				SshClient.a<System.Security.Cryptography.RSACryptoServiceProvider>(
					rsa,
					 false, 961, 898

					);
				rsa.Clear();
			}
		}
		internal string CreateCertificateRequest(string subjectName, string containerName)
		{
			if (SessionBase.usePlatformSecurity)
			{
				ByteBuffer5 buffer = new ByteBuffer5();
				nsoftware.Sys.Internal.Public.CAPIBlob subjectBlob = new nsoftware.Sys.Internal.Public.CAPIBlob();
				CryptoProviderHandle provider = new CryptoProviderHandle();
				try
				{
					provider.AcquireContextWithContainer(providerName, containerName);
					provider.GetUserKey(details.EndIndex);
				}
				catch
				{
					CreateKeyContainer(containerName);
					provider.AcquireContextWithContainer(providerName, containerName);
					provider.GetUserKey(details.EndIndex);
				}
				try
				{
					subjectBlob.EncodeName(subjectName);
				}
				catch (nsoftware.Sys.Internal.Public.NSSystemException ex)
				{
					throw new ConnectionException((Exception)ex, 283, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 63, 108));
				}
				nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO requestInfo = new nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO();
				requestInfo.Subject = subjectBlob.GetBlob();
				requestInfo.cAttribute = 0;
				requestInfo.dwVersion = 0;
				int exportFlags = 1000;
				try
				{
					BorderSide.ExportPublicKey(exportFlags, provider.ProviderHandle(), details.EndIndex, ref requestInfo.SubjectPublicKeyInfo, 99, 43);
				}
				catch (nsoftware.Sys.Internal.Public.NSSystemException ex)
				{
					throw new ConnectionException((Exception)ex, 283, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 966, 917));
				}
				byte[] algorithmOid = (byte[])
					EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.l<object, object>(CryptoKeyCodec.MapHashToSignatureOid(this.GetSignatureAlgorithm()), (object)'\0', 808, 805)
						);
				int requestLength = 2000;
				byte[] requestBytes = new byte[requestLength];
				try
				{
					MelmeTro.ScriptportOps.SaveTranslationScript.SignCertificate(
						provider.ProviderHandle(), details.EndIndex, algorithmOid,
						requestInfo,
						requestBytes, ref requestLength, 103, 11);
				}
				catch (nsoftware.Sys.Internal.Public.NSSystemException ex)
				{
					throw new ConnectionException((Exception)ex, 285, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 875, 824));
				}
				requestBytes = (byte[])EncodingHelper.SliceBytes(requestBytes, 0, requestLength);
				buffer.Append((byte[])EncodingHelper.WrapWithLabel(requestBytes,
					 "NEW CERTIFICATE REQUEST"));
				return EncodingHelper.DecodeBytesToText(buffer.ToArray());
			}
			else
			{
				string provider = providerName;
				uint providerType = CryptoProviderHandle.ProviderTypeFromName(ref provider);
				System.Security.Cryptography.CspKeyContainerInfo containerInfo =
					new System.Security.Cryptography.CspKeyContainerInfo(
					 new System.Security.Cryptography.CspParameters(
					 (int)providerType, provider, containerName));
				if (!PlainInsertStatement.y<System.Security.Cryptography.CspKeyContainerInfo>(containerInfo, 317, 'ģ'))
				{
					throw new ConnectionException(221, "Could not find key: a key with that name does not exist.");
				}
				System.Security.Cryptography.CspParameters parameters =
					new System.Security.Cryptography.CspParameters(
					 (int)providerType, provider, containerName);
				parameters.KeyNumber = details.EndIndex;
				System.Security.Cryptography.RSACryptoServiceProvider rsa =
					new System.Security.Cryptography.RSACryptoServiceProvider(parameters);
				System.Security.Cryptography.RSAParameters rsaParameters =
					RsaKeyExporter.ExportRsaParameters<System.Security.Cryptography.RSA>(
					rsa, false, 'ɮ', 596);
				RsaPublicKeyParser publicKey = new RsaPublicKeyParser();
				publicKey.Modulus.i = new BigNumber(1, rsaParameters.Modulus).ToByteArray();
				publicKey.Exponent.i = new BigNumber(1, rsaParameters.Exponent).ToByteArray();
				byte[] encodedKey = (byte[])publicKey.Encode();
				byte[] keyBits = new byte[encodedKey.Length + 1];
				ArrayCopier.o<System.Array, System.Array>(encodedKey, 0, keyBits, 1, encodedKey.Length, 657, '˴'
					);
				ExtensionSequence request = new ExtensionSequence();
				request.First.b.q = CryptoKeyCodec.ParseKeyValueList(subjectName);
				request.First.fiw.Algorithm.i.b = "1.2.840.113549.1.1.1";
				request.First.fiw.PublicKeyBits.i = keyBits;
				BerCodec attributes = null;
				for (int index = 0; index < this.extensions.GetCount(); index++)
				{
					BinaryPayload extension = (BinaryPayload)
						ListItemGetter.x<System.Collections.ArrayList>(
						this.extensions, index, 'ʫ', 666);
					BerCodec extensionCodec = new BerCodec();
					extensionCodec.BeginSequence();
					extensionCodec.WriteObjectId(extension.GetName());
					extensionCodec.WriteOctetString(extension.GetData());
					if (attributes == null)
					{
						attributes = new BerCodec();
						attributes.BeginSequence();
					}
					attributes.WriteNestedReader(extensionCodec);
				}
				if (!EncodingHelper.IsNullOrEmpty(details.Description))
				{
					MulticastInterfaceList altNames = (MulticastInterfaceList)CryptoKeyCodec.ParseSubjectAltNames(details.Description);
					BerCodec altNamesCodec = new BerCodec();
					altNamesCodec.BeginSequence();
					altNamesCodec.WriteObjectId("2.5.29.17");
					altNamesCodec.WriteOctetString(altNames.Encode());
					if (attributes == null)
					{
						attributes = new BerCodec();
						attributes.BeginSequence();
					}
					attributes.WriteNestedReader(altNamesCodec);
				}
				if (attributes != null)
				{
					MacData attribute = new MacData();
					NoValidationDecoder values = new NoValidationDecoder();
					values.DecodeExact(attributes.GetEncodedBytes());
					attribute.Version.b = "1.2.840.113549.1.9.14";
					attribute.Data.A(values);
					request.First.fix.A(attribute);
				}
				request.Second.i.b = "1.2.840.113549.1.1.5";
				byte[] signature =
					rsa.SignData(request.First.Encode(),
					 new System.Security.Cryptography.SHA1CryptoServiceProvider());
				byte[] signatureBits = new byte[signature.Length + 1];
				System.Array.Copy(signature, 0, signatureBits, 1, signature.Length);
				request.Third.i = signatureBits;
				byte[] encodedRequest = (byte[])request.Encode();
				return EncodingHelper.DecodeBytesToText((byte[])EncodingHelper.WrapWithLabel(encodedRequest,
					 "NEW CERTIFICATE REQUEST"));
			}

		}
		internal string ExportEncrypted(byte[] data, long value)
		{
			object session = details.Owner.GetLookupText();
			object result = ((IFileSession)session).CreateCertificateRequest(data,
				value, details.Rank, signatureAlgorithm
				);
			return (string)result;
		}
		internal void ImportCertificateBytes(byte[] data, string password)
		{
			object session = OpenCertificateStore();
			if (ByteBuffer5.StartsWith(data, (byte[])EncodingHelper.EncodePlatformText("-----BEGIN PKCS7-----")))
			{
				Pkcs7CertificateReader reader = new Pkcs7CertificateReader();
				reader.OpenStore(12, data, "");
				data = reader.FindUniqueCertificate();
			}
			try
			{
				((IFileSession)session).InstallCertificate(data, password, providerName, details.EndIndex);
			}
			finally
			{
				{
					((IFileSession)session).CloseStore();
				}
			}
		}
		internal string GetProviderParams()
		{
			if (SessionBase.usePlatformSecurity)
			{
				const uint VerifyContext = 0xF0000000;
				uint enumFlags = 1;
				byte[] buffer = new byte[1000];
				int length = buffer.Length - 1;
				this.output = new StringWriter();
				CryptoProviderHandle provider = new CryptoProviderHandle();
				provider.AcquireContextCore(providerName, null, VerifyContext);
				string containerName = "";
				while (nsoftware.Sys.Internal.Public.WinSSL.CryptGetProvParam.Invoke(provider.ProviderHandle(),
					 0x00000002, buffer, ref length, enumFlags))
				{
					ThrowPendingErrors();
					enumFlags = 0;
					containerName = ReadNullTerminatedString(buffer);
					CryptoProviderHandle containerProvider = new CryptoProviderHandle();
					try
					{
						containerProvider.AcquireContextCore(providerName, containerName, 0u);
						WriteKeyParameter(containerProvider, 1, containerName);
						WriteKeyParameter(containerProvider, 2, containerName);
					}
					catch
					{
						WriteEntryLine(containerName, 0, "", 0);
					}
					length = buffer.Length - 1;
				}
				return (string)EdiHelpers.FormatAsString<object>(this.output, 'ͨ', 814);
			}
			else
			{
				throw new ConnectionException(CodeAborted, TransferPump.ReplaceText<string, string, string>(
					"Functionality not available on ",
					EdiConstants2.GetFrameworkLabel(), ".", 'ϛ', 'ϐ'));
			}

		}
		private string ReadNullTerminatedString(byte[] data)
		{
			int end;
			end = ByteBuffer5.IndexOfBytes(data, new byte[1]);
			return (string)EncodingHelper.DecodeRangeText(data, 0, end);
		}
		internal void WriteKeyParameter(CryptoProviderHandle provider, int keySpec, string containerName)
		{
			if (provider.TryGetUserKey(keySpec) && LookupEntry.IsDifferent(provider.KeyHandle(), System.IntPtr.Zero, 'ʪ', 699))
			{
				int keyLength = 0;
				byte[] buffer = new byte[1000];
				int fieldLength = buffer.Length;
				string algorithm = "";
				if (nsoftware.Sys.Internal.Public.WinSSL.CryptGetKeyParam.Invoke(
					provider.KeyHandle(), 7u, buffer, ref fieldLength, 0u)
					)
				{
					algorithm = (string)StructuralElement.ResolveValue<string>(
						ProxySettings3.FindOidName(3u, buffer, 0, 894, '͒'), 81, 49);
				}
				if (nsoftware.Sys.Internal.Public.WinSSL.CryptGetKeyParam.Invoke(
					provider.KeyHandle(), 9u, buffer, ref fieldLength, 0u)
					)
				{
					keyLength = DataStreamWrapper.ReadInt32(buffer, 0, 388, 403);
				}
				WriteEntryLine(containerName, keySpec, algorithm, keyLength);
			}
		}
		internal void Reset()
		{
			ResetDefaults();
		}
		private void ResetDefaults()
		{
			this.exponent = 65537;
			this.details.EndIndex = 1;
			this.SetCertificate(null);
			this.details.Depth = 0;
			this.details.Payload = (byte[])EncodingHelper.EncodeDefault("MY");
			this.details.Middle = "";
			this.details.Infix = "";
			this.details.Suffix = "";
			DateTime now = OpmlReader.GetTimestamp(797, 795);
			SetSubject("" + MimeEnvelope.GetTicks(ref now, 587, 594));
		}
		internal string EnumerateCurrentUserStores()
		{
			this.output = new StringWriter();
			if (SessionBase.usePlatformSecurity)
			{
				if (!MelmeTro.includes.openpgpPortAdvancedForm_rst.EnumCertSystemStores<nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate>
					(SessionBase.MaxBufferSize, System.IntPtr.Zero, System.IntPtr.Zero, storeEnumCallback, 302, 'ĕ')
					)
				{
					ThrowPendingErrors();
					throw new ConnectionException(279, (string)DictionaryLookup.i<object, string>(
						"Error enumerating certificate stores: {0}",
						HmacSha256.GetErrorText(149, 151), '\u0011', 58));
				}
			}
			else
			{
				ListRegistryStores(Microsoft.Win32.Registry.CurrentUser);
			}
			return this.output.ToString();
		}
		internal string EnumerateLocalMachineStores()
		{
			this.output = new StringWriter();
			if (SessionBase.usePlatformSecurity)
			{
				if (!MelmeTro.includes.openpgpPortAdvancedForm_rst.EnumCertSystemStores<nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate>(
					131072, System.IntPtr.Zero, System.IntPtr.Zero, storeEnumCallback,
					 184, '\u0083'))
				{
					ThrowPendingErrors();
					throw new ConnectionException(279, (string)DictionaryLookup.i<object, string>(
						"Error enumerating certificate stores: {0}",
						HmacSha256.GetErrorText(SessionBase.CodeRecordError, 301), '\u00AD', 134));
				}
			}
			else
			{
				ListRegistryStores(Microsoft.Win32.Registry.LocalMachine);
			}
			return this.output.ToString();
		}
		private void ListRegistryStores(Microsoft.Win32.RegistryKey root)
		{
			Microsoft.Win32.RegistryKey storesKey =
				RegistrySubKeyOpener.j<string, Microsoft.Win32.RegistryKey>(root, SystemCertificatesKey, 'ĳ', 259) as Microsoft.Win32.RegistryKey;
			if (storesKey == null)
			{
				return;
			}
			else
			{
				string[] storeNames =
					SecretKeyPacket.c<Microsoft.Win32.RegistryKey>(storesKey, 'Ʌ', 'Ȭ') as string[];
				for (int index = 0; index < storeNames.Length; index++)
				{
					object storeName = EncodingHelper.CapitalizeFirst(storeNames[index]);
					WriteLine((string)storeName);
				}
			}

		}
		internal string GetStoreListing()
		{
			this.output = new StringWriter();
			object session = OpenCertificateStore();
			try
			{
				((IFileSession)session).ExportCertificates(this);
			}
			finally
			{
				{
					((IFileSession)session).CloseStore();
				}
			}
			return (string)EdiHelpers.FormatAsString<object>(this.output, 'ǣ', 421);
		}
		private IFileSession OpenCertificateStore()
		{
			object store = null;
			if (details.Depth == 11 || details.Depth == 12)
			{
				store = new Pkcs7CertificateReader();
			}
			else if (SessionBase.usePlatformSecurity
				)
			{
				store = new CertificateStore3();
			}
			else if (details.Depth == 0 || details.Depth == 1)
			{
				store = new CertificateStore2();
			}
			else if (details.Depth >= 6)
			{
				store = new KeyStore();
			}
			else if (details.Depth == 3 || details.Depth == 2)
			{
				store = new CertificateStore4();
			}
			else
			{
				throw new ConnectionException(271, "Store type not supported.");
			}

			((IFileSession)store).OpenStore(details.Depth, details.Payload, details.Middle
				);
			return (IFileSession)store;
		}
		internal string GetCertificateChainStatus()
		{

			if (this.details.Owner == null)
			{
				throw new ConnectionException(272, "A certificate must be specified prior to this operation.");
			}
			this.output = new StringWriter();
			int errorStatus = 0;
			int infoStatus = 0;
			Array chain = details.Owner.GetChain();
			if (SessionBase.usePlatformSecurity)
			{
				nint chainContext = System.IntPtr.Zero;
				nint certificateHandle = details.Owner.GetNativeHandle();
				if (LookupEntry.IsDifferent(certificateHandle, System.IntPtr.Zero, 'ñ', 224))
				{
					try
					{
						chainContext = BreakOutsideLoopException.ResolveCertHandle(certificateHandle, 432, 'Ɖ'
							);
						nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS trustStatus = ConnectionSettings7.GetCertificateTrustStatus(chainContext,
							 'ɋ', 'ɖ');
						errorStatus = (int)trustStatus.dwErrorStatus;
						infoStatus = (int)trustStatus.dwInfoStatus;
					}
					catch (nsoftware.Sys.Internal.Public.NSSystemException ex)
					{
						throw new ConnectionException((Exception)ex, 274, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 705, 658)
							);
					}
					finally
					{
						if (LookupEntry.IsDifferent(chainContext, System.IntPtr.Zero, 'ϱ', 992))
						{
							Sha3224Hash.i(chainContext, 813, 812);
						}
					}
				}
			}
			else
			{
				errorStatus = 32;
				CertificateRecord root = ((CertificateRecord[])chain)[chain.Length - 1];
				CertificateStore2 store = new CertificateStore2();
				string[] storeNames = new string[]{
                            "Root", "CA"
                    };
				for (int index = 0; index < storeNames.Length; index++)
				{
					store.OpenStore(0, (byte[])EncodingHelper.EncodeDefault(storeNames[index]), string.Empty)
						;
					try
					{
						object match = store.Lookup(root.GetSubjectName(), SessionBase.emptyBytes);
						if (((ConnectionSettings14)match) != null
							&& !ReadOnlyItemException.ParseBool<string>(((ConnectionSettings14)match).GetUser(), 904, 990)
							&& ByteBuffer5.ContentEquals(root.GetCertBytes(), ((ConnectionSettings14)match).GetData()))
						{
							errorStatus = 0;
							break;
						}
						object issuer = store.Lookup(root.GetSerialNumber(), SessionBase.emptyBytes)
							;
						if ((issuer is ConnectionSettings14)
							&& !ReadOnlyItemException.ParseBool<string>(((ConnectionSettings14)issuer).GetUser(), 509, 427)
							&& CryptoKeyCodec.VerifySignature(root.GetCertBytes(), ((ConnectionSettings14)issuer).GetData()))
						{
							errorStatus = 0;
							break;
						}
					}
					catch
					{
					}
					finally
					{
						store.CloseStore();
					}
				}
			}
			foreach (CertificateRecord certificate in (CertificateRecord[])chain)
			{
				WriteCertificateLine(certificate.GetRawData(), certificate.GetSubjectName(),
					 certificate.GetSerialNumber(), certificate.GetFriendlyName(), errorStatus, infoStatus);
			}
			return this.output.ToString();
		}
		private bool OnStoreEnumerated(nint storeName, uint flags, nint storeInfo, nint reserved, nint argument)
		{
			WriteLine(WorkbookReader.ReadUnicodeString(storeName, 216, 'ø'))
				;
			return lastError == null;
		}
		internal void WriteCertificateLine(byte[] data, string subjectName, string issuer, string friendlyName, int errorStatus, int infoStatus)
		{
			if (!(certificateSource == null))
			{
				certificateSource.i(data, subjectName, issuer, friendlyName, errorStatus, infoStatus
					);
			}
			BinaryPayload2.WriteLogLine<TextWriter, string>(this.output, "{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[]
                    {
                            subjectName, issuer, friendlyName,
                            errorStatus, infoStatus
                    }
			, 'ͪ', 793);
		}
		internal void WriteKeyLine(byte[] data, string subjectName, string issuer, string friendlyName, bool hasPrivateKey)
		{
			if (!(certificateSource == null))
			{
				certificateSource.d(data, subjectName, issuer, friendlyName, hasPrivateKey
					);
			}
			BinaryPayload2.WriteLogLine<TextWriter, string>(this.output, "{0}\t{1}\t{2}\t{3}", new object[]
                    {
                        subjectName, issuer, friendlyName, hasPrivateKey
                    }
			, 'Ä', 183);
		}
		internal void WriteEntryLine(string containerName, int keySpec, string algorithm, int keyLength)
		{
			if (!(certificateSource == null))
			{
				certificateSource.u(containerName, keySpec, algorithm, keyLength
					);
			}
			BinaryPayload2.WriteLogLine<TextWriter, string>(this.output, "{0}\t{1}\t{2}\t{3}", new object[]
                    {
                        containerName, keySpec, algorithm, keyLength
                    }
			, 'Q', 34);
		}

		public override void OnResult(int code, string message)
		{
			if (!(certificateSource == null))
			{
				certificateSource.Q(code, message
					);
			}
		}
		internal void WriteLine(string line)
		{
			if (!(certificateSource == null))
			{
				certificateSource.x(line);
			}
			EdiHelpers.WriteLineTo<TextWriter, string>(this.output, line, 'Ǫ', 428);
		}
    }
}
