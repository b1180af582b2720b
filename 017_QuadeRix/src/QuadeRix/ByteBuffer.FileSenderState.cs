namespace QuadeRix
{
	internal partial class ByteBuffer
	{
		/// <summary>
		/// FileSender's transfer state: the owning component its events go to, the FTP
		/// adapter, whether the connection stays open after a transfer and whether the
		/// processing percent is calculated.
		/// </summary>
		internal sealed class FileSenderState {
			internal ClientBase Owner;
			internal ForwardingAdapter Adapter;
			internal bool KeepOpen, CalculatePercent;
		}
	}
}
