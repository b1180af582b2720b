/*
 * Defines a base EDI node that carries encoding settings, header values, two segment lists and
 * part counters; IsSupported answers false for any name unless a subclass overrides it.
 */
using nsoftware.Sys.Internal.Public;
namespace AS2Connector34y
{
	internal class EdiEncodedPart : EdiNodeBase
	{
		internal SchemaNode3 encodingSettings;

		internal HeaderEntry headerValues;

		internal SegmentArrayList parts;

		internal int partCount;

		internal int maxParts;

		internal SegmentArrayList children;

		public virtual bool IsSupported(string name)
		{
			return false;
		}

		public EdiEncodedPart()
		{
		}
	}
}
