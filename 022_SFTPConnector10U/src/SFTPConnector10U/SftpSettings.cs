/*
 * Supplies SFTP-specific settings on top of FtpConnectionSettings, with a default port of 22.
 * Every getter branches on IsUploadMode: in that mode it reads an a2p: key through F, and
 * otherwise it reads a context input or returns a fixed value.
 */
using System;
using System.Data.SqlClient;
using nsoftware.BribeNex;
using nsoftware.BribeNexSSH;
using MelmeTro;
using Microsoft.Win32;
using System.Security.Cryptography;


namespace SFTPConnector10U
{
	public class SftpSettings : FtpConnectionSettings
	{
		public SftpSettings(RSBContext context)
			: base(context, "sftp")
		{
			this.DefaultPort = 22;
		}

		/// <summary>
		/// In upload mode, a2p:authmode goes through StringHelper.D with FirewallNone as the other
		/// argument. Otherwise the sshauthmode input, after ReadEnvironmentVariable, maps
		/// "password" to FirewallSocks4 and "publickey" to FirewallSocks5; any other value maps to
		/// FirewallTunnel.
		/// </summary>
		public int GetAuthMode()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return StringHelper.D(this.F("a2p:authmode"), SftpHelpers.FirewallNone);
			}
			else
			{
				object authMode = SetOfAttributeEntries.ReadEnvironmentVariable<string>(this.Context.GetInput("sshauthmode"), 879, 795);

				bool notPassword = !CodeLengthEncoder.AreStringsEqual<string, string>((String)authMode, "password", 'ͺ', 846);

				if (notPassword == false)
				{

					return SftpHelpers.FirewallSocks4;

				}

				bool notPublicKey = !CodeLengthEncoder.AreStringsEqual<string, string>((String)authMode, "publickey", 'ɷ', 579);

				if (notPublicKey == false)
				{

					return SftpHelpers.FirewallSocks5;

				}

				return SftpHelpers.FirewallTunnel;
			}
		}
		public string GetMacAlgorithms()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return F("a2p:sshmacalgorithms");
			}
			else
			{
				return null;
			}
		}
		public string GetPort()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return F("a2p:sshencryptionalgorithms");
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Outside upload mode this is always true; in upload mode a2p:deletelocaldirectories goes
		/// through StringHelper.C with true as the other argument.
		/// </summary>
		public bool GetRemotePath()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return StringHelper.C(F("a2p:deletelocaldirectories"), true);
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Outside upload mode, an sshserverhostkey string that equals "any" after
		/// ReadEnvironmentVariable is returned as "*". Other values are returned as given.
		/// </summary>
		public string GetLocalFileScheme()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return F("a2p:serverhostkey");
			}
			else
			{

				Object hostKey = Context.GetInput("sshserverhostkey");
				if (hostKey is String && CodeLengthEncoder.AreStringsEqual<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>((String)hostKey, 154, 238), "any", 'Ë', 255))
				{
					hostKey = "*";
				}

				return (String)hostKey;
			}
		}
		public string GetUploadDir()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return F("a2p:sshclientcert");
			}
			else
			{
				return Context.GetInput("sshcertstore");
			}
		}

		public string GetClientCertPassword()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return F("a2p:sshclientcertpassword");
			}
			else
			{
				return Context.GetInput("sshcertpassword");
			}
		}
		/// <summary>
		/// Outside upload mode packet logging is always off; in upload mode a2p:logsshpackets goes
		/// through StringHelper.C with false as the other argument.
		/// </summary>
		public bool ShouldLogPackets()
		{
			if (((ConnectorBase)this).IsUploadMode())
			{
				return StringHelper.C(F("a2p:logsshpackets"), false);
			}
			else
			{
				return false;
			}
		}
	}
}
