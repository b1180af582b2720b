/*
 * Encodes a SET (tag 49) of ExtendedCertificateOrCertificate elements held in Frames, and creates
 * that type for new frames. It also carries static pass-through helpers for certificate chain
 * policy checks, regex match lookup and number parsing.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    internal sealed class ExtendedCertificatesAndCertificates : FrameStream
    {
        public ExtendedCertificatesAndCertificates()
        {
            ExpectedTag = 49;
        }

        public override void Encode(Asn1Codec output)
        {
            object set = new Asn1Codec();
            int index = 0;
            while (index < Frames.GetSize())
            {
                // Elements are written in list order into a local codec. A frame that is not an
                // AsnElement throws error 222 before anything reaches the output.
                bool valid = Frames.ItemAt(index) is AsnElement;
                if (!valid)
                {
                    throw new SmtpException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
                }

                ((ExtendedCertificateOrCertificate)Frames.ItemAt(index)).Encode(set as Asn1Codec);
                index = index + 1;
            }
            (set as Asn1Codec).SetIdentifier(ExpectedTag);
            output.WriteEncoded((set as Asn1Codec).BuildEncoding());
        }

        protected internal override AsnElement CreateFrame()
        {
            object frame = new ExtendedCertificateOrCertificate();
            return frame as AsnElement;
        }

        internal static bool VerifyCertificateChain<T0>(T0 policy, nint chain, uint flags, int options, ref CERT_CHAIN_POLICY_STATUS status, short keyA, int keyB) where T0 : class
        {
            return SSLSockFilter.VerifyCertificateChainPolicy((string)(object)policy, chain, flags, options, ref status);
        }

        internal static Match GetMatchAt<T0>(T0 matches, int index, char keyA, short keyB) where T0 : MatchCollection
        {
            return matches[index];
        }

        internal static long ParseLong<T0>(T0 text, NumberStyles styles, short keyA, int keyB) where T0 : class
        {
            // long.Parse throws FormatException for text that does not fit the given styles, and
            // OverflowException for values beyond the long range.
            return long.Parse((string)(object)text, styles);
        }
    }
}
