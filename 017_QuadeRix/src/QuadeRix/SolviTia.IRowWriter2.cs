/*
 * Internal row sink whose WriteRange takes an index, a long offset and a length but no data bytes,
 * unlike the WriteBlock methods elsewhere.
 */
namespace QuadeRix {
    internal interface IRowWriter2 {
        void WriteRecord(string name, int index, string value);
        void FlushRows(string name);
        void SetColumn(int index, string value);
        void RemoveColumn(int index);
        void WriteRange(int index, long offset, int length);
        void ClearRow(int index);
        void OnResult(int code, string message);
    }
}
