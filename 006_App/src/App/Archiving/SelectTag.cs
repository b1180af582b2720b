/*
 * Implements rsb:select, which works out one string and runs each child case that matches it. The
 * constructor requires exactly one of "value" or "attr". Visit records the DefaultTag child.
 * Handle runs that default only when no case matched or no value was found. GetName joins the
 * names of the children and then the default.
 */
using System;
using MelmeTro;

namespace App.Archiving
{
  internal sealed class SelectTag : IItemHandler, IItemVisitor    {

    private DefaultTag defaultTag;
    private ElementNode node;
    private TextExpression attrExpression;

    public SelectTag(ElementNode node)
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

        if (StringHelper.mF(name, "value"))
        {
          // A "value" attribute given twice keeps only the last one, and the same holds for
          // "attr".
          valueExpression = new TextExpression(value, this.node);
        }
        else
          if (StringHelper.mF(name, "attr"))
          {
            attrExpression = new TextExpression(value, this.node);
          }
          else
          {
            throw new ScriptException("rsb:select", "Unknown attribute " + name + ".", this.node);
          }

      }

      // These two checks together allow exactly one of value and attr.
      if (valueExpression == null && attrExpression == null)
      {
        throw new ScriptException("rsb:select", "The parameter value OR attr must be specified for rsb:select.", this.node);
      }

      if (valueExpression != null && attrExpression != null)
      {
        throw new ScriptException("rsb:select", "Both value OR attr cannot be specified for rsb:select.", this.node);
      }

    }

    private TextExpression valueExpression;

    public void Handle(RequestProcessor processor)
    {

      bool matched = false;
      processor.NotifyListener();
      processor.SetDepth(node.cmn);
      var value = default(string);
      if (valueExpression != null)
      {
        value = valueExpression.mA(processor);
      }
      else
      {
        var attrText = attrExpression.mA(processor);
        // With "attr", the text is looked up on an item. For "input.mode", dotIndex is 5, so
        // StringHelper.l receives 0 and 5 to name the item for CreateItem, and StringHelper.mD
        // receives 6 for the attribute name.
        var dotIndex = attrText.IndexOf(".");
        if (dotIndex != -1)
        {
          var item = processor.CreateItem(StringHelper.l(attrText, 0, dotIndex));
          value = item.mB(StringHelper.mD(attrText, dotIndex + 1));
        }
        else
        {
          // With no dot, dotIndex is -1, so StringHelper.mD receives 0 and the whole text is
          // looked up on the current item.
          var currentItem = processor.GetCurrentItem();
          value = currentItem.mB(StringHelper.mD(attrText, dotIndex + 1));
        }

      }
      // A null value skips every case, so matched stays false and the default runs.
      if (value != null)
      {
        var children = node.jA();
        EntryEnumerator enumerator;
        for (enumerator = children.mz(); enumerator.mn();
        )
        {
          var child = (ElementNode)enumerator.mp();
          if (child.cmq is CaseElement)
          {
            CaseElement caseElement = (CaseElement)child.cmq;
            // No break follows a match, so every case for which mR returns true runs, in child
            // order.
            if (caseElement != null && caseElement.mR(value, processor))
            {
              caseElement.Handle(processor);
              matched = true;
            }

          }

        }

      }

      if (!matched)
      {
        if (defaultTag != null)
        {
          defaultTag.Handle(processor);
        }

      }

    }


    /// <summary>
    /// Only a DefaultTag child is recorded. A later default replaces an earlier one.
    /// </summary>
    public void Visit(ElementNode child)
    {
      if (child.cmq is DefaultTag)
      {
        node.mh(child);
        defaultTag = (DefaultTag)child.cmq;
      }
    }



    public string GetName()
    {
      var text = "";

      var children = node.jA();
      EntryEnumerator enumerator;
      for (enumerator = children.mz(); enumerator.mn();
      )
      {
        var child = (ElementNode)enumerator.mp();
        var handler = (IItemHandler)child.cmq;
        if (handler != null)
        {
          text = text + handler.GetName();
        }

      }

      if (defaultTag != null)
      {
        text = text + "default(" + defaultTag.GetName() + ")";
      }

      string result;
      result = text;

      return result;
    }
  }
}
