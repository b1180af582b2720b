/*
 * Writes one grid column by emitting its offset and group name through an IAliasWriter.
 */
namespace QuadeRix
{
	/// <summary>
	/// Writes a grid column.
	/// </summary>
	internal sealed class ColumnWriter : ElementWriterBase
	{
		private MacData.MacState span;

		public ColumnWriter(XPathNode node, IAliasWriter writer, string text) : base(node, writer, text)
		{
			span = new MacData.MacState();
			// A default of 1 still emits one offset when no position is set.
			span.Count = 1;
		}

		public void SetPosition(int value)
		{
			span.Count = value;
		}

		protected internal override string GetElementName()
		{
			return "Column";
		}

		protected internal override void WriteContent(ScriptContext context)
		{
			if (span.Count > 0)
			{
				writer.SetOffset(span.Count);
			}

			if (!RsbUtilities.IsNullOrEmpty(text))
			{
				writer.SetGroup(text);
			}

			// Closes the column with one separator.
			writer.SetOffset(1);
		}
	}
}
