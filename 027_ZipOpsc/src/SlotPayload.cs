namespace ZipOpsc
{
	/// <summary>The payload type of BitWriter.Slot; no code reads or writes one.</summary>
	internal sealed class SlotPayload
	{
	}
}
