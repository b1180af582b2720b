/*
 * Internal value callbacks for indexed and named text, byte blocks, entry-index markers and
 * several fixed-shape entry writes.
 */
namespace QuadeRix {
    internal interface IValueWriter {
        void SetMarkerText(int index, string text);
        void SetEntryText(int index, string text);
        void SetPairText(string name, string text);
        /// <summary>
        /// The signature is the same as WriteBlock in IDataWriter2 and IRecordEvents.
        /// </summary>
        void WriteBlock(int index, long offset, int length, byte[] data);
        void SetTagText(int index, string text);
        void BeginEntry(int index);
        void EndEntry(int index);
        void WriteIndexedEntry(string name, int index, string value);
        /// <summary>
        /// The date arrives as a string, not as a date type, next to a long size and six other
        /// strings.
        /// </summary>
        void WriteEntry(string name, string value, long size, string text, string extra, string info, string type, string date);
        void WriteQuintet(string name, string value, string text, string extra, string info);
        void SetSuffixText(string name, string text);
        void WriteExtendedEntry(int index, string name, string value, int count, string text, string extra, string info);
        void WriteHint(string text);
        void WriteFlaggedBlock(byte[] data, string name, string value, string text, bool[] flags);
    }
}
