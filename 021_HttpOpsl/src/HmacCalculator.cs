/*
 * Computes HMAC over a 64-byte block for any HashAlgorithm and is used for HMAC-SHA1 signatures.
 * NormalizeKey must run first: it hashes keys longer than 64 bytes and copies the key into a new
 * 64-byte array whose unfilled bytes stay zero. ComputeHmac XORs that block with the inner and
 * outer pads, hashes the inner pad plus the data, then hashes the outer pad plus that inner hash.
 */
using System.Security.Cryptography;

namespace HttpOpsl
{
    /** 
     * Implements HMAC for an instance of HashAlgorithm.
     */
    internal sealed class HmacCalculator
    {
        internal static byte[] ComputeHmac(HashAlgorithm algorithm, byte[] key, byte[] data)
        {
            // see spec - http://tools.ietf.org/html/rfc2104

            byte[] opad = new byte[64], ipad = new byte[64];
            // The loop reads key[0] to key[63], so the key needs at least 64 bytes, as
            // NormalizeKey's output has.
            for (int j = 0; j < 64; j++) {
                opad[j] = (byte)(key[j] ^ 0x5C);
                ipad[j] = (byte)(key[j] ^ 0x36);
            }
            byte[] appended = new byte[64 + data.Length];
            ArrayCopier.CopyArray(ipad, 0, appended, 0, 64); ArrayCopier.CopyArray(data, 0, appended, 64, data.Length);
            byte[] sha1 = HashComputer.ComputeHashValue<HashAlgorithm>(algorithm, appended, '̫', '̸');
            appended = new byte[64 + sha1.Length];
            ArrayCopier.CopyArray(opad, 0, appended, 0, 64); ArrayCopier.CopyArray(sha1, 0, appended, 64, sha1.Length);
            return HashComputer.ComputeHashValue<HashAlgorithm>(algorithm, appended, 'Ǳ', 'Ǣ');
        }


        internal static byte[] NormalizeKey(HashAlgorithm algorithm, byte[] key) {
            if (key.Length > 64) {
                key = HashComputer.ComputeHashValue<HashAlgorithm>(algorithm, key, '·', 'Δ');
            }
            byte[] padded = new byte[64];
            ArrayCopier.CopyArray(key, 0, padded, 0, 
                ClampHelper.L(64, key.Length, 322, 'Ġ'));
            return padded;
        }
    }
}
