/*
 * Builds an RSS 2.0 document in an output buffer and sends it in pieces. The header, the channel
 * start and the channel metadata are written once, on the first Apply, Start or Fail. Each Apply
 * then adds one rendered item, Start closes the channel, and Fail adds error elements. Every one
 * of these calls ends in SendResponse, which writes and flushes the buffered bytes and then starts
 * a fresh buffer. Finish has to run before the header is written for the operation document to be
 * included. The namespaces map records the prefixes already declared so that each one is emitted
 * only once.
 */
using System;
using System.Web;
using MelmeTro;
using nsoftware.Sys;

namespace shared30l
{
	internal sealed class RssFeedWriter : IPhaseHandler, IApplier
	{
		/// <summary>
		///		This method update the RSS 'header' with the listinfo.
		/// </summary>
		void WriteListInfo(ItemAttributes m)
		{
			// When the item is null nothing is written, so a header written from Start or Fail
			// never carries list info.
			if(m == null)
			{
				return;
			}

			this.buffer.nq("<ls:treatAs>list</ls:treatAs>\n");
			this.buffer.nq("<ls:listinfo>\n");
			StringList s = m.ListNames("*");
			for(int i = 0; i < s.nU(); i++)
			{
				string h = (string) s.y(i);
				// Only prefixed names whose prefix resolves to a namespace produce a sort entry:
				// "dc:title" with dc declared gives label "title", while "title" or an unknown
				// prefix is skipped.
				int ch = h.IndexOf(":");
				if(ch != -1)
				{
					string ns = m.GetNamespaceUri(h.Substring(0, ch));
					if(ns != null)
					{
						h = h.Substring(ch + 1);
						this.buffer.nq("<ls:sort ns=\"" + ns + "\" label=\"" + h + "\" CXMLElement=\"" + h + "\"/>\n"); 
					}
				}
			}
			this.buffer.nq("</ls:listinfo>\n");
		}

		void WriteHeader(QuerySession m, ItemAttributes r)
		{
			this.headerWritten = true;
			this.buffer.nq("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			this.buffer.nq("<rss version=\"2.0\" ");
			this.buffer.nq("xmlns:rsb=\"" + RssRequestProcessor.OpsNamespace + "\" ");
			this.buffer.nq("xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005\" ");
			this.buffer.nq("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");

			this.namespaces.MK("rsb", "xmlns:rsb=\"" + RssRequestProcessor.OpsNamespace + "\"");
			this.buffer.nq(FeedWriter.XNamespaceAttribute + " ");
			this.namespaces.MK("x", FeedWriter.XNamespaceAttribute);
			this.namespaces.MK("ls", "xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005");
			this.namespaces.MK("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");

			// The feed attributes come from the session input when none were set beforehand.
			if(feedAttributes == null && m != null)
			{
				feedAttributes = m.GetCurrentInput();
			}
			if(feedAttributes != null)
			{
				try 
				{
					feedAttributes.SetAttr("rss:generator", WebUtils.HtmlEncode(RssFeedWriter.GeneratorName));
					AttributeMap attrs = feedAttributes.GetNamespaces();
					// A feed namespace is added to the root element only if its prefix has not
					// already been recorded in namespaces.
					for(AttributeEnumerator iter = attrs.nB(); iter.nl(); )
					{
						string name = (string) iter.nU();
						string val = (string) attrs.nq(name);
						this.namespaceDecl.CreateDeclaration(name, val);
						if(this.namespaces.nq(name) == null)
						{
							this.namespaces.MK(name, this.namespaceDecl.Declaration);
							this.buffer.nq(" " + this.namespaceDecl.Declaration);
						}
					}
					this.buffer.nq(WebUtils.ApplyNamespaces(this.feedAttributes, this.namespaces, false));
				}
				catch(MelmeTro.RSBException)
				{
				}
			}
			if(r != null)
			{
				this.buffer.nq(WebUtils.ApplyNamespaces(r, this.namespaces, false));
			}
			this.buffer.nq(">");
			this.buffer.nq("<channel>\n");
			// An explicit rss:treatas attribute writes list info only when its first value is
			// "list". The attribute is then cleared so that it is not rendered again with the
			// channel metadata.
			if(this.feedAttributes != null && this.feedAttributes.GetValues("rss:treatas", false) != null)
			{
				if((this.feedAttributes.GetFirstValue("rss:treatas", false)).Equals("list", StringComparison.OrdinalIgnoreCase))
				{
					this.WriteListInfo(r);
				}
				this.feedAttributes.SetValue("rss:treatas", null);
			}
			else
			{
				this.WriteListInfo(r);
			}
			if(this.operationDocument != null)
			{
				this.buffer.nq(this.operationDocument.I()); 
			}
			if(this.feedAttributes != null)
			{
				FeedWriter ge = new FeedWriter(this.namespaces, true, this.feedAttributes);
				ge.GenerateIds = false;
				this.buffer.nq(ge.Render());
			}
			else
			{
				this.buffer.nq("<generator>" + WebUtils.HtmlEncode(RssFeedWriter.GeneratorName) + "</generator>");
			}
		}

		public void Apply(QuerySession m, ItemAttributes r)
		{

			if(!this.headerWritten)
			{
				this.WriteHeader(m, r);
				this.headerWritten = true;
			}
			// Each item is rendered against the namespaces already declared in the header.
			FeedWriter ge = new FeedWriter(this.namespaces, false, r);
			// Ids are generated unless the session's settings.cea flag is false.
			if(m != null && m.settings.cea == false)
				ge.GenerateIds = false;
			this.buffer.nq(ge.Render());
			this.SendResponse(m);
		}

		public void Start(QuerySession m)
		{
			if(!this.headerWritten)
			{
				this.WriteHeader(m, null);
				this.headerWritten = true;
			}
			this.buffer.nq("</channel>\n");
			this.buffer.nq(AuthFields.DR);
			this.SendResponse(m);
		}
		
		///		Sends the response.
		void SendResponse(QuerySession m)
		{
			try 
			{
				byte[] data = null;
				ByteStream response = this.responseStream;
				// The buffer is sent in one write to the explicit response stream, or to the
				// session's default scope when no stream is set. If neither exists, the data is
				// dropped.
				data = ArraySlicer.rs(this.buffer.h()); 
				if(response == null && m != null && m.defaultScope != null)
				{
					response = m.defaultScope;
				}
				if(response != null)
				{
					response.WriteBytes(data);
					response.Flush();
				}
				// The buffer is reset after sending, so each call sends only what was added since
				// the previous send.
				this.buffer = new OutputBuffer();
			}
			catch(System.Exception e)
			{
				// Any failure while writing is rethrown as an RSBException that carries the
				// described cause.
				throw new MelmeTro.RSBException("rsb:rss_repsonse", "Unable to write RSS to the response.The write failed because of the following error." + ServiceException.DescribeException(e));
			}
		}

		public void Fail(QuerySession m, MelmeTro.RSBException r)
		{
			string emsg = "";

			emsg += ServiceException.ExtractMessage(r);
			// If nothing has been sent yet, the error becomes the channel title and description,
			// so the client still receives a well-formed header.
			if(!this.headerWritten)
			{
				if(this.feedAttributes == null && m != null)
				{
					this.feedAttributes = m.GetCurrentInput();
				}
				this.feedAttributes.SetAttr("rss:title", "Error: " + emsg);
				this.feedAttributes.SetAttr("rss:description", "Error Code: " + MelmeTro.FeedOps.Sort.ReadErrorField(r) + " -- Error Description: " + emsg);
				this.WriteHeader(m, null);
				this.headerWritten = true;
			}
			this.buffer.nq("<rsb:ecode>" + WebUtils.HtmlEncode(MelmeTro.FeedOps.Sort.ReadErrorField(r)) + "</rsb:ecode>");
			this.buffer.nq("<rsb:emessage>" + WebUtils.HtmlEncode(emsg) + "</rsb:emessage>");
			this.SendResponse(m);
		}

		// Called back from all the generators
		public void Finish(QuerySession m)
		{
			string r;
			if(this.feedAttributes == null)
			{
				this.feedAttributes = m.GetCurrentInput();
			}
			// The _opname attribute selects an operation document from the settings table, and
			// WriteHeader emits it when one is found.
			r = this.feedAttributes.GetFirstValue("_opname", false);
			if(r != null)
			{
				this.operationDocument = (OperationDocument) m.settings.cdu.nq(r);
			}
		}

		private bool headerWritten = false;
		public ItemAttributes feedAttributes = null;
		public ByteStream responseStream = null;
		private OutputBuffer buffer = new OutputBuffer();
		private OperationDocument operationDocument = null;
		private NamespaceDeclaration namespaceDecl = new NamespaceDeclaration();
		private AttributeMap namespaces = new AttributeMap();			// Attributes -- Namespaces defined here.
		public static string GeneratorName = "MelmeTro - http://www.melmetro.example";
		public static string XmlContentType = "application/xml";
		
		/// Feed back to Log Item
		public const int LogErrorCode = 501;
	}
}
