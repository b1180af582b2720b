/*
 * Runs the client side of an SSH-2 session on top of SshTransport. OpenConnection calls
 * ResetSession, which prepares the transport, calls base.ResetSession and then authenticates the
 * user for the connection service through StringToString. Until sessionState reaches 4,
 * HandleMessage routes every message to HandleKexMessage. HandleKexMessage is a small state
 * machine that calls HandleGroupKexReply and HandleKexReply in order, and HandleKexReply decides
 * whether the server host key is trusted. Later, terminal, resize and service requests go out as
 * channel request packets. Events and log lines pass to the two sink objects kept in settings, and
 * ApplyConfigProperty exposes the trust, authentication, Kerberos and terminal options by name.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Collections;
using System.Resources;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Security;
using MelmeTro;
using System.Net.Sockets;
using System.Configuration;
using System.Net.Security;

namespace QuadeRix
{
	internal class SshClientSession : SshTransport
	{
		/// <summary>
		/// Holds several settings in one object: Name is the signed user certificate text, Index
		/// the authentication mode, Value the Kerberos realm, and Detail and Extra the two event
		/// sinks.
		/// </summary>
		private MelmeTro.src.databaseTemplate_rsd.TemplateEntry settings = new MelmeTro.src.databaseTemplate_rsd.TemplateEntry();

		/// <summary>
		/// Host key the caller trusts. When it is set, the first-exchange decision in
		/// HandleKexReply becomes whether the server's public key equals this one.
		/// </summary>
		private CertificateRecord trustedHostKey;

		/// <summary>
		/// Starting value of the accept decision in HandleKexReply. A set trustedHostKey replaces
		/// it.
		/// </summary>
		private bool acceptAnyHostKey;

		/// <summary>
		/// Comma-separated fingerprints. A case-insensitive match with the server's formatted
		/// fingerprint accepts the host key.
		/// </summary>
		private string acceptedFingerprints;

		/// <summary>
		/// CA key line in the 'type base64 comment' form that DecodeHostKey reads. ParseCaKeys also
		/// uses it to decide whether the certificate host key algorithm is offered.
		/// </summary>
		private string caKeys;

		/// <summary>
		/// User name, sent UTF-8 encoded in every authentication request.
		/// </summary>
		private string userName;

		/// <summary>
		/// Host key from the first exchange of a connection. Null means the next exchange runs full
		/// trust checks; non-null means a re-key must present the same key.
		/// </summary>
		private CertificateRecord serverHostKey;

		/// <summary>
		/// When true, the first authentication request uses method none to learn the server's
		/// method list.
		/// </summary>
		private bool tryNoneFirst;

		/// <summary>
		/// When true, each authentication method is tried at most once per StringToString run.
		/// </summary>
		private bool doNotRepeatAuthMethods;

		/// <summary>
		/// Passed as the delegation flag to the Kerberos Authenticate call.
		/// </summary>
		private bool kerberosDelegation;

		/// <summary>
		/// When true, a signed public key request answered with failure is treated as success.
		/// </summary>
		private bool allowRejectedSignature;

		/// <summary>
		/// Selector passed to SshAlgorithmNames.GetGssApiMechanisms to choose the mechanism OIDs
		/// offered.
		/// </summary>
		private int gssApiMechanisms;

		/// <summary>
		/// Error codes carried by ConnectionException. Several throws below use the literal values
		/// 1030, 1032, 1033 and 1036 instead of these names.
		/// </summary>
		public const int ErrorHostKeyRejected = 1030;

		public const int ErrorHostKeyVerify = 1031;

		public const int ErrorAuthFailed = 1032;

		public const int ErrorChannelOpen = 1033;

		public const int ErrorKeyExchange = 1034;

		public const int ErrorSessionClosed = 1035;

		public const int ErrorGeneral = 1036;

		/// <summary>
		/// Authentication modes. StringToString compares settings.Index with 5 and 6 and indexes
		/// its tried-method flags by the same numbers.
		/// </summary>
		public const int AuthModeNone = 0;

		public const int AuthModeMultiFactor = 1;

		public const int AuthModePassword = 2;

		public const int AuthModePublicKey = 3;

		public const int AuthModeKeyboardInteractive = 4;

		public const int AuthModeGssApiWithMic = 5;

		public const int AuthModeCustom = 6;

		public const int AuthModeGssApiKeyExchange = 7;

		/// <summary>
		/// Key types as GetKeySize reports them: 1 leads to ssh-rsa, any other non-zero value leads
		/// to ssh-dss, and 0 skips public key authentication.
		/// </summary>
		public const int KeyTypeNone = 0;

		public const int KeyTypeRsa = 1;

		public const int KeyTypeDss = 2;

		internal ITokenWriter eventSink;

		internal string hostName;

		internal ElementList authMethodList;

		internal PsObject channelList;

		internal string commandText;

		internal string responseText;

		internal long bytesSent;

		internal StreamWrapper inputStream;

		internal long bytesReceived;

		internal int exitStatus;

		internal SshChannel activeChannel;

		internal StreamWrapper outputStream;

		internal StreamWrapper errorStream;

		internal string remotePath;

		internal long fileSize;

		internal string fileName;

		internal bool isTransferring;

		internal int timeoutSeconds;

		internal int rows;

		internal int columns;

		internal string terminalType;

		internal bool isInteractive;

		internal int optionValue1;

		internal int optionValue2;

		internal int optionValue3;

		internal int optionValue4;

		internal int optionValue5;

		internal int optionValue6;

		internal SshChannel channel;

		internal int fileTime;

		/// <summary>
		/// Sets the defaults: mode 2 (password), none tried first, no repeated methods, delegation
		/// on, and a preferred group size of 1024 bits. aa is checked for both sink interfaces, so
		/// one object may fill both slots.
		/// </summary>
		public SshClientSession(object aa, object ac) : base(aa, (Socket)null, ac)
		{
			this.settings = new MelmeTro.src.databaseTemplate_rsd.TemplateEntry();
			this.trustedHostKey = null;
			this.acceptAnyHostKey = false;
			this.acceptedFingerprints = "";
			this.caKeys = "";
			this.settings.Name = "";
			this.userName = "";
			base.Name = "";
			this.serverHostKey = null;
			this.settings.Index = 2;
			this.tryNoneFirst = true;
			this.doNotRepeatAuthMethods = true;
			this.settings.Value = null;
			this.kerberosDelegation = true;
			this.allowRejectedSignature = false;
			this.gssApiMechanisms = 0;
			this.settings.Detail = null;
			this.settings.Extra = null;
			if (aa is IResultBuilder)
			{
				this.settings.Extra = (aa as IResultBuilder);
			}
			if (aa is IBaseSink)
			{
				this.settings.Detail = (aa as IBaseSink);
			}
			// The ClientSSHVersion option reads and writes this same value.
			this.SetRemoteVersion("SSH-2.0-IP*Works! SSH Client v9.0");
			this.WindowSizeSeed = 1024;
		}

		/// <summary>
		/// Binds sinks from a new settings object. A slot whose interface aa does not implement
		/// keeps its previous sink.
		/// </summary>
		public override void SetSettingsObject(object aa)
		{
			if (aa is IResultBuilder)
			{
				this.settings.Extra = (aa as IResultBuilder);
			}
			if (aa is IBaseSink)
			{
				this.settings.Detail = (aa as IBaseSink);
			}
			base.SetSettingsObject(aa);
		}

		/// <summary>
		/// Drops both sinks before the base detaches, so later events and log lines reach no one.
		/// </summary>
		public override void Detach()
		{
			this.settings.Extra = null;
			this.settings.Detail = null;
			base.Detach();
		}

		/// <summary>
		/// Accessors over the fields above. Their names do not follow the fields:
		/// GenerateKeyParameters returns userName, GetRemoteVersion returns base.Name, GetHostKey
		/// returns the authentication mode and GetDefaultHost returns the GSS-API selector.
		/// </summary>
		public CertificateRecord GetSigningCertificate()
		{
			return this.trustedHostKey;
		}

		public bool HasValidHeader()
		{
			return this.acceptAnyHostKey;
		}

		public string GenerateKeyParameters()
		{
			return this.userName;
		}

		public string GetRemoteVersion()
		{
			return base.Name;
		}

		public int GetHostKey()
		{
			return this.settings.Index;
		}

		public int GetDefaultHost()
		{
			return this.gssApiMechanisms;
		}

		public string GetSigningCertificate2()
		{
			return this.caKeys;
		}

		/// <summary>
		/// Setters matching the getters above. SetResponseText writes base.Name, which password and
		/// explicit Kerberos authentication send as the password.
		/// </summary>
		public void SetHostKey2(CertificateRecord aa)
		{
			this.trustedHostKey = aa;
		}

		public void SetOverwriteFlag(bool aa)
		{
			this.acceptAnyHostKey = aa;
		}

		public void SetCulture(string aa)
		{
			this.userName = aa;
		}

		public void SetResponseText(string aa)
		{
			base.Name = aa;
		}

		public void SetAuthMode(int aa)
		{
			this.settings.Index = aa;
		}

		public void SetIntSetting(int aa)
		{
			this.gssApiMechanisms = aa;
		}

		/// <summary>
		/// Stores the CA key and rebuilds the host key algorithm list from the base list. For
		/// example, the base list [ssh-rsa, cert, ssh-dss] becomes [cert, ssh-rsa, ssh-dss] when a
		/// CA key is set, and [ssh-rsa, ssh-dss] when the key is empty.
		/// </summary>
		public void ParseCaKeys(string aa)
		{
			this.caKeys = aa;
			string[] aa2 = (string[])base.GenerateKeyParameters();
			ElementList list = new ElementList();
			if (!EncodingHelper.IsNullOrEmpty(aa))
			{
				// With a CA key, the certificate algorithm goes first so that it is preferred in
				// negotiation.
				SessionHandler.CollectState<ArrayList, object>(list, "ssh-rsa-cert-v01@openssh.com", 950, 979);
			}
			for (int i = 0; i < aa2.Length; i = checked(i + 1))
			{
				// The certificate name is skipped here, so it appears at most once, and not at all
				// without a CA key.
				if (!EncodingHelper.EqualsIgnoreCaseText(aa2[i], "ssh-rsa-cert-v01@openssh.com"))
				{
					SessionHandler.CollectState<ArrayList, object>(list, aa2[i], 443, 478);
				}
			}
			string[] result = new string[list.GetCount()];
			for (int i = 0; i < list.GetCount(); i = checked(i + 1))
			{
				result[i] = (string)list.GetItem(i);
			}
			this.SetHostKeyArray(result);
		}

		/// <summary>
		/// Reads or writes one option by name. A get returns the current value as text; a set
		/// stores the value and returns an empty string. Names not handled here go to the base
		/// class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet aa)
		{
			object result = "";
			if (aa.NameIs("UseNone"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.tryNoneFirst, 63, 50);
				}
				else
				{
					this.tryNoneFirst = aa.GetBoolValue();
				}
			}
			else if (aa.NameIs("AcceptAnyServerCert") || aa.NameIs("SSHAcceptAnyServerHostKey"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.HasValidHeader(), 846, 835);
				}
				else
				{
					this.SetOverwriteFlag(aa.GetBoolValue());
				}
			}
			else if (aa.NameIs("SSHAcceptServerHostKeyFingerPrint"))
			{
				if (aa.IsGet())
				{
					result = this.acceptedFingerprints;
				}
				else
				{
					this.acceptedFingerprints = aa.GetStringValue();
				}
			}
			else if (aa.NameIs("SSHAcceptServerCAKey"))
			{
				if (aa.IsGet())
				{
					result = this.GetSigningCertificate2();
				}
				else
				{
					// Setting the CA key also rebuilds the offered host key algorithm list.
					this.ParseCaKeys(aa.GetStringValue());
				}
			}
			else if (aa.NameIs("DoNotRepeatAuthMethods"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.doNotRepeatAuthMethods, 878, 867);
				}
				else
				{
					this.doNotRepeatAuthMethods = aa.GetBoolValue();
				}
			}
			else if (aa.NameIs("ClientSSHVersion") || aa.NameIs("ClientSSHVersionString"))
			{
				if (aa.IsGet())
				{
					result = base.GetRemoteVersion();
				}
				else
				{
					this.SetRemoteVersion(aa.GetStringValue());
				}
			}
			else if (aa.NameIs("KerberosRealm"))
			{
				if (aa.IsGet())
				{
					result = this.settings.Value;
				}
				else
				{
					// Stored raw; StringToString reads it as the realm for GSS-API authentication.
					this.settings.Value = aa.GetRawValue();
				}
			}
			else if (aa.NameIs("KerberosDelegation"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.kerberosDelegation, 567, 570);
				}
				else
				{
					this.kerberosDelegation = aa.GetBoolValue();
				}
			}
			else if (aa.NameIs("GSSAPIMechanisms"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GetDefaultHost(), 63, 50);
				}
				else
				{
					this.SetIntSetting(aa.GetIntValue());
				}
			}
			else if (aa.NameIs("KerberosCacheCredentials"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", nsoftware.Sys.Internal.Public.Kerberos.GetCacheCredentials(), 435, 446);
				}
				else
				{
					nsoftware.Sys.Internal.Public.Kerberos.SetCacheCredentials(aa.GetBoolValue());
				}
			}
			else if (aa.NameIs("KerberosCacheExpiration"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", nsoftware.Sys.Internal.Public.Kerberos.GetCredentialExpiration(), 998, 1003);
				}
				else
				{
					nsoftware.Sys.Internal.Public.Kerberos.SetCredentialExpiration(aa.GetIntValue());
				}
			}
			else if (aa.NameIs("KerberosReleaseCachedCredentials"))
			{
				// Runs on any access, get or set, and the result stays empty.
				nsoftware.Sys.Internal.Public.Kerberos.ReleaseCachedCredentials();
			}
			else if (aa.NameIs("PreferredDHGroupBits"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.WindowSizeSeed, 391, 394);
				}
				else
				{
					// The value is normalized before it is stored. It becomes the preferred size
					// in the group exchange request, sent between the fixed 1024 and 8192.
					this.WindowSizeSeed = SshAlgorithmNames.NormalizeDhKeySize(aa.GetIntValue());
				}
			}
			else if (aa.NameIs("AllowRejectedSignature"))
			{
				if (aa.IsGet())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.allowRejectedSignature, 190, 179);
				}
				else
				{
					this.allowRejectedSignature = aa.GetBoolValue();
				}
			}
			else if (aa.NameIs("UpdateTerminalSize") && !aa.IsGet())
			{
				string[] array = EncodingHelper.SplitTextDefault(aa.GetStringValue(), ",");
				if (array.Length == 4)
				{
					this.ResizeTerminal(this.GetChannel(array[0]), (int)EncodingHelper.ParseDecimalLong(array[1]), (int)EncodingHelper.ParseDecimalLong(array[2]), (this.CompareStrings(array[3], "true") == 0));
				}
			}
			else if (aa.NameIs("SignedSSHCert"))
			{
				if (aa.IsGet())
				{
					result = "" + this.settings.Name;
				}
				else
				{
					// Signed user certificate text in 'type base64 comment' form. When it is
					// non-empty, it replaces the loaded key blob in public key authentication.
					this.settings.Name = aa.GetStringValue();
				}
			}
			else
			{
				result = base.ApplyConfigProperty(aa);
			}
			return (string)result;
		}

		/// <summary>
		/// Stores aa through GetConfigValue and ac through base.SetIntSetting, the same pair
		/// GetChannels resets to '' and 22, then connects under the session lock. Pending errors
		/// are thrown in finally, so they surface even when OpenConnection fails.
		/// </summary>
		public void Connect(string aa, int ac)
		{
			lock (((SessionBase)this).syncObject)
			{
				try
				{
					this.GetConfigValue(aa);
					base.SetIntSetting(ac);
					this.OpenConnection(true);
				}
				finally
				{
					((ProxyClient)this).ThrowPendingErrors();
				}
			}
		}

		/// <summary>
		/// With true it connects: it is refused with code 104 when already connected, otherwise
		/// ResetSession runs. With false it only clears the channels and the connected flag, if
		/// connected; nothing is sent to the server.
		/// </summary>
		public void OpenConnection(bool aa)
		{
			lock (((SessionBase)this).syncObject)
			{
				if (aa)
				{
					if (this.IsConnected())
					{
						throw new ConnectionException(104, "Already connected. If you want to reconnect, close the current connection first.");
					}
					try
					{
						this.ResetSession();
					}
					catch (Exception ex)
					{
						// Any failure leaves the session marked as not connected before the error
						// is rethrown.
						this.SetConnectedState(false);
						if (ex is ConnectionException)
						{
							// A ConnectionException is wrapped as is; other exceptions get
							// ErrorGeneral with their text appended.
							throw new ConnectionException(ex);
						}
						throw new ConnectionException(ex, ErrorGeneral, "SSH connection failed: " + ConnectionException.GetExceptionText(ex));
					}
				}
				else if (this.IsConnected())
				{
					this.channels.Clear();
					this.SetConnectedState(false);
				}
			}
		}

		/// <summary>
		/// Clears what the previous connection left behind: its counters, exit status and active channel.
		/// </summary>
		protected internal void ClearSessionState()
		{
			this.bytesSent = 0L;
			this.bytesReceived = 0L;
			this.exitStatus = 0;
			this.activeChannel = null;
		}

		/// <summary>
		/// Reads one field of an SSH payload. field lists the types of the payload's fields up to the
		/// one wanted, comma separated: b a byte, f a boolean, i a uint32, l a uint64, s a string, m an mpint.
		/// </summary>
		private static object ReadPayloadField(byte[] payload, string field)
		{
			PacketBuffer2 packet = new PacketBuffer2(payload);
			object value = null;
			// Every listed field is read in order from the payload start, and only the last value
			// is kept. For example, 'b,s' reads the leading byte and then a string, and returns
			// the string bytes. An empty list splits into one empty name, which throws.
			foreach (string type in field.Split(','))
			{
				switch (type.Trim())
				{
					case "b": value = (int)packet.ReadByte(); break;
					case "f": value = packet.ReadBool(); break;
					// Widens through uint, so the four bytes FF FF FF FF give 4294967295 rather
					// than -1.
					case "i": value = (long)(uint)packet.ReadInt32(); break;
					case "l": value = packet.ReadInt64(); break;
					case "s":
					case "m": value = packet.ReadFrame(); break;
					default: throw new ConnectionException(1036, "Unknown SSH field type: " + type + ".");
				}
			}
			return value;
		}

		/// <summary>The payload's field (see ReadPayloadField) as text: strings decoded as UTF-8, numbers in decimal.</summary>
		public string EncodeString(byte[] payload, string field)
		{
			object value = ReadPayloadField(payload, field);
			// Booleans and numbers go through ToString and then lower case, so a true flag comes
			// out as 'true' and a byte 7 as '7'.
			return value is byte[] ? EncodingHelper.DecodeBytesToText((byte[])value) : value.ToString().ToLowerInvariant();
		}

		/// <summary>The payload's field (see ReadPayloadField) as bytes: a string or mpint as it stands, a number big-endian.</summary>
		public byte[] DecodeBytes(byte[] payload, string field)
		{
			object value = ReadPayloadField(payload, field);
			if (value is byte[])
			{
				return (byte[])value;
			}
			PacketBuffer2 packet = new PacketBuffer2();
			// The boxed type picks the encoding: a bool gives one byte, an int from 'b' gives one
			// byte, a long gives eight bytes when the list ends in 'l' and four bytes otherwise.
			// So an 'i' holding 5 gives 00 00 00 05.
			if (value is bool) packet.WriteBool((bool)value);
			else if (value is int) packet.WriteByte((int)value);
			else if (field.EndsWith("l")) packet.WriteInt64((long)value);
			else packet.WriteUInt32((long)value);
			return packet.ToArray();
		}

		/// <summary>Appends a field of the given type (see ReadPayloadField) holding value to the payload.</summary>
		public new byte[] AppendPayloadField(byte[] payload, string type, string value)
		{
			// The value text goes through int, bool or long Parse, so malformed text throws their
			// format exceptions. For 'm' the text is turned into a BigNumber and written as a
			// length-prefixed frame.
			PacketBuffer2 packet = new PacketBuffer2();
			packet.AppendBytes(payload);
			switch (type)
			{
				case "b": packet.WriteByte(int.Parse(value)); break;
				case "f": packet.WriteBool(bool.Parse(value)); break;
				case "i": packet.WriteUInt32(long.Parse(value)); break;
				case "l": packet.WriteInt64(long.Parse(value)); break;
				case "s": packet.WriteString(value); break;
				case "m": packet.WriteFrame(new BigNumber(value).ToByteArray()); break;
				default: throw new ConnectionException(1036, "Unknown SSH field type: " + type + ".");
			}
			return packet.ToArray();
		}

		protected internal override void ResetSession()
		{
			this.ClearSessionState();
			// Forgetting the key makes HandleKexReply run the full trust checks for this
			// connection instead of the re-key comparison.
			this.serverHostKey = null;
			this.SetLineTerminator(SessionBase.crLfBytes);
			((ProxyClient)this).SetOverwriteFlag(true);
			this.ChangeConnection(true, true);
			base.ResetSession();
			// Authentication follows the base reset, for the 'ssh-connection' service.
			this.StringToString("ssh-connection");
			((ProxyClient)this).ThrowPendingErrors();
		}

		public void GetState()
		{
			// Disconnects locally only, without sending anything.
			this.OpenConnection(false);
		}

		public void GetResponseText()
		{
			this.RunKeyExchange();
		}

		/// <summary>
		/// Opens a channel through OpenChannelWithData with no extra data and returns its local id
		/// as text.
		/// </summary>
		public string EnsureParentDirectory(string aa)
		{
			SshChannel channel = (SshChannel)this.OpenChannelWithData(aa, null);
			return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", channel.GetLocalId(), 190, 179);
		}

		/// <summary>
		/// Opens a channel through OpenDirectChannel with the four arguments and returns its local
		/// id as text.
		/// </summary>
		public string ReadProperty(string aa, int ac, string ad, int ae)
		{
			SshChannel channel = (SshChannel)this.OpenDirectChannel(aa, ac, ad, ae);
			return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", channel.GetLocalId(), 413, 400);
		}

		public void RequestTerminal(string aa, string ac, int ad, int ae, bool af, string ag)
		{
			// Looks up the channel by the id text, then sends the terminal request on it.
			SshChannel aa2 = this.GetChannel(aa);
			this.OpenTerminal(aa2, ac, ad, ae, af, ag);
		}

		public void RequestService(string aa, string ac, string ad)
		{
			SshChannel aa2 = this.GetChannel(aa);
			this.StartChannelService(aa2, ac, ad);
		}

		/// <summary>
		/// Restores the defaults. It clears the user, base.Name and both host keys, sets the mode
		/// back to 2, and sets local port 0, port 22 and the list 'aes256-cbc,3des-cbc,aes256-ctr'
		/// through base.SetCulture.
		/// </summary>
		protected internal void GetChannels()
		{
			this.userName = "";
			base.Name = "";
			this.serverHostKey = null;
			this.settings.Index = 2;
			this.trustedHostKey = null;
			this.SetLocalPort(0);
			this.SetLocalHost("");
			this.GetConfigValue("");
			base.SetIntSetting(22);
			this.SetHostKey(null);
			base.SetCulture("aes256-cbc,3des-cbc,aes256-ctr");
			this.SetFirewall(null);
		}

		protected internal override void OnInitialized()
		{
			this.SetRemotePort(22);
		}

		protected internal override string NegotiateAlgorithm(string[] aa, string[] ac)
		{
			return SshTransport.FindCommonAlgorithm(aa, ac);
		}

		/// <summary>
		/// Plain stores for exchange values: both Diffie-Hellman numbers, the two version strings
		/// and the two KEXINIT payloads. SetExchangeHash stores into clientKexInit.
		/// </summary>
		public override void SendDhInit(BigNumber aa)
		{
			this.clientKexValue = aa;
		}

		public override void SendDhReply(BigNumber aa)
		{
			this.serverKexValue = aa;
		}

		public override void ResetExchangeState()
		{
			// Computes serverKexValue to the power DhLocalPublic modulo DhPrime. With DhPrime 23,
			// serverKexValue 8 and DhLocalPublic 6, that is 262144 mod 23 = 13.
			this.DhPeerPublic = this.serverKexValue.ModPow(this.DhLocalPublic, this.DhPrime);
		}

		public override void SendLocalVersion(string aa)
		{
			this.localVersionString = aa;
		}

		public override void ReceiveRemoteVersion(string aa)
		{
			this.remoteVersionString = aa;
		}

		public override string ReadVersionLine()
		{
			return this.remoteVersionString;
		}

		public override void SetExchangeHash(byte[] aa)
		{
			this.clientKexInit = aa;
		}

		public override void SetServerKexInit(byte[] aa)
		{
			this.serverKexInit = aa;
		}

		protected internal override void ReadAlgorithmList(PacketBuffer2 aa)
		{
			base.ReadAlgorithmList(aa);
			// Group exchange first asks the server for a group through GetKexList. A fixed group
			// is set up by InitDhGroup, and the client value goes out at once in message 30.
			if (SshAlgorithmNames.IsGroupExchangeKex(this.KexAlgorithm))
			{
				this.GetKexList();
			}
			else
			{
				this.InitDhGroup();
				this.LogMessage("Sending Diffie-Hellman key exchange initialization request.");
				aa = SshTransport.CreatePacket(30);
				aa.WriteFrame(this.GetClientKexValue().ToByteArray());
				this.WritePacket(aa, true);
			}
		}

		/// <summary>
		/// Sends message 34 with a minimum of 1024, the preferred WindowSizeSeed (1024 by default)
		/// and a maximum of 8192 bits. The server is expected to answer with message 31.
		/// </summary>
		protected internal void GetKexList()
		{
			this.LogMessage("Sending Diffie-Hellman Group key exchange initialization request.");
			PacketBuffer2 packet = SshTransport.CreatePacket(34);
			packet.WriteInt32(1024);
			packet.WriteInt32(this.WindowSizeSeed);
			packet.WriteInt32(8192);
			this.WritePacket(packet, true);
		}

		/// <summary>
		/// Reads the server's prime and generator, then picks SHA-256 for the SHA-256 group
		/// exchange name and SHA-1 otherwise. It draws a random value of bitLength/8 bytes (256
		/// bytes for a 2048-bit prime) and sends the client value in message 32.
		/// </summary>
		protected internal void HandleGroupKexReply(PacketBuffer2 aa)
		{
			// Sign argument 1 reads the bytes as a positive number.
			this.DhPrime = new BigNumber(1, aa.ReadFrame());
			this.DhGenerator = new BigNumber(1, aa.ReadFrame());
			int i = this.DhPrime.BitLength();
			try
			{
				if (TextHelper2.Matches<string, string>(this.KexAlgorithm, SshAlgorithmNames.GroupExchangeSha256Kex, 853, 866))
				{
					this.exchangeHasher = CryptoHelper.CreateHashTransform("SHA256");
				}
				else
				{
					this.exchangeHasher = CryptoHelper.CreateHashTransform("SHA1");
				}
			}
			catch (CryptographicException ex)
			{
				// A hash that cannot be created ends the exchange with ErrorKeyExchange.
				throw new ConnectionException(ErrorKeyExchange, "Cannot set diffie-hellman group: " + ConnectionException.GetExceptionText(ex));
			}
			this.SetDhKey(new BigNumber(CryptoHelper.GenerateRandomBytes(i / 8)));
			this.LogMessage("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + i + " bits.");
			aa = SshTransport.CreatePacket(32);
			aa.WriteFrame(this.clientKexValue.ToByteArray());
			this.WritePacket(aa, true);
		}

		/// <summary>
		/// Handles the server's reply: host key blob, server value and signature. It decides trust
		/// on the first exchange, or requires the same key on a re-key, then checks the signature
		/// over the exchange hash and derives the keys.
		/// </summary>
		protected internal void HandleKexReply(PacketBuffer2 aa)
		{
			this.LogMessage("Verifying server's Diffie-Hellman key exchange response.");
			byte[] array = aa.ReadFrame();
			this.SetSessionId(array);
			byte[] array2 = array;
			byte[] array3 = SessionBase.emptyBytes;
			bool flag = false;
			// A certificate host key is unpacked. The plain RSA key is used for the trust checks
			// and the signature; the CA key and the validity result feed the CA check.
			if (EncodingHelper.EqualsIgnoreCaseText(this.ServerHostKeyAlgorithm, "ssh-rsa-cert-v01@openssh.com"))
			{
				Hashtable hashtable = this.ParseHostKeyBlob(array);
				array2 = (byte[])NetworkHelper.GetDictionaryValue(hashtable, "HostKey");
				array3 = (byte[])NetworkHelper.GetDictionaryValue(hashtable, "CAKey");
				flag = EncodingHelper.EqualsIgnoreCaseText("true", (string)NetworkHelper.GetDictionaryValue(hashtable, "Result"));
			}
			if (this.serverHostKey == null)
			{
				this.serverHostKey = new CertificateRecord(10, array2, "", "");
				// A one-element array, so the verification callback can change the decision.
				bool[] array4 = new bool[1];
				array4[0] = this.acceptAnyHostKey;
				if (this.trustedHostKey != null)
				{
					object trustedKey = this.trustedHostKey.GetPublicKey();
					object serverKey = this.serverHostKey.GetPublicKey();
					if (trustedKey is CertificateResult && serverKey as CertificateResult != null)
					{
						// This replaces the value rather than combining with it, so once a trusted
						// key is set, acceptAnyHostKey no longer counts.
						array4[0] = ConnectionFacade5.ValuesEqual<object, object>(trustedKey as CertificateResult, serverKey as CertificateResult, 359, 318);
					}
				}
				byte[] fingerprint = EncodingHelper.ProcessWithMode(8, EncodingHelper.ProcessWithMode(6, array2));
				string text = "";
				// Two characters per step, joined by ':'. Six characters 'abcdef' become
				// 'ab:cd:ef'.
				for (int i = 0; i < fingerprint.Length;)
				{
					text = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(text, (char)fingerprint[i++], 182, 187);
					text = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(text, (char)fingerprint[i++], 433, 444);
					if (i < fingerprint.Length)
					{
						text = PathAndCryptoSupport.JoinPaths<string, string>(text, ":", 1020, 987);
					}
				}
				if (this.acceptedFingerprints != null && EncodeStream.GetStringLength<string>(this.acceptedFingerprints, 263, 304) > 0)
				{
					string[] array5 = EncodingHelper.SplitText(this.acceptedFingerprints, ",", true, false);
					for (int i = 0; array5 != null && i < array5.Length; i = checked(i + 1))
					{
						// The OR keeps any earlier acceptance.
						array4[0] |= EncodingHelper.EqualsIgnoreCaseText(text, array5[i]);
					}
				}
				// A CA-signed key counts only if nothing else accepted it, the certificate passed
				// its checks, and its CA key bytes equal the decoded configured CA key.
				if (!array4[0] && flag && array3.Length > 0 && !EncodingHelper.IsNullOrEmpty(this.caKeys))
				{
					if (EncodingHelper.BytesEqual(array3, this.DecodeHostKey(this.caKeys, null)))
					{
						array4[0] = true;
					}
				}
				// The sink gets the raw blob, the fingerprint and the algorithm name, and may
				// overwrite the decision in either direction.
				this.NotifyHostKeyVerify(array, text, this.ServerHostKeyAlgorithm, array4);
				if (!array4[0])
				{
					throw new ConnectionException(1030, "Server's host key has been rejected by user.");
				}
			}
			else
			{
				// On a re-key, a key that differs from the first exchange's key throws 1030.
				this.LogMessage("Verifying that server's host key matches original.");
				CertificateRecord record = new CertificateRecord(10, array2, "", "");
				object newKey = record.GetPublicKey();
				object originalKey = this.serverHostKey.GetPublicKey();
				bool flag2 = false;
				if (newKey as CertificateResult != null && originalKey as CertificateResult != null)
				{
					flag2 = ConnectionFacade5.ValuesEqual<object, object>(newKey as CertificateResult, originalKey as CertificateResult, 213, 140);
				}
				if (!flag2)
				{
					throw new ConnectionException(1030, "Server's host key was different during key renegotiation.");
				}
				this.LogMessage("Verified server's host key matched original.");
			}
			this.SendDhReply(new BigNumber(1, aa.ReadFrame()));
			byte[] signature = aa.ReadFrame();
			this.ComputeExchangeHash();
			// For certificates, the signature is checked as plain ssh-rsa against the extracted
			// key.
			string aa2 = TextHelper2.Matches<string, string>(this.ServerHostKeyAlgorithm, "ssh-rsa-cert-v01@openssh.com", 743, 720) ? "ssh-rsa" : this.ServerHostKeyAlgorithm;
			if (!this.VerifySignature(this.serverHostKey, aa2, signature, this.GetExchangeHash()))
			{
				throw new ConnectionException(ErrorHostKeyVerify, "Cannot verify server host key.");
			}
			this.LogMessage("Diffie-Hellman key exchange complete. Calculating key sets.");
			this.SetupCipherKeys();
			// When local keys are not held back until the remote new-keys message, they are
			// activated here.
			if (!this.SendLocalKeysAfterRemote)
			{
				this.OnKeysActivated();
			}
		}

		protected internal override void OnKeysActivated()
		{
			this.LogMessage("Sending new key packet to server. Setting client keys.");
			// Message 21 is written before the outgoing keys switch, so the server receives it
			// under the old keys.
			this.WritePacket(SshTransport.CreatePacket(21), true);
			this.SetClientKeys(this.clientCipherName, this.clientCipherKey, this.clientCipherKeyIv, this.clientMacName, this.clientMacKey, this.clientCompressionName);
		}

		protected internal override void OnNewKeysSent()
		{
			this.LogMessage("Received new key packet from server. Setting server keys.");
			// Incoming keys switch only when the server's new-keys message has arrived.
			this.SetServerKeys(this.serverCipherName, this.serverCipherKey, this.serverCipherKeyIv, this.serverMacName, this.serverMacKey, this.serverCompressionName);
		}

		/// <summary>
		/// Authenticates userName for service aa. A first request learns the method list; then each
		/// pass builds a fresh request, chooses one method and waits for success (52) or failure
		/// (51). The loop ends only on 52.
		/// </summary>
		protected internal void StringToString(string aa)
		{
			// The 'ssh-userauth' service is requested before any authentication request is sent.
			this.RequestService("ssh-userauth");
			this.LogMessage("Authenticating user for service \"" + aa + "\".");
			PacketBuffer2 packet = SshTransport.CreatePacket(50);
			packet.WriteEncodedString(this.userName, "UTF-8");
			packet.WriteEncodedString(aa, "US-ASCII");
			if (this.tryNoneFirst)
			{
				packet.WriteEncodedString("none", "US-ASCII");
			}
			else
			{
				// Without method none, an empty method name and a false flag are sent.
				packet.WriteString("");
				packet.WriteBool(false);
			}
			this.LogMessage("Requesting user's authentication mechanism list from SSH host.");
			PacketBuffer2 response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
			{
				52,
				51
			});
			string methods = "";
			if (SshTransport.ReadMessageType(response) != 52)
			{
				methods = response.ReadStringValue();
			}
			// Tried flags indexed like the AuthMode constants: 2 password, 3 public key, 4
			// keyboard-interactive, 5 GSS-API. They are set only when doNotRepeatAuthMethods is
			// on.
			bool[] array = new bool[]
			{
				true,
				false,
				false,
				false,
				false,
				false,
				false
			};
			while (SshTransport.ReadMessageType(response) != 52)
			{
				string[] array2 = EncodingHelper.SplitTextDefault(methods, ",");
				string text = "Anonymous";
				packet = SshTransport.CreatePacket(50);
				packet.WriteEncodedString(this.userName, "UTF-8");
				packet.WriteEncodedString(aa, "US-ASCII");
				// Mode 6 hands the exchange to the sink. The server's packet goes out as hex, and
				// the sink's hex reply is sent raw after a zero int32 and a zero byte, until
				// success or failure arrives.
				if (this.GetHostKey() == 6)
				{
					this.LogMessage("Attempting custom authentication.");
					do
					{
						string[] array4 = new string[]
						{
							ToHex(response.ToArray())
						};
						this.NotifyCustomPrompts(array4);
						packet = new PacketBuffer2();
						packet.WriteInt32(0);
						packet.WriteByte(0);
						packet.AppendBytes(FromHex(array4[0]));
						response = (PacketBuffer2)this.SendAndWaitFor(packet, SessionBase.emptyBytes);
					}
					while (SshTransport.ReadMessageType(response) != 52 && SshTransport.ReadMessageType(response) != 51);
				}
				else
				{
					// Public key is checked before the other methods whenever the server offers
					// it, a key is loaded and it has not been tried, whatever the mode.
					if (EncodingHelper.ContainsItem(array2, "publickey") && this.GetKeySize() != 0 && !array[3])
					{
						text = "Public key";
						this.LogMessage("Attempting public key authentication.");
						byte[] keyBlob = SessionBase.emptyBytes;
						string text2 = "";
						// A configured signed certificate replaces the loaded key blob and
						// supplies the algorithm name. An unparsable one leaves an empty blob,
						// which is only logged.
						if (!EncodingHelper.IsNullOrEmpty(this.settings.Name))
						{
							string[] array5 = new string[1];
							keyBlob = this.DecodeHostKey(this.settings.Name, array5);
							text2 = array5[0];
							if (keyBlob.Length == 0)
							{
								this.LogMessage("Failed to parse 'SignedSSHCert': \"" + this.settings.Name + "\".");
							}
						}
						else
						{
							keyBlob = this.GetPublicKeyBlob();
							if (this.GetKeySize() == 1)
							{
								text2 = "ssh-rsa";
							}
							else
							{
								text2 = "ssh-dss";
							}
						}
						packet.WriteEncodedString("publickey", "US-ASCII");
						// First comes a query without a signature. The server answers 60 if it
						// would accept the key, 51 if not.
						packet.WriteBool(false);
						packet.WriteString(text2);
						packet.WriteFrame(keyBlob);
						response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
						{
							60,
							51
						});
						if (SshTransport.ReadMessageType(response) == 60)
						{
							packet = SshTransport.CreatePacket(50);
							packet.WriteEncodedString(this.userName, "UTF-8");
							packet.WriteEncodedString(aa, "US-ASCII");
							packet.WriteEncodedString("publickey", "US-ASCII");
							packet.WriteBool(true);
							packet.WriteString(text2);
							packet.WriteFrame(keyBlob);
							// The signature covers the session identifier as a string, followed by
							// the request from offset 5 of the buffer onward. SignData attaches it
							// to packet.
							PacketBuffer2 signedData = new PacketBuffer2();
							signedData.WriteFrame(this.GetSessionHash());
							signedData.AppendBytes(packet.SliceFrom(5));
							this.SignData(packet, signedData.ToArray());
							response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
							{
								52,
								51
							});
							// With allowRejectedSignature, a failure is replaced by a constructed
							// success packet, which ends the loop.
							if (SshTransport.ReadMessageType(response) == 51 && this.allowRejectedSignature)
							{
								response = SshTransport.CreatePacket(52);
							}
						}
						// The method is marked tried even when the server never answered 60.
						if (this.doNotRepeatAuthMethods)
						{
							array[3] = true;
						}
					}
					else if (SessionBase.usePlatformSecurity && EncodingHelper.ContainsItem(array2, "gssapi-with-mic") && this.GetHostKey() == 5 && !array[5])
					{
						text = "GSS-API with MIC";
						this.LogMessage("Attempting GSS-API with MIC authentication.");
						packet.WriteEncodedString("gssapi-with-mic", "US-ASCII");
						nsoftware.Sys.Internal.Public.Kerberos kerberos = new nsoftware.Sys.Internal.Public.Kerberos();
						try
						{
							string[] array6 = SshAlgorithmNames.GetGssApiMechanisms(this.GetDefaultHost());
							// Writes the count of mechanisms, then each mechanism OID,
							// BER-encoded.
							packet.WriteInt32(array6.Length);
							for (int i = 0; i < array6.Length; i = checked(i + 1))
							{
								BerCodec berCodec = new BerCodec();
								berCodec.WriteObjectId(array6[i]);
								packet.WriteFrame(berCodec.GetEncodedBytes());
							}
							response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
							{
								60,
								51
							});
							// Message 60 names the mechanism the server picked; 51 skips straight
							// to the failure handling.
							if (SshTransport.ReadMessageType(response) == 60)
							{
								kerberos.SetProtocol(SshAlgorithmNames.GetGssMechanismName(response.ReadFrame()));
								bool flag = kerberos.IsKerberos();
								string realm = this.settings.Value;
								// flag2 is true when base.Name holds a password, so explicit
								// credentials are used instead of the current logon.
								bool flag2 = this.GetRemoteVersion() != null && EncodeStream.GetStringLength<string>(this.GetRemoteVersion(), SessionBase.CodeRecordError, 280) > 0;
								// For Kerberos, the default realm is looked up when none is
								// configured and either no SPN is set or explicit credentials are
								// used.
								if (flag && (realm == null || EncodeStream.GetStringLength<string>(realm, 229, 210) == 0) && (this.GetKerberosSpn() == null || EncodeStream.GetStringLength<string>(this.GetKerberosSpn(), 110, 89) == 0 || flag2))
								{
									this.LogMessage("Looking up default Kerberos Realm.");
									realm = (string)kerberos.GetDefaultRealm(null);
								}
								if (realm != null && EncodeStream.GetStringLength<string>(realm, 184, 143) != 0)
								{
									this.LogMessage("Using Kerberos Realm '" + realm + "'.");
								}
								if (flag2)
								{
									// The user becomes 'user@realm' for Kerberos and stays the
									// bare user otherwise.
									kerberos.SetCredentials(this.GenerateKeyParameters() + (flag ? ("@" + realm) : ""), null, this.GetRemoteVersion());
								}
								object servicePrincipal = this.GetKerberosSpn();
								// Without an SPN, Kerberos uses 'host/', then the value of
								// base.GetSigningCertificate(), then '@' and the realm.
								if (flag && (!(servicePrincipal is string) || EncodeStream.GetStringLength<string>((string)servicePrincipal, 9, 62) == 0))
								{
									servicePrincipal = "host/" + base.GetSigningCertificate() + "@" + realm;
								}
								if (flag)
								{
									this.LogMessage("Acquiring client Kerberos credentials with service principal '" + ((string)servicePrincipal) + "'.");
								}
								kerberos.AcquireCredentials((string)servicePrincipal, false);
								byte[] array7 = null;
								byte[] array8 = null;
								bool flag3 = true;
								// Token loop: while the context says to continue, each output
								// token is sent in message 61 and the server's 61 token is fed
								// back. Any other reply ends the loop with a log line.
								while (flag3)
								{
									this.LogMessage("Calling InitializeSecurityContext." + ((array7 != null) ? (" Server Token has " + array7.Length + " bytes.") : ""));
									flag3 = kerberos.Authenticate((string)servicePrincipal, this.kerberosDelegation, false, array7, out array8);
									if (!flag3)
									{
										break;
									}
									packet = SshTransport.CreatePacket(61);
									packet.WriteFrame(array8);
									response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
									{
										61,
										51
									});
									if (SshTransport.ReadMessageType(response) != 61)
									{
										this.LogMessage("GSSAPI-WITH-MIC authentication failed - invalid server response");
										break;
									}
									array7 = response.ReadFrame();
								}
								// The token from the last call, if any, is sent without waiting
								// for a reply.
								if (array8 != null && array8.Length > 0)
								{
									packet = SshTransport.CreatePacket(61);
									packet.WriteFrame(array8);
									this.SendPacket(packet);
								}
								this.LogMessage("Authenticating with username '" + kerberos.GetUserName() + "'.");
								// The MIC input is the session id, byte 50, the user, the service
								// and the method name. The context signs it and it is sent in
								// message 66, after which 64 may arrive as well as success or
								// failure.
								PacketBuffer2 micData = new PacketBuffer2();
								micData.WriteFrame(this.GetSessionHash());
								micData.PutByte(50);
								micData.WriteEncodedString(this.userName, "UTF-8");
								micData.WriteEncodedString(aa, "US-ASCII");
								micData.WriteString("gssapi-with-mic");
								this.LogMessage("Signing GSSAPI MIC packet.");
								byte[] mic = kerberos.Sign(micData.ToArray());
								packet = SshTransport.CreatePacket(66);
								packet.WriteFrame(mic);
								response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
								{
									52,
									51,
									64
								});
							}
						}
						finally
						{
							// The context is disposed on every path, including exceptions.
							kerberos.Dispose();
						}
						if (this.doNotRepeatAuthMethods)
						{
							array[5] = true;
						}
					}
					else if (EncodingHelper.ContainsItem(array2, "password") && base.Name != null && EncodeStream.GetStringLength<string>(base.Name, 558, 537) > 0 && !array[2])
					{
						text = "Password";
						this.LogMessage("Attempting password authentication.");
						packet.WriteEncodedString("password", "US-ASCII");
						packet.WriteBool(false);
						packet.WriteEncodedString(base.Name, "UTF-8");
						response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
						{
							52,
							51,
							60
						});
						// Message 60 here is a password change request. The sink supplies the new
						// password, null becomes empty, and the request repeats with flag true,
						// the old password and the new one.
						if (SshTransport.ReadMessageType(response) == 60)
						{
							this.LogMessage("SSHHost has requested that the user change their password.");
							string[] array9 = new string[1];
							array9[0] = "";
							this.PromptUser("", "Please enter a new password.", "New password: ", array9, true);
							if (array9[0] == null)
							{
								array9[0] = "";
							}
							this.LogMessage("Requesting new user password.");
							packet = SshTransport.CreatePacket(50);
							packet.WriteEncodedString(this.userName, "UTF-8");
							packet.WriteEncodedString(aa, "US-ASCII");
							packet.WriteEncodedString("password", "US-ASCII");
							packet.WriteBool(true);
							packet.WriteEncodedString(base.Name, "UTF-8");
							packet.WriteEncodedString(array9[0], "UTF-8");
							response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
							{
								52,
								51
							});
							// base.Name takes the new password unless the change is answered with
							// failure.
							if (SshTransport.ReadMessageType(response) != 51)
							{
								base.Name = array9[0];
							}
						}
						if (this.doNotRepeatAuthMethods)
						{
							array[2] = true;
						}
					}
					else
					{
						// Last resort: if keyboard-interactive is not offered or was already
						// tried, no method fits and 1032 lists the offered methods.
						if (!EncodingHelper.ContainsItem(array2, "keyboard-interactive") || array[4])
						{
							throw new ConnectionException(1032, "Cannot authenticate with provided credentials. The following authentication methods are available for this user: " + methods + ".");
						}
						text = "Keyboard-Interactive";
						this.LogMessage("Attempting keyboard-interactive authentication.");
						packet.WriteEncodedString("keyboard-interactive", "US-ASCII");
						// Empty language and submethods.
						packet.WriteString("");
						packet.WriteString("");
						response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
						{
							52,
							60,
							51
						});
						// Each info request (60) holds a name, an instruction, a discarded
						// language tag and the prompt count. One answer per prompt is written in
						// order; with zero prompts the sink is still called once and an empty
						// response is sent.
						while (SshTransport.ReadMessageType(response) == 60)
						{
							string promptName = response.ReadStringValue();
							string instruction = response.ReadStringValue();
							response.ReadStringValue();
							int num = response.ReadInt32();
							// A single slot is reused for every prompt.
							string[] answers = new string[1];
							answers[0] = "";
							packet = SshTransport.CreatePacket(61);
							packet.WriteInt32(num);
							if (num == 0)
							{
								this.PromptUser(promptName, instruction, "", answers, false);
							}
							else
							{
								for (int i = 0; i < num; i = checked(i + 1))
								{
									string prompt = response.ReadStringValue();
									bool echoOn = response.ReadBool();
									this.PromptUser(promptName, instruction, prompt, answers, echoOn);
									if (answers[0] == null)
									{
										answers[0] = "";
									}
									packet.WriteString(answers[0]);
								}
							}
							response = (PacketBuffer2)this.SendAndWaitFor(packet, new byte[]
							{
								52,
								60,
								51
							});
						}
						if (this.doNotRepeatAuthMethods)
						{
							array[4] = true;
						}
					}
				}
				// A failure whose partial-success flag is false throws 1032 naming the method just
				// tried. A true flag continues the loop with the new method list.
				if (SshTransport.ReadMessageType(response) == 51)
				{
					methods = response.ReadStringValue();
					bool flag4 = response.ReadBool();
					if (!flag4)
					{
						throw new ConnectionException(1032, text + " authentication failed. The following authentication methods are available for this user: " + methods + ".");
					}
				}
				this.LogMessage(text + " authentication succeeded.");
			}
			// Delayed zlib compression starts only once the user is authenticated.
			if (this.serverCompressionName.Equals("zlib@openssh.com"))
			{
				this.ResetReceiveState();
			}
			this.LogMessage("Successfully authenticated user for service \"" + aa + "\".");
		}

		/// <summary>
		/// Sends pty-req with a reply wanted. af decides which size pair is filled: false puts ad
		/// and ae in the character fields, true puts them in the pixel fields, and the other pair
		/// is zero. ag is the terminal modes string. A failure reply (100) throws 1033.
		/// </summary>
		protected internal void OpenTerminal(SshChannel aa, string ac, int ad, int ae, bool af, string ag)
		{
			int num = aa.GetLocalId();
			this.LogMessage(string.Concat(new object[]
			{
				"Attempting to open ",
				ac,
				" terminal for channel [",
				num,
				"]."
			}));
			PacketBuffer2 request = SshTransport.CreatePacket(98);
			request.WriteInt32(aa.GetRemoteId());
			request.WriteString("pty-req");
			request.WriteBool(true);
			request.WriteString(ac);
			request.WriteInt32(af ? 0 : ad);
			request.WriteInt32(af ? 0 : ae);
			request.WriteInt32(af ? ad : 0);
			request.WriteInt32(af ? ae : 0);
			request.WriteString(ag);
			PacketBuffer2 response = (PacketBuffer2)this.SendAndWaitFor(request, new byte[]
			{
				99,
				100
			});
			if (SshTransport.ReadMessageType(response) == 100)
			{
				throw new ConnectionException(1033, string.Concat(new object[]
				{
					"Could not open ",
					ac,
					" terminal for channel [",
					num,
					"]."
				}));
			}
			this.LogMessage(string.Concat(new object[]
			{
				"Successfully opened ",
				ac,
				" terminal for channel [",
				num,
				"]."
			}));
		}

		/// <summary>
		/// Sends window-change with no reply wanted, so it returns right after sending; the success
		/// log line does not mean the server applied the change.
		/// </summary>
		protected internal void ResizeTerminal(SshChannel aa, int ac, int ad, bool ae)
		{
			int num = aa.GetLocalId();
			this.LogMessage("Attempting to update terminal size for channel [" + num + "].");
			PacketBuffer2 request = SshTransport.CreatePacket(98);
			request.WriteInt32(aa.GetRemoteId());
			request.WriteString("window-change");
			request.WriteBool(false);
			request.WriteInt32(ae ? 0 : ac);
			request.WriteInt32(ae ? 0 : ad);
			request.WriteInt32(ae ? ac : 0);
			request.WriteInt32(ae ? ad : 0);
			this.SendPacket(request);
			this.LogMessage("Successfully update terminal size for channel [" + num + "].");
		}

		/// <summary>
		/// Sends a channel request of type ac with a reply wanted, adding ad when it is non-empty.
		/// obj is only the text used in log and error messages.
		/// </summary>
		protected internal void StartChannelService(SshChannel aa, string ac, string ad)
		{
			string obj = "";
			if (EncodingHelper.EqualsIgnoreCaseText(ac, "subsystem") && ad != null && EncodeStream.GetStringLength<string>(ad, 663, 672) > 0)
			{
				obj = TransferPump.ReplaceText<string, string, string>(obj, ad, " ", 'ʓ', 'ʘ');
			}
			obj = PathAndCryptoSupport.JoinPaths<string, string>(obj, ac, 3, 36);
			int num = aa.GetLocalId();
			this.LogMessage(string.Concat(new object[]
			{
				"Attempting to start service \"",
				obj,
				"\" on channel [",
				num,
				"]."
			}));
			PacketBuffer2 request = SshTransport.CreatePacket(98);
			request.WriteInt32(aa.GetRemoteId());
			request.WriteString(ac);
			request.WriteBool(true);
			if (ad != null && EncodeStream.GetStringLength<string>(ad, 546, 533) > 0)
			{
				// Encoded with the encoding name returned by SessionBase.GetSigningCertificate.
				request.WriteEncodedString(ad, ((SessionBase)this).GetSigningCertificate());
			}
			PacketBuffer2 response = (PacketBuffer2)this.SendAndWaitFor(request, new byte[]
			{
				99,
				100
			});
			// A failure reply (100) throws 1033.
			if (SshTransport.ReadMessageType(response) == 100)
			{
				string obj3 = TransferPump.ReplaceText<string, string, string>("Channel request failed: could not start \"", obj, "\".", '\u008A', '\u0081');
				throw new ConnectionException(1033, obj3);
			}
			this.LogMessage(string.Concat(new object[]
			{
				"Successfully started service \"",
				obj,
				"\" on channel [",
				num,
				"]."
			}));
		}

		protected internal override bool HandleMessage(PacketBuffer2 aa)
		{
			// Any sessionState other than 4 sends the message through the key exchange state
			// machine.
			if (this.sessionState != 4)
			{
				return this.HandleKexMessage(aa);
			}
			switch (SshTransport.ReadMessageType(aa))
			{
			case 53:
				this.LogMessage("Userauth banner: " + aa.ReadDecodedString("UTF-8"));
				return true;
			// Reads two numbers and a text, then reports them through OnResult as '(n.m) text'
			// under code 1032.
			case 64:
				this.OnResult(1032, string.Concat(new object[]
				{
					"(",
					aa.ReadInt32(),
					".",
					aa.ReadInt32(),
					") ",
					aa.ReadDecodedString("UTF-8")
				}));
				return true;
			default:
				return base.HandleMessage(aa);
			}
		}

		/// <summary>
		/// Reads 'type base64 comment'. Anything but exactly three space-separated parts, or any
		/// decoding error, gives empty bytes. ac, when it has a slot, receives the type; for
		/// 'ssh-rsa QUJD x' the method returns the bytes of 'ABC'.
		/// </summary>
		protected internal byte[] DecodeHostKey(string aa, string[] ac)
		{
			byte[] result;
			try
			{
				if (EncodingHelper.IsNullOrEmpty(aa))
				{
					result = SessionBase.emptyBytes;
				}
				else
				{
					string[] array = EncodingHelper.SplitText(aa, " ", true, false);
					if (array.Length != 3)
					{
						result = SessionBase.emptyBytes;
					}
					else
					{
						if (ac != null && ac.Length > 0)
						{
							ac[0] = array[0];
						}
						result = EncodingHelper.DecodeBase64ToBytes(array[1]);
					}
				}
			}
			catch (Exception)
			{
				result = SessionBase.emptyBytes;
			}
			return result;
		}

		private string FormatUnixTime(long aa)
		{
			// Adds aa through AddHours to the base time given in the constructor, and formats the
			// result for log text only.
			DateTimeHelper date = new DateTimeHelper("19700101000000+00:00").AddHours((int)aa) as DateTimeHelper;
			return date.Format("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Unpacks an RSA host certificate, starting from defaults: the raw blob, no CA key and
		/// Result 'True'. A parse error logs and sets 'False' but keeps the raw blob. Otherwise
		/// HostKey becomes a rebuilt plain ssh-rsa blob and CAKey the signing key.
		/// </summary>
		protected internal Hashtable ParseHostKeyBlob(byte[] aa)
		{
			Hashtable hashtable = new Hashtable();
			NetworkHelper.SetDictionaryValue(hashtable, "HostKey", aa);
			NetworkHelper.SetDictionaryValue(hashtable, "CAKey", SessionBase.emptyBytes);
			NetworkHelper.SetDictionaryValue(hashtable, "Result", "True");
			try
			{
				PacketBuffer2 certificate = new PacketBuffer2(aa);
				string keyType = certificate.ReadStringValue();
				byte[] nonce = certificate.ReadFrame();
				byte[] exponent = certificate.ReadFrame();
				byte[] modulus = certificate.ReadFrame();
				// A fixed 8-byte serial, read raw.
				byte[] serial = certificate.ReadBytes(8);
				int certificateType = certificate.ReadInt32();
				string keyId = certificate.ReadStringValue();
				byte[] principals = certificate.ReadFrame();
				long validAfter = certificate.ReadInt64();
				long validBefore = certificate.ReadInt64();
				byte[] criticalOptions = certificate.ReadFrame();
				byte[] extensions = certificate.ReadFrame();
				byte[] reserved = certificate.ReadFrame();
				byte[] signatureKey = certificate.ReadFrame();
				PacketBuffer2 caKey = new PacketBuffer2(signatureKey);
				string caKeyType = caKey.ReadStringValue();
				byte[] caExponent = caKey.ReadFrame();
				byte[] caModulus = caKey.ReadFrame();
				long now = EncodingHelper.UnixTimestamp();
				// Outside the validity window, the method only logs and sets Result to 'False';
				// the CA signature is then not checked.
				if (now < validAfter || now > validBefore)
				{
					this.LogMessage(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]
					{
						"The server host key is expired.(valid after: ",
						this.FormatUnixTime(validAfter),
						"  valid before: ",
						this.FormatUnixTime(validBefore),
						")."
					}, 585, 630));
					NetworkHelper.SetDictionaryValue(hashtable, "Result", "False");
				}
				else
				{
					// The read position after the signing key equals the length of the signed
					// part. Re-reading from the start gets those bytes, and the signature field
					// follows them.
					int signedLength = certificate.GetReadPosition();
					certificate.ResetReadPosition();
					byte[] signedData = certificate.ReadBytes(signedLength);
					byte[] signatureBlob = certificate.ReadFrame();
					PacketBuffer2 signature = new PacketBuffer2(signatureBlob);
					string signatureType = signature.ReadStringValue();
					// rsa-sha2-512 uses SHA512, rsa-sha2-256 uses SHA256, and any other type uses
					// SHA1.
					string hashName = EncodingHelper.EqualsIgnoreCaseText(signatureType, "rsa-sha2-512") ? "SHA512" : (EncodingHelper.EqualsIgnoreCaseText(signatureType, "rsa-sha2-256") ? "SHA256" : "SHA1");
					byte[] signatureData = signature.ReadFrame();
					bool flag = CryptoHelper.VerifyData(new RSAParameters
					{
						Exponent = caExponent,
						Modulus = caModulus
					}, signatureData, signedData, hashName);
					if (!flag)
					{
						this.LogMessage("Failed to verify signed host key.");
						NetworkHelper.SetDictionaryValue(hashtable, "Result", "False");
					}
				}
				PacketBuffer2 hostKey = new PacketBuffer2();
				hostKey.WriteString("ssh-rsa");
				hostKey.WriteFrame(exponent);
				hostKey.WriteFrame(modulus);
				NetworkHelper.SetDictionaryValue(hashtable, "HostKey", hostKey.ToArray());
				NetworkHelper.SetDictionaryValue(hashtable, "CAKey", signatureKey);
			}
			catch (Exception ex)
			{
				this.LogMessage("Failed to parse signed host key: " + ConnectionException.GetExceptionText(ex));
				NetworkHelper.SetDictionaryValue(hashtable, "Result", "False");
			}
			return hashtable;
		}

		private bool HandleKexMessage(PacketBuffer2 aa)
		{
			// Group exchange expects 31 in state 1 (moving to 2) and 33 in state 2 (moving to 3).
			// The fixed-group exchange expects 31 in state 1 (moving to 3). Out-of-order messages
			// throw ErrSocketReset, and other types go to the base class.
			if (SshAlgorithmNames.IsGroupExchangeKex(this.KexAlgorithm))
			{
				switch (SshTransport.ReadMessageType(aa))
				{
				case 31:
					if (this.sessionState != 1)
					{
						throw new ConnectionException(ProxyClient.ErrSocketReset, "Received unexpected message SSH_MSG_KEX_DH_GEX_GROUP from server.");
					}
					this.HandleGroupKexReply(aa);
					this.sessionState = 2;
					break;
				case 33:
					if (this.sessionState != 2)
					{
						throw new ConnectionException(ProxyClient.ErrSocketReset, "Received unexpected message SSH_MSG_KEX_DH_GEX_REPLY from server.");
					}
					this.HandleKexReply(aa);
					this.sessionState = 3;
					break;
				default:
					return base.HandleMessage(aa);
				}
			}
			else
			{
				if (SshTransport.ReadMessageType(aa) != 31)
				{
					return base.HandleMessage(aa);
				}
				if (this.sessionState != 1)
				{
					throw new ConnectionException(ProxyClient.ErrSocketReset, "Received unexpected message SSH_MSG_KEXDH_REPLY from server.");
				}
				this.HandleKexReply(aa);
				this.sessionState = 3;
			}
			return true;
		}

		/// <summary>
		/// Event forwarding: each of these passes its arguments to settings.Extra and does nothing
		/// without one. The sink methods do not share the event names; OnError, for example, calls
		/// OnMessage.
		/// </summary>
		public override void OnError(int aa, string ac)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnMessage(aa, ac);
			}
		}

		public override void OnMessageReceived(string aa, int ac, string ad, string ae)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnNotify(aa, ac, ad);
			}
		}

		public override void OnClosed(int aa, string ac)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnWarning(aa, ac);
			}
			// After notifying, removes each key from the base channel dictionary.
			IDictionary dictionary = base.GetChannels();
			IEnumerator enumerator = NetworkHelper.GetDictionaryKeysEnumerator(dictionary);
			while (enumerator.MoveNext())
			{
				string current = (string)enumerator.Current;
				XmppItemStore.RemoveItem<Hashtable, object>(dictionary as Hashtable, current, 'ɑ', 'ɜ');
			}
		}

		public override void OnResult(int aa, string ac)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnError(aa, ac);
			}
		}

		protected internal override void OnChannelOpened(SshChannel aa)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnOpen((string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", aa.GetLocalId(), 419, 430));
			}
		}

		protected internal override void OnChannelClosed(SshChannel aa)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnBanner((string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", aa.GetLocalId(), 327, 330));
			}
		}

		protected internal override void OnChannelEof(SshChannel aa)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnClose((string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", aa.GetLocalId(), 498, 511));
			}
		}

		protected internal override void OnChannelData(SshChannel aa, PacketBuffer2 ac)
		{
			if (this.settings.Extra != null)
			{
				// Only the first data frame is forwarded; anything after it is not read.
				this.settings.Extra.OnData(aa.GetIdString(), ac.ReadFrame());
			}
		}

		protected internal override void OnChannelRequest(SshChannel aa, string ac, PacketBuffer2 ad, bool[] ae)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnChallenge(aa.GetIdString(), ac, ad.ToArray(), ae);
			}
		}

		protected internal override void OnChannelRequestReply(SshChannel aa, string ac, PacketBuffer2 ad)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnSignature(aa.GetIdString(), ac, ad.ToArray());
			}
		}

		/// <summary>
		/// These four use settings.Detail. Without a sink, the arrays keep their values, so a host
		/// key decision stands as computed and prompt answers stay as they were set.
		/// </summary>
		protected internal virtual void NotifyCustomPrompts(string[] aa)
		{
			if (this.settings.Detail != null)
			{
				this.settings.Detail.RaiseChannelList(aa);
			}
		}

		protected internal virtual void NotifyHostKeyVerify(byte[] aa, string ac, string ad, bool[] ae)
		{
			if (this.settings.Detail != null)
			{
				this.settings.Detail.RaiseSignatureRequest(aa, ac, ad, ae);
			}
		}

		protected internal override void LogMessage(string aa)
		{
			if (this.settings.Detail != null)
			{
				this.settings.Detail.RaiseWarning(aa);
			}
		}

		protected internal virtual void PromptUser(string aa, string ac, string ad, string[] ae, bool af)
		{
			if (this.settings.Detail != null)
			{
				this.settings.Detail.RaiseAuthRequest(aa, ac, ad, ae, af);
			}
		}

		protected internal override void OnChannelOpenRequest(string aa, string ac, byte[] ad, bool[] ae)
		{
			if (this.settings.Extra != null)
			{
				this.settings.Extra.OnPrompt(aa, ac, ad, ae);
			}
		}
	}
}
