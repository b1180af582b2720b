/*
 * Implements a catch block. It holds an error, checks its code against the `code` attribute, and
 * on a match runs its children with an error item pushed as the primary item. The call order
 * matters: `SetException` stores the error and resets `caught`; `WriteTo` calls `TryCatch`, which
 * evaluates the match and pushes the item; `Cleanup` then pops the item and clears it in a finally
 * block. The error item is created once per instance and reused on later matches. `Compile` writes
 * the same flow as code, with a `caughtEx` guard and try/finally.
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
using System.Xml.Serialization;
using MelmeTro;
using MelmeTro.OpenpgpportOps;

namespace QuadeRix
{
  internal sealed class CatchStatement : ISyntaxVisitor
  {
    /// <summary>
    /// Base name passed to `GenerateUniqueName` when the error item is first created.
    /// </summary>
    private const string ErrorItemName = "_error";
    /// <summary>
    /// Expression whose evaluated text is compared with the error code text. It defaults to "*"
    /// when no code attribute is given.
    /// </summary>
    private FormatParser codeExpr;
    /// <summary>
    /// True only after a `WriteTo` whose stored error matched; `SetException` resets it.
    /// </summary>
    private bool caught;
    /// <summary>
    /// Holds the node, the stored error (`LastError`), the cached code text (`Text`), the error
    /// item's name (`Detail`) and the item itself (`Source`).
    /// </summary>
    private ContentSequenceParser.ParseContext state;

    public CatchStatement(XPathNode node)
    {
      this.state = new ContentSequenceParser.ParseContext();
      this.caught = false;
      this.state.Detail = (string) null;
      this.state.Handler = node;
      this.caught = false;
      KeywordParser.CreateKeyword(this.state.Handler.GetParent());
      // The parent's qualified name must match one of call, try, render or script; otherwise
      // construction throws.
      if (!TextHelper2.Matches<string, string>(this.state.Handler.GetParent().GetQualifiedName(), "call", 727, 736) && !TextHelper2.Matches<string, string>(this.state.Handler.GetParent().GetQualifiedName(), "try", 103, 80) && !TextHelper2.Matches<string, string>(this.state.Handler.GetParent().GetQualifiedName(), "render", 67, 116) && !TextHelper2.Matches<string, string>(this.state.Handler.GetParent().GetQualifiedName(), "script", 964, 1011))
        throw new RsbScriptException("rsb:catch", "rsb:catch is not allowed as a child of " + this.state.Handler.GetParent().GetName() + ".", this.state.Handler);
      int index1 = 0;
      // The default is set before the loop so that a catch without a code attribute still has an
      // expression. A "code" key replaces it, and any other key throws.
      this.codeExpr = new FormatParser("*", this.state.Handler);
      object enumerator = this.state.Handler.Namespaces.GetIterator();
      while (((ListCursor) enumerator).HasNext())
      {
        ServerEntry current = (ServerEntry) ((ListCursor) enumerator).Next();
        string key = (string) current.GetKey();
        object value = current.GetExtra();
        if (TextHelper2.Matches<string, string>(key, "code", 448, 503))
          this.codeExpr = new FormatParser(value as string, this.state.Handler);
        else
          throw new RsbScriptException("rsb:catch", "Unknown attribute " + key + ".", this.state.Handler);
        ++index1;
      }
    }

    public bool HasCaught()
    {
      return this.caught;
    }

    public void WriteTo(ScriptContext context)
    {
      context.Finish();
      context.SetLevel(this.state.Handler.Position);
      // With no stored error nothing runs and `caught` keeps its current value.
      if (this.state.LastError == null)
        return;
      // A true result means `TryCatch` has already pushed the error item. That is why `Cleanup` in
      // the finally block below is reached only in that case.
      this.caught = CatchStatement.TryCatch(this, this.state.LastError, context);
      if (!this.caught)
        return;
      // The finally block pops the item even when a child throws, so the context's primary-item
      // stack stays balanced.
      try
      {
        ArrayList nodes = this.state.Handler.CollectNodes();
        object enumerator = ((object) nodes as UntypedList).GetIterator();
        while (((ListCursor) enumerator).HasNext())
        {
          XPathNode current = (XPathNode) ((ListCursor) enumerator).Next();
          ISyntaxVisitor visitor = (ISyntaxVisitor) current.pendingValue;
          if (visitor != null)
            visitor.WriteTo(context);
        }
      }
      finally
      {
        CatchStatement.Cleanup(this, context);
      }
    }

    public static bool TryCatch(CatchStatement statement, RSBException exception, ScriptContext context)
    {
      // A null exception returns false and pushes nothing.
      if (exception == null)
        return false;
      // The code text is evaluated once and cached in `Text`, unless the expression has
      // formatters, in which case it is re-evaluated on every call.
      if (statement.codeExpr.HasFormatters() || statement.state.Text == null)
        statement.state.Text = (object) statement.codeExpr.EvaluateRequired(context) as string;
      // The exception's error text is compared with the code text through
      // `RsbUtilities.EqualsInvariant`. A mismatch returns false before anything is pushed, so
      // `Cleanup` must not follow.
      if (!RsbUtilities.EqualsInvariant(ConnectionEventSink2.ComposeErrorText<RSBException>(exception, 848, 862), statement.state.Text))
        return false;
      string message = TarArchiveComponent.GetExceptionMessage<RSBException>(exception, 492, 485);
      ChannelInfo dataRow = context.PeekPrimaryItem();
      // On the first match the item is created under a name made unique from "_error"; after that
      // the same item is reused.
      if (statement.state.Source == null || statement.state.Detail == null)
      {
        statement.state.Detail = (object) context.GenerateUniqueName(CatchStatement.ErrorItemName) as string;
        statement.state.Source = (object) context.GetOrCreateItem(statement.state.Detail) as ChannelInfo;
      }
      // The same message text is stored under both `_description` and `_message`.
      statement.state.Source.SetAttributeValue("_description", message);
      statement.state.Source.SetAttributeValue("_message", message);
      statement.state.Source.SetAttributeValue("_code", ConnectionEventSink2.ComposeErrorText<RSBException>(exception, 923, 917));
      statement.state.Source.SetAttributeValue("_details", ConnectionEventSink2.ComposeErrorText<RSBException>(exception, 194, 205));
      // The error item is linked to the item that was primary before the push.
      statement.state.Source.SetParentItem(dataRow);
      // Every push made here has to be undone by `Cleanup`.
      context.PushPrimaryItem(statement.state.Source);
      return true;
    }

    public static void Cleanup(CatchStatement statement, ScriptContext context)
    {
      // Pops the item, unlinks its parent and clears its values so the next match starts from an
      // empty item. This assumes `Source` was set by a successful `TryCatch`.
      context.PopPrimaryItem();
      statement.state.Source.SetParentItem((ChannelInfo) null);
      statement.state.Source.ClearValues();
    }

    /// <summary>
    /// Must be called before `WriteTo`; it resets `caught` so a previous match does not carry over.
    /// </summary>
    public void SetException(RSBException exception)
    {
      this.caught = false;
      this.state.LastError = exception;
    }

    /// <summary>
    /// Builds a catch without a node. With a null code, `codeExpr` stays null.
    /// </summary>
    public CatchStatement(string code)
    {
      this.state = new ContentSequenceParser.ParseContext();
      this.caught = false;
      this.state.Detail = (string) null;
      if (code == null)
        return;
      this.codeExpr = new FormatParser(code, (XPathNode) null);
    }

    /// <summary>
    /// Emits a declared instance, then `if (!caughtEx &amp;&amp; RSBCatchKeyWord.Exec(instance,
    /// exr, indent)) { caughtEx = true; try { children } finally { Cleanup } }`. The emitted
    /// `caughtEx` test skips this catch once an earlier one has set it.
    /// </summary>
    public void Compile(CodeWriter writer)
    {
      if (this.state.Handler != null)
        writer.WriteFieldReference(this.state.Handler).NewLine();
      object[] objArray = new object[1]{ (object) this.codeExpr };
      ICloneable instanceName = writer.DeclareInstance("RSBCatchKeyWord", objArray);
      writer.EndStatement();
      writer.WriteFormat("if (!caughtEx && RSBCatchKeyWord.Exec({0}, exr, {1})) ", new string[2]{ (object) instanceName as string, writer.CurrentIndent() }).Write("{").NewLine().Indent();
      writer.Write("caughtEx = true").EndStatement();
      writer.Write("try {").NewLine().Indent();
      ArrayList nodes = this.state.Handler.CollectNodes();
      object enumerator = ((object) nodes as UntypedList).GetIterator();
      while (((ListCursor) enumerator).HasNext())
      {
        XPathNode current = (XPathNode) ((ListCursor) enumerator).Next();
        ISyntaxVisitor visitor = (object) current.pendingValue as ISyntaxVisitor;
        if (visitor != null)
          visitor.Compile(writer);
      }
      // Closes the try block, writes a finally block that calls `Cleanup`, then closes the finally
      // block and the if.
      writer.Outdent().Write("} finally {").NewLine().Indent();
      writer.WriteFormat("RSBCatchKeyWord.Cleanup({0}, {1})", new string[2]{ (string) instanceName, writer.CurrentIndent() }).EndStatement();
      writer.Outdent().Write("}").NewLine();
      writer.Outdent().Write("}").NewLine();
    }

    internal sealed class CatchState
    {
      internal bool hasLocal;
      internal int position;
      internal bool quoted;
      internal bool isGlobal;
      internal bool isEmpty;
      internal bool isActive;
      internal bool isExpanded;
      internal bool isOpen;
      internal bool isUnique;
      internal string rawName;
      internal string targetName;
      internal string where;
      internal string source;
      internal string format;
      internal string header;
      internal StreamWrapper valueType;
      internal ElementList dataSet;
      internal Hasher metaInfo;
      internal Pkcs7VerifyStream nodeRef;
      internal bool flagged;
      internal Base64Decoder buffer;
      internal bool keyFilter;
      internal IReader item;

      internal CatchState()
      {
      }
    }
  }
}
