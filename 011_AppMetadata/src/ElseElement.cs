/*
 * Represents an rsb:else node in the parsed script and checks where it appears when it is built.
 * Its parent must already carry an IfElement, MatchElement, RsbCallOperation or AccessRule as
 * UserData, and the node itself must have no attributes. Either violation throws a ScriptException
 * that points at the node. Render and GetText both walk the node's children in order and delegate
 * to whatever element each child carries.
 */
using MelmeTro;

namespace App.Metadata {
  sealed class ElseElement : IRsbElement {
    XmlNode f_source = null;

    public ElseElement(XmlNode f_source) {
      this.f_source = f_source;
      // The parent's UserData is read here, so the parent's element must be attached before this
      // constructor runs; otherwise the type test below throws.
      ParserHelper.CheckNode(this.f_source.GetParent());
      if (this.f_source.GetParent().UserData is IfElement || this.f_source.GetParent().UserData is MatchElement || this.f_source.GetParent().UserData is RsbCallOperation || this.f_source.GetParent().UserData is AccessRule) {
        // ok
      } else {
        throw new ScriptException("rsb:else", "rsb:else can not be used here.", this.f_source);
      }

      // Both a null attribute collection and an empty one are accepted.
      if (!(f_source.Attributes != null && f_source.Attributes.GetCount() != 0)) {
        // ok.
      } else {
        throw new ScriptException("rsb:else", "rsb:else should not have any attributes.", this.f_source);
      }
      return;
    }

    public void Render(RequestContext p) {
      // Pending output is flushed before the depth is switched to this node's offset.
      p.FlushPending();
      p.SetDepth( f_source.Offset );

      ObjectList t_ChildCollection = f_source.GetChildren();
      for (ObjectEnumerator t_Iterator = t_ChildCollection.CreateEnumerator() ; t_Iterator.HasNext();) {
        XmlNode t_ParameterNode = ((XmlNode)t_Iterator.NextItem());
        IRsbElement t_Runnable = ((IRsbElement)t_ParameterNode.UserData);
        // Children with no element in UserData are skipped when rendering, and likewise when
        // collecting text below.
        if (t_Runnable != null) { t_Runnable.Render(p); }
      }
    }

    public string GetText() {
      string t_Results = "";

      ObjectList t_ChildCollection = f_source.GetChildren();
      for (ObjectEnumerator t_Iterator = t_ChildCollection.CreateEnumerator() ; t_Iterator.HasNext();) {
        XmlNode t_ParameterNode = ((XmlNode)t_Iterator.NextItem());
        IRsbElement t_Runnable = ((IRsbElement)t_ParameterNode.UserData);
        if (t_Runnable != null) { t_Results += t_Runnable.GetText(); }
      }

      return t_Results;
    }
  }
}
