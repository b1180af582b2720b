/*
 * Computes a digest with the SHA-256 block structure. HashCore moves input one byte at a time into
 * a 64-byte buffer, and ProcessBlock compresses each full buffer into eight 32-bit State words.
 * HashFinal pads, appends the 64-bit bit count and writes State big-endian. State and CopyStateTo
 * are protected so a derived class such as Hash224Algorithm can load different starting words and
 * clone itself. Initialize must run before hashing.
 */
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	internal class Hash256Algorithm : HashAlgorithm
	{
		/// <summary>
		/// Fill level of buffer, 0 to 64; reaching 64 triggers ProcessBlock, which resets it.
		/// </summary>
		private int bufferPosition;

		private byte[] buffer;

		/// <summary>
		/// With lowBitCount this forms the 64-bit message length in bits, high half here.
		/// </summary>
		private uint highBitCount;

		private uint lowBitCount;

		protected uint[] State;

		/// <summary>
		/// First is set once HashFinal has padded. Second is set when the bit count overflows,
		/// after which HashCore accepts no more input.
		/// </summary>
		private CloneableHashtable.FlagHolder flags;

		public Hash256Algorithm()
		{
			this.flags = new CloneableHashtable.FlagHolder();
			this.State = new uint[8];
			this.bufferPosition = 0;
			this.buffer = new byte[64];
			this.highBitCount = 0u;
			this.lowBitCount = 0u;
			this.flags.First = false;
			this.flags.Second = false;
			base.HashSizeValue = 256;
			try
			{
				SetOfEncoder.InitializeHash<HashAlgorithm>(this, 286, 315);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Copies every field element by element into target's own arrays; target keeps its own
		/// HashSizeValue.
		/// </summary>
		protected void CopyStateTo(Hash256Algorithm target)
		{
			for (int i = 0; i < this.State.Length; i++)
			{
				target.State[i] = this.State[i];
			}
			target.bufferPosition = this.bufferPosition;
			for (int i = 0; i < this.buffer.Length; i++)
			{
				target.buffer[i] = this.buffer[i];
			}
			target.highBitCount = this.highBitCount;
			target.lowBitCount = this.lowBitCount;
			target.flags.First = this.flags.First;
			target.flags.Second = this.flags.Second;
		}

		public virtual object CloneHash()
		{
			HashAlgorithm hashAlgorithm = new Hash256Algorithm();
			this.CopyStateTo(hashAlgorithm as Hash256Algorithm);
			return (Hash256Algorithm)hashAlgorithm;
		}

		public override void Initialize()
		{
			this.lowBitCount = 0u;
			this.highBitCount = 0u;
			this.bufferPosition = 0;
			this.State[0] = 1779033703u;
			this.State[1] = 3144134277u;
			this.State[2] = 1013904242u;
			this.State[3] = 2773480762u;
			this.State[4] = 1359893119u;
			this.State[5] = 2600822924u;
			this.State[6] = 528734635u;
			this.State[7] = 1541459225u;
			this.flags.First = false;
			this.flags.Second = false;
		}

		private uint RotateRight(uint value, int count)
		{
			// Rotates right by count; ProcessBlock calls this only with counts from 2 to 25.
			uint result = value >> count | value << 32 - count;
			return result;
		}

		protected override byte[] HashFinal()
		{
			byte[] data;
			// Padding runs once; later calls re-emit the digest from State until Initialize clears
			// First.
			if (!this.flags.First)
			{
				this.PadMessage();
				for (int i = 0; i < this.buffer.Length; i++)
				{
					this.buffer[i] = 0;
				}
				this.lowBitCount = 0u;
				this.highBitCount = 0u;
				this.flags.First = true;
			}
			// The output length follows HashSizeValue: 32 bytes here, taking all eight words, and
			// 28 in Hash224Algorithm, taking seven.
			this.HashValue = new byte[this.HashSizeValue / 8];
			for (int i = 0; i < this.HashValue.Length; i++)
			{
				this.HashValue[i] = (byte)(this.State[i >> 2] >> ((3 - (i & 3)) << 3));
			}
			data = this.HashValue;
			return data;
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			if (array == null)
			{
				throw new ArgumentNullException("data");
			}
			while (count > 0 && !this.flags.Second)
			{
				count--;
				this.buffer[this.bufferPosition++] = array[offset++];
				// Each byte adds 8 bits; when the low half wraps to 0 the carry goes into
				// highBitCount.
				this.lowBitCount += 8u;
				if (this.lowBitCount == 0u)
				{
					this.highBitCount++;
					if (this.highBitCount == 0u)
					{
						this.flags.Second = true;
					}
				}
				if (this.bufferPosition == 64)
				{
					this.ProcessBlock();
				}
			}
		}

		private void ProcessBlock()
		{
			uint[] array = new uint[64];
			// The 64 bytes are read as 16 big-endian words, so bytes 01 02 03 04 become
			// 0x01020304.
			for (int i = 0; i <= 15; i++)
			{
				array[i] = (uint)(this.buffer[i * 4 + 0] << 24 & 4278190080L);
				array[i] |= (uint)(this.buffer[i * 4 + 1] << 16) & 16711680u;
				array[i] |= (uint)(this.buffer[i * 4 + 2] << 8) & 65280u;
				array[i] |= (uint)this.buffer[i * 4 + 3] & 255u;
			}
			// Schedule words 16 to 63 combine the words 16 and 7 back with two mixes of the words
			// 15 and 2 back, each built from two rotations and a shift.
			for (int i = 16; i <= 63; i++)
			{
				uint num = this.RotateRight(array[i - 15], 7) ^ this.RotateRight(array[i - 15], 18) ^ array[i - 15] >> 3;
				uint num2 = this.RotateRight(array[i - 2], 17) ^ this.RotateRight(array[i - 2], 19) ^ array[i - 2] >> 10;
				array[i] = array[i - 16] + num + array[i - 7] + num2;
			}
			uint num3 = this.State[0];
			uint num4 = this.State[1];
			uint num5 = this.State[2];
			uint num6 = this.State[3];
			uint num7 = this.State[4];
			uint num8 = this.State[5];
			uint num9 = this.State[6];
			uint num10 = this.State[7];
			// 64 rounds, each using one RoundConstants256 entry and one schedule word; the eight
			// working words move down one place per round.
			for (int i = 0; i <= 63; i++)
			{
				uint num = this.RotateRight(num3, 2) ^ this.RotateRight(num3, 13) ^ this.RotateRight(num3, 22);
				uint num11 = (num3 & num4) ^ (num3 & num5) ^ (num4 & num5);
				uint num12 = num + num11;
				uint num2 = this.RotateRight(num7, 6) ^ this.RotateRight(num7, 11) ^ this.RotateRight(num7, 25);
				uint num13 = (num7 & num8) ^ (~num7 & num9);
				uint num14 = num10 + num2 + num13 + Hash256Algorithm.RoundConstants256[i] + array[i];
				num10 = num9;
				num9 = num8;
				num8 = num7;
				num7 = num6 + num14;
				num6 = num5;
				num5 = num4;
				num4 = num3;
				num3 = num14 + num12;
			}
			// The round results are added into State, and the buffer is marked empty.
			this.State[0] += num3;
			this.State[1] += num4;
			this.State[2] += num5;
			this.State[3] += num6;
			this.State[4] += num7;
			this.State[5] += num8;
			this.State[6] += num9;
			this.State[7] += num10;
			this.bufferPosition = 0;
		}

		private void PadMessage()
		{
			// With 55 bytes pending the marker lands at 55 and the length follows in one block.
			// With 60 it lands at 60, and a second block is needed for the length.
			if (this.bufferPosition <= 55)
			{
				this.buffer[this.bufferPosition++] = 128;
				while (this.bufferPosition < 56)
				{
					this.buffer[this.bufferPosition++] = 0;
				}
			}
			else
			{
				this.buffer[this.bufferPosition++] = 128;
				while (this.bufferPosition < 64)
				{
					this.buffer[this.bufferPosition++] = 0;
				}
				this.ProcessBlock();
				while (this.bufferPosition < 56)
				{
					this.buffer[this.bufferPosition++] = 0;
				}
			}
			this.buffer[56] = (byte)(this.highBitCount >> 24);
			this.buffer[57] = (byte)(this.highBitCount >> 16);
			this.buffer[58] = (byte)(this.highBitCount >> 8);
			this.buffer[59] = (byte)this.highBitCount;
			this.buffer[60] = (byte)(this.lowBitCount >> 24);
			this.buffer[61] = (byte)(this.lowBitCount >> 16);
			this.buffer[62] = (byte)(this.lowBitCount >> 8);
			this.buffer[63] = (byte)this.lowBitCount;
			this.ProcessBlock();
		}

		/// <summary>
		/// One additive constant per compression round, indexed by the round number.
		/// </summary>
		public static uint[] RoundConstants256 = new uint[64]
		{
			1116352408u,
			1899447441u,
			3049323471u,
			3921009573u,
			961987163u,
			1508970993u,
			2453635748u,
			2870763221u,
			3624381080u,
			310598401u,
			607225278u,
			1426881987u,
			1925078388u,
			2162078206u,
			2614888103u,
			3248222580u,
			3835390401u,
			4022224774u,
			264347078u,
			604807628u,
			770255983u,
			1249150122u,
			1555081692u,
			1996064986u,
			2554220882u,
			2821834349u,
			2952996808u,
			3210313671u,
			3336571891u,
			3584528711u,
			113926993u,
			338241895u,
			666307205u,
			773529912u,
			1294757372u,
			1396182291u,
			1695183700u,
			1986661051u,
			2177026350u,
			2456956037u,
			2730485921u,
			2820302411u,
			3259730800u,
			3345764771u,
			3516065817u,
			3600352804u,
			4094571909u,
			275423344u,
			430227734u,
			506948616u,
			659060556u,
			883997877u,
			958139571u,
			1322822218u,
			1537002063u,
			1747873779u,
			1955562222u,
			2024104815u,
			2227730452u,
			2361852424u,
			2428436474u,
			2756734187u,
			3204031479u,
			3329325298u
		};
	}
}
