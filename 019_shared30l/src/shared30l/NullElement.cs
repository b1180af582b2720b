/*
 * Configures the shared conditional logic as an absence test for an attribute or, when only item
 * is given, for the item.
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
internal sealed class NullElement : ConditionalElement {
public NullElement(XPathNode node):base(){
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
throw new RssScriptException("rsb:notexist","Unknown attribute "+name+".",Element);
}
count++;
}
Operator="null";
// Either attr or item is enough. The test matches when the item is missing or the attribute has no
// values. An existing item tested alone just fails, without an error.
if(AttributeExpression==null&&ItemExpression==null){
throw new RssScriptException("rsb:null","Attribute 'attr' must be specified"+" for rsb:null.",Element);
}
}
internal static void AddCookie(HttpCookieCollection cookies,HttpCookie cookie,int key1,int key2){
cookies.Add(cookie);
}
}
}
