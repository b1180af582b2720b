/*
 * Builds a notequals condition from an element's attributes, storing attr, value, item and action
 * in IfStatement fields and leaving evaluation to IfStatement. There is no case attribute, so the
 * operator name is always notequals.
 */
namespace QuadeRix 
{
  internal sealed class NotEqualsHandler : IfStatement 
  {
    public NotEqualsHandler(XPathNode node) 
    {
      element = node;
      elseBranch = null;
      ListCursor cursor = (ListCursor)element.Namespaces.GetIterator();
      while (cursor.HasNext()) 
      {
        ServerEntry attribute = (ServerEntry)cursor.Next();
        string name = attribute.GetKey();
        string value = attribute.GetExtra();
        if (TextCodec.EqualsIgnoreCase(name, "attr")) 
        {
          attrName = new FormatParser(value, element);
        }
        else if (TextCodec.EqualsIgnoreCase(name, "value")) 
        {
          valueExpr = new FormatParser(value, element);
        }
        else if (TextCodec.EqualsIgnoreCase(name, "item")) 
        {
          itemName = new FormatParser(value, element);
        }
        else if (TextCodec.EqualsIgnoreCase(name, "action")) 
        {
          actionName = value;
        }
        else 
        {
          // Any other attribute, case included, stops parsing with an error naming it.
          throw new RsbScriptException("rsb:notequals", TransferPump.ReplaceText<string, string, string>("Unknown attribute ", name, ".", 'Α', 'Κ'), element);
        }
      }
      this.operatorName = "notequals";
      // attr and value are both required, while item and action may be absent.
      if (attrName == null || valueExpr == null) 
      {
        throw new RsbScriptException("rsb:notequals", "Attribute 'attr' and 'value' must be specified for rsb:notequal.", element);
      }
    }
  }
}
