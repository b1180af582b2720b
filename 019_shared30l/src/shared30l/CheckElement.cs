/*
 * Implements a conditional tag with two modes. With attr, it tests through the shared
 * ConditionalElement logic that an item attribute has a non-empty value. With value, it evaluates
 * that expression and treats the text as a true or false flag. The constructor reads the
 * attributes once, and Process picks the mode by whether checkValue was set. In both modes a true
 * result runs the child processors in document order, and a false one runs the else branch
 * attached by Dispatch.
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
internal sealed class CheckElement : ConditionalElement {
private FormatString checkValue=null;
public CheckElement(XPathNode node):base(){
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
}else if(AttributeNameMatcher.Matches(name,"item")){
ItemExpression=new FormatString(value,Element);
}else if(AttributeNameMatcher.Matches(name,"action")){
ActionName=value;
}else if(AttributeNameMatcher.Matches(name,"value")){
checkValue=new FormatString(value,Element);
}else{
throw new RssScriptException("rsb:check","Unknown attribute "+name+".",Element);
}
count++;
}
// Fixing the operator to hasvalue means the attr mode matches only when the attribute exists and
// is non-empty, since ValueExpression is never set here.
Operator="hasvalue";
if((AttributeExpression==null)&&(checkValue==null)){
throw new RssScriptException("rsb:check","Attribute 'attr' or 'value' must be specified"+" for rsb:check.",Element);
}
if((checkValue!=null)&&((AttributeExpression!=null)||(Target!=null))){
throw new RssScriptException("rsb:check","If 'value' is specified 'attr' may not be"+" specfied in rsb:check.",Element);
}
}
public override void Process(QuerySession session){
if(checkValue==null){
base.Process(session);
}else{
String result=checkValue.EvaluateAtRuntime(session);
// Any other text counts as true. For example, a result of "0" or "no" still runs the children.
if(!(result==""||AttributeNameMatcher.Matches(result,"false"))){
StringList children=Element.ToList();
AttributeEnumerator childIterator=children.Iterate();
while(childIterator.MoveNext()){
XPathNode child=(XPathNode)childIterator.GetCurrent();
IProcessor processor=(IProcessor)child.Tag;
if(processor!=null){
processor.Process(session);
}
}
}else{
if(ElseBranch!=null){
ElseBranch.Process(session);
}
}
}
}
internal static byte[] SignHashed(System.Security.Cryptography.DSACryptoServiceProvider provider,byte[] hash,string algorithmOid,int key1,int key2){
return provider.SignHash(hash,algorithmOid);
}
}
}
