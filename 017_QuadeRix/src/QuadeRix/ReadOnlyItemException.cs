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

      /// <summary>The keys select the test: 86 (their exclusive or) for an empty text, else the text read as a boolean (false when null).</summary>
      internal static bool ParseBool<T0>(T0 text, int key1, int key2) where T0 : class
      {
          if ((key1 ^ key2) == 86)
          {
              return string.IsNullOrEmpty((string)(object)text);
          }
          return System.Convert.ToBoolean((string)(object)text);
      }
  }
}
