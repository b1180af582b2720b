/*
 * Holds one certificate read from a store together with its FriendlyName text, plus two small
 * generic helpers that test a string for null or empty and report whether a Windows identity is
 * authenticated.
 */
using System.Security.Principal;

namespace EltaFen
{
    internal sealed class CertificateEntry
    {
        internal string FriendlyName = "";
        internal ExtendedCertificateOrCertificate Certificate = null;

        public CertificateEntry()
        {
        }

        internal static bool IsEmptyString<T0>(T0 value, int seed, short check) where T0 : class
        {
            return string.IsNullOrEmpty((string)(object)value);
        }

        internal static bool IsAuthenticatedUser<T0>(T0 identity, char seed, int check) where T0 : WindowsIdentity
        {
            return identity.IsAuthenticated;
        }
    }
}
