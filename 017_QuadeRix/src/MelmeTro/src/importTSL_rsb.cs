/*
 * Downloads a trusted CA list and records its local path in the OFTP port profile. After the
 * referer check and frame-options header, Exec runs four steps in a fixed order. It reads the OFTP
 * profile into out1, downloads the list over HTTP, points input.trustedcerts at the local file,
 * and saves the profile with portSetProfile. Two static callbacks pass data between the steps:
 * OnGetProfileItem derives the local file path from the profile, and OnHttpGetItem records a
 * success result and pushes it as an output item.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro.src 
{
  /// <summary>
  /// <b>importTSL.rsb</b>
  /// <p>Get trusted CA list.</p>
  /// <p>Outputs</p>
  /// <ul>
	/// <li><b>result</b> The result message of transaction.
  /// </ul>
  /// </summary>
internal sealed class importTSL_rsb : HelpPageBase, IKeywordResolver
{
  /// <summary>
  /// These callback delegates are created on the first Exec through the ?? assignments and are
  /// reused by later calls.
  /// </summary>
  private static ItemCallback getProfileCallback;	
  private static ItemCallback httpGetCallback;	  
	public importTSL_rsb() :base(null, null, null, "*")
	{
		OperationInfo  __r;
	  OperationInfo info;
	  __r = info = new OperationInfo("importTSL.rsb");
		info.SetDefaultValidate(true);
		__r.Connect(@"<rsb:info title=""importTSL"" description=""Get trusted CA list."" treatas=""list"" >
<output name=""result"" description=""The result message of transaction.""/>
</rsb:info>");
		info.SetMethods("");
		D(info);	
	}
		
	// Exec method for importTSL
	protected internal override void Exec(ScriptContext ctxi)
	{
	  IFileAccessor  accessor;
	  if ((accessor = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1)
	  { 
		  IFileInfoReader  request;
		  if ((request = accessor.CreateRequest()) != null)
		  {
			  string  referer, host;
			  referer = request.GetFormValue("referer");
			  host = request.GetFormValue("host");
			  if (RsbUtilities.IsNullOrEmpty(referer) || !RsbUtilities.IsRefererFromHost(referer, host))
			  {
				  IDirectoryWriter  response;
				  if ((response = accessor.CreateResponse()) != null)
				  {          
            response.SetStatusCode2(403);
				  }          
				  return;
			  }
		  }
	  }
	  if ((accessor = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1)
	  { 
		  IDirectoryWriter  response;
		  response = accessor.CreateResponse();
		  response.SetHeader("X-Frame-Options", "SAMEORIGIN");
	  }

		// rsb:var name="input.type" value="OFTP" 
		SetTag.Execute(new SetTag(null, "input.type","OFTP", null, null), ctxi);
		// rsb:call op="portGetProfile" input="input" out="out1" OutputMetaName="_meta" 
		RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetProfile","input", "out1", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), this.b(), null, null, null, null, null, null, false, null, getProfileCallback = getProfileCallback ?? new ItemCallback(OnGetProfileItem), null, null, null), ctxi);
		// rsb:var name="http.url" value="https://www.odette.org/TSL/TSL_OFTP2.XML" 
		SetTag.Execute(new SetTag(null, "http.url","https://www.odette.org/TSL/TSL_OFTP2.XML", null, null), ctxi);
		// rsb:call op="httpGet" input="http" out="out" OutputMetaName="_meta" 
		RSBCallKeyWord.Execute(new RSBCallKeyWord("httpGet","http", "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), this.b(), null, null, null, null, null, null, false, null, httpGetCallback = httpGetCallback ?? new ItemCallback(OnHttpGetItem), null, null, null), ctxi);
		// rsb:var name="input.trustedcerts" value="[http.localfile]" 
		SetTag.Execute(new SetTag(null, "input.trustedcerts","[http.localfile]", null, null), ctxi);
		// rsb:call op="portSetProfile" input="input" OutputMetaName="_meta" 
		RSBCallKeyWord.Execute(new RSBCallKeyWord("portSetProfile","input", null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), this.b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
	}
		
	public HelpPageBase GetRootKeyWord()
	{ 
		HelpPageBase  root;
		root = this;
		return root;
	}
	
	public void ExecRSB(ScriptContext ctxi)
	{
		HelpPageBase.ApplyContext(this, ctxi);
	}

	/// <summary>
	/// Combines out1.datadirectory with the file name TSL_List.xml to form http.localfile, so the
	/// list is kept in the profile's data directory.
	/// </summary>
	private static void OnGetProfileItem(ScriptContext ctxi_1)
	{
		// rsb:var name="http.localfile" value="[out1.datadirectory | pathcombine('TSL_List.xml')]"
		SetTag.Execute(new SetTag(null, "http.localfile", "[out1.datadirectory | pathcombine('TSL_List.xml')]", null, null), ctxi_1);
	}

	/// <summary>
	/// Sets result to Successful and pushes one output item from the httpGet callback, which makes
	/// result the operation's declared output.
	/// </summary>
	private static void OnHttpGetItem(ScriptContext ctxi_1)
	{
		// rsb:var name="result" value="Successful"
		SetTag.Execute(new SetTag(null, "result", "Successful", null, null), ctxi_1);
		PushElement.PushItem(new PushElement(null, null, null, null, null, null), ctxi_1);
	}
}
}
