/*
 * Holds one named entry: PropertyEntry records keyed by GetKey, content text built up with
 * AppendText, and separate text, tag and label strings with a dirty flag. Build hands text, the
 * content and tag to TransferPump.ReplaceText, and Lookup reads a property's content.
 */
namespace QuadeRix
{
	internal sealed class TextEntry
	{
		private string text;

		private bool dirty;

		private string name;

		private SafeDictionary<string, PropertyEntry> properties;

		private TextBuffer3 content;

		private string tag;

		private string label;

		public TextEntry(string name)
		{
			// name is first set to "" and then replaced by the argument.
			this.name = "";
			this.properties = new SafeDictionary<string, PropertyEntry>();
			this.content = new TextBuffer3();
			this.text = "";
			this.tag = "";
			this.label = "";
			this.dirty = false;
			this.name = name;
		}

		public bool IsDirty()
		{
			return this.dirty;
		}

		public void SetDirty(bool value)
		{
			this.dirty = value;
		}

		public void AddRecords(ElementList records)
		{
			for (int i = 0; i < records.GetCount(); i++)
			{
				PropertyEntry entry = (PropertyEntry)records.GetItem(i);
				// Records are stored under GetKey, so later records in the list are set after
				// earlier ones with the same key.
				this.properties.SetItem(entry.GetKey(), entry);
			}
		}

		public void AppendText(string value)
		{
			this.content.AppendString(value);
		}

		public void SetText(string value)
		{
			this.text = value;
		}

		public void SetTag(string value)
		{
			this.tag = value;
		}

		public string GetLabel()
		{
			return this.label;
		}

		public void SetLabel(string value)
		{
			this.label = value;
		}

		public string GetContent()
		{
			return this.content.ToText();
		}

		public string Build()
		{
			return TransferPump.ReplaceText<string, string, string>(this.text, this.GetContent(), this.tag, 'ͯ', 'ͤ');
		}

		public string Lookup(string key)
		{
			// A missing key gives "" rather than null.
			if (this.properties.ContainsKey(key))
			{
				return this.properties.GetItem(key).GetContent();
			}
			return "";
		}
	}
}
