/*
 * Turns an info element of a script into a ServiceOperation at construction time. Its attributes
 * are sorted into six fields, assembled with the literal text of its print children into info
 * markup, and passed to the operation's Initialize. Handle only notifies the processor's listener
 * and records the element's depth, and GetResult returns the operation built earlier.
 */
using MelmeTro;

namespace App.Archiving
{
	internal sealed class InfoKeyword : IItemHandler
	{
		private ServiceOperation operation = null;
		private string description = "";
		private string title = "";
		private string keywords = "";
		/// <summary>
		/// Stays "list" unless a treatas attribute is given; every other field defaults to empty.
		/// </summary>
		private string treatAs = "list";
		private string url = "";
		private string properties = "";
		private ElementNode node;
		public InfoKeyword(ElementNode node)
		{
			this.node = node;
			ValueValidator.Validate(this.node.GetTagName());
			EntryEnumerator enumerator = this.node.Attributes.Enumerate();
			while (enumerator.MoveNext())
			{
				AttributeItem attribute = (AttributeItem)enumerator.GetCurrent();
				string text = attribute.GetName();
				string text2 = attribute.GetValue();
				// The first three checks are case-sensitive prefix tests and the last three
				// lower-case the name first. So "description" and "urlBase" match and "TreatAs" is
				// accepted, but "Title" fails every check and throws.
				if (text.StartsWith("desc"))
				{
					this.description = text2;
				}
				else if (text.StartsWith("title"))
				{
					this.title = text2;
				}
				else if (text.StartsWith("url"))
				{
					this.url = text2;
				}
				else if (text.ToLower().Equals("treatas"))
				{
					this.treatAs = text2;
				}
				else if (text.ToLower().Equals("keywords"))
				{
					this.keywords = text2;
				}
				else if (text.ToLower().StartsWith("prop"))
				{
					this.properties = text2;
				}
				else
				{
					throw new ScriptException("mirorel:info", "Attribute " + text + " is not recognized by Info keyword.", this.node);
				}
			}
			try
			{
				// Attribute values are escaped before they go into the markup.
				string str = string.Concat(new string[]
				{
					"<mirorel:info description=\"",
					System.Security.SecurityElement.Escape(this.description),
					"\" keywords=\"",
					System.Security.SecurityElement.Escape(this.keywords),
					"\" title=\"",
					System.Security.SecurityElement.Escape(this.title),
					"\" treatas=\"",
					System.Security.SecurityElement.Escape(this.treatAs),
					"\" url=\"",
					System.Security.SecurityElement.Escape(this.url),
					"\" properties=\"",
					System.Security.SecurityElement.Escape(this.properties),
					"\">"
				});
				// Only PrintElement children contribute, and each is switched to literal before
				// its text is appended; all other children are ignored.
				ColumnDefinitions children = this.node.GetChildren();
				enumerator = children.Enumerate();
				while (enumerator.MoveNext())
				{
					ElementNode child = (ElementNode)enumerator.GetCurrent();
					if (child.Keyword is PrintElement)
					{
						PrintElement print = (PrintElement)child.Keyword;
						print.isLiteral = true;
						str += print.GetText(null);
					}
				}
				str += "</mirorel:info>";
				// The operation is named after the script's file name. Markup errors raised by
				// Initialize are rethrown below as script errors tied to this element.
				this.operation = new ServiceOperation(UrlHelpers.GetFileNameFromPath(this.node.Document.FilePath));
				this.operation.Initialize(str);
			}
			catch (RSBException ex)
			{
				throw new ScriptException("mirorel:info", ex.GetMessage(), this.node);
			}
		}
		public void Handle(RequestProcessor processor)
		{
			processor.NotifyListener();
			processor.SetDepth(this.node.Depth);
		}
		public ServiceOperation GetResult()
		{
			return this.operation;
		}
		public string GetName()
		{
			return "";
		}
	}
}
