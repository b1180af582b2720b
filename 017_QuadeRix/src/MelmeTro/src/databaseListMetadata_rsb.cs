/*
 * Exposes databaseListMetadata.rsb, which lists database metadata for a port and chooses between
 * table and column listings by its Category input. The constructor registers PortId, Category
 * (TABLE or COLUMN, default TABLE) and an optional Table. Exec applies the same referer check and
 * frame header as createTestFiles, then calls databaseListTables or databaseListColumns. A nested
 * state class and a generic key-size helper also live in the class.
 */
using MelmeTro.includes;
using MelmeTro.src;
using QuadeRix;

namespace MelmeTro.src {
internal sealed class databaseListMetadata_rsb: HelpPageBase,IKeywordResolver{
	/// <summary>
	/// A plain holder of two integer counters, an UntypedList and two strings as mutable fields,
	/// with no behaviour of its own.
	/// </summary>
	internal sealed class KeyExchangeState {
		internal int Count, Retries;
		internal QuadeRix.UntypedList Handler;
		internal string Name, Path;
	}
		/// <summary>Sets the key size; the last two arguments are not used.</summary>
		internal static void ApplyKeySize<T0>(T0 algorithm, int size, int check1, int check2) where T0 : System.Security.Cryptography.AsymmetricAlgorithm
		{
			// Setting KeySize on an AsymmetricAlgorithm throws CryptographicException when the
			// size is one the algorithm does not accept, and no check is made first.
			algorithm.KeySize = size;
		}

#region DECLARATIONS

#endregion
#region CONSTRUCTORS
    public databaseListMetadata_rsb()
    : base((string)null, (string)null, (string)null, "*") {
OperationInfo info=new OperationInfo("databaseListMetadata.rsb");
info.SetDefaultValidate(true);
// The values and default attributes describe Category for callers and validation, but Exec itself
// compares only against TABLE.
info.Connect("<rsb:info title=\"Files\" description=\"List metadata in database.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the port.\" required=\"True\" />\n<input name=\"Category\" description=\"The category of metadate.\" default=\"TABLE\" values=\"TABLE,COLUMN\" required=\"True\" />\n<input name=\"Table\" description=\"The name of table (or view).\" required=\"False\" />\n</rsb:info>");
info.SetMethods("");
D(info);
    }

#endregion
#region SUPPORT!

protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor fileAccessor=ContextFactory.CreateWrapper();
// Nested calls, where Depth() is above 1, skip the referer test and the frame header.
bool skip=(fileAccessor==null)||(ctxi.Format.Validity.Depth()>1);
if(!skip){
IFileInfoReader 	request =fileAccessor.CreateRequest();
skip=(request==null);
if(!skip){
string 	referer =request.GetFormValue("referer");
string 	host =request.GetFormValue("host");
// The referer must be non-empty and its host and port must be the host value.
skip=!RsbUtilities.IsNullOrEmpty(referer)&&RsbUtilities.IsRefererFromHost(referer, host);
// A failing referer ends Exec here whether or not the 403 could be set, so no listing runs.
if(!skip){
IDirectoryWriter 	response =fileAccessor.CreateResponse();
skip=(response==null);
if(!skip){
response.SetStatusCode2(403);
}
return;
}
}
}
// Fetched again because skip now holds the referer result rather than the accessor test.
IFileAccessor 	currentAccessor =ContextFactory.CreateWrapper();
skip=(currentAccessor==null)||(ctxi.Format.Validity.Depth()>1);
if(!skip){
IDirectoryWriter 	frameResponse =currentAccessor.CreateResponse();
frameResponse.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// The branch tests only for TABLE. With Category TABLE, skip is false and databaseListTables runs;
// with COLUMN, or any other value that reaches this point, databaseListColumns runs.
skip=!IfStatement.Evaluate(new IfStatement((string)null,"category","equals","TABLE",(string)null,(string)null),ctxi);
if(!skip){
RSBCallKeyWord.Execute(new RSBCallKeyWord("databaseListTables",(string)null,(string)null,"_meta",(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,I(),b(),(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,true,(ItemCallback)null,(ItemCallback)null,(ItemCallback)null,(ItemCallback)null,(ErrorCallback)null),ctxi);
}
else{
// This else also catches every non-TABLE category, so adding a third category here means adding a
// branch above.
RSBCallKeyWord.Execute(new RSBCallKeyWord("databaseListColumns",(string)null,(string)null,"_meta",(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,I(),b(),(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,true,(ItemCallback)null,(ItemCallback)null,(ItemCallback)null,(ItemCallback)null,(ErrorCallback)null),ctxi);
}
}

public HelpPageBase GetRootKeyWord() {
 return this;
}
public void ExecRSB(ScriptContext ctxi) {
ApplyContext(this, ctxi);
}

#endregion
}
}
