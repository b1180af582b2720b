/*
 * Builds a feed as Atom XML in a text buffer and writes it to an output stream piece by piece. The
 * first of WriteEntry, EndFeed or WriteError to run writes the XML declaration, the opening feed
 * element with its namespace declarations and the feed-level content, then sets headerWritten so
 * later calls skip that step. Each of these calls then appends its own markup and calls
 * FlushBuffer, which turns the buffer into bytes, writes them out and starts a new buffer. The
 * namespaces table keeps a prefix that is already declared from being declared again.
 * ResolveOperation has to run before the header is written, because WriteHeader is the only place
 * operationInfo is read.
 */
using System;
using System.Collections;
using System.Data.Common;

using MelmeTro;
using MelmeTro.FeedOps;
using EltaFen;

namespace EltaFen
{
	internal sealed class AtomFeedWriter2 : EntryCollection, FeedBase
	{
		public const string ContentType = "application/atom+xml";

		public const int StatusCode = 501;

		public const string GeneratorName = "RSSBus - http://www.rssbus.com";

		/// <summary>
		/// Holds markup that has not been flushed yet. FlushBuffer replaces it with an empty buffer
		/// only after a successful write, so text stays here if the write fails.
		/// </summary>
		private TextBuffer buffer = new TextBuffer();

		private bool headerWritten = false;

		/// <summary>
		/// Feed-level item. If it is not already set, it is taken from context.PeekItem() the first
		/// time it is needed, and an item set earlier by ResolveOperation or WriteError is kept.
		/// </summary>
		private FeedData feed = null;

		/// <summary>
		/// When this is set, FlushBuffer writes here in place of context.Source.
		/// </summary>
		public StreamAdapter2 responseStream = null;

		public bool cacheEnabled = true;

		private NamespaceDeclaration declaration = new NamespaceDeclaration();

		/// <summary>
		/// Gets, through p, each prefix together with its xmlns text once that text is on the feed
		/// element. A null from X(prefix) is the test for a prefix that still needs declaring, and
		/// every FeedBuilder is given this table.
		/// </summary>
		private ArgumentTable namespaces = new ArgumentTable();

		private OperationInfo operationInfo = null;

		private void WriteHeader(BusContext context, FeedData item)
		{
			this.headerWritten = true;
			this.buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			this.buffer.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
			this.buffer.Append("");
			this.buffer.Append("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");
			this.namespaces.p("rsb", "xmlns:rsb=\"http://www.rssbus.com/ns?BeldeVio/v2/\"");
			this.buffer.Append("xmlns:x=\"http://www.rssbus.com/ns?BeldeVio/v2/anonymous/\" ");
			this.namespaces.p("x", "xmlns:x=\"http://www.rssbus.com/ns?BeldeVio/v2/anonymous/\"");
			this.namespaces.p("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");
			// The feed item is fetched only when none is held yet, so an item WriteError has
			// already given a title and description is the one rendered.
			if (context != null && this.feed == null)
			{
				this.feed = context.PeekItem();
			}
			bool flag = this.feed != null;
			if (flag)
			{
				this.feed.yP("rss:generator", ValueConverter.Q(GeneratorName));
				Hashtable feedNamespaces = this.feed.qq();
				object cursor = ValueConverter.Gm((object)feedNamespaces as ArgumentTable);
				// Each namespace the feed item carries is declared after a space, unless its
				// prefix is already in the table, as dc and x are from the lines above.
				while ((cursor as ListCursor).HasNext())
				{
					string prefix = (string)(cursor as ListCursor).Next();
					string uri = (string)((ArgumentTable)(object)feedNamespaces).X(prefix);
					this.declaration.GetDeclaration(prefix, uri);
					flag = !(this.namespaces.X(prefix) == null);
					if (!flag)
					{
						this.namespaces.p(prefix, this.declaration.Declaration);
						this.buffer.Append(EventDispatcher.JoinPair<string, string>(" ", this.declaration.Declaration, 388, 448));
					}
				}
				// Prefixes used in the feed item's names, and below those of the first entry, are
				// declared here because every prefix has to be declared before the opening tag
				// closes at the '>' that follows.
				this.WriteNamespaces(this.feed);
			}
			flag = item != null;
			if (flag)
			{
				this.WriteNamespaces(item);
			}
			this.buffer.Append(">");
			flag = this.operationInfo != null;
			if (flag)
			{
				this.buffer.Append(this.operationInfo.BuildInfoXml());
			}
			flag = this.feed != null;
			// Without a feed item, the header ends with only a generator element.
			if (!flag)
			{
				this.buffer.Append(AttributeEncoder.JoinText<string, string, string>("<generator uri=\"http://www.rssbus.com\" version=\"v2\">", ValueConverter.Q(GeneratorName), "</generator>", 'ɤ', 562));
				return;
			}
			FeedBuilder builder = new FeedBuilder(this.namespaces, true, this.feed);
			builder.isRss = true;
			builder.emitGuid = false;
			this.buffer.Append(builder.ToXmlString());
		}

		/// <summary>
		/// Goes through the list from item.yF(null, false), treating each entry as a name. For
		/// "dc:creator", IndexOfChar gives 2 and the prefix is "dc". A prefix of "rss" is never
		/// declared here, and neither is a prefix the table already has. Otherwise the URI from
		/// item.qF(prefix) is used when it is non-null. When that URI is null, the prefix is bound
		/// to the same anonymous namespace URI that x uses, so the element still has a declared
		/// prefix. A name with no colon only makes sure that x is declared.
		/// </summary>
		private void WriteNamespaces(FeedData item)
		{
			ObjectList names = (ObjectList)item.yF(null, false);
			for (int i = 0; i < names.t(); i++)
			{
				string name = (string)names.v(i);
				int colon = 0;
				bool flag = (colon = ItemFilter.IndexOfChar<string>(name, ':', 108, 102)) != -1;
				if (flag)
				{
					string prefix = ByteConverter.SubstringRange(name, 0, colon);
					flag = (S3FileService.S3Location.StringEquals<string, string>(prefix, "rss", 769, 891) || this.namespaces.X(prefix) != null);
					if (!flag)
					{
						string uri = item.qF(prefix) as string;
						flag = (uri != null);
						if (flag)
						{
							this.declaration.GetDeclaration(prefix, uri);
							this.namespaces.p(prefix, this.declaration.Declaration);
							this.buffer.Append(EventDispatcher.JoinPair<string, string>(" ", this.declaration.Declaration, 1020, 952));
						}
						else
						{
							this.namespaces.p(prefix, AttributeEncoder.JoinText<string, string, string>("xmlns:", prefix, "=\"http://www.rssbus.com/ns?BeldeVio/v2/anonymous/\"", '̖', 832));
							this.buffer.Append(AttributeEncoder.JoinText<string, string, string>(" xmlns:", prefix, "=\"http://www.rssbus.com/ns?BeldeVio/v2/anonymous/\"", 'ǃ', 405));
						}
					}
				}
				else
				{
					flag = (this.namespaces.X("x") == null);
					if (flag)
					{
						this.namespaces.p("x", "xmlns:x=\"http://www.rssbus.com/ns?BeldeVio/v2/anonymous/\"");
						this.buffer.Append(" xmlns:x=\"http://www.rssbus.com/ns?BeldeVio/v2/anonymous/\"");
					}
				}
			}
		}

		/// <summary>
		/// Writes the header on the first call, passing this entry so its prefixes reach the root
		/// element. It then renders the entry with a FeedBuilder made with false and flushes right
		/// away, so each entry goes out as soon as it is written.
		/// </summary>
		public void WriteEntry(BusContext context, FeedData item)
		{
			bool written = this.headerWritten;
			if (!written)
			{
				this.WriteHeader(context, item);
				this.headerWritten = true;
			}
			FeedBuilder builder = new FeedBuilder(this.namespaces, false, item);
			builder.isRss = true;
			this.buffer.Append(builder.ToXmlString());
			this.FlushBuffer(context);
		}

		/// <summary>
		/// If no entry was written, the header is written first without an item, so an empty feed
		/// is still a complete document.
		/// </summary>
		public void EndFeed(BusContext context)
		{
			bool written = this.headerWritten;
			if (!written)
			{
				this.WriteHeader(context, null);
				this.headerWritten = true;
			}
			this.buffer.Append("</feed>\n");
			this.FlushBuffer(context);
		}

		/// <summary>
		/// The stream is chosen in this order: responseStream if it is set, otherwise
		/// context.Source. Because of short-circuiting, context is only used when responseStream is
		/// null. If both are null, nothing is written but the buffer is still reset. Any exception
		/// is rethrown as an RSBException whose message has the original error, passed through
		/// ArchiveException.k, appended to it.
		/// </summary>
		private void FlushBuffer(BusContext context)
		{
			try
			{
				byte[] data = null;
				object output = this.responseStream;
				data = CertificateCodec.EncodeAsciiBytes(AesCounter.FormatValue<object>(this.buffer, 828, 889));
				bool flag = output is StreamAdapter2 || context.Source == null;
				if (!flag)
				{
					output = context.Source;
				}
				StreamAdapter2 stream = (StreamAdapter2)output;
				if (stream != null)
				{
					stream.Write(data);
					stream.Flush();
				}
				this.buffer = new TextBuffer();
			}
			catch (Exception ex)
			{
				throw new RSBException("rsb:atom_repsonse", EventDispatcher.JoinPair<string, string>("Unable to write an ATOM feed to the response stream.The write failed because of the following error.", ArchiveException.k(ex), 909, 969));
			}
		}

		/// <summary>
		/// If nothing has been written yet, the feed item receives rss:title and rss:description
		/// strings built from the error message through yO, and only then is the header rendered
		/// from it. The rsb:ecode and rsb:emessage elements are appended and flushed after that,
		/// and the feed element is left open.
		/// </summary>
		public void WriteError(BusContext context, RSBException error)
		{
			string text = "";
			text = EventDispatcher.JoinPair<string, string>(text, ProxyChannel.GetErrorMessage<RSBException>(error, 525, 600), 776, 844);
			bool flag = !this.headerWritten;
			if (flag)
			{
				flag = (context != null && this.feed == null);
				if (flag)
				{
					this.feed = context.PeekItem();
				}
				flag = (this.feed != null);
				if (flag)
				{
					this.feed.yO("rss:title", EventDispatcher.JoinPair<string, string>("Error code: ", ProxyChannel.GetErrorMessage<RSBException>(error, 224, 181), 170, 238));
					this.feed.yO("rss:description", EventDispatcher.JoinPair<string, string>("Error : ", ProxyChannel.GetErrorMessage<RSBException>(error, 194, 151), 207, 139));
				}
				this.WriteHeader(context, null);
				this.headerWritten = true;
			}
			this.buffer.Append("<rsb:ecode>" + ValueConverter.Q(MelmeTro.FeedOps.Union.A<RSBException>(error, 570, 634)) + "</rsb:ecode>");
			this.buffer.Append("<rsb:emessage>" + ValueConverter.Q(text) + "</rsb:emessage>");
			this.FlushBuffer(context);
		}

		/// <summary>
		/// When context.Options.I.Q() is positive, the info comes from the TemplateResult returned
		/// by m(), through v(). Otherwise, if the feed item's "_opname" value is a string, it is
		/// passed to context.Options.k.X and the result is cast to OperationInfo.
		/// </summary>
		public void ResolveOperation(BusContext context)
		{
			bool flag = this.feed == null;
			if (flag)
			{
				this.feed = context.PeekItem();
			}
			flag = (context.Options.I.Q() > 0);
			if (flag)
			{
				TemplateResult result = (TemplateResult)context.Options.I.m();
				flag = (result != null);
				if (flag)
				{
					this.operationInfo = result.v();
				}
			}
			else
			{
				object opName = this.feed.yC("_opname", false);
				flag = (opName as string != null);
				if (flag)
				{
					this.operationInfo = (OperationInfo)context.Options.k.X((string)opName);
				}
			}
		}

		internal static string ReadColumnName<T0>(T0 reader, int ordinal, char key1, short key2) where T0 : DbDataReader
		{
			return reader.GetName(ordinal);
		}
	}
}
