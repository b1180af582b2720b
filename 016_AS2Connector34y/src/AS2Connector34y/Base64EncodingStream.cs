/*
 * Encodes bytes pulled from a source EdiStream into Base64 text on demand, breaking lines with CR
 * LF after every 76 characters. ReadByte calls EncodeNextBlock whenever its output buffer is
 * drained, and ReadBytes and FillBuffer are built on ReadByte. Up to two bytes that do not fill a
 * 3-byte group are carried in HeaderBytes into the next block, and Depth keeps the current line's
 * column across blocks.
 */
using System.IO;

namespace AS2Connector34y
{
	internal sealed class Base64EncodingStream : EdiStream
	{
		private static char[] alphabet;
		private byte[] output;
		private int readIndex;
		private int outputLength;
		static Base64EncodingStream()
		{
			alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".ToCharArray();
		}
		public Base64EncodingStream( EdiStream source )
		{
			// Sized for one full block: 196608 input bytes give 65536 groups of 4 characters
			// (262144 bytes) plus 3449 CR LF pairs, 269042 bytes in all, under 327680.
			this.output = new byte[ 327680 ];
			this.readIndex = 0;
			outputLength = 0;
			Depth = 0;
			ParentNode = null;
			this.HeaderBytes = new byte[ 0 ];
			ParentNode = source;
		}
		public override int ReadBytes( byte[] buffer, int offset, int count)
		{
			int value = ReadByte();
			if( value == -1 )
			{
				// End of stream is reported only when not even the first byte is available; later
				// exhaustion or an IOException returns the partial count.
				return -1;
			}
			buffer[ offset ] = (byte)value;
			int read = 1;
			try
			{
				while( read < count )
				{
					value = ReadByte();
					if( value == -1 )
					{
						break;
					}
					buffer[ offset + read ] = (byte)value;
					read++;
				}
			}
			catch(System.IO.IOException)
			{
			}
			return read;
		}
		public override int FillBuffer( byte[] buffer )
		{
			int read = ReadBytes( buffer, 0, buffer.Length );
			return read;
		}
		public override int ReadByte()
		{
			if( !( this.readIndex < outputLength ) )
			{
				EncodeNextBlock();
				if( outputLength == 0 )
				{
					return -1;
				}
			}
			return this.output[ this.readIndex++ ];
		}
		public override void Close()
		{
			ParentNode.Close();
		}
		private void EncodeNextBlock()
		{
			byte[] input = new byte[ 196608 ];
			TimeUtilities.CopyArray( this.HeaderBytes, 0, input, 0, this.HeaderBytes.Length );
			// The carried-over bytes sit at the front of input, so the read fills only the space
			// after them.
			int read = ParentNode.ReadBytes( input, this.HeaderBytes.Length, input.Length - this.HeaderBytes.Length );
			if( read < 0 )
			{
				read = 0;
			}
			int available = read + this.HeaderBytes.Length;
			outputLength = this.readIndex = 0;
			int groups = available / 3;
			// Bytes past the last whole group are kept for the next block; with 7 available bytes,
			// 2 groups are encoded and 1 byte is carried.
			this.HeaderBytes = new byte[ available % 3 ];
			TimeUtilities.CopyArray( input, available - this.HeaderBytes.Length, this.HeaderBytes, 0, this.HeaderBytes.Length );
			for( int group = 0; group < groups; group++ )
			{
				int index = group * 3;
				// Each 3 bytes become four 6-bit indices; "Man" (77, 97, 110) gives 19, 22, 5, 46,
				// which is "TWFu".
				this.output[ outputLength++ ] = (byte)alphabet[ ( input[ index ] >> 2 ) & 63 ];
				this.output[ outputLength++ ] = (byte)alphabet[ ( ( input[ index ] << 4 ) & 48 ) + ( ( input[ index + 1 ] >> 4 ) & 15 ) ];
				this.output[ outputLength++ ] = (byte)alphabet[ ( ( input[ index + 1 ] << 2 ) & 60 ) + ( ( input[ index + 2 ] >> 6 ) & 3 ) ];
				this.output[ outputLength++ ] = (byte)alphabet[ input[ index + 2 ] & 63 ];
				Depth += 4;
				if( Depth == 76 )
				{
					this.output[ outputLength++ ] = ComponentBase.CarriageReturnBytes[ 0 ];
					this.output[ outputLength++ ] = ComponentBase.LineFeedBytes[ 0 ];
					Depth = 0;
				}
			}
			// Padding is written only when the whole block held fewer than 3 bytes, which flushes
			// carried bytes once the source stops yielding data; a lone "M" becomes "TQ==", 61
			// being '='.
			if( available < 3 && this.HeaderBytes.Length > 0 )
			{
				if( this.HeaderBytes.Length == 1 )
				{
					this.output[ outputLength++ ] = (byte)alphabet[ ( this.HeaderBytes[ 0 ] >> 2 ) & 63 ];
					this.output[ outputLength++ ] = (byte)alphabet[ ( this.HeaderBytes[ 0 ] << 4 ) & 48 ];
					this.output[ outputLength++ ] = 61;
					this.output[ outputLength++ ] = 61;
				}
				else if( this.HeaderBytes.Length == 2 )
				{
					this.output[ outputLength++ ] = (byte)alphabet[ ( this.HeaderBytes[ 0 ] >> 2 ) & 63 ];
					this.output[ outputLength++ ] = (byte)alphabet[ ( ( this.HeaderBytes[ 0 ] << 4 ) & 48 ) + ( ( this.HeaderBytes[ 1 ] >> 4 ) & 15 ) ];
					this.output[ outputLength++ ] = (byte)alphabet[ ( this.HeaderBytes[ 1 ] << 2 ) & 60 ];
					this.output[ outputLength++ ] = 61;
				}
				this.HeaderBytes = new byte[ 0 ];
				Depth += 4;
				if( Depth == 76 )
				{
					this.output[ outputLength++ ] = ComponentBase.CarriageReturnBytes[ 0 ];
					this.output[ outputLength++ ] = ComponentBase.LineFeedBytes[ 0 ];
					Depth = 0;
				}
			}
		}
	}
}
