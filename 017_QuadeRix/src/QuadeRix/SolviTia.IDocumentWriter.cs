/*
 * Internal document-building callbacks for headers, fields, attributes, elements, text, lists and
 * raw bytes. Each is a void write taking strings plus at times an index, a flag or a flag array.
 */
namespace QuadeRix {
    internal interface IDocumentWriter {
        void SetHeader(int index, string text);
        void WriteField(string name, int index, string value);
        void SetPrefix(int index, string text);
        void WriteAttribute(string name, string value);
        /// <summary>
        /// This WriteFlags takes a bool array, whereas IExtendedRecorder.WriteFlags takes three
        /// separate bools.
        /// </summary>
        void WriteFlags(string name, bool[] flags);
        void WriteElement(string name, string value, string text, string extra, string info, bool flag);
        void WriteIndexedField(string name, int index, string value);
        void WriteBytes(byte[] data);
        void WriteComment(string text);
        void WriteOptionalField(string name, string value, string text, bool flag);
        void WriteText(string text);
        void SetRowText(int index, string text);
        void WriteList(string name, string[] values);
        void WriteTitle(string text);
        void WriteLabel(string text);
        void WriteKey(string text);
        void WritePair(string name, string value);
        void WriteFlaggedPair(string name, string value, string text, bool flag);
        void WriteRange(string name, string value);
        void WriteValue(string text);
        /// <summary>
        /// IDataWriter2, IFieldWriter2, IRecordWriter2 and IValueWriter declare the same signature,
        /// so one public method on a class can implement it for all five interfaces.
        /// </summary>
        void WriteFlaggedBlock(byte[] data, string name, string value, string text, bool[] flags);
    }
}
