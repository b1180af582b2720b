/*
 * Builds a null condition for IfStatement from the attr, item and action attributes, the same set
 * NotNullHandler accepts, with the operator name null.
 */
namespace QuadeRix 
{
  internal sealed class NullHandler : IfStatement 
  {
    public NullHandler(XPathNode node) 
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
        else if (TextCodec.EqualsIgnoreCase(name, "action")) 
        {
          actionName = value;
        }
        else if (TextCodec.EqualsIgnoreCase(name, "item")) 
        {
          itemName = new FormatParser(value, element);
        }
        else 
        {
          // An unrecognised attribute raises an exception tagged rsb:notexist.
          throw new RsbScriptException("rsb:notexist", TransferPump.ReplaceText<string, string, string>("Unknown attribute ", name, ".", 'F', 'M'), element);
        }
      }
      this.operatorName = "null";
      // Either attr or item satisfies the check; the element fails only when both are missing.
      if (attrName == null && itemName == null) 
      {
        throw new RsbScriptException("rsb:null", "Attribute 'attr' must be specified for rsb:null.", element);
      }
    }
  }
}
