/*
 * Internal void callbacks that receive indexed or named text, byte blocks, row-index markers and
 * several fixed-shape record writes.
 */
namespace QuadeRix {
    internal interface IDataWriter2 {
        void SetIntText(int index, string text);
        void SetIndexText(int index, string text);
        void SetNameText(string name, string text);
        /// <summary>
        /// The offset is long while the length is int, so a position can exceed int range even
        /// though each piece cannot.
        /// </summary>
        void WriteBlock(int index, long offset, int length, byte[] data);
        void SetValue(int index, string value);
        void BeginRow(int index);
        void EndRow(int index);
        void WriteRecord(string name, int index, string value);
        void WriteName(string name);
        /// <summary>
        /// The interface does not fix the length of flags, so each implementer decides which
        /// positions it reads.
        /// </summary>
        void WriteFlaggedBlock(byte[] data, string name, string value, string text, bool[] flags);
        /// <summary>
        /// This is the widest write, with fifteen arguments in fixed order. Size and time are long,
        /// index and count are int, flag is bool and the other ten are strings.
        /// </summary>
        void WriteFullRecord(int index, string name, long size, string type, bool flag, string owner, string group, string permissions, string date, string link, string path, int count, string extra, string info, long time);
        void WriteSummary(string name, string value, string text, long size, long time, string extra, string info);
        void WriteDetail(string name, string value, string text, string extra, int count, long size);
        void WriteBasic(string name, string value, string text, string extra, int count);
    }
}
