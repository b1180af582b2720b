/*
 * Gives empty default handlers for transfer events, such as status, progress, errors, data and
 * chunks. A subclass overrides only the events it cares about and silently ignores the rest. No
 * state is kept, so the callbacks need no particular call order.
 */
namespace QuadeRix
{
    internal abstract class TransferListenerBase : IBufferWriter
    {
        public virtual void OnStatusChanged(string name, int code, string text)
        {
        }

        public virtual void OnFileTransferred(string localPath, string remotePath, bool isDirectory, long size, string timestamp)
        {
        }

        public virtual void OnProgress(int percent)
        {
        }

        public virtual void OnWarning(int code, string message)
        {
        }

        public virtual void OnError(int code, string message)
        {
        }

        public virtual void OnMessage(string name, string value)
        {
        }

        public virtual void OnDataReceived(byte[] data, string name, string contentType, string encoding, bool[] flags)
        {
        }

        public virtual void OnStarted(string name)
        {
        }

        public virtual void OnCompleted(int code)
        {
        }

        /// <summary>
        /// Ignores all chunk arguments unless overridden.
        /// </summary>
        public virtual void OnChunkReceived(int index, long offset, int length, byte[] data)
        {
        }

        /// <summary>
        /// Protected, so only derived classes can construct instances.
        /// </summary>
        protected TransferListenerBase()
        {
        }
    }
}
