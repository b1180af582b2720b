namespace QuadeRix
{
	/// <summary>
	/// Holds the holder that the stream adapters (BufferedReadStream2, the S3 and Azure blob
	/// adapters, the line-reading stream wrapper) keep their inner stream in.
	/// </summary>
	internal sealed class ValueAsyncResult
	{
		internal sealed class StreamHolder
		{
			internal System.IO.Stream InnerStream;
		}
	}
}
