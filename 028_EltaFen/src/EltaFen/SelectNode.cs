/*
 * Runs a select statement over case children. The tested value comes from either a value
 * expression or an item attribute, every case child whose Matches accepts it is executed, and
 * defaultCase runs only when none matched. SetNestedSelect moves a default child out of the node's
 * children into defaultCase. GenerateCode writes the same logic as code text, with a boolean flag
 * standing in for the matched variable.
 */
using System;
using MelmeTro;

namespace EltaFen { 
internal sealed class SelectNode : ExecutableNode, IExecutable
{
  private Formatter valueExpr;
  private Formatter attrExpr;

  private ConfigNode node;
  private ConstantExpression.FileHolder defaultCase = new ConstantExpression.FileHolder();

  /// <summary>
  /// Binding names are compared case-insensitively. An unknown name, or neither or both of value
  /// and attr, throws with the node's location.
  /// </summary>
  public SelectNode(ConfigNode d)
  {
    node = d;
    object cursor = node.bindings.i();
    while ((cursor as ListCursor).HasNext())
    {
      object binding = (cursor as ListCursor).Next();
      string name = (binding as Cookie).GetName() as string;
      string value = (binding as Cookie).GetValue() as string;


      if (String.Equals(name, "value", StringComparison.OrdinalIgnoreCase))
      {
        valueExpr = new Formatter(value, node);
      }
      else if (String.Equals(name, "attr", StringComparison.OrdinalIgnoreCase))
      {
        this.attrExpr = new Formatter(value, node);
      }
      else { throw new LocatedMirorelException("mirorel:select", ("Unknown attribute " + name + "."), node); }
    }
    if (valueExpr == null && this.attrExpr == null) { throw new LocatedMirorelException("mirorel:select", "The parameter value OR attr must be specified for mirorel:select.", node); }
    if (valueExpr != null && this.attrExpr != null) { throw new LocatedMirorelException("mirorel:select", "Both value OR attr cannot be specified for mirorel:select.", node); }
  }

  public void Execute(BusContext d)
  {
    bool matched = false;
    d.NotifyListener();
    d.SetLevel(node.lineNumber);
    string value = SelectNode.EvaluateValue(this, d);

    try
    {
      if (value != null)
      {
        object children = node.ListChildren();

        object cursor = (children as ObjectList).i();
        while ((cursor as ListCursor).HasNext())
        {
          ConfigNode child = (ConfigNode)(cursor as ListCursor).Next();

          if (child.tag is CaseKeyWord)
          {
            CaseKeyWord caseNode = child.tag as CaseKeyWord;
            // Every matching case runs, not just the first. A BreakException ends only that case
            // and the loop continues, while BreakException2 leaves the whole select, skipping the
            // default.
            if (caseNode.Matches(value, d))
            {
              try { caseNode.Execute(d); }
              catch (BreakException) { }
              finally { matched = true; }
            }
          }
        }
      }

      // A null value skips all cases and leaves matched false, so the default case runs.
      if (!matched) { if (this.defaultCase.T != null) { this.defaultCase.T.ApplyToChildren(d); } }
    }
    catch (BreakException2) { }
  }

  /// <summary>
  /// For a dotted attr such as "order.total", it reads "total" through o on the item that
  /// EnsureItem returns for "order". Without a dot, dot is -1 and Substring(0) keeps the whole
  /// attr, read through o on the item that PopItem returns.
  /// </summary>
  public static string EvaluateValue(SelectNode d, BusContext e)
  {
    string result = null;
    if (d.valueExpr != null) { result = d.valueExpr.EvaluateRuntime(e); }
    else
    {
      string attr = d.attrExpr.EvaluateRuntime(e);
      int dot = attr.IndexOf('.');
      if (dot != -1)
      {
        object item = e.EnsureItem(attr.Substring(0, dot));
        result = (item as FeedData).o(attr.Substring(dot + 1));
      }
      else { object item = e.PopItem(); result = (item as FeedData).o(attr.Substring(dot + 1)); }
    }
    return result;
  }

  public void SetNestedSelect(ConfigNode d)
  {
    if (d.tag is DefaultSelectNode)
    {
      this.node.RemoveChild(d);
      this.defaultCase.T = (DefaultSelectNode)(d.tag);
    }
  }

    /// <summary>
    /// Builds the node from expression strings with no config node and no binding checks; either
    /// string may be null.
    /// </summary>
    public SelectNode(string d, string e)
    {
        if (d != null) { valueExpr = new Formatter(d, null); }
        if (e != null) { this.attrExpr = new Formatter(e, null); }
    }

    public void GenerateCode(CodeWriter d)
  {
    if (this.node != null) { d.WriteLocationComment(this.node).NewLine(); }

    string flag = null;
    // The flag variable is declared only when a default case exists; otherwise EmitMatch receives
    // null for it.
    if (this.defaultCase.T != null)
    {
      flag = d.CreateTempName("boolean");
      d.WriteFormat("boolean {0} = false", new string[] { flag }).EndStatement();
    }

    string valueName = d.CreateTempName("String");
    d.Write("String ").Write(valueName).Write(" = MIRORELSelectKeyWord.Exec(").WriteCall("MIRORELSelectKeyWord", new object[] { valueExpr, this.attrExpr }).Write(", ").Pop().Write(")").EndStatement();
    d.WriteFormat("if ({0} != null) ", new string[] { valueName }).Write("{").NewLine().Indent();

    object children = node.ListChildren();

    object cursor = (children as ObjectList).i();
    while ((cursor as ListCursor).HasNext())
    {
      ConfigNode child = (ConfigNode)(cursor as ListCursor).Next();
      if (child.tag is CaseKeyWord)
      {
        CaseKeyWord caseNode = child.tag as CaseKeyWord;
        caseNode.EmitMatch(d, valueName, flag);
      }
    }

    d.Outdent().Write("}").NewLine();
    if (this.defaultCase.T != null)
    {
      d.WriteFormat("if (!{0}) ", new string[] { flag }).Write("{").NewLine().Indent();
      this.defaultCase.T.EmitChildren(d);
      d.Outdent().Write("}").NewLine();
    }
  }
}
}
