using System;


using MelmeTro;


namespace EltaFen {
  /// <summary>
  /// Handler for rsb:unset. Removes an item, an attribute, or adds a namespace declaration to the
  /// target item.
  /// </summary>
  internal sealed class UnsetElement : ExecutableNode {
    private Formatter m_IdxNode;
    private Formatter m_nsNode;
    private ConfigNode m_nOld;
    private AttributeTable.ValueSlot m_strName = new AttributeTable.ValueSlot();


    public UnsetElement(ConfigNode node) {
      m_nOld = node;
      ListCursor enumeratorattr = m_nOld.bindings.GetCursor();
      while(enumeratorattr.HasNext()) {
        Cookie entry = (Cookie)enumeratorattr.Next();
        String name = entry.GetName();
        String val = entry.GetValue();
        // Attribute names match case-insensitively and only exactly, unlike rsb:throw's prefix
        // matching.
        if (ByteConverter.EqualsIgnoreCase(name, "item")) {
          m_strName.Value = new Formatter(val, m_nOld);
        } else if (ByteConverter.EqualsIgnoreCase(name, "attr")) {
          m_IdxNode = new Formatter(val, m_nOld);
        }else if (ByteConverter.EqualsIgnoreCase(name, "ns")) {
          m_nsNode = new Formatter(val, m_nOld);
        } else {
          throw new LocatedRsbException("rsb:unset", "Unknown attribute \"" + name + "\".", 
              m_nOld);
        }
      }
    }

    public UnsetElement(String item, String attr, String ns) {
      if (item != null) {
        m_strName.Value = new Formatter(item, null);
      }
      if (attr != null) {
        m_IdxNode = new Formatter(attr, null);
      }
      if (ns != null) {
        m_nsNode = new Formatter(ns, null);
      }
    }

    public void Generate(BusContext context) {
      context.NotifyListener();
      context.SetLevel(m_nOld.lineNumber);
      Unset(this, context);
    }

    /// <summary>
    /// The target item is the named item when one is given, otherwise it is popped from the scope.
    /// </summary>
    public static void Unset(UnsetElement node, BusContext context) {
      FeedData rsbItem = null;
      if (node.m_strName.Value != null) {//check for parent objects
        rsbItem = context.TryFindItem(node.m_strName.Value.EvaluateRuntime(context));
      } else {
        rsbItem = context.PopScope();
      }

      String attrName = null;
      if (node.m_IdxNode != null) {
        attrName = node.m_IdxNode.EvaluateRuntime(context);
        int j = 0;
        // A dotted attribute overrides the target. For "a.b", item "a" is looked up and attribute
        // "b" removed. Only the first dot splits, so "a.b.c" gives item "a" and attribute "b.c".
        if ((j = attrName.IndexOf('.')) != -1) {
          rsbItem = context.TryFindItem(ByteConverter.SubstringRange(attrName, 0, j));
          attrName = ByteConverter.SubstringFrom(attrName, j + 1);
        }
      }
      if (node.m_nsNode != null && rsbItem != null) {
        NamespaceDeclaration ns = new NamespaceDeclaration(node.m_nsNode.EvaluateRuntime(context));
        rsbItem.AddNamespace(ns.Prefix, ns.Uri);
      } 
      // When an attribute name is set, only the attribute is removed, never the item itself.
      if (rsbItem != null) {
        if (attrName != null) {
          rsbItem.RemoveAttr(attrName);
        } else if (node.m_strName.Value != null) {
          // Items whose names begin with "_" cannot be deleted. The name is evaluated again each
          // time it is used here.
          if (node.m_strName.Value.EvaluateRuntime(context).StartsWith("_")) {
            throw new LocatedRsbException("rsb:unset", "You cannot delete an item whose name start with _ :" + node.m_strName.Value.EvaluateRuntime(context), node.m_nOld);
          }
          context.RemoveUserItem(node.m_strName.Value.EvaluateRuntime(context));
        }
      }
    }

    public void WriteCode(CodeWriter prt)
    {
      if (m_nOld != null)
      {
        prt.WriteLocationComment(m_nOld).NewLine();
      }
      prt.Write("RSBUnsetKeyWord.Exec(").WriteCall("RSBUnsetKeyWord", new object[] { m_strName.Value, m_IdxNode, m_nsNode }).Write(", ").Pop().Write(")").EndStatement();          
    }

  }
}
