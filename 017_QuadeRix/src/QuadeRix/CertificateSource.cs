namespace QuadeRix
{
    /// <summary>
    /// What a CertificateStore reports while it lists a store: a certificate with its chain
    /// status (i), a certificate with its private-key flag (d), a key container (u), an error (Q)
    /// and a text line (x).
    /// </summary>
    internal interface CertificateSource
    {
        void i(byte[] data, string subject, string issuer, string friendlyName, int errorStatus, int infoStatus);
        void d(byte[] data, string subject, string issuer, string friendlyName, bool hasPrivateKey);
        void u(string containerName, int keySpec, string algorithm, int keyLength);
        void Q(int code, string message);
        void x(string line);
    }
}
