/*
 * Buffers plaintext written to it, encrypts it with an ICryptoTransform and writes the ciphertext
 * to a wrapped stream. Writes fill a buffer of 10000 input blocks. When that buffer is full, the
 * next write sends it through TransformBlock, and Close sends the rest through TransformFinalBlock
 * before closing the inner stream. Encryption failures are rethrown as ConnectionException code
 * 2801.
 */
using System;
using System.Security.Cryptography.X509Certificates;


using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;

namespace QuadeRix //,Version=16.0.0.0, Culture=neutral 
{
	internal sealed class EncryptingStream : StreamWrapper 
	{
		private System.Security.Cryptography.ICryptoTransform cryptoTransform; 
		private int pendingCount; 
		private int reservedCount; 
		private RecordState.RecordBuffer holder;
		
		/// <param name="stream">The target stream.</param>
		/// <param name="transform">The encryption transform to use.</param>
		public EncryptingStream(StreamWrapper stream, System.Security.Cryptography.ICryptoTransform transform)
		{
			
			this.holder = new RecordState.RecordBuffer();
			holder.Handle = null;
			cryptoTransform = null;
			holder.Bytes = null;
			
			pendingCount = 0;
			reservedCount = 0;
			
			this.queued = 0;
			this.outCount = -1;
			
			holder.IsDirty = false;
			
			
			holder.Handle = stream;
			cryptoTransform = transform;

			// Example: with a 16-byte input block the buffer holds 160,000 bytes. A full buffer is
			// therefore a whole number of blocks, which TransformBlock needs.
			holder.Bytes = new byte[CryptoHelper.GetInputBlockSize(transform) * 10000];
			
			
		}
		/// <summary>
		/// Closes the current encrypting stream and flushes any pending data.
		/// </summary>
		public override void Close()
		{
			
			
			FlushBuffer(true);
			holder.Handle.Close();
			
		}
		
		/// <summary>
		/// Writes a single byte to the current position in the stream. 
		/// </summary>
		/// <param name="value">The byte to write.</param>
		public override void Write(int value)
		{
			// The buffer is flushed only when a byte arrives and no room is left. A write that
			// exactly fills the buffer leaves the data pending.
			if ( (pendingCount >= holder.Bytes.Length) ) 
			{
				FlushBuffer(false);
			}
			holder.Bytes[(pendingCount++)] = (byte)value;
		}
		
		/// <summary>
		/// Writes a block of bytes to the current position in the stream.
		/// </summary>
		/// <param name="buffer">An array of bytes containing data.</param>
		public override void Write(byte[] buffer) 
		{
			
			
			this.WriteBlock(buffer, 0, buffer.Length);
			
			
		}
		
		public override void WriteBlock(byte[] buffer, int offset, int count) 
		{
			
			int written = 0;
			
			int chunk;
			
			while ( (written < count) ) 
			{
				
				
				if ( (pendingCount >= holder.Bytes.Length) ) 
				{
					FlushBuffer(false);
				}
				
				
				
				// Copies as much as fits. Example: writing 200,000 bytes into an empty
				// 160,000-byte buffer copies 160,000, the next pass flushes them, and the last
				// 40,000 stay pending.
				chunk = ((count - written) < (holder.Bytes.Length - pendingCount) ? (count - written) : (holder.Bytes.Length - pendingCount));
				
				
				System.Buffer.BlockCopy(buffer, (offset + written), holder.Bytes, pendingCount, chunk);
				
				written += chunk;
				pendingCount += chunk;
				
				
			}
			
			
		}
		public void FlushBuffer(bool final) 
		{
			
			
			if ( (pendingCount == 0) ) 
			{
				
				return;
				
			}
			
			
			try 
			{
				// Only a completely full buffer on a non-final flush goes through TransformBlock;
				// every other flush, including a partial one, ends with TransformFinalBlock.
				if (((pendingCount == holder.Bytes.Length) && (!final))) 
				{
					
					// Sized to hold the output for a full input buffer at the transform's output
					// block size.
					byte[] output = new byte[CryptoHelper.GetOutputBlockSize(cryptoTransform) * 10000];
					
					
					int produced = cryptoTransform.TransformBlock(holder.Bytes, 0, pendingCount, output, 0);
					
					
					
					
					holder.Handle.WriteBlock(output, 0, produced);
					
				}
				else 
				{
					
					
					
					holder.Handle.Write(cryptoTransform.TransformFinalBlock(holder.Bytes, 0, pendingCount));
					
				}
				
				
			}
			catch (System.Exception ex) 
			{
				
				
				System.Exception error = ex;
				
				// Any transform or inner-write failure surfaces as ConnectionException 2801 with
				// the original message text, and pendingCount is not reset.
				throw new ConnectionException(2801, "Error Encrypting data: " + ConnectionException.GetExceptionText(error));
				
				
				
			}
			
			
			pendingCount = 0;
			
			
		}
		
		public override void Flush() 
		{
			// Flush finishes the encryption through Close, so the inner stream is closed before it
			// is flushed.
			this.Close();
			holder.Handle.Flush();
		}
	}
}
