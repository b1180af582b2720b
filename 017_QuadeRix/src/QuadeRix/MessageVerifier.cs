using System;
using System.Runtime.InteropServices;

namespace QuadeRix {
    internal sealed class MessageVerifier : XmppClient {
        public MessageVerifier(object first, object second) : base(first, second) {
        }

        /// <summary>
        /// A key mismatch (key XOR salt other than 28) returns false, the same result as a failed
        /// verification.
        /// </summary>
        internal static bool VerifyMessageSignature(ref nsoftware.Sys.Internal.Public.CRYPT_VERIFY_MESSAGE_PARA parameters, uint signerIndex, byte[] signedBlob, ref int decodedLength, nint signerCertificate, char key, short salt) {
            if ((key ^ salt) - 28 != 0) {
                return false;
            }
            return nsoftware.Sys.Internal.Public.SystemCrypto.CryptVerifyMessageSignature(ref parameters, signerIndex, signedBlob, ref decodedLength, signerCertificate);
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields, so this struct must not be passed to
        /// native code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct MatchInfo {
            internal CriteriaOperator Context;
            internal System.Text.RegularExpressions.Regex Pattern;
            internal bool IsMatch;
            internal bool IsFlagged;
        }

        /// <summary>Cancels a subscription of the contact (DeclineSubscription).</summary>
        public void ha(string jid) { DeclineSubscription(jid); }
    }
}
