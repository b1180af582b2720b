using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace shared30l
{
    /// <summary>
    /// Same encoding as ConfigurationSection2. The static helpers ignore their int arguments.
    /// </summary>
    internal sealed class SignatureAlgorithmReader : ConfigurationSection2
    {
        public SignatureAlgorithmReader()
        {
        }

        internal static string GetSignatureAlgorithm(IntPtr certificate, int guard1, int guard2)
        {
            return nsoftware.Sys.Internal.Public.CertLib.GetSignatureAlgorithm(certificate);
        }

        internal static X509Certificate2 GetCertificateAt(X509Certificate2Collection certificates, int index, int guard1, int guard2)
        {
            // An index outside the collection throws.
            return certificates[index];
        }

        internal static DirectoryInfo CreateDirectory(string path, int guard1, int guard2)
        {
            return Directory.CreateDirectory(path);
        }
    }
}
