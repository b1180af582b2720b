/*
 * Keeps certificate and certificate-store settings (key length and type, validity days, CSP name,
 * signature algorithm, output format, store type, store name and password) and uses them to
 * export, write, list and check certificates. The settings are read and set through typed methods
 * or by name through ApplyConfig. base.Transport holds the current Certificate, and null means
 * none is selected. The listing and report methods first put a fresh StringWriter in
 * settings.Writer. The Write* and AppendLine methods then send each entry to the optional
 * IDataSink and also append a formatted line to that writer, whose text the caller returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using nsoftware.Sys.Internal.Public;
using Microsoft.Win32;
using System.Net;
using MelmeTro.SftpconnectorOps;

namespace SFTPConnector10U
{
	internal sealed class CertStoreSession : SftpConnectionBase
	{
		/// <summary>
		/// Kept in a field so the delegate passed to CertEnumSystemStore stays referenced while
		/// native code calls back into OnStoreEnumerated.
		/// </summary>
		private WinSSL.StoreEnumCallbackDelegate storeEnumCallback;
		/// <summary>
		/// Set to 65537 by InitializeDefaults, which overrides the 0 assigned in the constructor.
		/// </summary>
		private int publicExponent;
		private string extraText;
		/// <summary>
		/// Store name as UTF-8 bytes, "MY" by default, passed to every store provider built by
		/// CreateStoreProvider and to the Certificate made by ExportCertificate.
		/// </summary>
		private byte[] storeName;
		/// <summary>
		/// Parts of the CertificateOutputFormat setting split on "|": element 0 picks the format in
		/// WriteCertificateFile, and the optional element 1 sets the SSH2 line width.
		/// </summary>
		private string[] outputFormat;
		/// <summary>
		/// Holds most settings (store type in Position, validity days in Length, key type in
		/// Offset, password in Prefix, CSP in Name, signature algorithm in Label) plus the Writer
		/// that collects listing output.
		/// </summary>
		private CmsDecryptStream2.ParseContext settings;

		/// <summary>
		/// Sets every field, then calls InitializeDefaults, which overwrites several of them. The
		/// values that survive are key length 1024, Depth 3, validity 0x16d (365) days, signature
		/// algorithm "SHA1", the CSP name, ReplaceKey false, output format {""} and an empty
		/// RequestSubjectAltNames. Writer stays null until a listing method replaces it.
		/// </summary>
		internal CertStoreSession(object d, object e) : base(e)
		{
			base.Transport = new Certificate();
			ArrayList xs = new ObjectList();
			this.settings.Entries = xs as ObjectList;
			base.ProtocolVersion = 1024;
			int u = 3;
			this.settings.Depth = u;
			int apz = 0;
			this.settings.Offset = apz;
			this.publicExponent = 0;
			int bae = 0;
			this.settings.Position = bae;
			int baf = 0x16d;
			this.settings.Length = baf;
			string x = "";
			this.settings.Text = (string) x;
			this.extraText = "";
			base.Username = "";
			object RecValue = "SHA1";
			this.settings.Label = RecValue as string;
			object y = "";
			this.settings.Prefix = y as string;
			base.Passphrase = "";
			object str2 = "";
			this.settings.Suffix = (string) str2;
			object str3 = "Microsoft Base Cryptographic Provider v1.0";
			this.settings.Name = (string) str3;
			base.IsConnecting = false;
			this.storeName = PemCodec.EncodeUtf8("MY");
			object[] objArray4 = new string[] { "" };
			this.outputFormat = (string[]) objArray4;
			object imp = null;
			this.settings.Writer = (StringWriter) imp;
			base.SecurityContext = null;
			string str4 = "";
			this.settings.Value = str4;

			// d is used only if it implements IDataSink; otherwise entries are written to
			// settings.Writer alone.
			if (d is IDataSink)
			{
				base.SecurityContext = (IDataSink) d;
			}

			this.storeEnumCallback = new WinSSL.StoreEnumCallbackDelegate(this.OnStoreEnumerated);
			this.InitializeDefaults();
		}

		internal ObjectList GetCertList()
		{
			object obj2 = this.settings.Entries;
			return (obj2 as ObjectList);
		}

		internal Certificate GetCertificate()
		{
			IPathProvider q = base.Transport;
			return (Certificate) q;
		}

		/// <summary>
		/// Passing null clears the certificate but keeps the current Entries list, which
		/// InitializeDefaults relies on when it calls SetCertificate(null).
		/// </summary>
		internal void SetCertificate(Certificate d)
		{
			base.Transport = d;
			if (!(d == null))
			{
				this.settings.Entries = (ObjectList) d.GetExtensionCollection();
			}
		}

		/// <summary>
		/// The value picks the provider class in CreateStoreProvider; for example 11 or 12 always
		/// gives Pkcs7Loader, while 4 or 5 fails there unless platform security is on.
		/// </summary>
		internal void SetStoreType(int d)
		{
			this.settings.Position = d;
		}

		/// <summary>
		/// d must not be null, because d.Length is read before any copy is made.
		/// </summary>
		internal void SetKeyData(byte[] d)
		{
			SetKeyDataRange(d, 0, d.Length);
		}

		internal void SetKeyDataRange(byte[] d, int e, int h)
		{
			this.storeName = PemCodec.Slice(d, e, h);
		}

		internal void SetPassword(string e)
		{
			this.settings.Prefix = e;
		}

		internal int GetValidityDays()
		{
			int y = this.settings.Length;
			return y;
		}

		internal void SetValidityDays(int d)
		{
			this.settings.Length = d;
		}

		internal int GetKeyLength()
		{
			int d = base.ProtocolVersion;
			return d;
		}

		internal void SetKeyLength(int d)
		{
			base.ProtocolVersion = d;
		}

		internal int GetKeyType()
		{
			int x = this.settings.Offset;
			return x;
		}

		/// <summary>
		/// Only 1 or 2 is accepted; any other value throws error 0xca and leaves the stored key
		/// type unchanged, and the CertKeyType setting in ApplyConfig goes through the same check.
		/// </summary>
		internal void SetKeyType(int d)
		{
			if (!(d == 2 || d == 1))
			{
				throw new SftpException2(0xca, "KeyType must be either 1 or 2.");
			}
			this.settings.Offset = d;
		}

		internal string GetEncodingFlag()
		{
			object obj2 = this.settings.Name;
			return (string) obj2;
		}

		internal void SetCspName(string e)
		{
			this.settings.Name = (string) e;
		}

		/// <summary>
		/// Null is turned into an empty string first, so Username is always set from a string.
		/// </summary>
		internal void GetConfigValue(string d)
		{
			if (d == null)
			{
				d = "";
			}
			base.Username = PemCodec.IntToText(8, d);
		}

		internal void SetSignatureAlgorithm(string d)
		{
			this.settings.Label = d ?? "";
		}

		internal string GetSignatureAlgorithm()
		{
			object obj2 = this.settings.Label;
			return (obj2 as string);
		}

		/// <summary>
		/// Each branch handles one setting name. When d.V() is true the current value becomes the
		/// result, otherwise the entry's value is stored and "" is returned. Names not listed fall
		/// through to the base class.
		/// </summary>
		protected internal override string ApplyConfig(ConfigEntry d)
		{
			object str = "";
			bool z;
			if (d.u("CertValidityTime"))
			{
				if (d.V())
				{
					// The current validity day count is turned into text; for example the default
					// gives "365".
					str = RandomSource.JoinValues<object, object>("", (object) this.GetValidityDays(), '\u00ee', 183);
				}
				else
				{
					this.SetValidityDays(d.t());
				}
			}
			else if (d.u("CertKeyLength"))
			{
				if (d.V())
				{
					str = RandomSource.JoinValues<object, object>("", (object) this.GetKeyLength(), '\u03c2', 923);
				}
				else
				{
					this.SetKeyLength(d.t());
				}
			}
			else if (d.u("CSP"))
			{
				if (d.V())
				{
					str = this.GetEncodingFlag();
				}
				else
				{
					this.SetCspName(d.D());
				}
			}
			else if (d.u("CertKeyType"))
			{
				if (d.V())
				{
					str = RandomSource.JoinValues<object, object>("", (object) this.GetKeyType(), '\u0275', 556);
				}
				else
				{
					this.SetKeyType(d.t());
				}
			}
			else if (d.u("CertFriendlyName"))
			{
				// Writing this setting does nothing, and reading it with no certificate returns
				// "".
				if (!(!d.V() || (base.Transport == null)))
				{
					str = base.Transport.GetSerialNumber();
				}
			}
			else if (d.u("CertificateOutputFormat"))
			{
				if (d.V())
				{
					str = PemCodec.JoinWithSeparator(this.outputFormat, "|");
				}
				else
				{
					this.outputFormat = PemCodec.SplitTextTrimmed(d.D(), "|", true);
				}
			}
			else if (d.u("CertComment"))
			{
				if (d.V())
				{
					str = this.settings.Text;
				}
				else
				{
					this.settings.Text = (string) d.D();
				}
			}
			else if (d.u("ImportCertAction"))
			{
				if (d.V())
				{
					str = RandomSource.JoinValues<object, object>("", (object) this.settings.Depth, '\u01de', 391);
				}
				else
				{
					this.settings.Depth = d.t();
				}
			}
			else if (d.u("CertSignatureAlgorithm"))
			{
				if (d.V())
				{
					str = this.GetSignatureAlgorithm();
				}
				else
				{
					this.SetSignatureAlgorithm(d.D());
				}
			}
			else if (d.u("ReplaceKey"))
			{
				if (d.V())
				{
					str = RandomSource.JoinValues<object, object>("", (object) base.IsConnecting, '\u009c', 197);
				}
				else
				{
					base.IsConnecting = d.n();
				}
			}
			else if (d.u("KeyFormat"))
			{
				if (d.V())
				{
					str = RandomSource.JoinValues<object, object>("", (object) KeyCodec.adf, '\u020b', 594);
				}
				else
				{
					// KeyCodec.adf is static, so this value is shared by every session, not kept
					// per instance.
					KeyCodec.adf = d.t();
				}
			}
			else if (d.u("RequestSubjectAltNames"))
			{
				if (d.V())
				{
					str = this.settings.Value;
				}
				else
				{
					this.settings.Value = (string) d.a();
				}
			}
			else if (d.u("CertUsageFlags"))
			{
				// Reading with no certificate returns "0"; writing with no certificate is ignored
				// without an error.
				if (d.V())
				{
					if (base.Transport != null)
					{
						str = RandomSource.JoinValues<object, object>("", (object) base.Transport.GetKeyUsageByte(), '\u0171', 296);
					}
					else
					{
						str = "0";
					}
				}
				else if (base.Transport != null)
				{
					// The certificate's read-only state is saved and set to true before the
					// change, and the finally block restores it even if the setter throws.
					z = base.Transport.IsReadOnly();
					try
					{
						base.Transport.SetReadOnly(true);
						base.Transport.SetKeyUsageBits(d.t());
					}
					finally
					{
						base.Transport.SetReadOnly(z);
					}
				}
			}
			else if (d.u("CertUsage"))
			{
				if (d.V())
				{
					if (base.Transport == null)
					{
						str = "";
					}
					else
					{
						str = base.Transport.GetKeyUsageText();
					}
				}
				else if (base.Transport != null)
				{
					z = base.Transport.IsReadOnly();
					try
					{
						base.Transport.SetReadOnly(true);
						base.Transport.SetKeyUsageFromText(d.D());
					}
					finally
					{
						base.Transport.SetReadOnly(z);
					}
				}
			}
			else if (d.u("SubjectAltNames"))
			{
				if (d.V())
				{
					if (base.Transport == null)
					{
						str = "";
					}
					else
					{
						str = base.Transport.GetSubjectAltNameText();
					}
				}
				else if (base.Transport != null)
				{
					z = base.Transport.IsReadOnly();
					try
					{
						base.Transport.SetReadOnly(true);
						base.Transport.SetAlternativeNames(d.D());
					}
					finally
					{
						base.Transport.SetReadOnly(z);
					}
				}
			}
			else if (d.u("CertThumbprintSHA256") && d.V())
			{
				if (base.Transport == null)
				{
					str = "";
				}
				else
				{
					str = base.Transport.GetPublicKeyData();
				}
			}
			else
			{
				return base.ApplyConfig(d);
			}
			return (str as string);
		}

		/// <summary>
		/// Writes the current certificate to file d in the format named by outputFormat[0], and
		/// throws 0x110 if no certificate is set.
		/// </summary>
		internal void WriteCertificateFile(string d)
		{
			object obj3;
			object keyInfo;
			if (base.Transport == null)
			{
				string err = "A certificate must be specified prior to this operation.";
				throw new SftpException2(0x110, err as string);
			}

			string str = "";
			if (this.outputFormat.Length > 0)
			{
				str = this.outputFormat[0];
			}
			Array output = SftpConnectionBase.EmptyBytes;

			string certificateOutputFormat = str as string;
			int num = -1;
			if (certificateOutputFormat != null)
			{
				// The name-to-case table is built once in a static field and reused. The empty
				// name maps to the same case as "PEM", so the default output format {""} writes
				// GetCertificateBytes.
				if (LookupTables.IndexMap == null)
				{
					Dictionary<string, int> dictionary = new Dictionary<string, int>(6);
					dictionary.Add("OpenSSHPublicKey", 0);
					dictionary.Add("SSH2PublicKey", 1);
					dictionary.Add("XML", 2);
					dictionary.Add("P7B", 3);
					dictionary.Add("PEM", 4);
					dictionary.Add("", 5);
					LookupTables.IndexMap = dictionary;
				}
				// Any name not in the table leaves num at -1, which reaches the default case and
				// throws 0xca.
				if (!LookupTables.IndexMap.TryGetValue(certificateOutputFormat, out num))
				{
					num = -1;
				}
			}
			switch (num)
			{
			case 0:
			case 1:
			{
				// Both SSH cases build the same key blob first. Key algorithm 1 writes "ssh-rsa"
				// followed by two buffers from the public key info; algorithm 2 writes four
				// buffers. Any other algorithm leaves the blob empty.
				obj3 = new PacketBuffer();
				bool flag3 = base.Transport.GetKeyAlgorithmCode() == 1;
				if (flag3)
				{
					((PacketBuffer) obj3).WriteString("ssh-rsa");
					keyInfo = (IChannelSource) base.Transport.GetPublicKeyInfo();
					((PacketBuffer) obj3).WriteBuffer(((IChannelSource) keyInfo).GetSecond().f());
					((PacketBuffer) obj3).WriteBuffer(((IChannelSource) keyInfo).N().f());
				}
				else
				{
					flag3 = base.Transport.GetKeyAlgorithmCode() == 2;
					if (flag3)
					{
						((PacketBuffer) obj3).WriteString("");
						keyInfo = (IChannelReader) base.Transport.GetPublicKeyInfo();
						((PacketBuffer) obj3).WriteBuffer(((IChannelReader) keyInfo).z().A().f());
						((PacketBuffer) obj3).WriteBuffer(((IChannelReader) keyInfo).z().j().f());
						((PacketBuffer) obj3).WriteBuffer(((IChannelReader) keyInfo).z().O().f());
						((PacketBuffer) obj3).WriteBuffer(((IChannelReader) keyInfo).PublicValue().f());
					}
				}
				flag3 = AlgorithmIdentifier2.AreEqual<string, string>(str, "SSH2PublicKey", 558, 537);
				if (flag3)
				{
					int num2;
					// The line width defaults to 0x48 (72). A second format part overrides it; for
					// example "SSH2PublicKey|64" gives 64.
					num2 = 0x48;
					if (this.outputFormat.Length > 1)
					{
						num2 = ValueHolder.ParseInt<string>(this.outputFormat[1], 877, 826);
					}
					output = PemCodec.FormatPemBlock(((PacketBuffer) obj3).ToArray(), "SSH2 PUBLIC KEY", 4, num2, this.settings.Text);
				}
				else
				{
					// The one-line form is a type prefix, the converted blob text with CRLF
					// sequences replaced by "", and, if CertComment is not empty, a space and the
					// comment.
					string str2 = "";
					flag3 = base.Transport.GetKeyAlgorithmCode() == 1;
					if (flag3)
					{
						str2 = "ssh-rsa ";
					}
					else
					{
						flag3 = base.Transport.GetKeyAlgorithmCode() == 2;
						if (flag3)
						{
							str2 = "ssh-dsa ";
						}
					}
					str2 = StringJoiner.JoinStrings<string, string>(str2 as string, StringJoiner2.K<string, string, string>(PemCodec.BytesToUtf8Text(PemCodec.DecodeBase64Bytes(((PacketBuffer) obj3).ToArray())), "\r\n", "", 0x20c, 0x219), 0x3d6, '\u03a4');
					if (HttpFileReceiver.GetStringLength<string>(this.settings.Text, 0x1a7, '\u01f2') > 0)
					{
						str2 = StringJoiner2.K<string, string, string>(str2 as string, " ", this.settings.Text, 0x197, 0x183);
					}
					output = PemCodec.EncodeUtf8(str2 as string);
				}
				break;
			}
			case 2:
				output = base.Transport.GetBanner();
				break;
			case 3:
				output = base.Transport.GetPkcs7Bytes();
				break;
			case 4:
			case 5:
				output = base.Transport.GetCertificateBytes();
				break;
			default:
			{
				string format = "CertificateOutputFormat \"{0}\" not supported.";
				// The message is formatted with the whole outputFormat array, not only its first
				// part.
				string err = FileTransfer.FormatText<string>(format, this.outputFormat, '\u00de', '\u0091');
				throw new SftpException2(0xca, err as string);
			}
			}

			object file = null;
			try
			{
				// If the Credentials constructor throws, file is still null and the error is
				// 0x12f; a failure after it opened gives 0x131. Wj runs in the finally block only
				// when the object was created.
				try
				{
					file = new Credentials(d as string);
					((Credentials) file).Wg(output as byte[]);
				}
				catch (SftpException2)
				{
					if (file == null)
					{
						throw new SftpException2(0x12f, "Can't open certificate file.");
					}
					throw new SftpException2(0x131, "Can't read from certificate file.");
				}
			}
			finally
			{
				if (file as Credentials != null)
				{
					(file as Credentials).Wj();
				}
			}
		}

		/// <summary>
		/// Builds a provider for the current store settings and opens a session with name e, e1,
		/// validity days, the current certificate's handle (or null), the entry list, CSP name, key
		/// length and signature algorithm. The provider is disconnected even on failure.
		/// </summary>
		internal void ExportCertificate(string e, int e1)
		{
			object obj2;
			obj2 = this.CreateStoreProvider();
			try
			{
				((ISessionClient) obj2).OpenSession((string) e, e1, this.settings.Length, null, (base.Transport == null) ? null : base.Transport.GetHandle(), this.GetCertList(), (string) this.settings.Name, base.ProtocolVersion, (string) this.settings.Label);
			}
			finally
			{
				((ISessionClient) obj2).Disconnect();
			}
			// Runs only if OpenSession returned, so a failed call leaves Transport unchanged. On
			// success the current certificate becomes one looked up by store type, store name,
			// password and name e.
			base.Transport = new Certificate(this.settings.Position, this.storeName, this.settings.Prefix, (string) e);
		}

		/// <summary>
		/// Resets only the fields InitializeDefaults touches. Key length, validity days, CSP,
		/// signature algorithm, output format and the other ApplyConfig values keep their current
		/// values.
		/// </summary>
		internal void ResetSettings()
		{
			this.InitializeDefaults();
		}

		private void InitializeDefaults()
		{
			this.settings.Suffix = "";
			this.publicExponent = 0x10001;
			this.settings.Offset = 1;
			// Clears the certificate without replacing Entries, so the list from the constructor
			// or the last SetCertificate call stays.
			this.SetCertificate(null);
			this.settings.Position = 0;
			this.storeName = PemCodec.EncodeUtf8("MY");
			this.settings.Prefix = "";
			base.Passphrase = "";
			this.extraText = "";
			string str2 = "";
			DateTime uKey = HmacMd5Hash.ComputeTimestamp(736, 644);
			// Username is set from text built from a computed timestamp, so a new value is taken
			// on every reset.
			this.GetConfigValue(str2 as string + nsoftware.Sys.Internal.Public.CSystemException.ComputeTicks(ref uKey, 686, 662));
		}

		/// <summary>
		/// Lists the system store names for one location into a fresh writer and returns its text.
		/// It mirrors ListLocalMachineStores and differs only in the enumeration flag and the
		/// registry hive.
		/// </summary>
		internal string GetHostName()
		{
			this.settings.Writer = new StringWriter();
			if (SftpConnectionBase.UsePlatformSecurity)
			{
				// Each store found calls OnStoreEnumerated. When it returns false, enumeration
				// stops and this call fails, and ThrowPendingErrors gets a chance to raise the
				// stored error before the generic message.
				if (!WinSSL.CertEnumSystemStore(0x10000, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback))
				{
					base.ThrowPendingErrors();
					object msg = FormatBase.FormatText<string, object>("Error enumerating certificate stores: {0}", NSSystem.FormatLastError(), '\u0135', 341);
					throw new SftpException2(0x117, msg as string);
				}
			}
			else
			{
				// Without platform security, the store names come from the registry hive instead
				// of the native API.
				this.ListRegistryStores(Registry.CurrentUser);
			}
			object text = ObjectStack.ConvertToStringOrNull<object>(this.settings.Writer, 90, '\u0064');
			return (text as string);
		}

		internal string ListLocalMachineStores()
		{
			this.settings.Writer = new StringWriter();
			if (SftpConnectionBase.UsePlatformSecurity)
			{
				if (!WinSSL.CertEnumSystemStore(0x20000, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback))
				{
					base.ThrowPendingErrors();
					object msg = FormatBase.FormatText<string, object>("Error enumerating certificate stores: {0}", NSSystem.FormatLastError(), '\u00f3', 147);
					throw new SftpException2(0x117, msg as string);
				}
			}
			else
			{
				this.ListRegistryStores(Registry.LocalMachine);
			}
			object text = ObjectStack.ConvertToStringOrNull<object>(this.settings.Writer, 0xa9, '\u0097');
			return (text as string);
		}

		/// <summary>
		/// If the subkey cannot be opened, the method returns and adds nothing. Otherwise each
		/// subkey name is passed through PemCodec.FirstCharRest and appended as one line.
		/// </summary>
		private void ListRegistryStores(RegistryKey d)
		{
			object obj2 = HmacHelper.a<string, RegistryKey>(d, "Software\\Microsoft\\SystemCertificates", '\u03cd', 0x393);
			if ((obj2 as RegistryKey) == null)
			{
				return;
			}
			var array = DirectoryFileAccessor.O<RegistryKey>(obj2 as RegistryKey, 959, '\u03dd');
			var length = ((string[]) array).Length;
			int index = 0;
			while (index < length)
			{
				string name = ((string[]) array)[index];
				object obj3 = PemCodec.FirstCharRest(name as string);
				this.AppendLine((string) obj3);
				index++;
			}
		}

		/// <summary>
		/// The provider gets this session as its options argument inside a fresh writer, so
		/// anything it writes through AppendLine or the Write* methods during the call becomes the
		/// returned text.
		/// </summary>
		internal string GetStoreText()
		{
			this.settings.Writer = new StringWriter();
			ISessionClient val = this.CreateStoreProvider();
			try
			{
				val.ApplyOptions(this);
			}
			finally
			{
				val.Disconnect();
			}
			object imp4 = ObjectStack.ConvertToStringOrNull<object>(this.settings.Writer, 0x3da, '\u03e4');
			return (imp4 as string);
		}

		/// <summary>
		/// The order of the checks matters. Store types 11 and 12 use Pkcs7Loader even with
		/// platform security, and all other types use CertStore when platform security is on.
		/// Without it, 0 and 1 use CertificateStore, 6 and above use CertificateStore3, and 2 and 3
		/// use Pkcs12Store. Types 4 and 5 and negative values throw 0x10f. The caller owns the
		/// returned provider and must call Disconnect.
		/// </summary>
		private ISessionClient CreateStoreProvider()
		{
			object obj2 = null;
			if ((this.settings.Position == 11) || (this.settings.Position == 0xc))
			{
				obj2 = new Pkcs7Loader();
			}
			else if (SftpConnectionBase.UsePlatformSecurity)
			{
				obj2 = new CertStore();
			}
			else if ((this.settings.Position == 0) || (this.settings.Position == 1))
			{
				obj2 = new CertificateStore();
			}
			else if (this.settings.Position >= 6)
			{
				obj2 = new CertificateStore3();
			}
			else
			{
				if ((this.settings.Position != 3) && (this.settings.Position != 2))
				{
					throw new SftpException2(0x10f, "Store type not supported.");
				}
				obj2 = new Pkcs12Store();
			}
			((ISessionClient) obj2).SendPacket(this.settings.Position, this.storeName, this.settings.Prefix);
			return (obj2 as ISessionClient);
		}

		/// <summary>
		/// Reports each certificate in the chain with one shared pair of error and info status
		/// values, which start at 0. With platform security they come from the native chain's trust
		/// status and stay 0 if the certificate has no native handle.
		/// </summary>
		internal string GetChainReport()
		{
			if (base.Transport == null)
			{
				string err = "A certificate must be specified prior to this operation.";
				throw new SftpException2(0x110, err as string);
			}
			this.settings.Writer = new StringWriter();
			int num = 0;
			int num2 = 0;
			Array objArray5 = base.Transport.GetChain();
			if (SftpConnectionBase.UsePlatformSecurity)
			{
				IntPtr zero = IntPtr.Zero;
				IntPtr handle = base.Transport.GetNativeHandle();
				if (CachedSession.AreHandlesDifferent(handle, IntPtr.Zero, 938, '\u03ee'))
				{
					try
					{
						zero = CertMgrLib.GetChainContext(handle);
						CERT_TRUST_STATUS cERT_TRUST_STATUS = CertMgrLib.GetTrustStatus(zero);
						num = cERT_TRUST_STATUS.dwErrorStatus;
						num2 = cERT_TRUST_STATUS.dwInfoStatus;
					}
					catch (NSSystemException exception)
					{
						throw new SftpException2(exception, 0x112, CRas.S<Exception>(exception, 794, 785));
					}
					finally
					{
						if (CachedSession.AreHandlesDifferent(zero, IntPtr.Zero, 144, '\u00d4'))
						{
							// The chain context is freed in the finally block only when one was
							// obtained, including when GetTrustStatus throws.
							WinSSL.CertFreeCertificateChain(zero);
						}
					}
				}
			}
			else
			{
				// Without platform security, the error status starts at 0x20 and becomes 0 only if
				// the last chain element's subject or issuer is found in the Root or CA store with
				// a non-empty mode and matching payload. Lookup errors are ignored, and each store
				// is disconnected before the next one is tried.
				num = 0x20;
				Certificate[] chain = objArray5 as Certificate[];
				Certificate last = chain[chain.Length - 1];
				CertificateStore store = new CertificateStore();
				string[] storeNames = new string[] { "Root", "CA" };
				for (int index = 0; index < storeNames.Length; index++)
				{
					store.SendPacket(0, PemCodec.EncodeUtf8(storeNames[index]), string.Empty);
					try
					{
						object subject = store.ReadRecord(last.GetSubjectName(), SftpConnectionBase.EmptyBytes);
						if ((subject is HostConfig) && !VerifyCert.IsEmptyOrMissing<string>(((HostConfig) subject).GetMode(), 835, '\u036b') && ByteBuffer.ContentEquals(last.GetProductTag(), ((HostConfig) subject).GetPayload()))
						{
							num = 0;
							break;
						}
						object issuer = store.ReadRecord(last.GetIssuerName(), SftpConnectionBase.EmptyBytes);
						if ((issuer is HostConfig) && !VerifyCert.IsEmptyOrMissing<string>(((HostConfig) issuer).GetMode(), 621, '\u0245') && KeyCodec.n(last.GetProductTag(), ((HostConfig) issuer).GetPayload()))
						{
							num = 0;
							break;
						}
					}
					catch (Exception)
					{
					}
					finally
					{
						store.Disconnect();
					}
				}
			}
			Certificate[] certificates = objArray5 as Certificate[];
			for (int position = 0; position < certificates.Length; position++)
			{
				Certificate certificate = certificates[position];
				this.WriteChainEntry(certificate.GetCertificateBytes(), certificate.GetSubjectName(), certificate.GetIssuerName(), certificate.GetSignatureAlgorithm(), num, num2);
			}
			return this.settings.Writer.ToString();
		}

		/// <summary>
		/// Appends the enumerated store name, then returns false to stop enumeration once an error
		/// has been recorded on the base class.
		/// </summary>
		private bool OnStoreEnumerated(IntPtr d, uint x, IntPtr reserved, IntPtr storeInfo, IntPtr argument)
		{
			this.AppendLine(AppGetTask.j(d, 746, 673));
			return base.LastError == null;
		}

		/// <summary>
		/// A line is "subject, issuer, algorithm, error status, info status" separated by tabs,
		/// with both statuses in lowercase hex; for example an error status of 0x20 prints as "20".
		/// settings.Writer must already be set by a listing method.
		/// </summary>
		internal void WriteChainEntry(byte[] d, string e, string x, string y, int h, int i)
		{
			if (base.SecurityContext != null)
			{
				base.SecurityContext.SendBlock(d, e as string, x as string, y as string, h, i);
			}
			StringWriter imp = this.settings.Writer;
			string format = "{0}\t{1}\t{2}\t{3:x}\t{4:x}";
			object obj3 = new object[] { e, x, y, h, i };
			SystemNTLM.WriteFormattedLine<TextWriter, string>(imp, format, obj3 as object[], 612, '\u0262');
		}

		internal void WriteEntryFlag(byte[] d, string e, string x, string y, bool h)
		{
			if (base.SecurityContext != null)
			{
				base.SecurityContext.SendRecord(d, e as string, x as string, y as string, h);
			}
			StringWriter imp = this.settings.Writer;
			string format = "{0}\t{1}\t{2}\t{3}";
			object obj3 = new object[] { e as string, x as string, y as string, h };
			SystemNTLM.WriteFormattedLine<TextWriter, string>(imp, format, obj3 as object[], 149, '\u0093');
		}

		internal void WriteLogEntry(string d, int e, string x, int y)
		{
			if (base.SecurityContext != null)
			{
				base.SecurityContext.SendEntry(d, e, x, y);
			}
			StringWriter imp = this.settings.Writer;
			string format = "{0}\t{1}\t{2}\t{3}";
			object obj3 = new object[] { d, e, x, y };
			SystemNTLM.WriteFormattedLine<TextWriter, string>(imp, format, obj3 as object[], 681, '\u02af');
		}

		/// <summary>
		/// Only forwards to the sink; nothing is written to settings.Writer.
		/// </summary>
		public override void WriteValue(int d, string x)
		{
			if (base.SecurityContext != null)
			{
				base.SecurityContext.SendCommand(d, x);
			}
		}

		/// <summary>
		/// Sends the line to the sink, if any, then appends it to settings.Writer, so it needs a
		/// writer set up by one of the listing methods.
		/// </summary>
		internal void AppendLine(string e)
		{
			if (base.SecurityContext != null)
			{
				base.SecurityContext.SendNotice(e as string);
			}
			SubjectAltName.WriteLine<TextWriter, string>(this.settings.Writer, e as string, '\u00f2', 235);
		}

		/// <summary>
		/// Completes an asynchronous request-stream call on d with the result x and returns the
		/// stream.
		/// </summary>
		internal static Stream GetRequestStream<T0, T1>(T1 d, T0 x, short seed, char key) where T0 : IAsyncResult where T1 : WebRequest
		{
			return d.EndGetRequestStream(x);
		}

		internal sealed class CallbackState
		{
			internal bool IsActive;
			internal RemoteLocation Owner;
		}
	}
}
