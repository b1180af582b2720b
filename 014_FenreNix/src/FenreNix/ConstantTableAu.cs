namespace FenreNix {
    /// <summary>
    /// A record in a MemoryBuffer: D is the buffer, H the record's address in it. A record made
    /// without a buffer holds its values itself.
    /// </summary>
    internal class ConstantTableAu {
        internal MemoryBuffer D;
        internal int H;
        public ConstantTableAu(MemoryBuffer buffer, int offset) {
            D = buffer;
            H = offset;
        }
        public ConstantTableAu() {
        }
    }
}
