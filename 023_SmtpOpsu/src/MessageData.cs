/*
 * Holds the settings for one outgoing message: payload bytes, addresses, host, credentials,
 * attachments and several text fields. Some values live in plain private fields. Sender, reply-to,
 * recipient, organization, name, from address, subject line and the enabled flag are kept in
 * fields of the info member, and those field names do not match the accessor names. Apart from
 * SetPayload, each Get and Set pair simply reads or writes one field.
 */
namespace SmtpOpsu
{
	using System.Collections;
	using System.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Net.Sockets;

	using nsoftware.Sys;
	using nsoftware.Sys.Internal.Public;

	internal sealed class MessageData
	{
		private byte[] payload = CodecBase.EmptyBytes;
		private int state = 0;
		private string host = "";
		private string userName = "";
		private string password = "";
		private string toAddress = "";
		private string copyAddress = "";
		private string subject = "";
		private ExtendedArrayList attachments = new ExtendedArrayList();
		/// <summary>
		/// Backs eight accessors. For example, GetSender returns info.realm and GetSubjectLine
		/// returns info.username, so trace a value by the info field name, not by the accessor
		/// name.
		/// </summary>
		private HostEndpoint.SessionInfo info;

		/// <summary>
		/// Sets every string in info to "" and isTrusted to false, so the info-backed getters start
		/// out returning empty strings.
		/// </summary>
		internal MessageData()
		{
			this.info.realm = "";
			this.info.nonce = "";
			this.info.opaque = "";
			this.info.algorithm = "";
			this.info.qop = "";
			this.info.domain = "";
			this.info.username = "";
			this.info.isTrusted = false;
		}

		/// <summary>
		/// Returns the stored array itself, not a copy, so a caller that writes into it changes
		/// this object's payload.
		/// </summary>
		public byte[] GetPayload()
		{
			return this.payload;
		}

		/// <summary>
		/// Passes the value through CertificateCodec.CopyBytesOrEmpty instead of keeping the
		/// caller's reference as the string and list setters do.
		/// </summary>
		public void SetPayload(byte[] value)
		{
			this.payload = CertificateCodec.CopyBytesOrEmpty(value);
		}

		public string GetSender()
		{
			string value;
			value = this.info.realm;
			return value;
		}

		public void SetSender(string value)
		{
			this.info.realm = value;
		}

		public string GetReplyTo()
		{
			string value;
			value = this.info.nonce;
			return value;
		}

		public void SetReplyTo(string value)
		{
			this.info.nonce = value;
		}

		public ExtendedArrayList GetAttachments()
		{
			ExtendedArrayList value;
			value = this.attachments;
			return value;
		}

		/// <summary>
		/// Keeps the caller's list by reference, so later changes made through either reference are
		/// seen by GetAttachments.
		/// </summary>
		public void SetAttachments(ExtendedArrayList value)
		{
			this.attachments = value;
		}

		public string GetRecipient()
		{
			string value;
			value = this.info.opaque;
			return value;
		}

		public void SetRecipient(string value)
		{
			this.info.opaque = value;
		}

		public string GetHost()
		{
			string value;
			value = this.host;
			return value;
		}

		public void SetHost(string value)
		{
			this.host = value;
		}

		public string GetUserName()
		{
			string value;
			value = this.userName;
			return value;
		}

		public void SetUserName(string value)
		{
			this.userName = value;
		}

		public void SetState(int value)
		{
			this.state = value;
		}

		public string GetOrganization()
		{
			string value;
			value = this.info.algorithm;
			return value;
		}

		public void SetOrganization(string value)
		{
			this.info.algorithm = value;
		}

		public string GetPassword()
		{
			string value;
			value = this.password;
			return value;
		}

		public void SetPassword(string value)
		{
			this.password = value;
		}

		public string GetName()
		{
			string value;
			value = this.info.qop;
			return value;
		}

		public void SetName(string value)
		{
			this.info.qop = value;
		}

		public string GetFromAddress()
		{
			string value;
			value = this.info.domain;
			return value;
		}

		public void SetFromAddress(string value)
		{
			this.info.domain = value;
		}

		public string GetToAddress()
		{
			string value;
			value = this.toAddress;
			return value;
		}

		public void SetToAddress(string value)
		{
			this.toAddress = value;
		}

		public void SetCopyAddress(string value)
		{
			this.copyAddress = value;
		}

		public string GetSubjectLine()
		{
			string value;
			value = this.info.username;
			return value;
		}

		public void SetSubjectLine(string value)
		{
			this.info.username = value;
		}

		public void SetSubject(string value)
		{
			this.subject = value;
		}

		public bool GetIsEnabled()
		{
			bool value;
			value = this.info.isTrusted;
			return value;
		}

		public void SetIsEnabled(bool value)
		{
			this.info.isTrusted = value;
		}

		/// <summary>
		/// The key1 and key2 arguments are ignored here and in GetLastErrorText; only list and
		/// index affect this call.
		/// </summary>
		internal static void RemoveItemAt<T0>(T0 list, int index, int key1, char key2) where T0 : ArrayList
		{
			list.RemoveAt(index);
		}

		internal static string GetLastErrorText(int key1, char key2)
		{
			return RtlLib.FormatLastError();
		}
	}
}
