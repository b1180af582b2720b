/*
 * Adds no members, so it behaves as googlescatterchart under another name.
 */
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    public class gscatterchart : googlescatterchart
    {
    }
}
