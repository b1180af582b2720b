/*
 * Builds a time-based token for a connection, adds an address's domain to a bare user name, and
 * creates a GUID only when a key pair matches. Also holds a plain field container for cipher
 * state.
 */
using System;

namespace SFTPConnector10U
{
    internal sealed class TextHelpers
    {
        /// <summary>
        /// Builds a token from the current time and the given connection.
        /// </summary>
        public static string GenerateToken(SftpConnectionBase connection, int kind)
        {
            // The Unix time in milliseconds is added to values derived from the connection and
            // from a fresh object, so the token depends on the current time.
            long ticks = NetworkHelpers.GetUnixTimeMilliseconds() + SftpException2.j<object>(connection, 436, 'ǋ') + SftpException2.j<object>(new object(), 475, 'Ƥ');
            return PemCodec.IntToText(8, PemCodec.IntToText(kind, "" + SftpException2.j<object>(connection, 482, 'Ɲ') + ticks));
        }

        /// <summary>
        /// Appends the domain of the given address to a user name that has none.
        /// </summary>
        public static string NormalizeAddress(string user, string address)
        {
            // Take the part between < and >.
            if (TextSearchHelper.FindTextIndex<string, string>(address, "<", 841, 803) >= 0)
            {
                // The +1 skips the '<' itself, so start is above zero only when '<' was found.
                int start = TextSearchHelper.FindTextIndex<string, string>(address, "<", 402, 504) + 1;

                if (start > 0)
                {
                    int end = ProtocolConfig.IndexOf2<string, string>(address, ">", start, 789, 870);

                    // If no '>' follows the start, everything from the start to the end of the
                    // string is kept.
                    if (end > start)
                    {
                        address = PemCodec.Substring(address, start, end);
                    }
                    else
                    {
                        address = PemCodec.SubstringFrom(address, start);
                    }
                }
            }

            // If the user name has no domain, append the one of the address.
            if (TextSearchHelper.FindTextIndex<string, string>(user, "@", 859, 817) < 0)
            {
                var start = TextSearchHelper.FindTextIndex<string, string>(address, "@", 745, 643);
                // An '@' at index zero falls to the else branch, the same as no '@' at all, and
                // that branch joins an '@' with the address text.
                if (start > 0)
                {
                    address = PemCodec.SubstringFrom(address, start);
                }
                else
                {
                    address = StringJoiner.JoinStrings<string, string>("@", address, 917, 'ϧ');
                }

                // Appends the derived text only when the user name does not already contain it.
                if (TextSearchHelper.FindTextIndex<string, string>(user, address, 643, 745) < 0)
                {
                    user += address;
                }
            }

            return user;
        }

        internal static Guid CreateGuid(short key, char check)
        {
            Guid g = new Guid();

            // Unless the XOR of check and key equals 126, the default Guid created above is
            // returned instead of a new one.
            if (((check ^ key) - 126) == 0)
            {
                g = System.Guid.NewGuid();
            }

            return g;
        }

        /// <summary>
        /// A mutable container that groups a crypto transform with buffers, a position, a count and
        /// a final flag. It has no logic, so callers set and read every field directly.
        /// </summary>
        internal sealed class CipherContext
        {
            internal ObjectList Keys;
            internal ContentTypeSelector Parameters;
            internal System.Security.Cryptography.ICryptoTransform Transform;
            internal int Position;
            internal byte[] Buffer;
            internal int Count;
            internal bool IsFinal;
            internal ByteBuffer Source;
            internal Base64Decoder Mode;
            internal string Label;
            internal ByteBuffer Target;
            internal IReporter Options;

            internal CipherContext()
            {
            }
        }
    }
}
