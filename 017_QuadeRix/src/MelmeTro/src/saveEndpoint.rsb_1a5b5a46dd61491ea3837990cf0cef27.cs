/*
 * Serves the saveEndpoint.rsb operation. The constructor registers four inputs: PortId, Name,
 * Content, and an optional Overwrite that defaults to false. At the outer level, Exec returns 403
 * for requests whose referer is empty or not from the given host. Otherwise it sets a SAMEORIGIN
 * frame header and passes the call, with `_meta`, to the soapportSaveEndpoint keyword. This page
 * writes no outputs of its own.
 */
namespace MelmeTro.src
{
sealed class saveEndpoint_rsb:global::QuadeRix.HelpPageBase,global::QuadeRix.IKeywordResolver
{
public saveEndpoint_rsb():base((global::System.String)null,(global::System.String)null,(global::System.String)null,(global::System.String)"*")
{
global::QuadeRix.OperationInfo rssbinfo=new global::QuadeRix.OperationInfo(@"saveEndpoint.rsb");
rssbinfo.SetDefaultValidate(true);
rssbinfo.Connect(@"<rsb:info title=""Save Endpoint"" description=""Save the Soap endpoint."" treatas=""list"" >
<input name=""PortId"" description=""The port id."" required=""True"" />
<input name=""Name"" description=""The name of the endpoint."" required=""True"" />
<input name=""Content"" description=""The content of the endpoint."" required=""True"" />
<input name=""Overwrite"" description=""Whether to overwrite the endpoint."" default=""false"" values=""true,false"" required=""False"" />
</rsb:info>");
rssbinfo.SetMethods("");
D(rssbinfo);
}
#line 1 "saveEndpoint.rsb"
protected internal override void Exec(global::QuadeRix.ScriptContext ctxi)
{global::QuadeRix.IFileAccessor accessor=global::QuadeRix.ContextFactory.CreateWrapper();
		// The referer check runs only at Depth() of 1 or less, so nested calls skip it. It is also
		// skipped when there is no wrapper or request.
		if(accessor != null && ctxi.Format.Validity.Depth() <= 1)
		{
			global::QuadeRix.IFileInfoReader request=accessor.CreateRequest();
			if(request!=null)
			{
				global::System.String referer=request.GetFormValue("referer");
				global::System.String host=request.GetFormValue("host");
				// Because of the short-circuit `||`, a null or empty referer fails without calling
				// IsRefererFromHost.
				if(global::QuadeRix.RsbUtilities.IsNullOrEmpty(referer) || !global::QuadeRix.RsbUtilities.IsRefererFromHost(referer, host))
				{
					global::QuadeRix.IDirectoryWriter response=accessor.CreateResponse();
					if(response != null)
					{
						response.SetStatusCode2(403);
					}
					
					// Returning here skips the frame header and the keyword call. With no response
					// object, the request ends without any status being set.
					return;
				}
			}
		}
		
		global::QuadeRix.IFileAccessor frameAccessor=global::QuadeRix.ContextFactory.CreateWrapper();
		if(frameAccessor != null && ctxi.Format.Validity.Depth() <= 1)
		{
			global::QuadeRix.IDirectoryWriter frameResponse=frameAccessor.CreateResponse();
			frameResponse.SetHeader(@"X-Frame-Options",@"SAMEORIGIN");
		}
		
		global::QuadeRix.RSBCallKeyWord.Execute(new global::QuadeRix.RSBCallKeyWord(@"soapportSaveEndpoint",null,null,@"_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,true,null,null,null,null,null), ctxi);
}
public global::QuadeRix.HelpPageBase GetRootKeyWord()
{
// The root keyword is always this page itself.
global::QuadeRix.HelpPageBase rssbReturn = this;return rssbReturn;
}
public void ExecRSB(global::QuadeRix.ScriptContext ctxi)
{
global::QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
}}
}
