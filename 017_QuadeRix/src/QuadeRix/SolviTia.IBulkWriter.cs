/*
 * Internal void callbacks for record, column, row and block output, plus a result report made of a
 * code and a message.
 */
namespace QuadeRix {
    internal interface IBulkWriter {
        void WriteRecord(string name, int index, string value);
        void WriteText(string name, string text);
        void WriteIndex(int index, string name, int count);
        void SetColumn(int index, string value);
        void RemoveColumn(int index);
        /// <summary>
        /// Takes the index, offset, length and data of a block write plus an extra isLast flag.
        /// </summary>
        void WriteBlockFlagged(int index, long offset, int length, byte[] data, bool isLast);
        void ClearRow(int index);
        void OnResult(int code, string message);
    }
}
