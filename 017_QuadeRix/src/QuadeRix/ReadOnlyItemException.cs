using MelmeTro;

namespace QuadeRix
{
  internal sealed class ReadOnlyItemException : RSBException
  {
    internal ReadOnlyItemException(): base("rsb:item", "This item cannot be modified.") { }

    internal sealed class ItemOptions
    {
      internal string Label;
      internal string Value;
      internal bool IsRequired;
      internal bool IsDefault;
    }
  }
}
