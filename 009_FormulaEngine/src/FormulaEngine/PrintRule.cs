using MelmeTro;

using System;
using System.Data;
using System.Text;

namespace FormulaEngine {
/**
 * <strong>PrintRule</strong> is a wrapper class of metadata about a rsb:print tag.
 */
internal sealed class PrintRule : ElementHandlerBase {
	/** The parser for the text, created on first use. */
	private FormatParser textParser = null;
	/** Reference to the script node. */
	private XmlNode node = null;
	/** The text to print. */
	private TextBuilder text = new TextBuilder();
	/** Whether the text is printed as is. */
	internal bool IsLiteral = false;
	/** Whether the text is also written to the response. */
	internal bool PrintToFeed = false;

	/**
	 * Creates a new PrintRule instance.
	 * @param element
	 */
	public PrintRule(XmlNode element) : base() {
		node = element;
		this.text.Append(node.textBuffer);

		ArrayListCursor cursor = node.attributes.CreateCursor();

		while (cursor.IsAtEnd()) {
			XmlAttribute2 attribute = (XmlAttribute2) cursor.NextItem();
			string name = attribute.GetLocalName();
			string value = attribute.GetValue();
			if (TextHelper.EqualsIgnoreCase(name, "printtofeed")) {
				this.PrintToFeed = value.ToLower().Equals("true");
			} else if (TextHelper.EqualsIgnoreCase(name, "literal")) {
				IsLiteral = value.ToLower().Equals("true");
			} else {
				throw new LocatedScriptException("rsb:print", "Unknown attribute \"" + name + "\".", node);
			}
		}
	}

	public string Describe() {
		string result = "";
		return result;
	}

	internal void Append(string value) {
		this.text.Append(value);
	}

	/**
	 * Writes the text to the parent stream and, if requested, to the response.
	 * @param context The feed context.
	 */
	public void Apply(FeedContext context) {
		context.ExecuteDeferred();
		context.SetPosition(node.ordinal);
		try {
			byte[] bytes = this.GetBytes(context);
			StreamWrapper3 stream = context.GetParentStream();
			if (stream != null) {
				stream.Write(bytes);
			}
			if (this.PrintToFeed) {
				if (context.ResponseStream != null) {
					context.ResponseStream.Write(bytes);
				}
			}
		}
		catch (Exception ex) {
			throw new LocatedScriptException("rsb:print", CodedException.GetExceptionMessage(ex), node);
		}
	}

	internal byte[] GetBytes(FeedContext context) {
		byte[] bytes = TextConverter.StringToUtf8Bytes(this.GetText(context));
		return bytes;
	}

	internal string GetText(FeedContext context) {
		string result = "";
		if (IsLiteral) {
			result = this.text.Text();
		} else {
			if (textParser == null) {
				textParser = new FormatParser(this.text.Text(), node, false);
			}
			result = textParser.Evaluate(context);
		}
		return result;
	}
}
}
