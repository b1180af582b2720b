/*
 * Wraps the HMAC helpers for MD5. The constructor creates the hash object and normalizes the key
 * once, and each ComputeHash call reuses both.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
    internal sealed class HmacMd5Hasher : HmacBase2
    {
        internal byte[] HashKey;
        internal HashAlgorithm Hasher;

        internal HmacMd5Hasher(byte[] key)
        {
            try
            {
                // A failure to create the hash object is rethrown as a ConnectionException
                // wrapping the original.
                this.Hasher = (HashAlgorithm)SocketConnectionBase.CreateHashAlgorithm("MD5", 157, 'µ');
            }
            catch (Exception exception)
            {
                throw new ConnectionException(exception);
            }
            this.HashKey = HmacBase2.NormalizeHmacKey(this.Hasher, key);
        }

        public byte[] ComputeHash(byte[] data)
        {
            byte[] array = HmacBase2.ComputeHmac(this.Hasher, this.HashKey, data);
            return array as byte[];
        }
        /// <summary>Enables or disables a control; the last two arguments are not used.</summary>
        internal static void SetControlEnabled<T0>(T0 control, bool enabled, int key1, int key2) where T0 : System.Windows.Forms.Control { control.Enabled = enabled; }
    }
}
