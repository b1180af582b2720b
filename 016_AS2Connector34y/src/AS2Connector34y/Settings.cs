/*
 * Loads local settings from the feed named by the "localsettingsfeed" input and exposes them as
 * typed getters, each passing a default to a FileHelper conversion. When that input is not empty,
 * the constructor calls the feed with this object as callback. It then sets
 * As2Helper.DefaultCulture, a fresh CurrentItem, the feed name and the context; otherwise all of
 * these stay unset.
 */
using System;
using System.Web;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace AS2Connector34y
{
public class LocalSettingsFeed : FeedItemCallback {
private String privatekey = null;
	private MelmeTro.RSBContext context=null;
public LocalSettingsFeed(MelmeTro.RSBContext context) : base(context)
{
var inp = context.GetInput("localsettingsfeed");
	if(!FileHelper.IsEmpty(((string)inp)))
	{
		this.Attributes = new ObjectHashtable();
		context.Call(((string)inp), context.GetInputItem(), this);
		// Runs after context.Call, so Culture() is read once the feed has been called, with "en"
		// passed as its default.
		As2Helper.DefaultCulture = Culture();
		CurrentItem = context.CreateItem();
		privatekey = ((string)inp);
		this.context = context;
	}

}

public Boolean IsThreadSafe() { Boolean value = FileHelper.ToBoolean(ReadString("fa:ThreadSafty"),true); return value;}
public String AutomationCertPath() { var value = ReadString("fa:AutomationCert"); return value as string;}
public String LocalHost() { var value = ReadString("fa:Localhost"); return value as string;}
public Boolean IsLogDebug() { Boolean value = FileHelper.ToBoolean(ReadString("fa:LogDebug"),false); return value;}
public int MaxConcurrentThreads() { int value = FileHelper.ToInt32(ReadString("fa:MaxConcurrentThreads"),1); return value;}
public int MaxFilesPerPartnerPerThread() { int value = FileHelper.ToInt32(ReadString("fa:MaxFilesPerPartnerPerThread"),5); return value;}
public String Culture() { String value = FileHelper.ToStringOrDefault(ReadString("fa:Culture"),"en"); return value as string;}

internal sealed class LocalSettingsState
{
	internal int Depth;
	internal int Position;
	internal KeyedHashBase Owner;
	internal LocalSettingsState()
	{
	}
}
}
}
