/*
 * Declares an octet-string element type that adds nothing to its base class OctetString2.
 */
namespace QuadeRix
{
  internal sealed class AlgorithmParameters : OctetString2
  {
    public AlgorithmParameters()
    {
    }
  }
}
