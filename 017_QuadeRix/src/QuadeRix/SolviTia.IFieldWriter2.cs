/*
 * Internal callbacks for field text keyed by index, code, number or label, plus named values
 * carrying an int position.
 */
namespace QuadeRix {
	internal interface IFieldWriter2 {
		void SetFieldText(int index, string text);
		void WriteIndexedValue(string name, int index, string value);
		void SetCodeText(int code, string text);
		void SetNumberText(int number, string text);
		void SetLabelText(string label, string text);
		void WriteNumberedValue(string name, int number, string value);
		void WriteFieldName(string name);
        void WriteFlaggedBlock(byte[] data, string name, string value, string text, bool[] flags);
	}
}
