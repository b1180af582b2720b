namespace QuadeRix
{
	internal sealed partial class TreeFileWriter
	{
		/// <summary>Encryptor's buffers: the encrypted text (Target), its trace (Source) and the pending cipher bytes (Header).</summary>
		internal sealed class WriteContext
		{
			internal TextBuffer2 Target = new TextBuffer2();
			internal TextBuffer2 Source = new TextBuffer2();
			internal ByteBuffer Header = new ByteBuffer();
		}
	}
}
