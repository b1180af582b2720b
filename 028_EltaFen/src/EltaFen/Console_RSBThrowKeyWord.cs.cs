using System;

using MelmeTro;
using RSSBus.RSBConsole;

namespace EltaFen {
  /// <summary>
  /// Handler for rsb:throw. Raises a located error built from the code, description and details
  /// attributes, each evaluated at run time.
  /// </summary>
  internal sealed class ThrowElement : ExecutableNode {

    private Formatter m_strCode;
    private Formatter m_strDetails0;
    private Formatter m_strDesc;
    private ConfigNode m_nOld;

    public ThrowElement(ConfigNode node) {
      m_nOld = node;
      ListCursor enumeratorattr = m_nOld.bindings.GetCursor();
      while(enumeratorattr.HasNext()) {
        Cookie entry = (Cookie)enumeratorattr.Next();
        String name = entry.GetName();
        String val = entry.GetValue();
        // Matching is case-sensitive and by prefix, so "description", "desc" and "message" all set
        // the description. An unrecognised attribute fails at parse time.
        if (name == "code") {
          m_strCode = new Formatter(val, m_nOld);
        } else if (name.StartsWith("desc") || name.StartsWith("mes")) {
          m_strDesc = new Formatter(val, m_nOld);
        } else if (name.StartsWith("details")) {
          m_strDetails0 = new Formatter(val, m_nOld);
        } else {
          throw new LocatedRsbException("rsb:throw", "Unknown attribute " + name + ".", m_nOld);
        }
      }
      // Only code is mandatory. Description and details default to empty formatters, so Throw
      // never sees a null formatter for nodes built from script.
      if (m_strCode == null) {
        throw new LocatedRsbException("rsb:throw", "Attribute code must be specified.", m_nOld);
      }
      if (m_strDesc == null) {
        m_strDesc = new Formatter("", m_nOld);
      }
      if (m_strDetails0 == null) {
        m_strDetails0 = new Formatter("", m_nOld);
      }
    }

    /// <summary>
    /// Any argument passed as null leaves its formatter null, and Throw would then fail
    /// dereferencing it.
    /// </summary>
    public ThrowElement(String code, String desc, String details) {
      if (code != null) {
        m_strCode = new Formatter(code, null);
      }
      if (desc != null) {
        m_strDesc = new Formatter(desc, null);
      }
      if (details != null) {
        m_strDetails0 = new Formatter(details, null);
      }
    }

    public void Generate(BusContext context) {
      context.NotifyListener();
      context.SetLevel(m_nOld.lineNumber);
      Throw(this, context);
    }

    public static void Throw(ThrowElement node, BusContext context) {
      RSBException ex0 = new LocatedRsbException(node.m_strCode.EvaluateRuntime(context), node.m_strDesc.EvaluateRuntime(context),
        node.m_nOld);

      // The details string is attached to the exception before it is thrown, so any catch block
      // sees it.
      ConsoleArgument.SetErrorDetails(ex0, node.m_strDetails0.EvaluateRuntime(context), '\u01C5', '\u01AC');
      throw ex0;
    }

    public void WriteCode(CodeWriter wtr) {
      if (m_nOld != null) {
        wtr.WriteLocationComment(m_nOld).NewLine();
      }
      wtr.Write("RSBThrowKeyWord.Exec(").WriteCall("RSBThrowKeyWord", new object[] { m_strCode, m_strDesc, m_strDetails0 }).Write(", ").Pop().Write(")").EndStatement();
    }
  }
}
