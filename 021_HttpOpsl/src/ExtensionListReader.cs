namespace HttpOpsl
{
    /// <summary>
    /// Adds only LoadEntries to the base client; the parameterless constructor passes a null owner
    /// to the base.
    /// </summary>
    internal class ExtensionListReader : ForwardingClient
    {
        #region Constructors/Destructors
        public ExtensionListReader()
            : this(null)
        {
        }

        public ExtensionListReader(ReaderOptions owner) : base((ReaderContext)owner)
        {
        }

        /// <summary>
        /// Sets the host and then disconnects straight away, so no connection stays open after the
        /// call.
        /// </summary>
        public void LoadEntries(string toSet)
        {
            SetHost(toSet);
            Disconnect();
        }
        #endregion
    }
}
