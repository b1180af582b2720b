/*
 * Turns feed items and print statements into bytes written to a request's output, and finds public
 * methods by name for a call. HtmlPageWriter renders a mobile HTML page in three steps:
 * WriteHeader, WriteItem for each item, then WriteFooter. List entries collect in state.rows and
 * are flushed as they are made, while each item's detail page waits in state.headers until the
 * footer. XmlFeedWriter passes the feed start, each item and the feed end through a formatter and
 * flushes each non-empty piece. ForwardingWriter hands every FeedData call to an item popped from
 * the context. PrintStatement renders its text, either literally or through a cached Formatter,
 * and writes the bytes to the current scope and optionally to the feed.
 */
using System;
using MelmeTro;
using System.Collections;
using System.Collections.Generic;

namespace EltaFen{
	/// <summary>
	/// Looks up a public method on TargetType by name and argument count, caching each hit in
	/// methodCache.
	/// </summary>
	internal class MethodResolver{

	/// <summary>
	/// The format is used only when T is a string; any other class gives null through the as cast,
	/// and ToString(null) then uses the general format. keyA and keyB are ignored.
	/// </summary>
	internal static string FormatValue< T     > (ref  ushort value,T format, char keyA, char keyB)	where T: class {
		return value.ToString(format as string);
	}
	public Type TargetType;
	/// <summary>
	/// Returns the result of DbDataReader.NextResult, so it is true only while the reader has moved
	/// onto a further result set. keyA and keyB play no part.
	/// </summary>
	public String Name;internal static bool AdvanceResult< T>(T reader, char keyA, char keyB) where T: System.Data.Common.DbDataReader{
		return reader.NextResult();
	}
	/// <summary>
	/// Created on the first FindMethod call and keyed by "name:argcount", so overloads with the
	/// same name and count share one entry.
	/// </summary>
	private ArgumentTable methodCache = null;
	public String Endpoint;
	/// <summary>
	/// Scans TargetType.GetMethods in order and returns the first method whose name matches
	/// exactly, case included. Its parameter count must equal args.Length, or be one more with a
	/// leading RSBContext parameter. For example, FindMethod("Run", two args) builds the key
	/// "Run:2" and would accept Run(RSBContext, a, b). Only hits are cached, so a name that matches
	/// nothing is scanned again on each call. A null args throws when its Length is read.
	/// </summary>
	public System.Reflection.MethodInfo FindMethod(String name, String[] args){
	if(methodCache == null) methodCache = new ArgumentTable();
	if(TargetType == null) return null;
	object key = string.Concat((object)name, ":", (object)args.Length);
	if(methodCache.ContainsKey((string) key)) return (System.Reflection.MethodInfo) methodCache[(string)key];
	Array methods = TargetType.GetMethods();
	 for(int  index = 0 ; index < (  (Array) methods).Length; index++)  { 
		    object method = (System.Reflection.MethodInfo)((Array) methods).GetValue(index);
		if(((System.Reflection.MethodInfo) method).Name.Equals(name) == true)
		{  Array parameters = ((System.Reflection.MethodInfo) method).GetParameters();
		// Short-circuiting matters here: parameter 0 is read only when the count is args.Length +
		// 1, so that parameter always exists.
		if(((Array) parameters).Length == args.Length || (((Array) parameters).Length == args.Length + 1 && ( (( (System.Reflection.ParameterInfo)((Array) parameters).GetValue(0)).ParameterType) == typeof(MelmeTro.RSBContext))))
			{ methodCache.Add( (string) key, (System.Reflection.MethodInfo) method);
			return (System.Reflection.MethodInfo) method;
		}
		}
	}
	// No match returns null and leaves the cache unchanged.
	return null;
	}
	}
	}

namespace EltaFen{
	/// <summary>
	/// Writes feed items as a mobile HTML page. Each item is a list row that links to its own page;
	/// those pages come after the list because they are kept in state.headers until WriteFooter.
	/// </summary>
	internal   sealed  class HtmlPageWriter:  IResponseWriter,  IItemContainer { 
 		/// <summary>
 		/// errorBuffer holds markup from WriteError until the footer. state.rows is the text
 		/// waiting for the next Flush. state.headers builds the per-item pages. state.count is the
 		/// next item number.
 		/// </summary>
 		private const string JQueryScriptUrl =  "http://code.jquery.com/jquery-1.4.4.min.js";  private const string JQueryMobileScriptUrl =  "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.js";  private const string JQueryMobileStyleUrl =  "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.css";  private TextBuffer errorBuffer;  private FeedData requestItem;  private OperationInfo operation;  private bool nonRssOnly;  private    CsvResponseWriter.ResponseState state;

/// <summary>
/// Sets up the page before any item is written. The ex_non_rss option turns on nonRssOnly, and the
/// request item is taken from the context unless one is already held. The page title comes from the
/// operation found here.
/// </summary>
public void WriteHeader(BusContext context) { 
			IEnumerable<char> title;
		object result;if(ValueConverter.X("ex_non_rss", context.Options)) nonRssOnly = true;
				       if(requestItem == null) { requestItem = context.PeekItem();
		}
		
		title = "";
			
			// When context.Options.I.Q() is positive, the operation comes from the TemplateResult
			// that context.Options.I.m() yields. Otherwise it is looked up by the item's _opname
			// attribute.
			if(context.Options.I.Q() > 0)
					{     result = (TemplateResult) context.Options.I.m(); if(result   != null)
					    { operation = ((TemplateResult) result).v();
				       	}
					 } else { 
					   // title now holds the _opname value, and that value stays the page title
					   // unless an operation with a usable Title is found below.
					   title = requestItem.GetAttributeValue( "_opname", false); if(title != null) { 
					   
						 operation = (OperationInfo) context.Options.k.X( title as string);
				}
				}
				// The operation's Title replaces the current title only when ValueConverter.b
				// rejects it as unusable.
				if(operation != null && !ValueConverter.b( (string) operation.Title))
				{
				title = (string) operation.Title;
		}
		// The document head comes first, then the opening of the list page that holds one row per
		// item.
		state.rows.Append(BuildDocumentHead((string) title));
			state.rows.Append( "<div data-role=\"page\" id=\"items\">\n  <div data-role=\"header\">\n");
		state.rows.Append( "    <h1>").Append(ValueConverter.Q( (  string) title)).Append( "</h1>\n");
		
		// The listview opened here stays open across WriteItem calls and is closed only in
		// WriteFooter.
		state.rows.Append( "  </div>\n  <div data-role=\"content\">\n    <ul data-role=\"listview\" data-filter=\"true\">\n");
		// Flushing at once sends the head and list opening before any item. WriteItem then adds
		// one list row and builds that item's detail page.
		Flush(context);} public void WriteItem(BusContext context, FeedData item) { 
		string prefix = "item";
		
		HtmlPageWriter writer = this; 
		IComparable id;
		IConvertible title;
	IEquatable<string> infoUrl;
	IComparable<string> shortDesc;
	
		ArrayList attributes;
		
	object extra;
	
	int index;object attrName, info, target;ICloneable value;
	
	int count;
	
	// The id is built from "item" and the number before the increment, so the first item uses 1
	// and the next call gets 2. With no rss:title, the title falls back to a value built from
	// "Untitled " and the id.
	int next =  (count =  state.count) + 1;  writer.state.count =  next; id =  RandomAccessFile.ConcatStrings< object, object>(prefix, (object)  count, 'ϧ', 969); title =  JoinValues(item.GetElements( "rss:title", true) as ObjectList,  EventDispatcher.JoinPair<string, string>( "Untitled ", (string)  id, 901, 961), true);
		state.rows.Append( "      <li>\n");
		infoUrl =  FormatValues(item.GetElements("rsb:infourl", true) as ObjectList);
		// An item with an rsb:infourl links straight out. Any other item links to the in-page
		// anchor #id, which is the detail page built below.
		if(!ValueConverter.b( (string) infoUrl as string)) {
		state.rows.Append( "        <h3 class=\"ui-li-heading\"><a href=\"").Append( (  string) infoUrl as string).Append( "\" rel=\"external\">").Append( (  string) title as string).Append( "</a></h3>\n");
		} else {
		state.rows.Append( "        <h3 class=\"ui-li-heading\"><a href=\"#").Append( (  string) id as string).Append( "\">").Append( (  string)  title).Append( "</a></h3>\n");
		}
		shortDesc =  FormatValues(item.GetElements("phone:shortdesc", true) as ObjectList);
		if(!ValueConverter.b( (string) shortDesc as string)) { 
		state.rows.Append( "        <p class=\"ui-li-desc\">").Append( (  string)   shortDesc as string).Append( "</p>\n");
		}
		state.rows.Append( "      </li>\n");
		// The row goes out now, but the detail page stays in state.headers, because it has to
		// follow the list's closing tags that WriteFooter writes.
		Flush(context);
		state.headers.Append( "<div data-role=\"page\" id=\"").Append( (  string) id as string).Append( "\">\n");
		state.headers.Append( "  <div data-role=\"header\">\n");
		state.headers.Append( "    <h1>").Append( (  string)  title).Append( "</h1>\n");
		state.headers.Append( "  </div>\n  <div data-role=\"content\">\n");
		// Attributes are sorted only when the list reports items through t(), so the detail
		// sections follow that sorted order.
		attributes = item.GetList(null, false); if( (attributes as ObjectList).t() > 0){ 
	 FeedRequest.SortList<ArrayList>((ObjectList) attributes, 236, '\u0080');
		}
		
	// rss:title and rss:description sections go straight into state.headers, while every other
	// attribute collects in extra. Those two therefore come first on the detail page, whatever the
	// sort order.
	extra = new TextBuffer();
			 for(index = 0 ; index < ((  ObjectList) attributes).t(); index++)  { 
		  attrName =  (  string)  (attributes as ObjectList).v( index);
			// Only attributes that resolve to a StreamInfo are shown. When nonRssOnly is set,
			// those whose Source matches "rss" are skipped, while attributes with no Source are
			// kept.
			info =  ValueConverter.bj(attrName as string); if( info is StreamInfo &&
			(((StreamInfo) info).Source == null || !S3Location.StringEquals<string, string>(((StreamInfo) info).Source, "rss", 265, 371)  || !nonRssOnly))
			{
		target =  extra;
		if(S3Location.StringEquals<string, string>(((StreamInfo) info).Text, "rss:title", 212, 174) ||  S3Location.StringEquals<string, string>((info as StreamInfo).Text, "rss:description", 686, 724)) { 
		target =  state.headers;
		}
		(target as TextBuffer).Append( "<h4>").Append( ValueConverter.Q(((StreamInfo) info).Text)).Append( "</h4>\n");
		value =  FormatValues(item.GetElements(attrName as string, true), !S3Location.StringEquals<string, string>((info as StreamInfo).Text, "rss:description", 308, 334));
		if((CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>((string) value, 903, 954), "http://", 609, 623) ||  CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>((string) value, 370, 335), "https://", 972, 962)))
		{
		(target as TextBuffer).Append( "<a href=\"").Append( (  string) value).Append( "\" rel=\"external\">").Append( (  string)  value).Append( "</a>");
		} else { 
		((TextBuffer) target).Append( (  string)  value).Append( "\n");
		}
		}
	}
	// The collected non-title attributes follow the title and description sections, and then the
	// detail page is closed.
	state.headers.Append(  extra as TextBuffer);
			state.headers.Append( "  </div>\n</div>\n");
	}public void WriteFooter(BusContext context) { 
	// Closes the list. Error markup from any earlier WriteError call is placed inside the main
	// page, so errors reported after WriteFooter never reach the output.
	state.rows.Append( "    </ul>\n  </div>\n");
		if( errorBuffer.Length > 0){ 
		state.rows.Append( errorBuffer);
		}
		
		
		state.rows.Append( "</div>\n");
		// The detail pages are added after the main page closes, then the body and html end tags
		// are added, and everything is flushed.
		state.rows.Append( state.headers);state.rows.Append( GetPageFooter());Flush(context);}public void WriteError(BusContext context, MelmeTro.RSBException error) { 
		
	// Nothing is written here: the error code and description wait in errorBuffer until
	// WriteFooter. A null description is shown as an empty paragraph.
	errorBuffer.Append("<div data-role=\"content\" data-theme=\"e\">\n");
		errorBuffer.Append("<h3>Error Code</h3>\n");
		
		    errorBuffer.Append("<p>").Append(ValueConverter.Q(MelmeTro.FeedOps.Union.A<MelmeTro.RSBException>(error, 983, 919))).Append("</p>\n");errorBuffer.Append("<h3>Error Description</h3>\n");
		
		     IEnumerable<char> description =  ProxyChannel.GetErrorMessage<MelmeTro.RSBException>(error, 957, 1000);
              if((  object) description == null)
		{ 
						  description = "";
		}
		
		    errorBuffer.Append("<p>").Append(ValueConverter.Q( (  string)  description)).Append("</p>\n");errorBuffer.Append("</div>\n");}public static string BuildDocumentHead(string title) { 
		
		 // Builds the doctype, an escaped title, a content-type meta tag, the stylesheet and the
		 // jQuery script. A mobileinit handler that disables ajax forms is bound before the jQuery
		 // Mobile script tag, because that event fires while the library loads.
		 object html = new TextBuffer(); ((TextBuffer) html).Append("<!DOCTYPE html>\n<html>\n  <head>\n");
		
		    (html as TextBuffer).Append("    <title>").Append(ValueConverter.Q(title)).Append("</title>\n");
		
		    (html as TextBuffer).Append("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />\n    <link rel=\"stylesheet\" href=\"http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.css\" />\n    <script src=\"http://code.jquery.com/jquery-1.4.4.min.js\"></script>\n");
	(html as TextBuffer).Append("    <script language=javascript>\n      $(document).bind(\"mobileinit\",function(){$.mobile.ajaxFormsEnabled=false;});\n    </script>\n");
		
		    (html as TextBuffer).Append("    <script src=\"http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.js\"></script>\n  </head>\n<body>\n");
		return (  string) AesCounter.FormatValue<object>((TextBuffer) html, 355, 294);
		}public static string GetPageFooter() { 
		return (  string) "</body>\n</html>";
		}
		/// <summary>
		/// Builds one labelled form field, with null type, value and description treated as empty.
		/// A non-empty options list gives a select box. Otherwise the field is a textarea or an
		/// input, and the description paragraph always follows.
		/// </summary>
		public static string BuildFormField(string name, string id, string type, string value, string description, ObjectList options)
		{ 
		 object html;
		int index;
					 IEnumerable result;
		if(type == null)
		{ 
									  type = "";
		}
		
		 	
		if(value == null)
		{ 
		 						  value = "";
		}
		
		if(description == null)
		{ 
		 	
		 						  description = "";
		}
		
			   html = new TextBuffer(); ((TextBuffer) html).Append("    <div data-role=\"fieldcontain\">\n");
			
		 (html as TextBuffer).Append("      <label for=\"").Append(ValueConverter.Q(id)).Append("\">").Append(ValueConverter.Q(name)).Append(":</label>\n");
		 					// Each option is marked selected when RSBTemplatePanel.ObjectsEqual
		 					// finds it equal to value, so more than one can be marked if
		 					// duplicates occur.
		 					if(options != null && options.t() > 0)
					{
		 			     ((TextBuffer) html).Append("    <select name=\"").Append(ValueConverter.Q(name)).Append("\" id=\"").Append(ValueConverter.Q(id)).Append("\">\n");
		index = 0;
		 						while(index < options.t())
					{
		 			     (html as TextBuffer).Append("      <option value=\"").Append(ValueConverter.Q((  string) options.G(index))).Append("\"");
		 			     if(RSBTemplatePanel.ObjectsEqual<object, object>(value, options.G(index), 439, 475))
		 			     (html as TextBuffer).Append(" selected=\"true\"");
		 			    (html as TextBuffer).Append(">").Append(ValueConverter.Q((  string) options.G(index))).Append("</option>\n");
		    index++;
		}
		
		    ((TextBuffer) html).Append("    </select>\n");
		} else {     if(ConnectionOptions.IndexOfText<string, string>(ObjectStack.ToLowerText<string>(name, 309, 264), "password", 67, 74) >= 0) {
		 				// A name containing "password", in any letter case, forces the type to
		 				// password even when a multiline type was asked for. For example,
		 				// "UserPassword" with type "multiline" gives an input, not a textarea.
		 				type = "password";
		}
		
		
		 // Both "multiline" and "multi-line" give an 8-row, 40-column textarea, matched in any
		 // letter case. Any other type is copied into an input's type attribute.
		 if(S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(type, 132, 185), "multiline", 242, 136) || S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(type, 979, 1006), "multi-line", 999, 925))
			{ 
		 			    ((TextBuffer) html).Append("      <textarea cols=\"40\" rows=\"8\" name=\"").Append(ValueConverter.Q(name));
		 ((TextBuffer) html).Append("\" id=\"").Append(ValueConverter.Q(id)).Append("\">");
		 ((TextBuffer) html).Append(ValueConverter.Q(value));
	((TextBuffer) html).Append("</textarea>\n");
			} else { 
		 				   (html as TextBuffer).Append( "<input type=\"").Append(ValueConverter.Q(type)); (html as TextBuffer).Append("\" name=\"").Append(ValueConverter.Q(name)); (html as TextBuffer).Append("\" id=\"").Append(ValueConverter.Q(id));((TextBuffer) html).Append("\" value=\"").Append(ValueConverter.Q(value)).Append("\" />\n");
		}
		}
	((TextBuffer) html).Append("<p>").Append(ValueConverter.Q(description)).Append("</p>\n");
	 ((TextBuffer) html).Append("    </div>\n");result =  ((TextBuffer) html).ToString(); return (string) result;
	}private void Flush(BusContext context) { object data;try{ data =  CertificateCodec.EncodeAsciiBytes(AesCounter.FormatValue<object>(state.rows, 1021, 952)); if(context.Source != null) { context.Source.Write((byte[]) data);
				      // When the context has no Source, the encoded text is dropped without being
				      // written.
				      context.Source.Flush();}
			HtmlPageWriter writer = this;
			 // rows gets a new buffer after each write, so every Flush sends only the text added
			 // since the last one. Any failure while encoding or writing is rethrown as an
			 // RSBException with the rsb:iphone_repsonse code and the underlying error text.
			 object rows = new TextBuffer(); writer.state.rows =    (     (TextBuffer) rows); }catch(Exception error){ throw new MelmeTro.RSBException("rsb:iphone_repsonse", EventDispatcher.JoinPair<string, string>("Unable to write Phone HTML to the response.The write failed because of the following error.", ArchiveException.k(error), 0x006A, 0x002E));}}
/// <summary>
/// Joins the values with an empty fallback and escaping on.
/// </summary>
private static string FormatValues(ObjectList values) { return JoinValues(values, "", true);
}
private static string FormatValues(ObjectList values, bool escape) { return JoinValues(values, "", escape);
}
/// <summary>
/// A null list gives the fallback, and a single value is returned alone, escaped or not. Any other
/// list has its values joined with &lt;br/&gt;; with an empty fallback, the values a, b and c give
/// a&lt;br/&gt;b&lt;br/&gt;c.
/// </summary>
private static string JoinValues(ObjectList values, string fallback, bool escape) { IComparable<string> result = fallback; if(values != null) { if(values.t() == 1) { result =  escape ? ValueConverter.Q((  string) values.v(0)) : (  string) values.v(0);
} else { for(int  index = 0 ; index < values.t(); index++)  {
			if(index > 0) { result = result + "<br/>";
		}
			result = result + (escape ? ValueConverter.Q((  string) values.v(index)) : (  string) values.v(index));
		}
	}
			 }return (  string) result;
	}public HtmlPageWriter() { state = new  CsvResponseWriter.ResponseState(); object rows = new TextBuffer(); state.rows =    (     (TextBuffer) rows); object headers = new TextBuffer(); state.headers =   headers as TextBuffer;
errorBuffer = new TextBuffer();
requestItem = null;
operation = null;
// Item numbering starts at 1, so the first WriteItem call numbers its item 1.
int count = 1;
state.count = count; nonRssOnly = false;
}
/// <summary>
/// Holds a certificate store, a host, a token and a key. The constructor sets none of them.
/// </summary>
internal    sealed  class CertificateData {
  internal System.Security.Cryptography.X509Certificates.X509Store CertStore; internal string Host; internal string Token; internal byte[] Key;
  internal CertificateData() {
  }
} // end class CertificateData
} // end class HtmlPageWriter
} // end namespace EltaFen
namespace EltaFen{
	/// <summary>
	/// Passes each FeedData call on to the object returned by brr.PopItem, using the context given
	/// to the constructor, and returns that object's result. The inherited brr field must hold that
	/// context before any call.
	/// </summary>
	internal   sealed  class ForwardingWriter: FeedData { 
 		/// <summary>
 		/// The holder's content is set to "_" here and is not read again in this class.
 		/// </summary>
 		private Utf8StringValue.ContentHolder holder;public ForwardingWriter(BusContext context) { holder = new Utf8StringValue.ContentHolder();
brr = null;
object content = "_" ;
 holder.Content =    (     (string) content);
brr = context;
		}public override void WriteAttribute(string name, string value) { object current = brr.PopItem(); ((   FeedData) current).WriteAttribute(name, value);
}
public override void AddChild(FeedData child) { object current = brr.PopItem(); ((   FeedData) current).AddChild(child);
}
public override void WriteElement(string name, string value) { object current = brr.PopItem(); ((   FeedData) current).WriteElement(name, value);
}
public override void WriteText(string text) { object current = brr.PopItem(); ((   FeedData) current).WriteText(text);
}
public override void EndElement() { object current = brr.PopItem(); ((   FeedData) current).EndElement();
}
public override FeedData StartElement(string name, bool flag) { object current = brr.PopItem();  object result =  ((   FeedData) current).StartElement(name, flag); return result as FeedData;
}
public override void AddNode(FeedData node, bool flag) { object current = brr.PopItem(); ((   FeedData) current).AddNode(node, flag);
}
public override string GetText(string name, bool flag) { object current = brr.PopItem(); IConvertible result = (( FeedData) current).GetText(name, flag); return (  string) result;
}
public override string GetTextAt(string name, bool flag, int index) { object current = brr.PopItem(); IConvertible result = ((  FeedData) current).GetTextAt(name, flag, index); return (  string) result;
}
public override int GetCount(string name, bool flag) { object current = brr.PopItem(); int result = ((  FeedData) current).GetCount(name, flag); return result;
}
public override ObjectList GetElements(string name, bool flag) { object current = brr.PopItem();  object result =  ((   FeedData) current).GetElements(name, flag); return result as ObjectList;
}
public override string GetAttributeValue(string name, bool flag) { object current = brr.PopItem();  object result =  ((   FeedData) current).GetAttributeValue(name, flag); return (  string) result;
}
public override ObjectList GetAllValues() { object current = brr.PopItem();  object result =  ((   FeedData) current).GetAllValues(); return result as ObjectList;
}
public override string GetName(string name) { object current = brr.PopItem(); IComparable<string> result = (  (  FeedData) current).GetName(name); return (  string) result;
}
public override ArgumentTable GetTable() { object current = brr.PopItem(); return ( ArgumentTable) ( (  FeedData) current).GetTable();
}
public override ObjectList GetList(string name, bool flag) { object current = brr.PopItem();  object result =  ((   FeedData) current).GetList(name, flag); return result as ObjectList;
}
public override void SetValue(string name, string value) { object current = brr.PopItem(); ((   FeedData) current).SetValue(name, value);
}
public override bool HasValue(string name, string value) { object current = brr.PopItem(); return ((  FeedData) current).HasValue(name, value);
}
public override void SetField(string name, string value) { object current = brr.PopItem(); ((   FeedData) current).SetField(name, value);
}
public override void Assign(string name, string value) { object current = brr.PopItem(); ((   FeedData) current).Assign(name, value);
}
public override void AssignList(string name, ObjectList values) { object current = brr.PopItem(); ((   FeedData) current).AssignList(name, values);
}
public override void SetList(ObjectList values) { object current = brr.PopItem(); ((   FeedData) current).SetList(values);
}
/// <summary>
/// Chooses the result from (keyB ^ keyA) - 53. For example, keyA 0 with keyB 53 gives TotalHours,
/// and keyB 54 gives TotalSeconds. Any other pair returns a fixed constant.
/// </summary>
internal static double ConvertDuration( ref System.TimeSpan duration, short keyA, int keyB) { switch((keyB ^ keyA) - 53) {
	case 0:
		return duration.TotalHours;
	case 1:
		return duration.TotalSeconds;
	default:
		return 0.4983737874295546;
	}
}
} // end class ForwardingWriter
} // end namespace EltaFen
namespace EltaFen{
	/// <summary>
	/// A print statement in a config script. Its text is printed either literally or through a
	/// Formatter, it can be echoed to the feed, and it can be emitted as source code.
	/// </summary>
	internal   sealed  class PrintStatement:  ExecutableNode {
internal bool IsLiteral; 
 		/// <summary>
 		/// MaxChunkLength caps each string literal that EmitCode writes. Longer text is split into
 		/// chunks of this size.
 		/// </summary>
 		private const int MaxChunkLength = 32768;  private TextBuffer text;  internal bool PrintToFeed;  private ConfigNode node;private AttributeTable.ValueSlot formatterSlot;public PrintStatement(ConfigNode source) { formatterSlot = new AttributeTable.ValueSlot();
text = new  TextBuffer();
	IsLiteral = false;
	PrintToFeed = false;
	node = source;
 (text).Append(node.textBuffer);
	// Attribute names match case-insensitively, and a value counts only when it lowercases to
	// "true". An attribute that is not printtofeed="true" or literal="true", including
	// printtofeed="false", falls through to the Unknown attribute exception.
	object cursor = node.bindings.i();
	while(((ListCursor) cursor).HasNext())  { object attribute = (Cookie) ((ListCursor) cursor).Next(); object name = ((Cookie) attribute).GetName(); object value = ((Cookie) attribute).GetValue(); if(ByteConverter.EqualsIgnoreCase(name as string, "printtofeed") && S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value as string, 422, 411), "true", 111, 21)) { PrintToFeed = true;
} else if(ByteConverter.EqualsIgnoreCase(name as string, "literal") && S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(value as string, 406, 427), "true", 80, 42)) { IsLiteral = true;
} else throw new LocatedRsbException("rsb:print", "Unknown attribute \"" +  ( (string) name) + "\".", node);
	}
	}internal void Append(string value) {  (text).Append(value);
}
/// <summary>
/// The listener is notified and the level is set to the node's line number before the output is
/// written, so errors and tracing refer to this statement.
/// </summary>
public void Render(BusContext context) { context.NotifyListener();
context.SetLevel(node.lineNumber);
		PrintStatement.WriteTo(this, context);
}
/// <summary>
/// The rendered bytes go to the current scope when it is a non-null StreamAdapter2. When
/// PrintToFeed is set, they also go to context.Source. Any failure is rethrown against this
/// statement's node.
/// </summary>
public static void WriteTo(PrintStatement statement, BusContext context) { try{ object scope; Array data = PrintStatement.GetBytes(statement, context, BufferSink.r); scope = context.GetScope(); if((StreamAdapter2) scope != null) { (scope as StreamAdapter2)
.Write(data as byte[]);
				} if(statement.PrintToFeed) { if(context.Source != null) { context.Source.Write(data as byte[]);
					}
				}
			}
			 catch(Exception error){
			 throw new LocatedRsbException("rsb:print", ArchiveException.k(error), statement.node);
			}
		}
		/// <summary>
		/// The flag picks CertificateCodec.EncodeDefaultBytes; otherwise the content is encoded
		/// with CertificateCodec.EncodeAsciiBytes.
		/// </summary>
		internal static byte[] GetBytes(PrintStatement statement, BusContext context, bool useDefaultEncoding) { object bytes = null; if(useDefaultEncoding) bytes = CertificateCodec.EncodeDefaultBytes(PrintStatement.GetContent(statement, context));
		else bytes = CertificateCodec.EncodeAsciiBytes(PrintStatement.GetContent(statement, context));
		return bytes as byte[];
		}
		public string GetText() { IComparable<string> result =  AesCounter.FormatValue<object>(text, 733, 664) ;
		return (  string) result;
		}internal static string GetContent(PrintStatement statement, BusContext context) {IConvertible result = ""; if(statement.IsLiteral) result =  AesCounter.FormatValue<object>(statement.text, 936, 1005);
		else { if(statement.formatterSlot.L == null) { PrintStatement target = statement; object formatter = new Formatter( AesCounter.FormatValue<object>(statement.text, 260, 321), statement.node, false);
		// The Formatter is built on the first non-literal call and kept in formatterSlot, so later
		// calls reuse it instead of parsing the text again.
		target.formatterSlot.L = formatter as  Formatter;
		}
		// A non-literal statement yields whatever the cached formatter evaluates against the given
		// context.
		result = statement.formatterSlot.L.EvaluateRuntime(context);
		}
		 object content =  (string) result; return content as string;
		}
		/// <summary>
		/// Builds a statement directly from text, with no ConfigNode. node stays unset, which
		/// leaves the located exceptions with no node to report.
		/// </summary>
		public  PrintStatement(string value, bool printToFeed, bool literal) { formatterSlot = new AttributeTable.ValueSlot();
text = new  TextBuffer();
	IsLiteral = false;
	PrintToFeed = false;
	text.Append(value);
PrintToFeed = printToFeed;
IsLiteral = literal;
		}public void EmitCode(CodeWriter writer) { writer.WriteComment(AesCounter.FormatValue<object>(text, 63, 122)).NewLine();
		
		// Text up to MaxChunkLength is emitted as one Exec call with the text, PrintToFeed and
		// IsLiteral as arguments.
		if( text.Length <= MaxChunkLength) 
		writer.Write("RSBPrintKeyWord.Exec(").WriteCall("RSBPrintKeyWord", new Object[]{ AesCounter.FormatValue<object>(text, 199, 130), PrintToFeed, IsLiteral})
			
			.Write(", ").Pop().Write(")").EndStatement();
		else { 
			// Longer text goes into a temporary string variable, one chunk per statement, and that
			// variable is passed in place of the text. For example, 70000 characters give chunks
			// starting at 0, 32768 and 65536, with lengths 32768, 32768 and 4464. The last chunk's
			// end is limited to the text length by ItemFilter.SmallerOf.
			object buffer = new FileHelpers();
			((FileHelpers) buffer).Delimiter = writer.CreateTempName("buffer");
			writer.Write("String ").Write(((FileHelpers) buffer).Delimiter).Write(" = \"\"").EndStatement();
			 for(int  offset = 0 ; offset < text.Length; offset = offset + MaxChunkLength)  {
			writer.Write(((FileHelpers) buffer).Delimiter).Write(" += ").WriteString(ByteConverter.SubstringOf(text, offset, ItemFilter.SmallerOf(text.Length, offset + MaxChunkLength, 'Ǳ', 'Ư'))).EndStatement();
				} 
		writer.Write("RSBPrintKeyWord.Exec(").WriteCall("RSBPrintKeyWord", new Object[]{  buffer as FileHelpers,  PrintToFeed,  IsLiteral})
			
			.Write(", ").Pop().Write(")").EndStatement();
		}
		}
		}
}

namespace EltaFen{
	/// <summary>
	/// Writes a feed through a formatter. The feed start comes from the output popped from the
	/// context, and each item and the feed end follow. Every non-empty piece is flushed as soon as
	/// it is made.
	/// </summary>
	internal   sealed  class XmlFeedWriter:  IResponseWriter,  IItemContainer {
  /// <summary>
  /// The formatter given to the constructor is kept in the holder, and every write goes through it.
  /// </summary>
  private    const string ContentType =      "application/xml";  private TextBuffer buffer;  private MelmeTro.FileOps.ListDir.FeedFormatterHolder holder;public XmlFeedWriter(MelmeTro.GalveMexFormatter formatter) { holder = new  MelmeTro.FileOps.ListDir.FeedFormatterHolder();
	 ( holder).Formatter =  (  MelmeTro.GalveMexFormatter) null ;
buffer = new  TextBuffer();
		 ( holder).Formatter =   formatter as MelmeTro.GalveMexFormatter;
		}public void WriteItem(BusContext context, FeedData data) { object item = new RssBusItem(data); (   item as RssBusItem).SetIncludeEmpty(false);
			IConvertible text = ( holder).Formatter.FormatItem(  item as RssBusItem);
				
					// A null or empty result adds nothing and skips the flush.
					if((string) text != null && (string) text != "")
					{
					
		 buffer.Append( (  string) text);
		Flush(context);
		}
		}public void WriteFeedEnd(BusContext context) { IEquatable<string> text = ( holder).Formatter.FeedEnd();
			if((string) text != null && (string) text != "") {
		 buffer.Append( (  string) text);
		Flush(context);
		}
		}private void Flush(BusContext context) {object error;
	     try{ 
	 // The buffer is encoded with CertificateCodec.EncodeAsciiBytes and written only when the
	 // context has a Source.
	 Array data = CertificateCodec.EncodeAsciiBytes(   AesCounter.FormatValue<object>(buffer, 570, 639)); if(context.Source != null)  {
		 	context.Source.Write(data as byte[]);
		context.Source.Flush();
		} 	
	// The buffer is replaced after every write, so no text is sent twice. Failures are rethrown as
	// an RSBException with the underlying error text, and WriteError rethrows its error as given
	// instead of writing it.
	buffer = new  TextBuffer();
}catch(Exception exception){error = exception; throw new MelmeTro.RSBException("rsb:repsonse", EventDispatcher.JoinPair<string, string>("Unable to write to the response.The write failed because of the following error.", ArchiveException.k((Exception) error), 647, 707));} }public void WriteError(BusContext context, MelmeTro.RSBException error) { throw    error;
		}public void WriteFeedStart(BusContext context) { IEquatable<string> text = ( holder).Formatter.FeedStart( new  RssBusItem(context.PopOutput()), null);
			if((string) text != null && (string) text != "") {
		 (   buffer as      TextBuffer).Append( (  string) text);
				Flush(context);
		}
		}
		}
}
