/*
 * Internal callbacks for keyed or numbered text and for wide records whose ten or eighteen
 * parameters are passed purely by position.
 */
namespace QuadeRix {
    internal interface IRecordWriter2 {
        void SetTextPair(string name, string text);
        void SetNamedText(string name, string text);
        void SetNumberedText(int index, string text);
        void WriteShortRecord(string name, string value, string text, string extra, bool flag, string first, string second, string third, string fourth, string fifth);
        /// <summary>
        /// Of these eighteen arguments, count is the only int and the rest are strings, so swapping
        /// two string arguments still compiles and call sites need care.
        /// </summary>
        void WriteLongRecord(string name, string value, string text, string extra, string info, string type, int count, string first, string second, string third, string fourth, string fifth, string sixth, string seventh, string eighth, string ninth, string tenth, string eleventh);
        void SetKeyedText(string key, string text);
        void WriteTriple(string name, string value, string text);
        void WriteSingle(string text);
        void WriteFlaggedBlock(byte[] data, string name, string value, string text, bool[] flags);
    }
}
