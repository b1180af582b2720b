namespace SmtpOpsu
{
	/// <summary>
	/// A StreamWrapper2 over a byte array that the MIME codec and message read as input.
	/// </summary>
	internal sealed class ByteArrayStream : StreamWrapper2
	{
		internal ByteArrayStream(byte[] buffer) : base(new System.IO.MemoryStream(buffer))
		{
		}

		internal ByteArrayStream(byte[] buffer, int index, int count) : base(new System.IO.MemoryStream(buffer, index, count))
		{
		}
	}
}
