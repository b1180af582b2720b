/*
 * Implements rsb:unset, which removes an attribute, a namespace declaration or a whole item.
 * Handle picks the target through TryGetItem or the output item. An "item.attr" form of attr
 * switches to that item. After that it removes the namespace and then either the attribute or the
 * named item. A target that is not found makes the tag do nothing, apart from evaluating the
 * expressions.
 */
using System;
using MelmeTro;

namespace App.Archiving
{
  internal sealed class UnsetTag : IItemHandler   {

    private TextExpression attrExpression;
    internal string AttrName;
    private TextExpression itemExpression;

    private ElementNode node;
    private TextExpression nsExpression;
    internal AttributeCollection TargetItem = null;

    public UnsetTag(ElementNode node)
    {
      this.node = node;

      EntryEnumerator attributes;
      for (attributes = this.node.cmg.mz(); attributes.mn(); )
      {

        AttributeItem attribute;
        string name, value;
        attribute = (AttributeItem)attributes.mp();
        name = attribute.jQ();
        value = attribute.jj();

        if (StringHelper.mF(name, "item"))
        {
          itemExpression = new TextExpression(value, this.node);
          continue;
        }

        if (StringHelper.mF(name, "attr"))
        {
          attrExpression = new TextExpression(value, this.node);
          continue;
        }

        if (StringHelper.mF(name, "ns"))
        {
          nsExpression = new TextExpression(value, this.node);
          continue;
        }

        throw new ScriptException("rsb:unset", "Unknown attribute \"" + name + "\".", this.node);

      }

    }
    public void Handle(RequestProcessor processor)
    {

      processor.NotifyListener();
      processor.SetDepth(node.cmn);
      if (itemExpression != null)
      {
        TargetItem = processor.TryGetItem(itemExpression.mA(processor));
      }
      else
      {
        TargetItem = processor.GetOutputItem();
      }

      if (attrExpression != null)
      {
        AttrName = attrExpression.mA(processor);

          // Unlike rsb:set, a dotted attr is allowed together with item and takes precedence. For
          // attr="cfg.mode", dotIndex is 3, so the target becomes the item from StringHelper.l
          // with 0 and 3 and AttrName becomes StringHelper.mD with 4.
          int dotIndex = AttrName.IndexOf(".");
          if (dotIndex != -1)
          {
            TargetItem = processor.TryGetItem(StringHelper.l(AttrName, 0, dotIndex));
            AttrName = StringHelper.mD(AttrName, dotIndex + 1);
          }

      }

      if (nsExpression != null)
      {
        var declaration = new NamespaceDeclaration(nsExpression.mA(processor));
        if (declaration != null)
        {
          // A missing target leaves the namespace unchanged without an error.
          if (TargetItem != null)
          {
            TargetItem.mB(declaration.Q, declaration.j);
          }
        }
        else
        {
          throw new ScriptException("rsb:unset", "Invalid namespace declaration: " + nsExpression.mA(processor), node);
        }

      }

      // With no attr and no ns the whole named item is removed, except items whose names start with "_".
      if (TargetItem != null)
      {
        // Removing an attribute takes precedence over removing the item, so item plus attr removes
        // only the attribute.
        if (AttrName != null)
        {
          TargetItem.mQ(AttrName);
        }
        else
        {
          if (itemExpression != null && nsExpression == null)
          {
            if (itemExpression.mA(processor).StartsWith("_"))
            {
              throw new ScriptException("rsb:unset", "You cannot delete an item whose name start with _ :" + itemExpression.mA(processor), node);
            }

            processor.RemoveItem(itemExpression.mA(processor));
          }

        }

      }

    }


    public string GetName()
    {
      var name = "";
      return name;
    }
  }
}
