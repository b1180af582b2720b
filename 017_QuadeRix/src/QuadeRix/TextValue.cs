/*
 * Mutable single-string node that defaults to ""; Clone makes a member-wise copy that shares the
 * same string.
 */
using MelmeTro;

namespace QuadeRix
{
	internal sealed class TextValue : EdiNodeBase
	{
		private string text;

		public TextValue(string value)
		{
			text = value;
		}



		public TextValue()
		{
			text = "";
		}



		public string GetText()
		{
			return text;
		}



		public void SetText(string value)
		{
			text = value;
		}



		public override object Clone()
		{
			return MemberwiseClone();
		}
	}
}
