using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Holds a key and a list of certificate records; Reset replaces the list, dropping all
    /// entries.
    /// </summary>
    internal sealed class MessageStore
    {
        private string storeKey;
        private CertificateBody.BorderHolder holder;

        public MessageStore()
        {
            Reset();
        }

        public void Reset()
        {
            this.storeKey = "";
            holder.h = new ElementList();
        }

        public string GetStoreKey()
        {
            return this.storeKey;
        }

        public void SetStoreKey(string key)
        {
            this.storeKey = key;
        }

        public int GetMessageCount()
        {
            return holder.h.GetCount();
        }

        public CertificateRecord GetMessageAt(int index)
        {
            // The cast throws if the list holds anything other than a CertificateRecord.
            return (CertificateRecord)holder.h.GetItem(index);
        }

        public void AddMessage(CertificateRecord message)
        {
            SessionHandler.CollectState<ArrayList, object>(holder.h, message, 871, 770);
        }
    }
}
