/*
 * Makes asp:linkbutton child tags build JavaScriptLinkButton instead. That control renders the
 * usual link markup into a buffer and then replaces its href attributes with a javascript:
 * postback reference built from the page, an ancestor control and the command name and argument.
 */
using System;
using System.Collections;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MelmeTro;

namespace QuadeRix {
    public class LinkButtonControlBuilder : System.Web.UI.ControlBuilder {
        public override Type GetChildControlType(string tagName, IDictionary attribs) {
            tagName = TransferEventsBase.EncodeValue<System.String>(tagName, 'ĕ', 270);
            // The tag name is transformed by EncodeValue before this comparison; tags that do not
            // match go to the base builder.
            return !MelmeTro.PortOps.SendFileOpBase.AreEqual<System.String, System.String>(tagName, "asp:linkbutton", 'Ɛ', 'ƭ') ? base.GetChildControlType(tagName, attribs) : typeof(JavaScriptLinkButton);
        }
    }
    public class JavaScriptLinkButton : System.Web.UI.WebControls.LinkButton {
        public override void RenderControl(System.Web.UI.HtmlTextWriter writer) {
            StringBuilder builder = new StringBuilder();
            TextWriter stringWriter = new StringWriter(builder);
            System.Web.UI.HtmlTextWriter htmlWriter = new System.Web.UI.HtmlTextWriter(stringWriter);
            // Rendering goes to a private buffer, not the page writer, so the markup can be
            // rewritten before it is sent.
            base.RenderControl(htmlWriter);
            object href = DictionaryLookup.i<System.Object, System.String>("href=\"javascript:{0}\"", GlacierVaultComponent.GetPostBackReference<System.Web.UI.Page, System.String, System.Web.UI.Control>(SqlServerKeys.GetControlPage<System.Web.UI.Control>(this, 389, 440), MelmeTro.help.mft.pg_applogs_rst.FindAncestorControl<System.Web.UI.Control>(this, 472, 394), TransferPump.ReplaceText<System.String, System.String, System.String>(CommandName, "::", CommandArgument, 'ŀ', 'ŋ'), 'Ϻ', 957), '˅', 750);
            // Every href="..." in the buffered markup is replaced, not only the first, and then
            // the result is written to the real writer.
            writer.Write(Regex.Replace(builder.ToString(), "href=\"[^\"]*\"", href as string));
        }
    }
}
