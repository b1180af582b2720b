/*
 * Represents a first block. It parses only when its parent's pendingValue is an rsb:call or
 * rsb:enum keyword and it has no attributes. At run time and at compile time it hands control, in
 * order, to the visitors attached to its child nodes.
 */
namespace QuadeRix 
{
  internal sealed class FirstHandler : ISyntaxVisitor 
  {
    private RsaTokenKeyReader.RsaTokenState state = new RsaTokenKeyReader.RsaTokenState();

    public FirstHandler(XPathNode node) 
    {
      state.Reader = node;
      // Runs before the check below, which reads the parent's pendingValue.
      KeywordParser.CreateKeyword(state.Reader.GetParent());
      bool insideCall = state.Reader.GetParent().pendingValue is RSBCallKeyWord || state.Reader.GetParent().pendingValue is EnumKeyword;
      if (!insideCall) 
      {
        throw new RsbScriptException("rsb:first", "rsb:first can only be within rsb:call or rsb:enum.", state.Reader);
      }
      bool noAttributes = node.Namespaces == null || node.Namespaces.CountItems() == 0;
      if (!noAttributes) 
      {
        throw new RsbScriptException("rsb:first", "rsb:first should not have any attributes.", state.Reader);
      }
    }
    
    public void WriteTo(ScriptContext context) 
    {
      // Finish is called and the level is set to this node's position before any child runs.
      context.Finish();
      context.SetLevel(state.Reader.Position);
      UntypedList children = (UntypedList)state.Reader.CollectNodes();
      ListCursor cursor = (ListCursor)children.GetIterator();
      while (cursor.HasNext()) 
      {
        XPathNode child = (XPathNode)cursor.Next();
        // Children with a null pendingValue are skipped.
        ISyntaxVisitor visitor = (ISyntaxVisitor)child.pendingValue;
        if (visitor != null) 
        {
          visitor.WriteTo(context);
        }
      }
    }

    public void Compile(CodeWriter writer) 
    {
      // Writes the rsb:first marker line, then each child's compiled form in document order.
      writer.WriteLine("rsb:first").NewLine();
      UntypedList children = (UntypedList)state.Reader.CollectNodes();
      ListCursor cursor = (ListCursor)children.GetIterator();
      while (cursor.HasNext()) 
      {
        XPathNode child = (XPathNode)cursor.Next();
        ISyntaxVisitor visitor = (ISyntaxVisitor)child.pendingValue;
        if (visitor != null) 
        {
          visitor.Compile(writer);
        }
      }
    }
  }
}
