// Stand-in for nsoftware.BribeNexX.RDNS and Netinfo, the DNS and network-information components of
// a third-party component vendor (not available from NuGet or Debian), as 023's MXQuery operation
// uses them. MXQuery sends one DNS query (type MX) for the domain of an address over UDP to
// Server:Port, raises FireResponse for each MX record of the answer, sets BestServer to the one of
// lowest preference and Status to "OK" (else the DNS error). Netinfo gives the DNS servers of an
// adapter, from System.Net.NetworkInformation.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace nsoftware.BribeNexX
{
	public interface RDNSEventListener
	{
		void FireError(int errorCode, String description);
		void FireRequestComplete(int requestId, int statusCode, String description);
		void FireResponse(int requestId, String domain, String mailServer, int precedence, int timeToLive, int statusCode, String description, bool authoritative);
	}

	public interface NetinfoEventListener
	{
		void FireError(int errorCode, String description);
	}

	internal class RDNS
	{
		private static readonly string[] Codes = { "OK", "Format error", "Server failure", "Name error", "Not implemented", "Refused" };
		private readonly RDNSEventListener events;
		public int Timeout = 30;
		public string Server = "";
		public int Port = 53;
		public string LocalHost = "";
		public string BestServer = "";
		public string Status = "";

		public RDNS(RDNSEventListener events) { this.events = events; }

		public void MXQuery(string email)
		{
			string domain = email.Substring(email.IndexOf('@') + 1);
			int id = new Random().Next(65536);
			List<byte> q = new List<byte> { (byte)(id >> 8), (byte)id, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
			foreach (string label in domain.TrimEnd('.').Split('.'))
			{
				q.Add((byte)label.Length);
				q.AddRange(Encoding.ASCII.GetBytes(label));
			}
			q.AddRange(new byte[] { 0, 0, 15, 0, 1 });
			byte[] r;
			using (UdpClient udp = LocalHost == "" ? new UdpClient() : new UdpClient(new IPEndPoint(IPAddress.Parse(LocalHost), 0)))
			{
				udp.Client.ReceiveTimeout = Timeout * 1000;
				udp.Send(q.ToArray(), q.Count, Server.Split(' ')[0], Port);
				IPEndPoint from = null;
				do { r = udp.Receive(ref from); } while (r.Length < 12 || (r[0] << 8 | r[1]) != id);
			}
			int rcode = r[3] & 15;
			bool aa = (r[2] & 4) != 0;
			Status = rcode < Codes.Length ? Codes[rcode] : "Error " + rcode;
			int pos = 12, best = int.MaxValue;
			BestServer = "";
			for (int i = r[4] << 8 | r[5]; i > 0; i--) { ReadName(r, ref pos); pos += 4; }
			for (int i = r[6] << 8 | r[7]; i > 0; i--)
			{
				ReadName(r, ref pos);
				int type = r[pos] << 8 | r[pos + 1], ttl = r[pos + 4] << 24 | r[pos + 5] << 16 | r[pos + 6] << 8 | r[pos + 7];
				int len = r[pos + 8] << 8 | r[pos + 9], data = pos + 10;
				pos = data + len;
				if (type != 15) continue;
				int pref = r[data] << 8 | r[data + 1];
				data += 2;
				string host = ReadName(r, ref data);
				if (pref < best) { best = pref; BestServer = host; }
				events.FireResponse(id, domain, host, pref, ttl, rcode, Status, aa);
			}
			events.FireRequestComplete(id, rcode, Status);
		}

		// A domain name at pos, following compression pointers; pos moves past the name.
		private static string ReadName(byte[] r, ref int pos)
		{
			StringBuilder sb = new StringBuilder();
			int p = pos, end = -1;
			while (r[p] != 0)
			{
				if ((r[p] & 0xC0) == 0xC0) { if (end < 0) end = p + 2; p = (r[p] & 0x3F) << 8 | r[p + 1]; continue; }
				if (sb.Length > 0) sb.Append('.');
				sb.Append(Encoding.ASCII.GetString(r, p + 1, r[p]));
				p += r[p] + 1;
			}
			pos = end < 0 ? p + 1 : end;
			return sb.ToString();
		}
	}

	internal class Netinfo
	{
		public int AdapterIndex;

		public Netinfo(NetinfoEventListener events) { }

		// The DNS servers of adapter AdapterIndex, separated by spaces.
		public string AdapterDNSServers
		{
			get
			{
				NetworkInterface[] all = NetworkInterface.GetAllNetworkInterfaces();
				if (AdapterIndex < 0 || AdapterIndex >= all.Length) return "";
				List<string> dns = new List<string>();
				foreach (IPAddress a in all[AdapterIndex].GetIPProperties().DnsAddresses) dns.Add(a.ToString());
				return string.Join(" ", dns);
			}
		}
	}
}
