/*
 * Shared base for EC keys: subclasses parse an encoding into CurveParams plus PublicPoint and/or
 * PrivateValue, then call ValidateKey, which builds provider key objects from them. Static helpers
 * convert between curve names, OIDs, curve ids and domain parameters. They also encode and decode
 * uncompressed points whose coordinate width comes from EcCurveTable. The last two helpers act
 * only when their two code arguments XOR to a set value.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal abstract class EcKeyBase : KeyBase
    {
        protected internal EcPoint PublicPoint = null;
        protected internal BigNum PrivateValue = null;
        protected internal EcDomainParameters CurveParams = null;

        protected internal EcKeyBase()
        { 
            Kind = 3;
        }

        /// <summary>
        /// Requires CurveParams and at least one of PublicPoint or PrivateValue. The public point
        /// goes to KeyData and the private value to KeyObject, so a key may end up with only one of
        /// them. Any provider failure is rethrown as SmtpException 280.
        /// </summary>
        protected internal void ValidateKey(string password)
        {
            if (CurveParams == null) 
                throw new SmtpException(280, "EC key data contained no EC parameter.");
            if (PublicPoint == null && PrivateValue == null)
                throw new SmtpException(280, "EC key data contained no public or private values.");

            try
            {
                var pair = (PrivateKey)KeyBase.CreateProvider("EC", password);
                if (PublicPoint != null) { KeyData = pair.CreatePublicKey(new EcPublicKeySpec(PublicPoint, CurveParams)); }
                if (PrivateValue != null) { KeyObject = pair.CreatePrivateKey(new EcPrivateKeySpec(PrivateValue, CurveParams)); }
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Could not validate EC key data.");
            }
        }

        public override int KeySize()
        {
            // Uses the private value's bit length first, then the bit length of the public X
            // coordinate, and returns 0 when neither is set.
            return PrivateValue != null ? PrivateValue.BitLength() : PublicPoint != null ? PublicPoint.AffineX().BitLength() : 0;
        }

        public static byte[] EncodeUncompressedPoint(byte[] a, byte[] b, int baseQ)
        {
            var ms = new ByteBuffer();
            // Output is 0x04 followed by both coordinates at the curve's fixed coordinate length;
            // if GetCoordinateLength gives 32, the result is 1 + 32 + 32 = 65 bytes.
            ms.Append((byte)0x04);
            ms.Append(EcCurveTable.ToFixedLength(a, EcCurveTable.GetCoordinateLength(baseQ)));
            ms.Append(EcCurveTable.ToFixedLength(b, EcCurveTable.GetCoordinateLength(baseQ)));
            return ms.ToArray();
        }

        public static EcPoint DecodePublicPoint(byte[] key, string curve)
        {
            if (key == null) return null;
            key = ArrayZeroer.CloneBytes(key);

            var pointBase = EcCurveTable.GetCoordinateLength(EcCurveTable.GetCurveId(curve));
            // A negative length means the curve name did not resolve to a known coordinate width.
            if (pointBase < 0) throw new SmtpException(280, "Error decoding key: unknown curve information.");
            // Only the uncompressed form is accepted: with coordinate length 48 the key must be 97
            // bytes starting with 0x04, X is bytes 1 to 48 and Y is bytes 49 to 96.
            if (key[0] != 0x04 || key.Length != pointBase * 2 + 1) throw new SmtpException(280, "Error decoding key: invalid EC public key.");
            return new EcPoint(new BigNum(1, CertificateCodec.SafeSlice(key, 1, pointBase)), new BigNum(1, CertificateCodec.SafeSlice(key, pointBase + 1, pointBase)));
        }

        protected internal static EcDomainParameters LookupCurve(string curveName)
        {
            var ecParams = EcCurveTable.GetCurveInfo(EcCurveTable.GetCurveId(curveName));
            if (ecParams == null) throw new SmtpException(280, "Error decoding key: unsupported EC curve.");
            // The curve is built without a seed; the generator, order and cofactor come from the
            // same table entry.
            var ecCurve = new EcCurve(new PrimeField(new BigNum(1, ecParams.Prime)),
                                      new BigNum(1, ecParams.A),
                                      new BigNum(1, ecParams.B),
                                      null);
            return new EcDomainParameters(ecCurve,
                                          new EcPoint(new BigNum(1, ecParams.Gx),
                                                      new BigNum(1, ecParams.Gy)),
                                          new BigNum(1, ecParams.Order),
                                          ecParams.Cofactor);
        }

        public static string MapCurveName(string curveName)
        {
            // Only the three SSH nistp names map to OIDs, case-insensitively; any other name, and
            // null, yields null.
            if (curveName == null) return null;

            if (CertificateCodec.EqualsIgnoreCase(curveName, "nistp256"))
            {
                return EcCurveTable.Secp256r1Oid;
            }
            else if (CertificateCodec.EqualsIgnoreCase(curveName, "nistp384"))
            {
                return EcCurveTable.Secp384r1Oid;
            }
            else if (CertificateCodec.EqualsIgnoreCase(curveName, "nistp521"))
            {
                return EcCurveTable.Secp521r1Oid;
            }
            return null;
        }

        public static int GetCurveId(EcDomainParameters parameters)
        {
            if (parameters == null) return -1;
            var field = (PrimeField)parameters.Curve().Field();
            // Reverse lookup: the domain parameters are turned back into an EcCurveInfo and handed
            // to EcCurveTable.FindCurve, so explicitly encoded parameters can be matched to a
            // table entry.
            var ecp = new EcCurveInfo(ToByteArray(field.Prime()),
                                ToByteArray(parameters.Curve().A()),
                                ToByteArray(parameters.Curve().B2()),
                                ToByteArray(parameters.G().AffineX()),
                                ToByteArray(parameters.G().AffineY()),
                                ToByteArray(parameters.N()),
                                parameters.Curve().Seed(),
                                String.Empty);
            return EcCurveTable.FindCurve(ecp);
        }

        protected internal static byte[] ToByteArray(BigNum value)
        {
            if (value == null) return null;
            return value.ToByteArray();
        }

        internal static void SetKeySize<T> (T keyPair, int length, int setLength, int exclusion) where T:SymmetricAlgorithm
        {
            // Changes KeySize only when exclusion XOR setLength equals 88; otherwise the algorithm
            // is left untouched.
            if ((exclusion ^ setLength) - 88 == 0)
            {
                keyPair.KeySize = length;
            }
        }

        internal static void SetListItem<T, T1>(T1 lastExtension, int curveLength, T extensionBuild, char optionPos, char optionLength) where T1:ArrayList
        {
            // Stores the item only when optionPos XOR optionLength equals 42.
            if ((optionPos ^ optionLength) - 42 == 0) lastExtension[curveLength] = extensionBuild;
        }
    }
}
