/*
 * Holds proxy settings (port, retries, an on/off flag, user, password, and a host or domain string
 * kept in the base nodeName) together with a ready header string in AuthHeader. SetUser and
 * SetDomain each rebuild that string through UpdateAuthHeader. It produces a Basic value only
 * while jft holds SchemeBasic and both nodeName and the user are non-empty. SetState and
 * SetHeaderValue change jft directly without rebuilding. Two static members read the current
 * user's Windows Internet Settings through RegistryReader2.
 */
namespace QuadeRix
{
	internal sealed class ProxySettings3 : NodeBase2
	{    
        /// <summary>
        /// Values for jft; only SchemeBasic makes UpdateAuthHeader build a value, and any other
        /// value leaves AuthHeader as it was.
        /// </summary>
        public const int SchemeBasic = 0;   
        public const int SchemeNtlm = 1;  
        public const int SchemeDigest = 2; 
        public const int SchemeNegotiate = 3; 
        public const int SchemeKerberos = 4;   
        public const int SchemeBearer = 5; 
        public const int SchemeNone = 6;
        
        public string AuthHeader;
        private int port;
        private int retries;
        private CredentialState options;
        /// <summary>The proxy user (k), password (V) and whether authentication is on (E).</summary>
        private struct CredentialState
        {
            internal string k;
            internal string V;
            internal bool E;
        }
        private int jft;

        public ProxySettings3()
        {                             
            AuthHeader = "";
            options.k = "";
            port = 80;
            options.V = "";
            retries = 0;
            base.nodeName = "";
            jft = 0;
            options.E = false;
        }
        
        public ProxySettings3(string aPassword, int aPort): this(aPassword, aPort, "", "", 0, false)
        {                                
        }
        
        public ProxySettings3(string aPassword, int aPort, string aDomain, string aUser): this(aPassword, aPort, aDomain, aUser, 0, false)
        {                                                    
        }
        
        /// <summary>
        /// Fields are reset, then the setters run in this order: SetUser runs while nodeName is
        /// still empty, so a header is built only when SetDomain later finds both domain and user
        /// non-empty.
        /// </summary>
        public ProxySettings3(string aPassword, int aPort, string aDomain, string aUser, int aRetries, bool aEnabled)
        {      
            AuthHeader = "";
            options.k = "";
            port = 80;
            options.V = "";
            retries = 0;
            base.nodeName = "";
            jft = 0;
            options.E = false;
            SetPassword(aPassword);
            SetUser(aUser);
            SetPort(aPort);
            SetRetries(aRetries);
            this.SetDomain(aDomain);
            SetEnabled(aEnabled);
        }
        
        public int GetState()
        {
            return jft;
        }
        
        public string GetAuthHeader()
        {
            return AuthHeader;
        }
        
        public string GetUser()
        {
            return options.k;
        }
        
        public int GetPort()
        {
            return port;
        }
        
        public string GetPassword()
        {
            return options.V;
        }
        
        /// <summary>
        /// Returns the retry count set by SetRetries.
        /// </summary>
        public int GetFirstChild()
        {
            return retries;
        }
        
        public string GetHost()
        {
            return base.nodeName;
        }
        
        public bool IsEnabled()
        {
            return options.E;
        }
        
        /// <summary>
        /// Clears the header, the user and nodeName without rebuilding; SetUser and SetDomain must
        /// both run again before a new header appears.
        /// </summary>
        public void SetState(int aState)
        {
            jft = aState;
            AuthHeader = "";
            options.k = "";
            base.nodeName = "";
        }
        
        /// <summary>
        /// Sets jft to 2, SchemeDigest. A later SetUser or SetDomain keeps this value only while
        /// both nodeName and the user are non-empty, and clears it otherwise.
        /// </summary>
        public void SetHeaderValue(string aValue)
        {
            AuthHeader = aValue == null ? "" : aValue;
            jft = 2;
        }
        
        public void SetUser(string aUser)
        {
            options.k = DataCodec.NullToEmpty(aUser);
            UpdateAuthHeader();
        }
        
        public void SetPort(int aPort)
        {
            port = aPort;
        }
        
        /// <summary>
        /// The password is not part of AuthHeader, so no rebuild happens here.
        /// </summary>
        public void SetPassword(string aPassword)
        {
            options.V = aPassword != null ? aPassword : "";
        }
        
        public void SetRetries(int aRetries)
        {
            retries = aRetries;
        }
        
        public void SetDomain(string aDomain)
        {
            base.nodeName = DataCodec.NullToEmpty(aDomain);
            UpdateAuthHeader();
        }
        
        public void SetEnabled(bool aEnabled)
        {
            options.E = aEnabled;
        }
      
        /// <summary>
        /// Compares the current user's ProxyEnable setting, read as a string, with "1";
        /// RegistryReader2 gives "" when it is missing.
        /// </summary>
        public static bool IsProxyEnabled()
        {
            return TextHelper2.Matches<string, string>(RegistryReader2.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1", 671, 680);
        }
        
        public static string GetProxyServer()
        {
            return RegistryReader2.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
        }

        private void UpdateAuthHeader()
        {  
            // If either part is empty the header is cleared, whatever the scheme.
            if(EncodeStream.GetStringLength<string>(base.nodeName, 591, 632) == 0 || EncodeStream.GetStringLength<string>(options.k, 217, 238) == 0)
            {
                AuthHeader = "";             
                return;
            }                    
            switch (jft)
            {
                case SchemeBasic:
                    // nodeName and the user go to ReplaceText with ":", the result goes through
                    // DataCodec.TransformToText with mode 1, and "Basic " is put in front.
                    AuthHeader = "Basic " + DataCodec.TransformToText(1, TransferPump.ReplaceText<string, string, string>(base.nodeName, ":", options.k, 'Κ', 'Α'));                    
                    break;
                case SchemeNtlm:                
                    break;
                case SchemeDigest:                
                    break;
                case SchemeNegotiate:                
                    break;
                case SchemeKerberos:                
                    break;
            }
        }

        /// <summary>
        /// MemberwiseClone copies the CredentialState struct by value, so the clone's user,
        /// password and flag change independently of the source.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// check1 and check2 are not read.
        /// </summary>
        internal static string FindOidName(uint keyType, byte[] key, int groupId, int check1, int check2)
        {
            return nsoftware.Sys.Internal.Public.WinSSL.CryptFindOIDInfoReturnString(keyType, key, groupId);
        }
    }
}
