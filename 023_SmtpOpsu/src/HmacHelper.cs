/*
 * Computes an HMAC over a 64-byte block. NormalizeHmacKey first shapes the key to 64 bytes, and
 * ComputeHmac then applies the inner 0x36 and outer 0x5C pads around two MacDataEncoder.ComputeMac
 * passes.
 */
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal class HmacHelper
    {
        internal static byte[] ComputeHmac(HashAlgorithm bigList, byte[] bigPort, byte[] bigPacket)
        {
            // Only the first 64 key bytes are read, so a shorter key throws; pass keys through
            // NormalizeHmacKey first.
            byte[] innerBytes = new byte[64];
            for (var i = 0; i < 64; i++)
            {
                innerBytes[i] = (byte)(bigPort[i] ^ 0x36);
            }
            byte[] outerBytes = new byte[64];
            for (var i = 0; i < 64; i++)
            {
                outerBytes[i] = (byte)(bigPort[i] ^ 0x5C);
            }
            var merger = new byte[64 + bigPacket.Length];
            SystemUtil.CopyArray(innerBytes, 0, merger, 0, 64);
            SystemUtil.CopyArray(bigPacket, 0, merger, 64, bigPacket.Length);
            // The inner result, prefixed by the outer pad, forms the input of the second pass.
            var netInner = MacDataEncoder.ComputeMac<HashAlgorithm>(bigList, merger, 776, 804);
            var extender = new byte[64 + netInner.Length];
            SystemUtil.CopyArray(outerBytes, 0, extender, 0, 64);
            SystemUtil.CopyArray(netInner, 0, extender, 64, netInner.Length);
            var settings = MacDataEncoder.ComputeMac<HashAlgorithm>(bigList, extender, 191, 147);
            return settings;
        }
        internal static byte[] NormalizeHmacKey(HashAlgorithm prefix, byte[] size)
        {
            // Keys longer than 64 bytes are first reduced with ComputeMac; the new array starts
            // zeroed, so any bytes not copied stay zero.
            if (size.Length > 64) size = MacDataEncoder.ComputeMac<HashAlgorithm>(prefix, size, 286, 306);
            var information = new byte[64];
            SystemUtil.CopyArray(size, 0, information, 0, ExtendedMailClient.ComputeMinimum(64, size.Length, 940, 920));
            return information;
        }
    }
}
