/*
 * Adds no members, so it behaves as googlepiechart under another name.
 */
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    public class gpiechart : googlepiechart
    {
      
    }
}
