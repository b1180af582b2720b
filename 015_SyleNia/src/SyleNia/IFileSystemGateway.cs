using System;

namespace SyleNia
{
    internal interface IFileSystemGateway
    {
        void ImportPkcs12(
            string path,
            int storeType,
            int flags,
            X509Certificate3 certificate,
            EntryMetadata metadata,
            ObjectList items,
            string password,
            int options,
            string alias);

        void EnumerateCertificates(CertificateStore2 store);

        void RemoveCertificates(string subject);

        EntryMetadata GetCertificateInfo(string subject, byte[] data);

        void ExportCertificates(string path, string password);

        X509Certificate3[] FindCertificates(string subject);

        IntPtr GetHandle();

        int GetStatus();

        string GetPrivateKeyPem(string subject, string password);

        bool HasPrivateKey(string subject);

        string GetKeyContainerName(string subject);

        IPrivateKey GetCryptoKey(string subject, string password);

        string GetPublicKeyPem(string subject, byte[] data);

        PublicKey2 GetPublicCryptoKey(string subject, byte[] data);

        void AddCertificate(
            string path,
            string password,
            string subject,
            int flags);

        void InstallCertificateWithKey(
            byte[] data,
            string password,
            string subject,
            int flags);

        void ImportPkcs12Direct(
            string path,
            int storeType,
            int flags,
            X509Certificate3 certificate,
            EntryMetadata metadata,
            ObjectList items,
            string password,
            int options,
            string alias);

        void CreateStore(
            int storeType,
            byte[] data,
            string password);

        void CloseStore();

        void SetHandle(IntPtr handle);

        string CreateCertificateRequest(
            byte[] data,
            long serial,
            int flags);
    }
}
