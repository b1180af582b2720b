/*
 * Configures the shared conditional logic as an existence test. It tests an attribute or, when
 * only item is given, the item itself.
 */
using MelmeTro;
using System;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web;
using System.CodeDom.Compiler;
using System.Management;

namespace shared30l {
internal sealed class NotNullElement : ConditionalElement {
public NotNullElement(XPathNode node):base(){
Element=node;
ElseBranch=null;
int count=0;
AttributeEnumerator attributes=Element.Attributes.Iterate();
while(attributes.MoveNext()){
PrefixedEntry attribute=(PrefixedEntry)attributes.GetCurrent();
string name=attribute.GetName();
string value=attribute.GetValue();
if(AttributeNameMatcher.Matches(name,"attr")){
AttributeExpression=new FormatString(value,Element);
}else if(AttributeNameMatcher.Matches(name,"action")){
ActionName=value;
}else if(AttributeNameMatcher.Matches(name,"item")){
ItemExpression=new FormatString(value,Element);
}else{
throw new RssScriptException("rsb:notnull","Unknown attribute "+name+".",Element);
}
count++;
}
Operator="notnull";
// Either attr or item is enough. With item alone, base Process matches when FindItem returns an
// item, and a missing item runs the else branch without an error.
if(AttributeExpression==null&&ItemExpression==null){
throw new RssScriptException("rsb:notnull","Attribute 'attr' must be specified"+" for rsb:notnull.",Element);
}
}
internal static string GetScheme(Uri uri,int key1,int key2){
return uri.Scheme;
}
internal static bool IsSuccess(Group group,int key1,int key2){
return group.Success;
}
/// <summary>
/// WaitHandle.WaitAll blocks until every handle in the array is signalled.
/// </summary>
internal static bool WaitAllHandles(WaitHandle[] handles,int key1,int key2){
return WaitHandle.WaitAll(handles);
}
}
}
