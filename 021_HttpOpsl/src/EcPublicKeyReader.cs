/*
 * Decodes a BER-encoded EC public key by checking the algorithm identifier, taking the curve as
 * explicit parameters or as a named-curve OID, and then decoding the public point for that curve
 * before validating. A failure at the very first decoding step is reported as a wrong password
 * with code 280.
 */
using System;

namespace HttpOpsl {
    internal sealed class EcPublicKeyReader : EcKeyBase {
        public EcPublicKeyReader(byte[] a, string d): base() { 
            var ab = new BerReader(a);

            try {
                ab.TrimBuffer();
            } catch (System.Exception) {
                // assume bad password
                var f = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, (f as string));
            }


            var g = (ab as BerReader).GetContentReader();
            // The key is rejected as an unknown format unless the first OID in the algorithm block
            // passes this comparison.
            if (!CharsetComparer.y<string, string>("1.2.840.10045.2.1", (g as BerReader).ReadOid(), '̠', 867)) {
                throw new HttpOpsException(280, "Unknown EC public key format.");
            }
            System.IEquatable<string> i = null;
            // Bit 0x10 is set in a SEQUENCE tag (0x30) but not in an OID tag (0x06), so this
            // chooses explicit curve parameters over a named curve.
            if ((g.PeekByte() & 16) == 16) {
                CurveParams = KeyFileReader.ParseKeyBlob((g as BerReader).ReadContent());
                i = CurveRegistry.C(EcKeyBase.GetCurveId(CurveParams));
            }
            else {
                i = g.ReadOid();
                CurveParams = EcKeyBase.CreateCurveParams((object)i as string);
            }
            // The public point is read from the outer reader, after the algorithm block, and
            // decoded for the curve name chosen above.
            PublicPoint = EcKeyBase.DecodePublicPoint((ab as BerReader).ReadBitString(), (object)i as string);
            ValidateCurve(d);
        }
    }
}
