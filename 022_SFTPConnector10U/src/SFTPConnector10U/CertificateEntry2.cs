/*
 * Holds one parsed certificate from a certificate store, with the alias and friendly name used to
 * look it up.
 */
namespace SFTPConnector10U
{
    internal sealed class CertificateEntry2
    {
        internal string Alias = "";
        internal string FriendlyName = "";
        internal ExtendedCertificateChoice Certificate = null;
        internal bool HasPrivateKey = false;

        public CertificateEntry2()
        {
        }
    }
}
