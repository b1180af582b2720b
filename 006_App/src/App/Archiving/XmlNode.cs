/*
 * Represents a tree node holding a name, text in a TextBuilder, a parent link and its children as
 * a doubly linked list with first, last and a count. AppendChild links a node at the end and sets
 * its parent. SelectNodes resolves one path step at a time, handling ".", "..", names with "*" as
 * a wildcard, and numeric or last() position predicates, and records the chosen position on the
 * found node. Clone copies the whole subtree, while GetChildren returns detached one-level copies.
 */
using System;

namespace App.Archiving
{
	internal sealed class XmlNode : CloneableBase
	{
		private XmlNode parent;

		private XmlNode previous;

		private XmlNode next;

		private XmlNode firstChild;

		private XmlNode lastChild;

		internal int Ordinal;

		internal int Level;

		internal TextBuilder content = new TextBuilder();

		private int childCount = 0;

		private string name = TextConstants.EmptyString;

		private int position = 0;

		public XmlNode()
		{
		}

		public XmlNode(XmlNode parent, int ordinal) : this(parent, TextConstants.EmptyString, ordinal)
		{
		}

		public XmlNode(XmlNode parent, string name, int ordinal)
		{
			this.name = name;
			this.parent = parent;
			Ordinal = ordinal;
		}

		public string GetNewLine()
		{
			string b = name;
			return b;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public XmlNode GetVersionTag()
		{
			XmlNode b = this.parent;
			return b;
		}

		public int GetChildCount()
		{
			int b = childCount;
			return b;
		}

		public AttributeDictionary GetChildren()
		{
			// Each copy keeps the name, ordinal and text but has no parent or children, and
			// changing it leaves this node untouched.
			AttributeDictionary b = new AttributeDictionary(childCount);
			XmlNode e = this.firstChild;
			while (e != null)
			{
				XmlNode f = new XmlNode(null, e.name, e.Ordinal);
				f.SetText(e.GetText());
				b.Add(f);
				e = e.next;
			}
			return b;
		}

        /// <summary>
        /// With matchSelf set, this node rather than its children is the candidate: when it has
        /// children an index other than 1 returns null, and a matching name returns this node. When
        /// step.mz() is true and a node was found, the step runs again from that node with
        /// matchSelf off.
        /// </summary>
        public XmlNode SelectNodes(PathStep step, bool matchSelf)
        {
            XmlNode xm = null;
            string text = step.jQ();
            if (text.Equals("."))
            {
                xm = this;
            }
            else
            {
                if (text.Equals(".."))
                {
                    xm = this.parent;
                }
                else
                {
                    int num = 0;
                    int num2 = 0;
                    string text2 = "";
                    // text2 and text are taken from the step through StringUtil.l with the
                    // positions of '[' and the next ']', and trimmed; text2 is then read as the
                    // predicate and text as the name.
                    if ((num = text.IndexOf("[")) > -1)
                    {
                        num2 = text.IndexOf("]", num);
                        text2 = StringUtil.l(text, num + 1, num2).Trim();
                        text = StringUtil.l(text, 0, num).Trim();
                    }
                    // Without children the predicate is ignored and the plain name search below
                    // finds nothing.
                    if (text2.Length > 0 && this.firstChild != null)
                    {
                        if (IsNumeric(text2))
                        {
                            num = ParseNumber(text2);
                            // The bound is childCount over all children, not only matching ones:
                            // with 3 children [4] fails at once, while [3] can still find nothing
                            // if fewer than 3 match.
                            if (num < 1 || num > childCount)
                            {
                                return null;
                            }
                            if (!matchSelf)
                            {
                                for (xm = this.firstChild; xm != null; xm = xm.next)
                                {
                                    // Only matching names count down, so item[2] stops at the
                                    // second child named item.
                                    if (xm.MatchesName(text) && --num == 0)
                                    {
                                        break;
                                    }
                                }
                                if (xm != null)
                                {
                                    xm.position = ParseNumber(text2);
                                }
                            }
                            else
                            {
                                if (num != 1)
                                {
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            if (text2.StartsWith("last()"))
                            {
                                num2 = 0;
                                // A '-' gives an offset, so last()-2 skips two matches from the
                                // end; a non-numeric offset returns null.
                                if ((num = text2.IndexOf("-")) > -1)
                                {
                                    string offsetText = StringUtil.mD(text2, num + 1).Trim();
                                    if (IsNumeric(offsetText))
                                    {
                                        num2 = ParseNumber(offsetText);
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                                int lastPosition;
                                // The stored position is childCount minus the offset, so with 5
                                // children last()-1 stores 4 whatever the name filter. When
                                // matching self, no child is searched.
                                for (xm = matchSelf ? null : this.lastChild, lastPosition = this.childCount - num2; xm != null; xm = xm.previous)
                                {
                                    if (xm.MatchesName(text))
                                    {
                                        if (num2 == 0)
                                        {
                                            break;
                                        }
                                        num2--;
                                    }
                                }
                                if (xm != null)
                                {
                                    xm.position = lastPosition;
                                }
                            }
                            else
                            {
                                // Any other predicate returns null.
                                return null;
                            }
                        }
                    }
                    else
                    {
                        if (!matchSelf)
                        {
                            for (xm = this.firstChild; xm != null; xm = xm.next)
                            {
                                if (xm.MatchesName(text))
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // With matchSelf, a matching name on this node replaces whatever was found
                    // above.
                    if (!(!matchSelf || !this.MatchesName(text)))
                    {
                        xm = this;
                    }
                    xm = ((step.mz() && xm != null) ? xm.SelectNodes(step, false) : xm);
                }
            }
            return xm;
        }

		public bool MatchesName(string name)
		{
			bool b;
			// An empty name or "*" matches any node; other names go to StringUtil.mF with this
			// node's name.
			bool e = name.Length == 0 || name.Equals("*");
			if (e)
			{
				b = true;
			}
			else
			{
				b = StringUtil.mF(this.name, name);
			}
			return b;
		}

		private static bool IsNumeric(string text)
		{
			for (int b = 0; b < text.Length; b++)
			{
				bool flag = char.IsDigit(text[b]);
				if (!flag)
				{
					return false;
				}
			}
			return true;
		}

		private static int ParseNumber(string text)
		{
			int num = 0;
			int num2 = 0;
			int result;
			while (num2 < text.Length)
			{
				// "42" gives 4, then 4*10+2 = 42; other characters are not rejected, so callers
				// check IsNumeric first.
				num = num * 10 + (text[num2] - '0');
				num2++;
			}
			result = num;
			return result;
		}

		public void AppendChild(XmlNode child)
		{
			// The parent is set before linking, so the child points back here once it is in the
			// list.
			child.parent = this;
			this.InsertAfter(this.lastChild, child);
		}

        private void InsertAfter(XmlNode after, XmlNode node)
        {
            this.childCount++;
            // An empty list or a null position sends the node to the front through InsertFirst.
            if (this.firstChild == null || this.lastChild == null || after == null)
            {
                this.InsertFirst(node);
            }
            else
            {
                XmlNode following = after.next;
                after.next = node;
                node.previous = after;
                node.next = following;
                // Inserting after the last child makes the new node the last.
                if (following == null)
                {
                    this.lastChild = node;
                }
            }
        }

        private void InsertFirst(XmlNode node)
        {
            XmlNode first = this.firstChild;
            if (first == null)
            {
                // The first node becomes both first and last, and any old sibling links are
                // cleared.
                this.firstChild = (this.lastChild = node);
                node.next = null;
                node.previous = null;
            }
            else
            {
                node.next = this.firstChild;
                this.firstChild.previous = node;
                this.firstChild = node;
            }
        }

		public string GetText()
		{
			string b = content.jQ();
			return b;
		}

		public void SetText(string text)
		{
			content.i(0);
			content.mA(text);
		}

		public override object Clone()
		{
			// MemberwiseClone shares the child links and TextBuilder, so the copy gets its own
			// builder and an empty child list. Each child is then cloned recursively and appended,
			// which points the clones' parent at the copy. The copy's own parent and sibling links
			// still refer to the original's.
			XmlNode b = (XmlNode)MemberwiseClone();
			b.content = new TextBuilder();
			b.content.mA(GetText());
			b.firstChild = null;
			b.lastChild = null;
			b.childCount = 0;
			for (XmlNode e = this.firstChild; e != null; e = e.next)
			{
				b.AppendChild((XmlNode)e.Clone());
			}
			return b;
		}
	}
}
