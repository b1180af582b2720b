/*
 * Provides the importPGPKey.rsb operation, which imports a PGP key for a port by running the
 * openpgpportImportPGPKey call with the current context. The constructor registers metadata
 * declaring a required PortId and an optional InputName. Exec guards the call with a referer check
 * and a frame-options header before invoking it.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro.src 
{
  /// <summary>
  /// <b>importPGPKey.rsb</b>
  /// <p>Import the PGP key.</p>
  /// <p>Inputs</p>
  /// <ul>
	/// <li><b>PortId</b> Port ID.
	/// <li> <i>required</i>
	/// <li><b>InputName</b> The name of the form input when imprting the certificate from a form.
  /// </ul>
  /// </summary>
internal sealed class importPGPKey_rsb : HelpPageBase, IKeywordResolver
{
	internal sealed class PgpKeyState {
		internal bool IsActive;
		internal string Text;
	}
	public importPGPKey_rsb() :base(null, null, null, "*")
	{
		OperationInfo  __r;
	  OperationInfo info;
	  __r = info = new OperationInfo("importPGPKey.rsb");
		info.SetDefaultValidate(true);
		__r.Connect(@"<rsb:info title=""PGPKeys"" description=""Import the PGP key."" treatas=""list"" >
<input name=""PortId"" description=""Port ID"" required=""True"" />
<input name=""InputName"" description=""The name of the form input when imprting the certificate from a form."" required=""False"" />
</rsb:info>");
		// The method list is set to an empty string, whereas the profile import operation sets
		// post.
		info.SetMethods("");
		D(info);	
	}
		
	// Exec method for importPGPKey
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
			  // A missing referer, or one that IsRefererFromHost rejects for the host form value,
			  // ends the request with status 403 before the key import call is made.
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
		  // The SAMEORIGIN value lets the response be framed only by pages of the same origin.
		  response.SetHeader("X-Frame-Options", "SAMEORIGIN");
	  }

		// rsb:call op="openpgpportImportPGPKey"
		RSBCallKeyWord.Execute(new RSBCallKeyWord("openpgpportImportPGPKey",null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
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
	/// Reports whether the stream supports reading. The integer arguments do not affect the result.
	/// </summary>
	internal static bool CheckStreamAccess<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
	{
		return stream.CanRead;
	}
	/// <summary>
	/// Reports whether the stream supports writing. The integer arguments are not read here either.
	/// </summary>
	internal static bool CheckStreamWriteAccess<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
	{
		return stream.CanWrite;
	}
}
}
