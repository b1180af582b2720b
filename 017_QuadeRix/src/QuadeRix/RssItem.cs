/*
 * Represents an RSS item: an RssElement named "item" whose fields are child elements and
 * attributes reached by path strings, plus free-form content written after the children. CachedXml
 * holds the item's XML and is built from the source text when the item is parsed or loaded.
 * GetRenderedXml rewrites that cache through WriteTo only while Modified is set. The permalink
 * flag backs the guid's isPermaLink attribute, and the guid setters keep the two in step.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class RssItem : RssElement
	{
		public const string TitleTag = "title",
			DescriptionTag = "description",
			LinkTag = "link",
			AuthorTag = "author",
			CommentsTag = "comments",
			PubDateTag = "pubDate",
			SourceTag = "source",
			SourceUrlTag = "source@url",
			CategoryTag = "category",
			CategoryDomainTag = "category@domain",
			GuidTag = "guid",
			GuidIsPermaLinkTag = "guid@isPermaLink",
			EnclosureLengthTag = "enclosure@length",
			EnclosureTypeTag = "enclosure@type",
			EnclosureUrlTag = "enclosure@url";

		private string content;
		/// <summary>
		/// Last known permalink setting; it starts true and is read or updated by the guid methods.
		/// </summary>
		private PdfDocument.PdfFlags permaLink;

		public RssItem() : this("", "", "")
		{
		}

		public RssItem(string title, string description) : this(title, description, "")
		{			
		}

		/// <summary>
		/// Title, description and link children are created even for empty strings, and Modified
		/// starts true so the first GetRenderedXml renders.
		/// </summary>
		public RssItem(string title, string description, string link): base("item", "")
		{
			this.permaLink = new PdfDocument.PdfFlags();
			this.CachedXml = "";
			this.content = "";
			this.permaLink.enabled = true;
			this.Modified = true;
			this.SetTitle(title);
			this.SetDescription(description);
			this.SetLink(link);			
		}

		internal RssItem(XmlParser parser, XmlNode node, bool deep) : base(parser, node, deep)
		{
			this.permaLink = new PdfDocument.PdfFlags();
			this.CachedXml = "";
			this.content = "";
			this.permaLink.enabled = true;
			// Every attribute of the node is written as a namespace declaration: a named one as
			// xmlns:name="value", e.g. xmlns:dc="v" for name dc, and an unnamed one as
			// xmlns="value"; values are copied unescaped.
			Object buffer = new TextBuffer3("<item");
			ArrayList attributes = (node).attributes;
			for(int index = 0; index < ((ElementList)(attributes)).GetCount(); index++)
			{
				EdiNodeBase attribute = ((XmlAttribute)(((ElementList)(attributes)).GetAt(index)));

				if((((XmlAttribute)(attribute)).GetName().Length > 0))
					((TextBuffer3)(buffer)).AppendString( " xmlns:" + ((XmlAttribute)(attribute)).GetName() + "=\"" + ((XmlAttribute)(attribute)).GetValue() + "\"");
				else
					((TextBuffer3)(buffer)).AppendString( " xmlns=\"" + ((XmlAttribute)(attribute)).GetValue() + "\"");
			}
			((TextBuffer3)(buffer)).AppendString(">" + parser.GetTextRange(node.endOffset, node.version) + "</item>");
			// Modified stays false from the base constructor, so GetRenderedXml returns this
			// source text until a setter runs.
			this.CachedXml = ((TextBuffer3)(buffer)).ToText();
		}

		public string GetRenderedXml()
		{
			if((this.Modified == true))
			{
				Object buffer = new TextBuffer3();
				// WriteTo clears Modified, so later calls reuse the cache until the next change.
				this.WriteTo(((TextBuffer3)(buffer)));
				this.CachedXml = ((TextBuffer3)(buffer)).ToText();
			}

			return this.CachedXml;
		}

		public void LoadXml(string xml)
		{
			// Reset clears all children and attributes and, because the name is item, the name
			// too.
			this.Reset();
			Object parser = new XmlParser(this, new object());
			((XmlParser)(parser)).Parse(xml, true);
			object root = (((XmlParser)(parser)).rootNode);

			// The root is read shallow for its own name and text; each child is then read deep, so
			// its inner markup is kept as that child's text.
			this.ReadFrom(((XmlParser)(parser)), ((XmlNode)(root)), false);
			for(EdiNodeBase child = ((XmlNode)(root)).GetOsMajorVersion(); ((XmlNode)(child)) != null; child = ((XmlNode)(child)).GetNextSibling())
			{
				ElementList element = new RssElement(((XmlParser)(parser)), ((XmlNode)(child)), true);
				if((((element) as RssElement) != null))
					this.Add(((RssElement)(element)));
			}
			// The cache is the input itself rather than a re-rendering.
			this.CachedXml = xml;
			this.Modified = false;
		}
		
		public string GetAuthor()
		{
			Object a = ((Object)(this.GetPathValue(AuthorTag)));
			return a as string;
		}

		public string GetCategory()
		{
			Object a = ((Object)(this.GetPathValue(CategoryTag)));
			return a as string;
		}

		public string GetCategoryDomain()
		{
			Object a = ((Object)(base.GetPathValue(CategoryDomainTag)));
			return a as string;
		}

		public string GetComments()
		{			
			Object a = ((Object)(this.GetPathValue(CommentsTag)));
			return a as string;
		}

		public string GetDescription()
		{
			Object a = ((Object)(this.GetPathValue(DescriptionTag)));
			return a as string;
		}

		public string GetEnclosureLength()
		{
			Object a = ((Object)(base.GetPathValue(EnclosureLengthTag)));
			return a as string;
		}

		public string GetEnclosureType()
		{
			Object a = ((Object)(this.GetPathValue(EnclosureTypeTag)));
			return a as string;
		}

		public string GetEnclosureUrl()
		{
			object a = base.GetPathValue(EnclosureUrlTag);
			return a as string;
		}

		public string GetGuid()
		{
			Object a = ((Object)(this.GetPathValue(GuidTag)));
			return a as string;
		}

		public bool IsGuidPermaLink()
		{
			// When the attribute holds text, the flag becomes whether it matches "true"; otherwise
			// the last stored flag, true by default, is returned.
			if((this.GetPathValue(GuidIsPermaLinkTag).Length > 0))
				this.permaLink.enabled = TextHelper2.Matches(this.GetPathValue(GuidIsPermaLinkTag), "true", 181, 130);
			return (this.permaLink.enabled == true);
		}

		public string GetLink()
		{
			Object a = ((Object)(this.GetPathValue(LinkTag)));
			return a as string;
		}
		
		public string GetPubDate()
		{
			Object a = ((Object)(this.GetPathValue(PubDateTag)));
			return a as string;
		}

		public string GetSource()
		{
			Object a = ((Object)(this.GetPathValue(SourceTag)));
			return a as string;
		}

		public string GetSourceUrl()
		{
			Object a = ((Object)(this.GetPathValue(SourceUrlTag)));
			return a as string;
		}
		public string GetTitle()
		{
			Object a = this.GetPathValue(TitleTag);
			return a as string;
		}

		public void SetAuthor(string value)
		{
			this.SetPathValue(AuthorTag, value);
		}

		public void SetCategory(string value)
		{
			this.SetPathValue(CategoryTag, value);
		}

		public void SetCategoryDomain(string value)
		{
			this.SetPathValue(CategoryDomainTag, value);
		}

		public void SetComments(string value)
		{
			this.SetPathValue(CommentsTag, value);
		}

		public void SetDescription(string value)
		{
			this.SetPathValue(DescriptionTag, value);
		}

		public void SetEnclosureLength(string value)
		{
			this.SetPathValue(EnclosureLengthTag, value);
		}
		/// <summary>
		/// Stores value as the enclosure type. It hides RssElement.FindChild, which base lookups
		/// such as GetPathValue still call.
		/// </summary>
		public void FindChild(string value)
		{
			this.SetPathValue(EnclosureTypeTag, value);
		}

		public void SetEnclosureUrl(string value)
		{
			this.SetPathValue(EnclosureUrlTag, value);
		}

		public void SetGuid(string value)
		{
			this.SetPathValue(GuidTag, value);
			// An empty guid leaves an empty isPermaLink attribute; otherwise the current flag is
			// written as "true" or "false".
			if((value.Length == 0))
				this.SetPathValue(GuidIsPermaLinkTag, "");
			else
				this.SetPathValue(GuidIsPermaLinkTag, (this.permaLink.enabled == true ? "true" : "false"));
		}

		public void SetGuidIsPermaLink(bool isPermaLink)
		{
			this.permaLink.enabled = isPermaLink;
			// The attribute is written only when a guid exists; otherwise only the flag changes,
			// and SetGuid applies it later.
			if((this.GetGuid().Length > 0))
				this.SetPathValue(GuidIsPermaLinkTag, (isPermaLink == true ? "true" : "false"));
		}

		public void SetLink(string value)
		{
			this.SetPathValue(LinkTag, value);
		}

		public void SetPubDate(string value)
		{
			this.SetPathValue(PubDateTag, value);
		}

		public void SetSource(string value)
		{
			this.SetPathValue(SourceTag, value);
		}
	
		public void SetSourceUrl(string value)
		{
			this.SetPathValue(SourceUrlTag, value);
		}

		public void SetTitle(string value)
		{
			this.SetPathValue(TitleTag, value);
		}

		public void SetContent(string value)
		{
			this.content = value;
			this.Modified = true;				
		}

		public override object Clone() {

			object copy;
		
			// The default title, description and link children of the copy are cleared before
			// cloned children are appended.
			RssItem item = new RssItem();
			item.Clear();
			for ( int index = 0; (index < GetCount()); index++  ) {
				
				if((GetAt(index) is ICloneable)) {

					item.Add(((ICloneable)(((RssElement)(this.GetAt(index))))).Clone());
					continue;
				}
					
				item.Add(((RssElement)(this.GetAt(index))));
			}
			// SetContent also marks the copy Modified, so it renders fresh rather than reusing
			// CachedXml; the permalink flag starts at the copy's own default.
			item.SetContent(this.content);
			copy = ((RssItem)(item));

			return ((RssItem)(copy));
		}

		public override void WriteBody(TextBuffer3 output)
		{
			base.WriteBody(output);
			// Content goes out unescaped after the children, followed by CRLF.
			if((this.content.Length > 0))
				output.AppendString(this.content + "\r\n");
		}
	}
}
