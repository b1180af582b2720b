/*
 * Handles the POST that installs a license. The constructor describes its inputs (trial, key,
 * name, email) and a productkey output. Exec checks the request's referer against its host and
 * stops with 403 if they fail to match. It then sets the X-Frame-Options header, runs the shared
 * config include, sets install.product and install.file by the same rule the modal uses, and
 * finally calls portInstallLicense.
 */
using System.Web;
using QuadeRix;

namespace MelmeTro.src {
internal sealed class installLicense_rsb: HelpPageBase, IKeywordResolver {
public installLicense_rsb() : base((string)null, (string)null, (string)null, "*") {
	// Describes the operation: name and email are required, key is optional, and trial defaults to
	// False with only True or False allowed.
	var kw0 = new OperationInfo("installLicense.rsb");
	kw0.SetDefaultValidate(true);
	kw0.Connect(@"<rsb:info title=""InstallLicense"" description=""Installs the specified license."" treatas=""list"" >
<input name=""trial"" description=""The user&apos;s product key."" default=""False"" values=""True,False"" required=""False"" />
<input name=""key"" description=""The user&apos;s product key."" required=""False"" />
<input name=""name"" description=""The user&apos;s name."" required=""True"" />
<input name=""email"" description=""The user&apos;s email address."" required=""True"" />
<output name=""productkey"" description=""The product key""/>
</rsb:info>");
	kw0.SetMethods("");
	D(kw0);
}


protected internal override void Exec(ScriptContext ctxi) {{
	{
	var ctx = ContextFactory.CreateWrapper();
	{
		// The referer check is skipped when there is no web context or when ctxi.Format.Validity.Depth() is
		// greater than 1.
		var func = ctx == null || ctxi.Format.Validity.Depth() > 1;
		if(!func) {
			{
				// With no request object the referer check is skipped and execution goes on to the
				// steps below.
				var resp = ctx.CreateRequest();
				if((resp != null)) {
					var referer = resp.GetFormValue("referer");
					var host = resp.GetFormValue("host");
					// This passes only with a non-empty referer that MatchesValue accepts against
					// "://" joined with the host value, where a null host counts as ""; an empty
					// or missing referer always fails.
					if(!(!RsbUtilities.IsNullOrEmpty(referer) && Extensions.MatchesValue<string, string>(referer, PathAndCryptoSupport.JoinPaths<string, string>("://", host == null ? "" : host, 576, 615), 217, 206))) {
						var hoe = ctx.CreateResponse();
						if((hoe != null)) {
							// The 403 is set only with a response object, but the return runs
							// either way, so no header, include or license call follows a failed
							// check.
							hoe.SetStatusCode2(403);
						}
						return;
					}
				}
			}
		}
	}
	}
	{
	var ctx = ContextFactory.CreateWrapper();
	{
		var func = ctx == null || ctxi.Format.Validity.Depth() > 1;
		if(!func) {
			var hoe = ctx.CreateResponse();
			hoe.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}
	}
	}
	{
	// The include path climbs one folder because this handler sits in src while config.rst is in
	// includes.
	IncludeHandler.ExecuteIncluded(new IncludeHandler("../includes/config.rst", (string)null, I()), ctxi);
	}
	{
		// Same rule as the modal: a lower-cased env of "net" gives the "-A" product suffix and the
		// file name as is, and any other env gives "-V" and a lower-cased file name.
		if(IfStatement.Evaluate(new IfStatement((string)null, (string)null, "notnull", (string)null, "'[_about.env | tolower]' == 'net'", (string)null), ctxi)) {
			{
			SetTag.Execute(new SetTag((string)null, "install.product", "[app.licprod]-A", (string)null, (string)null), ctxi);
			}
			{
			SetTag.Execute(new SetTag((string)null, "install.file", "[app.licfile]", (string)null, (string)null), ctxi);
			}
		} else {
			{
			SetTag.Execute(new SetTag((string)null, "install.product", "[app.licprod]-V", (string)null, (string)null), ctxi);
			}
			{
			SetTag.Execute(new SetTag((string)null, "install.file", "[app.licfile | tolower]", (string)null, (string)null), ctxi);
			}
		}
	}
	{
	// Runs last, after the tags are set, so the install values are in place when
	// portInstallLicense is called with "_input,install" and "_meta".
	RSBCallKeyWord.Execute(new RSBCallKeyWord("portInstallLicense", "_input,install", (string)null, "_meta", (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, I(), b(), (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, true, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, (ErrorCallback)null), ctxi);
	}
	}
}

public HelpPageBase GetRootKeyWord() {
	HelpPageBase r = this;
	return r;
}

public void ExecRSB(ScriptContext ctxi) {
	HelpPageBase.ApplyContext(this, ctxi);
}

	/// <summary>
	/// The values an RSA private CRT key of RsaKeyFactory keeps: modulus (Source), private exponent
	/// (Target), public exponent (Buffer), first prime (Cursor), prime exponents (Marker, Anchor) and
	/// coefficient (Sentinel).
	/// </summary>
	internal struct LicenseFieldSet
	{
		internal BigIntegerValue Source;
		internal BigIntegerValue Target;
		internal BigIntegerValue Buffer;
		internal BigIntegerValue Cursor;
		internal BigIntegerValue Marker;
		internal BigIntegerValue Anchor;
		internal BigIntegerValue Sentinel;
	}
	/// <summary>
	/// Returns the structure's dwSize field as it stands; the key and seed arguments take no part
	/// in the result.
	/// </summary>
	internal static int ReadStructSize<T0>(T0 structure, char key, int seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return structure.dwSize; }
}
}
