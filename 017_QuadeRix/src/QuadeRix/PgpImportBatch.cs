using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Import batch grouping an id, name, key data string and a list of MessageStore entries.
    /// </summary>
    internal sealed class PgpImportBatch
    {
        private string batchId;
        private string batchName;
        private MelmeTro.OpenpgpportOps.ImportPGPKey.ImportContext importContext = new MelmeTro.OpenpgpportOps.ImportPGPKey.ImportContext();

        public PgpImportBatch()
        {
            Reset();
        }

        public void Reset()
        {
            this.batchId = "";
            importContext.HomeDirectoryPath = "";
            this.batchName = "";
            // Reset replaces the store list, so stores added before are dropped, not cleared in
            // place.
            importContext.KeyRing = new ElementList();
        }

        public string GetBatchId()
        {
            return this.batchId;
        }

        public void SetBatchId(string id)
        {
            this.batchId = id;
        }

        public string GetKeyData()
        {
            return importContext.HomeDirectoryPath;
        }

        public void SetKeyData(string keyData)
        {
            importContext.HomeDirectoryPath = keyData;
        }

        public string GetBatchName()
        {
            return this.batchName;
        }

        public void SetBatchName(string name)
        {
            this.batchName = name;
        }

        public int GetStoreCount()
        {
            return importContext.KeyRing.GetCount();
        }

        public MessageStore GetStoreAt(int index)
        {
            // The cast throws if the list holds anything other than a MessageStore.
            return (MessageStore)importContext.KeyRing.GetItem(index);
        }

        public void AddStore(MessageStore store)
        {
            SessionHandler.CollectState<ArrayList, object>(importContext.KeyRing, store, 1015, 914);
        }
    }
}
