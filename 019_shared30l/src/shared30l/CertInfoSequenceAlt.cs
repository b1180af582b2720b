/*
 * Derives from CertInfoSequence without changes, so it encodes and decodes identically.
 */
namespace shared30l
{
	internal sealed class CertInfoSequenceAlt : CertInfoSequence
	{
		public CertInfoSequenceAlt() : base()
		{
		}
	}
}
