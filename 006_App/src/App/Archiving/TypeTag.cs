/*
 * Implements a tag that records its node's cmj and cmk and its "type" and "value" attributes, and
 * has no effect when run. ValueValidator.mT is applied to node.ju() before the attributes are
 * read. Attributes other than type and value are ignored, not rejected.
 */
using MelmeTro;

namespace App.Archiving
{
  internal sealed class TypeTag : IItemHandler    {

    private ElementNode node;
    private string type = "";
    private string value = null;

    private int line = -1;
    private int column = -1;

    public TypeTag(ElementNode node)
    {
      this.node = node;
      line = this.node.cmj;
      column = this.node.cmk;

      ValueValidator.mT(this.node.ju());
      EntryEnumerator attributes;
      for (attributes = node.cmg.mz(); attributes.mn(); )
      {

        AttributeItem attribute;
        string name, text;
        attribute = (AttributeItem)attributes.mp();
        name = attribute.jQ();
        text = attribute.jj();

        if (StringHelper.mF(name, "type"))
        {
          this.type = text;
          continue;
        }

        if (StringHelper.mF(name, "value"))
        {
          this.value = text;
          continue;
        }

      }

    }
    public void Handle(RequestProcessor processor)
    {
    }


    public string GetName()
    {
      var name = "";
      return name;
    }
  }
}
