/*
 * Builds HTTP Digest Authorization header values as laid out in RFC 2617. Callers set credentials
 * with SetCredentials and the method, URI and body with SetRequest. They then feed the server
 * challenge to ParseChallenge and call BuildHeader, which raises the nonce count and calls
 * ComputeResponse for the response hash. Reset clears the values taken from a challenge, while
 * ResetAll also clears user, password, URI, method and body.
 */
namespace HttpOpsl
{
    internal sealed class DigestAuthenticator
    {
        internal sealed class Token
        {
            internal bool Enabled;
            internal string Text;
            internal Token()
            {
            }
        }
        internal sealed class ParameterSet
        {
            internal OperationHandler Primary;
            internal OperationHandler Secondary;
            internal OperationHandler Tertiary;
            internal OperationHandler Quaternary;
            internal OperationHandler Quinary;
            internal OperationHandler Senary;
            internal OperationHandler Septenary;
            internal int Count;
            internal ParameterSet()
            {
            }
        }
        private string qop;
        private string nonce;
        private string clientNonce;
        private int nonceCount;
        private string password;
        private string requestMethod;
        private byte[] body;
        /// <summary>
        /// Host holds the realm, Path the opaque value, Query the algorithm, Scheme the username
        /// and Fragment the request URI.
        /// </summary>
        private BlowfishTransform.ServerInfo fields;
        /// <summary>
        /// Clears only values that come from a challenge; the algorithm falls back to MD5 and the
        /// nonce count restarts at zero.
        /// </summary>
        public void Reset()
        {
            fields.Host = "";
            qop = "";
            nonce = "";
            fields.Path = "";
            fields.Query = "MD5";
            clientNonce = "";
            nonceCount = 0;
        }
        /// <summary>
        /// Also drops credentials, method, URI and body, leaving body an empty array rather than
        /// null.
        /// </summary>
        public void ResetAll()
        {
            Reset();
            fields.Scheme = "";
            password = "";
            fields.Fragment = "";
            this.requestMethod = "";
            body = new byte[0];
        }
        public DigestAuthenticator()
        {
            fields = new BlowfishTransform.ServerInfo();
            fields.Host = "";
            qop = "";
            nonce = "";
            fields.Path = "";
            fields.Query = "";
            clientNonce = "";
            nonceCount = 0;
            fields.Scheme = "";
            password = "";
            fields.Fragment = "";
            this.requestMethod = "";
            body = new byte[0];
            // This last ResetAll leaves the algorithm as MD5, replacing the empty value set just
            // above.
            this.ResetAll();
        }
        public void SetCredentials(string user, string password)
        {
            fields.Scheme = user;
            this.password = password;
        }
        public void SetRequest(string method, string uri, byte[] content)
        {
            this.requestMethod = method;
            fields.Fragment = uri;
            body = content;
            // A null body becomes an empty array so that auth-int hashing has something to decode.
            if (!(body != null))
            {
                body = new byte[0];
            }
        }
        public void ParseChallenge(string challenge)
        {
            this.Reset();
            qop = GetParameter(challenge, "qop");
            fields.Query = GetParameter(challenge, "algorithm");
            if (fields.Query.Length == 0)
            {
                fields.Query = "MD5";
            }
            fields.Host = GetParameter(challenge, "realm");
            nonce = GetParameter(challenge, "nonce");
            fields.Path = GetParameter(challenge, "opaque");
            if (qop.Length > 0)
            {
                // Keeps the first offered option that is auth or auth-int. If neither is offered,
                // qop ends empty and ComputeResponse uses the form without nc, cnonce and qop.
                string[] options = CertificateCodec.SplitStringTrimmed(qop, ",", true) as string[];
                qop = "";
                for (int i = 0; i < options.Length; ++i)
                {
                    if (options[i] == "auth" || options[i] == "auth-int")
                    {
                        qop = options[i];
                        break;
                    }
                }
            }
            if (qop.Length > 0 && !clientNonce.StartsWith("*"))
            {
                // The client nonce hashes the challenge values together with the current Unix time
                // in milliseconds, so each challenge gets a fresh one.
                this.clientNonce = string.Concat(new object[] { qop, fields.Query, fields.Host, nonce, fields.Path, DateTimeUtility.GetUnixTimeMilliseconds() });
                clientNonce = Hash(6, clientNonce);
                nonceCount = 0;
            }
        }
        public string ComputeResponse()
        {
            // Stays -1 when the algorithm does not start with MD5, and HA1 then stays empty.
            int hashAlgorithm = -1;
            string cnonce = clientNonce;
            if (cnonce.StartsWith("*"))
            {
                cnonce = CertificateCodec.SubstringFrom(cnonce, 1);
            }
            string ha1 = "";
            if (fields.Query.StartsWith("MD5"))
            {
                hashAlgorithm = 6;
                ha1 = fields.Scheme + ":" + fields.Host + ":" + password;
                if (fields.Query == "MD5-sess")
                {
                    // For MD5-sess, HA1 becomes H(user:realm:password):nonce:cnonce; HashPair
                    // below hashes it once more.
                    ha1 = Hash(hashAlgorithm, ha1) + ":" + nonce + ":" + cnonce;
                }
            }
            string ha2 = this.requestMethod + ":" + fields.Fragment;
            if (CertificateCodec.EqualsIgnoreCase(qop, "auth-int"))
            {
                // auth-int appends the hash of the body, decoded as UTF-8, to method:uri.
                ha2 = ha2 + ":" + Hash(hashAlgorithm, CertificateCodec.DecodeUtf8(body));
            }
            string response = nonce + ":";
            if (qop.Length > 0)
            {
                // nc is the nonce count as a fixed four-byte integer passed through
                // TransformBytes(8). Because BuildHeader increments the count before calling here,
                // the header and the response carry the same value.
                string count = CertificateCodec.DecodeUtf8(CertificateCodec.TransformBytes(8, CertificateCodec.EncodeIntFixed(nonceCount, 4)));
                response = response + count + ":" + cnonce + ":" + qop + ":";
            }
            response = response + Hash(hashAlgorithm, ha2);
            // The result is H(H(HA1):nonce[:nc:cnonce:qop]:H(HA2)). For qop auth and a GET of /a
            // this is H(H(user:realm:pw):nonce:nc:cnonce:auth:H(GET:/a)).
            response = HashPair(hashAlgorithm, Hash(hashAlgorithm, ha1), response);
            return response;
        }
        public string BuildHeader()
        {
            string header;
            // Without a username or a parsed nonce no header can be formed, so an empty string is
            // returned.
            if (fields.Scheme.Length == 0 || nonce.Length == 0)
            {
                header = "";
            }
            else
            {
                TextBuilder2 builder = new TextBuilder2("Digest username=\"" + fields.Scheme + "\"");
                builder.Append(", realm=\"" + fields.Host + "\"");
                if (qop.Length > 0)
                {
                    builder.Append(", qop=\"" + qop + "\"");
                }
                builder.Append(", algorithm=\"" + fields.Query + "\"");
                builder.Append(", uri=\"" + fields.Fragment + "\"");
                builder.Append(", nonce=\"" + nonce + "\"");
                // The first header after a challenge sends count 1. ComputeResponse further down
                // must run after this increment to use the same count.
                byte[] count = CertificateCodec.TransformBytes(8, CertificateCodec.EncodeIntFixed(nonceCount = nonceCount + 1, 4));
                builder.Append(", nc=" + CertificateCodec.DecodeUtf8(count));
                string cnonce = clientNonce;
                if (cnonce.StartsWith("*"))
                {
                    cnonce = CertificateCodec.SubstringFrom(cnonce, 1);
                }
                builder.Append(", cnonce=\"" + cnonce + "\"");
                builder.Append(", response=\"" + this.ComputeResponse() + "\"");
                if (fields.Path.Length > 0)
                {
                    builder.Append(", opaque=\"" + fields.Path + "\"");
                }
                header = builder.ToText();
            }
            return header;
        }
        /// <summary>
        /// Finds the first name= in the challenge, skips an opening quote, scans to the first comma
        /// outside quotes and trims a closing quote. For realm="a,b", nonce="x", start lands on a.
        /// The inner comma is skipped because quotes is 1, the closing quote drops quotes to 0, and
        /// the next comma sets end, which moves back past the quote to give a,b. A missing
        /// parameter yields an empty string.
        /// </summary>
        private static string GetParameter(string challenge, string name)
        {
            int start = 0, end = -1, quotes = 0;
            start = challenge.IndexOf(name + "=");
            if (start == -1)
            {
                return "";
            }
            start += name.Length + 1;
            if (challenge[start] == '"')
            {
                start += quotes = quotes + 1;
            }
            for (int position = start; end == -1 && position < challenge.Length; ++position)
            {
                switch (challenge[position])
                {
                    case ',':
                        if (quotes == 0)
                        {
                            end = position;
                        }
                        if (end > 0 && challenge[end - 1] == '"')
                        {
                            end--;
                        }
                        break;
                    case '"':
                        quotes--;
                        break;
                }
            }
            if (end == -1)
            {
                // With no comma the value runs to the end, less a trailing closing quote.
                end = challenge.Length;
                if (end > start && challenge[end - 1] == '"')
                {
                    end--;
                }
            }
            return CertificateCodec.Substring(challenge, start, end);
        }
        /// <summary>
        /// UTF-8 encodes the text, applies the chosen transform and then transform 8, and decodes
        /// the bytes back to a string.
        /// </summary>
        private static string Hash(int hashAlgorithm, string text)
        {
            byte[] data = CertificateCodec.EncodeUtf8(text);
            data = CertificateCodec.TransformBytes(hashAlgorithm, data);
            data = CertificateCodec.TransformBytes(8, data);
            return CertificateCodec.DecodeUtf8(data);
        }
        private static string HashPair(int hashAlgorithm, string first, string second)
        {
            return Hash(hashAlgorithm, first + ":" + second);
        }
        /// <summary>
        /// Writes the buffer to the stream; the last two parameters are ignored.
        /// </summary>
        static internal void WriteBlock<T0>(T0 stream, byte[] buffer, int offset, int count, short unused1, char unused2) where T0 : System.IO.Stream
        {
            stream.Write(buffer, offset, count);
        }
        /// <summary>
        /// text must be a string at runtime, since the cast throws InvalidCastException for any
        /// other class; the last two parameters are ignored.
        /// </summary>
        static internal bool TryParseAddress<T0>(T0 text, ref System.Net.IPAddress address, int unused1, short unused2) where T0 : class
        {
            return System.Net.IPAddress.TryParse((string)(object)text, out address);
        }
    }
}
