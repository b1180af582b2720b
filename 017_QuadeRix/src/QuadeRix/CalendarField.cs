using System;

namespace QuadeRix
{
	/// <summary>
	/// A custom property of a CalDAV calendar item: its name, value and the parameters (label)
	/// written after the name (NAME;label:value).
	/// </summary>
	internal sealed class CalendarField
	{
		private string name = "";
		private string value = "";
		private string label = "";

		public CalendarField()
		{
		}

		public CalendarField(string name, string value) : this(name, value, "")
		{
		}

		public CalendarField(string name, string value, string label)
		{
			this.name = EncodingHelper.NullToEmptyString(name);
			this.value = EncodingHelper.NullToEmptyString(value);
			this.label = EncodingHelper.NullToEmptyString(label);
		}

		public string GetName() { return name; }
		public void SetName(string value) { name = EncodingHelper.NullToEmptyString(value); }
		public string GetValue() { return value; }
		public void SetValue(string value) { this.value = EncodingHelper.NullToEmptyString(value); }
		public string GetLabel() { return label; }
		public void SetLabel(string value) { label = EncodingHelper.NullToEmptyString(value); }
	}
}
