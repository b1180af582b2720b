namespace QuadeRix
{
    /// <summary>Links a certificate context to its private key container (CERT_KEY_PROV_INFO).</summary>
    internal static class KeyProviderHelper
    {
        internal static void SetKeyProviderInfo<T0, T1>(T0 containerName, T1 providerName, uint flags, int keySpec, nint context, char key, int check) where T0 : class where T1 : class
        {
            nsoftware.Sys.Internal.Public.CertMgrLib.CertSetCertificateContextProperty((string)(object)containerName, (string)(object)providerName, flags, keySpec, context);
        }
    }
}
