/*
 * A plain holder of named string settings that default to empty strings, plus an ObjectTable for
 * extra values; it has no logic.
 */
using MelmeTro;
namespace FormulaEngine
{
	internal sealed class ExecutionOptions
	{
		public string Title = "";
		public string Body = "";
		public string Header = "";
		public string Footer = "";
		public string Separator = "";
		public string Prefix = "";
		public string Suffix = "";
		public string Template = "";
		public string Source = "";
		public string Target = "";
		public string Key = "";
		public string Description = "";
		public ObjectTable Extras = new ObjectTable ();
	}
}
