/*
 * Resolves child tags during page parsing: a tag that matches "asp:linkbutton" after passing
 * through Inv.t and eX.j is built as IlQ, and all other tags use the base resolution. It also
 * holds helpers for creating or opening files and for setting a GroupBox's TabStop.
 */
using System;
using System.Web; 
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.ServiceProcess;
using System.ComponentModel.Design;
using System.Management;

namespace shared30f
{
    #region Class IlI

    /// <summary>
    /// Control builder that swaps child link buttons for JavaScriptLinkButton so their links post back through
    /// script.
    /// </summary>
    class IlI : System.Web.UI.ControlBuilder 
    {
        public override System.Type GetChildControlType(System.String tagName,System.Collections.IDictionary attribs)
        {
            tagName = Inv.t<string>(tagName, 594, 595);
            if (eX.j<string, string>(tagName, "asp:linkbutton", 'ū', 'ę')) 
            {
                return typeof (IlQ);
            }
            else
            {
                return base.GetChildControlType(tagName,attribs);
            }
        }

        internal static System.IO.FileStream C<T0>(T0 path, char key1, short key2) where T0 : class
        {
            // The file mode comes from the keys. For example, key1 'a' (97) with key2 62 gives
            // 97^62 = 95, so the case is 0 and File.Create is used. A result of 1 uses OpenWrite,
            // and any other value returns null without touching the file.
            switch ((key1 ^ key2) - 95)
            {
                case 0:
                    return System.IO.File.Create((string)(object)path);
                case 1:
                    return System.IO.File.OpenWrite((string)(object)path);
                default:
                    return null;
            }
        }

        internal static void j<T0>(T0 groupBox, bool tabStop, char key1, int key2) where T0 : System.Windows.Forms.GroupBox
        {
            // Both key arguments are ignored.
            groupBox.TabStop = tabStop;
        }

        internal sealed class w
        {
            internal uint X;
        }
    }

    #endregion
}
