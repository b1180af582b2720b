/*
 * Represents an import tag that names a library, optionally with a namespace and a prefix. When
 * processed, it registers them on the session's item store.
 */
using MelmeTro;
using System;
using System.Xml.Serialization;

namespace shared30l {
internal sealed class ImportElement : IProcessor {
private FormatString library;
protected internal XPathNode Owner;
private FormatString namespaceUri;
private FormatString prefix;
public ImportElement(XPathNode node){
Owner=node;
TagParserFactory.CreateTag(node.GetParent());
int count=0;
AttributeEnumerator attributes=Owner.Attributes.Iterate();
while(attributes.MoveNext()){
PrefixedEntry attribute=(PrefixedEntry)attributes.GetCurrent();
string name=attribute.GetName();
string value=attribute.GetValue();
if(AttributeNameMatcher.Matches(name,"lib")){
library=new FormatString(value,Owner);
}else if(AttributeNameMatcher.Matches(name,"prefix")){
prefix=new FormatString(value,Owner);
}else if(AttributeNameMatcher.Matches(name,"ns")){
namespaceUri=new FormatString(value,Owner);
}else{
throw new RssScriptException("rsb:import","Unknown attribute "+name+".",Owner);
}
count++;
}
// lib is required. prefix is accepted only together with ns, while ns may be given alone.
if(library==null){
throw new RssScriptException("rsb:import","Attribute 'lib' must be specified for"+" rsb:import.",Owner);
}
if((prefix!=null)&&(namespaceUri==null)){
throw new RssScriptException("rsb:import","Attribute 'ns' must be specified with"+" the 'prefix' attribute in rsb:import.",Owner);
}
}
/// <summary>
/// Each expression is evaluated at run time, and optional ones that are missing are passed as null.
/// </summary>
public void Process(QuerySession session){
IItemStore store=session.GetFilter();
store.SetProperty(library.EvaluateAtRuntime(session),
(namespaceUri!=null)?namespaceUri.EvaluateAtRuntime(session):null,
(prefix!=null)?prefix.EvaluateAtRuntime(session):null);
}
/// <summary>
/// Uses lib's ToPlainText rather than evaluating it, so no session is needed.
/// </summary>
public String GetProcessName(){
String name=library.ToPlainText();
return name;
}
/// <summary>
/// String.Substring throws ArgumentOutOfRangeException when start and length fall outside text.
/// </summary>
internal static string SubstringOf(string text,int start,int length,int key1,int key2){
return text.Substring(start,length);
}
}
}
