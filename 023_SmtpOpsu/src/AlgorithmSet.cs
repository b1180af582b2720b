/*
 * Models a SEQUENCE (tag 48) of four optional, context-tagged fields: a digest identifier in [0]
 * (byte 160), a SignerInfo in [1] (161), and two integers in [2] and [3] (162, 163). The
 * constructor fills in the defaults: SHA-1 for the digest, and 20 and 1 for the integers. Any
 * field absent from decoded input keeps its default. Decode checks the tags in ascending order,
 * unwraps each field that is present and hands its content to that field's DecodeExact. Encode
 * collects the fields in a separate codec and then writes the finished sequence to the output in
 * one call.
 */
using System.Collections;
using System.Globalization;

namespace SmtpOpsu
{
    internal sealed class AlgorithmSet : AsnElement
    {
        internal DigestAlgorithmIdentifier2 DigestAlgorithm = new DigestAlgorithmIdentifier2();
        internal SignerInfo SignerInfo = new SignerInfo();
        internal IntegerField CertificateDigest = new IntegerField();
        internal IntegerField SignatureDigest = new IntegerField();
        public AlgorithmSet()
        {
            DigestAlgorithm.Identifier.Oid = "1.3.14.3.2.26"; // SHA-1.
            DigestAlgorithm.Parameters.SetAllowEmpty(false);
            CertificateDigest.Value = 20;
            SignatureDigest.Value = 1;
            ExpectedTag = 48;
        }
        protected internal override int Decode(byte[] data, int offset)
        {
            object element;
            int result;
            // A field is read only if the next byte is its tag. Fields must arrive in the order
            // [0] to [3], because a lower tag that appears after a higher one is never checked for
            // again.
            bool skip = !(ReadByte(data, offset) == 160);
            if (!skip)
            {
                element = new AsnElement();
                ((AsnElement)element).SetTag(160);
                // ReadFrom consumes the wrapper's tag, length and content and returns the offset
                // just past it. The unwrapped Content must then decode as exactly one digest
                // identifier.
                offset = ((AsnElement)element).ReadFrom(data, offset);
                DigestAlgorithm.DecodeExact(((AsnElement)element).Content);
            }

            skip = !(ReadByte(data, offset) == 161);
            if (!skip)
            {
                element = new AsnElement();
                ((AsnElement)element).SetTag(161);
                offset = ((AsnElement)element).ReadFrom(data, offset);
                SignerInfo.DecodeExact((element as AsnElement).Content);
            }

            skip = !(ReadByte(data, offset) == 162);
            if (!skip)
            {
                element = new AsnElement();
                (element as AsnElement).SetTag(162);
                offset = (element as AsnElement).ReadFrom(data, offset);
                CertificateDigest.DecodeExact((element as AsnElement).Content);
            }

            skip = !(ReadByte(data, offset) == 163);
            if (!skip)
            {
                element = new AsnElement();
                (element as AsnElement).SetTag(163);
                offset = (element as AsnElement).ReadFrom(data, offset);
                SignatureDigest.DecodeExact((element as AsnElement).Content);
            }

            // IsComplete is set even when none of the four tags matched, and in that case the
            // offset comes back unchanged.
            IsComplete = true;
            result = offset;
            return result;
        }
        public override void Encode(Asn1Codec output)
        {
            object sequence = new Asn1Codec();
            object part;
            // The [0] field is left out when the digest is null or when NodeLocation.MatchesText
            // reports that its OID matches the SHA-1 default, so the default is not written.
            bool skip = DigestAlgorithm == null || NodeLocation.MatchesText<string, string>(DigestAlgorithm.Identifier.Oid, "1.3.14.3.2.26", 926, 'Ρ');
            if (!skip)
            {
                part = new Asn1Codec();
                DigestAlgorithm.Encode((Asn1Codec)part);
                (part as Asn1Codec).SetIdentifier(160);
                ((Asn1Codec)sequence).WriteEncoded((part as Asn1Codec).BuildEncoding());
            }

            // The same omission rule applies to [1], but it is judged by the digest nested inside
            // SignerInfo, not by SignerInfo's own identifier.
            skip = SignerInfo == null || SignerInfo.DigestAlgorithm == null || NodeLocation.MatchesText<string, string>(SignerInfo.DigestAlgorithm.Identifier.Oid, "1.3.14.3.2.26", 458, 'ǵ');
            if (!skip)
            {
                part = new Asn1Codec();
                SignerInfo.Encode(part as Asn1Codec);
                (part as Asn1Codec).SetIdentifier(161);
                (sequence as Asn1Codec).WriteEncoded(((Asn1Codec)part).BuildEncoding());
            }

            // Unlike [0] and [1], both integer fields are always written, even when they still
            // hold 20 and 1.
            part = new Asn1Codec();
            CertificateDigest.Encode((Asn1Codec)part);
            ((Asn1Codec)part).SetIdentifier(162);
            (sequence as Asn1Codec).WriteEncoded((part as Asn1Codec).BuildEncoding());
            part = new Asn1Codec();
            SignatureDigest.Encode(part as Asn1Codec);
            ((Asn1Codec)part).SetIdentifier(163);
            ((Asn1Codec)sequence).WriteEncoded((part as Asn1Codec).BuildEncoding());
            ((Asn1Codec)sequence).SetIdentifier(ExpectedTag);
            output.WriteEncoded((sequence as Asn1Codec).BuildEncoding());
        }

        internal static IDictionaryEnumerator GetHashtableEnumerator<T0>(T0 table, char keyA, int keyB) where T0 : Hashtable
        {
            return table.GetEnumerator();
        }

        internal static string FormatString<T0>(T0 format, object[] args, int keyA, int keyB) where T0 : class
        {
            return string.Format((string)(object)format, args);
        }

        internal static DateTimeFormatInfo GetDateTimeFormat<T0>(T0 culture, char keyA, int keyB) where T0 : CultureInfo
        {
            return culture.DateTimeFormat;
        }
    }
}
