/*
 * Holds helpers shared by the feed operations: the feed namespace declaration and two parsers that
 * turn input text into a long. GetAsLong returns 0 for null and throws an RSBException naming the
 * bad text when parsing fails, while GetAsLongDef returns the given default in both cases.
 */
using System;
using System.Web;

using MelmeTro;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FeedOps
{
  public class Core {
    public const string FEEDNS =
      /*rsb-code-gen template='common' start*/
      "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>";
    /*rsb-code-gen template='common' end*/

    public static long GetAsLong(string value)
    {
      long ret = 0;

      if (value == null)
      {
        ret = 0;
      }
      else
      {
        try
        {
          ret = LocalFileService.ParseLongValue(AssemblyNames.M(value, 770, 889), 712, 'ʥ');
        }
        catch (Exception)
        {
          throw new RSBException("rsb:StrFormat", "Error parsing long value [" + value + "]");
        }
      }

      return ret;
    }

    /// <summary>
    /// Example: GetAsLongDef(null, -1) and GetAsLongDef with unparsable text both return -1.
    /// </summary>
    public static long GetAsLongDef(string value, long def)
    {
      long ret = 0;

      if (value == null)
      {
        ret = def;
      }
      else
      {
        try
        {
          ret = LocalFileService.ParseLongValue(AssemblyNames.M(value, 1002, 913), 476, 'Ʊ');
        }
        catch (Exception)
        {
          ret = def;
        }
      }

      return ret;
    }
  }
}
