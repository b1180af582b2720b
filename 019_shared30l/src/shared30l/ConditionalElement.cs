/*
 * Provides the shared evaluation for conditional script tags. The constructor reads the tag's
 * attributes into expressions. At run time Process resolves a target item and attribute name,
 * decides by Operator whether the condition holds, and then runs either the child processors or
 * the else branch. Subclasses change only which attributes are accepted and which Operator is
 * fixed. Dispatch must see the else child before Process runs, so that it is detached from the
 * children. Target and AttributeName are fields that each Process call rewrites.
 */
using System;

using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30l {
internal class ConditionalElement : IProcessor,IDispatcher{
protected internal FormatString AttributeExpression;
protected internal string ActionName;
protected internal IProcessor ElseBranch;
protected internal FormatString ItemExpression;
protected internal XPathNode Element;
protected internal string AttributeName=null;
protected internal ItemAttributes Target=null;
/// <summary>
/// This is the default when no operator attribute is given. Process handles null, notnull and
/// hasvalue itself and passes any other operator to Compare once a value is present.
/// </summary>
protected internal string Operator="notnull";
protected internal FormatString ValueExpression;
public ConditionalElement(){
}

public ConditionalElement(XPathNode node){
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
}else if(AttributeNameMatcher.Matches(name,"action")){
ActionName=value;
}else if(AttributeNameMatcher.Matches(name,"item")){
ItemExpression=new FormatString(value,Element);
}else if(AttributeNameMatcher.Matches(name,"operator")){
Operator=EncodedSettingsSequence.TransformText(value,391,499);
}else{
throw new RssScriptException("rsb:if","Unknown attribute "+name+".",Element);
}
count++;
}
if(AttributeExpression==null){
throw new RssScriptException("rsb:if","Attribute 'attr' must be specified for rsb:if.",Element);
}
}

/// <summary>
/// The three string operators return at once, using ordinal == and != or the matcher for the
/// case-ignoring form. Every other operator goes through the numeric parse, and any operator except
/// lessthan or greaterthan returns false.
/// </summary>
private bool Compare(String actual,String expected){
bool result=false;
double actualNumber,expectedNumber;
if(Operator=="equals"){
return actual==expected;
}else if(Operator=="equalsignorecase"){
return AttributeNameMatcher.Matches(actual,expected);
}else if(Operator=="notequals"){
return actual!=expected;
}

try{
actualNumber=AttributeValueFormatter.ParseDouble(actual,270,280);
expectedNumber=AttributeValueFormatter.ParseDouble(expected,547,565);
if(Operator=="lessthan"){
if(actualNumber<expectedNumber){
return true;
}
}else if(Operator=="greaterthan"){
if(actualNumber>expectedNumber){
return true;
}
}
} catch(Exception ){
if(Operator=="lessthan"){
if(actual.CompareTo(expected)<0){
result=true;
}
}else if(Operator.Equals("greaterthan")){
if(actual.CompareTo(expected)>0){
result=true;
}
}
}
return result;
}
public virtual void Process(QuerySession session){
session.InvokeErrorHandler();
session.SetDepth(Element.Depth);
bool matched=false;
if(ItemExpression!=null){
Target=session.FindItem(ItemExpression.EvaluateAtRuntime(session));
}
if(AttributeExpression!=null){
int dot=-1;
// A dotted expression names the item and the attribute together and replaces any target found from
// item. "feed.title" looks up item feed and attribute title. Only the first dot splits, so "a.b.c"
// gives item a and attribute b.c.
if((dot=AttributeExpression.EvaluateAtRuntime(session).IndexOf("."))!=-1){
Target=session.FindItem(AttributeExpression.EvaluateAtRuntime(session).Substring(0,dot));
AttributeName=AttributeExpression.EvaluateAtRuntime(session).Substring(dot+1);
}else{
AttributeName=AttributeExpression.EvaluateAtRuntime(session);
// Without an item attribute or a dot, the current item from PeekItem is used.
if(ItemExpression==null){
Target=session.PeekItem();
}
}
}
// A missing item satisfies null and fails hasvalue and notnull without an error. For every
// comparison operator it is an error, reported with the item or attribute expression.
if(Target==null){
if(Operator=="null"){
matched=true;
}else if(Operator=="hasvalue"){
matched=false;
}else if(Operator!="notnull"){
String description="";
if(ItemExpression!=null){
description="Item "+ItemExpression.EvaluateAtRuntime(session)+"";
}else if(AttributeExpression!=null){
description="Attribute "+AttributeExpression.EvaluateAtRuntime(session)+"";
}
throw new RssScriptException("rsb:if",description,Element);
}
}else if(AttributeName!=null){
string actual=null;
int valueCount=Target.CountAttr(AttributeName);
string expected=ValueExpression!=null?ValueExpression.EvaluateAtRuntime(session):null;
// When the attribute exists and a value was given, Compare decides whatever the operator is. So
// null or notnull together with a value attribute ends up false here.
if(valueCount>0&&expected!=null){
actual=Target.GetAttr(AttributeName);
matched=Compare(actual,expected);
}else if(Operator=="null"){
if(valueCount==0){
matched=true;
}
}else if(Operator=="notnull"){
if(valueCount>0){
matched=true;
}
}else if(Operator=="hasvalue"){
actual=Target.GetAttr(AttributeName);
if(actual!=null&&actual!=""){
matched=true;
}
}else{
if(valueCount>1){
throw new RssScriptException("rsb:if","The attribute '"+AttributeName+"' has more than one value. "+"It cannot be compared with a single value.",Element);
}
if(valueCount==0){
throw new RssScriptException("rsb:if","The attribute '"+AttributeName+"' does not exist.",Element);
}
throw new RssScriptException("rsb:if","The value '"+ValueExpression+"' against which"+" the attribute '"+AttributeName+"' was being compared evaluates to null.",Element);
}
}else{
// An item without an attribute name can only be tested for existence. An existing item fails null
// without an error.
if(Operator=="notnull"){
matched=true;
}else if(Operator!="null"){
throw new RssScriptException("rsb:if","Only null and notnull operators"+" can be evaluated on items, attribute must be specifed for other operators.",Element);
}
}
if(matched){
StringList children=Element.ToList();
AttributeEnumerator childIterator=children.Iterate();
while(childIterator.MoveNext()){
XPathNode child=(XPathNode)childIterator.GetCurrent();
IProcessor processor=(IProcessor)child.Tag;
if(processor!=null){
processor.Process(session);
}
}
// The break and continue signals are thrown only on a match, and only after every child has run.
if(ActionName!=null){
if(AttributeNameMatcher.Matches(ActionName,"break")){
throw new BreakStatementException(Element);
}
if(AttributeNameMatcher.Matches(ActionName,"continue")){
throw new BreakSignal(Element);
}
}
}else if(ElseBranch!=null){
ElseBranch.Process(session);
}
}
/// <summary>
/// Detaching the else node keeps Process from running it as an ordinary child. Nodes with any other
/// tag stay in place.
/// </summary>
public void Dispatch(XPathNode node){
if(node.Tag is ElseStatement){
Element.RemoveChild(node);
ElseBranch=(ElseStatement)node.Tag;
}
}
/// <summary>
/// Joins the child names in order and appends the else name as else(...) only when it is non-empty.
/// Children named a and b with an else named c give abelse(c).
/// </summary>
public String GetProcessName(){
String name="";
StringList children=Element.ToList();
AttributeEnumerator childIterator=children.Iterate();
while(childIterator.MoveNext()){
XPathNode child=(XPathNode)childIterator.GetCurrent();
IProcessor processor=(IProcessor)child.Tag;
if(processor!=null){
name=name+processor.GetProcessName();
}
}
if(ElseBranch!=null&&ElseBranch.GetProcessName().Length>0){
name=name+"else("+ElseBranch.GetProcessName()+")";
}
String result=name;
return result;
}
internal static System.Net.HttpStatusCode GetStatusCode(System.Net.HttpWebResponse response,int key1,int key2){
return response.StatusCode;
}
}
}
