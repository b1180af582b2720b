// Stand-in for nsoftware.BribeNexX.Smtp, the SMTP component of a third-party component vendor (not
// available from NuGet or Debian), as 023's Expand and VerifyAddress operations use it: connect to
// MailServer:MailPort (plain, or TLS through SslStream: StartMode 1 implicit, 2 STARTTLS), EHLO,
// then EXPN or VRFY; every line sent or received goes to FirePITrail (0 sent, 1 received), each line
// of an EXPN reply to FireExpand; a reply of 400 or more throws. LogoffAndDisconnect sends QUIT.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using nsoftware.BribeNexS;

namespace nsoftware.BribeNexX
{
	internal class Smtp
	{
		private readonly RSBEventListener events;
		private TcpClient client;
		private Stream stream;
		public string MailServer = "";
		public int MailPort = 25;
		public int Timeout = 60;
		public int StartMode = 3;
		public string LocalHost = Environment.MachineName;

		public Smtp(RSBEventListener events) { this.events = events; }

		public bool IsConnected { get { return client != null && client.Connected; } }

		public void Verify(string address) { Connect(); Command("VRFY " + address, null); }

		public void Expand(string address) { Connect(); Command("EXPN " + address, events.FireExpand); }

		public void LogoffAndDisconnect()
		{
			try { if (IsConnected) Command("QUIT", null); }
			finally { if (client != null) client.Close(); client = null; }
		}

		private void Connect()
		{
			if (IsConnected) return;
			client = new TcpClient();
			client.ReceiveTimeout = client.SendTimeout = Timeout * 1000;
			client.Connect(MailServer, MailPort);
			stream = client.GetStream();
			events.FireConnectionStatus("Connected", 0, "OK");
			if (StartMode == 1) StartTls();
			Reply(null);
			Command("EHLO " + LocalHost, null);
			if (StartMode == 2) { Command("STARTTLS", null); StartTls(); Command("EHLO " + LocalHost, null); }
		}

		private void StartTls()
		{
			SslStream ssl = new SslStream(stream, false, (s, cert, chain, errors) =>
			{
				bool[] accept = { errors == SslPolicyErrors.None };
				events.FireSSLServerAuthentication(cert.GetRawCertData(), cert.Subject, cert.Issuer, errors.ToString(), accept);
				return accept[0];
			});
			ssl.AuthenticateAsClient(MailServer);
			stream = ssl;
		}

		private void Command(string line, Action<string> each)
		{
			events.FirePITrail(0, line);
			byte[] b = Encoding.ASCII.GetBytes(line + "\r\n");
			stream.Write(b, 0, b.Length);
			Reply(each);
		}

		// Reads one reply (lines "ccc-text" up to "ccc text"); throws when its code is 400 or more.
		private void Reply(Action<string> each)
		{
			string line;
			do
			{
				StringBuilder sb = new StringBuilder();
				int c;
				while ((c = stream.ReadByte()) != '\n')
				{
					if (c < 0) throw new IOException("Connection closed by the server.");
					if (c != '\r') sb.Append((char)c);
				}
				line = sb.ToString();
				events.FirePITrail(1, line);
				if (each != null && line.Length > 4) each(line.Substring(4));
			} while (line.Length > 3 && line[3] == '-');
			int code;
			if (!int.TryParse(line.Length >= 3 ? line.Substring(0, 3) : line, out code) || code >= 400)
			{
				events.FireError(code, line);
				throw new Exception(line);
			}
		}
	}
}
