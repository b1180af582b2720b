namespace QuadeRix
{
    internal sealed class RequestMessage
        : CipherProcessor
    {
        /// <summary>
        /// Builds on the cipher processor with block value 8 and then sets a key size of 192.
        /// </summary>
        public RequestMessage(object src, object target)
            : base(src, target, 8)
        {
            this.KeySize(192);
        }

        // Nested Types
        internal sealed class RequestState
        {
            // Methods
            internal RequestState()
            {
            }

            // Fields
            internal bool Enabled;
            internal object State;
            internal bool Completed;
            internal string Name;
            internal string Text;
            internal byte[] Data;
            internal bool Active;
            internal long Start;
            internal long Total;
        }
    }
}
