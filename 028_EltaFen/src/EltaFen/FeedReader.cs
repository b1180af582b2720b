/*
 * Turns RSS or Atom XML into flat name/value entries held in FeedData objects. FeedReader
 * registers itself as the event handler of its own SgmlMarkupReader, so text pushed through
 * ParseText or ParseBytes raises start and end element events. FireStartElement picks the format
 * and item element from the first recognized element. FireEndElement flattens each finished item
 * through AddNode and hands it to the context, while children of the root go to the context's
 * output object. ParseFeed instead parses a whole document at once and flattens the root's
 * children directly.
 */
using System;
using System.Security.Principal;
using System.Data;
using System.Data.SqlTypes;
using System.Net;
using System.Net.Mail;
using System.Data.SqlClient;
using System.Web.Mail;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;

namespace EltaFen{
internal sealed class FeedReader : IXmlEvents
{
/// <summary>
/// Format codes held in format, where -1 means no feed element has been recognized yet, so
/// FireStartElement may still choose one.
/// </summary>
private const  int FormatAtom= 2/**<summary>(Value = 2)</summary>*/;

private const  int FormatRss= 1/**<summary>(Value = 1)</summary>*/;
/// <summary>
/// Element whose direct children count as feed-level data in FireEndElement: channel for RSS, feed
/// for Atom, and empty when the document is a single Atom entry.
/// </summary>
private String rootName;

/// <summary>
/// Prepended to unprefixed names in AddNode and switched to atom: once Atom is detected, so title
/// becomes rss:title or atom:title.
/// </summary>
public String NamespacePrefix="rss:";
private int format;
/// <summary>
/// Maximum number of items to deliver, set through SetOffset; -1 means no limit.
/// </summary>
private long itemLimit;
public bool IsActive=true;
private NamespaceDeclaration declarations=new NamespaceDeclaration();
private SgmlMarkupReader reader;

private WindowsStoreProvider.ParserState state;

internal FeedReader
 () : base () {
state=new WindowsStoreProvider.ParserState ();
state.L= new ArgumentTable ();
state.R=false;
state.q= null;
state.s= null;
format= -1;
state.o= (0L);
itemLimit= -1L;
state.u= null;
// The reader reports parse events back to this instance through the Fire methods.
reader= new SgmlMarkupReader(this,this);
reader.QA(true);
}

internal FeedReader
 (BusContext context)
: base () {
state=new WindowsStoreProvider.ParserState ();
state.L= new ArgumentTable ();
state.R=false;
state.q= null;
state.s= null;
format= -1;
state.o= (0L);
itemLimit= -1L;
// FireEndElement pops items and output from this context; the parameterless constructor leaves it
// null.
state.u= context;
reader= new SgmlMarkupReader(this,this);
reader.QA(true);}

public void ParseBytes
 (byte[] data)
{
try {
// Input is ignored once the item limit is reached, an error code is recorded or the responder
// asked to stop, so later text cannot restart delivery.
if ((((itemLimit != -1) && (state.o >= itemLimit)) || (state.q != null)) || state.R){
return ;}
// A parse failure is not thrown; it is stored as the rsb:parse code with the reader's current
// line, readable through ErrorMessage and ResultText.
reader.WriteText(CertificateCodec.DecodeDefaultText (data));
}
catch (ArchiveException ex){
(this).state.q="rsb:parse";
(this).state.s="Could not parse the incoming feed, error on line :" + reader.LineNumber + " Error: " + ArchiveException.k(ex);
}
}

public void ParseText
 (String text)
{
try {
if ((((itemLimit != -1) && (state.o >= itemLimit)) || (state.q != null)) || state.R){
return ;}
reader.WriteText(text);
}
catch (ArchiveException ex){
(this).state.q="rsb:parse";
(this).state.s="Could not parse the incoming feed, error on line :" + reader.LineNumber + " Error: " + ArchiveException.k(ex);
}
}

public void ProcessEntries
 (FeedData data,ConfigNode entry)
{
ObjectList children;
int index;
// Each child is flattened with an empty prefix, so its name comes from NamespacePrefix or its own
// prefix.
children = entry.ListChildren();
index=0;
while ((index < children.t()))
{
this.AddNode ("", data, children.v(index) as ConfigNode);
index++;
}
;
}

public void ParseFeed
 (FeedData data,String text)
{
try {
// A separate reader, given no FeedReader as handler, parses the whole text into a tree that
// SelectNode then reads.
var parser= new SgmlMarkupReader(null as FeedReader,new Object());
parser.QA(true);
parser.WriteText(text);
var root= parser.SelectNode("/");
// Only a single Atom entry root switches to Atom naming; any other root keeps the current format
// and prefix.
if (root.GetLocalName() == "entry")
{
format=FormatAtom;
(this).state.p="entry";
this.rootName="";
NamespacePrefix="atom:";
}
ProcessEntries(data,root);
}
catch (Exception){
// Any failure, including ones escaping AddNode, surfaces as rsb:feed_parser.
throw new RSBException("rsb:feed_parser","RSSBus feed parser could not parse an item in the feed.");
}
}

private void AddNode
 (String prefix,FeedData data,ConfigNode node)
{
// An RSBException abandons only this node; entries already added for it stay.
try {
var addValue=true;
var childPrefix="";
var includeAttributes=true;
var includeChildren=true;
String name;
// At top level, title becomes rss:title; a name already holding a colon is kept, and its prefix
// goes with the node value to data.yz.
if (prefix == ""){
var colon= node.GetLocalName().IndexOf(':');
if (colon == -1)
{
name=NamespacePrefix + node.GetSourceText();
}
else 
{
name=node.GetLocalName();
var nsPrefix= name.Substring (0,colon);
data.yz(nsPrefix,node.GetValue());
}
}
else 
{
// Nested names chain the parent, so url under rss:image becomes rss:image_url.
name=prefix + node.GetSourceText();
}
var text=node.textBuffer.ToString();
childPrefix=name + "_";
// An Atom content_properties element contributes neither text nor attributes, and its children
// restart with an empty prefix as if top level.
if ((format == FormatAtom) && (name == "atom:content_properties"))
{
addValue=false;
includeAttributes=false;
childPrefix="";
}
// This pass only decides suppression: Atom content typed application/xml, or an Atom attribute
// null="true" (case-insensitive), drops the element's own text and attributes while its children
// are still walked.
for (var i=0;
i < node.bindings.t();
i++){
var attribute= node.bindings.G(i) as Cookie;
var attrName= attribute.Name2;
var attrValue= attribute.Value;
if ((((format == FormatAtom) && (name == "atom:content")) && (attrName == "type")) && (attrValue == "application/xml"))
{
addValue=false;
includeAttributes=false;
}
else if ((format == FormatAtom) && ByteConverter.EqualsIgnoreCase(attrName, "null") && ByteConverter.EqualsIgnoreCase(attrValue, "true"))
{
addValue=false;
includeAttributes=false;
}
}
// Attributes are stored as name@attribute, e.g. atom:link@href; pairs whose name or value is not a
// string, including null, are skipped.
for (var j=0;
includeAttributes && j < node.bindings.t();
j++){
var attribute= node.bindings.G(j) as Cookie;
var attrName= attribute.Name2;
var attrValue= attribute.Value;
if ((attrName is String) && (attrValue is String))
{
data.yB(name + "@" + attrName,attrValue);
}}
if (includeChildren){
var children=node.ListChildren();
if (children.t() > 0)
{
for (var k=0;
k < children.t();
k++){
var child= children.v(k) as ConfigNode;
AddNode(childPrefix,data,child);
}}
}
if (addValue){
data.yB(name,text);
}
}
catch (RSBException){
}
}

/// <summary>
/// Character data is not collected here; AddNode reads each node's textBuffer instead.
/// </summary>
public void FireCharacters(String ch)
{
}

public void FireComment(String cmt)
{
}

public void FireEndElement
 (String sys,String local,String qName,bool last)
{
var node= reader.currentNode;
// One FeedData is popped from the context for every element end, whatever the element.
var item=this.state.u.PopScope() as FeedData;
String elementName;
elementName=node.GetSourceText();
var namespaceUri=node.GetValue();
item.yz("atom","http://www.w3.org/2005/Atom");
// The end of an item element is counted against itemLimit, and its children are flattened into the
// popped object before delivery.
if ((elementName == this.state.p))
{
if (!((((itemLimit != -1) && (state.o >= itemLimit)) || (state.q != null)) || state.R))
{
state.o ++;
var children = node.ListChildren();
int index;
for (index=0;
index < children.t();
index++){
this.AddNode ("", item, children.v(index) as ConfigNode);
}
// CDATA sections gathered since the last item are discarded here.
this.state.L.Clear();
try {
// A BreakException2 sets the stop flag checked by ParseText and ParseBytes; an RSBException is
// recorded as error code and message instead of propagating.
this.state.u.NotifyResponder(item);
}
catch (BreakException2){
state.R=true;
}
catch (RSBException ex){
this.state.q=MelmeTro.FeedOps.Union.A<RSBException>(ex, 904, 968);
this.state.s=ProxyChannel.GetErrorMessage<RSBException>(ex, 673, 756);
}
try {
// Runs after delivery whether or not it failed, and its RSBException is ignored.
item.qw ("*");
}
catch (RSBException){
}}
}
else 
{
// Outside items, ecode and emessage elements in this namespace set the error code and message the
// caller reads back.
if (ByteConverter.EqualsIgnoreCase(elementName, "ecode") && ByteConverter.EqualsIgnoreCase(namespaceUri, "http://www.rssbus.com/ns?BeldeVio/v2/"))
{
(this).state.q=node.textBuffer.ToString();
}
else if (ByteConverter.EqualsIgnoreCase(elementName, "emessage") && ByteConverter.EqualsIgnoreCase(namespaceUri, "http://www.rssbus.com/ns?BeldeVio/v2/"))
{
(this).state.s=node.textBuffer.ToString();
}
else if (node.GetParent() != null && node.GetParent().GetSourceText() == this.rootName)
{
// Direct children of the root go to the context's output object; info elements are expanded by
// AddOperationInfo.
var output=this.state.u.PopOutput() as FeedData;
if (node.GetLocalName() == "info"){
AddOperationInfo(output,node);}
else 
{
this.AddNode ("", output, node);
}
}
}
}

private void AddOperationInfo
 (FeedData output,ConfigNode info)
{
for (var i=0;
i < info.bindings.t();
i++){
var attribute= info.bindings.G(i) as Cookie;
var attrName= attribute.Name2;
var attrValue= attribute.Value;
// Each attribute of info is written as info:operation@name.
output.yV("info:operation@" + attrName,attrValue);
}
var children=info.ListChildren();
for (var j=0;
j < children.t();
j++){
var child= children.v(j) as ConfigNode;
if ((child.GetSourceText() == "input") || (child.GetSourceText() == "output") || (child.GetSourceText() == "attr"))
{
// For input, output and attr children all five keys are written with defaults filling gaps, e.g.
// an input lacking xs:type yields info:input@xs:type = string and info:input@key = false.
var values=new ArgumentTable ();
var key="info:" + child.GetSourceText();
AddAttribute("name",child.bindings,"",values,key);
AddAttribute("description",child.bindings,"",values,key);
AddAttribute("default",child.bindings,"",values,key);
AddAttribute("xs:type",child.bindings,"string",values,key);
AddAttribute("key",child.bindings,"false",values,key);
var cursor=values.i();
while (cursor.HasNext())
{
var entryKey= cursor.Next() as String;
var entryValue=values.X(entryKey) as String;
output.b(entryKey,entryValue);
}}
}
}

private void AddAttribute
 (String attrName,ObjectList attributes,String defaultValue,ArgumentTable values,String key)
{
// The index outlives the loop and equals the attribute count only when no match broke out, which
// selects the default; the first matching attribute wins.
var index=0;
for (index=0;
index < attributes.t();
index++){
var attribute=attributes.v(index) as Cookie;
if (attribute.GetName() != attrName)
{
continue;
}
values.p(key + "@" + attrName,attribute.GetValue());
break;
}
if (index >= attributes.t())
{
values.p(key + "@" + attrName,defaultValue);
}
}

public void FireEndPrefixMapping
 (String p)
{
}

public void FireError
 (int code,String description)
{
}

public void FireEvalEntity
 (String user,String[] args)
{
}

public void FireIgnorableWhitespace
 (String ig)
{
}

public void FireMeta(String mta)
{
}

public void FirePI(String pql)
{
}

public void FireSpecialSection
 (String sectionType,String sectionData)
{
// CDATA text is kept in state.L keyed by the current node's name until the next item end clears
// it.
if (sectionType == "CDATA")
{
state.L.p (reader.currentNode.GetSourceText(),sectionData);
}
}

public void FireStartElement
 (String sys,String local,String qName,bool first)
{
// Only the first recognized element decides the format; an rss wrapper is passed over until
// channel appears.
if (format == -1)
{
if (local == "channel")
{
format=FormatRss;
this.state.p="item";
this.rootName="channel";
}
else if (local == "feed")
{
format=FormatAtom;
(this).state.p="entry";
this.rootName="feed";
NamespacePrefix="atom:";
}
else if (local == "entry")
{
format=FormatAtom;
(this).state.p="entry";
this.rootName="";
NamespacePrefix="atom:";
}
}
}

public void FireStartPrefixMapping
 (String p,String uri)
{
}

/// <summary>
/// Returns the recorded error code such as rsb:parse, not the message text.
/// </summary>
public String ErrorMessage()
{
return this.state.q;
}

/// <summary>
/// Returns the error message that pairs with ErrorMessage's code.
/// </summary>
public String ResultText()
{
return this.state.s;
}

/// <summary>
/// The value is the item limit checked by ParseText, ParseBytes and FireEndElement.
/// </summary>
public void SetOffset
 (long limit)
{
itemLimit=limit;
}

}
}
