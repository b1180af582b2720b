namespace SyleNia
{
    internal interface IStreamProcessor
    {
        bool HasBufferedData();

        int ReadDecrypted(
            byte[] buffer,
            int offset,
            int count);

        void EnqueueReceived(
            byte[] buffer,
            int offset,
            int count);

        void SendEncrypted(
            byte[] buffer,
            int offset,
            int count,
            int flags);

        object GetContextHandle();

        void Connect(ITransformWriter writer);

        void SetTarget(string value);

        void SetHostName(string value);

        void SetVerifyPeer(bool value);

        void SetCertificate(X509Certificate3 certificate);

        void SetContextHandle(object handle);

        void SetProtocols(int value);

        void SetEventSink(CacheManager sink);

        void SetReuseSession(bool value);

        void SetLogger(IArchiveWriter logger);

        void TryContinueHandshake();
    }
}
