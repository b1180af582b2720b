/*
 * Builds a tree of named string values from XML and searches it by name. _parseNode turns each
 * element into a node whose Kids hold its child elements and its attributes, each linked back
 * through Parent. Attributes become leaf nodes named "//" plus the attribute name. The XmlToCNode
 * overloads load XML text or take a parsed document and pass its root element to _parseNode;
 * GetNode then looks for a name among a node's kids and, failing that, throughout its subtree.
 */
using System;
using System.Xml;
using System.Security;

namespace MelmeTro.AppServer
{
    [Serializable]
    public class CConfigNode : MarshalByRefObject
    {
        public String Name;
        public String Val;
        /// <summary>
        /// After parsing, element children come first and attribute nodes follow; this stays null
        /// when the element had neither.
        /// </summary>
        public CConfigNode[] Kids;
        public CConfigNode Parent;

        public CConfigNode GetNode(String Nody)
        {
            // A node with no kids yields null even for an empty Nody, so leaves, attribute nodes
            // included, never return themselves.
            if (this.Kids == null) return null;
            if (Nody == "") return this;
            CConfigNode C = null;
            for (int i = 0; i < this.Kids.Length; i++)
            {
                if ((Kids[i].Name == Nody) || (Kids[i].Name.StartsWith(Nody + "/")))
                {
                    if (Kids[i].Name == Nody) return Kids[i];
                    // For Nody "a" and a kid named "a/b", this searches that kid's subtree for
                    // "/b".
                    C = Kids[i].GetNode(Kids[i].Name.Substring(Nody.Length));
                    if (C != null) return C;
                }
            }

            C = null;
            // Fallback: a depth-first search of each kid's subtree for the full name, returning
            // the first match in kid order.
            for (int i = 0; i < this.Kids.Length; i++)
            {
                C = Kids[i].GetNode(Nody);
                if (C != null) return C;
            }

            return null;
        }


        public CConfigNode XmlToCNode(String S)
        {
            XmlDocument O = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while loading.
            O.XmlResolver = null;
            O.LoadXml(S);
            // The result's Parent is this node, but the result is not added to this node's Kids.
            return _parseNode(this, O.DocumentElement);
        }

        public static CConfigNode XmlToCNode(String S, bool C)
        {
            XmlDocument O = new XmlDocument();
            O.XmlResolver = null;
            O.LoadXml(S);
            return _parseNode(null, O.DocumentElement);
        }
        public static CConfigNode XmlToCNode(XmlDocument O, bool C)
        {
            return _parseNode(null, O.DocumentElement);
        }

        static CConfigNode _parseNode(CConfigNode Par, XmlNode node)
        {
            if (node is XmlElement)
            {
                CConfigNode Ms = new CConfigNode();
                Ms.Parent = Par;
                Ms.Name = node.Name;
                // Only the first child's value is captured; when that child is an element, Val is
                // null.
                Ms.Val = (node.FirstChild?.Value);

                if (node.Attributes != null)
                {
                    if (node.Attributes.Count > 0)
                    {
                        Ms.Kids = new CConfigNode[node.Attributes.Count];
                        int p = 0;
                        foreach (XmlAttribute attribute in node.Attributes)
                        {
                            Ms.Kids[p] = new CConfigNode();
                            Ms.Kids[p].Name = "//" + attribute.Name;
                            Ms.Kids[p].Val = attribute.Value;
                            Ms.Kids[p].Parent = Ms;
                            p++;
                        }
                    }
                }

                if (node.HasChildNodes)
                {
                    // Selects only child elements; text and other node types are skipped here.
                    XmlNodeList jnlist = node.SelectNodes("./*");
                    if (jnlist.Count >= 1)
                    {
                        int chlen = Ms.Kids == null ? jnlist.Count : jnlist.Count + Ms.Kids.Length;
                        CConfigNode[] Chdn = new CConfigNode[chlen];
                        int p1 = 0;
                        for (; p1 < jnlist.Count; p1++)
                        {
                            Chdn[p1] = _parseNode(Ms, jnlist.Item(p1));
                        }

                        if (Ms.Kids != null)
                            Array.Copy(Ms.Kids, 0, Chdn, p1, (Ms.Kids.Length));
                        Ms.Kids = Chdn;
                    }
                }


                return Ms;
            }
            else
                return null;
        }
    }
}
