namespace ZipOpsc
{
	/// <summary>
	/// The largest sizes and offsets a ZIP header field of 32 bits holds; a larger value (0xFFFFFFFF
	/// included, which marks a ZIP64 value) goes into the ZIP64 extra field.
	/// </summary>
	internal sealed class ZipLimits
	{
		internal const long MaxSafeOffset = 0xFFFFFFFEL;

		internal const long MaxEntrySize = 0xFFFFFFFEL;
	}
}
