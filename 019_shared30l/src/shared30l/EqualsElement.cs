/*
 * Configures the shared conditional logic as an equality test between an attribute and a value
 * expression, with an option to ignore case.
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
internal sealed class EqualsElement : ConditionalElement {
private string caseMode=null;
public EqualsElement(XPathNode node):base(){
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
}else if(AttributeNameMatcher.Matches(name,"value")){
ValueExpression=new FormatString(value,Element);
}else if(AttributeNameMatcher.Matches(name,"case")){
caseMode=value;
}else{
throw new RssScriptException("rsb:equals","Unknown attribute "+name+".",Element);
}
count++;
}
Operator="equals";
// The case attribute is transformed before it is compared. Only the results ignore and insensitive
// switch to the case-ignoring operator, and any other value keeps exact ordinal equality.
if(caseMode!=null&&(EncodedSettingsSequence.TransformText(caseMode,314,334)=="ignore"||EncodedSettingsSequence.TransformText(caseMode,250,142)=="insensitive"))
{
Operator="equalsignorecase";
}
// Both attr and value are required. Without a value, base Process would reach its error branch at
// run time instead of comparing.
if(AttributeExpression==null||ValueExpression==null){
throw new RssScriptException("rsb:equals","Attribute 'attr' and 'value' must be "+"specified for rsb:equal.",Element);
}
}
}
}
