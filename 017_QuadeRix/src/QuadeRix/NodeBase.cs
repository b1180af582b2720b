/*
 * Base node with child, owner, item and buffer fields for subclasses; IsSupported returns false
 * for any search string unless overridden.
 */
namespace QuadeRix
{
  using MelmeTro;
  using System.Web;

  internal class NodeBase : EdiNodeBase
  {
    internal TextBuffer2 children;
    internal SegmentRef owner;
    internal ElementList items;
    internal TextBuffer2 buffer;

    public virtual bool IsSupported(string searchString)
    {
      bool rc = false;
      return (rc);
    }

    public NodeBase()
    {
    }
  }
}
