/*
 * Stores expected user, server, password and signature values plus a text log, and Validate checks
 * presented values against them. Validate first records its inputs, so the payload, host, details
 * server and location getters reflect the last call even when the check fails. The verdict goes
 * into the caller's one-element bool array, which this code only ever sets to true. WriteLog text
 * accumulates until Reset or construction replaces the buffer.
 */
using System.Net;

namespace EltaFen
{
	internal sealed class ConnectionSettings : SecureLogger
	{
		private TextBuffer log;

		private byte[] payload;

		private string userName;

		private string server;

		private string password;

		private string signature;

		private string location;

		private string host;

		/// <summary>
		/// Validate sets only Name; nothing here sets Text after the constructor, so GetDetailsUser
		/// returns "".
		/// </summary>
		private AesCipher.NameValuePair details;

		public void Reset()
		{
			log = new TextBuffer();
		}

		public string GetUserName()
		{
			return userName;
		}

		public void SetUserName(string value)
		{
			userName = value;
		}

		public string GetServer()
		{
			return this.server;
		}

		public void SetServer(string value)
		{
			this.server = value;
		}

		public string GetPassword()
		{
			return this.password;
		}

		public void SetPassword(string value)
		{
			this.password = value;
		}

		public string GetSignature()
		{
			return signature;
		}

		public void SetSignature(string value)
		{
			signature = value;
		}

		public byte[] GetPayload()
		{
			return payload;
		}

		public string GetDetailsServer()
		{
			return details.Name;
		}

		public string GetLocation()
		{
			return location;
		}

		public string GetHost()
		{
			return host;
		}

		public string GetDetailsUser()
		{
			return details.Text;
		}

		public string GetLogText()
		{
			return AesCounter.FormatValue<object>(log, 493, 424) as string;
		}

		public void Validate(byte[] data, string hostValue, string detailsServer, string locationValue, bool[] valid)
		{
			payload = data;
			host = hostValue;
			details.Name = detailsServer;
			location = locationValue;
			// An already true flag ends the check after the new values are stored.
			if (valid[0])
			{
				return;
			}

			// With nothing configured the flag is left unchanged, so an empty setup never marks
			// the connection valid.
			if (ConnectionBase.MeasureLength<string>(userName, 627, 'ɧ') == 0 && ConnectionBase.MeasureLength<string>(this.server, 65, 'U') == 0 && ConnectionBase.MeasureLength<string>(this.password, 704, '˔') == 0 && ConnectionBase.MeasureLength<string>(signature, 758, 'ˢ') == 0)
			{
				return;
			}

			// Each non-empty stored value must equal its paired argument (password with hostValue,
			// userName with detailsServer, server with locationValue), and empty ones are skipped.
			if (ConnectionBase.MeasureLength<string>(this.password, 32, '4') != 0 && !S3FileService.S3Location.StringEquals<string, string>(this.password, hostValue, 705, 699))
			{
				return;
			}

			if (ConnectionBase.MeasureLength<string>(userName, 951, 'Σ') != 0 && !S3FileService.S3Location.StringEquals<string, string>(userName, detailsServer, 478, 420))
			{
				return;
			}

			if (ConnectionBase.MeasureLength<string>(this.server, 1018, 'Ϯ') != 0 && !S3FileService.S3Location.StringEquals<string, string>(this.server, locationValue, 210, 168))
			{
				return;
			}

			if (ConnectionBase.MeasureLength<string>(signature, 793, '̍') != 0)
			{
				// A different signature, or an ArchiveException while building the Certificate,
				// leaves the flag unchanged.
				try
				{
					Certificate certificate = new Certificate(data);
					if (!signature.Equals(certificate.GetSignatureValue()))
					{
						return;
					}
				}
				catch (ArchiveException)
				{
					return;
				}
			}

			valid[0] = true;
		}

		public void WriteLog(string message)
		{
			log.Append(EventDispatcher.JoinPair<string, string>(message, "\r\n", 798, 858));
		}

		public ConnectionSettings()
		{
			details = new AesCipher.NameValuePair();
			log = new TextBuffer();
			userName = "";
			this.server = "";
			this.password = "";
			signature = "";
			details.Name = "";
			location = "";
			host = "";
			details.Text = "";
		}

		internal static IWebProxy GetProxy<T0>(T0 request, short f, int j) where T0 : WebRequest
		{
			return request.Proxy;
		}

		internal sealed class KeyParts
		{
			internal uint[] keyN;

			internal uint[] keyE;

			internal KeyParts()
			{
			}
		}
	}
}
