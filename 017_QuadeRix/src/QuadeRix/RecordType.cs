/*
 * Holds one DNS record type's mnemonic and its ordered field names, with FieldCount taken from the
 * array's length.
 */
namespace QuadeRix {
    internal sealed class RecordType {
        public string Name = "";
        public int FieldCount = 0;
        public string[] FieldNames = new string[0];
        internal RecordType(string name, string[] fieldNames) {
            Name = name;
            FieldCount = fieldNames.Length;
            FieldNames = fieldNames;
        }
    }
}
