/*
 * Holds the state of one HTTP Digest authentication exchange and builds the Authorization header
 * value from it. ParseChallenge reads qop, algorithm, realm, nonce and opaque from a server
 * challenge and, when a qop is chosen, derives a client nonce. SetCredentials and SetRequest
 * supply the user, password, method, URI and body. BuildAuthorization then raises the nonce count
 * and calls ComputeResponse, which hashes those values into the response field. The realm, server
 * nonce, user, URI, body and nonce count live in the payload's Name, Value, Folder, PortId, Data
 * and Length fields, which the instance methods read and write directly.
 */
namespace QuadeRix
{
    internal sealed class DigestCredentials
    {
        private string qop, opaque, algorithm, clientNonce, password, method;

        private MelmeTro.PortOps.SetMessageHeader.HeaderPayload payload;

        /// <summary>
        /// Clears only what a challenge supplies, including the nonce count, and puts algorithm
        /// back to MD5. Credentials and request stay, so a new challenge can be parsed for the same
        /// user and request.
        /// </summary>
        public void Reset()
        {
            payload.Name = "";
            qop = "";
            payload.Value = "";
            opaque = "";
            algorithm = "MD5";
            clientNonce = "";
            payload.Length = 0;
        }

        public void ResetAll()
        {
            Reset();
            payload.Folder = "";
            password = "";
            payload.PortId = "";
            method = "";
            payload.Data = new byte[0];
        }

        public DigestCredentials()
        {
            payload = new MelmeTro.PortOps.SetMessageHeader.HeaderPayload();
            payload.Name = "";
            qop = "";
            payload.Value = "";
            opaque = "";
            algorithm = "";
            clientNonce = "";
            payload.Length = 0;
            payload.Folder = "";
            password = "";
            payload.PortId = "";
            method = "";
            payload.Data = new byte[0];
            // ResetAll overwrites the assignments above, so algorithm ends as "MD5" rather than
            // the empty string set earlier.
            ResetAll();
        }

        public void SetCredentials(string user, string secret)
        {
            payload.Folder = user;
            password = secret;
        }

        public void SetRequest(string requestMethod, string uri, byte[] body)
        {
            method = requestMethod;
            payload.PortId = uri;
            payload.Data = body;
            // After this call payload.Data is never null; ComputeResponse reads it in the auth-int
            // branch.
            if (payload.Data == null)
            {
                payload.Data = new byte[0];
            }
        }

        public void ParseChallenge(string challenge)
        {
            // Reset runs first so that values from an earlier challenge, and its nonce count, do
            // not carry into this one. A parameter missing from the header comes back as an empty
            // string.
            Reset();
            qop = GetParameter(challenge, "qop");
            algorithm = GetParameter(challenge, "algorithm");
            if (EncodeStream.GetStringLength<string>(algorithm, 292, 275) == 0)
            {
                algorithm = "MD5";
            }

            payload.Name = GetParameter(challenge, "realm");
            payload.Value = GetParameter(challenge, "nonce");
            opaque = GetParameter(challenge, "opaque");
            // From a comma-separated qop list, the first entry that Matches "auth" or "auth-int"
            // is kept. If none does, qop stays empty and the response is computed without nc,
            // cnonce and qop.
            if (EncodeStream.GetStringLength<string>(qop, 44, 27) > 0)
            {
                string[] options = EncodingHelper.SplitTextSimple(qop, ",", true);
                qop = "";
                foreach (string option in options)
                {
                    if (TextHelper2.Matches<string, string>(option, "auth", 546, 533)
                        || TextHelper2.Matches<string, string>(option, "auth-int", 821, 770))
                    {
                        qop = option;
                        break;
                    }
                }
            }

            if (EncodeStream.GetStringLength<string>(qop, 638, 585) > 0
                && !TextHelper2.Matches<string, string>(clientNonce, "*", 572, 516))
            {
                // The client nonce is the hash of the challenge values together with the current
                // Unix time in milliseconds, so repeated parses of the same challenge differ once
                // the clock has moved. The count restarts at 0 below.
                clientNonce = string.Concat(new object[] {
                    qop, algorithm, payload.Name, payload.Value, opaque, UtilityHelpers.CurrentUnixMillis() });
                clientNonce = Hash(6, clientNonce);
                payload.Length = 0;
            }
        }

        public string ComputeResponse()
        {
            // hashMode stays -1 unless algorithm Matches "MD5"; in that case secretPart also stays
            // empty.
            int hashMode = -1;
            string nonce = clientNonce;
            if (TextHelper2.Matches<string, string>(nonce, "*", 953, 897))
            {
                nonce = EncodingHelper.SubstringFrom(nonce, 1);
            }

            string secretPart = "";
            if (TextHelper2.Matches<string, string>(algorithm, "MD5", 56, 0))
            {
                hashMode = 6;
                secretPart = MelmeTro.ScpportOps.DownloadFile.JoinStrings(
                    new string[] { payload.Folder, ":", payload.Name, ":", password }, 637, 578);
                // For the session variant, the hashed user:realm:password is joined with the
                // server nonce and the client nonce, and that result becomes the secret that is
                // hashed at the end.
                if (TextHelper2.Matches<string, string>(algorithm, "MD5-sess", 463, 504))
                {
                    secretPart = MelmeTro.ScpportOps.DownloadFile.JoinStrings(
                        new string[] { Hash(hashMode, secretPart), ":", payload.Value, ":", nonce }, 13, 50);
                }
            }

            string requestPart = TransferPump.ReplaceText<string, string, string>(method, ":", payload.PortId, '͂', '͉');
            if (EncodingHelper.EqualsIgnoreCaseText(qop, "auth-int"))
            {
                requestPart = TransferPump.ReplaceText<string, string, string>(requestPart, ":",
                    Hash(hashMode, EncodingHelper.DecodeBytesToText(payload.Data)), '͌', '͇');
            }

            string data = PathAndCryptoSupport.JoinPaths<string, string>(payload.Value, ":", 886, 849);
            // With a qop, the data gains the nonce count, client nonce and qop before the hashed
            // request part is appended. Without one, it is only the server nonce and a colon
            // followed by that hash.
            if (EncodeStream.GetStringLength<string>(qop, 794, 813) > 0)
            {
                string nonceCount = EncodingHelper.DecodeBytesToText(
                    EncodingHelper.ProcessWithMode(8, EncodingHelper.EncodeIntBytes(payload.Length, 4)));
                data = string.Concat(new string[] { data, nonceCount, ":", nonce, ":", qop, ":" });
            }

            data = data + Hash(hashMode, requestPart);
            // The final value hashes the hashed secret, a colon and the data, in that order.
            return KeyedDigest(hashMode, Hash(hashMode, secretPart), data);
        }

        public string BuildAuthorization()
        {
            // No header is built without both a user name and a server nonce; the empty string
            // signals that there is nothing to send.
            if (EncodeStream.GetStringLength<string>(payload.Folder, 922, 941) == 0
                || EncodeStream.GetStringLength<string>(payload.Value, 273, 294) == 0)
            {
                return "";
            }

            TextBuffer3 builder = new TextBuffer3(TransferPump.ReplaceText<string, string, string>(
                "Digest username=\"", payload.Folder, "\"", 'ˁ', 'ˊ'));
            builder.AppendString(TransferPump.ReplaceText<string, string, string>(", realm=\"", payload.Name,
                "\"", 'Ǹ', 'ǳ'));
            if (EncodeStream.GetStringLength<string>(qop, 593, 614) > 0)
            {
                builder.AppendString(TransferPump.ReplaceText<string, string, string>(", qop=\"", qop,
                    "\"", '\u00AD', '¦'));
            }

            builder.AppendString(TransferPump.ReplaceText<string, string, string>(", algorithm=\"", algorithm,
                "\"", '˘', '˓'));
            builder.AppendString(TransferPump.ReplaceText<string, string, string>(", uri=\"", payload.PortId,
                "\"", 'Ɏ', 'Ʌ'));
            builder.AppendString(TransferPump.ReplaceText<string, string, string>(", nonce=\"", payload.Value,
                "\"", 'ǌ', 'Ǉ'));
            // The count is raised before ComputeResponse runs, so the nc written here and the one
            // hashed into the response are the same. The first header after a challenge therefore
            // carries 1.
            int nonceCount = payload.Length + 1;
            payload.Length = nonceCount;
            byte[] countBytes = EncodingHelper.ProcessWithMode(8, EncodingHelper.EncodeIntBytes(nonceCount, 4));
            builder.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(", nc=",
                EncodingHelper.DecodeBytesToText(countBytes), 349, 378));
            string nonce = clientNonce;
            if (TextHelper2.Matches<string, string>(nonce, "*", 128, 184))
            {
                nonce = EncodingHelper.SubstringFrom(nonce, 1);
            }

            builder.AppendString(TransferPump.ReplaceText<string, string, string>(", cnonce=\"", nonce,
                "\"", 'č', 'Ć'));
            builder.AppendString(", response=\"" + ComputeResponse() + "\"");
            if (opaque.Length > 0)
            {
                builder.AppendString(", opaque=\"" + opaque + "\"");
            }

            return builder.ToText();
        }

        /// <summary>
        /// Finds the first "name=" in the header and returns its value without surrounding quotes;
        /// a comma inside quotes does not end the value. Example: for realm="a,b", nonce=x the scan
        /// starts at a with one open quote and skips the quoted comma. The closing quote drops the
        /// count to 0, and the next comma ends the value, which is stepped back over the quote to
        /// give a,b. A value with no following comma runs to the end of the header.
        /// </summary>
        private static string GetParameter(string header, string name)
        {
            int end = -1;
            int quotes = 0;
            int start = ConnectionHandlerBase2.FindTextIndex<string, string>(header,
                PathAndCryptoSupport.JoinPaths<string, string>(name, "=", 807, 768), 130, 234);
            if (start == -1)
            {
                return "";
            }

            start += EncodeStream.GetStringLength<string>(name, 396, 443) + 1;
            if (DotStuffedReader.CharAt<string>(header, start, 'Ū', 378) == '"')
            {
                quotes++;
                start++;
            }

            for (int index = start; end == -1 && index < EncodeStream.GetStringLength<string>(header, 315, 268); index++)
            {
                switch (DotStuffedReader.CharAt<string>(header, index, 'ý', 237))
                {
                    case ',':
                        if (quotes == 0)
                        {
                            end = index;
                        }

                        if (end > 0 && DotStuffedReader.CharAt<string>(header, end - 1, 'Ƽ', 428) == '"')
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
                end = header.Length;
                if (end > start && DotStuffedReader.CharAt<string>(header, end - 1, 'Ƽ', 428) == '"')
                {
                    end--;
                }
            }

            return EncodingHelper.Substring(header, start, end);
        }

        /// <summary>
        /// The text is encoded, processed with the given mode, processed again with mode 8, and
        /// decoded back to text. The nonce count gets the same mode 8 step elsewhere in this class.
        /// </summary>
        private static string Hash(int mode, string text)
        {
            byte[] bytes = EncodingHelper.EncodeDefault(text);
            bytes = EncodingHelper.ProcessWithMode(mode, bytes);
            bytes = EncodingHelper.ProcessWithMode(8, bytes);
            return EncodingHelper.DecodeBytesToText(bytes);
        }

        private static string KeyedDigest(int mode, string secret, string data)
        {
            return Hash(mode, TransferPump.ReplaceText<string, string, string>(secret, ":", data, '$', '/'));
        }
    }
}
