namespace SyleNia
{
    internal interface ITransformWriter
    {
        int ReadBuffered(byte[] buffer, int offset, int count);

        void SendBufferedEx(
            byte[] buffer,
            int offset,
            int count,
            int flags,
            int mode);

        void SendBuffered(byte[] buffer);

        void OnSendError(SslChainException error);

        void OnDisconnected();

        void OnHandlerClosed(bool value);

        void CheckPending();
    }
}
