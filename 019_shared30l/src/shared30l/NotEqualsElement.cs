/*
 * Configures the shared conditional logic as an ordinal inequality test between an attribute and a
 * value expression.
 */
using System;
using System.IO;
using System.Threading;
using System.Timers;
using System.Web;

using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30l {
internal sealed class NotEqualsElement : ConditionalElement {
public NotEqualsElement(XPathNode node):base(){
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
}else if(AttributeNameMatcher.Matches(name,"value")){
ValueExpression=new FormatString(value,Element);
}else if(AttributeNameMatcher.Matches(name,"item")){
ItemExpression=new FormatString(value,Element);
}else if(AttributeNameMatcher.Matches(name,"action")){
ActionName=value;
}else{
throw new RssScriptException("rsb:notequals","Unknown attribute "+name+".",Element);
}
count++;
}
// Inequality is evaluated only when the item and the attribute exist. A missing one makes base
// Process throw instead of counting as not equal.
Operator="notequals";
// Both attributes are required because the comparison needs two sides.
if(AttributeExpression==null||ValueExpression==null){
throw new RssScriptException("rsb:notequals","Attribute 'attr' and 'value' must be"+" specified for rsb:notequal.",Element);
}
}
/// <summary>
/// Each of these helpers reads or sets one framework property. A Timer interval must be positive,
/// or the setter throws.
/// </summary>
internal static void SetInterval(System.Timers.Timer timer,double interval,int key1,int key2){
timer.Interval=interval;
}
internal static long GetTicks(ref TimeSpan span,int key1,int key2){
return span.Ticks;
}
internal static string GetDirectoryName(FileInfo file,int key1,int key2){
return file.DirectoryName;
}
}
}
