/*
 * Streams an Atom feed: AtomFeedWriter writes a feed header with namespace declarations on the
 * first of AddItem, WriteError or WriteEnd, appends each item's XML, and sends its buffer to the
 * response after every call. ClientFlags holds the state those calls share: whether the header is
 * written, the channel, and the prefixes already declared, so that each prefix is declared once.
 * CachedFeedCall replays saved feed items from memory or disk into the script context.
 * CacheWriteStream buffers bytes and, on Commit, stores them in the ASP.NET cache or writes them
 * to a file, while CacheTeeStream copies each write to both an output stream and a cache stream.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Caching;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Feed XML builds up in writer, and WriteOutput sends and clears it after each public write
    /// call, so the response receives the feed piece by piece.
    /// </summary>
    sealed class AtomFeedWriter : IProgressHandler, IItemReporter
    {
        /// <summary>
        /// Parses with the invariant culture, so "1.5" gives 1.5 whatever the thread culture is;
        /// the two int arguments are not used, and a non-string argument becomes null through the
        /// as cast.
        /// </summary>
        internal static float ParseSingle<T0>(T0 text, int key1, int key2) where T0 : class { return float.Parse(text as string, System.Globalization.CultureInfo.InvariantCulture); }

        //Atom MIME type
        public const string ContentType = "application/atom+xml";
        
        //Error status code
        public const int ErrorStatusCode = 501;

        //Uri for generator tag.
        public const string GeneratorName = "MelmeTro - http://www.melmetro.com";

        //Writer
        private TextBuilder writer;

        //Output Provider
        public InputStream ResponseStream;

        public bool IsEnabled;
      
        //Operation info, if any
        private OperationInfo operation;
        
        //Additional Data
        private MelmeTroClient2.ClientFlags data;
        #region Private Members
        /// <summary>
        /// The rsb, x and dc prefixes are recorded in data.Namespaces as they are written, so the
        /// custom-attribute loop and WriteNamespaces do not declare them a second time.
        /// </summary>
        private void WriteHeader(ScriptContext a, ChannelInfo b) {
			this.data.HeaderWritten=true;
			writer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");writer.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");writer.Append("xmlns:rsb=\"http://www.melmetro.com/ns?BeldeVio/v2/\" ");writer.Append("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");data.Namespaces.Set("rsb","xmlns:rsb=\"http://www.melmetro.com/ns?BeldeVio/v2/\"");writer.Append("xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\" ");data.Namespaces.Set("x","xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\"");data.Namespaces.Set("dc","xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");

// The base item is taken only when no channel is set yet, since WriteError or ReadExNonRssFlag may
// already have chosen one; the direct cast throws if the item is not a ChannelInfo.
if ((a!=null)&&(this.data.Channel==null))
{
	object p=a.PeekBaseItem();data.Channel=(ChannelInfo)p;
}

if (this.data.Channel!=null)
{
this.data.Channel.AddAttribute("rss:generator",RsbUtilities.EscapeXml(GeneratorName));
// Each custom attribute name and value goes to BuildDeclaration, and its Declaration is appended
// to the open feed tag only when that name is not yet a key in Namespaces.
ObjectTable c=this.data.Channel.GetCustomAttributes() as ObjectTable;ListCursor d=RsbUtilities.GetCurrentRecord(c) as ListCursor;
while (d.HasNext())
{
string f=(string)d.Next();string h=(string)c.Get(f);data.Namespace.BuildDeclaration(f,h);if (data.Namespaces.Get(f)==null)
{
	data.Namespaces.Set(f,data.Namespace.Declaration);writer.Append(PathAndCryptoSupport.JoinPaths<string,string>(" ",data.Namespace.Declaration,663,688));
}
}

	WriteNamespaces(this.data.Channel); 
}



// The item's prefixes are declared here on the feed element, because the item's own XML is written
// only after this start tag closes.
if (b!=null)
{
	WriteNamespaces(b); 
}


// Every namespace declaration must already be appended at this point, since the start tag is
// closed here.
writer.Append(">");

// operation is set only by ReadExNonRssFlag, so that call has to come before the first write for
// its info to appear in the header.
if (operation!=null)
{
	writer.Append(operation.BuildInfoXml()); 
}

if (this.data.Channel!=null)
{
	 var j=new FeedEntryConverter(this.data.Namespaces,true,this.data.Channel);j.outputAsItem=true;j.generateIds=false;writer.Append(j.ToXml());
}
else
{
	writer.Append(TransferPump.ReplaceText<string,string,string>("<generator uri=\"http://www.melmetro.com\" version=\"v2\">",RsbUtilities.EscapeXml(GeneratorName),"</generator>",'ð','û'));
}

		}

		
		/// <summary>
		/// For a name such as "geo:lat" the prefix "geo" is taken; "rss" and prefixes already
		/// recorded are skipped. If the channel has a custom attribute "geo", its value becomes the
		/// namespace; otherwise the prefix is bound to the anonymous namespace. Names without a
		/// colon only make sure x is declared.
		/// </summary>
		private void WriteNamespaces(ChannelInfo a)
		{
			 UntypedList b=a.GetNames(null,false) as UntypedList;for(int c=0;c<b.CountItems();++c)
{

	
		string d=(string)b.GetAt(c);int f;
		
		if ((f=SocketSupport.IndexOfChar<string>(d,':',604,538))!=-1)
{
string h=TextCodec.Substring(d,0,f);if (!(TextHelper2.Matches<string,string>(h,"rss",396,443)||this.data.Namespaces.Get(h)!=null))
{
	string j=a.GetCustomAttribute(h) as string;if (j!=null)
{
	data.Namespace.BuildDeclaration(h,j);data.Namespaces.Set(h,data.Namespace.Declaration);writer.Append(PathAndCryptoSupport.JoinPaths<string,string>(" ",data.Namespace.Declaration,686,649));
}
else
{
	// The stored declaration has no leading space, but the appended one does, because it sits
	// right after the previous attribute inside the open tag.
	data.Namespaces.Set(h,TransferPump.ReplaceText<string,string,string>("xmlns:",h,"=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\"",'\u0095','\u009E'));writer.Append(TransferPump.ReplaceText<string,string,string>(" xmlns:",h,"=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\"",'ʧ','ʬ'));
}
}

}
else
{
	if (this.data.Namespaces.Get("x")==null)
{
	data.Namespaces.Set("x","xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\"");writer.Append(" xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\""); 
}
}

		
		
	}}

		/// <summary>
		/// Encodes the buffered text, writes and flushes it, and then starts a fresh buffer, so
		/// each call sends only the text added since the last successful call.
		/// </summary>
		private void WriteOutput(ScriptContext a)
		{
			try
			{
				byte[] b=DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(writer,'ɻ',573));
				object c=ResponseStream;
				// The is check is false for null, so a missing ResponseStream falls back to the
				// context's configSource.
				if (!(c is InputStream)&&(a.configSource!=null))
				{
					c=a.configSource;
				}
				if ((InputStream)c!=null)
				{
					((InputStream)c).WriteBuffer(b);((InputStream)c).Flush();
				}
				// This reset stays inside the try, so if the write fails the buffered text is kept
				// and the error is rethrown as an RSBException.
				writer=new TextBuilder();
			}
			catch (Exception d)
			{
				throw new RSBException("rsb:atom_repsonse",PathAndCryptoSupport.JoinPaths<string,string>("Unable to write an ATOM feed to the response stream.The write failed because of the following error.",ProtocolException.GetMessage(d),597,626));
			}
		}

		#endregion

		#region Main Methods


		/// <summary>
		/// Writes the header if needed, converts the item with a false flag (unlike the header's
		/// channel entry), and sends it at once.
		/// </summary>
		public void AddItem(ScriptContext a, ChannelInfo b) {
			if (!this.data.HeaderWritten)
{
	this.WriteHeader(a,b);this.data.HeaderWritten=true;
}

FeedEntryConverter c=new FeedEntryConverter(this.data.Namespaces,false,b);c.outputAsItem=true;writer.Append(c.ToXml());WriteOutput(a);

		
		
	}

		
		/// <summary>
		/// When nothing was written before, this still emits the header first, so the output is a
		/// complete feed with no entries.
		/// </summary>
		public void WriteEnd(ScriptContext a)
		{
			if (!this.data.HeaderWritten)
{
	this.WriteHeader(a,null);this.data.HeaderWritten=true; 
}
writer.Append("</feed>\n"); 
WriteOutput(a); 
		}


		/// <summary>
		/// Before the header exists, the channel's title and description are set from the
		/// exception's message so the header's channel entry carries the error. The ecode and
		/// emessage elements are XML-escaped, and the feed is not closed here, so WriteEnd is still
		/// needed for a complete document.
		/// </summary>
		public void WriteError(ScriptContext a, RSBException b) {
			string c=PathAndCryptoSupport.JoinPaths<string,string>("",TarArchiveComponent.GetExceptionMessage<RSBException>(b,739,746),369,342);

if (!this.data.HeaderWritten)
{
if ((a!=null)&&(this.data.Channel==null))
{
	this.data.Channel=a.PeekBaseItem() as ChannelInfo;
}

if (this.data.Channel!=null)
{
	this.data.Channel.SetValue("rss:title",PathAndCryptoSupport.JoinPaths<string,string>("Error code: ",TarArchiveComponent.GetExceptionMessage<RSBException>(b,660,669),18,53));this.data.Channel.SetValue("rss:description",PathAndCryptoSupport.JoinPaths<string,string>("Error : ",TarArchiveComponent.GetExceptionMessage<RSBException>(b,527,518),338,373));
}

this.WriteHeader(a,null);this.data.HeaderWritten=true;
}

writer.Append("<rsb:ecode>"+RsbUtilities.EscapeXml(ConnectionEventSink2.ComposeErrorText<RSBException>(b,431,417))+"</rsb:ecode>"); writer.Append("<rsb:emessage>"+RsbUtilities.EscapeXml(c)+"</rsb:emessage>"); WriteOutput(a); 
		}

		
		/// <summary>
		/// Chooses the operation whose info WriteHeader emits. If the Validity stack has entries,
		/// its top, cast to HelpPageBase, supplies it; otherwise the channel's "_opname" value is
		/// looked up in Operations.
		/// </summary>
		public void ReadExNonRssFlag(ScriptContext a) {

if (this.data.Channel==null)
{
	this.data.Channel=a.PeekBaseItem() as ChannelInfo;
}

if (a.Format.Validity.Depth()>0)
{
	ISyntaxVisitor b=(HelpPageBase)a.Format.Validity.Peek();if ((object)b as HelpPageBase!=null)
{
	operation=((HelpPageBase)b).GetOperationInfo();
}

}
else
{
	string c=this.data.Channel.GetValue("_opname",false) as string;if (c!=null)
{
	operation=(OperationInfo)a.Format.Operations.Get(c);
} 
}

		
			
		}
		#endregion
		#region Standard Methods

		/// <summary>
		/// ResponseStream starts as null, so callers assign it or WriteOutput falls back to the
		/// context's configSource.
		/// </summary>
		public AtomFeedWriter() {
			this.data=new MelmeTroClient2.ClientFlags();
			
			//Internal Message Writer
			writer=new TextBuilder();
			bool a=false;this.data.HeaderWritten=a;
			
			object b=null;this.data.Channel=(ChannelInfo)b;
			
			//Output Provider
			ResponseStream=null;
			
			
			IsEnabled=true;
			object c=new NamespaceDeclaration();
			this.data.Namespace=(NamespaceDeclaration)c;
			
			Hashtable d=new ObjectTable();
			this.data.Namespaces=(ObjectTable)(object)d;
			
			operation=null;
		}
		#endregion
	}

	/// <summary>
	/// ReadSoapInput returns null for any input.
	/// </summary>
	internal sealed class NullFeedSource : IItemFactory {
		/// <summary>The text a capture matched; the last two arguments are not used.</summary>
		internal static string GetCaptureValue<T0>(T0 capture, int key1, int key2) where T0 : System.Text.RegularExpressions.Capture
		{
			return capture.Value;
		}

		public ChannelInfo ReadSoapInput(ScriptContext a, IFileInfoReader b) {
			return (ChannelInfo)null;
		}
		
	}

		

	/// <summary>
	/// The line number is scope-relative: Position 42 with spareCountA 30 gives 12.
	/// </summary>
	internal class RsbScriptException : RSBException {
		
		//Guilty Node
		internal XPathNode Location=null;
		//Guilty file
		internal string FileName="";
		//Guilty line
		internal int LineNumber=0;
		
		
		/// <summary>
		/// Returns an empty string unless the node, its scope and fallbackText are all present;
		/// otherwise the File and Line pieces are passed to ConcatArgsAsString.
		/// </summary>
		private static string BuildLocationText(XPathNode a) {
			string c=""; if ((a!=null)&&(a.scope!=null)&&(a.scope.fallbackText!=null))
{
	c=MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{"\n File: ",RsbUtilities.MapVirtualPath(a.scope.fallbackText),"\n Line: ",a.Position-a.scope.spareCountA},486,'ƥ'); 
}


			return c;
				
				
		}
		internal RsbScriptException(string a, string c, XPathNode d) : base(a,c,BuildLocationText(d)) {
			
			// Without a scope, FileName stays "" and LineNumber stays 0, but Location is assigned
			// in both cases.
			if ((d!=null)&&(d.scope!=null))
{
	FileName=RsbUtilities.MapVirtualPath(d.scope.fallbackText);LineNumber=d.Position-d.scope.spareCountA;
}

Location=d; 
		
		}
		
		/// <summary>
		/// File and line come from the fields that the constructor set, not from d.
		/// </summary>
		private string BuildHtmlMessage(string a, string c, XPathNode d)
		{
		
		object f="";f=MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string,string,string,string>((string)f,"\n<br><b>Code:</b>",a,"<br>",'Ľ',281);f=MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string,string,string,string>((string)f,"\n<br><b>File: </b>",FileName,"<br>",'\u008F',171);f=MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{f as string,"\n<br><b>Line: </b>",LineNumber,"<br>"},1002,'Ω');string i=(string)f+"\n<br><b>Message: </b>"+c+"<br>";return i;
		}
	}

	internal sealed class BreakOutsideLoopException : RsbScriptException {
		public BreakOutsideLoopException(XPathNode a) : base("rsb:break","rsb:break can only be used within a loop or call.",a) {
		}

		/// <summary>
		/// Reads one pointer-sized value at the given address, which must point to readable memory;
		/// the int arguments are not used.
		/// </summary>
		internal static System.IntPtr ResolveCertHandle(System.IntPtr pointer, int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.ReadIntPtr(pointer);
		}

		/// <summary>
		/// Creates the directory and any missing parents, and does nothing if it already exists.
		/// </summary>
		internal static void EnsureDirectory<T0>(T0 path, int key1, int key2) where T0 : class
		{
			System.IO.Directory.CreateDirectory(path as string);
		}
	}


	/// <summary>
	/// Rejects attributes when it is built; when run, it ends the context's current work and leaves
	/// by throwing BreakOutsideLoopException.
	/// </summary>
	internal sealed class BreakStatement : ISyntaxVisitor {
		
		
		//Node that originated the break
		private XPathNode node;
		public BreakStatement(XPathNode a)
		{
			node=a;

			if ((a.Namespaces!=null)&&(a.Namespaces.CountItems()!=0))
{
	throw new RsbScriptException("rsb:break","rsb:break should not have any attributes.",node); 
}


		}
		public void WriteTo(ScriptContext a)
		{
			// The level is set to the node's position before the throw, so a handler that catches
			// the exception finds the context at that point.
			a.Finish();a.SetLevel(node.Position);throw new BreakOutsideLoopException(node);
		}

		
		/// <summary>
		/// Emits a field reference for the node when one exists, then a throw statement into the
		/// generated code.
		/// </summary>
		public void Compile(CodeWriter a)
		{
			
			if (node!=null)
{
	a.WriteFieldReference(node).NewLine(); 
}

a.Write("throw new RSBBreakException(null)").EndStatement(); 
		}
	}
	/// <summary>
	/// The base URL from the constructor and the name from SetContent are joined only in ReadFile,
	/// so SetContent must come first or the name is empty.
	/// </summary>
	sealed class CachedFeedCall : ITransferHandler
	{
		//Name of the feed to load from cache
		private string q;
		//Feed path location;
		private string f;

		//Base URL
		private CDataMySqlProvider.ProviderInfo s;
		
			
		public CachedFeedCall(string a) {
			s=new CDataMySqlProvider.ProviderInfo();
			q="";
			s.Value=a;
		}
		public void SetContent(string a)
		{
			q=a;
		}
		public void ReadFile(ScriptContext a, bool b)
		{
			f=PathAndCryptoSupport.JoinPaths<string,string>(s.Value,q,13,42);
			
			IItemReporter c=null;
			ArrayList d=null;
			
			if (ConnectionHandlerBase2.FindTextIndex<string,string>(f,"rsbcache://local/mem/",550,590)!=-1)
{
	d=(UntypedList)a.outputs.Get(f); 
}
else
{
	if (ConnectionHandlerBase2.FindTextIndex<string,string>(f,"rsbcache://local/disk/",238,134)!=-1)
{
	// The disk path after the prefix is decoded and read with a FeedCacheWriter in append mode
	// under PolicyAlways, and its items come from Process.
	string h=TextCodec.TailOfString(f,EncodeStream.GetStringLength<string>("rsbcache://local/disk/",926,937)); int i=FeedCacheWriter.PolicyAlways;c=new FeedCacheWriter((string)a.separators.Peek(),RsbUtilities.DecodeFormValue(h));((FeedCacheWriter)(object)c).CachePolicy=i;(c as FeedCacheWriter).CacheMode=FeedCacheWriter.ModeAppend;((FeedCacheWriter)(object)c).Process(a);d=((FeedCacheWriter)(object)c).GetItems();
}
else
{
	throw new RSBException("rsb:saved_feed","The URL specified '"+f+"', is not a valid MelmeTro saved feed URL.");
}
}

if ((UntypedList)(object)d!=null)
{
	if (((UntypedList)(object)d).CountItems()>0)
{
	// Item 0 is copied onto the top item, and each later item is copied into the same extra item,
	// cleared each time, then passed to NotifyService; with 3 items, items 1 and 2 are notified.
	// An empty list does nothing, but a null list throws.
	object j=a.PeekTopItem();object k=a.PeekExtraItem();(j as ChannelInfo).CopyFrom((ChannelInfo)((UntypedList)(object)d).PeekAt(0),true);for (int m=1;m<((UntypedList)(object)d).CountItems();++m)
{
	object p=(ChannelInfo)((UntypedList)(object)d).PeekAt(m);((ChannelInfo)k).Clear("*");((ChannelInfo)k).CopyFrom((ChannelInfo)p,true);a.NotifyService((ChannelInfo)k);
}
}

}
else
{
	throw new RSBException("rsb:saved_feed","The feed '"+f+"' is not one of the saved feeds.");
}


		}
		/// <summary>
		/// Cached calls never provide operation info.
		/// </summary>
		public OperationInfo GetInfo(ScriptContext a)
		{
			throw new RSBException("info_not_available","Info is not available for cached calls.");
		}
	}

	/// <summary>
	/// Bytes stay in memory until Commit. In cache mode (first constructor) they are inserted into
	/// HttpContext.Current.Cache, which needs a current HTTP request. In file mode (second
	/// constructor) they are written to Path through the context's "file.service".
	/// </summary>
	sealed class CacheWriteStream : InputStream
	{
		/// <summary>The first ordinal position of a text in another, or -1; the last two arguments are not used.</summary>
		internal static int CompareStrings<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).IndexOf((string)(object)value, System.StringComparison.Ordinal);
		}

		//Cache priority
		private string q;
		//Cache dependencies
		private string U;
		//cache name
		private string f;
		
		//Cache flag
		private bool l; // flag to determine cache write or not
		
		//Progressive cache stream
		private ByteBuffer6 H;

		//Cache time
		private ArchiveFileWriter.WriteState y;

		//File mode output path
		private string Path;
		/// <summary>
		/// a is the cache key, b the lifetime in minutes, c the priority text and d the
		/// comma-separated dependency paths.
		/// </summary>
		public CacheWriteStream(string a, int b, string c, string d)
		{
			H=null;
			y=new ArchiveFileWriter.WriteState();int j=0;y.Count=j;q="";this.U=null;f=null;this.l=true;object m=null;y.Source=m as ScriptContext;Path=null;





			H=new ByteBuffer6();int p=b;y.Count=p;this.U=d;f=a;q=c;
		}


		public CacheWriteStream(string a, ScriptContext b)
		{
			H=null;
			y=new ArchiveFileWriter.WriteState();int c=0;y.Count=c;q="";this.U=null;f=null;this.l=true;object d=null;y.Source=d as ScriptContext;Path=null;this.l=false;H=new ByteBuffer6();object j=b;
			y.Source=j as ScriptContext;Path=a;
		}


		
		public string GetPath()
		{
			string a=Path;return a;
		}
		
		public string GetItemKey()
		{
			object a=f;return a as string;
		}
		
		public bool IsCacheMode()
		{
			bool a=this.l;return a;
		}
			
		public void SetPath(string a)
		{
			Path=a;
		}
		public void SetItemKey(string a)
		{
			f=a;
		}
		/// <summary>
		/// "a.xml,b.xml" is split into two tokens, each resolved against the context, and the cache
		/// entry is removed when any of those files changes.
		/// </summary>
		public static CacheDependency CreateDependency(string a, ScriptContext b)
		{
			ArrayList c=RsbUtilities.SplitTokens(a,",");string[] d=new string[((UntypedList)(object)c).CountItems()];for (int j=0;j<((UntypedList)(object)c).CountItems();++j)
{
	d[j]=RsbUtilities.ResolveFullPath(b,(string)((UntypedList)(object)c).GetAt(j));
}
CacheDependency p=new CacheDependency(d);return p;
		}
		public override void Commit()
		{
		
			var a=H.ToArray();if (this.l)
{
	// In cache mode a null key means nothing is stored.
	if (f!=null)
{
	object b;b=null;if (this.U!=null)
{
	b=CreateDependency(this.U,y.Source);
}
CacheDependency i=b as CacheDependency;if (y.Count>0)
{
	// With Count 5, the entry expires five minutes after the Commit time; the priority from q is
	// used only when there is no expiration.
	Cache r=HttpContext.Current.Cache;System.DateTime p=DateTime.Now;r.Insert(f,(byte[])a,i,MelmeTro.includes.openpgpPortAdvancedForm_rst.AddTimeSpanToDate(ref p,new TimeSpan(0,y.Count,0),890,894),Cache.NoSlidingExpiration); 
}
else
{
	HttpContext.Current.Cache.Insert(f,a as byte[],b as CacheDependency,Cache.NoAbsoluteExpiration,Cache.NoSlidingExpiration,CacheKeyword.ParsePriority(q),null); 
}

}

}
else
{
	if (Path!=null)
{
	RSBFileService k=(RSBFileService)y.Source.CreateService("file.service");

try
{
InputStream c;c=(InputStream)k.OpenWrite(Path,"wf",true);c.Write((byte[])a,0,((byte[])a).Length);c.Commit();

}
catch (RSBException d)
{
// File-service failures are rethrown as IOException with the same message.
throw new IOException(d.GetMessage());
}

}

}

		
		}
		//Write with byte[]
		public override void WriteBuffer(byte[] a) {
		H.Append(a);
		}
		//Write with int
		public override void WriteByte(int a) {
		H.AppendInt(a);
		}
		
	}

		
		
	internal sealed class CacheTeeStream : InputStream
	{
		public bool CatchErrors;
		
		//Original output stream
		private InputStream q;
		
		//Cache stream
		private CacheWriteStream I;

		/// <summary>
		/// Used only to log cache write failures.
		/// </summary>
		private ScriptContext Context;
		
		public CacheTeeStream(InputStream a, CacheWriteStream b, ScriptContext c) {
			 Context=null;
			CatchErrors=true;q=null;I=null;q=a;I=b;Context=c;
			
		}
		
		public override void Commit()
		{
			
			if (q!=null)
{
	q.Commit();q=null;
}


if (I!=null)
{
	I.Commit();I=null; 
}

		
		}
		
		//Commit the cache stream and release it
		public void CloseCache()
		{
			if (I!=null)
{
	I.Commit();I=null; 
}
		
		}
		public CacheWriteStream GetCacheStream()
		{
			object a=I;return (CacheWriteStream)a;
		}
		public override void Flush()
		{
			if (q!=null)
{
	q.Flush(); 
}
if (I!=null)
{
	I.Flush(); 
}
			
		}
		//Write with byte[]
		public override void WriteBuffer(byte[] a) {
			
			
			
			if (q!=null)
{
	q.WriteBuffer(a);
}
if (I!=null)
{
	if (!CatchErrors)
{
	I.WriteBuffer(a);
}
else
{
	try
{
	I.WriteBuffer(a);
}
catch (Exception r)
{
Context.request.Write("Could not write to cache stream.",r as Exception);I=null;
}

}

}

		}
		//Write with int
		public override void WriteByte(int a) {
			
			
			if (q!=null)
{
	q.WriteByte(a); 
}
if (I!=null)
{
	if (!CatchErrors)
{
	I.WriteByte(a);
}
else
{
	try
{
	I.WriteByte(a);
}
catch (Exception r)
{
Context.request.Write("Could not write to cache stream.",r as Exception);I=null;
}

}

}

		}
	}
	

	
}
