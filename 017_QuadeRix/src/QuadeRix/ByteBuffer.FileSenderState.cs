namespace QuadeRix
{
	internal partial class ByteBuffer
	{
		/// <summary>
		/// FileSender's transfer state: the owning component its events go to (H), the FTP
		/// adapter (P), whether the connection stays open after a transfer (T) and whether the
		/// processing percent is calculated (u).
		/// </summary>
		internal sealed class FileSenderState {
			internal ClientBase H;
			internal ForwardingAdapter P;
			internal bool T, u;
		}
	}
}
