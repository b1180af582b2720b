/*
 * Internal record, column, row and block events. Its WriteRecord, SetColumn, RemoveColumn,
 * ClearRow and OnResult have the same signatures as those in IBulkWriter and IRowWriter2.
 */
namespace QuadeRix {
    internal interface IRecordEvents {
        void WriteRecord(string name, int index, string value);
        void WriteRow(string name, string value, bool flag, long size, string text);
        void SetColumn(int index, string value);
        void RemoveColumn(int index);
        void WriteBlock(int index, long offset, int length, byte[] data);
        void ClearRow(int index);
        void OnResult(int code, string message);
    }
}
