/*
 * Compresses buffered input into DEFLATE blocks using hash-chained LZ77 matching with one-step
 * lazy evaluation. Process drives the work: it hands out pending output first; otherwise it
 * appends input to InputBuffer through FillWindow, which slides the window when the buffer would
 * overflow. It then scans from Phase toward Step with CompressWindow and has blockWriter write a
 * block whenever that writer's buffer fills or State calls for it. hashHead and hashPrev store
 * positions in InputBuffer, so every shift of the buffer must be mirrored by SlideHash.
 */
namespace EltaFen
{
	internal sealed class DeflateCompressor : DeflaterBase
	{
		internal DeflateBlockWriter blockWriter;

		internal int maxMatchLength;

		/// <summary>
		/// Newest buffer position for each 14-bit hash of three bytes; -1 (65535 unsigned) means
		/// empty.
		/// </summary>
		internal short[] hashHead;

		/// <summary>
		/// Indexed by buffer position, each entry holds the previous position with the same hash,
		/// forming the chains that FindLongestMatch walks.
		/// </summary>
		internal short[] hashPrev;

		/// <summary>
		/// Set by FindLongestMatch. bestDistance holds the matching position, which callers turn
		/// into a distance with Phase - bestDistance.
		/// </summary>
		internal int bestLength;

		internal int bestDistance;

		/// <summary>
		/// Clamps level to 1..6 and picks the chain length for it; for example, level 0 acts as 1
		/// (6 candidates) and level 9 acts as 6.
		/// </summary>
		public void SetLevel(int level)
		{
			bool flag = level >= 1;
			if (!flag)
			{
				level = 1;
			}
			flag = level <= 6;
			if (!flag)
			{
				level = 6;
			}
			this.chainLimit = this.chainLimits[level - 1];
		}

		/// <summary>
		/// Mixes three bytes into 0..16383, the size of hashHead. InsertHash and the inline copies
		/// in CompressWindow must use the same formula.
		/// </summary>
		private int Hash(int first, int second, int third)
		{
			int hash = (first << 6 ^ second << 3 ^ third) & 16383;
			return hash;
		}

		/// <summary>
		/// Pushes position onto the front of its hash chain.
		/// </summary>
		private void InsertHash(int first, int second, int third, int position)
		{
			int hash = (first << 6 ^ second << 3 ^ third) & 16383;
			short previous = this.hashHead[hash];
			this.hashHead[hash] = (short)position;
			this.hashPrev[position] = previous;
		}

		/// <summary>
		/// Rebases stored positions after the buffer was shifted down by offset. Example with
		/// offset 1000: a head of 1500 becomes 500, and a head of 800 leaves the window and becomes
		/// -1. Chain links from offset up to Phase move down the same way.
		/// </summary>
		private void SlideHash(int offset)
		{
			int i = 0;
			while (i < DeflateCompressor.WindowSize)
			{
				int head = (int)this.hashHead[i] & 65535;
				bool flag = head != 65535;
				if (flag)
				{
					bool flag2 = head >= offset;
					if (flag2)
					{
						this.hashHead[i] -= (short)offset;
					}
					else
					{
						this.hashHead[i] = -1;
					}
				}
				i++;
			}
			i = offset;
			while (i < this.Phase)
			{
				int previous = (int)this.hashPrev[i] & 65535;
				bool flag = previous != 65535 && previous >= offset;
				if (flag)
				{
					this.hashPrev[i - offset] = (short)(previous - offset);
				}
				else
				{
					this.hashPrev[i - offset] = -1;
				}
				i++;
			}
		}

		/// <summary>
		/// Walks the chain for hash, comparing against the data at Phase+lookahead and stopping at
		/// candidates more than 32768 back. A candidate can only beat bestLength if the byte at
		/// that offset matches, so that byte is tested before counting. bestLength is not cleared
		/// here, so a second call changes the result only with a strictly longer match.
		/// </summary>
		private void FindLongestMatch(int hash, int lookahead)
		{
			int chain = this.chainLimit;
			int candidate = (int)this.hashHead[hash] & 65535;
			int current = this.Phase + lookahead;
			while (candidate != 65535 && candidate >= current - 32768 && chain-- > 0)
			{
				bool flag = (int)this.InputBuffer[candidate + this.bestLength] == (int)this.InputBuffer[current + this.bestLength];
				if (flag)
				{
					int i = 0;
					while (i < this.maxMatchLength && this.InputBuffer[candidate + i] == this.InputBuffer[current + i])
					{
						i++;
					}
					bool flag3 = i > this.bestLength;
					if (flag3)
					{
						this.bestLength = i;
						this.bestDistance = candidate;
						bool flag4 = i == this.maxMatchLength;
						if (flag4)
						{
							break;
						}
					}
				}
				bool flag5 = --chain == 0;
				if (flag5)
				{
					this.hashPrev[candidate] = -1;
					break;
				}
				candidate = (int)this.hashPrev[candidate] & 65535;
			}
		}

		/// <summary>
		/// Scans until only LengthCodeCount + 2 bytes remain ahead, so hashing and matching do not
		/// read past Step while more input may arrive. Returns true when the block buffer fills, so
		/// the caller writes it; when more is false, it also returns true after FlushRemaining
		/// handles the tail.
		/// </summary>
		private bool CompressWindow(bool more)
		{
			bool full = false;
			int limit = this.Step - LengthCodeCount - 2;
			this.maxMatchLength = 258;
			while (this.Phase < limit)
			{
				int hash = this.Hash((int)this.InputBuffer[this.Phase], (int)this.InputBuffer[this.Phase + 1], (int)this.InputBuffer[this.Phase + 2]);
				this.bestLength = 0;
				bool flag = this.hashHead[hash] != -1;
				if (flag)
				{
					this.FindLongestMatch(hash, 0);
				}
				// Lazy match: before taking a match of 3 or more, it searches from the next byte.
				// If that search finds a longer match, this byte is emitted as a literal and the
				// later match is used instead.
				bool flag2 = this.bestLength > 2;
				if (flag2)
				{
					int previousLength = this.bestLength;
					hash = this.Hash((int)this.InputBuffer[this.Phase + 1], (int)this.InputBuffer[this.Phase + 2], (int)this.InputBuffer[this.Phase + 3]);
					bool flag3 = this.hashHead[hash] != -1;
					if (flag3)
					{
						this.FindLongestMatch(hash, 1);
						bool flag4 = previousLength < this.bestLength;
						if (flag4)
						{
							this.InsertHash((int)this.InputBuffer[this.Phase], (int)this.InputBuffer[this.Phase + 1], (int)this.InputBuffer[this.Phase + 2], this.Phase);
							full = this.blockWriter.TallyLiteral((int)this.InputBuffer[this.Phase++] & 255);
							if (full)
							{
								return true;
							}
						}
					}
					this.InsertHash((int)this.InputBuffer[this.Phase], (int)this.InputBuffer[this.Phase + 1], (int)this.InputBuffer[this.Phase + 2], this.Phase);
					// Each position inside the match is still hashed so later searches can find
					// it. The exception is a full block buffer, where Phase simply jumps past the
					// match.
					full = this.blockWriter.TallyMatch(this.bestLength, this.Phase - this.bestDistance);
					int end = this.Phase + this.bestLength;
					this.Phase++;
					if (full)
					{
						this.Phase = end;
						return true;
					}
					while (this.Phase < end)
					{
						int slot = (this.InputBuffer[this.Phase] << 6 ^ this.InputBuffer[this.Phase + 1] << 3 ^ this.InputBuffer[this.Phase + 2]) & 16383;
						int previous = (int)this.hashHead[slot];
						this.hashHead[slot] = (short)this.Phase;
						this.hashPrev[this.Phase] = (short)previous;
						this.Phase++;
					}
				}
				else
				{
					int slot = (this.InputBuffer[this.Phase] << 6 ^ this.InputBuffer[this.Phase + 1] << 3 ^ this.InputBuffer[this.Phase + 2]) & 16383;
					int previous = (int)this.hashHead[slot];
					this.hashHead[slot] = (short)this.Phase;
					this.hashPrev[this.Phase] = (short)previous;
					full = this.blockWriter.TallyLiteral((int)this.InputBuffer[this.Phase++] & 255);
				}
				if (full)
				{
					return true;
				}
			}
			bool result;
			if (more)
			{
				result = false;
			}
			else
			{
				this.FlushRemaining();
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Finishes the input once no more is coming. Match length is capped at the bytes left,
		/// hashes are inserted only while three bytes remain, and the last one or two bytes become
		/// literals. It returns early when the block buffer fills, leaving Phase short of Step.
		/// </summary>
		private void FlushRemaining()
		{
			bool full = true;
			while (this.Phase < this.Step - 2)
			{
				int hash = this.Hash((int)this.InputBuffer[this.Phase], (int)this.InputBuffer[this.Phase + 1], (int)this.InputBuffer[this.Phase + 2]);
				this.bestLength = 0;
				bool flag2 = this.hashHead[hash] != -1;
				if (flag2)
				{
					this.maxMatchLength = ((this.Step - this.Phase < 258) ? (this.Step - this.Phase) : 258);
					this.FindLongestMatch(hash, 0);
				}
				this.InsertHash((int)this.InputBuffer[this.Phase], (int)this.InputBuffer[this.Phase + 1], (int)this.InputBuffer[this.Phase + 2], this.Phase);
				bool flag3 = this.bestLength < 3;
				if (flag3)
				{
					full = this.blockWriter.TallyLiteral((int)this.InputBuffer[this.Phase++] & 255);
				}
				else
				{
					full = this.blockWriter.TallyMatch(this.bestLength, this.Phase - this.bestDistance);
					int end = this.Phase + this.bestLength;
					this.Phase++;
					while (this.Phase < end)
					{
						bool flag4 = this.Phase < this.Step - 2;
						if (flag4)
						{
							this.InsertHash((int)this.InputBuffer[this.Phase], (int)this.InputBuffer[this.Phase + 1], (int)this.InputBuffer[this.Phase + 2], this.Phase);
						}
						this.Phase++;
					}
				}
				if (full)
				{
					return;
				}
			}
			while (this.Phase < this.Step)
			{
				full = this.blockWriter.TallyLiteral((int)this.InputBuffer[this.Phase++] & 255);
				if (full)
				{
					return;
				}
			}
		}

		private void FillWindow()
		{
			// Slides only when the new input would not fit and more than 32768 bytes lie before
			// Phase. Example: Phase 40000 gives offset 7232, after which Phase is 32768, keeping
			// 32K of history behind it.
			bool flag = this.Step + this.InputEnd - this.InputPos < 65535 || this.Phase <= 32768;
			if (!flag)
			{
				int offset = this.Phase - 32768;
				ArrayCopier.w(this.InputBuffer, offset, this.InputBuffer, 0, this.Step - offset);
				this.SlideHash(offset);
				this.Phase -= offset;
				this.Step -= offset;
			}
			// Step and InputPos both advance by the count that SmallerOf derives from the free
			// buffer space and the unread input.
			int count = ItemFilter.SmallerOf(65535 - this.Step, this.InputEnd - this.InputPos, '\u03FC', '\u03A2');
			ArrayCopier.w(this.InputData, this.InputPos, this.InputBuffer, this.Step, count);
			this.Step += count;
			this.InputPos += count;
		}

		/// <summary>
		/// Pending output is handed out before any new work. Otherwise input is added and
		/// compressed, and a full block buffer produces a non-final block. State 1 or 3 forces the
		/// rest through: if FlushRemaining stopped early, a non-final block is written and State is
		/// kept, so the next call continues. Otherwise, State 1 writes the final block, flushes
		/// bits and moves to 2, while State 3 writes a non-final block and returns to 0. With
		/// nothing to do, the method returns 0.
		/// </summary>
		public override int Process(byte[] buffer, int offset, int count)
		{
			int result;
			bool flag = this.writer.IsEmpty();
			if (!flag)
			{
				result = this.ReadBytes(buffer, offset, count);
			}
			else
			{
				flag = this.InputPos < this.InputEnd;
				if (flag)
				{
					this.FillWindow();
				}
				flag = this.Phase + LengthCodeCount <= this.Step;
				if (flag)
				{
					bool flag2 = this.CompressWindow(true);
					if (flag2)
					{
						this.blockWriter.WriteBlock(this.writer, false);
						this.blockWriter.Reset();
						return this.ReadBytes(buffer, offset, count);
					}
				}
				flag = (this.State == 1 || this.State == 3);
				if (flag)
				{
					this.CompressWindow(false);
					flag = (this.Phase != this.Step);
					if (flag)
					{
						this.blockWriter.WriteBlock(this.writer, false);
						this.blockWriter.Reset();
						result = this.ReadBytes(buffer, offset, count);
					}
					else
					{
						this.blockWriter.WriteBlock(this.writer, this.State == 1);
						this.blockWriter.Reset();
						bool flag3 = this.State == 1;
						if (flag3)
						{
							this.writer.FlushBits();
						}
						this.State = ((this.State == 1) ? 2 : 0);
						result = this.ReadBytes(buffer, offset, count);
					}
				}
				else
				{
					flag = (this.State == 2);
					if (flag)
					{
						result = this.ReadBytes(buffer, offset, count);
					}
					else
					{
						result = 0;
					}
				}
			}
			return result;
		}

		public static int WindowSize = 16384;

		private int[] chainLimits = new int[6];

		internal int chainLimit = 80;

		public DeflateCompressor()
		{
			this.chainLimits[0] = 6;
			this.chainLimits[1] = 20;
			this.chainLimits[2] = 45;
			this.chainLimits[3] = 80;
			this.chainLimits[4] = 200;
			// Chain lengths for levels 1..6; the last level uses DeflaterBase.BlockCount.
			this.chainLimits[5] = DeflaterBase.BlockCount;
			this.blockWriter = new DeflateBlockWriter();
			this.writer = new OutputBitBuffer();
			this.State = 0;
			this.TotalBytes = 0L;
			this.InputBuffer = new byte[65535];
			this.Phase = 0;
			this.Step = 0;
			this.hashHead = new short[DeflateCompressor.WindowSize];
			for (int i = 0; i < DeflateCompressor.WindowSize; i++)
			{
				this.hashHead[i] = -1;
			}
			this.hashPrev = new short[65535];
			for (int j = 0; j < 65535; j++)
			{
				this.hashPrev[j] = -1;
			}
			this.Reset();
		}

		/// <summary>
		/// Besides base.Reset, this empties the block writer and marks every hash slot and chain
		/// link empty, so no history reaches the next stream.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			this.blockWriter.Reset();
			for (int i = 0; i < DeflateCompressor.WindowSize; i++)
			{
				this.hashHead[i] = -1;
			}
			for (int j = 0; j < 65535; j++)
			{
				this.hashPrev[j] = -1;
			}
		}
	}
}
