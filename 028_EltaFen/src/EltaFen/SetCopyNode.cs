/*
 * A set variant reported as mirorel:setc whose value is the node's raw text from GetText, or the
 * value expression's ToString, rather than a runtime evaluation.
 */
using MelmeTro;


namespace EltaFen
{
  internal sealed class SetCopyNode : SetNode
  {
    public SetCopyNode(ConfigNode b) : base(b) {  }
    public SetCopyNode(string b, string d, string e, string f, string i) : base(b, d, e, f, i) {    }

    protected internal override string ElementName() { return "mirorel:setc"; }
    protected internal override string ComputeValue(BusContext b)
    {
        string d = "";
        if (ValueExpr == null && Source != null) { d = Source.GetText(); }
        else if (ValueExpr != null) { d = ValueExpr.ToString(); }
        return d;
    }
  }


}
