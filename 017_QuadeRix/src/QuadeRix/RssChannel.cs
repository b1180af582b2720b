/*
 * Models an RSS channel as an RssElement named "channel" whose fields live as child elements
 * addressed by path strings, read through the base GetPathValue and written through SetPathValue.
 * Image and text-input fields are stored as flat children whose names carry an "image/" or
 * "textInput/" prefix. WriteImage and WriteTextInput turn those children back into nested blocks,
 * but only when every required part is present. Construction runs Reset, which empties the element
 * and stores generator and docs defaults, then stores the title and description, so even a default
 * channel starts with those four children.
 */
using System;

namespace QuadeRix
{
	internal sealed class RssChannel : RssElement
	{
		/// <summary>
		/// Text before "@" names the child element and text after it names an attribute of that
		/// child, so "category@domain" reads the domain attribute of the category child.
		/// </summary>
		private const string CategoryTag = "category",
			CategoryDomainTag = "category@domain",
			CopyrightTag = "copyright",
			DescriptionTag = "description",
			DocsTag = "docs",
			GeneratorTag = "generator",
			ImageDescriptionTag = "image/description",
			ImageHeightTag = "image/height",
			ImageLinkTag = "image/link",
			ImageTitleTag = "image/title",
			ImageUrlTag = "image/url",
			ImageWidthTag = "image/width",
			LanguageTag = "language",
			LastBuildDateTag = "lastBuildDate",
			LinkTag = "link",
			ManagingEditorTag = "managingEditor",
			PubDateTag = "pubDate",
			SkipDaysTag = "skipDays",
			SkipHoursTag = "skipHours",
			TextInputDescriptionTag = "textInput/description",
			TextInputLinkTag = "textInput/link",
			TextInputNameTag = "textInput/name",
			TextInputTitleTag = "textInput/title",
			TitleTag = "title",
			TtlTag = "ttl",
			WebMasterTag = "webMaster";

		/// <summary>
		/// Empty strings still create the title and description children.
		/// </summary>
		public RssChannel() : this("", "")
		{
		}

		public RssChannel(string title, string description): base("channel", "")
		{
			// Reset runs first because it clears every child; the title and description stored
			// afterwards survive it.
			this.Reset();
			this.Modified = true;
			this.SetTitle(title);
			this.SetDescription(description);
		}

		public override void Reset()
		{
			// The base reset empties children, attributes and extras, so the defaults below are
			// always added to an empty channel as ordinary children.
			base.Reset();
			this.SetGenerator("IP*Works! Version 8.0 RSS Component");
			this.SetDocs("http://backend.userland.com/rss2");
		}

		public string GetCategory()
		{
			// Getters return "" when the child is missing. The base call is needed because this
			// class declares its own GetPathValue(string), which stores a value.
			Object a = ((Object)base.GetPathValue(CategoryTag));
			return a as string;
		}

		public string GetCategoryDomain()
		{
			// Returns "" when no category child exists, but null when that child exists without a
			// domain attribute.
			Object a = ((Object)base.GetPathValue("category@domain"));
			return a as string;
		}
		public string IsEmpty()
		{
			Object a = ((Object)base.GetPathValue(CopyrightTag));
			return a as string;
		}

		public string GetDescription()
		{
			Object a = ((Object)base.GetPathValue(DescriptionTag));
			return a as string;
		}


		/// <summary>
		/// Returns the docs child's text. It hides rather than overrides RssElement.GetIndent, so
		/// callers holding an RssElement reference get the integer indent.
		/// </summary>
		public string GetIndent()
		{
			Object a = ((Object)base.GetPathValue(DocsTag));
			return a as string;
		}

		/// <summary>
		/// Returns the generator child's text. It hides RssElement.GetName, so code holding an
		/// RssElement reference, such as FindChild, still gets the element name.
		/// </summary>
		public string GetName()
		{
			Object a = ((Object)base.GetPathValue(GeneratorTag));
			return a as string;
		}

		public string GetImageDescription()
		{
			Object a = ((Object)base.GetPathValue(ImageDescriptionTag));
			return a as string;
		}
		
		/// <summary>
		/// Returns the image height child's text and hides RssElement.GetValue; WriteImage calls
		/// this version when it writes the height tag.
		/// </summary>
		public string GetValue()
		{
			System.Object a = ((System.Object)base.GetPathValue(ImageHeightTag));
			return a as string;
		}

		public string GetImageLink()
		{
			Object a = ((Object)base.GetPathValue(ImageLinkTag));
			return a as string;
		}

		public string GetImageTitle()
		{
			Object a = ((Object)base.GetPathValue(ImageTitleTag));
			return a as string;
		}

		public string GetImageUrl()
		{
			Object a = ((Object)base.GetPathValue(ImageUrlTag));
			return a as string;
		}

		public string GetImageWidth()
		{			
			Object a = ((Object)base.GetPathValue(ImageWidthTag));
			return a as string;			
		}
		
		public string GetLanguage()
		{
			Object a = ((Object)base.GetPathValue(LanguageTag));
			return a as string;
		}

		public string GetLastBuildDate()
		{
			Object a = base.GetPathValue(LastBuildDateTag);
			return a as string;
		}

		public string GetLink()
		{
			Object a = ((Object)base.GetPathValue(LinkTag));
			return a as string;
		}

		public string GetManagingEditor()
		{
			Object a = base.GetPathValue(ManagingEditorTag);
			return a as string;
		}

		public string GetPubDate()
		{
			Object a = ((Object)base.GetPathValue(PubDateTag));
			return a as string;
		}

		public string GetSkipDays()
		{
			Object a = ((Object)base.GetPathValue(SkipDaysTag));
			return a as string;
		}

		public string GetSkipHours()
		{
			Object a = ((Object)base.GetPathValue(SkipHoursTag));
			return a as string;
		}

		public string GetTextInputDescription()
		{
			Object a = ((Object)base.GetPathValue(TextInputDescriptionTag));
			return a as string;
		}

		public string GetTextInputLink()
		{
			Object a = ((Object)base.GetPathValue(TextInputLinkTag));
			return a as string;
		}

		public string GetTextInputName()
		{
			Object a = ((Object)base.GetPathValue(TextInputNameTag));
			return a as string;
		}

		public string GetTextInputTitle()
		{
			Object a = ((Object)base.GetPathValue(TextInputTitleTag));
			return a as string;
		}

		public string GetTitle()
		{
			Object a = ((Object)base.GetPathValue(TitleTag));
			return a as string;
		}

		public string GetTtl()
		{
			object a = ((Object)base.GetPathValue(TtlTag));
			return a as string;
		}


		public string GetWebMaster()
		{
			Object a = ((Object)base.GetPathValue(WebMasterTag));
			return a as string;
		}

		public void SetCategory(string value)
		{
			this.SetPathValue(CategoryTag, value);
		}


		public void SetCategoryDomain(string value)
		{
			this.SetPathValue("category@domain", value);				
		}

		public void SetCopyright(string value)
		{
			this.SetPathValue(CopyrightTag, value);
		}

		public void SetDescription(string value)
		{
			this.SetPathValue(DescriptionTag, value);
		}

		public void SetDocs(string value)
		{
			this.SetPathValue(DocsTag, value);
		}

		public void SetGenerator(string value)
		{
			this.SetPathValue(GeneratorTag, value);
		}

		public void SetImageDescription(string value)
		{
			this.SetPathValue(ImageDescriptionTag, value);
		}
		
		public void SetImageHeight(string value)
		{
			this.SetPathValue(ImageHeightTag, value);
		}

		public void SetImageLink(string value)
		{
			this.SetPathValue(ImageLinkTag, value);
		}
		
		public void SetImageTitle(string value)
		{
			this.SetPathValue(ImageTitleTag, value);
		}

		/// <summary>
		/// Stores value as the image URL. It hides the inherited lookup of the same signature,
		/// which is why the getters above go through base.
		/// </summary>
		public void GetPathValue(string value)
		{
			this.SetPathValue(ImageUrlTag, value);
		}
		
		public void SetImageWidth(string value)
		{
			this.SetPathValue(ImageWidthTag, value);
		}

		public void SetLanguage(string value)
		{
			this.SetPathValue(LanguageTag, value);
		}
		
		public void SetLastBuildDate(string value)
		{
			this.SetPathValue(LastBuildDateTag, value);
		}

		public void SetLink(string value)
		{
			this.SetPathValue(LinkTag, value);
		}

		public void SetManagingEditor(string value)
		{
			this.SetPathValue(ManagingEditorTag, value);
		}

		public void SetPubDate(string value)
		{
			this.SetPathValue(PubDateTag, value);
		}

		public void SetSkipDays(string value)
		{
			this.SetPathValue(SkipDaysTag, value);
		}
		public void SetSkipHours(string value)
		{
			this.SetPathValue(SkipHoursTag, value);
		}

		public void SetTextInputDescription(string value)
		{
			this.SetPathValue(TextInputDescriptionTag, value);
		}
		
		public void SetTextInputLink(string value)
		{
			this.SetPathValue(TextInputLinkTag, value);
		}

		public void SetTextInputName(string value)
		{
			this.SetPathValue(TextInputNameTag, value);
		}

		public void SetTextInputTitle(string value)
		{
			this.SetPathValue(TextInputTitleTag, value);
		}
		
		public void SetTitle(string value)
		{
			this.SetPathValue(TitleTag, value);
		}

		public void SetTtl(string value)
		{
			this.SetPathValue(TtlTag, value);
		}

		public void SetWebMaster(string value)
		{
			this.SetPathValue(WebMasterTag, value);
		}
		
		/// <summary>
		/// Nothing is written unless title, URL and link are all non-empty. Description, height and
		/// width are each added only when non-empty, and every value passes through EscapeText.
		/// </summary>
		public void WriteImage(TextBuffer3 output)
		{
			if((this.GetImageTitle().Length == 0) || ((this.GetImageUrl().Length == 0) || ((this.GetImageLink().Length == 0))))
				return;
			output.AppendString("<image>\r\n<title>" + EscapeText(this.GetImageTitle()) + "</title>\r\n");
			output.AppendString("<url>" + EscapeText(this.GetImageUrl()) + "</url>\r\n");
			output.AppendString("<link>" + EscapeText(this.GetImageLink()) + "</link>\r\n");
			if(this.GetImageDescription().Length > 0)
				output.AppendString("<description>" + EscapeText(this.GetImageDescription()) + "</description>\r\n");
			if(this.GetValue().Length > 0)
				output.AppendString("<height>" + EscapeText(this.GetValue()) + "</height>\r\n");
			if(this.GetImageWidth().Length > 0)
				output.AppendString("<width>" + EscapeText(this.GetImageWidth()) + "</width>\r\n");
			output.AppendString("</image>\r\n");
		}
		
		public void WriteTextInput(TextBuffer3 output)
		{
			// All four text-input fields must be non-empty, otherwise the block is left out
			// entirely; the tag written is lowercase textinput.
			if((this.GetTextInputDescription().Length == 0)  || ((this.GetTextInputLink().Length == 0) || ((this.GetTextInputName().Length == 0) || ((this.GetTextInputTitle().Length == 0)))))
				return;
			output.AppendString("<textinput>\r\n<description>" + EscapeText(this.GetTextInputDescription()) + "</description>\r\n");
			output.AppendString("<link>" + EscapeText(this.GetTextInputLink()) + "</link>\r\n");
			output.AppendString("<name>" + EscapeText(this.GetTextInputName()) + "</name>\r\n");
			output.AppendString("<title>" + EscapeText(this.GetTextInputTitle()) + "</title>\r\n</textinput>\r\n");
		}

		private static string EscapeText(string text)
		{
			// A missing value is written as empty text; otherwise SecurityElement.Escape replaces
			// the XML special characters.
			if(text == null)
				return "";
			return System.Security.SecurityElement.Escape(text);
		}

		public override object Clone() {

			object copy;

			// The default children of the fresh channel are cleared before the children are
			// copied. Elements that cannot be cloned are shared by reference.
			RssChannel channel = new RssChannel();
			channel.Clear();
			
			// Only the child list is copied; this channel's attributes and extras are not carried
			// over.
			for ( int index = 0; (index < GetCount()); index++ ) {
				{
					if((GetAt(index) is ICloneable)) {
						channel.Add(((ICloneable)(((RssElement)(GetAt(index))))).Clone());
						continue;
					}
				}
				channel.Add(((RssElement)(GetAt(index))));
			}
			copy = ((RssChannel)(channel));
			return ((RssChannel)(copy));
		}
	}
}
