/*
 * Decodes an EC public key in SubjectPublicKeyInfo form. It reads an algorithm sequence whose OID
 * must be id-ecPublicKey, then curve parameters given explicitly or as an OID, then the point as a
 * bit string.
 */
using System;

namespace SmtpOpsu
{
    internal sealed class EcPublicKey : EcKeyBase
    {
        public EcPublicKey(byte[] privateKeyData, string passPhrase)
        {
            var pubkeySeq = new Asn1Codec(privateKeyData);
            try
            {
                pubkeySeq.TrimToElement();
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            var seq = pubkeySeq.ReadNested();
            // Any other algorithm OID is rejected with SmtpException 280.
            if (!NodeLocation.MatchesText<string, string>("1.2.840.10045.2.1", seq.ReadOidText(), 257, '\u013E'))
            {
                throw new SmtpException(280, "Unknown EC public key format.");
            }
            string curveEncode1 = null;
            if ((seq.PeekByte() & 0x10) == 0x10)
            {
                CurveParams = EcPrivateKey.ParseEcPrivateKey(seq.ReadBytes()); 
                curveEncode1 = EcCurveTable.GetOid(GetCurveId(CurveParams));
            }
            else
            {
                curveEncode1 = seq.ReadOidText();
                CurveParams = LookupCurve(curveEncode1);
            }
            // The bit string is read from the outer sequence after the algorithm sequence; no
            // private value is set, so only the public key is built.
            PublicPoint = DecodePublicPoint(pubkeySeq.ReadBitString(), curveEncode1);
            ValidateKey(passPhrase);
        }

        internal static bool IsEmptyOrRooted<T0>(T0 logArgument, short logCode, int lengthSize) where T0 : class
        {
            // A result of 0 tests for a rooted path, 1 tests for null or empty text, and any other
            // value returns false.
            var key = (lengthSize ^ logCode) - 61;
            if (key == 0)
            {
                return System.IO.Path.IsPathRooted(logArgument as string);
            }
            if (key == 1)
            {
                return string.IsNullOrEmpty(logArgument as string);
            }
            return false;
        }
        internal sealed class KeyFields
        {
            internal ExtendedArrayList Algorithm;
            internal bool IsCompressed;
            internal string CurveName;
            internal string EncodedPoint;
        }
    }
}
