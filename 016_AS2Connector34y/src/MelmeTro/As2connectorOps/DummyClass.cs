/*
 * Provides small static wrappers for string comparison, surrogate-pair decoding and directory
 * listing, plus a field-only record of per-message flags and parties. It also defines an l10n
 * formatter. Format checks that it got exactly one attribute value and at least one parameter,
 * then looks up param[0] through As2Helper.GetResourceString with an optional culture and base
 * name.
 */
using System;
using System.Web;
using System.Data;
using System.IO;
using System.Windows.Forms;
namespace MelmeTro.As2connectorOps
{
public class DummyClass
{
public DummyClass() {}

internal static bool CompareStrings<T0, T1>(T0 left, T1 right, char keyA, short keyB) where T0 : class where T1 : class
{
	// Casting to string makes == compare text rather than references, so two separately built "ab"
	// strings match and two nulls match; a non-string argument throws InvalidCastException.
	return (string)(object)left == (string)(object)right;
}

internal static int DecodeCodePoint(char highSurrogate, char lowSurrogate, char keyA, int keyB)
{
	return char.ConvertToUtf32(highSurrogate, lowSurrogate);
}

internal static string[] GetSubdirectories<T0, T1>(T1 path, T0 searchPattern, short keyA, int keyB) where T0 : class where T1 : class
{
	return Directory.GetDirectories((string)(object)path, (string)(object)searchPattern);
}

internal sealed class ConnectionState
{
	internal bool IsSigned;
	internal bool IsAuthenticated;
	internal bool IsCompressed;
	internal bool IsEncrypted;
	internal bool IsReceipt;
	internal bool IsAsync;
	internal bool IsLogged;
	internal byte[] PayloadBytes;
	internal string SubjectText;
	internal string SenderId;
	internal string RecipientId;
	internal string MessageId;
	internal AS2Connector34y.SegmentArrayList PrimaryProfile;
	internal AS2Connector34y.SegmentArrayList SecondaryProfile;
	internal AS2Connector34y.HashComputer SendingAgent;
	internal AS2Connector34y.MessageAgent ReceivingAgent;
	internal AS2Connector34y.Verifier MessageInfo;
	internal AS2Connector34y.Base64Decoder TransferInfo;
	internal bool IsProcessed;
	internal ConnectionState() {}
}
}
}



namespace MelmeTro.Formatters
{
public class l10n :RSBFormatter{
public string Info(){
string info=@"<rsb:info title='[rss:attr | "+(this.ToString())+@"(key[, culture][, basename])]' desc='Returns the localization string by value.'>"+@"<ns prefix=String name=http://www.formatter.example/formatters/string />"+@"<input name='key' desc='The key of the resource.' required='true'/>"+@"<input name='culture' desc='The culture.' default=''/>"+@"<input name='basename' desc='The resource base name.' default='ui'/>"+@"<output desc='Returns the localization string by value.'/>"+@"</rsb:info>";return info;		}

public string Format(String[] aval, String[] param)
{
string result;
// Every exception in this block, the checks below included, is rethrown as a new RSBException
// holding only the message.
try
{	{	if (aval.Length > 1) {throw new RSBException(((object)this).ToString(),"This formatter accepts only single valued attributes.");}}
	{	if (aval.Length < 1) {throw new RSBException(((object)this).ToString(),"Attribute value is required.");}}
	{	if (param == null || param.Length < 1) {throw new RSBException(((object)this).ToString(),"Formatter accepts one single valued parameter.");}}
	// Culture and base name default to "en" and "ui"; param {"title", "de"} looks up title in ui
	// for de.
	string key = param[0];
	String basename = "ui";
	String culture = "en";
	{	if (param.Length >= 2) {culture = param[1];}}
	{	if (param.Length >= 3) {basename = param[2];}}
String value = AS2Connector34y.As2Helper.GetResourceString(key, basename, culture);
	result = value;}
catch(Exception e) { throw new RSBException(((object)this).ToString(), e.Message); }
return result;}
}
}
