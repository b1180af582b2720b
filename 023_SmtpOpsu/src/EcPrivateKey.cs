/*
 * Parses a DER EC private key: a version, the private scalar, an optional [0] element holding
 * explicit domain parameters or a curve OID, and an optional [1] bit string with the public point.
 * ParseEcPrivateKey decodes explicit parameters and is shared with the public and wrapped key
 * classes. The protected constructor lets subclasses call DecodePrivateKey themselves.
 */
using System;

namespace SmtpOpsu
{
    internal class EcPrivateKey : EcKeyBase
    {
        protected internal EcPrivateKey() { }
        public EcPrivateKey(byte[] privateKeyData, string passPhrase)
        {
            DecodePrivateKey(privateKeyData, passPhrase, null);
        }

        protected internal static EcDomainParameters ParseEcPrivateKey(byte[] data)
        {
            var seq = new Asn1Codec(data);
            seq.ReadInteger();
            var fieldSeq = new Asn1Codec(seq.ReadBytes());
            fieldSeq.ReadOid();
            var eField = new PrimeField(new BigNum(1, fieldSeq.ReadBytes()));
            var curveSeq = new Asn1Codec(seq.ReadBytes());
            var curveA = new BigNum(1, curveSeq.ReadBytes());
            var curveB = new BigNum(1, curveSeq.ReadBytes());
            byte[] h = null;
            if (!curveSeq.IsAtEnd()) { h = curveSeq.ReadBitString(); }
            var ecDom = new EcCurve(eField, curveA, curveB, h);
            var baseBytes = seq.ReadBytes();
            // The base point is 0x04 followed by two equal halves, so 65 bytes give (65 - 1) / 2 =
            // 32 bytes per coordinate.
            var baseBytes1 = (baseBytes.Length - 1) / 2;
            var basePoint = new byte[baseBytes1];
            var basePoint1 = new byte[baseBytes1];
            EcCurveTable.SplitPoint(baseBytes, ref basePoint, ref basePoint1);
            var m = new EcPoint(new BigNum(1, basePoint), new BigNum(1, basePoint1));
            var n = new BigNum(1, seq.ReadBytes());
            var curve = 1;
            // The cofactor defaults to 1 when the sequence ends after the order.
            if (!seq.IsAtEnd()) { curve = seq.ReadInteger(); }
            return new EcDomainParameters(ecDom, m, n, curve);
        }

        protected internal void DecodePrivateKey(byte[] data, string passPhrase, string curve)
        {
            var asnData = new Asn1Codec(data);
            // Failures reading the outer element, the version or the scalar are all reported as
            // SmtpException 280 with the password message.
            try
            {
                asnData.TrimToElement();
                asnData.ReadInteger();
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            try { PrivateValue = new BigNum(1, asnData.ReadBytes()); }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            Asn1Codec alterParams = null;
            byte[] hashInfo = null;
            if (!asnData.IsAtEnd()) { hashInfo = asnData.ReadBytes(); }
            // A constructed element with tag bits 0 is taken as the parameters. If its first byte
            // has bit 0x10 set, it is an explicit sequence; otherwise it is a named curve OID.
            // Either way, the resulting curve string is what the later public point decoding uses.
            if (hashInfo != null && (asnData.GetTag() & 0x20) == 0x20 && (asnData.GetTag() & 0x0f) == 0)
            {
                alterParams = new Asn1Codec(hashInfo);
                if ((alterParams.PeekByte() & 0x10) == 0x10)
                {
                    CurveParams = ParseEcPrivateKey(alterParams.ReadBytes());
                    curve = EcCurveTable.GetOid(GetCurveId(CurveParams));
                }
                else
                {// assume the ECDomainParameters are the OID
                    curve = alterParams.ReadOidText();
                    CurveParams = LookupCurve(curve);
                }
                if (!asnData.IsAtEnd()) { hashInfo = asnData.ReadBytes(); }
            }
            // Tag bits 1 mark the public point; if no [0] element was present, the curve passed in
            // by the caller is used to decode it.
            if (hashInfo != null && (asnData.GetTag() & 0x20) == 0x20 && (asnData.GetTag() & 0x0f) == 1)
            {
                alterParams = new Asn1Codec(hashInfo);
                PublicPoint = DecodePublicPoint(alterParams.ReadBitString(), curve);
            }

            ValidateKey(passPhrase);
        }

        internal static bool IsSameReference<T0, T1>(T0 value, T1 comparison, char code, short comparitor)
        {
            // Compares references only when comparitor XOR code equals 40; otherwise returns
            // false.
            if ((comparitor ^ code) - 40 == 0)
            {
                return ReferenceEquals(value, comparison);
            }
            return false;
        }

        internal static int IndexOfSubstring<T0, T1>(T1 value, T0 code, int data, short comparitor, short outer) where T0 : class where T1 : class
        {
            // Searches backward from data only when comparitor XOR outer equals 5; otherwise data
            // is returned unchanged.
            if ((comparitor ^ outer) - 5 == 0)
            {
                return (value as string).LastIndexOf(code as string, data);
            }
            return data;
        }
    }
}
