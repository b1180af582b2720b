/*
 * Keeps the settings for reaching a network through a firewall or proxy: host, port, proxy type,
 * user, password, an authorization string, auto-detect, domain, tag, and enabled and connected
 * flags. Host, auto-detect and tag live in the base class's Label, HasValue and Text, while
 * password, port and type live in a PingFrame.FirewallConfig as u, k and j. SetConnected(true)
 * locks the connection settings, and each guarded setter then throws HttpOpsException 211 until
 * SetConnected(false). Changing the user or password rebuilds the authorization string from both,
 * so a value from SetAuthorization holds only until the next such change.
 */
using MelmeTro;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net;
    using System;

using System.Windows.Forms;

namespace HttpOpsl
{
internal sealed class FirewallSettings: EncodedValueBase {
    /// <summary>The text from the index on.</summary>
    internal static string ExtractSubstring<T0>(T0 text, int startIndex, int key1, int key2) where T0 : class {
        return ((string)(object)text).Substring(startIndex);
    }

        /// <summary>
        /// When true, the setters for authorization, host, password, port, type, user and
        /// auto-detect throw instead of storing; only SetConnected changes it.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Either set directly or derived from user and password by UpdateAuthorization, whichever
        /// ran last.
        /// </summary>
        private string authorization;
        private string user;
        private string domain;
        private bool enabled;
        /// <summary>
        /// Holds the password in u, the port in k and the proxy type in j.
        /// </summary>
        private PingFrame.FirewallConfig firewall;
        /// <summary>
        /// Every string starts empty and port and type start at 0, so the getters return empty
        /// rather than null until SetDomain or SetTag store a null; enabled starts true and
        /// connected false.
        /// </summary>
        public FirewallSettings ()
            : base()
        {
            firewall = new PingFrame.FirewallConfig();

            connected = false;
            authorization = "";
            base.Label = "";
            firewall.u = "";
            firewall.k = 0;
            firewall.j = 0;
            user = "";
            base.HasValue = false;
            this.domain = "";
            Text = "";
            enabled = true;
        }
        
        public string GetAuthorization ()
        {
            string result = authorization;
            return result;
        }
        
        public string GetHost ()
        {
            string result = base.Label;
            return result;
        }
        
        /// <summary>
        /// Returns the password stored by SetPassword, kept in firewall.u.
        /// </summary>
        public string GetOsMajorVersion ()
        {
            string result = firewall.u as string;
            return result;
        }
        
        public int GetPort ()
        {
            int result = firewall.k;
            return result;
        }
        
        /// <summary>
        /// Returns the proxy type stored by SetProxyType.
        /// </summary>
        public int GetVersionTag ()
        {
            int result = firewall.j;
            return result;
        }
        
        public string GetUser ()
        {
            string result = user;
            return result;
        }
        
        public bool IsConnectedState ()
        {
            bool result = connected;
            return result;
        }
        
        public bool GetAutoDetect ()
        {
            bool result = base.HasValue;
            return result;
        }
        
        public string GetDomain ()
        {
            string result = this.domain;
            return result;
        }
        
        public string GetTag ()
        {
            string result = Text;
            return result;
        }
        
        public void SetAuthorization (string b)
        {
            if (connected)
            {
                throw new HttpOpsException(211, "Cannot change Firewall Authorization while connected.");
            }
            
            authorization = b != null ? b : "";
        }
        
        public void SetHost (string b)
        {
            if (connected)
            {
                throw new HttpOpsException(211, "Cannot change Firewall Host while connected.");
            }
            
            base.Label = b != null ? b : "";
        }
        
        public void SetPassword (string b)
        {
            if (connected)
            {
                throw new HttpOpsException(211, "Cannot change Firewall Password while connected.");
            }
            
            // Stored before UpdateAuthorization runs, since that method reads firewall.u.
            firewall.u = b != null ? b : "";
            
            UpdateAuthorization();
        }
        
        public void SetPort (int b)
        {
            if (connected)
            {
                throw new HttpOpsException(211, "Cannot change Firewall Port while connected.");
            }
            
            firewall.k = b;
        }
        
        /// <summary>
        /// Fills in a default port only when none is set and the type is not 0: type 1 gives 80 and
        /// any other non-zero type gives 1080, so SetProxyType(2) on port 0 yields 1080, while a
        /// port already set, say 8080, is kept and a later SetPort still overrides.
        /// </summary>
        public void SetProxyType (int b)
        {
            if (connected)
            {
                throw new HttpOpsException(211, "Cannot change Firewall Type while connected.");
            }
            
            firewall.j = b;
            
            if (firewall.k == 0 && b != 0)
            {
                firewall.k = b == 1 ? 80 : 1080;
            }
        }
        
        public void SetUser (string b)
        {
            if (connected)
            {
                throw new HttpOpsException(211, "Cannot change Firewall User while connected.");
            }
            
            user = b != null ? b : "";
            
            UpdateAuthorization();
        }
        
        public void SetAutoDetect (bool b)
        {
            if (connected)
            {
                throw new HttpOpsException(211, "Cannot change Firewall AutoDetect while connected.");
            }
            
            base.HasValue = b;
        }
        
        /// <summary>
        /// Not guarded by the connected flag, and a null is stored as is, unlike the guarded
        /// setters; SetTag behaves the same way.
        /// </summary>
        public void SetDomain (string b)
        {
            domain = b;
        }
        
        public void SetTag (string b)
        {
            Text = b;
        }
        
        /// <summary>
        /// Clears the authorization when both user and password are empty; otherwise it runs
        /// "user:password" as UTF-8 bytes through a TransferCodec in mode 1 and reads the codec's
        /// input bytes back as text. With user "a" and no password the input is "a:", so setting
        /// only a user still yields a value.
        /// </summary>
        private void UpdateAuthorization ()
        {
            if (FileReadStream.GetStringLength(user, 964, 'ϕ') == 0 && FileReadStream.GetStringLength(firewall.u, 965, 'ϔ') == 0)
            {
                authorization = "";
            }
            
            else
            {
                TransferCodec auth = new TransferCodec(null, new object());
                
                auth.mode = 1;
                auth.SetLineLength(65535);
                
                auth.SetOutputBytes(CertificateCodec.EncodeUtf8(user + ":" + firewall.u));
                
                // An HttpOpsException from the codec is swallowed, and whatever GetInputBytes then
                // holds becomes the authorization.
                try
                {
                    auth.RunMode(2);
                }
                catch (HttpOpsException)
                {
                }
                
                authorization = CertificateCodec.DecodeAsciiOrLatin1(auth.GetInputBytes());
            }
        }
        
        public bool GetEnabled ()
        {
            bool result = enabled;
            return result;
        }
        
        public void SetEnabled (bool b)
        {
            enabled = b;
        }
        
        /// <summary>
        /// Unguarded; setting true makes the guarded setters throw until it is set back to false.
        /// </summary>
        public void SetConnected (bool b)
        {
            connected = b;
        }

        internal sealed class FirewallEntry
        {
            internal JsonPathNode Buffer;
            internal int Start;
            internal int Length;

            internal FirewallEntry ()
            {
            }
        }
    }

    
}
