namespace SyleNia
{
    internal interface IStreamState
    {
        void SetSslProvider(string value);

        string GetSslProvider();

        void SetSslCipherStrength(int value);

        int GetSslCipherStrength();

        void SetSslProtocols(int value);

        int GetSslProtocols();

        void SetSslSecurityFlags(int value);

        int GetSslSecurityFlags();

        void SetSslClientMode(bool value);

        bool SupportsSslClientAuth();

        bool GetSslClientMode();

        bool GetUseDefaultCredentials();

        void SetSslCert(X509Certificate3 certificate);

        X509Certificate3 GetSslCertificateInUse();
    }
}
