/*
 * Implements one case branch of a select: it tests a value against a pattern and runs its child
 * nodes. The constructor checks that the parent is the select element, reads the `value` pattern
 * and the `match` mode (exact, glob or regex), and compiles the regex once when it can. `state`
 * holds the node, the pattern expression (`Options`) and a cached `Regex` (`Pattern`). `Matches`
 * evaluates the pattern against a context. `WriteTo` runs the children without testing anything,
 * so the caller has to call `Matches` first. `Compile` always refuses, and code generation goes
 * through `EmitCase` instead.
 */
using System;
using System.Collections;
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
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using MelmeTro;
using MelmeTro.OpenpgpportOps;

namespace QuadeRix
{
  internal sealed class CaseStatement : ISyntaxVisitor
  {
    /// <summary>
    /// Mode 0 means exact, 1 glob and 2 regex. The int constructor accepts any value, and `Matches`
    /// returns false for anything outside 0–2.
    /// </summary>
    private int matchMode;
    private SecureTransferClient.RegexCache state = new SecureTransferClient.RegexCache();

    public CaseStatement(XPathNode node)
    {
      this.state.Handler = node;
      this.matchMode = 0;
      KeywordParser.CreateKeyword(this.state.Handler.GetParent());
      // Constructing a case whose parent name does not match "rsb:select" throws, so a case can
      // only be built under a select.
      if (!TextHelper2.Matches<string, string>(this.state.Handler.GetParent().GetName(), "rsb:select", 501, 450))
        throw new RsbScriptException("rsb:case", "rsb:case cannot be within " + this.state.Handler.GetParent().GetName() + ".", this.state.Handler);
      int index1 = 0;
      object enumerator = this.state.Handler.Namespaces.GetIterator();
      // The "value" key stores the pattern and the "match" key sets the mode; any other key
      // throws. When an attribute repeats, the later one wins.
      while (((ListCursor) enumerator).HasNext())
      {
        ServerEntry current = (ServerEntry) ((ListCursor) enumerator).Next();
        string key = current.GetKey();
        object value = current.GetExtra();
        if (TextHelper2.Matches<string, string>(key, "value", 606, 617))
          this.state.Options = new FormatParser(value as string, this.state.Handler);
        else if (!TextHelper2.Matches<string, string>(key, "match", 156, 171))
          throw new RsbScriptException("rsb:case", "Unknown attribute " + key + ".", this.state.Handler);
        else if (TextHelper2.Matches<string, string>(value as string, "exact", 978, 997))
          this.matchMode = 0;
        else if (TextHelper2.Matches<string, string>(value as string, "glob", 677, 658))
          this.matchMode = 1;
        else if (TextHelper2.Matches<string, string>(value as string, "regex", 59, 12))
          this.matchMode = 2;
        else
          throw new RsbScriptException("rsb:case", "The attribute match can only take the values exact, glob and regex.", this.state.Handler);
        ++index1;
      }
      if (this.state.Options == null)
        throw new RsbScriptException("rsb:case", "Attribute value must be specified.", this.state.Handler);
      // This runs after the attribute loop, so the final mode is used however the attributes were
      // ordered.
      this.CompilePattern();
    }

    private void CompilePattern()
    {
      // Only regex mode with a pattern that has no formatters is compiled here. It is evaluated
      // with a null context, and the `Regex` is reused by every later `Matches` call.
      if (this.matchMode != 2 || this.state.Options.HasFormatters())
        return;
      try
      {
        this.state.Pattern = new Regex(this.state.Options.EvaluateRequired((ScriptContext) null));
      }
      catch (RSBException ex)
      {
        // An `RSBException` raised while evaluating the pattern is rewrapped as a script error
        // tagged rsb:case and tied to this node.
        throw new RsbScriptException("rsb:case", TarArchiveComponent.GetExceptionMessage<RSBException>(ex, 216, 209), this.state.Handler);
      }
    }

    public void WriteTo(ScriptContext context)
    {
      context.Finish();
      context.SetLevel(this.state.Handler.Position);
      // Children run in document order; a node whose `pendingValue` is not an `ISyntaxVisitor` is
      // skipped.
      ArrayList nodes = this.state.Handler.CollectNodes();
      object enumerator = ((object) nodes as UntypedList).GetIterator();
      while (((ListCursor) enumerator).HasNext())
      {
        XPathNode current = (XPathNode) ((ListCursor) enumerator).Next();
        ISyntaxVisitor visitor = (object) current.pendingValue as ISyntaxVisitor;
        if (visitor != null)
          visitor.WriteTo(context);
      }
    }

    public bool Matches(string value, ScriptContext context)
    {
      switch (this.matchMode)
      {
        case 0:
          // Exact and glob modes evaluate the pattern afresh on every call, so formatters see the
          // current context.
          return TextHelper2.Matches<string, string>(value, this.state.Options.EvaluateRequired(context), 219, 236);
        case 1:
          return WildcardMatcher2.MatchPattern(value, this.state.Options.EvaluateRequired(context));
        case 2:
          // The regex is rebuilt for each call when the pattern has formatters, because its text
          // can change with the context. It is also built here when `CompilePattern` left no
          // cached `Regex`.
          if (this.state.Options.HasFormatters() || this.state.Pattern == null)
            this.state.Pattern = new Regex(this.state.Options.EvaluateRequired(context));
          return FileTransfer.IsMatchSuccess<Group>((object) MelmeTro.help.mft.pg_x12acksrecipient_rst.MatchRegex<Regex, string>(this.state.Pattern, value, 490, 491) as Match, 895, '\u036D');
        default:
          return false;
      }
    }

    /// <summary>
    /// Builds a case without a node. With a null pattern, `Options` stays null.
    /// </summary>
    public CaseStatement(int mode, string pattern)
    {
      this.matchMode = mode;
      if (pattern != null)
        this.state.Options = new FormatParser(pattern, (XPathNode) null);
      this.CompilePattern();
    }

    public void Compile(CodeWriter writer)
    {
      throw new RSBException("rsb:compile", "RSBCaseKeyWord only should be compiled via RSBSelectKeyWord.");
    }

    /// <summary>
    /// Emits `if (new RSBCaseKeyWord(mode, options).matches(value, indent)) {`, then the children's
    /// compiled code, then an optional `flag = true`, then the closing brace. When `matchedFlag` is
    /// null, no assignment is written.
    /// </summary>
    public void EmitCase(CodeWriter writer, string valueExpression, string matchedFlag)
    {
      writer.WriteLine("rsb:case").NewLine();
      CodeWriter ifWriter = writer.Write("if (");
      object[] objArray1 = new object[2]{ (object) this.matchMode, (object) this.state.Options };
      CodeWriter instanceWriter = ifWriter.WriteNewInstance("RSBCaseKeyWord", objArray1);
      string[] objArray2 = new string[2]{ valueExpression, writer.CurrentIndent() };
      instanceWriter.WriteFormat(".matches({0}, {1})) ", objArray2).Write("{").NewLine().Indent();
      ArrayList nodes = this.state.Handler.CollectNodes();
      object enumerator = ((object) nodes as UntypedList).GetIterator();
      while (((ListCursor) enumerator).HasNext())
      {
        XPathNode current = (XPathNode) ((ListCursor) enumerator).Next();
        ISyntaxVisitor visitor = (object) current.pendingValue as ISyntaxVisitor;
        if (visitor != null)
          visitor.Compile(writer);
      }
      if (matchedFlag != null)
        writer.WriteFormat("{0} = true", new string[1]{ matchedFlag }).EndStatement();
      writer.Outdent().Write("}").NewLine();
    }
  }
}
