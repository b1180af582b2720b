namespace QuadeRix
{
	/// <summary>
	/// The inflating input stream (DeflateStream) of a bzip2 zip entry, made with its decoder;
	/// G reads the next block of the compressed input into the decoder (StreamAdapter2 reads the
	/// raw bytes of the decoder's input with it).
	/// </summary>
	internal sealed class BZip2Stream : DeflateStream
	{
		public BZip2Stream(InputStream stream, DecoderBase decoder, int bufferSize, int size, bool checkCrc)
			: base(stream, decoder, bufferSize, size, checkCrc)
		{
		}

		public int G()
		{
			return FillBuffer();
		}

		/// <summary>
		/// Crypto call of SmimeMessage2: decrypts an enveloped message with the keys of a certificate
		/// store. The last two arguments are not used.
		/// </summary>
		internal static byte[] V(byte[] data, System.IntPtr store, int check1, int check2)
		{
			return nsoftware.Sys.Internal.Public.SystemCrypto.DecryptData(data, store);
		}

		/// <summary>
		/// SignedQueryRequest's state: the service name, the region, the parameter names, the
		/// buffer values are encoded in and whether the response is JSON.
		/// </summary>
		internal sealed class SignedQueryState
		{
			internal TextBuffer2 ServiceName;
			internal TextBuffer2 Region;
			internal StringList ParameterNames;
			internal TextBuffer2 ValueBuffer;
			internal bool IsJson;
		}
	}
}
