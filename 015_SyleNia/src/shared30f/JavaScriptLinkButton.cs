/*
 * A LinkButton that renders into a buffer and rewrites every href attribute in its markup to a
 * javascript: postback reference before writing the result out. It also carries small helpers for
 * RSA parameter import, equality and service listing.
 */
using System;
using System.Web; 
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using System.ServiceProcess;
using System.ComponentModel.Design;
using System.Management;

namespace shared30f
{
    #region Class JavaScriptLinkButton

    class JavaScriptLinkButton : LinkButton
    {
        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            System.Text.StringBuilder builder = new StringBuilder();
            System.IO.StringWriter stringWriter = new StringWriter(builder);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            base.RenderControl(htmlWriter);
            string s = stringWriter.ToString();
            System.Text.RegularExpressions.Regex regex = new Regex("href=\"[^\"]*\"");
            // The postback targets Parent, not this button, with the argument
            // CommandName::CommandArgument. For example, "Delete" and "7" give "Delete::7", so
            // Parent must handle the event.
            s = regex.Replace(s, String.Format("href=\"javascript:{0}\"", Page.ClientScript.GetPostBackEventReference(this.Parent, CommandName + "::" + CommandArgument)));
            writer.Write(s);
        }

        internal static void r<T0>(T0 rsa, System.Security.Cryptography.RSAParameters parameters, int key1, int key2) where T0 : System.Security.Cryptography.RSA
        {
            rsa.ImportParameters(parameters);
        }

        internal static bool G<T0, T1>(T1 first, T0 second, int key1, int key2)
        {
            // first must not be null, or the Equals call throws NullReferenceException; the key
            // arguments are ignored.
            return ((object)first).Equals((object)second);
        }

        internal static System.ServiceProcess.ServiceController[] Y(char key1, int key2)
        {
            return System.ServiceProcess.ServiceController.GetServices();
        }
    }

    #endregion
}
