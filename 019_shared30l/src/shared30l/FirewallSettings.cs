using System;
using System.Net;
using System.IO;

namespace shared30l
{
	/// <summary>
	/// Contains information about a connection to a proxy server.
	/// </summary>
	internal sealed class FirewallSettings : CertificateBase
	{
		private bool connected = false;
		private string authorization = "";
		private string host = "";
		private string password = "";
		private int port = 0;
		private int proxyType = 0;
		private string user = "";
		private bool autoDetect = false;

		/// <summary>
		/// Instantiate the Proxy object
		/// </summary>
		public FirewallSettings()
		{
		}

		/// <summary>
		/// Instantiate the Proxy object
		/// </summary>
		/// <param name="hostName">A string host name or IP address of the proxy server.</param>
		/// <param name="userPassword">A string password for the proxy server.</param>
		/// <param name="portNumber">An int port number of the proxy server.</param>
		/// <param name="type">An int proxy server type.</param>
		/// <param name="userName">A string user name of the proxy server.</param>
		public FirewallSettings ( string hostName, string userPassword, int portNumber, int type, string userName )
		{
			this.SetHost ( hostName );
			this.SetPassword ( userPassword );
			// The port is set before the type so that SetProxyType sees a nonzero port and keeps
			// it; with port 0 it picks the default for the type.
			this.SetPort ( portNumber );
			this.SetProxyType ( type );
			this.SetUser ( userName );
		}

		// Public Methods

		/// <summary>
		/// Gets a string indicating the authorization for the proxy server.
		/// </summary>
		/// <returns>A string authorization for the proxy server.</returns>
		public string GetAuthorization()
		{
			string result = authorization;
			return result;
		}

		/// <summary>
		/// Gets a string indicating the host name or IP address of the proxy server.
		/// </summary>
		/// <returns>A string host name.</returns>
		public string GetHost()
		{
			string result = host;
			return result;
		}

		/// <summary>
		/// Gets the password for the proxy server.
		/// </summary>
		/// <returns>A string password for the proxy server.</returns>
		public string GetPassword()
		{
			string result = password;
			return result;
		}

		/// <summary>
		/// Gets an integer indicating the port number of the proxy server.
		/// </summary>
		/// <returns>An int port number.</returns>
		public int GetPort()
		{
			int result = port;
			return result;
		}

		/// <summary>
		/// Gets a integer indicating the type of the proxy server.
		/// </summary>
		/// <returns>The proxy server type.</returns>
		public int GetProxyType()
		{
			int result = proxyType;
			return result;
		}

		/// <summary>
		/// Gets a string representing the User (if required) to access the proxy server
		/// </summary>
		/// <returns>String user name of the proxy server.</returns>
		public string GetUser()
		{
			string result = this.user;
			return result;
		}

		/// <summary>
		/// Gets a value indicating whether we are connected.
		/// </summary>
		/// <returns>True or False if the object is connect or not.</returns>
		public bool IsConnected()
		{
			bool result = connected;
			return result;
		}

		/// <summary>
		/// Indicates whether firewall detection is automatic or manual.
		/// </summary>
		/// <returns>True or False if the object is set for automatic firewall detection.</returns>
		public bool GetAutoDetect()
		{
			bool result = autoDetect;
			return result;
		}

		// Package Methods

		/// <summary>
		/// Sets the firewall access restrictions.
		/// </summary>
		/// <param name="value">String firewall access restrictions.</param>
		public void SetAuthorization ( string value )
		{
			// Every setter refuses changes while connected; SetConnected is the only member that
			// changes this flag.
			if ( connected )
			{
				throw new ServiceException ( 211, "Cannot change Firewall Authorization while connected." );
			}
			// A null value is replaced by a shared default rather than stored as null.
			authorization = value != null ? value : RuntimeInfo.HeaderNameText;
		}

		/// <summary>
		/// Sets the firewall host name.
		/// </summary>
		/// <param name="value">String firewall host.</param>
		public void SetHost ( string value )
		{
			if ( connected )
			{
				throw new ServiceException ( 211, "Cannot change Firewall Host while connected." );
			}
			host = value != null ? value : RuntimeInfo.HeaderNameText;
		}

		/// <summary>
		/// Sets the firewall password.
		/// </summary>
		/// <param name="value">String firewall password.</param>
		public void SetPassword ( string value )
		{
			if ( connected )
			{
				throw new ServiceException ( 211, "Cannot change Firewall Password while connected." );
			}
			password = value;
			// The authorization is rebuilt from the current user and password whenever either
			// changes.
			UpdateAuthorization();
		}

		/// <summary>
		/// Sets the firewall port.
		/// </summary>
		/// <param name="value">An int port number of the firewall.</param>
		public void SetPort ( int value )
		{
			if ( connected )
			{
				throw new ServiceException ( 211, "Cannot change Firewall Port while connected." );
			}
			port = value;
		}

		/// <summary>
		/// Sets the proxy server type.
		/// </summary>
		/// <param name="value">An int proxy server type.</param>

		public void SetProxyType ( int value )
		{
			if ( connected )
			{
				throw new ServiceException ( 211, "Cannot change Firewall Type while connected." );
			}
			proxyType = value;
			// A default port is filled in only while none is set, so an explicit port given
			// earlier is kept; type 1 gets 80 and any other type 1080.
			if ( port == 0 )
			{
				port = value == 1 ? 80 : 1080;
			}
		}

		/// <summary>
		/// Sets the proxy server user for accessing the proxy server.
		/// </summary>
		/// <param name="value">String firewall user.</param>
		public void SetUser ( string value )
		{
			if ( connected )
			{
				throw new ServiceException ( 211, "Cannot change Firewall User while connected." );
			}
			this.user = value != null ? value : RuntimeInfo.HeaderNameText;
			UpdateAuthorization();
		}

		/// <summary>
		/// Sets whether firewall detection is automatic or manual
		/// </summary>
		/// <param name="value">A boolean value.</param>
		public void SetAutoDetect ( bool value )
		{
			if ( connected )
			{
				throw new ServiceException ( 211, "Cannot change Firewall AutoDetect while connected." );
			}
			autoDetect = value;
		}

		/// <summary>
		/// Builds the proxy authorization from the user and password.
		/// </summary>
		private void UpdateAuthorization()
		{
			// When both the user and the password are empty, no credentials are encoded and the
			// authorization is reset to the shared default.
			if ( StringChecks.e ( this.user, 944, 979 ) == 0 && StringChecks.e ( password, 960, 931 ) == 0 )
			{
				authorization = RuntimeInfo.HeaderNameText;
				return;
			}
			ContentCodec codec = new ContentCodec ( null, new Object() );
			codec.encodingMode = 1;
			// The value is built as user, a colon, then password, the layout of a Basic
			// authorization value.
			codec.SetHmacKeyBytes ( ArraySlicer.rU ( RandomSource.JoinParts ( this.user, ":", password, 72, 61 ) ) );
			try
			{
				// A ServiceException here is ignored, and whatever output the codec holds
				// afterwards is still used as the authorization.
				codec.Process ( 2 );
			}
			catch ( ServiceException )
			{
			}
			authorization = ArraySlicer.rN ( codec.U() );
		}
		public void SetConnected ( bool value )
		{
			connected = value;
		}

		internal static System.Security.Cryptography.ICryptoTransform CreateEncryptor ( System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] key, byte[] iv, int key1, int key2 )
		{
			return algorithm.CreateEncryptor ( key, iv );
		}

		internal static System.Security.Cryptography.X509Certificates.PublicKey GetPublicKey ( System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, int key1, int key2 )
		{
			return certificate.PublicKey;
		}

		internal static bool FileExists ( System.IO.FileSystemInfo info, int key1, int key2 )
		{
			return info.Exists;
		}
	}
}
