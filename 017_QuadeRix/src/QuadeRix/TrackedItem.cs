/*
 * Pairs a seen file name with when it was recorded, for duplicate checks.
 */
using MelmeTro;

namespace QuadeRix
{
   internal sealed class TrackedItem
   {
      public string FileName;
      public FlexibleDateTime formatter;
   }
}
