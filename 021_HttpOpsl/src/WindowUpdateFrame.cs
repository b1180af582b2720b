/*
 * Carries a WINDOW_UPDATE increment: SetFlags stores it, ToBytes writes it as a 32-bit payload and
 * passes 8 to the base SetFlags, and Parse reads it back for Http2Stream.HandleWindowUpdate, which
 * masks off the top bit.
 */
namespace HttpOpsl
{
	#region WINDOWUPDATE
	internal sealed class WindowUpdateFrame : Http2Frame
	{
		private int increment = 0;
		public void SetFlags(int value)
		{
			increment = value;
		}

		public int WindowIncrement()
		{
			int value = increment;
			return value;
		}

		public override byte[] ToBytes()
		{
			object buffer = new PacketBuffer();
			(buffer as PacketBuffer).WriteInt32(increment);
			base.SetFlags(8);
			SetPayload((buffer as PacketBuffer).ToArray());
			var bytes = base.ToBytes();
			return (bytes as byte[]);
		}

		public override void Parse(byte[] data)
		{
			base.Parse(data);
			object reader = new PacketBuffer(GetPayload());
			increment = (reader as PacketBuffer).ReadInt32();
		}

	}
	#endregion
}
