namespace QuadeRix
{
	/// <summary>
	/// The filter SshChannelBase runs its channel output through when filtering is on: drops the
	/// terminal control sequences (ESC [ ... final byte, ESC ] ... BEL or ESC \, other two-byte ESC
	/// sequences) a shell writes to a terminal. A sequence split over two packets is kept in the
	/// state and removed across the split.
	/// </summary>
	internal sealed class StreamFilter
	{
		private const byte Escape = 27;

		private const byte Bell = 7;

		// 0: plain text, 1: after ESC, 2: inside ESC [, 3: inside ESC ], 4: ESC inside ESC ].
		private int state;

		internal byte[] Filter(byte[] data)
		{
			byte[] output = new byte[data.Length];
			int count = 0;
			foreach (byte b in data)
			{
				switch (state)
				{
					case 0:
						if (b == Escape)
						{
							state = 1;
						}
						else
						{
							output[count++] = b;
						}
						break;
					case 1:
						state = b == '[' ? 2 : (b == ']' ? 3 : 0);
						break;
					case 2:
						if (b >= 0x40 && b <= 0x7E)
						{
							state = 0;
						}
						break;
					case 3:
						if (b == Bell)
						{
							state = 0;
						}
						else if (b == Escape)
						{
							state = 4;
						}
						break;
					default:
						state = b == '\\' ? 0 : 3;
						break;
				}
			}
			byte[] result = new byte[count];
			System.Array.Copy(output, result, count);
			return result;
		}
	}
}
