/*
 * Builds an rsb:info XML element from a config node's attributes and the content of its
 * print-statement children, and loads it into an OperationInfo once, in the constructor. Each
 * attribute is sorted into one of nine slots or rejected. The slots are escaped into attribute
 * text, child output goes between the tags, and the finished string is handed to the new
 * OperationInfo. That object sits in output.Owner, where GetResponse and SetResponse read and
 * replace it, while Execute only reports position to the context.
 */
using System;

using MelmeTro;
using RSSBus.Config;

namespace EltaFen
{
    sealed internal class InfoKeyword : ExecutableNode
    {
        /// <summary>
        /// The config node this keyword was parsed from; used for error locations, the line number
        /// reported by Execute and the location comment in Explain.
        /// </summary>
        ConfigNode node;
        CryptKeyContainer.ByteSourceFour output = new CryptKeyContainer.ByteSourceFour();

        public InfoKeyword(ConfigNode x)
        {
            bool StmtBool;

            output.Owner = null;
            node = x;

            string strDesc = "";
            string strKeywords = "";
            string strTitle = "";
            // Default kept when no treatas attribute appears, so the emitted element carries
            // treatas="list" unless overridden.
            string strTreatAs = "list";
            string strURL = "";
            string strProperties = "";
            // Three states: -1 means no validate attribute was given, 1 means true and 0 means
            // false; only -1 leaves the validate attribute out of the XML.
            int iValidate = -1;
            string strCompile = "";
            string strConn = "";

            ProcessorFactory.CreateProcessor(node.GetParent());

            ListCursor enm = node.bindings.GetCursor();
            while (enm.HasNext())
            {
                // When a name repeats, or two names fall into the same prefix slot, the later
                // value overwrites the earlier one.
                Cookie att = (Cookie)enm.Next();
                string strAttName = att.GetName();

                object value = att.GetValue();
                // The desc, title and url checks are case-sensitive prefix matches, so
                // "description" lands in the desc slot, while "Title" falls through every later
                // check and ends at the throw below.
                StmtBool = strAttName.StartsWith("desc");
                if (StmtBool)
                {
                    strDesc = (value as string);
                }
                else
                {
                    StmtBool = strAttName.StartsWith("title");
                    if (StmtBool)
                    {
                        strTitle = (value as string);
                    }
                    else
                    {
                        StmtBool = strAttName.StartsWith("url");
                        if (StmtBool)
                        {
                            strURL = (value as string);
                        }
                        else
                        {
                            // From here the name is lower-cased first; treatas, keywords,
                            // validate, compileoptions and connection must match whole, while prop
                            // only needs to be a prefix, so "Properties" fits.
                            StmtBool = (strAttName.ToLower() == "treatas");
                            if (StmtBool)
                            {
                                strTreatAs = (value as string);
                            }
                            else
                            {
                                StmtBool = (strAttName.ToLower() == "keywords");
                                if (StmtBool)
                                {
                                    strKeywords = (value as string);
                                }
                                else
                                {
                                    StmtBool = strAttName.ToLower().StartsWith("prop");
                                    if (StmtBool)
                                    {
                                        strProperties = (value as string);
                                    }
                                    else
                                    {
                                        StmtBool = (strAttName.ToLower() == "validate");
                                        if (StmtBool)
                                        {
                                            // Any text other than "true", in any case, counts as
                                            // false: validate="TRUE" gives 1, validate="yes" gives
                                            // 0.
                                            iValidate = ((value as string).ToLower() == "true" ? 1 : 0);
                                        }
                                        else
                                        {
                                            StmtBool = (strAttName.ToLower() == "compileoptions");
                                            if (StmtBool)
                                            {
                                                strCompile = (value as string);
                                            }
                                            else
                                            {
                                                StmtBool = (strAttName.ToLower() == "connection");
                                                if (StmtBool)
                                                {
                                                    strConn = (value as string);
                                                }
                                                else
                                                {
                                                    // An attribute matching none of the slots stops
                                                    // construction, with the error tied to this node.
                                                    throw new LocatedRsbException("rsb:info", "Attribute " + strAttName + " is not recognized by Info keyword.", node);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            try
            {
                TextBuffer xmlInfo = new TextBuffer();

                // Values are escaped as they are appended, so a quote or angle bracket in an
                // attribute value cannot change the XML text.
                xmlInfo.Append("<rsb:info description=\"").Append(System.Security.SecurityElement.Escape(strDesc));
                xmlInfo.Append("\" keywords=\"").Append(System.Security.SecurityElement.Escape(strKeywords));
                xmlInfo.Append("\" title=\"").Append(System.Security.SecurityElement.Escape(strTitle));
                xmlInfo.Append("\" treatas=\"").Append(System.Security.SecurityElement.Escape(strTreatAs));
                xmlInfo.Append("\" url=\"").Append(System.Security.SecurityElement.Escape(strURL));
                xmlInfo.Append("\" properties=\"").Append(System.Security.SecurityElement.Escape(strProperties));
                xmlInfo.Append("\" compileoptions=\"").Append(System.Security.SecurityElement.Escape(strCompile));
                xmlInfo.Append("\" connection=\"").Append(System.Security.SecurityElement.Escape(strConn));
                xmlInfo.Append("\" ");

                // Written only when the attribute was present, so an absent validate stays absent
                // rather than becoming false.
                if (iValidate != -1)
                {
                    xmlInfo.Append("validate=\"").Append((iValidate == 1 ? "true" : "false")).Append("\" ");
                }

                xmlInfo.Append(">");

                // Append the content of every child print statement.
                ObjectList children = node.ListChildren();
                ListCursor childCursor = children.GetCursor();

                while (childCursor.HasNext())
                {
                    ConfigNode child = (ConfigNode)childCursor.Next();

                    // Children whose tag is not a PrintStatement are skipped; each print statement
                    // is marked literal before its content is taken with a null second argument,
                    // and that content is appended as-is between the tags, unlike the escaped
                    // attribute values.
                    if (child.tag is PrintStatement)
                    {
                        PrintStatement ps = (PrintStatement)child.tag;
                        ps.IsLiteral = true;
                        xmlInfo.Append(PrintStatement.GetContent(ps, null));
                    }
                }

                xmlInfo.Append("</rsb:info>");

                // The converter is created from the source's data encoding; the assembled XML
                // text, not a location, is then passed to LoadFromUrl on the new object.
                OperationInfo info = new OperationInfo(ValueConverter.CreateEncoded(node.source.DataEncoding));
                output.Owner = info;

                output.Owner.LoadFromUrl(xmlInfo.ToString());
            }
            catch (RSBException e)
            {
                // Rewrapping attaches this node's location to the message; exceptions of other
                // types pass through unchanged.
                throw new LocatedRsbException("rsb:info", e.GetMessage(), node);
            } 
        }

        public void Execute(BusContext context)
        {
            // Running the node only notifies the listener and records this node's line number on
            // the context; the info built in the constructor is not touched.
            context.NotifyListener();
            context.SetLevel(node.lineNumber);
        }

        public OperationInfo GetResponse()
        {
            // Returns the object built in the constructor unless SetResponse has since replaced
            // it.
            return output.Owner;
        }

        public void SetResponse(OperationInfo r)
        {
            output.Owner = r;
        }

        public void Explain(CodeWriter h)
        {
            // The location comment is written only when a node is present; the fixed comment below
            // is always written.
            bool StmtBool = node != null;
            if (StmtBool)
            {
                h.WriteLocationComment(node).NewLine();
            }

            h.WriteComment("There is nothing to be done when Info Executes").NewLine();
        }
    }
}
