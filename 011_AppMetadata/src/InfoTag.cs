using System;
using System.Security;
using Microsoft.ReportingServices.DataProcessing;
using MelmeTro;

namespace App.Metadata
{
    /// <summary>
    /// This is the class which implements the rsb:info keyword.
    /// </summary>
    sealed internal class InfoTag : IRsbElement
    {
        /// <summary>
        /// The property to hold the description.
        /// </summary>
        private string description = "";
        /// <summary>
        /// The property to hold the response.
        /// </summary>
        private OperationExporter output = null;
        /// <summary>
        /// The property to hold the keywords
        /// </summary>
        private string keywords = "";
        /// <summary>
        /// The property to hold the title.
        /// </summary>
        private string title = "";
        /// <summary>
        /// The property to hold the treatas option.
        /// </summary>
        private string treatAs = "list";
        /// <summary>
        /// The internal url property.
        /// </summary>
        private string url = "";
        /// <summary>
        /// The node of the info tag.
        /// </summary>
        private XmlNode element;
        /// <summary>
        /// The properties attribute.
        /// </summary>
        private string properties = "";

        /// <summary>
        /// The constructor for the Info class.
        /// </summary>
        public InfoTag(XmlNode exprs)
        {
            element = exprs;

            // The parent of the info element is handed to the parser helper before any attribute
            // is read.
            ParserHelper.uJ(element.GetParent());

            ObjectEnumerator valsEnum = element.Attributes.CreateEnumerator();

            while (valsEnum.HasNext())
            {
                XmlAttribute argExpr = (XmlAttribute)valsEnum.NextItem();
                string attrName = argExpr.GetLocalName();
                string attrExpr = argExpr.GetValue();

                // Matching is by prefix, so "desc", "description" and "descr" all set the
                // description; desc, title and url are case sensitive while the later checks lower
                // the name first.
                if (attrName.StartsWith("desc"))
                {
                    description = attrExpr;
                }
                else if (attrName.StartsWith("title"))
                {
                    title = attrExpr;
                }
                else if (attrName.StartsWith("url"))
                {
                    url = attrExpr;
                }
                else if (attrName.ToLower().Equals("treatas"))
                {
                    treatAs = attrExpr;
                }
                else if (attrName.ToLower().Equals("keywords"))
                {
                    keywords = attrExpr;
                }
                else if (attrName.ToLower().StartsWith("prop"))
                {
                    properties = attrExpr;
                }
                else
                {
                    // Any other attribute fails the whole tag, which keeps misspelled attributes
                    // from being silently ignored.
                    throw new ScriptException("rsb:info", "Attribute " + attrName + " is not recognized by Info keyword.", element);
                }
            }

            try
            {
                // The attribute values are escaped before they are pasted in, so a value holding a
                // double quote or markup character cannot change the markup that is parsed below.
                string con = "<rsb:info description=\"" + SecurityElement.Escape(description) + "\" keywords=\"" + SecurityElement.Escape(keywords) + "\" title=\"" + SecurityElement.Escape(title) + "\" treatas=\"" + SecurityElement.Escape(treatAs) + "\" url=\"" + SecurityElement.Escape(url) + "\" properties=\"" + SecurityElement.Escape(properties) + "\">";

                ObjectEnumerator contentsEnum = element.GetChildren().CreateEnumerator();
                while (contentsEnum.HasNext())
                {
                    XmlNode actionExpr = (XmlNode) contentsEnum.NextItem();
                    // Only children that carry a print element are added; any other child node is
                    // left out of the rebuilt definition.
                    if (actionExpr.UserData is PrintElement)
                    {
                        PrintElement actionNE = (PrintElement)actionExpr.UserData;
                        // The print element is switched to literal before rendering so its text is
                        // copied into the definition as written.
                        actionNE.IsLiteral = true;
                        con += actionNE.RenderText(null);
                    }
                }

                con += "</rsb:info>";
                output = new OperationExporter(WebUtils.GetFileName(element.Document.cpn));
                output.ParseDefinition(con);
            }
            catch (RSBException ex)
            {
                // Parse errors are rethrown as script errors that point at this element, so the
                // failure is reported against the source tag.
                throw new ScriptException("rsb:info", ex.GetMessage(), element);
            }
        }

        /// <summary>
        /// This function executes the info tag.
        /// </summary>
        public void Apply(RequestContext curCtx)
        {
            // Pending work is flushed before the depth changes, so it runs at the depth that was
            // current when it was queued.
            curCtx.FlushPending();

            curCtx.SetDepth(element.Offset);
        }

        /// <summary>
        /// This function returns the contents of the info tag.
        /// </summary>
        public OperationExporter GetOutput()
        {
            OperationExporter ret = output;
            return ret;
        }

        /// <summary>
        /// This function returns the output of the info tag.
        /// </summary>
        public string GetName()
        {
            string ret = "";
            return ret;
        }
    }
}
