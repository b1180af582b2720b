/*
 * Renders query results as HTML written straight to the session's output. Apply adds one table row
 * per item, Fail adds an error table, and Start closes the table and the body. Each of these
 * writes the HTML head once, guarded by headWritten, and ends by flushing the buffer to the
 * response. The first item passed to Apply fixes the column set, which every later item reuses.
 */
using MelmeTro;
using System;
using System.IO.Compression;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web;
using System.CodeDom.Compiler;
using System.Management;

namespace shared30l {
internal sealed class HtmlRenderer : IPhaseHandler, IApplier {
private bool tableOpen=false;
private int columnCount=0;
private bool excludeNonRss=false;
private bool headWritten=false;
private StringList columns=null;
private OutputBuffer buffer=new OutputBuffer();
public static string ContentType="text/html";
private int rowCount=0;
private string headerRow="";
private string valueRow="";
/// <summary>
/// Later items are written with the first item's columns, so an attribute the first item lacked
/// never appears.
/// </summary>
private void AppendColumns(ItemAttributes item){
StringList names;
int i;
string name;
RegistryEntry entry;
string column;
if(!(columns==null)){
i=0;
while(i<columns.Size()){
column=(String)columns.Get(i);
valueRow=valueRow+"<td>"+FormatValues(item.GetValues(column,true))+"</td>";
i++;
}
}else{
columns=new StringList();
names=item.ListAttrNames(null,false);
if(names.Size()>0){
MelmeTro.FeedOps.Random.SortList(names,559,518);
}
i=0;
while(i<names.Size()){
name=(String)names.Get(i);
entry=WebUtils.GetRegistryEntry(name);
// A name becomes a column only if it has a registry entry. When excludeNonRss is set, that entry's
// Link must also differ from rss. Header and value cells are built together, so they stay aligned.
if(!(entry!=null&&(entry.Link==null||entry.Link!="rss"||!excludeNonRss))){
}else{
Asn1Object.AddOrIndexOf(columns,name,658,670);
headerRow=headerRow+"<th>"+entry.Title+"</th>";
valueRow=valueRow+"<td>"+FormatValues(item.GetValues(name,true))+"</td>";
columnCount++;
}
i++;
}
}
}
private void WriteHead(QuerySession session){
String stylesheet=null;
buffer.Append("<HTML>\n");
buffer.Append("<HEAD>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />");
bool useDefaultStyle=true;
// A stylesheet value from the _profile item replaces the inline default style. If reading it
// throws, the default style stays in place.
if(session!=null){
ItemAttributes profile=session.LookupItem("_profile");
if(profile!=null){
try{
stylesheet=WebUtils.HtmlEncode(profile.GetAttr(""));
if(stylesheet!=null){
useDefaultStyle=false;
buffer.Append("<link href=\""+stylesheet+"\" rel=\"stylesheet\" type=\"text/css\"></link>");
}
}catch(Exception){
}
}
}
if(useDefaultStyle){
buffer.Append("<STYLE>table, td, th { font-family:verdana, arial; font-size:.85em; padding: 3; border:1px solid gainsboro; border-collapse: collapse} </STYLE>\n");
}
buffer.Append("</HEAD>\n");
buffer.Append("<BODY>\n");
}
public void Apply(QuerySession session,ItemAttributes item){
columnCount=0;
rowCount++;
headerRow="<tr>";
valueRow="<tr>";
if(!headWritten){
WriteHead(session);
headWritten=true;
}
AppendColumns(item);
headerRow=headerRow+"";
valueRow=valueRow+"";
// Only the first item writes the table tag and the header row. If Fail has already opened a table,
// that table is closed first.
if(rowCount==1){
if(tableOpen){
buffer.Append("</TABLE>");
}
buffer.Append("<TABLE>");
buffer.Append(headerRow);
tableOpen=true;
}
buffer.Append(valueRow);
FlushBuffer(session);
}
public void Start(QuerySession session){
if(!headWritten){
WriteHead(session);
headWritten=true;
}
if(tableOpen){
buffer.Append("</table>");
}
tableOpen=false;
buffer.Append("</body>\n");
buffer.Append("");
FlushBuffer(session);
}
/// <summary>
/// The buffer is replaced after every write, so each flush sends only new text. When defaultScope
/// is null that text is discarded. Any write error is rethrown as an RSBException.
/// </summary>
private void FlushBuffer(QuerySession session){
try{
byte[] data=ArraySlicer.ToBytes(buffer.ToText());
if(session.defaultScope!=null){
session.defaultScope.Write(data);
session.defaultScope.Flush();
}
buffer=new OutputBuffer();
} catch(Exception e){
throw new RSBException("rsb:html_repsonse","Unable to write HTML to the response."+"The write failed because of the following error."+ServiceException.DescribeException(e));
}
}
/// <summary>
/// A null or empty list gives an empty string. With several values, commas inside a value go
/// through ReplaceChars to become '/', so they do not clash with the ',' separator.
/// </summary>
private String FormatValues(StringList values){
String result="";
if(values!=null){
if(values.Size()==1){
result=WebUtils.HtmlEncode((String)values.Get(0));
}else{
int i;
i=0;
while(i<values.Size()){
if(i!=0){
result=ODataQueryWriter.ConcatValues(result,(Object)',',333,341);
}
result=result+WebUtils.HtmlEncode(WebUtils.ReplaceChars((String)values.Get(i),new char[]{',',},'/'));
i=i+1;
}
}
}
string formatted=result;
return formatted;
}
public void Fail(QuerySession session,RSBException error){
string message="";
message=message+ServiceException.ExtractMessage(error,277,266);
if(!headWritten){
WriteHead(session);
headWritten=true;
}
if(!tableOpen){
buffer.Append("<table>\n");
tableOpen=true;
}
buffer.Append("<tr><td>Error Code</td><td>Error Description</td></tr>\n");
buffer.Append("<tr><td>"+WebUtils.HtmlEncode(MelmeTro.FeedOps.Sort.ReadErrorField(error,219,138))+"</td>");
buffer.Append("<td>"+WebUtils.HtmlEncode(message)+"</td></tr>");
FlushBuffer(session);
}
public void Finish(QuerySession session){
// excludeNonRss is read only while the first item builds the column list, so it has an effect only
// if set before that.
if(WebUtils.ContainsText(ConfigKeys.ExNonRss,session.settings)){
excludeNonRss=true;
}
}
}
}
