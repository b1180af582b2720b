/*
 * Subclass of QuadeRix.OctetString2 that adds nothing to its base.
 */
namespace SFTPConnector10U {
internal sealed class EmptyChoice : QuadeRix.OctetString2 {
  public EmptyChoice() {
  }
}
}
