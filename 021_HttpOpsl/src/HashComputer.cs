/*
 * Computes OAuth 1.0 signatures and builds the resulting Authorization header, query string or
 * OAuth 2.0 bearer value. Callers set the consumer, token, secret, version, body and key values,
 * then call BuildAuthenticatedUrl; the KeyDetails record and a few private fields hold that state.
 * For OAuth 1.0, BuildOAuth1Header adds the oauth_ parameters to a shared list and builds the
 * signature base string from it with NormalizeParameters. It then signs as HMAC-SHA1 through
 * HmacCalculator, as PLAINTEXT, or as RSA-SHA1 from key bytes, and formats the list. An optional
 * context item receives logging, proxy and connection attributes.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace HttpOpsl
{
    /**
	 * Provides OAuth signing capabilities. Use this class to calculate 
	 * OAuth signatures.
	 */
    public class HashComputer
    {
        private string consumerSecret;
        private bool includeRealm = false;
        private int authType = 0;
        private int reserved = 0;
        private string nonce;
        private string tokenVerifier;

        /// <summary>
        /// Context item that receives named attributes. It stays null when the constructor gets no
        /// context, and then the attribute setters do nothing.
        /// </summary>
        private MelmeTro.RSBItem item;
        
        private KeyDetails settings = new KeyDetails();
        
        // Use this list for building complex parameter lists.
        private ObjectList paramList = new ObjectList();

        /// <summary>
        /// With a context, this creates an item and copies the context's input item attributes onto
        /// it. Initialize runs last, so every field it resets starts at its default whatever was
        /// assigned above.
        /// </summary>
        public HashComputer(MelmeTro.RSBContext ctx)
        {
            settings.signatureMethod = 0;
            settings.version = 1;

            settings.s = 0;
            settings.jsonParser = new QuadeRix.JsonParser2(null, new object());
            settings.xmlParser = new QuadeRix.SolviTiaion4();

            if (ctx != null)
            {
                item = ctx.CreateItem();
                OAuthValidator.CopyAttributes(ctx.GetInputItem(), item, false);
            }

            Initialize();
        }


		public void SetAttribute(string name, string value)
		{
			if(item != null)
				item.SetAttr(name, value);
		}


		public string GetConsumerKey()
		{
			return (string)settings.consumerKey;
		}


		public void SetConsumerKey(string consumerKey)
		{
			settings.consumerKey = consumerKey;
		}


		public string GetConsumerSecret()
		{
			return (string)consumerSecret; 
		}


		public void SetConsumerSecret(string secret)
		{
			consumerSecret = secret; 
		}


		/// <summary>
		/// Maps settings.signatureMethod as 0 to HMAC-SHA1, 1 to RSA-SHA1 and 2 to PLAINTEXT. Any other value
		/// throws, and this name is also sent as oauth_signature_method.
		/// </summary>
		public string GetSignatureMethodName()
		{
			if (settings.signatureMethod == 0) {
                return "HMAC-SHA1";
            }

            if (settings.signatureMethod == 1)
            {
                return "RSA-SHA1";
            }

            if (settings.signatureMethod == 2)
            {
                return "PLAINTEXT";
            }
			// Reached for SetSignatureMethod values outside 0 to 2, such as 3. BuildOAuth1Header
			// calls this before signing, so the error surfaces while the header is built.
			throw new WrappedBusException(OAuthMessages.FormatMessage("Unknown signature method.", new object[0]));
		}


		public void SetSignatureMethod(int method)
		{
			settings.signatureMethod = method;
		}


		public byte [] GetKeyBytes()
		{
			return (byte[])settings.keyBytes;
		}


		public void SetKeyBytes(byte [] keyBytes)
		{
			settings.keyBytes = keyBytes;
		}


		public string GetNonce()
		{
			return (string)nonce;
		}


		public string GetTokenVerifierValue()
		{
			return tokenVerifier;
		}


		public string GetKeyPassword()
		{
			return (string)settings.t;
		}


		public string GetKeyPath()
		{
			return (string)settings.y;
		}


		public void SetOAuthToken(string token)
		{
			settings.token = token;
		}


		public string GetTokenSecret()
		{
			return (string)settings.tokenSecret;
		}

		public void SetTokenSecret(string secret)
		{
			settings.tokenSecret = secret;
		}


		public string GetVersion()
		{
			// Any stored value other than 1 reports "2.0".
			return (settings.version == 1? "1.0": "2.0");
		}


		public void SetVersion(string version)
		{
			// Any string starting with '1' selects OAuth 1.0: "1.0" and "1.0a" give 1, while
			// "2.0", "" and null give 2.
			settings.version = (version != null && version.StartsWith("1")? 1: 2);
		}


		public void SetCallbackUrl(string value)
		{
			settings.callbackUrl = value;
		}


		public void SetAuthorizationCode(string value)
		{
			settings.authorizationCode = value;
		}


        public void SetLogFile(string logFile)
		{
            if (item != null) {
                
                // A failure while storing the log file attribute is swallowed, so a logging
                // setting cannot stop the signer from being built.
                try
                {
                    item.SetAttr("logfile", logFile);
                }
                catch (Exception) {
                }
            }
		}


        public void SetVerbosity(string verbosity)
		{
            if (item != null) {
                // As with SetLogFile, failures here are ignored.
                try
                {
                    item.SetAttr("verbosity", verbosity);
                }
                catch (Exception) {
                }
            }
		}


        public long GetTimestamp()
		{
            // Gives whole seconds since the Unix epoch in UTC. The cast truncates, so 12.9 seconds
            // past the epoch gives 12.
            TimeSpan timeSpan = (DateTime.UtcNow
			    - new DateTime(1970, 1, 1, 0, 0, 0, 0));
	        return (long)timeSpan.TotalSeconds;
        }

        public string GetSignatureBase(string method, string url)
		{
			// Returns the same base string that HMAC-SHA1 signs. It reads the current parameter
			// list, so the result depends on which oauth_ parameters were already added.
			return NormalizeParameters(method, url);
		}

		
        // GENERAL METHODS ------------------------------------

        /**
	     * Sets the OAuth signer's attributes to their default values.
	     */
        private void Initialize()
        {
            // Empty strings rather than null mean AddParameter later skips these values instead of
            // adding empty parameters. They also mean GetTokenSecret().Replace in
            // BuildOAuth1Header has a string to work on.
            settings.callbackUrl = "";
            settings.consumerKey = "";
            consumerSecret = "";

            paramList.Clear();

            settings.signatureMethod = 0;
            settings.token = "";

            settings.tokenSecret = "";

            settings.version = 1;

            authType = 0;
            reserved = 0;

            settings.s = 0;
        }


        /**
	     * Gets the index of the parameter with the given name and flag.
	     * 
	     * @param name
	     * @param flag
	     * @return                  Index else -1.
	     **/
        private int IndexOfParameter(string name, bool flag)
        {
            // The search name is lower-cased but stored names are compared exactly, so only
            // parameters stored under lower-case names can be found. The flag must also equal
            // ShouldEncode.
            name = name.ToLower();
            for (int i = 0; i < paramList.GetCount(); i++)
            {
                OAuthParameter parameter = (OAuthParameter)paramList.GetItem(i);
                if (parameter.ShouldEncode() == flag && parameter.GetName() == name) {
                    return i;
                }
            }
            return -1;
        }


        /**
         * Sets a parameter.
         * 
         * @param name
         * @param value
         */
        private void AddParameter(string name, string value)
		{
			// The first value wins: a second call for the same name is ignored. Null or empty
			// values are never added, so an empty token leaves oauth_token out of both the base
			// string and the header.
			if (IndexOfParameter(name, true) < 0 && !OAuthValidator.IsNullOrEmpty(value))
				paramList.Add(new OAuthParameter(name, value));
		}


        /**
         * Sorts a list of strings in ordinal order.
         * 
         * @param list
         */
        private void SortList(ObjectList list)
        {
            // Each outer pass walks from the end toward i, swapping out-of-order neighbours, which
            // leaves the smallest remaining string at i. Ordinal comparison orders by character
            // code, so "B=1" sorts before "a=1".
            int count = list.GetCount();
            for (int i = 0; i < count; i++)
            {
                for (int k = count - 1; k > i; k--)
                {
                    string previous = (string)list.GetItem(k - 1);
                    string current = (string)list.GetItem(k);
                    if (string.CompareOrdinal(previous, current) > 0)
                    {
                        list.InsertValue(current, k - 1);
                        list.InsertValue(previous, k);
                    }
                }
            }
        }

	
        /**
	     * Adds the parts of a string to a list.
	     * @param text			String of parts separated with 'separator'.
	     * @param separator
	     * @param collection	Collection to append parts to.
	     */
        private void AddSplitParameters(string text, string separator, ObjectList collection)
        {
            // A result that is not a string array counts as no parts and leaves the collection
            // unchanged.
            string[] parts = OAuthValidator.SplitString(text, separator) as string[];
            if (parts != null) {
                for (int i = 0; i < parts.Length; i++)
                    collection.Add(parts[i]);
            }
        }


        /**
         * Normalizes the request parameters according to the spec.
         *
         * @param method					Request method.
         * @param url						Request url.
         * @return							Normalized parameter string.
         */
        private string NormalizeParameters(string method, string url)
        {
            StringBuilder sb = new StringBuilder();

            // Add the request method.
            sb.Append(method.ToUpper());
            sb.Append('&');

            // Add the normalized url.
            int index = url.IndexOf("://");
            if (index < 0) {
                url = "http://" + url;
                index = 4;
            }
            index += 3;

            String scheme = url.Substring(0, index).ToLower();
            if (!(scheme == "http://" || scheme == "https://"))
            {
                throw OAuthMessages.CreateException("OAuthException", "Invalid URL.", new object[0]);
            }
            sb.Append(AuthHeaderBuilder.UrlEncode(scheme));

            url = url.Substring(index);
            // The host ends at the first '/', otherwise at '?', otherwise at the end of the
            // string.
            index = url.IndexOf('/');
            if (index < 0) {
                index = url.IndexOf('?');
            }
            if (index < 0) {
                index = url.Length;
            }

            String hostname = url.Substring(0, index).ToLower();
            if (!(hostname.Length > 0))
            {
                throw OAuthMessages.CreateException("OAuthException", "Invalid URL.", new object[0]);
            }
            url = index < url.Length ? url.Substring(index) : "";

            index = hostname.IndexOf(':');
            // Only default ports are dropped: "host:443" over https becomes "host", while
            // "host:8080" is kept.
            if (index > 0)
            {
                if ((scheme == "http://" && hostname.Substring(index + 1) == "80") ||
                    (scheme == "https://" && hostname.Substring(index + 1) == "443"))
                {
                    hostname = hostname.Substring(0, index);
                }
            }
            sb.Append(AuthHeaderBuilder.UrlEncode(hostname));

            string parameters = "";
            // The path is encoded on its own. The text after the first '?' is kept raw in
            // parameters for the pair parsing below.
            if (url.Length > 0)
            {
                index = url.IndexOf('?');
                if (index < 0)
                    sb.Append(AuthHeaderBuilder.UrlEncode(url));
                else {
                    sb.Append(AuthHeaderBuilder.UrlEncode(url.Substring(0, index)));
                    parameters = url.Substring(index + 1);
                }
            }

            sb.Append('&');


            // Add the normalized parameter string.
            // Parse the parameter string...
            ObjectList list = new ObjectList();

            for (int i = 0; i < paramList.GetCount(); i++)
            {
                OAuthParameter parameter = (OAuthParameter)paramList.GetItem(i);

                // Only encodable parameters other than realm join the base string, with name and
                // value both percent-encoded. oauth_signature is not yet in the list when
                // BuildOAuth1Header calls this.
                if (parameter.ShouldEncode() && parameter.GetName() != "realm") {
                    list.Add(AuthHeaderBuilder.UrlEncode(parameter.GetName()) + "=" + AuthHeaderBuilder.UrlEncode(parameter.GetValue()));
                }
            }

            // settings.requestBody joins the query parameters only when settings.contentType, compared
            // case-insensitively, is "application/x-www-form-urlencoded".
            if (!(OAuthValidator.IsNullOrEmpty(settings.requestBody) || OAuthValidator.IsNullOrEmpty(settings.contentType)) && settings.contentType.ToLower() == "application/x-www-form-urlencoded") {
                // Body pairs are appended after the query pairs with '&'. Their position does not
                // matter because the list is sorted afterwards.
                if (parameters.Length > 0) {
                    parameters = parameters + "&";
                }
                parameters = parameters + settings.requestBody;
            }

            if (parameters.Length > 0) {
                ObjectList pairs = new ObjectList();
                AddSplitParameters(parameters, "&", pairs);

                ObjectList parts = new ObjectList();
                for (int i = 0; i < pairs.GetCount(); i++) {
                    parts.Clear();

                    AddSplitParameters((string)pairs.GetItem(i), "=", parts);

                    // Query and body pairs are added as they stand, without re-encoding. A pair
                    // with no '=' gets an empty value, so "y" becomes "y=".
                    if (parts.GetCount() < 1) {
                        continue;
                    }

                    list.Add((string)parts.GetItem(0) + "="
                             + ((parts.GetCount() < 2)
                             ? "" : (string)parts.GetItem(1)));
                }
            }

            // With no parameters, the base string ends at the second '&'. Otherwise the sorted
            // pairs are joined with '&' and the whole string is encoded again, so '=' becomes %3D
            // and '&' becomes %26.
            if (list.GetCount() > 0)
            {
                // Sort...
                StringBuilder sorted = new StringBuilder();
                SortList(list);

                // Gather sorted parameters...
                for (int i = 0; i < list.GetCount(); i++)
                {
                    // Each "+" becomes "%20", so a form-encoded space matches the encoder's output
                    // for a space.
                    sorted.Append(OAuthValidator.ReplaceText((string)list.GetItem(i), "+", "%20"));
                    if (i != list.GetCount() - 1) {
                        sorted.Append('&');
                    }
                }

                // Add them to the string builder.
                sb.Append(AuthHeaderBuilder.UrlEncode(sorted.ToString()));
            }
 

            return sb.ToString();
        }


        /**
         * Generates the oauth signature and returns the auth header.
         *
         * @param method				Request method.
         * @param url					Request url.
         * @param type					Authentication type (header/get/post)
         * @return						Auth header string.
         */
        private string BuildOAuth1Header(string method, string url, int type)
        {
            // The oauth_ parameters go in before the base string is built, so they are part of
            // what is signed. Because AddParameter keeps the first value, a second call on the
            // same instance reuses the earlier timestamp and nonce.
            this.AddParameter("oauth_token", settings.token);
            this.AddParameter("oauth_version", this.GetVersion());
            this.AddParameter("oauth_signature_method", this.GetSignatureMethodName());
            this.AddParameter("oauth_consumer_key", this.GetConsumerKey());
            this.AddParameter("oauth_timestamp", this.GetTimestamp().ToString());
            this.AddParameter("oauth_nonce", OAuthValidator.NewNonce());
            
            // Swapping '+' for '%2B' makes a plus in the token secret come out of the decode as a
            // plus. The decoded value is then encoded again.
            string encodedSecret = OAuthValidator.UrlEncode(OAuthValidator.UrlDecode(this.GetTokenSecret().Replace("+", "%2B")), true);

            // PLAINTEXT sends consumerSecret&encodedSecret unhashed, so "cs" and "ts" give
            // "cs&ts". The consumer secret is not encoded here.
            if (settings.signatureMethod == 2) {
                this.AddParameter("oauth_signature", (GetConsumerSecret() + "&" + encodedSecret));
            }
            else
            {
                byte[] bytes = OAuthValidator.GetUtf8Bytes(this.NormalizeParameters(method, url));

                if (settings.signatureMethod == 0)
                {
                    // The HMAC key is consumerSecret&encodedSecret; with no token secret it is
                    // just "cs&". Any failure while hashing is reported as unavailable
                    // cryptography.
                    byte[] array = OAuthValidator.GetUtf8Bytes(GetConsumerSecret() + "&" + encodedSecret);
                    try
                    {
                        this.AddParameter("oauth_signature", OAuthValidator.ToBase64(HmacCalculator.ComputeHmac(HashAlgorithm.Create("SHA1"), HmacCalculator.NormalizeKey(HashAlgorithm.Create("SHA1"), array), bytes)));
                    }
                    catch (Exception)
                    {
                        throw OAuthMessages.CreateException("OAuthException", "Cryptographic packages not available, unable to compute HMAC.", new object[0]);
                    }
                }
                else if (settings.signatureMethod == 1)
                {
                    // When no key bytes were supplied, a ConfigSession is given the base string,
                    // nonce, verifier value, key password and key path ("*" when empty). It is
                    // committed and its key bytes are stored. Supplied bytes are used unchanged.
                    if (this.GetKeyBytes() == null)
                    {
                        ConfigSession session = new ConfigSession();
                        session.SetKeyValue(this.GetSignatureBase(method, url));
                        session.SetMode(0);
                        session.Reset();
                        session.SetKeyName(this.GetNonce());
                        session.SetKeyFormat(this.GetTokenVerifierValue());
                        session.SetPassword(this.GetKeyPassword());
                        session.SetKeyPath(OAuthValidator.DefaultIfEmpty(this.GetKeyPath(), "*"));
                        session.Commit();
                        this.SetKeyBytes(session.GetKeyBytes());
                    }
                    try
                    {
                        // The key bytes, Base64-encoded, become oauth_signature.
                        this.AddParameter("oauth_signature", OAuthValidator.ToBase64(this.GetKeyBytes()));
                    }
                    catch (Exception) {
                        throw OAuthMessages.CreateException("OAuthException", "Unable to set the oauth signature.", new object[0]);
                    }
                }
            }


            StringBuilder sb = new StringBuilder();
            string assignment = "=\"";
            string separator = "\",";

            // Type 0 gives a header of the form OAuth name="value",... and type 1 gives a query
            // string of the form name=value&.... Any other type keeps the quoted form without the
            // "OAuth " prefix.
            if (type == 0) {
                sb.Append("OAuth ");
            }
            else if (type == 1) {
                assignment = "=";
                separator = "&";
            }

            for (int i = 0; i < paramList.GetCount(); i++)
            {
                OAuthParameter parameter = (OAuthParameter)paramList.GetItem(i);

                // Values are percent-encoded, but names are written as stored.
                if (parameter.ShouldEncode()) {
                    sb.Append(parameter.GetName());
                    sb.Append(assignment);
                    sb.Append(AuthHeaderBuilder.UrlEncode(parameter.GetValue()));
                    sb.Append(separator);
                }
            }

			// Drops the trailing separator character: the last '&' in query form, or the ',' after
			// the final closing quote in header form.
			string header = sb.ToString(0, (sb.Length - 1));
            return header;
        }
        

        /**
         * Gets the authorization header for signing requests to non-transported API calls.
         * 
         * @param method					The actual method we are using.
         * @param url						The url of the request.
         * @return
         */
        public string BuildAuthenticatedUrl(string method, string url)
		{
			StringBuilder sb = new StringBuilder();

			// In query form the URL comes first, joined with '?', or with '&' when it already has
			// a query.
			if (authType == 1 && !OAuthValidator.IsNullOrEmpty(url))
			{
				sb.Append(url);
				sb.Append((url.IndexOf('?') < 0? '?': '&'));
			}

            // Version 1 signs. Version 2 writes either access_token=<encoded token> or, in header
            // form, "Bearer <token>" with the token unencoded and the builder restarted.
            if (settings.version == 1)
            {
				sb.Append(BuildOAuth1Header(method, url, authType));
			} 
			else if (settings.version == 2)
			{
				if (authType == 1)
				{
					sb.Append("access_token=");
					sb.Append(AuthHeaderBuilder.UrlEncode(settings.token));
				} 
				else if (authType == 0)
				{
					if (settings.s == 0)
					{
						sb = new StringBuilder();
						sb.Append("Bearer ");
						sb.Append(settings.token);
					}
				}
			}

			return sb.ToString();
		}


        public void SetRequestBody(string value)
        {
            settings.requestBody = value;
        }


        public void SetContentType(string value)
        {
            settings.contentType = value;
        }


        /// <summary>
        /// The signer's settings record (DsaParametersKey.cs's nested KeyDetails, ported); y and t are the key
        /// path and password of an RSA-SHA1 key. The JSON and XML parsers of 017 it keeps for token replies.
        /// </summary>
        internal sealed class KeyDetails
        {
            internal string consumerKey;
            internal string callbackUrl;
            internal int signatureMethod;
            internal string token;
            internal string tokenSecret;
            /// <summary>
            /// Holds 1 for OAuth 1.0 and 2 otherwise, as set by SetVersion. BuildAuthenticatedUrl
            /// writes nothing for any other value.
            /// </summary>
            internal int version;
            internal QuadeRix.JsonParser2 jsonParser;
            internal QuadeRix.SolviTiaion4 xmlParser;
            internal int s;
            internal string requestBody;
            /// <summary>
            /// When null, RSA-SHA1 signing gets key bytes from a ConfigSession and stores them
            /// here.
            /// </summary>
            internal byte[] keyBytes;
            internal string contentType;
            internal string y;
            internal string t;
            internal string authorizationCode;
        }

        /// <summary>
        /// Hashes the whole data array with the given algorithm. HmacCalculator sends its inner,
        /// outer and long-key hashes through here.
        /// </summary>
        internal static byte[] ComputeHashValue<THash>(THash algorithm, byte[] data, char marker1, char marker2) where THash : HashAlgorithm
        {
            return algorithm.ComputeHash(data);
        }
    }
}
