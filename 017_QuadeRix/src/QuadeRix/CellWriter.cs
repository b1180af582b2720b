/*
 * Writes one grid cell through an IAliasWriter. Content comes from the node's text buffer and is
 * parsed lazily.
 */
using MelmeTro.help.mft;

namespace QuadeRix
{
	/// <summary>
	/// Writes a grid cell.
	/// </summary>
	internal sealed class CellWriter : ElementWriterBase
	{
		private TextBuilder content;
		private pg_op_fileread_rst.WrapperState state;

		public CellWriter(XPathNode node, IAliasWriter writer, string text) : base(node, writer, text)
		{
			state.Inner = null;
			content = new TextBuilder();
			indentLevel = 0;
			// Content is taken once, here, so WriteContent decides from this snapshot whether to
			// emit a value.
			content.Append(options.textBuffer);
		}

		public void SetIndent(int value)
		{
			indentLevel = value;
		}

		protected internal override string GetElementName()
		{
			return "Cell";
		}

		protected internal override void WriteContent(ScriptContext context)
		{
			if (indentLevel > 0)
			{
				writer.SetOffset(indentLevel);
			}

			if (!RsbUtilities.IsNullOrEmpty(text))
			{
				writer.SetFilter(text);
			}

			if (content.Length > 0)
			{
				if (state.Inner == null)
				{
					// The parser is built on first use and cached, so repeated writes reuse it.
					state.Inner = new FormatParser(EdiHelpers.FormatAsString<object>(content, '˖', 656), options, false);
				}

				writer.SetAlias(state.Inner.EvaluateRequired(context));
			}

			// With GridTextWriter, indent 2 produces two tabs, the value, then one trailing tab.
			writer.SetOffset(1);
		}
	}
}
