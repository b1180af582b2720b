/*
 * Streams a structure built in the constructor, with the source's data spliced into its middle.
 * The constructor nests a CleanupEnvelope carrying fixed object identifiers inside a ContentInfo,
 * and splits the EncodedPayload obtained from it at HeaderLength into leading bytes (FooterBytes)
 * and trailing bytes (state.P). LoadNextChunk advances a stage counter through the leading bytes,
 * the optional prefix text, the source data in 65536-byte reads, the trailing bytes and finally
 * end of stream. Each chunk replaces BodyBytes, with state.V as its length, and ReadByte and
 * ReadBytes drain it through position.
 */
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace AS2Connector34y
{
	internal sealed class EnvelopedStream : EdiStream
	{
		private int position;
		private int stage;
		private string prefixText;
		private RootNode.BufferState state;
		internal EnvelopedStream( EdiStream source, string prefix)
		{
			state = new RootNode.BufferState();
			state.E = null;
			base.BodyBytes = new byte[ 0 ];
			position = 0;
			FooterBytes = null;
			state.P = null;
			this.stage = 0;
			prefixText = "";
			state.t = null;
			state.E = source;
			prefixText = prefix;
			CleanupEnvelope envelope = new CleanupEnvelope();
			envelope.Utilities.Header.u = "1.2.840.113549.1.9.16.3.8";
			envelope.Utilities.Optional.F( false );
			envelope.Payload.Content.anb = new IndefiniteLengthEncoder();
			envelope.Payload.Payload.u = "1.2.840.113549.1.7.1";
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.Content.anb = envelope;
			contentInfo.Payload.u = "1.2.840.113549.1.9.16.1.9";
			EncodedPayload encoded = (EncodedPayload)(object)contentInfo.j();
			FooterBytes = CertificateCodec.SliceBytes( encoded.Bytes, 0, encoded.HeaderLength );
			state.P = CertificateCodec.SliceBytes( encoded.Bytes, encoded.HeaderLength, encoded.Bytes.Length - encoded.HeaderLength );
			state.t = new dg();
		}
		public override int ReadByte()
		{
			while( !( position < state.V ) )
			{
				LoadNextChunk();
				// A chunk that loads as empty leaves V at 0, so the loop tries the next stage;
				// only -1 is reported as end of stream.
				if( state.V < 0 )
				{
					return -1;
				}
			}
			return base.BodyBytes[ position++ ];
		}
		public override int FillBuffer( byte[] buffer )
		{
			int read = ReadBytes( buffer, 0, buffer.Length );
			return read;
		}
		public override int ReadBytes( byte[] buffer, int offset, int count)
		{
			int total = 0;
			while( total < count )
			{
				if( !( position < state.V ) )
				{
					LoadNextChunk();
				}
				if( state.V < 0 )
				{
					break;
				}
				// Copies as much as MinOf allows from the request and the rest of the chunk; a
				// chunk of length 0 copies nothing, and the next pass loads the following stage.
				int chunk = MelmeTro.As2connectorOps.CheckLicense.MinOf( count - total, state.V - position, 'ʲ', 646 );
				TimeUtilities.CopyArray( base.BodyBytes, position, buffer, offset + total, chunk );
				total += chunk;
				position += chunk;
			}
			return total;
		}
		public override int ComputeLength()
		{
			int remaining = state.V - position + state.E.ComputeLength();
			int length = remaining > 0 ? remaining : 0;
			return length;
		}
		public override void Close()
		{
			state.E.Close();
		}
		private void LoadNextChunk()
		{
			byte[] output;
			int headerLength;
			position = 0;
			state.V = 0;
			switch( this.stage )
			{
				case 0:
					base.BodyBytes = CertificateCodec.CopyBytes( FooterBytes );
					state.V = base.BodyBytes.Length;
					// Without prefix text, stage 1 is skipped and the source data follows the
					// leading bytes directly.
					if( HashDeriveBytes.GetStringLength<string>( prefixText, 'Ɛ', 'ƃ' ) > 0 )
					{
						this.stage = 1;
					}
					else
					{
						this.stage = 2;
					}
					break;
				case 1:
					this.stage = 2;
					output = state.t.V( CertificateCodec.EncodeDefault( prefixText ) );
					if( output.Length > 0 )
					{
						// The 6 extra bytes fit the largest header WriteOctetStringHeader writes:
						// tag, length-of-length and four length bytes.
						base.BodyBytes = new byte[ output.Length + 6 ];
						headerLength = WriteOctetStringHeader( base.BodyBytes, output.Length );
						TimeUtilities.CopyArray( output, 0, base.BodyBytes, headerLength, output.Length );
						state.V = output.Length + headerLength;
					}
					break;
				case 2:
					byte[] input = new byte[ 65536 ];
					int read = state.E.FillBuffer( input );
					if( read > 0 )
					{
						output = state.t.H( input, 0, read );
					}
					else
					{
						// Once the source returns no data, the output of U is wrapped as the last
						// body segment and the next call moves on to the trailing bytes.
						output = state.t.U();
						this.stage = 3;
					}
					if( output.Length > 0 )
					{
						base.BodyBytes = new byte[ output.Length + 6 ];
						headerLength = WriteOctetStringHeader( base.BodyBytes, output.Length );
						TimeUtilities.CopyArray( output, 0, base.BodyBytes, headerLength, output.Length );
						state.V = output.Length + headerLength;
					}
					break;
				case 3:
					base.BodyBytes = CertificateCodec.CopyBytes( state.P );
					state.V = base.BodyBytes.Length;
					this.stage = 4;
					break;
				case 4:
					base.BodyBytes = new byte[ 0 ];
					// A length of -1 is the end marker that ReadByte and ReadBytes check; stage 4
					// is never left, so later reads keep returning it.
					state.V = -1;
					break;
			}
		}
		/// <summary>
		/// Writes tag 4 and a definite length, returning the header size: short form below 128,
		/// otherwise 128 plus the count of significant length bytes, then those bytes big-endian;
		/// 300 gives 04 82 01 2C, size 4.
		/// </summary>
		private static int WriteOctetStringHeader( byte[] target, int length )
		{
			int offset = 0;
			target[ offset++ ] = 4;
			if( length < 128 )
			{
				target[ offset++ ] = (byte)length;
			}
			else
			{
				int lengthBytes = 0;
				for( int index = 0; index < 4; index++ )
				{
					if( ( length >> ( 8 * index ) ) != 0 )
					{
						lengthBytes = index + 1;
					}
				}
				target[ offset++ ] = (byte)( lengthBytes | 128 );
				for( int index = lengthBytes; index > 0; index-- )
				{
					target[ offset++ ] = (byte)( ( (uint)length >> ( 8 * index - 8 ) ) & 255 );
				}
			}
			return offset;
		}
		/// <summary>
		/// The cast to string throws InvalidCastException when providerName is another type.
		/// </summary>
		internal static System.Data.Common.DbProviderFactory GetProviderFactory<T0>( T0 providerName, short marker1, char marker2)where T0 : class
		{
			return System.Data.Common.DbProviderFactories.GetFactory( (string)(object)providerName );
		}
	}
}
