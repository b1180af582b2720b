/*
 * Builds an equals condition from an element's attributes. Each recognised attribute is stored in
 * a field inherited from IfStatement, and an unknown name raises an RsbScriptException. The
 * operator name chosen here is left for IfStatement to act on. A case attribute only picks the
 * operator name and is not stored.
 */
namespace QuadeRix 
{
  internal sealed class EqualsHandler : IfStatement 
  {
    public EqualsHandler(XPathNode node) 
    {
      element = node;
      elseBranch = null;
      // Held until the loop ends, because only its value after all attributes are read picks the
      // operator name.
      string caseMode = null;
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
        else if (TextCodec.EqualsIgnoreCase(name, "action")) 
        {
          actionName = value;
        }
        else if (TextCodec.EqualsIgnoreCase(name, "item")) 
        {
          itemName = new FormatParser(value, element);
        }
        else if (TextCodec.EqualsIgnoreCase(name, "value")) 
        {
          valueExpr = new FormatParser(value, element);
        }
        else if (TextCodec.EqualsIgnoreCase(name, "case")) 
        {
          caseMode = value;
        }
        else 
        {
          throw new RsbScriptException("rsb:equals", TransferPump.ReplaceText<string, string, string>("Unknown attribute ", name, ".", 'ř', 'Œ'), element);
        }
      }
      this.operatorName = "equals";
      // Any other case value, or no case attribute, keeps the case-sensitive equals operator.
      if (caseMode != null && (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(caseMode, 'ķ', 300), "ignore", 569, 526) || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(caseMode, 'ʆ', 669), "insensitive", 608, 599))) 
      {
        this.operatorName = "equalsignorecase";
      }
      // Both attr and value are required, while item and action stay optional and may be null.
      if (attrName == null || valueExpr == null) 
      {
        throw new RsbScriptException("rsb:equals", "Attribute 'attr' and 'value' must be specified for rsb:equals.", element);
      }
    }
  }
}
