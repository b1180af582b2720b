namespace QuadeRix
{
	/// <summary>A field of an IDoc segment: its name, value, width, type, offset in the segment data and description.</summary>
	internal interface IFieldAccessor
	{
		string GetName();
		void SetName(string value);
		string GetValue();
		void SetValue(string value);
		int GetLength();
		void SetLength(int value);
		string GetTypeName();
		void SetTypeName(string value);
		int GetOffset();
		void SetOffset(int value);
		string GetDescription();
		void SetDescription(string value);
	}
}
