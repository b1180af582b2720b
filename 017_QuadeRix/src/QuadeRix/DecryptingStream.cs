/*
 * Decrypts data read from a wrapped StreamWrapper through an ICryptoTransform and hands out
 * plaintext from one reusable buffer. FillBuffer reads ciphertext, decrypts every whole block
 * except a held-back tail, and keeps that tail at offset step for the next pass. When no whole
 * blocks are left, ToArray runs the tail through TransformFinalBlock and marks the stream
 * finished. ReadByte and ReadBlock refill on demand and report end of data once Count drops to
 * zero or below.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class DecryptingStream : StreamWrapper
	{
		private StreamWrapper source;
		private int readPos;
		/// <summary>
		/// Bytes of the tail kept back at offset step for the final transform; block-aligned data
		/// keeps a full block rather than none.
		/// </summary>
		private int remainder;
		private bool finished;
		/// <summary>
		/// Buffer holds ciphertext before a transform and plaintext after it; Count is the number
		/// of valid plaintext bytes, and -1 once the final block has been consumed.
		/// </summary>
		private DecryptingStreamState.TransformState cryptoState;
		public DecryptingStream(StreamWrapper source, ICryptoTransform transform)
		{
			this.source = null;
			cryptoState.Transform = null;
			cryptoState.Buffer = null;
			readPos = 0;
			cryptoState.Count = 0;
			remainder = 0;
			this.step = -1;
			flag = 0;
			finished = false; 
			
			this.source = source;
			
			cryptoState.Transform = ((ICryptoTransform)transform);
			
			// flag holds the input block size, the unit for all tail arithmetic; the buffer holds
			// 10000 blocks, e.g. 160000 bytes for 16-byte blocks.
			flag = CryptoHelper.GetInputBlockSize(transform);
			cryptoState.Buffer = new byte[CryptoHelper.GetInputBlockSize(transform) * 10000];
		}
	
		public void ToArray()
		{
			try
			{
				// Only the held-back tail, remainder bytes at offset step, is final-transformed;
				// its result replaces the buffer, and finished makes the next FillBuffer report
				// Count -1.
				cryptoState.Buffer = cryptoState.Transform.TransformFinalBlock(cryptoState.Buffer, this.step, remainder);
				cryptoState.Count = cryptoState.Buffer.Length;
				finished = true;
			}
			catch(Exception)
			{
				throw new ConnectionException(2803, "Could not decode message.");
			}
		}
	
		private void FillBuffer()
		{
			byte[] block; 
			cryptoState.Count = readPos = 0;
			if((finished == true))
				cryptoState.Count = -1;
			else
			{
				if((this.step > -1))
				{
					// Moves the held-back tail to the front so newly read ciphertext lands right
					// after it.
					Array.Copy(cryptoState.Buffer, this.step, cryptoState.Buffer, 0, remainder);
					cryptoState.Count = this.source.ReadBlock(cryptoState.Buffer, remainder, cryptoState.Buffer.Length - remainder);
					if((cryptoState.Count < 0))
						cryptoState.Count = 0;
					
					cryptoState.Count += remainder;
					remainder = cryptoState.Count%flag;
					if((remainder == 0))
						remainder = flag;
					
					this.step = (cryptoState.Count == 0 ? 0 : cryptoState.Count - remainder);
				}
				else
				{
					cryptoState.Count = this.source.ReadBlock(cryptoState.Buffer, 0, cryptoState.Buffer.Length);
					// With 16-byte blocks, 100 bytes give remainder 4 and step 96, while 96 bytes
					// give remainder 16 and step 80.
					remainder = cryptoState.Count%flag;
					if((remainder == 0))
						remainder = flag;
					
					this.step = cryptoState.Count - remainder;
				}
			
				// Whole blocks ahead of the tail are decrypted; when there are none, the tail goes
				// to ToArray instead.
				if((cryptoState.Count > 0 && this.step > 0))
				{
					block = new byte[this.step];
					try
					{
						// Output goes to a separate array and is copied to the front; it covers
						// only the first step bytes, so the tail at step survives.
						cryptoState.Count = cryptoState.Transform.TransformBlock(cryptoState.Buffer, 0, this.step, block, 0);
					}
					catch(Exception ex)
					{
						throw new ConnectionException(2801, "Unknown crypto error: " + ConnectionException.GetExceptionText(ex));
					}	
					Array.Copy(block, 0, cryptoState.Buffer, 0, block.Length);
					
					// A transform that has returned no output yet triggers another read.
					if((cryptoState.Count == 0))
						this.FillBuffer();
				}
				else
					this.ToArray();
			}
		}
		
		public override int ReadByte()
		{
			int result;
			if((readPos >= cryptoState.Count))
			{
				this.FillBuffer();
				if((cryptoState.Count <= 0))
				{
					result = -1;
					return result;
				}
			}
			
			result = cryptoState.Buffer[readPos++];
			return result; 
		}
		
		public override int ReadBlock(byte[] destination, int destOffset, int maxCount)
		{
			int result;
			int copied = 0;
			while((copied < maxCount))
			{
				int chunk;
				if((readPos >= cryptoState.Count))
					this.FillBuffer();
						
				if((cryptoState.Count <= 0))
					break;
						
				// Each pass copies no more than the caller still wants and no more than is still
				// buffered.
				chunk = MathHelper.ComputeMinimum(maxCount - copied, cryptoState.Count - readPos, 1011, 1013);
				Array.Copy(cryptoState.Buffer, readPos, destination, destOffset + copied, chunk);
				copied += chunk;
				readPos += chunk;
			}
			// End of data yields -1 rather than 0.
			result = copied == 0 ? -1 : copied; 
			return result;
		}

		public override int GetAvailable()
		{
			int available = (cryptoState.Count - readPos) + this.source.GetAvailable();
			// Rounds up to the next block multiple and adds a full block when already aligned:
			// with 16-byte blocks, 30 becomes 32 and 32 becomes 48.
			int rest = available%CryptoHelper.GetInputBlockSize(cryptoState.Transform);
			int result;
			if((rest > 0))
				available = available - rest + CryptoHelper.GetInputBlockSize(cryptoState.Transform);
			else
				available += CryptoHelper.GetInputBlockSize(cryptoState.Transform);

			result = (available > 0 ? available : 0);
			return result;
		}
	
		public override long SeekTo(long target)
		{
			// Only the source moves; readPos, Count and the held-back tail keep their values.
			long result = this.source.SeekTo(target);
			return result;
		}

		public override void Flush()
		{
			this.source.Flush();
		}
	}
}
