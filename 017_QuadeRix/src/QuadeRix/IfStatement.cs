/*
 * Implements a conditional element. The condition is decided in one of two ways. An `exp`
 * expression is parsed and evaluated, and the result is cached by its text in a static cache
 * shared by all instances. Otherwise an item and attribute are looked up and tested with an
 * operator. `WriteTo` runs the children when the condition holds and then throws for a break or
 * continue action; otherwise it runs the else branch that `AttachChild` detached from the
 * children. `Compile` writes the same structure as code. `EvaluateCondition` and `WriteHeader` are
 * the hooks that subclasses override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Xml.Serialization;
using MelmeTro;
using MelmeTro.OpenpgpportOps;

namespace QuadeRix
{
  internal class IfStatement : ISyntaxVisitor, INodeVisitor
  {
    protected internal FormatParser attrName;
    protected internal string actionName;
    protected internal ISyntaxVisitor elseBranch;
    protected internal FormatParser itemName;
    protected internal FormatParser valueExpr;
    protected internal FormatParser expExpr;
    protected internal XPathNode element;
    /// <summary>
    /// Used when no operator attribute or argument is given.
    /// </summary>
    protected internal string operatorName = "notnull";
    /// <summary>
    /// Shared by every instance and keyed by the evaluated expression text. Any two conditions with
    /// the same text reuse one result without parsing again.
    /// </summary>
    private static LruCache<string, bool> expressionCache = new LruCache<string, bool>();

    public IfStatement()
    {
    }

    public IfStatement(XPathNode node)
    {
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
        else if (TextCodec.EqualsIgnoreCase(key, "value"))
          this.valueExpr = new FormatParser(value as string, this.element);
        else if (TextCodec.EqualsIgnoreCase(key, "action"))
          this.actionName = (string) value;
        else if (TextCodec.EqualsIgnoreCase(key, "item"))
          this.itemName = new FormatParser((string) value, this.element);
        else if (TextCodec.EqualsIgnoreCase(key, "operator"))
          this.operatorName = TransferEventsBase.EncodeValue<string>(value as string, 'Ž', 358);
        else if (TextCodec.EqualsIgnoreCase(key, "exp"))
          this.expExpr = new FormatParser((string) value, this.element);
        else
          throw new RsbScriptException("rsb:if", "Unknown attribute " + key + ".", this.element);
        ++index;
      }
      // A condition needs either attr or exp; item alone is rejected.
      if (this.attrName == null && this.expExpr == null)
        throw new RsbScriptException("rsb:if", "Attribute 'attr' or 'exp' must be specified for rsb:if.", this.element);
    }

    /// <summary>
    /// equals, equalsignorecase and notequals compare text. For any other operator both sides go
    /// through `ComputeRatio`, and lessthan or greaterthan compare the two numbers; for example,
    /// values of 10 and 9 make greaterthan true. Every other operator returns false.
    /// </summary>
    private bool Compare(string left, string right)
    {
      bool flag = false;
      if (TextHelper2.Matches<string, string>(this.operatorName, "equals", 340, 355))
        return TextHelper2.Matches<string, string>(left, right, 383, 328);
      if (TextHelper2.Matches<string, string>(this.operatorName, "equalsignorecase", 488, 479))
        return TextCodec.EqualsIgnoreCase(left, right);
      if (TextHelper2.Matches<string, string>(this.operatorName, "notequals", 168, 159))
        return !TextHelper2.Matches<string, string>(left, right, 117, 66);
      try
      {
        double num1 = (double) EncodingStream.ComputeRatio<string>(left, 326, 'Ģ');
        double num2 = (double) EncodingStream.ComputeRatio<string>(right, 131, 'ç');
        if (TextHelper2.Matches<string, string>(this.operatorName, "lessthan", 626, 581))
        {
          if (num1 < num2)
            return true;
        }
        else if (TextHelper2.Matches<string, string>(this.operatorName, "greaterthan", 639, 584) && num1 > num2)
          return true;
      }
      catch (Exception ex)
      {
        // When the numeric conversion throws, a string-based test is used instead: lessthan uses
        // `LastIndexOfValue`, and greaterthan uses `String.CompareTo`.
        if (TextHelper2.Matches<string, string>(this.operatorName, "lessthan", 753, 710))
        {
          if (MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(left, right, 52, 'H') < 0)
            flag = true;
        }
        else if (this.operatorName.Equals("greaterthan") && left.CompareTo(right) > 0)
          flag = true;
      }
      return flag;
    }

    public virtual void WriteTo(ScriptContext context)
    {
      context.Finish();
      context.SetLevel(this.element.Position);
      if (this.EvaluateCondition(context))
      {
        ArrayList nodes = this.element.CollectNodes();
        object enumerator = ((object) nodes as UntypedList).GetIterator();
        while (((ListCursor) enumerator).HasNext())
        {
          XPathNode current = (XPathNode) ((ListCursor) enumerator).Next();
          ISyntaxVisitor visitor = (object) current.pendingValue as ISyntaxVisitor;
          if (visitor != null)
            visitor.WriteTo(context);
        }
        // The action is applied only after the children ran with a true condition. "break" and
        // "continue" each throw their exception, tagged with this node.
        if (this.actionName != null)
        {
          if (TextCodec.EqualsIgnoreCase(this.actionName, "break"))
            throw new BreakOutsideLoopException(this.element);
          if (TextCodec.EqualsIgnoreCase(this.actionName, "continue"))
            throw new BreakException(this.element);
        }
      }
      else
      {
        // A false condition with no else branch does nothing.
        if (this.elseBranch == null)
          return;
        this.elseBranch.WriteTo(context);
      }
    }

    /// <summary>
    /// Virtual so that `CheckStatement` can replace the condition while reusing `WriteTo`.
    /// </summary>
    protected internal virtual bool EvaluateCondition(ScriptContext context)
    {
      return IfStatement.Evaluate(this, context);
    }

    public static bool Evaluate(IfStatement statement, ScriptContext context)
    {
      bool flag = false;
      // When exp is set it decides alone, and item, attr and operator are ignored.
      if (statement.expExpr != null)
      {
        IEnumerable expressionText = statement.expExpr.EvaluateRequired(context);
        if (IfStatement.expressionCache.ContainsKey((object) expressionText as string))
        {
          flag = IfStatement.expressionCache.Get((string) expressionText);
        }
        else
        {
          try
          {
            // The expression is evaluated with no arguments, so its result depends only on its
            // text. This is what makes caching by text possible.
            Expression expression = Expression.ParseExpression((object) expressionText as string, 1);
            try
            {
              string result = (string) expression.EvaluateString((string[]) null);
              try
              {
                // The result is parsed as a boolean. If parsing throws `BusException`, any
                // non-empty result counts as true.
                flag = FileUtils.ParseBool(result, false);
              }
              catch (BusException ex)
              {
                flag = !FileUtils.IsNullOrEmpty(result);
              }
            }
            catch (ConnectorException ex)
            {
              throw new RsbScriptException("rsb:if", "Failed to eval expression: " + (string) expressionText + ". Error: " + FileUtils.ExceptionMessage(ex), statement.element);
            }
            // A result is cached only after parsing and evaluation succeed, so failing expressions
            // are parsed again on each call.
            IfStatement.expressionCache.Put((string) expressionText, flag);
          }
          catch (ConnectorException ex)
          {
            throw new RsbScriptException("rsb:if", "Cannot parse expression: " + (string) expressionText + ". Error: " + FileUtils.ExceptionMessage(ex), statement.element);
          }
        }
      }
      else
      {
        object item = (object) null;
        string attribute = (string) null;
        if (statement.itemName != null)
          item = context.FindItem(statement.itemName.EvaluateRequired(context));
        if (statement.attrName != null)
        {
          int length;
          // A dotted attr is split at the first dot, and the item part overrides any `itemName`
          // lookup. For example, "order.total" looks up item "order" and attribute "total".
          if ((length = statement.attrName.EvaluateRequired(context).IndexOf('.')) != -1)
          {
            item = context.FindItem(statement.attrName.EvaluateRequired(context).Substring(0, length));
            attribute = statement.attrName.EvaluateRequired(context).Substring(length + 1);
          }
          else
          {
            attribute = statement.attrName.EvaluateRequired(context);
            // Without a dot and without an item attribute, the attribute is read from the current
            // primary item.
            if (statement.itemName == null)
              item = (object) context.PeekPrimaryItem();
          }
        }
        // When the item is missing, null gives true, and hasvalue and notnull give false. Every
        // other operator throws.
        if ((ChannelInfo) item == null)
        {
          if (TextHelper2.Matches<string, string>(statement.operatorName, "null", 449, 502))
            flag = true;
          else if (TextHelper2.Matches<string, string>(statement.operatorName, "hasvalue", 598, 609))
            flag = false;
          else if (!TextHelper2.Matches<string, string>(statement.operatorName, "notnull", 344, 367))
          {
            string message = "";
            if (statement.itemName != null)
              message = "Item " + statement.itemName.EvaluateRequired(context);
            else if (statement.attrName != null)
              message = "Attribute " + statement.attrName.EvaluateRequired(context);
            throw new RsbScriptException("rsb:if", message + " does not exist, only null and notnull operators can be evaluated.", statement.element);
          }
        }
        else if (attribute != null)
        {
          string attrValue = (string) null;
          int count = ((ChannelInfo) item).GetAttributeCount(attribute);
          IEnumerable compareValue = statement.valueExpr != null ? statement.valueExpr.EvaluateRequired(context) : (IEnumerable) null;
          // When the attribute exists and a value is given, `Compare` decides whatever the
          // operator is. For null, notnull or hasvalue, `Compare` falls through to false.
          if (count > 0 && compareValue != null)
          {
            attrValue = ((ChannelInfo) item).GetAttributeValue(attribute);
            flag = statement.Compare(attrValue, (object) compareValue as string);
          }
          else if (TextHelper2.Matches<string, string>(statement.operatorName, "null", 179, 132))
          {
            if (count == 0)
              flag = true;
          }
          else if (TextHelper2.Matches<string, string>(statement.operatorName, "notnull", 476, 491))
          {
            if (count > 0)
              flag = true;
          }
          else if (TextHelper2.Matches<string, string>(statement.operatorName, "hasvalue", 771, 820))
          {
            attrValue = ((ChannelInfo) item).GetAttributeValue(attribute);
            if (attrValue != null && !TextHelper2.Matches<string, string>(attrValue, "", 610, 597))
              flag = true;
          }
          else
          {
            // Any other operator needs both an existing attribute and a comparison value; since
            // one of them is absent here, a script error is thrown.
            if (count > 1)
              throw new RsbScriptException("rsb:if", "The attribute '" + attribute + "' has more than one value. It cannot be compared with a single value.", statement.element);
            if (attrValue == null)
              throw new RsbScriptException("rsb:if", "The attribute '" + attribute + "' does not exist.", statement.element);
            throw new RsbScriptException("rsb:if", "The value '" + statement.valueExpr + "' against which the attribute '" + attribute + "' was being compared evaluates to null.", statement.element);
          }
        }
        else if (statement.operatorName.Equals("notnull"))
          flag = true;
        else if (!statement.operatorName.Equals("null"))
          throw new RsbScriptException("rsb:if", "Only null and notnull operators can be evaluated on items, attribute must be specifed for other operators.", statement.element);
      }
      return flag;
    }

    /// <summary>
    /// Only else children are taken. The else node is removed from the children so `WriteTo` and
    /// `Compile` do not also run it as an ordinary child.
    /// </summary>
    public void AttachChild(XPathNode node)
    {
      if (!(node.pendingValue is ElseElement))
        return;
      this.element.RemoveChild(node);
      this.elseBranch = (ElseElement) node.pendingValue;
    }

    /// <summary>
    /// Programmatic constructor; null arguments keep the defaults, so a null op leaves "notnull".
    /// </summary>
    public IfStatement(
      string item,
      string attr,
      string op,
      string value,
      string exp,
      string action)
    {
      if (item != null)
        this.itemName = new FormatParser(item, (XPathNode) null);
      if (attr != null)
        this.attrName = new FormatParser(attr, (XPathNode) null);
      if (op != null)
        this.operatorName = op;
      if (value != null)
        this.valueExpr = new FormatParser(value, (XPathNode) null);
      if (exp != null)
        this.expExpr = new FormatParser(exp, (XPathNode) null);
      if (action == null)
        return;
      this.actionName = action;
    }

    /// <summary>
    /// Writes the node reference, opens the if through `WriteHeader`, compiles the children and the
    /// action throw, adds an else block when there is an else branch, and then closes the brace.
    /// </summary>
    public void Compile(CodeWriter writer)
    {
      if (this.element != null)
        writer.WriteFieldReference(this.element).NewLine();
      this.WriteHeader(writer);
      ArrayList nodes = this.element.CollectNodes();
      object enumerator = ((object) nodes as UntypedList).GetIterator();
      while (((ListCursor) enumerator).HasNext())
      {
        XPathNode current = (XPathNode) ((ListCursor) enumerator).Next();
        ISyntaxVisitor visitor = (object) current.pendingValue as ISyntaxVisitor;
        if (visitor != null)
          visitor.Compile(writer);
      }
      if (this.actionName != null)
      {
        if (TextCodec.EqualsIgnoreCase(this.actionName, "break"))
          writer.Write("throw new RSBBreakException(null)").EndStatement();
        if (TextCodec.EqualsIgnoreCase(this.actionName, "continue"))
          writer.Write("throw new RSBContinueException(null)").EndStatement();
      }
      if (this.elseBranch != null)
      {
        writer.Outdent().Write("} else {").NewLine().Indent();
        this.elseBranch.Compile(writer);
      }
      writer.Outdent().Write("}").NewLine();
    }

    /// <summary>
    /// Virtual so `CheckStatement` can emit its own `Exec` call while sharing the rest of
    /// `Compile`.
    /// </summary>
    protected internal virtual void WriteHeader(CodeWriter writer)
    {
      CodeWriter headerWriter = writer.Write("if (RSBIfKeyWord.Exec(");
      object[] objArray = new object[6]
      {
        (object) this.itemName,
        (object) this.attrName,
        (object) this.operatorName,
        (object) this.valueExpr,
        (object) this.expExpr,
        (object) this.actionName
      };
      headerWriter.WriteNewInstance("RSBIfKeyWord", objArray).Write(", ").WriteContext().Write(")) {").NewLine().Indent();
    }
  }
}
