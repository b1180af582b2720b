using System;
using MelmeTro;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    /// <summary>
    /// Abstract Class ByteTransform.
    /// </summary>
    internal abstract class ByteTransform
    {
        /// <summary>
        /// String
        /// </summary>
        internal string Tag;

        public abstract byte[] Transform(byte[] data, int value);

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteTransform"/> class.
        /// </summary>
        protected ByteTransform()
        {
        }

        /// <summary>
        /// Evaluates trust for the given certificate chain.
        /// </summary>
        /// <param name="chain">Chain</param>
        internal static int Evaluate(byte[][] chain, int code, int mask)
        {
            // The trust check runs as a state loop; state 0 returns result.
            int result = 0;
            int attempts = 0;
            int state = 1;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        return result;
                    // State 1 resets the attempt counter and moves to the choice state.
                    case 1:
                        attempts = 0;
                        state = 11;
                        break;
                    case 2:
                        result = code;
                        state = WordKeyTransform.SharedWords[77] - 26654;
                        break;
                    case 3:
                        state = XteaDecryptor2.Base64Chars[192] - 21561;
                        break;
                    case 4:
                    case 10:
                        // The chain is handed to the platform trust check, and its answer becomes
                        // the result.
                        result = CFLib.ClientTrustEvaluate(chain);
                        state = 6;
                        break;
                    case 6:
                        // A shared table entry is updated on every pass through here, and the
                        // counter goes up before returning.
                        SmtpSessionBase.LookupChars[134] = (char)(SmtpSessionBase.LookupChars[134] * RsaKeyFactory.lookupTable[37] & 200);
                        attempts++;
                        state = 0;
                        break;
                    case 8:
                    case 11:
                        // The next state depends on code, mask and the attempt count; a zero
                        // outcome leads to the trust check.
                        state = ((code ^ mask) - 120 ^ attempts) == 0 ? 10 : RsaKeyFactory.lookupTable[120] - 42775;
                        break;
                    case 5:
                    case 7:
                        state = 11;
                        break;
                    default:
                        // Any unknown state starts over from the reset.
                        state = 1;
                        break;
                }
            }
        }
    }
}
