/*
 * Exposes the equals formatter's behavior unchanged under the name ifequal.
 */
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class ifequal : equals
  {
  }
}
