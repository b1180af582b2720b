/*
 * Evaluates a match condition inside a script. The constructor reads value, pattern and type into
 * format parsers and a match-type code, and AttachChild pulls an else child out of the node's
 * children into state.Body. WriteTo runs the remaining children when IsMatch succeeds and the else
 * branch otherwise. IsMatch compares the evaluated value against the pattern as an exact string, a
 * glob or a regular expression. Compile emits the same structure as an if/else block around a call
 * carrying the pattern, the type code and the value.
 */
using System;
using System.Text.RegularExpressions;

using MelmeTro;

namespace QuadeRix {
  /// <summary>
  /// Node containing functionality for the RSB matching
  /// keyword.
  /// </summary>
  internal sealed class MatchElement : ISyntaxVisitor, INodeVisitor {
    private FormatParser value;
    private XPathNode node;
    /// <summary>
    /// Holds the pattern parser, the match-type code, the cached Regex and the else branch.
    /// </summary>
    private PasswordDeriver.MatchState state;
    private const int MatchExact = 0;
    private const int MatchGlob = 1;
    private const int MatchRegex = 2;

    // Constructor
    public MatchElement (XPathNode element) {
      state = new PasswordDeriver.MatchState();
        state.MatchType = MatchExact;

      node = element;
      state.Body = null;

      string type;
      // type defaults to exact when the attribute is absent; its text is checked only after all
      // attributes are read.
      ListCursor attrs = node.Namespaces.GetIterator();type = "exact";
      for (;attrs.HasNext();) {
        ServerEntry attr = (ServerEntry)attrs.Next();
        string attrName = attr.GetKey();string attrValue = attr.GetExtra();

        if (TextCodec.EqualsIgnoreCase(attrName, "pattern")) {
          state.Pattern = new FormatParser(attrValue, node);
        } else if (TextCodec.EqualsIgnoreCase(attrName, "type")) {
          type = attrValue;
        } else if (TextCodec.EqualsIgnoreCase(attrName, "value")) {
          this.value = new FormatParser(attrValue, node);
        } else {
          throw new RsbScriptException("rsb:match", "Unknown attribute " + attrName + ".", node);
        }
      }

      if (value == null || state.Pattern == null) {
        throw new RsbScriptException("rsb:match", "The attribute 'value' & 'pattern' must be specified for a rsb:match.", node);
      }

      if (TextCodec.EqualsIgnoreCase(type, "exact")) {
        state.MatchType = MatchExact;
      } else if (TextCodec.EqualsIgnoreCase(type, "glob")) {
        state.MatchType = MatchGlob;
      } else if (TextCodec.EqualsIgnoreCase(type, "regex")) {
        state.MatchType = MatchRegex;
      } else {
        throw new RsbScriptException("rsb:match", "The attribute 'type' can only be 'exact', 'glob' or 'regex'.", node);
      }
    }
    /// <summary>
    /// Perform the matching, execute the children if true or else run
    /// the else branch if there is one.
    /// </summary>
    /// <param name="ctx"></param>
    public void WriteTo (ScriptContext ctx) {
      ctx.Finish();
      ctx.SetLevel(node.Position);
      if (MatchElement.IsMatch(this, ctx)) {
        object kids = node.CollectNodes();
        for (ListCursor cursor = ((UntypedList)kids).GetIterator();cursor.HasNext();) {
          XPathNode kid = (XPathNode)cursor.Next();

          // Children without a pendingValue are skipped.
          ISyntaxVisitor run = (ISyntaxVisitor)kid.pendingValue;

          if (run != null) {
            run.WriteTo(ctx);
          }
        }
      } else if (this.state.Body != null) {
        this.state.Body.WriteTo(ctx);
      }
    }
    /// <summary>
    /// Does the actual match test.
    /// </summary>
    /// <param name="me"></param>
    /// <param name="ctx"></param>
    public static bool IsMatch (MatchElement me, ScriptContext ctx) {
      bool bMatch = false;

      string testMe = me.value.EvaluateRequired(ctx);
      string pattern = (string) me.state.Pattern.EvaluateRequired(ctx);

      int matchType = me.state.MatchType;

      // Cases 0, 1 and 2 are the values of MatchExact, MatchGlob and MatchRegex; any other code,
      // which the string-based constructor can store, leaves the result false.
      switch (matchType) {
        case 0:
        // Exact comparison is ordinal and case-sensitive, so "Abc" does not match "abc".
        if (string.Equals(pattern, testMe)) {
          bMatch = true;
        }
        break;
        case 1:
        if (WildcardMatcher2.MatchPattern(testMe, pattern)) {
          bMatch = true;
        }
        break;
        case 2:
        // The compiled Regex is reused across calls unless the pattern parser HasFormatters, in
        // which case it is rebuilt from the freshly evaluated text.
        if (me.state.Regex == null || me.state.Pattern.HasFormatters()) {
          me.state.Regex = new Regex(pattern);
        }
        
        // Regex.Match searches anywhere in the input, so the pattern ab matches cabd unless the
        // pattern is anchored.
        Match m = me.state.Regex.Match(testMe);
        if (m.Success) {
          bMatch = true;
        }
        break;
      }

      return bMatch;
    }
    /// <summary>
    /// Registers the else branch of this match.
    /// </summary>
    /// <param name="item"></param>
    public void AttachChild (XPathNode item) {
      // Removing the else node from the children keeps WriteTo and Compile from running it as part
      // of the matched branch.
      if (item.pendingValue is ElseElement) {
        node.RemoveChild(item);
        state.Body = (ISyntaxVisitor)item.pendingValue;
      }
    }
    //Data Holder
    public MatchElement (string attribName, int matchType, string match) {
      state = new PasswordDeriver.MatchState();
      state.MatchType = MatchExact;

      if (attribName != null) {
        state.Pattern = new FormatParser(attribName, (XPathNode)null);
      }
      // matchType is stored as given, overwriting the default set just above.
      state.MatchType = matchType;
      if (match != null) {
        this.value = new FormatParser(match, (XPathNode) null);
      }
    }
    //KeyWord
    public void Compile (CodeWriter cg) {
      if (node != null) {
        cg.WriteFieldReference(node).NewLine();
      }
      
		  cg.Write("if (RSBMatchKeyWord.Exec(").q("RSBMatchKeyWord", new object[] { state.Pattern, state.MatchType, this.value }).Write(", ").S().Write(")) {").NewLine().Indent();
		  
      object kids = node.CollectNodes();
      for (ListCursor cursor = ((UntypedList)kids).GetIterator();cursor.HasNext();) {
        XPathNode kid = (XPathNode)cursor.Next();
        ISyntaxVisitor run = (ISyntaxVisitor)kid.pendingValue;
	
        if (run != null) {
          run.Compile(cg);
        }
      }

      // The else block is emitted only when AttachChild registered one.
      if (state.Body != null) {
        cg.Outdent().Write("} else {").NewLine().Indent();
        state.Body.Compile(cg);
      }

	    cg.Outdent().Write("}").NewLine();
    }

      internal static string GetAssemblyLocation(System.Reflection.Assembly assembly, int key1, int key2)
      {
          return assembly.Location;
      }
  }
}
