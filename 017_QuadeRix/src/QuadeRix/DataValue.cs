/*
 * Holds two strings, a lookup text and a stored value, each with its own getter and setter; both
 * start empty under the parameterless constructor.
 */
namespace QuadeRix
{
	internal sealed class DataValue : EdiNodeBase
	{
		private string lookupText;
		private string storedValue;
		public string GetLookupText()
		{
			return lookupText;
		}
		public string GetDotNetLabelText()
		{
			return storedValue;
		}
		public DataValue()
		{
			lookupText = "";
			storedValue = "";
		}
		public DataValue(string text, string stored)
		{
			storedValue = "";
			lookupText = text;
			storedValue = stored;
		}
		public void SetValue(string text)
		{
			lookupText = text;
		}
		public void SetStoredValue(string stored)
		{
			storedValue = stored;
		}
	}
}
