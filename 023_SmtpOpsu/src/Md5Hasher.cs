/*
 * Computes a keyed hash of byte arrays with the algorithm named MD5. The constructor creates the
 * algorithm and runs the key through HmacHelper.NormalizeHmacKey once, and each ComputeHash call
 * reuses both. Small wrappers also return a certificate's raw bytes and delete a file system
 * entry.
 */
using System;

namespace SmtpOpsu
{
    /*
     * Referenced imports
     */
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    sealed class Md5Hasher : HmacHelper
    {
        internal byte[] KeyHash;

        internal HashAlgorithm Algorithm;

        internal Md5Hasher(byte[] key)
        {
            // If creating the algorithm fails, the cause is rethrown wrapped in SmtpException, and
            // the key is never processed.
            try
            {
                Algorithm = BlowfishAlgorithm.CreateHashByName<string>("MD5", 651, 700);
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                throw new SmtpException(ex2);
            }
            KeyHash = HmacHelper.NormalizeHmacKey(Algorithm, key);
        }

        public byte[] ComputeHash(byte[] data)
        {
            byte[] ret = HmacHelper.ComputeHmac(Algorithm, KeyHash, data);
            return ret;
        }

        internal static byte[] ExportRawData<T0>(T0 certificate, char tag1, short tag2)
            where T0 : X509Certificate2
        {
            return certificate.RawData;
        }

        internal static void DeleteEntry<T0>(T0 entry, int tag1, char tag2)
            where T0 : FileSystemInfo
        {
            entry.Delete();
        }
    }
}
