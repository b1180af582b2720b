/*
 * Implements rsb:throw. Every run raises a ScriptException built from the evaluated code,
 * description and details. The constructor requires "code" and fills in empty expressions for any
 * missing description or details, so Handle can evaluate all three without checks.
 */
using System;
using MelmeTro;

namespace App.Archiving
{
  internal sealed class ThrowTag : IItemHandler    {

    private TextExpression codeExpression;
    private TextExpression detailsExpression;

    private TextExpression descriptionExpression;
    private ElementNode node;


    public ThrowTag(ElementNode node)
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

        if (name.Equals("code"))
        {
          codeExpression = new TextExpression(value, this.node);
        }
        else
        {
          // Names are matched by prefix, so "description", "desc" and "message" all set the
          // description, and any name starting with "details" sets the details.
          if (name.StartsWith("desc") || name.StartsWith("mes"))
          {
            descriptionExpression = new TextExpression(value, this.node);
          }
          else
          {
            if (name.StartsWith("details"))
            {
              detailsExpression = new TextExpression(value, this.node);
            }
            else
            {
              throw new ScriptException("rsb:throw", "Unknown attribute " + name + ".", this.node);
            }

          }

        }

      }

      if (codeExpression == null)
      {
        throw new ScriptException("rsb:throw", "Attribute code must be specified.", this.node);
      }

      if (descriptionExpression == null)
      {
        descriptionExpression = new TextExpression("", this.node);
      }

      if (detailsExpression == null)
      {
        detailsExpression = new TextExpression("", this.node);
      }

    }
    /// <summary>
    /// Never returns normally. The thrown exception carries this node so the error can be placed in
    /// the script.
    /// </summary>
    public void Handle(RequestProcessor processor)
    {

      processor.NotifyListener();
      processor.SetDepth(node.cmn);
      var exception = new ScriptException(codeExpression.mA(processor), descriptionExpression.mA(processor), node);
      exception.SetDetails(detailsExpression.mA(processor));
      throw exception;
    }


    public string GetName()
    {
      var name = "";
      return name;
    }
  }
}
