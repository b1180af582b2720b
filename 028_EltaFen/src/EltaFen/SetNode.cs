/*
 * Runs a set statement that applies an attr value, a namespace and a copy source to a target item.
 * The constructor collects the item, attr, value, ns and copyfrom bindings, and Initialize turns
 * each one present into a Formatter and checks how they combine. Execute calls ApplySet, which
 * picks the target and handles attr, ns and copyfrom in that order, taking the attr value from the
 * overridable ComputeValue. GenerateCode writes a call with the same arguments as code text.
 */
using System;
using MelmeTro;

namespace EltaFen {
internal class SetNode : ExecutableNode
{
  private Formatter attrExpr; private Formatter copyFromExpr;
  protected internal ConfigNode Source;
  protected internal Formatter ValueExpr;
  /// <summary>
  /// D holds the item expression and o holds the ns expression.
  /// </summary>
  private og.Q itemSettings = new og.Q();

  /// <summary>
  /// Binding names are compared case-sensitively here, and any other name throws. Source is set
  /// first so that the Formatters built in Initialize get the node.
  /// </summary>
  public SetNode(ConfigNode b)
  {
    Source = b;
    string item = null;
    string attr = null;
    string value = null;
    string ns = null;
    string copyFrom = null;


    object cursor = Source.bindings.i();
    while ((cursor as ListCursor).HasNext())
    {
      object binding = (cursor as ListCursor).Next();
      string name = (binding as Cookie).GetName() as string;
      string bindingValue = (binding as Cookie).GetValue() as string;

      if (String.Equals(name, "item")) { item = bindingValue; }
      else if (String.Equals(name, "attr")) { attr = bindingValue; }
      else if (String.Equals(name, "value")) { value = bindingValue; }
      else if (String.Equals(name, "ns")) { ns = bindingValue; }
      else if (String.Equals(name, "copyfrom")) { copyFrom = bindingValue; }
      else { throw new LocatedMirorelException(ElementName(), "Unknown attribute \"" + name + "\".", Source); }
    }
    this.Initialize(item, attr, value, ns, copyFrom);
  }
  public SetNode(string b, string d, string e, string f, string i) { this.Initialize(b, d, e, f, i); }

  /// <summary>
  /// Either attr or item must be given, so value alone is rejected; copyfrom together with attr is
  /// also rejected.
  /// </summary>
  private void Initialize(string b, string d, string e, string f, string i)
  {
    if (b != null) { itemSettings.D = new Formatter(b, Source); }
    if (d != null) { attrExpr = new Formatter(d, Source); }
    if (e != null) { ValueExpr = new Formatter(e, Source); }
    if (f != null) { itemSettings.o = new Formatter(f, Source); }
    if (i != null) { this.copyFromExpr = new Formatter(i, Source); }
    if (attrExpr == null && itemSettings.D == null) { throw new LocatedMirorelException(ElementName(), "The 'attr' or the 'item' parameter  must be specified.", Source); }
    if (this.copyFromExpr != null && attrExpr != null) { throw new LocatedMirorelException(ElementName(), "You cannot copy an item into an attribute.", Source); }
  }

  public void Execute(BusContext b)
  {
    b.NotifyListener();
    b.SetLevel(Source.lineNumber);
    SetNode.ApplySet(this, b);
  }

    public static void ApplySet(SetNode b, BusContext d)
    {
        object e = null;
        // Without an item expression, the target is whatever PopScope returns.
        if (b.itemSettings.D != null) { e = d.EnsureItem(b.itemSettings.D.EvaluateRuntime(d)); }            
        else { e = d.PopScope(); }

        // Process attr:
        string f = null;
        if (b.attrExpr != null) { f = b.attrExpr.EvaluateRuntime(d); }
        string i; int j;

        if (f != null)
        {
            // The value is computed before the item/attr conflict check, so body children run even
            // when that check throws.
            i = b.ComputeValue(d);
            j = f.IndexOf('.');
            if (b.itemSettings.D != null )
              if (j  > -1)
              {
                  throw new LocatedMirorelException
                    (
                      b.ElementName(),
                      "You can either specify an item name using the item parameter or as part of "
                      + "the attr not both. Item parameter specified is " + b.itemSettings.D.EvaluateRuntime(d)
                      + " and attr parameter specified is " + f + ".",
                      b.Source);
              }
            // A dotted attr such as "order.total" passes "total" and the value to yO on the item
            // EnsureItem returns for "order", bypassing the target chosen above; otherwise yO is
            // applied to that target.
            if (j  != -1)
            {
                  object item = d.EnsureItem(f.Substring(0, j));
                  (item as FeedData).yO(f.Substring(j  + 1), i);
            }
            else { ((FeedData)e).yO(f, i); }                
        }

        // Process 'ns' attribute:
        if (b.itemSettings.o != null)
        {
            // The ns text is parsed into a NamespaceDeclaration, and its Prefix and Uri are passed
            // to yz on the target.
            NamespaceDeclaration declaration = new NamespaceDeclaration(b.itemSettings.o.EvaluateRuntime(d));
            ((FeedData)e).yz(declaration.Prefix, declaration.Uri);
        }

        // Process 'copyfrom' attribute:
        if (b.copyFromExpr != null)
        {
            object source = d.FindItem(b.copyFromExpr.EvaluateRuntime(d));
            // A missing source, or one that is not a FeedData, throws with the evaluated name.
            if (!(source is FeedData)) { throw new LocatedMirorelException(b.ElementName(), "The item " + b.copyFromExpr.EvaluateRuntime(d) + " does not exist.", b.Source); }
            ((FeedData)e).ye((source as FeedData), true);
        }
    }

    protected internal virtual string ElementName() { return "mirorel:set"; }
    /// <summary>
    /// Without a value expression, the body children run with the scope output replaced by a
    /// StreamBuffer, and the captured bytes are decoded with DecodeTrimmedTerminator. The previous
    /// scope value is restored in finally, even when a child throws. With neither a value nor a
    /// node, the result is an empty string.
    /// </summary>
    protected internal virtual string ComputeValue(BusContext b)
    {
        string d = "";
        if (ValueExpr == null && Source != null)
        {
            object previous = null;

            try
            {
                StreamBuffer buffer = new StreamBuffer();
                previous = b.GetScopeValue();
                b.SetScopeValue(buffer);

                object children = Source.ListChildren();
                object cursor = (children as ObjectList).i();
                while ((cursor as ListCursor).HasNext())
                {
                    ConfigNode child = (ConfigNode)(cursor as ListCursor).Next();
                    ExecutableNode v = (ExecutableNode)child.tag;
                    if (v != null) { v.Execute(b); }
                }
                d = CertificateCodec.DecodeTrimmedTerminator(buffer.ToArray());
            }
            finally { b.SetScopeValue((StreamAdapter2)previous); }
        }
        else if (this.ValueExpr != null) { d = ValueExpr.EvaluateRuntime(b); }

        return d;
    }
    /// <summary>
    /// The name from LogSettings.Mj(this) is cut after its last dot and used as the class in the
    /// value call. With neither a value nor a node, only the location comment is written.
    /// </summary>
    public void GenerateCode(CodeWriter b)
    {
        if (Source != null) { b.WriteLocationComment(Source).NewLine(); }
        string className = LogSettings.Mj(this) as string;
        int l = className.LastIndexOf('.');
        if (l > 0) { className = className.Substring(l + 1); }

        // For a body, the generated code saves the template stream and points it at a memory
        // stream around the children's code. It then passes the captured string, as streamVal, to
        // MIRORELSetcKeyWord.Exec and restores the saved stream in a finally block.
        if (ValueExpr == null && Source != null)
        {
            string streamName = b.CreateTempName("");
            b.Write("OutputStream " + streamName + " = null").EndStatement();
            b.Write("try {").NewLine().Indent();
            b.Write("ByteArrayOutputStream memStream = new ByteArrayOutputStream()").EndStatement();
            b.Write(streamName + " = ").Pop().Write(".getTemplateStream()").EndStatement();
            b.Pop().Write(".setTemplateStream(memStream)").EndStatement();

            object children = Source.ListChildren();
            object cursor = (children as ObjectList).i();
            while ((cursor as ListCursor).HasNext())
            {
                ConfigNode child = (ConfigNode)(cursor as ListCursor).Next();
                ExecutableNode childNode = (ExecutableNode)child.tag;
                if (childNode != null) { childNode.GenerateCode(b); }
            }
            FileHelpers streamValue = new FileHelpers();
            streamValue.Delimiter = "streamVal";
            b.Write("String streamVal = Utilities.getString(memStream.toByteArray())").EndStatement();

            b.Write("MIRORELSetcKeyWord").Write(".Exec(").WriteCall("MIRORELSetcKeyWord", new object[] { itemSettings.D, attrExpr, streamValue, itemSettings.o, this.copyFromExpr }).Write(", ").Pop().Write(")").EndStatement().Outdent();
            b.Write("} finally {").NewLine().Indent();
            b.Pop().Write(".setTemplateStream(" + streamName + ")").EndStatement().Outdent();
            b.Write("}").NewLine();
        }
        else if (ValueExpr != null)
        {
            b.Write(className).Write(".Exec(").WriteCall(className, new object[] { itemSettings.D, attrExpr, ValueExpr, itemSettings.o, this.copyFromExpr }).Write(", ").Pop().Write(")").EndStatement();
        }
    }
}




}
