using System;
using System.Text;
using System.IO;
using System.Web.UI;
using System.Text.RegularExpressions;
using shared30l;

namespace MelmeTro
{
    /// <summary>
    /// A simple linkbutton based web control.
    /// </summary>
    public class RSBLinkButton : System.Web.UI.WebControls.LinkButton
    {
        /// <summary>
        /// Renders the RSBLinkButton control by changing the postback script to a javascript.
        /// </summary>
        /// <param name="writer">A HtmlTextwriter.</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter tw = new StringWriter(sb);
            HtmlTextWriter hw = new HtmlTextWriter(tw);

            // The base control renders into a string first, so its href can be rewritten before
            // anything reaches the real writer.
            base.RenderControl(hw);

            // The postback argument joins name and argument with "::", so CommandName "Save" and
            // CommandArgument "42" give "Save::42".
            string toReplace = string.Format("href=\"javascript:{0}\"", cM.r(Page, InputBuffer.C(this, 998, 923), CommandName + "::" + CommandArgument, 703, 674));
            // The match takes the closing quote too. Every href in the output is replaced.
            string nResult = System.Text.RegularExpressions.Regex.Replace(sb.ToString(), "href=\"[^\"]*\"", toReplace);

            writer.Write(nResult);
        }
    }
}
