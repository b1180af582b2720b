/*
 * Orders RSBItem objects for sorting by a list of attribute keys, tried one after another until
 * one of them tells the two items apart. The constructor takes three parallel arrays: attribute
 * names, a direction for each name, and a type code for each name. The type codes are the DATE,
 * TEXT_CASE_SENSITIVE, TEXT_CASE_INSENSITIVE and NUMBER constants. Compare hands the work to
 * CompareInternal and turns an RSBException into -1.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace MelmeTro.FeedOps
{
  /// <summary>
  /// Summary description for RSBItemSorter.
  /// </summary>
  public class RSBItemSorter : IComparer
  {
    public const int DATE = 1;
    public const int TEXT_CASE_SENSITIVE = 2;
    public const int TEXT_CASE_INSENSITIVE = 3;
    public const int NUMBER = 4;

    private string[] elements;
    private bool[] sortAscending;
    private int[] types;

    /// <summary>
    /// The three arrays are indexed by the same position, and the loop runs over elem.Length, so
    /// sortAscending and type need at least that many entries.
    /// </summary>
    public RSBItemSorter(string[] elem, bool[] sortAscending, int[] type)
    {
      this.elements = elem;
      this.sortAscending = sortAscending;
      this.types = type;
    }

    /// <summary>
    /// Compares two items of type RSBItem
    /// </summary>
    public int Compare(object x, object y)
    {
      try
      {
        return CompareInternal(x, y);
      }
      catch (RSBException e)
      {
        return -1;
      }
    }


    private int CompareInternal(object x, object y)
    {
      int result = 0;

      // A null item sorts before a non-null one, and two null items are equal.
      if ((x != null) && (y != null))
      {
        for (int i = 0; i < elements.Length; i++)
        {
          IComparable me = ((RSBItem)x).GetAttr(elements[i]);
          IComparable other = ((RSBItem)y).GetAttr(elements[i]);

          // A missing attribute sorts before a present one, and this result, like every other
          // per-key result, is negated below when that key is descending.
          if ((me != null) && (other != null))
          {
            // A type code that matches no case leaves result at 0, because a nonzero result from
            // an earlier key would already have ended the loop, so the next key decides.
            switch (types[i])
            {
              // A value that parses as a date sorts after one that does not, and two unparsable
              // values count as equal.
              case DATE:
                DateTime d1;
                DateTime d2;

                bool b1 = (me as string).ToDate(out d1);
                bool b2 = (other as string).ToDate(out d2);

                if (b1 && (b2))
                  result = DateTime.Compare(d1, d2);
                else if (!b1 && b2)
                  result = -1;
                else if (b1 && !b2)
                  result = 1;
                else
                  result = 0;

                break;

              case TEXT_CASE_SENSITIVE:
                result = string.Compare((string)me, (string)other);
                break;

              case TEXT_CASE_INSENSITIVE:
                result = string.Compare(((string)me).ToLower(), ((string)other).ToLower());
                break;

              // Values are compared as floats rather than as text, so "3.5" sorts before "10",
              // where a text comparison would put it after.
              case NUMBER:
                float f1;
                float f2;
                bool res1 = (me as string).ToFloat(out f1);
                bool res2 = (other as string).ToFloat(out f2);

                if (res1 && res2)
                {
                  if (f1 > f2)
                    result = 1;
                  else if (f1 == f2)
                    result = 0;
                  else
                    result = -1;
                }
                else if (res1 && !res2)
                  result = 1;
                else if (!res1 && res2)
                  result = -1;
                else
                  result = 0;
                
                break;
            }
          }
          else if ((me == null) && (other != null))
          {
            result = -1;
          }
          else if ((me != null) && (other == null))
          {
            result = 1;
          }
          else
            result = 0;

          // Negating reverses the order for this key only; for example, -1 from the DATE branch
          // becomes 1 when sortAscending[i] is false.
          if (!sortAscending[i])
            result = result * -1;

          // The first key that gives a nonzero result decides, so later keys only break ties.
          if (result != 0)
            break;
        }
      }
      else if ((x == null) && (y == null))
        result = 0;
      else if (x != null)
        result = 1;
      else
        result = -1;

      return result;
    }
  }
}
