namespace SmtpOpsu
{ 
	/// <summary>   Packet that codes its values through a socket channel.   </summary>
	internal sealed class MacPacketBuffer : PacketBuffer
	{

		/// <summary>
		/// The base constructor runs first and calls the CreateCodec override, so this packet codes
		/// values with a SocketChannel.
		/// </summary>
		internal MacPacketBuffer() 
		{
		}

		internal MacPacketBuffer(byte[] b, int offset, int count) : this() 
		{
			this.SetSegment(b, offset, count);
		}

		internal MacPacketBuffer(byte[] b) : this(b, 0, b.Length) 
		{
		}

		protected internal override ByteChannel CreateCodec()
		{
			return new SocketChannel() as ByteChannel;
		}

		/// <summary>   Return the hash of a range of data computed with the given algorithm.   </summary>
		/// <returns>   The hash.   </returns>
		internal static byte[] ComputeDigest<T0>(T0 alg, byte[] data, int initPos, int len, char i, char j) where T0 : System.Security.Cryptography.HashAlgorithm 
		{
			// The last two parameters are not used; the hash covers len bytes from initPos.
			object result = null;
			result = alg.ComputeHash(data, initPos, len);
			return (byte[]) result;
		}

		/// <summary>   Looks up the proxy address and port on Mac systems.</summary>
		internal static void ApplyMacProxy<T0>(T0 theHttpOptions, ref string address, ref int port, char key1, short key2) where T0 : class 
		{
			// The options object is passed on cast to string, so T0 must be a string at run time
			// or the cast throws.
			nsoftware.Sys.Internal.Public.CFLib.GetMacProxy((string)(object)theHttpOptions, ref address, ref port);
		}
	}
} 
