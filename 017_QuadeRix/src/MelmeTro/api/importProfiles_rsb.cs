/*
 * Provides the importProfiles.rsb operation, which imports partner and port profiles through the
 * portImportProfiles call. The constructor registers the operation's metadata, its method and an
 * admin restriction. Exec rejects requests with a foreign referer, adds a frame-options header,
 * and then runs the import inside a nested post handler.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro.api 
{
  /// <summary>
  /// <b>importProfiles.rsb</b>
  /// <p>This action will import partner/port profiles from previous versions of the application.</p>
  /// <p>Inputs</p>
  /// <ul>
	/// <li><b>DataDirectory</b> The data directory where the profiles are stored.
	/// <li> <i>required</i>
	/// <li><b>DuplicateAction</b> This setting determines how to handle profiles that already exist during an import.
  // <i>optional</i>, Default: Overwrite, Values: <b>Overwrite, Rename</b>
  /// </ul>
  /// </summary>
internal sealed class importProfiles_rsb : HelpPageBase, IKeywordResolver
{
	/// <summary>
	/// The inline XML marks DataDirectory as required and DuplicateAction as optional, defaulting
	/// to Overwrite and accepting only Overwrite or Rename. Only post is set as a method, and a
	/// RestrictKeyword naming melmetro_admin and Administrators is registered.
	/// </summary>
	public importProfiles_rsb() :base(null, null, null, "*")
	{
		OperationInfo  __r;
	  OperationInfo info;
	  __r = info = new OperationInfo("importProfiles.rsb");
		info.SetDefaultValidate(true);
		__r.Connect(@"<rsb:info title=""ImportProfiles"" description=""This action will import partner/port profiles from previous versions of the application."" treatas=""list"" >
<input name=""DataDirectory"" description=""The data directory where the profiles are stored."" required=""True"" />
<input name=""DuplicateAction"" description=""This setting determines how to handle profiles that already exist during an import."" default=""Overwrite"" values=""Overwrite,Rename"" required=""False"" />
</rsb:info>");
		info.SetMethods("post");
		D(info);
	  RestrictKeyword  restrict;
	  restrict = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, this.b());
	  S(restrict);
	}
		
	// Exec method for importProfiles
	protected internal override void Exec(ScriptContext ctxi)
	{
	  IFileAccessor  accessor;
	  // The referer check runs only when a wrapper exists and the validity depth is 0 or 1. For
	  // example, an empty referer form value sets status 403, and Exec returns before the header
	  // or import steps.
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

		// rsb:post action=""
		HelpPageBase  post = new HelpPageBase("post", null, null, "*", delegate(ScriptContext ctxi_1) 
		{
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portImportProfiles",null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
		}, null, null);
	  post.v(b());
	  post.L(I());
		HelpPageBase.ApplyContext(post, ctxi);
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
	/// Returns the address's AddressFamily. The two integer arguments do not affect the result.
	/// </summary>
	internal static System.Net.Sockets.AddressFamily GetAddressFamily<T0>(T0 address, int key1, int key2) where T0 : System.Net.IPAddress
	{
		return address.AddressFamily;
	}

	/// <summary>
	/// Returns the entry's FullName. The integer arguments do not affect the result.
	/// </summary>
	internal static string GetFullName<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo
	{
		return info.FullName;
	}
}
}
