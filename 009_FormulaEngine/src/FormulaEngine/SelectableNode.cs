using System;

namespace FormulaEngine
{
  #region class SelectableNode

  /// <summary>
  ///  A class representing a node of a tree that can be selected by path steps.
  /// </summary>
  /// 
  internal sealed class SelectableNode : CloneableBase
  {
    #region constructors

    /// <summary>
    ///  Constructor of a SelectableNode object.
    /// </summary>
    /// 
    public SelectableNode()
    {
    }

    /// <summary>
    ///  Constructor of a SelectableNode object.
    /// </summary>
    /// 
    public SelectableNode(SelectableNode parent, int xfer)
      : this(parent, EmptyString, xfer)
    {
    }

    /// <summary>
    ///  Constructor of a SelectableNode object.
    /// </summary>
    /// 
    public SelectableNode(SelectableNode parent, string name, int xfer)
    {
      // Only the parent link is set. The node is not added to the parent's children; AppendChild
      // does that.
      m_name = name;
      m_parent = parent;
      Index = xfer;
    }
    #endregion

    #region private variables
    private SelectableNode m_parent, m_prev, m_next, m_first, m_last;
    internal int Index, Depth;
    internal TextBuilder Value = new TextBuilder();
    private int m_numChildren = 0;
    private string m_name = EmptyString;
    private int lastFoundIndex = 0;
    #endregion

    #region public methods

    /// <summary>
    /// Get the node's name.
    /// </summary>
    /// 
    public new string GetEnvironmentNewLine()
    {
      return m_name;
    }

    /// <summary>
    /// Set the node's name.
    /// </summary>
    /// 
    public void SetName(string name)
    {
      m_name = name;
    }

    /// <summary>
    /// Get the parent node.
    /// </summary>
    /// 
    public new SelectableNode GetDotNetVersionName()
    {
      return m_parent;
    }

    /// <summary>
    /// Get the number of children.
    /// </summary>
    /// 
    public int GetChildCount()
    {
      return m_numChildren;
    }

    /// <summary>
    /// Get copies of the children.
    /// </summary>
    /// 
    public ObjectList3 GetChildren()
    {
      // The copies have a null parent and no children. Only the name, index and value are carried
      // over.
      ObjectList3 l = new ObjectList3(m_numChildren);

      for (SelectableNode node = m_first; node != null; node = node.m_next)
      {
        SelectableNode n = new SelectableNode(null, node.m_name, node.Index);
        n.SetValue(node.GetValue());
        l.Add(n);
      }
      return l;
    }

    /// <summary>
    /// Resolves the next path step, supporting ".", "..", "[n]" and "[last()]" / "[last() - n]" filters.
    /// </summary>
    ///
    public SelectableNode SelectStep(StringTokenizer dot, bool b)
    {
      SelectableNode matchedChild = null;
      SelectableNode it;
      // Consumes one token per call and recurses for the rest. When b is true, this node itself is
      // tested against the first name.
      string nodeName = dot.NextToken();

      if (nodeName.Equals("."))
      {
        matchedChild = this;
      }
      else if (nodeName.Equals(".."))
      {
        matchedChild = m_parent;
      }
      else
      {
        int p = 0, i = 0;
        string matchFilter = ""; // default value when filter empty
        // For "row[2]", the name becomes "row" and the filter becomes "2".
        if ((p = nodeName.IndexOf("[")) >= 0)
        {
          i = nodeName.IndexOf("]", p);
          matchFilter = TextHelper.Slice(nodeName, p + 1, i).Trim();
          nodeName = TextHelper.Slice(nodeName, 0, p).Trim();
        }

        // A filter on a node without children falls through to the plain name search, which then
        // finds nothing.
        if (matchFilter.Length > 0 && m_first != null)
        {
          if (IsInteger(matchFilter))
          {
            p = GetInteger(matchFilter);

            // The range is checked against all children, not just those with a matching name.
            if (p < 1 || p > m_numChildren)
            {
              return null;
            }

            if (!b)
            {
              matchedChild = m_first;
              // p is decremented only on name matches, so [2] selects the second child with that
              // name.
              while (matchedChild != null && (!matchedChild.MatchesName(nodeName) || --p != 0))
              {
                matchedChild = matchedChild.m_next;
              }
              if (matchedChild != null)
              {
                // Records the requested position, not the child's position among all siblings.
                matchedChild.lastFoundIndex = GetInteger(matchFilter);
              }
            }
            else if (p != 1)
            {
              // For the starting node only [1] is accepted. Line 1589 then selects the node itself
              // if its name matches.
              return null;
            }
          }
          else if (matchFilter.StartsWith("last()"))
          {
            // Only "last()" and "last() - n" are handled
            i = 0;
            // For "last() - 1", i is 1, so the second-to-last matching child is returned. Text
            // after "-" that is not all digits gives null.
            if ((p = matchFilter.IndexOf("-")) >= 0)
            {
              string checkNumber = TextHelper.Tail(matchFilter, p + 1).Trim();
              if (IsInteger(checkNumber))
              {
                i = GetInteger(checkNumber);
              }
              else
              {
                return null;
              }
            }
            // When matching self, no child is searched. The recorded position counts all
            // children; for example, 5 children and i = 1 give 4.
            matchedChild = b ? null : m_last;
            p = m_numChildren - i;
            while (matchedChild != null && (!matchedChild.MatchesName(nodeName) || i-- != 0))
            {
              matchedChild = matchedChild.m_prev;
            }
            if (matchedChild != null)
            {
              matchedChild.lastFoundIndex = p;
            }
          }
          else
          {
            return null;
          }
        }
        else
        {
          if (!b)
          {
            matchedChild = m_first;
            while (matchedChild != null && !matchedChild.MatchesName(nodeName))
            {
              matchedChild = matchedChild.m_next;
            }
          }
        }
      }

      // For the starting node, a name match selects the node itself whatever the filter found.
      if (b && MatchesName(nodeName))
      {
        matchedChild = this;
      }

      if (dot.HasMoreTokens() && matchedChild != null)
      {
        it = matchedChild.SelectStep(dot, false);
      }
      else
      {
        it = matchedChild;
      }

      return it;
    }

    /// <summary>
    /// Checks is string only contains digits
    /// </summary>
    private static bool IsInteger(string value)
    {
      // An empty string counts as an integer, and GetInteger then returns 0.
      int i = 0;
      while (i < value.Length)
      {
        if (!Char.IsDigit(value[i]))
        {
          return false;
        }
        i++;
      }
      return true;
    }

    /// <summary>
    /// Converts digits from string to integer value
    /// </summary>
    private static int GetInteger(string value)
    {
      int c = 0,
      i = 0;
      while (i < value.Length)
      {
        // Each digit's value is its character minus '0'. For example, "42" gives 4 * 10 + 2.
        c = c * 10 + (value[i] - 48);
        i++;
      }
      return c;
    }

    /// <summary>
    /// Add an existing node to the end of this node's list of children.
    /// </summary>
    /// 
    public void AppendChild(SelectableNode child)
    {
      child.m_parent = this;
      AddChild(m_last, child);
    }

    /// <summary>
    /// Subroutine to add a child after the given one.
    /// </summary>
    /// 
    private void AddChild(SelectableNode h, SelectableNode node)
    {
      // The count rises before the node is linked, in every branch.
      ++m_numChildren;

      // A null anchor or an empty list puts the node at the front.
      if (m_first == null || m_last == null || h == null)
      {
        AddFirstChild(node);
        return;
      }

      SelectableNode saveNext = h.m_next;
      h.m_next = node;
      node.m_prev = h;
      node.m_next = saveNext;
      if (saveNext == null)
      {
        m_last = node;
      }
    }

    /// <summary>
    /// Insert a node at the front of this node's list of children.
    /// </summary>
    /// 
    private void AddFirstChild(SelectableNode node)
    {
      if (m_first == null)
      {
        m_first = m_last = node;
        node.m_next = null;
        node.m_prev = null;
        return;
      }
      node.m_next = m_first;
      m_first.m_prev = node;
      m_first = node;
    }

    /// <summary>
    ///  Match name.
    /// </summary>
    /// 
    /// <param name="name">Child name</param>
    /// 
    /// <returns>True if matching, false otherwise.</returns>
    /// 
    public bool MatchesName(string name)
    {
      bool b;
      // An empty name or "*" matches any node.
      if (name.Length == 0 || name.Equals("*"))
      {
        b = true;
      }
      else
      {
        b = TextHelper.EqualsIgnoreCase(m_name, name);
      }
      return b;
    }

    /// <summary>
    /// Get the node's value.
    /// </summary>
    /// 
    public string GetValue()
    {
      return Value.Text();
    }

    /// <summary>
    /// Set the node's value.
    /// </summary>
    /// 
    public void SetValue(string value)
    {
      // Clears the buffer first so the new value replaces the old one instead of adding to it.
      Value.Truncate(0);
      Value.Append(value);
    }

    /// <summary>
    ///  <para>Object cloner.</para>
    /// </summary>
    /// 
    public override object Clone()
    {
      // The clone shares the parent, sibling and child links and the same Value builder with the
      // original.
      object b = this.MemberwiseClone();
      return b;
    }

    #endregion
  }
  #endregion
}
