/*
 * Renders the service document's entity set list as JSON, an object with an EntitySets array of
 * names, by overriding the base writer's hooks.
 */
namespace FormulaEngine
{
	internal sealed class JsonEntitySetWriter : AtomServiceDocumentWriter
	{

		private int collectionCount;

		public JsonEntitySetWriter()
		{
			this.collectionCount = 0;
		}

		protected internal override void WriteServiceStart(string name, string url)
		{
			outputBuffer.Append("{\r\n");
			outputBuffer.Append("");
			outputBuffer.Append("\"EntitySets\" : [\r\n");
		}

		/// <summary>
		/// Null names are skipped, and collectionCount puts a comma before every name after the
		/// first, so A and B give "A", "B".
		/// </summary>
		protected internal override void WriteCollectionElement(string name)
		{
			if (name != null)
			{
				if (this.collectionCount > 0)
				{
					outputBuffer.Append(", ");
				}
				outputBuffer.Append("\"").Append(JsonHelper.EscapeJson(name)).Append("\"");
				this.collectionCount++;
			}
		}

		protected internal override void WriteServiceEnd()
		{
			outputBuffer.Append("\r\n]");
			outputBuffer.Append("\r\n}");
			outputBuffer.Append("\r\n}");
		}

		protected internal override string GetContentType()
		{
			string result = "application/json;charset=utf-8";
			return result;
		}

		protected internal override string GetDataServiceVersion()
		{
			string result = "2.0";
			return result;
		}
	}
}
