/*
 * Reuses isgreater's documentation and numeric comparison unchanged under another formatter name.
 */
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class greaterthan : isgreater
  {

  
  }
}
