using System.Text;

namespace MelmeTro
{
	/// <summary>The parts of an operation's info text, added in order and joined by SToS.</summary>
	public class InfoList
	{
		private readonly StringBuilder text = new StringBuilder();

		public void Add(string part)
		{
			text.Append(part);
		}

		public string SToS()
		{
			return text.ToString();
		}
	}

	/// <summary>Input values of an operation.</summary>
	public static class Utilities
	{
		/// <summary>The named input of the operation as a number (its info default when not given); 0 when empty.</summary>
		public static int GetRSSPropertyInt(RSBContext ctx, string name, string operation)
		{
			string value = ctx.GetInput(name);
			return string.IsNullOrEmpty(value) ? 0 : DortaRo.GetAsInt(value);
		}
	}
}
