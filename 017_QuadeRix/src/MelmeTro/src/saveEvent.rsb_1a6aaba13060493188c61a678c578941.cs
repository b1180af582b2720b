/*
 * Serves the saveEvent.rsb operation, which takes portid, name and data. After the same referer
 * and frame-header guards as the endpoint page, Exec sets `out.result` and `out.message` for
 * success and then calls portSaveEvent. A failure in that call is caught and rewrites both values
 * as a failure. In either case one `out` item is pushed at the end.
 */
namespace MelmeTro.src
{
sealed class saveEvent_rsb:global::QuadeRix.HelpPageBase,global::QuadeRix.IKeywordResolver
{
public saveEvent_rsb():base((global::System.String)null,(global::System.String)null,(global::System.String)null,(global::System.String)"*")
{
global::QuadeRix.OperationInfo rssbinfo=new global::QuadeRix.OperationInfo(@"saveEvent.rsb");
rssbinfo.SetDefaultValidate(true);
rssbinfo.Connect(@"<rsb:info title=""save event"" description=""write file"" treatas=""list"" >
<input name=""portid"" description=""The port id."" required=""True"" />
<input name=""name"" description=""The event name."" required=""True"" />
<input name=""data"" description=""The event data."" required=""True"" />
<output name=""result"" description=""""/>
<output name=""message"" description=""""/>
</rsb:info>");
rssbinfo.SetMethods("");
D(rssbinfo);
}
#line 1 "saveEvent.rsb"
protected internal override void Exec(global::QuadeRix.ScriptContext ctxi)
{global::QuadeRix.IFileAccessor accessor=global::QuadeRix.ContextFactory.CreateWrapper();
		// The guard runs only for outer calls (Depth() ≤ 1) that have a wrapper and a request. A
		// failed referer check sets 403 when possible and returns before the try block.
		if(accessor != null && ctxi.Format.Validity.Depth() <= 1)
		{
			global::QuadeRix.IFileInfoReader request=accessor.CreateRequest();
			if(request!=null)
			{
				global::System.String referer=request.GetFormValue("referer");
				global::System.String host=request.GetFormValue("host");
				if(global::QuadeRix.RsbUtilities.IsNullOrEmpty(referer) || !global::QuadeRix.RsbUtilities.IsRefererFromHost(referer, host))
				{
					global::QuadeRix.IDirectoryWriter response=accessor.CreateResponse();
					if(response != null)
					{
						response.SetStatusCode2(403);
					}
					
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
		
		#line 4
		try
		{
		#line 6
		// The success values are set before the save call. A throw from portSaveEvent reaches the
		// catch, which replaces them.
		global::QuadeRix.SetTag.Execute(new global::QuadeRix.SetTag(null,@"out.result",@"true",null,null), ctxi);
		#line 7
		global::QuadeRix.SetTag.Execute(new global::QuadeRix.SetTag(null,@"out.message",@"Event '[name]' was saved.",null,null), ctxi);
		#line 9
		// Unlike the endpoint page, this call passes this.b() and false in the same argument slot.
		global::QuadeRix.RSBCallKeyWord.Execute(new global::QuadeRix.RSBCallKeyWord(@"portSaveEvent",null,null,@"_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),this.b(),null,null,null,null,null,null,false,null,null,null,null,null), ctxi);
		}
		#line 10
		catch(global::System.Exception caught)
		{
			RSBException error=null;
			if(caught is RSBException)
			{
				error = (RSBException)caught;
			}
			else
			{
				// Any non-RSBException is wrapped as a "system" RSBException carrying its message,
				// so the catch handling always receives that type.
				error = new RSBException(@"system",global::QuadeRix.ProtocolException.GetMessage(caught));
			}
			

			bool handled=false;
			// The catch pattern "*" is passed to TryCatch. If TryCatch accepts the error, it is
			// treated as handled.
			global::QuadeRix.CatchStatement catcher=new global::QuadeRix.CatchStatement(@"*");
			if(!handled && global::QuadeRix.CatchStatement.TryCatch(catcher,error,ctxi))
			{
				handled=true;
				try
				{
					#line 12
					global::QuadeRix.SetTag.Execute(new global::QuadeRix.SetTag(null,@"out.result",@"false",null,null), ctxi);
					#line 13
					global::QuadeRix.SetTag.Execute(new global::QuadeRix.SetTag(null,@"out.message",@"Save event [name] failed. [_description].",null,null), ctxi);
				}
				finally
				{
					// The finally block makes sure Cleanup runs even if setting the failure values
					// throws.
					global::QuadeRix.CatchStatement.Cleanup(catcher,ctxi);
				}
			}
			
			if(!handled)
			{
				// An error that TryCatch did not accept is rethrown, and the `out` push below is
				// skipped.
				throw error;
			}
		}
		#line 16
		
		// This runs after success or after a handled failure. For example, if the call throws and
		// is caught, `out.result` is "false" here.
		global::QuadeRix.PushElement.PushItem(new global::QuadeRix.PushElement(@"out",null,null,null,null,null), ctxi);
}
public global::QuadeRix.HelpPageBase GetRootKeyWord()
{
global::QuadeRix.HelpPageBase rssbReturn = this;return rssbReturn;
}
public void ExecRSB(global::QuadeRix.ScriptContext ctxi)
{
global::QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
}}
}
