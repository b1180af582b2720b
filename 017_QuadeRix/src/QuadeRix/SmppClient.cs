using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// The SMPP client component that GatewayConnection and ProfileAdapter create: it binds to a
	/// message center (SMPP 3.3, 3.4 or 5.0 over TCP, port 2775 by default) as a transmitter, sends
	/// short messages (submit_sm, one for each recipient, or submit_multi), checks the link
	/// (enquire_link), cancels messages (cancel_sm), sends any other command, and unbinds. The
	/// settings and the certificate, proxy and firewall ones are those of its TransferConnection.
	/// Several members hide the base's under the same names, as the wrappers call them.
	/// </summary>
	internal class SmppClient : TransferConnection
	{
		// The SMPP command ids it sends, and the bit of a response id.
		protected internal const int BindTransmitter = 0x00000002;
		protected internal const int SubmitSm = 0x00000004;
		protected internal const int Unbind = 0x00000006;
		protected internal const int CancelSm = 0x00000008;
		protected internal const int EnquireLink = 0x00000015;
		protected internal const int SubmitMulti = 0x00000021;
		protected internal const int ResponseBit = unchecked((int)0x80000000);

		/// <summary>The error a command raises when the message center answers with a status.</summary>
		protected internal const int CommandStatusError = 700;

		// The interface versions of the SMPP versions (0 3.3, 1 3.4, 2 5.0).
		private static readonly byte[] InterfaceVersions = { 0x33, 0x34, 0x50 };

		private string hostName = "";
		private string userId = "";
		private string password = "";
		private string systemType = "";
		private string addressRange = "";
		private string systemTypeChecked = "";
		private string sourceAddress = "";
		private int serviceType;
		private int smppVersion = 1;
		private int messagePriority = 1;
		private int protocolId;
		private int sslStartMode;
		private ArrayList recipients = new ArrayList();
		private TcpClient connection;
		private NetworkStream stream;
		private int sequence;
		private string lastMessageId = "";

		public SmppClient(object owner, object context) : base(owner, context)
		{
			SetRemotePort(2775);
		}

		// The settings, under the names the wrappers call.
		public void SetHostName(string value) { hostName = EncodingHelper.NullToEmptyString(value); }
		public string GetSourceAddressOrLocalhost() { return hostName; }
		public new void GetConfigValue(string value) { userId = EncodingHelper.NullToEmptyString(value); }
		public string GetUserId() { return userId; }
		public void SetPassword(string value) { password = EncodingHelper.NullToEmptyString(value); }
		public string GetPassword() { return password; }
		public void SetSystemType(string value) { systemType = EncodingHelper.NullToEmptyString(value); }
		public string GetSystemTypeText() { return systemType; }
		public void SetSystemTypeChecked(string value) { systemTypeChecked = EncodingHelper.NullToEmptyString(value); }
		public string GetSystemType() { return systemTypeChecked; }
		public void SetAddressRange(string value) { addressRange = EncodingHelper.NullToEmptyString(value); }
		public new string GetSignatureAlgorithm() { return addressRange; }
		public void SetSourceAddress(string value) { sourceAddress = EncodingHelper.NullToEmptyString(value); }
		public new string ThrowPendingErrors() { return sourceAddress; }
		public void SetServiceType(int value) { serviceType = value; }
		public int GetServiceType() { return serviceType; }
		public void SetSmppVersion(int value) { smppVersion = value; }
		public int GetSmppVersion() { return smppVersion; }
		public void SetMessagePriority(int value) { messagePriority = value; }
		public new int GetResponseText() { return messagePriority; }
		public new int GetDefaultHost() { return GetRemotePort(); }
		public new bool GetSigningCertificate() { return stream == null || !stream.DataAvailable; }
		public void SetUnknownFeatureFlags(int value) { protocolId = value; }
		public int GetUnknownFeatureFlags() { return protocolId; }
		public ArrayList GetRecipients() { return recipients; }
		public void AddRecipientWithType(int type, string address) { recipients.Add(new MessageParameter(address, type)); }
		public void Open(FirewallSettings value) { SetFirewall(value); }

		/// <summary>The SSL start mode (the SSLStartMode setting ProfileAdapter reads and sets).</summary>
		public int HN() { return sslStartMode; }
		public void SetSslStartMode(int value) { sslStartMode = value; }
		public void y(int value) { SetRemotePort(value); }
		public bool TH() { return connection != null && connection.Connected; }
		public void Us(FirewallSettings value) { SetFirewall(value); }
		public byte[] n(int command, byte[] payload) { return SendCommand(command, payload); }

		/// <summary>The message id of the last message the message center accepted.</summary>
		public new string GetHashAlgorithm() { return lastMessageId; }

		/// <summary>Applies or reads a configuration setting (SessionBase's).</summary>
		public string EncodeMessage(string value) { return ((SessionBase)this).GetConfigValue(value); }

		/// <summary>Connects to the message center and binds as a transmitter with the user and password.</summary>
		public void BindWithCredentials(string user, string userPassword)
		{
			if (hostName.Length == 0)
			{
				throw new ConnectionException(701, "No message center is set (HostName).");
			}
			userId = EncodingHelper.NullToEmptyString(user);
			password = EncodingHelper.NullToEmptyString(userPassword);
			connection = new TcpClient();
			connection.ReceiveTimeout = connection.SendTimeout = GetTimeoutSeconds() > 0 ? GetTimeoutSeconds() * 1000 : 0;
			connection.Connect(hostName, GetRemotePort());
			stream = connection.GetStream();
			MemoryStream body = new MemoryStream();
			WriteCString(body, userId);
			WriteCString(body, password);
			WriteCString(body, systemType);
			body.WriteByte(InterfaceVersions[smppVersion >= 0 && smppVersion < InterfaceVersions.Length ? smppVersion : 1]);
			body.WriteByte(0);
			body.WriteByte(0);
			WriteCString(body, addressRange);
			SendCommand(BindTransmitter, body.ToArray());
		}

		/// <summary>Sends a short message to each recipient; returns the last message id.</summary>
		public string SubmitMessage(byte[] message)
		{
			if (recipients.Count == 0)
			{
				throw new ConnectionException(702, "No recipients are set.");
			}
			foreach (object item in recipients)
			{
				MessageParameter recipient = (MessageParameter)item;
				SendSubmit(recipient.GetName(), recipient.GetTimeout(), message);
			}
			return lastMessageId;
		}

		/// <summary>Sends a text message (its bytes in the default alphabet) to each recipient.</summary>
		public void SubmitMessageText(string message)
		{
			SubmitMessage(Encoding.ASCII.GetBytes(EncodingHelper.NullToEmptyString(message)));
		}

		/// <summary>Sends a text message to all the recipients in one submit_multi.</summary>
		public void SubmitMessageToRecipient(string message)
		{
			byte[] text = Encoding.ASCII.GetBytes(EncodingHelper.NullToEmptyString(message));
			MemoryStream body = new MemoryStream();
			WriteCString(body, "");
			body.WriteByte(0);
			body.WriteByte(0);
			WriteCString(body, sourceAddress);
			body.WriteByte((byte)recipients.Count);
			foreach (object item in recipients)
			{
				MessageParameter recipient = (MessageParameter)item;
				body.WriteByte(1);
				body.WriteByte((byte)recipient.GetTimeout());
				body.WriteByte(1);
				WriteCString(body, recipient.GetName());
			}
			WriteMessageFields(body, text);
			lastMessageId = ReadCString(SendCommand(SubmitMulti, body.ToArray()), 0);
		}

		/// <summary>Cancels a message by its id, sent to the destination address.</summary>
		public void SendUnbindSubmit(string messageId, string destination)
		{
			MemoryStream body = new MemoryStream();
			WriteCString(body, "");
			WriteCString(body, messageId);
			body.WriteByte(0);
			body.WriteByte(0);
			WriteCString(body, sourceAddress);
			body.WriteByte(0);
			body.WriteByte(0);
			WriteCString(body, destination);
			SendCommand(CancelSm, body.ToArray());
		}

		/// <summary>Checks the link to the message center.</summary>
		public void SendEnquireLink()
		{
			SendCommand(EnquireLink, SessionBase.emptyBytes);
		}

		/// <summary>Unbinds and closes the connection.</summary>
		public new void Disconnect()
		{
			if (stream == null)
			{
				return;
			}
			try
			{
				SendCommand(Unbind, SessionBase.emptyBytes);
			}
			finally
			{
				stream.Close();
				connection.Close();
				stream = null;
				connection = null;
			}
		}

		/// <summary>
		/// Sends one command with the body and returns the body of the response; a response
		/// status other than 0 raises CommandStatusError.
		/// </summary>
		public byte[] SendCommand(int command, byte[] body)
		{
			if (stream == null)
			{
				throw new ConnectionException(703, "Not connected to a message center.");
			}
			body = body ?? SessionBase.emptyBytes;
			int number = ++sequence;
			byte[] pdu = new byte[16 + body.Length];
			WriteInt(pdu, 0, pdu.Length);
			WriteInt(pdu, 4, command);
			WriteInt(pdu, 8, 0);
			WriteInt(pdu, 12, number);
			Array.Copy(body, 0, pdu, 16, body.Length);
			stream.Write(pdu, 0, pdu.Length);
			while (true)
			{
				byte[] header = ReadExactly(16);
				int length = ReadInt(header, 0);
				int responseId = ReadInt(header, 4);
				int status = ReadInt(header, 8);
				int responseNumber = ReadInt(header, 12);
				byte[] responseBody = ReadExactly(length - 16);
				if (responseId == (EnquireLink) && responseNumber != number)
				{
					// The message center checks the link too: answer and read on.
					byte[] answer = new byte[16];
					WriteInt(answer, 0, 16);
					WriteInt(answer, 4, EnquireLink | ResponseBit);
					WriteInt(answer, 8, 0);
					WriteInt(answer, 12, responseNumber);
					stream.Write(answer, 0, answer.Length);
					continue;
				}
				if ((responseId & ResponseBit) == 0 || responseNumber != number)
				{
					continue;
				}
				if (status != 0)
				{
					throw new ConnectionException(CommandStatusError, "The message center answered with status 0x" + status.ToString("X8") + ".");
				}
				return responseBody;
			}
		}

		private void SendSubmit(string destination, int destinationType, byte[] message)
		{
			MemoryStream body = new MemoryStream();
			WriteCString(body, "");
			body.WriteByte(0);
			body.WriteByte(0);
			WriteCString(body, sourceAddress);
			body.WriteByte((byte)destinationType);
			body.WriteByte(1);
			WriteCString(body, destination);
			WriteMessageFields(body, message);
			lastMessageId = ReadCString(SendCommand(SubmitSm, body.ToArray()), 0);
		}

		/// <summary>The fields after the addresses: flags, protocol, priority, times, coding and the message.</summary>
		private void WriteMessageFields(MemoryStream body, byte[] message)
		{
			body.WriteByte(0);
			body.WriteByte((byte)protocolId);
			body.WriteByte((byte)messagePriority);
			WriteCString(body, "");
			WriteCString(body, "");
			body.WriteByte(0);
			body.WriteByte(0);
			body.WriteByte(0);
			body.WriteByte(0);
			body.WriteByte((byte)Math.Min(message.Length, 254));
			body.Write(message, 0, Math.Min(message.Length, 254));
		}

		private byte[] ReadExactly(int count)
		{
			byte[] data = new byte[Math.Max(count, 0)];
			int read = 0;
			while (read < data.Length)
			{
				int n = stream.Read(data, read, data.Length - read);
				if (n <= 0)
				{
					throw new ConnectionException(704, "The message center closed the connection.");
				}
				read += n;
			}
			return data;
		}

		private static void WriteCString(MemoryStream target, string text)
		{
			byte[] data = Encoding.ASCII.GetBytes(EncodingHelper.NullToEmptyString(text));
			target.Write(data, 0, data.Length);
			target.WriteByte(0);
		}

		private static string ReadCString(byte[] data, int offset)
		{
			int end = offset;
			while (end < data.Length && data[end] != 0)
			{
				end++;
			}
			return Encoding.ASCII.GetString(data, offset, end - offset);
		}

		private static void WriteInt(byte[] data, int offset, int value)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		private static int ReadInt(byte[] data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}
	}
}
