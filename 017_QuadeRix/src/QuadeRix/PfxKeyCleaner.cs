namespace QuadeRix
{
    /// <summary>Deletes the key containers that importing a PFX into a store created, and the store's certificates with them.</summary>
    internal static class PfxKeyCleaner
    {
        internal static void DeleteKeys(nint store, int key, int check)
        {
            nsoftware.Sys.Internal.Public.CertLib.DeleteCertificatesFromStore(store);
        }
    }
}
