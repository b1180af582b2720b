/*
 * Empty sequence element type, adding nothing to its SequenceEncoder base.
 */
namespace SFTPConnector10U {
internal sealed class DigestAlgorithmIdentifier : SequenceEncoder {
  public DigestAlgorithmIdentifier() {
  }
}
}
