namespace QuadeRix
{
    internal class VirtualFileRecordState
    {
        /// <summary>
        /// The fields of a virtual file start or response record: date (h) and time (y), file name
        /// (C), user data (x) and extended data (b), reason text (q), reason code (J) and the
        /// compression flag (L).
        /// </summary>
        internal sealed class FileRecordData
        {
            internal string h;
            internal string y;
            internal string C;
            internal byte[] x;
            internal byte[] b;
            internal string q;
            internal int J;
            internal bool L;
        }
    }
}
