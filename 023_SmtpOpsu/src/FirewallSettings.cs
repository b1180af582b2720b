/*
 * Holds firewall connection settings and derives an authorization string from the user and
 * password. Every setter except SetEnabled and SetConnected throws SmtpException 211 while the
 * inherited isComplete flag is set, so settings must be changed before SetConnected(true) or after
 * SetConnected(false). String setters store null as empty. Setting the user or password recomputes
 * the authorization by encoding "user:password" through MailCodec. Setting the firewall type may
 * also fill in a default port.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SmtpOpsu
{
	
	internal sealed class FirewallSettings : ProtocolMessage
	{
		internal static System.Net.Sockets.AddressFamily GetAddressFamily<T0>(T0 a, int c, int d) where T0 : System.Net.IPAddress { return a.AddressFamily; }

		
		private string hostName;
		
		private int port;
		
		private int firewallType;

		
		/// <summary>
		/// This is only reset to empty in the constructor and read by GetStoredAuthorization; it is
		/// separate from the authorization computed into fields.Name.
		/// </summary>
		private string storedAuthorization;
		
		/// <summary>
		/// Several settings live in this descriptor under unrelated member names: Name holds the
		/// authorization, Value the user, IsCritical auto-detect, Oid the domain and IsPresent the
		/// enabled flag.
		/// </summary>
		private SignedFieldSet.FieldDescriptor fields;

		
		/// <summary>
		/// Starts disconnected, with empty strings, port and type zero, auto-detect off and the
		/// firewall enabled.
		/// </summary>
		public FirewallSettings()
		{
			isComplete = false;
			object x = "";
			fields.Name = (x as string);
			hostName = "";
			Host = "";
			port = 0;
			firewallType = 0;
			object obj = "";
			fields.Value = (obj as string);
			bool flag = false;
			fields.IsCritical = flag;
			IEnumerable enumerable = "";
			fields.Oid = (string)enumerable;
			storedAuthorization = "";
			bool flag2 = true;
			fields.IsPresent = flag2;
		}
		
		public string GetAuthorization()
		{
			IComparable comparable = fields.Name;
			return comparable as string;
		}

		public string GetHost()
		{
			IConvertible convertible = hostName;
			return (string)convertible;
		}
		
		public string GetPassword()
		{
			// The password is kept in the inherited Host member, not in hostName, which backs
			// GetHost.
			IEnumerable<char> enumerable = Host;
			return (string)enumerable;
		}
		
		public int GetPort()
		{
			int j = port;
			return j;
		}

		public int GetFirewallType()
		{
			int j = firewallType;
			return j;
		}

		public string GetUser()
		{
			IComparable<string> comparable = fields.Value;
			return (string)comparable;
		}

		public bool GetAutoDetect()
		{
			bool g = fields.IsCritical;
			return g;
		}

		public string GetDomain()
		{
			IEquatable<string> equatable = fields.Oid;
			return equatable as string;
		}
		
		public string GetStoredAuthorization()
		{
			object o = storedAuthorization;
			return o as string;
		}

		
		/// <summary>
		/// A value set here is replaced the next time SetUser or SetPassword recomputes the
		/// authorization.
		/// </summary>
		public void SetAuthorization(string text)
		{
			if (isComplete)
			{
				throw new SmtpException(211, "Cannot change Firewall Authorization while connected.");
			}
			FirewallSettings settings = this;
			IComparable<string> comparable = text;
			if (text == null)
			{
				comparable = "";
			}
			settings.fields.Name = (comparable as string);
		}
		
		public void SetHost(string text)
		{
			if (isComplete)
			{
				throw new SmtpException(211, "Cannot change Firewall Host while connected.");
			}
			IConvertible convertible = text;
			if (text == null)
			{
				convertible = "";
			}
			hostName = (string)convertible;
		}

		
		public void SetPassword(string password)
		{
			if (isComplete)
			{
				throw new SmtpException(211, "Cannot change Firewall Password while connected.");
			}
			IEnumerable<char> enumerable = password;
			if (password == null)
			{
				enumerable = "";
			}
			Host = (string)enumerable;
			UpdateAuthorization();
		}

		
		public void SetPort(int value)
		{
			if (isComplete)
			{
				throw new SmtpException(211, "Cannot change Firewall Port while connected.");
			}
			port = value;
		}

		
		public void SetFirewallType(int type)
		{
			if (isComplete)
			{
				throw new SmtpException(211, "Cannot change Firewall Type while connected.");
			}
			this.firewallType = type;
			// Fills a port only when none is set: type 1 gives 80 and any other nonzero type gives
			// 1080, while type 0 or an existing port leaves it unchanged.
			if (port == 0 && type != 0)
			{
				port = ((type == 1) ? 80 : 1080);
			}
		}
		
		public void SetUser(string text)
		{
			if (isComplete)
			{
				throw new SmtpException(211, "Cannot change Firewall User while connected.");
			}
			FirewallSettings settings = this;
			IEquatable<string> equatable = text;
			if (text == null)
			{
				equatable = "";
			}
			settings.fields.Value = (equatable as string);
			UpdateAuthorization();
		}
		public void SetAutoDetect(bool value)
		{
			if (isComplete)
			{
				throw new SmtpException(211, "Cannot change Firewall AutoDetect while connected.");
			}
			FirewallSettings settings = this;
			bool g = value;
			settings.fields.IsCritical = g;
		}
		private void UpdateAuthorization()
		{
			// With both user and password empty, the authorization is cleared instead of encoding
			// a lone colon.
			if (string.IsNullOrEmpty(fields.Value) && string.IsNullOrEmpty(Host))
			{
				FirewallSettings settings = this;
				IEnumerable<char> enumerable = "";
				settings.fields.Name = (enumerable as string);
				return;
			}
			MailCodec codec = new MailCodec(null, new object());
			codec.Action = 1;
			codec.SetLineLength(65535);
			
			// For user "bob" and password "pw", the payload is "bob:pw" passed through
			// CertificateCodec.EncodeDefault.
			codec.SetPayload(CertificateCodec.EncodeDefault(string.Concat(
				new string[]
				{
					fields.Value,
					":",
					Host
				})));
			try
			{
				// An SmtpException from the codec is swallowed, so whatever output it holds is
				// still decoded and stored as the authorization.
				codec.RunOperation(2);
			}
			catch (SmtpException)
			{
			}
			FirewallSettings target = this;
			IComparable comparable = CertificateCodec.DecodeAsciiOrLatin(codec.IsPlatformBypassed());
			target.fields.Name = (comparable as string);
		}
		public bool IsEnabled()
		{
			bool k = fields.IsPresent;
			return k;
		}

		public void SetEnabled(bool enabled)
		{
			FirewallSettings settings = this;
			bool k = enabled;
			settings.fields.IsPresent = k;
		}
		
		/// <summary>
		/// This is the flag every guarded setter checks.
		/// </summary>
		public void SetConnected(bool connected)
		{
			isComplete = connected;
		}
	}
}
