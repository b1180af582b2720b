/*
 * Collects compressed output bit by bit, least significant bit first, in a growable byte array
 * that ReadPending later drains. WriteBits packs values into a 32-bit accumulator and stores two
 * bytes whenever 16 bits have gathered. AlignToByte flushes any leftover bits as whole bytes.
 */
using System;
namespace FormulaEngine
{
	internal sealed class PendingBuffer
	{
		protected internal byte[] Buffer;
		internal int ReadPos;
		internal int WritePos;
		internal int BitBuffer;
		internal int BitCount;
		internal int FlushLimit;
		public PendingBuffer()
		{
			this.Buffer = new byte[33068];
			// The limit is kept 20 below the array length, the same gap Grow restores. Example:
			// 33068 doubles to 66136, with a new limit of 66116.
			this.FlushLimit = 33048;
		}
		public void Reset()
		{
			this.ReadPos = 0;
			this.WritePos = 0;
			this.BitCount = 0;
		}
		public void Grow()
		{
			byte[] array = new byte[this.Buffer.Length * 2];
			SystemHelper.CopyIfAny(this.Buffer, 0, array, 0, this.Buffer.Length);
			this.Buffer = array;
			this.FlushLimit = this.Buffer.Length - 20;
		}
		/// <summary>
		/// BitCount is below 16 here, so at most two partial bytes are written.
		/// </summary>
		public void AlignToByte()
		{
			if (this.WritePos == this.Buffer.Length)
			{
				this.Grow();
			}
			if (this.BitCount > 0)
			{
				this.Buffer[this.WritePos++] = (byte)this.BitBuffer;
			}
			if (this.BitCount > 8)
			{
				this.Buffer[this.WritePos++] = (byte)(this.BitBuffer >> 8);
			}
			this.BitBuffer = 0;
			this.BitCount = 0;
		}
		public void WriteBits(int value, int bits)
		{
			// value is not masked, so any bits above the given count would spill into later
			// fields. BitCount stays below 16 between calls.
			this.BitBuffer |= value << this.BitCount;
			this.BitCount += bits;
			if (this.BitCount >= 16)
			{
				if (this.WritePos > this.FlushLimit)
				{
					this.Grow();
				}
				this.Buffer[this.WritePos++] = (byte)this.BitBuffer;
				this.Buffer[this.WritePos++] = (byte)(this.BitBuffer >> 8);
				this.BitBuffer >>= 16;
				this.BitCount -= 16;
			}
		}
		public bool IsEmpty()
		{
			return this.WritePos == 0;
		}
		public int ReadPending(byte[] output, int offset, int length)
		{
			int result;
			if (this.BitCount >= 8)
			{
				this.Buffer[this.WritePos++] = (byte)this.BitBuffer;
				this.BitBuffer >>= 8;
				this.BitCount -= 8;
			}
			// Example: with WritePos 10, ReadPos 4 and length 100, 6 bytes are copied, then both
			// positions go back to 0 so the array is reused from the start.
			length = System.Math.Min(length, this.WritePos - this.ReadPos);
			SystemHelper.CopyIfAny(this.Buffer, this.ReadPos, output, offset, length);
			this.ReadPos += length;
			if (this.ReadPos == this.WritePos)
			{
				this.ReadPos = (this.WritePos = 0);
			}
			result = length;
			return result;
		}
	}
}
