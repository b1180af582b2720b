/*
 * Reads organization, directory, certificate, firewall and security settings from the feed named
 * by the "selffeed" input. It exposes them through getters that mostly convert ReadString's result
 * with a FileHelper helper and a default. The constructor stores the context and, when that input
 * is not empty, calls the feed with a newly created item and this object as callback. ChildTable
 * returns the base class's Headers as an ObjectHashtable, and SecondsToTimeSpan and SelfFeedFields
 * sit alongside as nested helpers.
 */
using System;
using System.Web;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace AS2Connector34y
{
public class SelfFeedSettings : FeedItemCallback {
	internal MelmeTro.RSBContext Context;
/// <summary>
/// Context is stored before the input check, so it is set even when no feed is called.
/// </summary>
public SelfFeedSettings(MelmeTro.RSBContext context) : base(context)
{
    this.Context = context;
    var inp = context.GetInput("selffeed");
	if(!FileHelper.IsEmpty(((string)inp)))
	{
		// Passes a newly created item, where LocalSettingsFeed passes the input item.
		context.Call(((string)inp), context.CreateItem(), this);
	}
}
public String OrganizationName() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:orgname"),""); return value as string;}
public String InSituDirectory() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:insitudirectory"),""); return value as string;}
public String DataDirectory() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:datadir"),""); return value as string;}
public String Email() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:email"),""); return value as string;}
public String DefaultSettingText() { var value = FileHelper.ToStringOrDefault(ReadString(""),""); return value as string;}
public String CertPassword() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:certpassword"),""); return value as string;}
/// <summary>
/// Uses "*" as its default, where the other string getters here use an empty string.
/// </summary>
public String EncryptionCertSubject() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:encryptioncertsubject"),"*"); return value as string;}
public String ReservedComparable() { return null;}
public String ReservedEnumerable() { return null;}
public String ReservedEnumerableTwo() { return null;}
public String ReservedGenericComparable() { return null;}
public String ReservedObject() { return null;}
public String ReservedEnumerableThree() { return null;}
public String ReservedObjectTwo() { return null;}
public String ReservedCharSequence() { return null;}
public String ReservedObjectThree() { return null;}
public String EmptyKeyText() { var value = FileHelper.ToStringOrDefault(ReadString(""),""); return value as string;}
public String EmptyKeyEquatable() { var value = FileHelper.ToStringOrDefault(ReadString(""),""); return value as string;}
public Boolean IsReliability() { Boolean value = FileHelper.ToBoolean(ReadString("a2p:isreliability"),false); return value;}
public String FirewallType() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:fwtype"),""); return value as string;}
public String FirewallHost() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:fwhost"),""); return value as string;}
/// <summary>
/// toadd is handed to FileHelper.ToInt32 as the default, so FirewallPort(1080) yields 1080 whenever
/// that conversion falls back.
/// </summary>
public int FirewallPort(int toadd) { int port = FileHelper.ToInt32(ReadString("a2p:fwport"),toadd); return port;}
public String FirewallUser() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:fwuser"),""); return value as string;}
public String FirewallPassword() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:fwpassword"),""); return value as string;}
public String EmptyKeyConvertible() { var value = FileHelper.ToStringOrDefault(ReadString(""),""); return value as string;}
/// <summary>
/// Passes true as the default, the opposite of IsReliability.
/// </summary>
public Boolean AllowNonFipsAlgorithms() { Boolean value = FileHelper.ToBoolean(ReadString("a2p:allownonfipscompliantalgorithms"),true); return value;}
public String ExtensionMap() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:extensionmap"),""); return value as string;}
/// <summary>
/// Returned as text, not converted with FileHelper.ToBoolean like the other flags.
/// </summary>
public String UseManagedSecurityApi() { var value = FileHelper.ToStringOrDefault(ReadString("a2p:usemanagedsecurityapi"),""); return value as string;}
/// <summary>
/// The cast throws InvalidCastException if Headers holds a non-null value of another type.
/// </summary>
public ObjectHashtable ChildTable() { return (ObjectHashtable)Headers;}

/// <summary>
/// For example, 90.5 gives 1 minute 30.5 seconds; TimeSpan.FromSeconds throws OverflowException
/// beyond TimeSpan's range and ArgumentException for NaN.
/// </summary>
internal static System.TimeSpan SecondsToTimeSpan(double seconds,short keyA,short keyB)
{
    return System.TimeSpan.FromSeconds(seconds);
}

/// <summary>
/// Carries no logic: numbers start at 0, flags at false and references at null until assigned.
/// </summary>
internal sealed class SelfFeedFields
{
	internal int MaxRetries;
	internal int Timeout;
	internal bool UseSsl;
	internal bool IsEnabled;
	internal string Host;
	internal string Password;
	internal string UserName;
	internal string DirectoryPath;
	internal string CertificatePath;
	internal string Label;
	internal EdiStream EncryptionMode;
	internal string KeyName;
	internal int BufferSize;
	internal string FileExtension;
	internal string Description;
	internal string Title;
	internal SegmentArrayList SecurityMode;
	internal string Cipher;
	internal string Banner;
	internal SelfFeedFields()
	{
	}
}
}
}
