/*
 * Renders a fixed 401 Unauthorized panel as HTML. Exec first adds an X-Frame-Options SAMEORIGIN
 * header, then writes the literal markup through PrintElement. ExecRSB runs the page by applying
 * this instance to the given script context, and GetRootKeyWord returns the instance itself.
 */
using System;
using MelmeTro;
using QuadeRix;
using nsoftware.Sys;
namespace MelmeTro
{
	internal sealed class unauth_rst : HelpPageBase, IKeywordResolver
	{
		internal sealed class Context {
			internal QuadeRix.DnsClient Target;
		}
		public unauth_rst()
			: base(null, null, null, "*")
		{
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			// Set the X-Frame-Options header
			IFileAccessor r = ContextFactory.CreateWrapper();
			// The header is set only when a wrapper exists and the format depth is at most 1;
			// otherwise the markup is written with no header.
			if ((r != null) && (ctxi.Format.Validity.Depth() <= 1))
			{
				IDirectoryWriter res = r.CreateResponse();
				res.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			PrintElement __literal = new PrintElement("<div class=\"panel panel-danger\">\r\n  <div class=\"panel-heading\">\r\n    <h3 class=\"panel-title\">401 Unauthorized</h3>\r\n  </div>\r\n  <div class=\"panel-body\">\r\n    You do not have authorization to view the requested page.  Contact the administrator of your application or login as a different user.\r\n  </div>\r\n</div>\r\n", false, false);
			PrintElement.WriteOutput(__literal, ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase ret = this;
			return ret;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	} //end unauth_rst
}
