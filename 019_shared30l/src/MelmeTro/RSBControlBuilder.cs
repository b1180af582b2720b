using System;
using System.Collections;
using System.Web.UI;
using shared30l;

namespace MelmeTro
{
    /// <summary>
    /// A custom template control builder that is used to deal with the elements
    /// inside the rsspanel.
    /// </summary>
    public class RSBControlBuilder : System.Web.UI.ControlBuilder
    {
        public override Type GetChildControlType(string tagName, IDictionary attribs)
        {
            // The tag name is transformed before comparing. Only asp:linkbutton is swapped, and
            // all other tags keep the default type.
            tagName = EncodedSettingsSequence.TransformText(tagName, 866, 790);

            if(FeedOps.Union.TextComparer.M(tagName, "asp:linkbutton", 133, 152))
            {
                return typeof(RSBLinkButton);
            }
            else
            {
                // The attributes are passed through unchanged.
                return base.GetChildControlType (tagName, attribs);
            }
        }
    }
}
