/*
 * Implements rsb:set, which writes a value into an attribute of a named item or the output item.
 * It can also declare a namespace on that item and copy another item into it. The constructor
 * checks the attribute set: "item" or "attr" is required, and "copyfrom" cannot be combined with
 * "attr". Handle picks the target item first, then applies attr, ns and copyfrom in that order.
 */
using System;
using MelmeTro;

namespace App.Archiving
{
  internal sealed class SetTag : IItemHandler       {

    private TextExpression attrExpression;
    internal string AttrName;
    private TextExpression copyFromExpression;

    private TextExpression itemExpression;
    private ElementNode node;


    private TextExpression nsExpression;
    private TextExpression valueExpression;
    internal AttributeCollection LocalItems = null;
    internal AttributeCollection TargetItems = null;

    public SetTag(ElementNode node)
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

        // Attribute names are matched here with exact Equals, while the other tags use
        // StringHelper.mF. Any name not listed is rejected.
        if (name.Equals("item"))
        {
          itemExpression = new TextExpression(value, this.node);
          continue;
        }

        if (name.Equals("attr"))
        {
          attrExpression = new TextExpression(value, this.node);
          continue;
        }

        if (name.Equals("value"))
        {
          valueExpression = new TextExpression(value, this.node);
          continue;
        }

        if (name.Equals("ns"))
        {
          nsExpression = new TextExpression(value, this.node);
          continue;
        }

        if (name.Equals("copyfrom"))
        {
          copyFromExpression = new TextExpression(value, this.node);
          continue;
        }

        throw new ScriptException("rsb:set", "Unknown attribute \"" + name + "\".", this.node);

      }

      if (attrExpression == null && itemExpression == null)
      {
        throw new ScriptException("rsb:set", "The 'attr' or the 'item' parameter  must be specified.", this.node);
      }

      if (copyFromExpression != null && attrExpression != null)
      {
        throw new ScriptException("rsb:set", "You cannot copy an item into an attribute.", this.node);
      }

    }
    public void Handle(RequestProcessor processor)
    {

      processor.NotifyListener();
      processor.SetDepth(node.cmn);

      var value = default(string);
      // With "item", the named item comes from CreateItem; otherwise the output item is used.
      if (itemExpression != null)
      {
        TargetItems = processor.CreateItem(itemExpression.mA(processor));
      }
      else
      {
        TargetItems = processor.GetOutputItem();
      }

      if (attrExpression != null)
      {
        AttrName = attrExpression.mA(processor);
      }

      if (AttrName != null)
      {
        value = "";
        // Without a value attribute, the value is whatever the child handlers write. Output is
        // redirected to a capture while they run and restored in finally, so an exception in a
        // child still leaves the previous stream in place.
        if (valueExpression == null)
        {
          OutputWriter previousStream = null;
          try
          {
            var capture = new OutputCapture();
            previousStream = processor.GetCurrentStream();
            processor.SetCurrentStream(capture);
            var children = node.jA();
            EntryEnumerator enumerator;
            for (enumerator = children.mz(); enumerator.mn();
            )
            {
              var child = (ElementNode)enumerator.mp();
              var handler = (IItemHandler)child.cmq;
              if (handler != null)
              {
                handler.Handle(processor);
              }

            }

            value = EncodingUtils.mO(capture.mv());
          }
          finally
          {
            processor.SetCurrentStream(previousStream);
          }
        }
        else
        {
          value = valueExpression.mA(processor);
        }

          // An item name can come from the item parameter or from an "item.attr" form of attr, but
          // not both. For example, item="a" with attr="b.c" is rejected.
          var dotIndex = AttrName.IndexOf(".");
          if (itemExpression != null && dotIndex != -1)
          {
            throw new ScriptException("rsb:set", "You can either specify an item name using the item parameter or as part of the attr not both. Item parameter specified is " + itemExpression.mA(processor) + " and attr parameter specified is " + AttrName + ".", node);
          }

          // With a dot, the value goes to the item named before the first dot and not to
          // TargetItems. For "out.status", dotIndex is 3, so StringHelper.l receives 0 and 3 and
          // StringHelper.mD receives 4.
          if (dotIndex != -1)
          {
            var item = processor.CreateItem(StringHelper.l(AttrName, 0, dotIndex));
            item.mc(StringHelper.mD(AttrName, dotIndex + 1), value);
          }
          else
          {
            TargetItems.mc(AttrName, value);
          }

      }

      if (nsExpression != null)
      {
        var declaration = new NamespaceDeclaration(nsExpression.mA(processor));
        if (declaration != null)
        {
          TargetItems.mQ(declaration.Q, declaration.j);
        }
        else
        {
          throw new ScriptException("rsb:set", "Invalid namespace: " + nsExpression.mA(processor), node);
        }

      }

      // A missing source item is an error. Otherwise the source is passed to TargetItems.mK with
      // true.
      if (copyFromExpression != null)
      {
        var source = processor.FindItem(copyFromExpression.mA(processor));
        if (source == null)
        {
          throw new ScriptException("rsb:set", "The item " + copyFromExpression.mA(processor) + " does not exist.", node);
        }

        TargetItems.mK(source, true);
      }

    }


    public string GetName()
    {
      var name = "";
      return name;
    }
  }
}
