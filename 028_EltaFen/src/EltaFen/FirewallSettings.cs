/*
 * Holds firewall connection settings (host, port, type, user, password, authorization text and an
 * auto-detect flag) and refuses changes once the object is marked connected. The inherited
 * IsChunked flag serves as the connected state: SetConnected writes it, IsConnected reads it, and
 * every other setter throws ArchiveException 211 while it is true. Port, type and auto-detect live
 * in a ParseState object rather than in separate fields. Setting the user or the password rebuilds
 * the authorization text from both, so a value given to SetAuthorization lasts only until the next
 * such change.
 */
using System; 

namespace EltaFen
{
	/// <summary>
	/// <p>Provides basic information about Firewall Settings.</p>
	/// </summary>
	/// <remarks>
	/// The FirewallSettings class holds information relevant to a Firewall's settings.
	/// </remarks>
	internal sealed class FirewallSettings : MessageBase
	{
        /// <summary>
        /// Rebuilt from user and password by UpdateAuthorization, or overwritten through
        /// SetAuthorization.
        /// </summary>
        private string authorization;
        private string host;
        private string password;
        private string user;
        /// <summary>
        /// Port is kept in Tag, type in Position and the auto-detect flag in IsConstructed; every
        /// accessor for those three values goes through this object.
        /// </summary>
        private SystemHelpers.ParseState settings;
        public FirewallSettings()
        {
            // Starts disconnected, with empty strings, port 0, type 0 and auto-detect off.
            settings = new SystemHelpers.ParseState();
            base.IsChunked = false;
            authorization = "";
            host = "";
            password = "";
            int port = 0;
            settings.Tag = port;
            int type = 0;
            settings.Position = type;
            user = "";
            bool autoDetect = false;
            settings.IsConstructed = autoDetect;
        }

		public FirewallSettings(string host, string password, 
			int port, int type, string user)
		{
            // Defaults are laid down first with the connected flag false, so the connected check
            // in each setter called below passes.
            settings = new SystemHelpers.ParseState();
			base.IsChunked = false;
			authorization = "";
            this.host = "";
            this.password = "";
            int defaultPort = 0;
            settings.Tag = defaultPort;
            int defaultType = 0;
            settings.Position = defaultType;
            this.user = "";
            bool autoDetect = false;
            settings.IsConstructed = autoDetect;
			// SetPort runs before SetType so that a port of 0 is filled in by SetType: port 0 with
			// type 1 ends as 80, port 0 with any other type ends as 1080, and a nonzero port such
			// as 8080 is kept. SetUser comes last, so the authorization reflects both the user and
			// the password.
			SetHost(host);
			SetPassword(password);
			SetPort(port);
			SetType(type);
			SetUser(user);
		}

        public string GetAuthorization()
        {
            object value = authorization;
            return (string)value;
        }

        public string GetHost()
        {
            object value = host;
            return (string)value;
        }

        public string GetPassword()
        {
            object value = password;
            return (string)value;
        }

        public int GetPort()
        {
            int value = settings.Tag;
            return value;
        }

        /// <summary>
        /// The new modifier hides object.GetType; a call through an object-typed reference still
        /// returns the runtime Type, not this integer.
        /// </summary>
        public new int GetType()
        {
            int value = settings.Position;
            return value;
        }

        public string GetUser()
        {
            object value = user;
            return (string)value;
        }

        /// <summary>
        /// Reports the inherited IsChunked flag, which SetConnected sets; every setter except
        /// SetConnected checks this flag as its lock.
        /// </summary>
        public bool IsConnected()
        {
            bool value = base.IsChunked;
            return value;
        }

        public bool GetAutoDetect()
        {
            bool value = settings.IsConstructed;
            return value;
        }
        /// <summary>
        /// <p>FirewallAuthentication as a string.</p>
        /// </summary>
        public void SetAuthorization(string value)
        {
            FirewallSettings current = this;
            string text = value;
            bool unlocked = !(current.IsChunked);
            if (!unlocked)
            {
                throw new ArchiveException(211, "Cannot change Firewall Authorization while connected.");
            }
            // A null value is stored as empty. The stored text stays only until SetUser or
            // SetPassword recomputes it.
            current.authorization = text != null ? text : "";
        }

        /// <summary>
        /// <p>Firewall system address.</p>
        /// </summary>
        public void SetHost(string value)
        {
            FirewallSettings current = this;
            string text = value;
            bool unlocked = !(current.IsChunked);
            if (!unlocked)
            {
                throw new ArchiveException(211, "Cannot change Firewall Host while connected.");
            }
            current.host = text != null ? text : "";
        }

        /// <summary>
        /// <p>Firewall password used for firewall authentication.</p>
        /// </summary>
        public void SetPassword(string value)
        {
            FirewallSettings current = this;
            string text = value;
            bool unlocked = !(current.IsChunked);
            if (!unlocked)
            {
                throw new ArchiveException(211, "Cannot change Firewall Password while connected.");
            }
            // The authorization is rebuilt right away so that it matches the current password.
            current.password = text;
            current.UpdateAuthorization();
        }


        /// <summary>
        /// <p>Firewall port number.</p>
        /// </summary>
        public void SetPort(int value)
        {
            FirewallSettings current = this;
            int port = value;
            bool unlocked = !(current.IsChunked);
            if (!unlocked)
            {
                throw new ArchiveException(211, "Cannot change Firewall Port while connected.");
            }
            current.settings.Tag = port;
        }

        /// <summary>
        /// <p>Firewall type. Sets the default port when no port is set.</p>
        /// </summary>
        public void SetType(int value)
        {
            FirewallSettings current = this;
            int type = value;
            bool unlocked = !(current.IsChunked);
            if (!unlocked)
            {
                throw new ArchiveException(211, "Cannot change Firewall Type while connected.");
            }
            current.settings.Position = type;
            // A default port is chosen only while the port is still 0; an explicit port survives
            // any later type change.
            unlocked = !(current.settings.Tag == 0);
            if (!unlocked)
            {
                // Type 1 gives 80 and any other type gives 1080; for example, SetType(2) on a
                // fresh object sets the port to 1080.
                current.settings.Tag = value == 1 ? 80 : 1080;
            }
        }

        /// <summary>
        /// <p>Firewall user used for firewall authentication.</p>
        /// </summary>
        public void SetUser(string value)
        {
            FirewallSettings current = this;
            string text = value;
            bool unlocked = !(current.IsChunked);
            if (!unlocked)
            {
                throw new ArchiveException(211, "Cannot change Firewall User while connected.");
            }
            current.user = text != null ? text : "";
            current.UpdateAuthorization();
        }

        /// <summary>
        /// <p>Firewall autodetect setting.</p>
        /// </summary>
        public void SetAutoDetect(bool value)
        {
            FirewallSettings current = this;
            bool autoDetect = value;
            bool unlocked = !(current.IsChunked);
            if (!unlocked)
            {
                throw new ArchiveException(211, "Cannot change Firewall AutoDetect while connected.");
            }
            current.settings.IsConstructed = autoDetect;
        }

        private void UpdateAuthorization()
        {
            FirewallSettings current = this;
            // Builds the text when either the user or the password has a nonzero measured length;
            // when both are empty, the authorization is cleared instead.
            if (!(!(ConnectionBase.MeasureLength<string>(current.user, 578, 'ɖ') != 0) && !(ConnectionBase.MeasureLength<string>(current.password, 470, 'ǂ') != 0)))
            {
                // The user and password are joined with a colon, converted to bytes and fed to a
                // CodecStream set to operation 1; for user "a" and password "b" the input is the
                // bytes of "a:b".
                object codec = new CodecStream(null, new object());
                (codec as CodecStream).Operation = 1;
                (codec as CodecStream).O(CertificateCodec.EncodeDefaultBytes(AttributeEncoder.JoinText<string, string, string>(current.user, ":", current.password, 'Ǽ', 426)));
                // An ArchiveException from pT is swallowed so that whatever the codec produced is
                // still read back below.
                try
                {
                    (codec as CodecStream).pT(2);
                }
                catch (ArchiveException)
                {
                }
                // The codec's output bytes are decoded as text to form the stored authorization.
                current.authorization = CertificateCodec.DecodeAsciiOrLatin1(((CodecStream)codec).ThrowPendingErrors());
            }
            else
            {
                current.authorization = "";
            }
        }

		/// <summary>
		/// <p>Set to true to indicate whether a socket has been established.</p>
		/// </summary>
        public void SetConnected(bool value)
        {
            // This setter has no lock check, so it is the only way to clear the connected state
            // and make the other setters usable again.
            FirewallSettings current = this;
            bool connected = value;
            current.IsChunked = connected;
		}
	}
}
