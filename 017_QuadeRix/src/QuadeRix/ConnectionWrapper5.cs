using System;
using System.Collections.Generic;
using System.IO;
using MelmeTro.PortOps;

namespace QuadeRix {

	internal class ConnectionWrapper5 : ConnectionBase8, IRowWriter2, IClientSession, IDisposable {
		public ConnectionWrapper5() : this(null) { }

		/* Property Constants */


		public const int AuthUserPassword = 0;

		public const int AuthCramMd5 = 1;

		public const int AuthNtlm = 2;

		public const int AuthSaslPlain = 4;

		public const int AuthKerberos = 6;

		public const int AuthXOAuth2 = 7;


		public const int FirewallNone = 0;

		public const int FirewallTunnel = 1;

		public const int FirewallSocks4 = 2;

		public const int FirewallSocks5 = 3;


		public const int ImportanceUnspecified = 0;

		public const int ImportanceHigh = 1;

		public const int ImportanceNormal = 2;

		public const int ImportanceLow = 3;


		public const int PriorityUnspecified = 0;

		public const int PriorityNormal = 1;

		public const int PriorityUrgent = 2;

		public const int PriorityNonUrgent = 3;


		public const int SensitivityUnspecified = 0;

		public const int SensitivityPersonal = 1;

		public const int SensitivityPrivate = 2;

		public const int SensitivityCompanyConfidential = 3;


		private FileStreamProcessorBase client = null;
		private IHeartbeatSink listener;


		public ConnectionWrapper5(IHeartbeatSink sink) {

			listener = sink;

			try {
				client = new FileStreamProcessorBase(this, this);

				client.SetPhase(0);
				client.SetBccAddress("");
				client.SetCcAddress("");
				client.SetReturnReceipt("");
				client.SetFrom("");
				client.SetImportance(0);
				client.SetHeaderTextChecked("");
				client.SetBodyText("");
				client.SetPriority(0);
				client.SetDispositionTo("");
				client.SetReplyTo("");
				client.SetReturnPath("");
				client.SetToAddress("");
				client.SetSensitivity(0);
				((ProxyClient)client).GetRecipient(0);
				client.SetSubject("");
				client.SetTimeout(60);
			}
			catch (ConnectionException) {
			}

		}

		
		public void Dispose() {
			if (client != null) {
				client.Dispose();
				client = null;
			}
		}

		
		public void SetEventListener(IHeartbeatSink sink) {
			listener = sink;
		}

	
		public bool IsConnected() {
			bool result = client.GetUseEhlo();
			return result;
		}
		public void SetUseEhlo(bool value) {
			try {
				client.SetUseEhlo(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		
		public int GetAuthMechanismValue() {
			int result = client.GetAttachments();
			return result;
		}
		public string GetAuthMechanism() {
			try {
				int value = GetAuthMechanismValue();
				switch (value) {
					case AuthUserPassword: return "USER_PASSWORD";
					case AuthCramMd5: return "CRAMMD5";
					case AuthNtlm: return "NTLM";
					case AuthSaslPlain: return "SASLPLAIN";
					case AuthKerberos: return "KERBEROS";
					case AuthXOAuth2: return "XOAUTH2";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetAuthMechanismValue(int value) {
			try {
				client.SetPhase(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public void SetAuthMechanism(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (LookupTables.LookupTable130 == null) {
						Dictionary<string, int> hashmap = new Dictionary<string, int>(6);
						hashmap.Add("USER_PASSWORD", 0);
						hashmap.Add("CRAMMD5", 1);
						hashmap.Add("NTLM", 2);
						hashmap.Add("SASLPLAIN", 3);
						hashmap.Add("KERBEROS", 4);
						hashmap.Add("XOAUTH2", 5);
						LookupTables.LookupTable130 = hashmap;
					}
					int index;
					if (LookupTables.LookupTable130.TryGetValue((string)o, out index)) {
						switch (index) {
							case 0:
								SetAuthMechanismValue(AuthUserPassword);
								return;
							case 1:
								SetAuthMechanismValue(AuthCramMd5);
								return;
							case 2:
								SetAuthMechanismValue(AuthNtlm);
								return;
							case 3:
								SetAuthMechanismValue(AuthSaslPlain);
								return;
							case 4:
								SetAuthMechanismValue(AuthKerberos);
								return;
							case 5:
								SetAuthMechanismValue(AuthXOAuth2);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		
		public string GetBcc() {
			object o = client.GetBccAddress();
			return o as string;
		}
		public void SetBcc(string value) {
			try {
				client.SetBccAddress(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetCc() {
			string result = client.GetCcAddress();
			return result;
		}
		public void SetCc(string value) {
			try {
				client.SetCcAddress(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public void SetCommand(string value) {
			try {
				client.SetHostName(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public bool GetConnected() {
			bool result = client.GetConnectedFlag();
			return result;
		}
		public void SetConnected(bool value) {
			try {
				client.SetConnectedFlag(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetDeliveryNotificationTo() {
			object result = client.GetReturnReceipt();
			return result as string;
		}
		public void SetDeliveryNotificationTo(string value) {
			try {
				client.SetReturnReceipt(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public void ResetFirewall() {
			try {
				client.SetFirewall(new FirewallSettings());
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public bool GetFirewallAutoDetect() {
			bool result = client.GetFirewall().GetFrameworkLabel();
			return result;
		}
		public void SetFirewallAutoDetect(bool value) {
			try {
				client.GetFirewall().SetAutoDetect(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetFirewallTypeValue() {
			int result = client.GetFirewall().GetFirewallType();
			return result;
		}
		public string GetFirewallType() {
			try {
				int value = GetFirewallTypeValue();
				switch (value) {
					case FirewallNone: return "NONE";
					case FirewallTunnel: return "TUNNEL";
					case FirewallSocks4: return "SOCKS4";
					case FirewallSocks5: return "SOCKS5";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetFirewallTypeValue(int value) {
			try {
				client.GetFirewall().SetFirewallType(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public void SetFirewallType(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (SendFileOpBase.AreEqual((string)o, "NONE")) {
						SetFirewallTypeValue(FirewallNone);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "TUNNEL")) {
						SetFirewallTypeValue(FirewallTunnel);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "SOCKS4")) {
						SetFirewallTypeValue(FirewallSocks4);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "SOCKS5")) {
						SetFirewallTypeValue(FirewallSocks5);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		
		public string GetFirewallHost() {
			object o = client.GetFirewall().GetHost();
			return o as string;
		}
		public void SetFirewallHost(string value) {
			try {
				client.GetFirewall().SetHost(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetFirewallPassword() {
			object o = client.GetFirewall().GetPassword();
			return o as string;
		}
		public void SetFirewallPassword(string value) {
			try {
				client.GetFirewall().SetPassword(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetFirewallPort() {
			int result = client.GetFirewall().GetPort();
			return result;
		}
		public void SetFirewallPort(int value) {
			try {
				client.GetFirewall().SetPort(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetFirewallUser() {
			object result = client.GetFirewall().GetUser();
			return result as string;
		}
		public void SetFirewallUser(string value) {
			try {
				client.GetFirewall().SetUser(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetFrom() {
			object o = client.GetFrom();
			return o as string;
		}
		public void SetFrom(string value) {
			try {
				client.SetFrom(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public bool IsIdle() {
			bool result = client.IsIdle();
			return result;
		}
		
		public int GetImportanceValue() {
			int result = client.GetImportance();
			return result;
		}
		public string GetImportance() {
			try {
				int value = GetImportanceValue();
				switch (value) {
					case ImportanceUnspecified: return "UNSPECIFIED";
					case ImportanceHigh: return "HIGH";
					case ImportanceNormal: return "NORMAL";
					case ImportanceLow: return "LOW";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetImportanceValue(int value) {
			try {
				client.SetImportance(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public void SetImportance(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (SendFileOpBase.AreEqual((string)o, "UNSPECIFIED")) {
						SetImportanceValue(ImportanceUnspecified);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "HIGH")) {
						SetImportanceValue(ImportanceHigh);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "NORMAL")) {
						SetImportanceValue(ImportanceNormal);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "LOW")) {
						SetImportanceValue(ImportanceLow);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		public string GetLastReply() {
			object result = client.GetResponseText();
			return result as string;
		}
		public string GetLocalHost() {
			string result = client.GetLocalHost();
			return result;
		}
		public void SetLocalHost(string value) {
			try {
				client.SetLocalHost(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetMailPort() {
			int result = client.GetConnectionState();
			return result;
		}
		public void SetMailPort(int value) {
			try {
				client.SetTimeout5(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetMailServer() {
			object result = client.GetHostName();
			return result as string;
		}
		public void SetMailServer(string value) {
			try {
				client.SetHeaderTextChecked(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public byte[] GetMessage() {
			object result = client.GetBodyBytes();
			return result as byte[];
		}
		public void SetMessage(byte[] value) {
			try {
				client.SetBodyBytes((byte[])value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetMessage(byte[] value, int offset, int length) {
			try {
				client.SetBodyBytes(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetMessageText(string value) {
			try {
				client.SetBodyBytes(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetMessageDate() {
			string result = client.GetDate();
			return result;
		}
		public void SetMessageDate(string value) {
			try {
				client.SetDate(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetMessageHeaderCount() {
			int result = client.GetRecipients().Count;
			return result;
		}
		public string GetMessageHeaderField(int index) {
			object result = ((TextAccumulator2)client.GetRecipients()[index]).GetFrameworkLabel();
			return result as string;
		}
		public void SetMessageHeaderField(int index, string value) {
			try {
				((TextAccumulator2)client.GetRecipients()[index]).SetText(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public string GetMessageHeaderValue(int index) {
			object result = ((TextAccumulator2)client.GetRecipients()[index]).GetBuffer();
			return result as string;
		}
		public void SetMessageHeaderValue(int index, string value) {
			try {
				((TextAccumulator2)client.GetRecipients()[index]).SetBuffer(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetMessageHeadersString() {
			object result = client.GetHeaders();
			return result as string;
		}
		
		public string GetMessageId() {
			string result = client.GetMessageId();
			return result;
		}
		public void SetMessageId(string value) {
			try {
				client.SetMessageId(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void RemoveRecipient(int index) {
			client.GetRecipientList().RemoveAt(index);
		}
		public void ClearRecipients() {
			client.GetRecipientList().Clear();
		}
		public void AddRecipient() {
			client.GetRecipientList().Add(new DisplayText());
		}
		public void AddRecipient(string address) {
			client.GetRecipientList().Add(new DisplayText(address));
		}
		public void AddRecipient(string address, int type) {
			client.GetRecipientList().Add(new DisplayText(address, type));
		}
		public int GetRecipientCount() {
			int result = client.GetRecipientList().Count;
			return result;
		}
		public string GetRecipientAddress(int index) {
			object result = ((DisplayText)client.GetRecipientList()[index]).GetFragment();
			return result as string;
		}
		public void SetRecipientAddress(int index, string value) {
			try {
				((DisplayText)client.GetRecipientList()[index]).SetFragment(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public string GetRecipientName(int index) {
			string result = ((DisplayText)client.GetRecipientList()[index]).GetValue();
			return result;
		}
		public void SetRecipientName(int index, string value) {
			try {
				((DisplayText)client.GetRecipientList()[index]).SetValue(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public string GetRecipientOptions(int index) {
			object result = ((DisplayText)client.GetRecipientList()[index]).GetSeparator();
			return result as string;
		}
		public void SetRecipientOptions(int index, string value) {
			try {
				((DisplayText)client.GetRecipientList()[index]).SetSeparator(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public int GetRecipientType(int index) {
			int result = ((DisplayText)client.GetRecipientList()[index]).GetCount();
			return result;
		}
		public void SetRecipientType(int index, int value) {
			try {
				((DisplayText)client.GetRecipientList()[index]).SetCount(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetBodyText() {
			object result = client.GetBodyText();
			return result as string;
		}
		public void SetBodyText(string value) {
			try {
				client.SetBodyText(value as string);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetOtherHeaders() {
			object result = client.GetMessageText();
			return result as string;
		}
		public void SetOtherHeaders(string value) {
			try {
				client.SetOtherHeaders(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetPassword() {
			object result = client.GetPassword();
			return result as string;
		}
		public void SetPassword(string value) {
			try {
				client.SetPassword(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetPriorityValue() {
			int result = client.GetPriority();
			return result;
		}
		public string GetPriority() {
			try {
				int value = GetPriorityValue();
				switch (value) {
					case PriorityUnspecified: return "UNSPECIFIED";
					case PriorityNormal: return "NORMAL";
					case PriorityUrgent: return "URGENT";
					case PriorityNonUrgent: return "NON_URGENT";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetPriorityValue(int value) {
			try {
				client.SetPriority(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetPriority(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (SendFileOpBase.AreEqual((string)o, "UNSPECIFIED")) {
						SetPriorityValue(PriorityUnspecified);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "NORMAL")) {
						SetPriorityValue(PriorityNormal);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "URGENT")) {
						SetPriorityValue(PriorityUrgent);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "NON_URGENT")) {
						SetPriorityValue(PriorityNonUrgent);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		
		public string GetReadReceiptTo() {
			object result = client.GetDispositionTo();
			return result as string;
		}
		public void SetReadReceiptTo(string value) {
			try {
				client.SetDispositionTo(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetReplyTo() {
			object result = client.GetReplyTo();
			return result as string;
		}
		public void SetReplyTo(string value) {
			try {
				client.SetReplyTo(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetReturnPath() {
			object result = client.GetReturnPath();
			return result as string;
		}
		public void SetReturnPath(string value) {
			try {
				client.SetReturnPath(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSendTo() {
			object result = client.GetToAddress();
			return result as string;
		}
		public void SetSendTo(string value) {
			try {
				client.SetToAddress(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSensitivityValue() {
			int result = client.GetSensitivity();
			return result;
		}
		public string GetSensitivity() {
			try {
				int value = GetSensitivityValue();
				switch (value) {
					case SensitivityUnspecified: return "UNSPECIFIED";
					case SensitivityPersonal: return "PERSONAL";
					case SensitivityPrivate: return "PRIVATE";
					case SensitivityCompanyConfidential: return "COMPANY_CONFIDENTIAL";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSensitivityValue(int value) {
			try {
				client.SetSensitivity(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public void SetSensitivity(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (SendFileOpBase.AreEqual((string)o, "UNSPECIFIED")) {
						SetSensitivityValue(SensitivityUnspecified);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "PERSONAL")) {
						SetSensitivityValue(SensitivityPersonal);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "PRIVATE")) {
						SetSensitivityValue(SensitivityPrivate);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "COMPANY_CONFIDENTIAL")) {
						SetSensitivityValue(SensitivityCompanyConfidential);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		public void SetSslAcceptServerCert() {
			try {
				client.SetSslAcceptServerCert(new CertificateRecord());
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCert(string encoded) {
			try {
				client.SetSslAcceptServerCert(new CertificateRecord(encoded));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCert(byte[] encoded) {
			try {
				client.SetSslAcceptServerCert(new CertificateRecord(encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCert(int storeType, string store, string storePassword, string subject) {
			try {
				client.SetSslAcceptServerCert(new CertificateRecord(storeType, store, storePassword, subject));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCert(int storeType, string store, string storePassword, byte[] encoded) {
			try {
				client.SetSslAcceptServerCert(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCert(int storeType, byte[] store, string storePassword, string subject) {
			try {
				client.SetSslAcceptServerCert(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
			try {
				client.SetSslAcceptServerCert(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslAcceptServerCertEffectiveDate() {
			object result = client.GetSslAcceptServerCert().GetValidFromText();
			return result as string;
		}
		
		public byte[] GetSslAcceptServerCertEncoded() {
			object result = client.GetSslAcceptServerCert().GetExportData();
			return result as byte[];
		}
		public void SetSslAcceptServerCertEncoded(byte[] value) {
			try {
				client.GetSslAcceptServerCert().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCertEncoded(byte[] value, int offset, int length) {
			try {
				client.GetSslAcceptServerCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCertEncodedText(string value) {
			try {
				client.GetSslAcceptServerCert().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslAcceptServerCertExpirationDate() {
			object result = client.GetSslAcceptServerCert().GetValidToText();
			return result as string;
		}
		
		public string GetSslAcceptServerCertExtendedKeyUsage() {
			object result = client.GetSslAcceptServerCert().GetEnhancedKeyUsage();
			return result as string;
		}
		public void SetSslAcceptServerCertExtendedKeyUsage(string value) {
			try {
				client.GetSslAcceptServerCert().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslAcceptServerCertFingerprint() {
			object result = client.GetSslAcceptServerCert().GetSshPublicKey();
			return result as string;
		}
		
		public string GetSslAcceptServerCertIssuer() {
			object result = client.GetSslAcceptServerCert().GetSerialNumber();
			return result as string;
		}
		
		public string GetSslAcceptServerCertPrivateKey() {
			object result = client.GetSslAcceptServerCert().GetTextData();
			return result as string;
		}
		
		public bool HasSslAcceptServerCertPrivateKey() {
			bool result = client.GetSslAcceptServerCert().HasPrivateKey();
			return result;
		}
		
		public string GetSslAcceptServerCertPrivateKeyContainer() {
			object result = client.GetSslAcceptServerCert().GetKeyContainer();
			return result as string;
		}
		
		public string GetSslAcceptServerCertPublicKey() {
			object result = client.GetSslAcceptServerCert().GetCharData();
			return result as string;
		}
		
		public string GetSslAcceptServerCertPublicKeyAlgorithm() {
			object result = client.GetSslAcceptServerCert().GetKeyAlgorithmName();
			return result as string;
		}
		public void SetSslAcceptServerCertPublicKeyAlgorithm(string value) {
			try {
				client.GetSslAcceptServerCert().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslAcceptServerCertPublicKeyLength() {
			int result = client.GetSslAcceptServerCert().GetVersion();
			return result;
		}
		
		public string GetSslAcceptServerCertSerialNumber() {
			object result = client.GetSslAcceptServerCert().GetFriendlyName();
			return result as string;
		}
		
		public string GetSslAcceptServerCertSignatureAlgorithm() {
			object result = client.GetSslAcceptServerCert().GetSubjectSummary();
			return result as string;
		}
		
		public byte[] GetSslAcceptServerCertStore() {
			object result = client.GetSslAcceptServerCert().GetStoreBytes();
			return result as byte[];
		}
		public void SetSslAcceptServerCertStore(byte[] value) {
			try {
				client.GetSslAcceptServerCert().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCertStore(byte[] value, int offset, int length) {
			try {
				client.GetSslAcceptServerCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslAcceptServerCertStoreText(string value) {
			try {
				client.GetSslAcceptServerCert().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslAcceptServerCertStorePassword() {
			object result = client.GetSslAcceptServerCert().GetDotNetLabelText();
			return result as string;
		}
		public void SetSslAcceptServerCertStorePassword(string value) {
			try {
				client.GetSslAcceptServerCert().SetStorePath(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetStoreTypeValue() {
			int result = client.GetSslAcceptServerCert().GetStoreType();
			return result;
		}
		public string GetStoreType() {
			try {
				int value = GetStoreTypeValue();
				switch (value) {
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetStoreTypeValue(int value) {
			try {
				client.GetSslAcceptServerCert().SetStoreType(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetStoreType(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (LookupTables.LookupTable131 == null) {
						Dictionary<string, int> hashmap = new Dictionary<string, int>(18);
						hashmap.Add("USER", 0);
						hashmap.Add("MACHINE", 1);
						hashmap.Add("PFXFILE", 2);
						hashmap.Add("PFXBLOB", 3);
						hashmap.Add("JKSFILE", 4);
						hashmap.Add("JKSBLOB", 5);
						hashmap.Add("PEMKEY_FILE", 6);
						hashmap.Add("PEMKEY_BLOB", 7);
						hashmap.Add("PUBLIC_KEY_FILE", 8);
						hashmap.Add("PUBLIC_KEY_BLOB", 9);
						hashmap.Add("SSHPUBLIC_KEY_BLOB", 10);
						hashmap.Add("P7BFILE", 11);
						hashmap.Add("P7BBLOB", 12);
						hashmap.Add("SSHPUBLIC_KEY_FILE", 13);
						hashmap.Add("PPKFILE", 14);
						hashmap.Add("PPKBLOB", 15);
						hashmap.Add("XMLFILE", 16);
						hashmap.Add("XMLBLOB", 17);
						LookupTables.LookupTable131 = hashmap;
					}
					int index;
					if (LookupTables.LookupTable131.TryGetValue((string)o, out index)) {
						switch (index) {
							case 0:
								SetStoreTypeValue(0);
								return;
							case 1:
								SetStoreTypeValue(1);
								return;
							case 2:
								SetStoreTypeValue(2);
								return;
							case 3:
								SetStoreTypeValue(3);
								return;
							case 4:
								SetStoreTypeValue(4);
								return;
							case 5:
								SetStoreTypeValue(5);
								return;
							case 6:
								SetStoreTypeValue(6);
								return;
							case 7:
								SetStoreTypeValue(7);
								return;
							case 8:
								SetStoreTypeValue(8);
								return;
							case 9:
								SetStoreTypeValue(9);
								return;
							case 10:
								SetStoreTypeValue(10);
								return;
							case 11:
								SetStoreTypeValue(11);
								return;
							case 12:
								SetStoreTypeValue(12);
								return;
							case 13:
								SetStoreTypeValue(13);
								return;
							case 14:
								SetStoreTypeValue(14);
								return;
							case 15:
								SetStoreTypeValue(15);
								return;
							case 16:
								SetStoreTypeValue(16);
								return;
							case 17:
								SetStoreTypeValue(17);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		
		public string GetSslAcceptServerCertSubject() {
			string result = client.GetSslAcceptServerCert().GetSubjectName();
			return result;
		}
		public void SetSslAcceptServerCertSubject(string value) {
			try {
				client.GetSslAcceptServerCert().LoadBySubject(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslAcceptServerCertSubjectAltNames() {
			object result = client.GetSslAcceptServerCert().GetSubjectAltNameText();
			return result as string;
		}
		
		public string GetSslAcceptServerCertThumbprintMd5() {
			object result = client.GetSslAcceptServerCert().GetThumbprintText();
			return result as string;
		}
		
		public string GetSslAcceptServerCertThumbprintSha1() {
			object result = client.GetSslAcceptServerCert().GetIssuerText();
			return result as string;
		}
		
		public string GetSslAcceptServerCertUsage() {
			object result = client.GetSslAcceptServerCert().GetKeyUsageText();
			return result as string;
		}
		public void SetSslAcceptServerCertUsage(string value) {
			try {
				client.GetSslAcceptServerCert().SetKeyUsageText(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslAcceptServerCertUsageFlags() {
			int result = client.GetSslAcceptServerCert().GetKeyUsageFlags();
			return result;
		}
		public void SetSslAcceptServerCertUsageFlags(int value) {
			try {
				client.GetSslAcceptServerCert().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslAcceptServerCertVersion() {
			object result = client.GetSslAcceptServerCert().GetPrivateKeyName();
			return result as string;
		}
		public void SetSslCert() {
			try {
				client.SetSslCert(new CertificateRecord());
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCert(string encoded) {
			try {
				client.SetSslCert(new CertificateRecord(encoded));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCert(byte[] encoded) {
			try {
				client.SetSslCert(new CertificateRecord(encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCert(int storeType, string store, string storePassword, string subject) {
			try {
				client.SetSslCert(new CertificateRecord(storeType, store, storePassword, subject));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCert(int storeType, string store, string storePassword, byte[] encoded) {
			try {
				client.SetSslCert(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCert(int storeType, byte[] store, string storePassword, string subject) {
			try {
				client.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCert(int storeType, byte[] store, string storePassword, byte[] encoded) {
			try {
				client.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslCertEffectiveDate() {
			object result = client.GetSslCert().GetValidFromText();
			return result as string;
		}
		
		public byte[] GetSslCertEncoded() {
			object result = client.GetSslCert().GetExportData();
			return result as byte[];
		}
		public void SetSslCertEncoded(byte[] value) {
			try {
				client.GetSslCert().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCertEncoded(byte[] value, int offset, int length) {
			try {
				client.GetSslCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCertEncodedText(string value) {
			try {
				client.GetSslCert().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslCertExpirationDate() {
			object result = client.GetSslCert().GetValidToText();
			return result as string;
		}
		
		public string GetSslCertExtendedKeyUsage() {
			object result = client.GetSslCert().GetEnhancedKeyUsage();
			return result as string;
		}
		public void SetSslCertExtendedKeyUsage(string value) {
			try {
				client.GetSslCert().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslCertFingerprint() {
			object result = client.GetSslCert().GetSshPublicKey();
			return result as string;
		}
		
		public string GetSslCertIssuer() {
			object result = client.GetSslCert().GetSerialNumber();
			return result as string;
		}
		
		public string GetSslCertPrivateKey() {
			object result = client.GetSslCert().GetTextData();
			return result as string;
		}
		
		public bool HasSslCertPrivateKey() {
			bool result = client.GetSslCert().HasPrivateKey();
			return result;
		}
		
		public string GetSslCertPrivateKeyContainer() {
			object result = client.GetSslCert().GetKeyContainer();
			return result as string;
		}
		
		public string GetSslCertPublicKey() {
			object result = client.GetSslCert().GetCharData();
			return result as string;
		}
		
		public string GetSslCertPublicKeyAlgorithm() {
			object result = client.GetSslCert().GetKeyAlgorithmName();
			return result as string;
		}
		public void SetSslCertPublicKeyAlgorithm(string value) {
			try {
				client.GetSslCert().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslCertPublicKeyLength() {
			int result = client.GetSslCert().GetVersion();
			return result;
		}
		
		public string GetSslCertSerialNumber() {
			object result = client.GetSslCert().GetFriendlyName();
			return result as string;
		}
		
		public string GetSslCertSignatureAlgorithm() {
			object result = client.GetSslCert().GetSubjectSummary();
			return result as string;
		}
		
		public byte[] GetSslCertStore() {
			object result = client.GetSslCert().GetStoreBytes();
			return result as byte[];
		}
		public void SetSslCertStore(byte[] value) {
			try {
				client.GetSslCert().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCertStore(byte[] value, int offset, int length) {
			try {
				client.GetSslCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCertStoreText(string value) {
			try {
				client.GetSslCert().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslCertStorePassword() {
			object result = client.GetSslCert().GetDotNetLabelText();
			return result as string;
		}
		public void SetSslCertStorePassword(string value) {
			try {
				client.GetSslCert().SetStorePath(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslCertStoreTypeValue() {
			int result = client.GetSslCert().GetStoreType();
			return result;
		}
		public string GetSslCertStoreType() {
			try {
				int value = GetSslCertStoreTypeValue();
				switch (value) {
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCertStoreTypeValue(int value) {
			try {
				client.GetSslCert().SetStoreType(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslCertStoreType(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (LookupTables.LookupTable132 == null) {
						Dictionary<string, int> hashmap = new Dictionary<string, int>(18);
						hashmap.Add("USER", 0);
						hashmap.Add("MACHINE", 1);
						hashmap.Add("PFXFILE", 2);
						hashmap.Add("PFXBLOB", 3);
						hashmap.Add("JKSFILE", 4);
						hashmap.Add("JKSBLOB", 5);
						hashmap.Add("PEMKEY_FILE", 6);
						hashmap.Add("PEMKEY_BLOB", 7);
						hashmap.Add("PUBLIC_KEY_FILE", 8);
						hashmap.Add("PUBLIC_KEY_BLOB", 9);
						hashmap.Add("SSHPUBLIC_KEY_BLOB", 10);
						hashmap.Add("P7BFILE", 11);
						hashmap.Add("P7BBLOB", 12);
						hashmap.Add("SSHPUBLIC_KEY_FILE", 13);
						hashmap.Add("PPKFILE", 14);
						hashmap.Add("PPKBLOB", 15);
						hashmap.Add("XMLFILE", 16);
						hashmap.Add("XMLBLOB", 17);
						LookupTables.LookupTable132 = hashmap;
					}
					int index;
					if (LookupTables.LookupTable132.TryGetValue((string)o, out index)) {
						switch (index) {
							case 0:
								SetSslCertStoreTypeValue(0);
								return;
							case 1:
								SetSslCertStoreTypeValue(1);
								return;
							case 2:
								SetSslCertStoreTypeValue(2);
								return;
							case 3:
								SetSslCertStoreTypeValue(3);
								return;
							case 4:
								SetSslCertStoreTypeValue(4);
								return;
							case 5:
								SetSslCertStoreTypeValue(5);
								return;
							case 6:
								SetSslCertStoreTypeValue(6);
								return;
							case 7:
								SetSslCertStoreTypeValue(7);
								return;
							case 8:
								SetSslCertStoreTypeValue(8);
								return;
							case 9:
								SetSslCertStoreTypeValue(9);
								return;
							case 10:
								SetSslCertStoreTypeValue(10);
								return;
							case 11:
								SetSslCertStoreTypeValue(11);
								return;
							case 12:
								SetSslCertStoreTypeValue(12);
								return;
							case 13:
								SetSslCertStoreTypeValue(13);
								return;
							case 14:
								SetSslCertStoreTypeValue(14);
								return;
							case 15:
								SetSslCertStoreTypeValue(15);
								return;
							case 16:
								SetSslCertStoreTypeValue(16);
								return;
							case 17:
								SetSslCertStoreTypeValue(17);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		
		public string GetSslCertSubject() {
			string result = client.GetSslCert().GetSubjectName();
			return result;
		}
		public void SetSslCertSubject(string value) {
			try {
				client.GetSslCert().LoadBySubject(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslCertSubjectAltNames() {
			object result = client.GetSslCert().GetSubjectAltNameText();
			return result as string;
		}
		
		public string GetSslCertThumbprintMd5() {
			object result = client.GetSslCert().GetThumbprintText();
			return result as string;
		}
		
		public string GetSslCertThumbprintSha1() {
			object result = client.GetSslCert().GetIssuerText();
			return result as string;
		}
		
		public string GetSslCertUsage() {
			object result = client.GetSslCert().GetKeyUsageText();
			return result as string;
		}
		public void SetSslCertUsage(string value) {
			try {
				client.GetSslCert().SetKeyUsageText(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslCertUsageFlags() {
			int result = client.GetSslCert().GetKeyUsageFlags();
			return result;
		}
		public void SetSslCertUsageFlags(int value) {
			try {
				client.GetSslCert().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslCertVersion() {
			object result = client.GetSslCert().GetPrivateKeyName();
			return result as string;
		}
		
		public string GetSslServerCertEffectiveDate() {
			object result = client.GetSslServerCert().GetValidFromText();
			return result as string;
		}
		
		public byte[] GetSslServerCertEncoded() {
			object result = client.GetSslServerCert().GetExportData();
			return result as byte[];
		}
		public void SetSslServerCertEncoded(byte[] value) {
			try {
				client.GetSslServerCert().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslServerCertEncoded(byte[] value, int offset, int length) {
			try {
				client.GetSslServerCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslServerCertEncodedText(string value) {
			try {
				client.GetSslServerCert().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslServerCertExpirationDate() {
			object result = client.GetSslServerCert().GetValidToText();
			return result as string;
		}
		
		public string GetSslServerCertExtendedKeyUsage() {
			object result = client.GetSslServerCert().GetEnhancedKeyUsage();
			return result as string;
		}
		public void SetSslServerCertExtendedKeyUsage(string value) {
			try {
				client.GetSslServerCert().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslServerCertFingerprint() {
			object result = client.GetSslServerCert().GetSshPublicKey();
			return result as string;
		}
		
		public string GetSslServerCertIssuer() {
			object result = client.GetSslServerCert().GetSerialNumber();
			return result as string;
		}
		
		public string GetSslServerCertPrivateKey() {
			object result = client.GetSslServerCert().GetTextData();
			return result as string;
		}
		
		public bool HasSslServerCertPrivateKey() {
			bool result = client.GetSslServerCert().HasPrivateKey();
			return result;
		}
		
		public string GetSslServerCertPrivateKeyContainer() {
			object result = client.GetSslServerCert().GetKeyContainer();
			return result as string;
		}
		
		public string GetSslServerCertPublicKey() {
			object result = client.GetSslServerCert().GetCharData();
			return result as string;
		}
		
		public string GetSslServerCertPublicKeyAlgorithm() {
			object result = client.GetSslServerCert().GetKeyAlgorithmName();
			return result as string;
		}
		public void SetSslServerCertPublicKeyAlgorithm(string value) {
			try {
				client.GetSslServerCert().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslServerCertPublicKeyLength() {
			int result = client.GetSslServerCert().GetVersion();
			return result;
		}
		
		public string GetSslServerCertSerialNumber() {
			object result = client.GetSslServerCert().GetFriendlyName();
			return result as string;
		}
		
		public string GetSslServerCertSignatureAlgorithm() {
			object result = client.GetSslServerCert().GetSubjectSummary();
			return result as string;
		}
		
		public byte[] GetSslServerCertStore() {
			object result = client.GetSslServerCert().GetStoreBytes();
			return result as byte[];
		}
		public void SetSslServerCertStore(byte[] value) {
			try {
				client.GetSslServerCert().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslServerCertStore(byte[] value, int offset, int length) {
			try {
				client.GetSslServerCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslServerCertStoreText(string value) {
			try {
				client.GetSslServerCert().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslServerCertStorePassword() {
			object result = client.GetSslServerCert().GetDotNetLabelText();
			return result as string;
		}
		public void SetSslServerCertStorePassword(string value) {
			try {
				client.GetSslServerCert().SetStorePath(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslServerCertStoreTypeValue() {
			int result = client.GetSslServerCert().GetStoreType();
			return result;
		}
		public string GetSslServerCertStoreType() {
			try {
				int value = GetSslServerCertStoreTypeValue();
				switch (value) {
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslServerCertStoreTypeValue(int value) {
			try {
				client.GetSslServerCert().SetStoreType(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslServerCertStoreType(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (LookupTables.LookupTable133 == null) {
						Dictionary<string, int> hashmap = new Dictionary<string, int>(18);
						hashmap.Add("USER", 0);
						hashmap.Add("MACHINE", 1);
						hashmap.Add("PFXFILE", 2);
						hashmap.Add("PFXBLOB", 3);
						hashmap.Add("JKSFILE", 4);
						hashmap.Add("JKSBLOB", 5);
						hashmap.Add("PEMKEY_FILE", 6);
						hashmap.Add("PEMKEY_BLOB", 7);
						hashmap.Add("PUBLIC_KEY_FILE", 8);
						hashmap.Add("PUBLIC_KEY_BLOB", 9);
						hashmap.Add("SSHPUBLIC_KEY_BLOB", 10);
						hashmap.Add("P7BFILE", 11);
						hashmap.Add("P7BBLOB", 12);
						hashmap.Add("SSHPUBLIC_KEY_FILE", 13);
						hashmap.Add("PPKFILE", 14);
						hashmap.Add("PPKBLOB", 15);
						hashmap.Add("XMLFILE", 16);
						hashmap.Add("XMLBLOB", 17);
						LookupTables.LookupTable133 = hashmap;
					}
					int index;
					if (LookupTables.LookupTable133.TryGetValue((string)o, out index)) {
						switch (index) {
							case 0:
								SetSslServerCertStoreTypeValue(0);
								return;
							case 1:
								SetSslServerCertStoreTypeValue(1);
								return;
							case 2:
								SetSslServerCertStoreTypeValue(2);
								return;
							case 3:
								SetSslServerCertStoreTypeValue(3);
								return;
							case 4:
								SetSslServerCertStoreTypeValue(4);
								return;
							case 5:
								SetSslServerCertStoreTypeValue(5);
								return;
							case 6:
								SetSslServerCertStoreTypeValue(6);
								return;
							case 7:
								SetSslServerCertStoreTypeValue(7);
								return;
							case 8:
								SetSslServerCertStoreTypeValue(8);
								return;
							case 9:
								SetSslServerCertStoreTypeValue(9);
								return;
							case 10:
								SetSslServerCertStoreTypeValue(10);
								return;
							case 11:
								SetSslServerCertStoreTypeValue(11);
								return;
							case 12:
								SetSslServerCertStoreTypeValue(12);
								return;
							case 13:
								SetSslServerCertStoreTypeValue(13);
								return;
							case 14:
								SetSslServerCertStoreTypeValue(14);
								return;
							case 15:
								SetSslServerCertStoreTypeValue(15);
								return;
							case 16:
								SetSslServerCertStoreTypeValue(16);
								return;
							case 17:
								SetSslServerCertStoreTypeValue(17);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		
		public string GetSslServerCertSubject() {
			object result = client.GetSslServerCert().GetSubjectName();
			return result as string;
		}
		public void SetSslServerCertSubject(string value) {
			try {
				client.GetSslServerCert().LoadBySubject(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslServerCertSubjectAltNames() {
			object result = client.GetSslServerCert().GetSubjectAltNameText();
			return result as string;
		}
		
		public string GetSslServerCertThumbprintMd5() {
			object result = client.GetSslServerCert().GetThumbprintText();
			return result as string;
		}
		
		public string GetSslServerCertThumbprintSha1() {
			object result = client.GetSslServerCert().GetIssuerText();
			return result as string;
		}
		
		public string GetSslServerCertUsage() {
			object result = client.GetSslServerCert().GetKeyUsageText();
			return result as string;
		}
		public void SetSslServerCertUsage(string value) {
			try {
				client.GetSslServerCert().SetKeyUsageText(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetSslServerCertUsageFlags() {
			int result = client.GetSslServerCert().GetKeyUsageFlags();
			return result;
		}
		public void SetSslServerCertUsageFlags(int value) {
			try {
				client.GetSslServerCert().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetSslServerCertVersion() {
			object result = client.GetSslServerCert().GetPrivateKeyName();
			return result as string;
		}
		
		public int GetSslModeValue() {
			int result = client.GetSslStartMode();
			return result;
		}
		public string GetSslModeName() {
			try {
				int value = GetSslModeValue();
				switch (value) {
					case 0: return "AUTOMATIC";
					case 1: return "IMPLICIT";
					case 2: return "EXPLICIT";
					case 3: return "NONE";
					default: throw new ConnectionException("The Enum value '"+value+"' is invalid.");
				}
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslModeValue(int value) {
			try {
				((ProxyClient)client).GetRecipient(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetSslMode(string value) {

			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object o = EnumParser.TrimText(value);
				if (o is string) {
					if (SendFileOpBase.AreEqual((string)o, "AUTOMATIC")) {
						SetSslModeValue(0);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "IMPLICIT")) {
						SetSslModeValue(1);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "EXPLICIT")) {
						SetSslModeValue(2);
						return;
					}
					if (SendFileOpBase.AreEqual((string)o, "NONE")) {
						SetSslModeValue(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");

			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}

		}

		
		public string GetSubject() {
			object result = client.GetSubject();
			return result as string;
		}
		public void SetSubject(string value) {
			try {
				client.SetSubject(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public int GetTimeout() {
			int result = client.GetTimeoutSeconds();
			return result;
		}
		public void SetTimeout(int value) {
			try {
				client.SetTimeout(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		
		public string GetUser() {
			object result = client.GetAuthUser();
			return result as string;
		}
		public void SetUser(string value) {
			try {
				client.SetAuthUser(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public string Config(string setting) {
			string result;
			try {
				result = client.GetConfigValue(setting);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
			return result;
		}
		public void Connect() {
			try {
				client.Connect();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void Disconnect() {
			try {
				client.Disconnect();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void DoEvents() {
			try {
				client.WaitShort();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void Expand(string value) {
			try {
				client.AddSignedElementId(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void Interrupt() {
			try {
				client.Abort();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void ProcessQueue(string value) {
			try {
				client.SendQueuedFiles(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public string Query(string value) {
			string result;
			try {
				result = (string)client.SetLocalFilePath(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
			return result;
		}
		public void ResetHeaders() {
			try {
				client.ResetSession();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void Reset() {
			try {
				client.Quit();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SendToTerminalOnly() {
			try {
				client.SendSaml();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SendEmail() {
			try {
				client.SendSend();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SendToTerminalAndEmail() {
			try {
				client.SendSoml();
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void SetMessageStream(Stream stream) {
			try {
				client.SetBodyStream((StreamWrapper)stream);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public void Verify(string value) {
			try {
				client.AddVerifyRecipient(value);
			}
			catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
		public virtual void WriteRecord(string text, int code, string detail) {
			if (listener != null) {
				listener.OnError(text, code, detail);
			}
		}

		public virtual void ClearRow(int value) {
			if (listener != null) {
				listener.OnProgress(value);
			}
		}

		public virtual void OnResult(int code, string text) {
			if (listener != null) {
				listener.OnWarning(code, text);
			}
		}

		public virtual void FlushRows(string text) {
			if (listener != null) {
				listener.OnInfo(text);
			}
		}

		public virtual void SetColumn(int code, string text) {
			if (listener != null) {
				listener.OnStatus(code, text);
			}
		}

		public virtual void OnReceive(byte[] data, string first, string second, string third, bool[] flags) {
			if (listener != null) {
				listener.OnData(data, first, second, third, flags);
			}
		}

		public virtual void OnMessage(string text) {
			if (listener != null) {
				listener.OnStart(text);
			}
		}

		public virtual void RemoveColumn(int value) {
			if (listener != null) {
				listener.OnRowsAffected(value);
			}
		}

		public virtual void WriteRange(int direction, long bytes, int percent) {
			if (listener != null) {
				listener.OnBytesTransferred(direction, bytes, percent);
			}
		}

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnReceive(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			OnMessage(message);
		}
	}
}
