/*
 * Unwraps an EC private key held inside an outer DER structure with a version and an algorithm
 * identifier. The curve comes from the identifier's parameters, and the inner octets go to
 * DecodePrivateKey along with the curve OID. If the element after the version is not a sequence,
 * no key values are set and ValidateKey is not called.
 */
using System;

namespace SmtpOpsu
{
    internal sealed class EncryptedEcPrivateKey : EcPrivateKey
    {
        public EncryptedEcPrivateKey(byte[] privateKeyData, string passPhrase)
        {
            var asnData = new Asn1Codec(privateKeyData);
            try
            {
                asnData.TrimToElement();
                asnData.ReadInteger();
            }
            catch (Exception e)
            {
                throw new SmtpException(280, "Error decoding key: password was incorrect.");
            }
            var encKey = asnData.ReadBytes();
            if ((asnData.GetTag() & 0x10) == 0x10)
            {
                var opt = new Asn1Codec(encKey);
                // The algorithm OID is skipped without being checked.
                opt.ReadOidText();
                string encOptions = null;
                if ((opt.PeekByte() & 0x10) == 0x10)
                {
                    CurveParams = ParseEcPrivateKey(opt.ReadBytes());
                    encOptions = EcCurveTable.GetOid(GetCurveId(CurveParams));
                }
                else
                {// assume the ECDomainParameters are the OID
                    encOptions = opt.ReadOidText();
                    CurveParams = LookupCurve(encOptions);
                }
                // The next element holds the inner private key; its own [0] parameters, if
                // present, replace the CurveParams set above.
                encKey = asnData.ReadBytes();
                DecodePrivateKey(encKey, passPhrase, encOptions);
            }
        }
        internal static string GetContextAttrNames<T0>(T0 value, char code, int data) where T0 : nsoftware.Sys.Internal.Public.SecHandle
        {
            // Queries the names only when data XOR code equals 36; otherwise returns null.
            if ((data ^ code) - 36 == 0)
            {
                return nsoftware.Sys.Internal.Public.SystemNTLM.QueryContextAttrNames(value) as string;
            }
            return null;
        }
        internal static int ReadKeySize<T0>(T0 value, int data, int code) where T0 : System.Security.Cryptography.AsymmetricAlgorithm
        {
            // Returns the key size only when data XOR code equals 109; otherwise returns 1.
            if ((data ^ code) - 109 == 0)
            {
                return value.KeySize;
            }
            return 1;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct KeyBlob
        {
            internal byte[] Data;
        }
    }
}
