/*
 * Exposes the torelativepath formatter under a second name, with all of its behaviour inherited.
 */
namespace MelmeTro.Formatters
{
  public class pathmakerelative: torelativepath, RSBFormatter
  {
  }
}
