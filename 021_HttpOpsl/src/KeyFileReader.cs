/*
 * Parses BER-encoded EC private keys and explicit EC domain parameters. LoadKey reads the version,
 * the private value, an optional [0] curve element and an optional [1] public point, and then
 * validates. ParseKeyBlob turns an explicit parameter SEQUENCE into EcDomainParameters and is also
 * called by the other key readers. The curve name passed into LoadKey is used for the public point
 * unless a [0] element supplies its own.
 */
using System;

namespace HttpOpsl
{
    internal class KeyFileReader : EcKeyBase {
        /// <summary>Whether the text starts with the prefix (ordinal).</summary>
        internal static bool MatchesPrefix<T0, T1>(T0 text, T1 prefix, int key1, int key2) where T0 : class where T1 : class {
            return ((string)(object)text).StartsWith((string)(object)prefix, StringComparison.Ordinal);
        }
        protected internal KeyFileReader() {}
        /// <summary>
        /// Constructs the object using existing encoded key data.
        /// </summary>
        public KeyFileReader(byte[] a, string d) {
            // Passing null as the curve name leaves the data's own [0] element as the only source
            // of a curve name for the public point.
            LoadKey(a, d, null);
        }
        /// <summary>
        /// Reads in order the version integer, a field SEQUENCE (field-type OID, then prime), a
        /// curve SEQUENCE (a, b, optional bit string), the encoded base point, the order, and an
        /// optional cofactor.
        /// </summary>
        protected internal static EcDomainParameters ParseKeyBlob(byte[] a) {
            object d = null;

            var ef7 = new BerReader(a);
            (ef7 as BerReader).ReadInteger();
            var ef9 = new BerReader(ef7.ReadContent());
            (ef9 as BerReader).ReadOidArray();
            var ef8 = new BigNumber(1, ef9.ReadContent());

            var ef5 = new CurveField(ef8 as BigNumber);
            var ef3 = new BerReader((ef7 as BerReader).ReadContent());
            var ef4 = new BigNumber(1, ef3.ReadContent());

            var ef1 = new BigNumber(1, ef3.ReadContent());
            System.Array ef2 = null;
            if (!ef3.IsNotAtEnd()) {
                ef2 = (ef3 as BerReader).ReadBitString();
            }
            object w = new EcFieldParams((CurveField)ef5, ef4 as BigNumber, (BigNumber)ef1, (object)ef2 as byte[]);
            var z = (ef7 as BerReader).ReadContent();
            // Each coordinate buffer is (length - 1) / 2 bytes, which leaves one byte aside. For
            // example, a 65-byte encoding gives two 32-byte buffers, and after the call they
            // become the base point's X and Y.
            var @as = (((object)z as byte[]).Length - 1) / 2;
            var bd = new byte[@as];
            var bh = new byte[@as];
            CurveRegistry.f((object)z as byte[], ref bd, ref bh);
            var bk = new AffinePoint(new BigNumber(1, bd), new BigNumber(1, bh));

            var bn = new BigNumber(1, (ef7 as BerReader).ReadContent());

            // The cofactor stays 1 unless another integer is read after the order.
            var bs = 1;
            if (!ef7.IsNotAtEnd()) {
                bs = ef7.ReadInteger();
            }
            d = new EcDomainParameters((EcFieldParams)w, bk as AffinePoint, (BigNumber)bn, bs);
            var by = d as EcDomainParameters;
            return (EcDomainParameters)by;
        }
        /// <summary>
        /// Field order matters. The version and private value come first, then the optional [0] and
        /// [1] elements, and a [1] element is recognised either right after the private value or
        /// after [0].
        /// </summary>
        protected internal void LoadKey(byte[] a, string d, string e) {
            var ef10 = new BerReader(a);

            try {
                ef10.TrimBuffer();
                ef10.ReadInteger();
            } catch (System.Exception) {
                // assume bad password.
                var i = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, i);
            }

            try {
                PrivateValue = new BigNumber(1, ef10.ReadContent());
            } catch (System.Exception) {
                // assume bad password
                var i = "Error decoding key: password was incorrect.";
                throw new HttpOpsException(280, i);
            }

            System.Array n = null;
            if (!ef10.IsNotAtEnd()) {
                n = (Array)ef10.ReadContent();
            }

            // A constructed element (bit 0x20) with tag number 0 in the low four bits carries the
            // curve, as explicit parameters if its first byte has bit 0x10 set, or otherwise as a
            // named-curve OID.
            if (n is byte[] && (ef10.GetTag() & 32) == 32 && (ef10.GetTag() & 15) == 0)
            {
                var q = new BerReader(n as byte[]);
                if ((q.PeekByte() & 16) == 16) {
                    CurveParams = ParseKeyBlob((q as BerReader).ReadContent());
                    e = CurveRegistry.C(EcKeyBase.GetCurveId(CurveParams));
                } else {
                    e = q.ReadOid();
                    CurveParams = EcKeyBase.CreateCurveParams(e as string);
                }
                // After [0] is consumed, the following element is read so the [1] check below can
                // see it.
                if (!ef10.IsNotAtEnd()) {
                    n = (Array)ef10.ReadContent();
                }
            }

            // A constructed element with tag number 1 wraps the public point as a bit string,
            // which is decoded for curve e.
            if (n is byte[] && (ef10.GetTag() & 32) == 32 && (ef10.GetTag() & 15) == 1) {
                var q = new BerReader((byte[])n);
                PublicPoint = EcKeyBase.DecodePublicPoint(q.ReadBitString(), (object)e as string);
            }

            // This runs only after every field read above has been assigned.
            ValidateCurve(d);
        }
        internal sealed class FileNotFoundHolder {
            internal System.IO.FileNotFoundException MissingFile;
            internal FileNotFoundHolder() { }
        }

    }
}
