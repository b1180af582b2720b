/*
 * Exposes the createTestFiles.rsb operation, which takes a required PortId and lists SourceFile
 * and DestinationFile paths. The constructor registers that description through an OperationInfo.
 * Exec first checks the referer and host form values and answers 403 when they fail. It then sets
 * the frame header and passes the call on to the portCreateTestFiles operation with _meta.
 */
using MelmeTro.includes;
using MelmeTro.src;
using QuadeRix;

namespace MelmeTro.src {
internal sealed class createTestFiles_rsb: HelpPageBase,IKeywordResolver{
#region DECLARATIONS

#endregion
#region CONSTRUCTORS
    public createTestFiles_rsb()
    : base((string)null, (string)null, (string)null, "*") {
// The info is fully configured, with validation on by default and no methods, before it is handed
// on in the last constructor statement.
OperationInfo info=new OperationInfo("createTestFiles.rsb");
info.SetDefaultValidate(true);
info.Connect("<rsb:info title=\"CreateTestFiles\" description=\"Create a set of test files for a trading partner. The resulting path of the created file will be supplied in the output of the service.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the port.\" required=\"True\" />\n<output name=\"SourceFile\" description=\"The full path of the source file.\"/>\n<output name=\"DestinationFile\" description=\"The full path of the destination file.\"/>\n</rsb:info>");
info.SetMethods("");
D(info);
    }

#endregion
#region SUPPORT!

protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor fileAccessor=ContextFactory.CreateWrapper();
// The referer check runs only when an accessor exists and Depth() is at most 1; at a Depth() of 2
// skip is true and the check is bypassed.
bool skip=(fileAccessor==null)||(ctxi.Format.Validity.Depth()>1);
if(!skip){
IFileInfoReader 	request =fileAccessor.CreateRequest();
skip=(request==null);
if(!skip){
string 	referer =request.GetFormValue("referer");
string 	host =request.GetFormValue("host");
// A referer that is empty, or whose host and port are not the host value, is rejected.
skip=!RsbUtilities.IsNullOrEmpty(referer)&&RsbUtilities.IsRefererFromHost(referer, host);
// Here skip is true only for a passing referer. On a failing one the method returns even when no
// response writer could be made, so nothing below runs.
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
// A second accessor is fetched and the Depth test repeated, because skip was overwritten by the
// referer check and no longer means "no accessor or nested".
IFileAccessor 	currentAccessor =ContextFactory.CreateWrapper();
skip=(currentAccessor==null)||(ctxi.Format.Validity.Depth()>1);
if(!skip){
IDirectoryWriter 	frameResponse =currentAccessor.CreateResponse();
frameResponse.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// The result reaches the caller through ctxi. Every callback slot is null, so no per-item or error
// handling is added here.
RSBCallKeyWord.Execute(new RSBCallKeyWord("portCreateTestFiles",(string)null,(string)null,"_meta",(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,I(),b(),(string)null,(string)null,(string)null,(string)null,(string)null,(string)null,true,(ItemCallback)null,(ItemCallback)null,(ItemCallback)null,(ItemCallback)null,(ErrorCallback)null),ctxi);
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
