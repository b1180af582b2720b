using System;

namespace SysOpsi
{
    internal sealed class ByteTables
    {
        /// <summary>
        /// Answers a licence check's request to sign its data. This build holds no signing key, so
        /// the request is refused and the check stays in force.
        /// </summary>
        internal static string SignLicense(string data)
        {
            throw new MelmeTro.RSBException("license", "No licence signing key is held, so the licence data is not signed.");
        }

        internal static string p(string data)
        {
            return SignLicense(data);
        }
    }
}
