/*
 * Implements a check element as a variant of the if statement. It is given either `attr`, which
 * reuses the inherited item/attribute evaluation with the operator forced to "hasvalue", or
 * `value`, which tests whether an expression's text counts as true. The constructor requires
 * exactly one of the two. `EvaluateCondition` and `WriteHeader` override the base hooks, so
 * `WriteTo` and `Compile` from `IfStatement` drive the check's evaluation and code generation.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using MelmeTro;
using MelmeTro.help.mft;
using MelmeTro.OpenpgpportOps;

namespace QuadeRix
{
  internal sealed class CheckStatement : IfStatement
  {
    /// <summary>
    /// `Inner` holds the `value` expression; it is null when the check uses `attr`.
    /// </summary>
    private MelmeTro.help.mft.pg_op_fileread_rst.WrapperState valueState;

    public CheckStatement(XPathNode node)
    {
      // Only attr, item, action and value are accepted here. Keys such as operator or exp throw as
      // unknown.
      this.valueState.Inner = (FormatParser) null;
      this.element = node;
      this.elseBranch = (ISyntaxVisitor) null;
      int index = 0;
      object enumerator = this.element.Namespaces.GetIterator();
      while (((ListCursor) enumerator).HasNext())
      {
        ServerEntry current = (ServerEntry) ((ListCursor) enumerator).Next();
        string key = current.GetKey();
        object value = current.GetExtra();
        if (TextCodec.EqualsIgnoreCase(key, "attr"))
          this.attrName = new FormatParser(value as string, this.element);
        else if (TextCodec.EqualsIgnoreCase(key, "item"))
          this.itemName = new FormatParser(value as string, this.element);
        else if (TextCodec.EqualsIgnoreCase(key, "action"))
          this.actionName = (string) value;
        else if (TextCodec.EqualsIgnoreCase(key, "value"))
          this.valueState.Inner = new FormatParser((string) value, this.element);
        else
          throw new RsbScriptException("rsb:check", "Unknown attribute " + key + ".", this.element);
        ++index;
      }
      // Set after the loop, so an attr check is true only when the attribute's first value is
      // present and matches neither null nor "".
      this.operatorName = "hasvalue";
      // Exactly one of attr and value must be given: neither throws, and both throws.
      if (this.attrName == null && this.valueState.Inner == null)
        throw new RsbScriptException("rsb:check", "Attribute 'attr' or 'value' must be specified for rsb:check.", this.element);
      if (this.valueState.Inner != null && this.attrName != null)
        throw new RsbScriptException("rsb:check", "If 'value' is specified 'attr' may not be specfied in rsb:check.", this.element);
    }

    protected internal override bool EvaluateCondition(ScriptContext context)
    {
      return CheckStatement.EvaluateValue(this, context);
    }

    public static bool EvaluateValue(CheckStatement statement, ScriptContext context)
    {
      // Without a value expression the check falls back to the base item/attribute evaluation.
      if (statement.valueState.Inner == null)
        return IfStatement.Evaluate(statement, context);
      object value = statement.valueState.Inner.EvaluateRequired(context);
      // The value counts as true unless it matches "" or equals "false" ignoring case. For
      // example, "False" yields false.
      return !TextHelper2.Matches<string, string>(value as string, "", 285, 298) && !TextCodec.EqualsIgnoreCase((string) value, "false");
    }

    /// <summary>
    /// Programmatic constructor. All other arguments go to the base, including `op`, so the
    /// operator is not forced to "hasvalue" here. `checkValue` is optional.
    /// </summary>
    public CheckStatement(
      string item,
      string attr,
      string op,
      string value,
      string exp,
      string action,
      string checkValue)
      : base(item, attr, op, value, exp, action)
    {
      this.valueState.Inner = (FormatParser) null;
      if (checkValue == null)
        return;
      this.valueState.Inner = new FormatParser(checkValue, (XPathNode) null);
    }

    /// <summary>
    /// Same shape as the base header, but it calls `RSBCheckKeyWord.Exec` and passes the value
    /// expression as a seventh argument.
    /// </summary>
    protected internal override void WriteHeader(CodeWriter writer)
    {
      CodeWriter headerWriter = writer.Write("if (RSBCheckKeyWord.Exec(");
      object[] objArray = new object[7]
      {
        (object) this.itemName,
        (object) this.attrName,
        (object) this.operatorName,
        (object) this.valueExpr,
        (object) this.expExpr,
        (object) this.actionName,
        (object) this.valueState.Inner
      };
      headerWriter.WriteNewInstance("RSBCheckKeyWord", objArray).Write(", ").WriteContext().Write(")) {").NewLine().Indent();
    }
  }
}
