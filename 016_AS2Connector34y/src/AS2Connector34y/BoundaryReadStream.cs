/*
 * Reads a source stream through a byte buffer that can be resized, and splits the data at each
 * occurrence of a boundary byte sequence. Refills pull more data from the source. FindBoundary
 * then finds the next match and the limit up to which bytes can be released. ReadByte and
 * ReadBytes hand out data up to that match, then return -2 once, skip the boundary and search for
 * the next one. Once the source has ended, the remaining buffered bytes are returned with no
 * boundary search, and IOExceptions from the source are stored and thrown by the next read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace AS2Connector34y
{
	internal sealed class BoundaryReadStream : EdiStream
	{
		internal sealed class StreamPair
		{
			internal IntegerEncoder Primary;

			internal IntegerEncoder Secondary;

			internal StreamPair()
			{
			}
		}

		internal sealed class BufferState
		{
			internal int SearchLimit;

			internal int Reserved;

			internal ContentSource Reader;

			internal EdiSegment Input;

			internal EdiSegment Output;

			internal bool IsOpen;

			internal bool IsDisposed;

			internal BufferState()
			{
			}
		}

		/// <summary>
		/// Becomes false once the source returns -1; from then on reads only drain what is left in
		/// the buffer and no boundaries are reported.
		/// </summary>
		private bool hasMoreInput;

		/// <summary>
		/// An IOException caught during a refill; it is kept here and rethrown by the next ReadByte
		/// or ReadBytes call instead of escaping from the refill.
		/// </summary>
		internal IOException PendingError;

		/// <summary>
		/// h is the buffer with capacity R, K the start of the next boundary match, C the release
		/// limit, e the total bytes taken from the source and S the delimiter check flag; Counter
		/// and Index are the read position and the end of the filled data in h.
		/// </summary>
		private RootNode.ReadState state;

		/// <summary>
		/// K starts at 20001, one past the 20000-byte buffer, so no match is seen. C starts at 0,
		/// so the first ReadByte finds Counter (0) &gt;= C and refills and searches before
		/// returning anything.
		/// </summary>
		internal BoundaryReadStream(EdiStream source, byte[] boundary)
		{
			this.hasMoreInput = true;
			this.state.R = 20000;
			checked
			{
				this.state.e = 0;
				this.Counter = 0;
				this.state.K = 20001;
				this.state.C = 0;
				this.Index = 0;
				this.state.h = new byte[20000];
				this.PendingError = null;
				base.IsDirty = false;
				this.state.S = false;
				this.Sibling = source;
				this.ScratchBuffer = boundary;
			}
		}

		private void FindBoundary()
		{
			checked
			{
				// Bytes before C can be released, because a match starting at C or later would run
				// past Index. Example: Index 100 and a 10-byte boundary give C = 91; a match at 90
				// ends at byte 99, but one at 91 would need byte 100.
				this.state.C = this.Index - this.ScratchBuffer.Length + 1;
				int start = this.Counter;
				int num;
				while (true)
				{
					num = ByteBuffer.FindBytes(this.state.h, this.ScratchBuffer, start, this.Index);
					// With the check enabled, a match counts only if the byte after it is '-', CR,
					// LF, space or tab, or if no byte follows in the filled data. Any other match is
					// skipped and the search resumes after it.
					if (!this.state.S || num == -1 || this.Index <= num + this.ScratchBuffer.Length || this.state.h[num + this.ScratchBuffer.Length] == 45 || this.state.h[num + this.ScratchBuffer.Length] == 13 || this.state.h[num + this.ScratchBuffer.Length] == 10 || this.state.h[num + this.ScratchBuffer.Length] == 32 || this.state.h[num + this.ScratchBuffer.Length] == 9)
					{
						break;
					}
					start = num + this.ScratchBuffer.Length;
				}
				// With no match, K = Index + 1, which Counter never reaches because it stops at
				// Index, so the readers' K tests do not fire.
				this.state.K = ((num == -1) ? (this.Index + 1) : num);
			}
		}

		public void SetBoundaryCheck(bool enabled)
		{
			this.state.S = enabled;
		}

		/// <summary>
		/// Switches to a new boundary and clears the boundary-crossed flag; if fewer unread bytes
		/// remain than the boundary's length, it refills first so the search can see a whole match.
		/// </summary>
		internal void SetBoundary(byte[] boundary)
		{
			base.IsDirty = false;
			this.ScratchBuffer = boundary;
			checked
			{
				if (this.Counter + boundary.Length > this.Index)
				{
					this.RefillBuffer();
				}
			}
			this.FindBoundary();
		}

		/// <summary>
		/// Moves the unread bytes Counter..Index to the front, then fills the rest of the R-byte
		/// buffer from the source. K is not shifted here, so every caller runs FindBoundary
		/// afterwards.
		/// </summary>
		private void RefillBuffer()
		{
			checked
			{
				int num = this.Index - this.Counter;
				Array.Copy(this.state.h, this.Counter, this.state.h, 0, num);
				this.state.C -= this.Counter;
				this.Counter = 0;
				try
				{
					int num2 = this.Sibling.ReadBytes(this.state.h, num, unchecked(this.state.R - num));
					// -1 from the source marks its end: hasMoreInput goes false and no bytes are
					// added.
					bool flag = !(this.hasMoreInput = (num2 != -1));
					if (flag)
					{
						num2 = 0;
					}
					this.Index = num + num2;
					this.state.e += num2;
				}
				catch (IOException ex)
				{
					this.PendingError = ex;
				}
			}
		}

		/// <summary>
		/// Works like RefillBuffer, but first replaces the buffer with a new one of exactly
		/// capacity bytes, which becomes R.
		/// </summary>
		private void ResizeAndRefill(int capacity)
		{
			checked
			{
				int num = this.Index - this.Counter;
				Array.Copy(this.state.h, this.Counter, this.state.h = new byte[this.state.R = capacity], 0, num);
				this.Counter = 0;
				try
				{
					int num2 = this.Sibling.ReadBytes(this.state.h, num, unchecked(capacity - num));
					bool flag = !(this.hasMoreInput = (num2 != -1));
					if (flag)
					{
						num2 = 0;
					}
					this.Index = num + num2;
					this.state.e += num2;
				}
				catch (IOException ex)
				{
					this.PendingError = ex;
				}
			}
		}

		public override int ReadByte()
		{
			checked
			{
				int result;
				if (this.PendingError != null)
				{
					throw this.PendingError;
				}
				if (!this.hasMoreInput)
				{
					// Bytes come straight from the buffer, and -1 follows the last one.
					result = ((this.Counter >= this.Index) ? -1 : ((int)this.state.h[this.Counter++]));
				}
				else
				{
					// At the boundary, skip its bytes, search for the next match, set IsDirty and
					// return -2 instead of data.
					if (this.Counter == this.state.K)
					{
						this.Counter += this.ScratchBuffer.Length;
						this.FindBoundary();
						base.IsDirty = true;
						result = -2;
					}
					else
					{
						// From C onward a byte might start a boundary that isn't fully buffered
						// yet, so refill, search again and retry.
						if (this.Counter >= this.state.C)
						{
							this.RefillBuffer();
							this.FindBoundary();
							result = this.ReadByte();
						}
						else
						{
							result = (int)this.state.h[this.Counter++];
						}
					}
				}
				return result;
			}
		}

		public override int ReadBytes(byte[] buffer, int offset, int count)
		{
			checked
			{
				if (this.PendingError != null)
				{
					throw this.PendingError;
				}
				int result;
				if (!this.hasMoreInput)
				{
					int num = (count < this.Index - this.Counter) ? count : (this.Index - this.Counter);
					if (num == 0)
					{
						result = -1;
					}
					else
					{
						Array.Copy(this.state.h, this.Counter, buffer, offset, num);
						this.Counter += num;
						result = num;
					}
				}
				else
				{
					if (this.Counter == this.state.K)
					{
						this.Counter += this.ScratchBuffer.Length;
						this.FindBoundary();
						base.IsDirty = true;
						result = -2;
					}
					else
					{
						// A match lies inside the requested range, so only the bytes before it are
						// returned and the next call yields -2. Example: Counter 50, K 80 and
						// count 100 copy 30 bytes and leave Counter at 80. K < Index rules out the
						// no-match value Index + 1.
						if (this.Counter + count >= this.state.K && this.state.K < this.Index)
						{
							int num2 = this.state.K - this.Counter;
							Array.Copy(this.state.h, this.Counter, buffer, offset, num2);
							this.Counter = this.state.K;
							result = num2;
						}
						else
						{
							// Too few bytes are buffered to cover the request plus a possible
							// boundary, so the buffer is set to count + boundary length and the
							// call retried; once the source ends, the retry takes the end branch.
							if (this.Counter + count + this.ScratchBuffer.Length > this.Index)
							{
								this.ResizeAndRefill(count + this.ScratchBuffer.Length);
								this.FindBoundary();
								result = this.ReadBytes(buffer, offset, count);
							}
							else
							{
								// The bytes are there, but some lie at or beyond C, so refill and
								// search again so that a partly buffered boundary is not handed
								// out as data.
								if (this.Counter + count > this.state.C)
								{
									this.RefillBuffer();
									this.FindBoundary();
									result = this.ReadBytes(buffer, offset, count);
								}
								else
								{
									Array.Copy(this.state.h, this.Counter, buffer, offset, count);
									this.Counter += count;
									result = count;
								}
							}
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Collects bytes until FillBuffer returns a negative value, then passes them to
		/// codec.JoinHexBytes; an IOException is rethrown wrapped in ConnectorException2.
		/// </summary>
		internal string ReadAsString(MimeHeaderCodec codec)
		{
			byte[] array = new byte[20000];
			ByteBuffer byteBuffer = new ByteBuffer();
			string result;
			try
			{
				int num;
				while ((num = this.FillBuffer(array)) >= 0)
				{
					byteBuffer.AppendRange(array, 0, num);
				}
				result = codec.JoinHexBytes(byteBuffer.ToArray());
			}
			catch (IOException ex)
			{
				throw new ConnectorException2(ex);
			}
			return result;
		}

		/// <summary>
		/// Uses the same loop as ReadAsString but returns the collected bytes unchanged.
		/// </summary>
		internal byte[] ReadAllBytes()
		{
			byte[] array = new byte[20000];
			ByteBuffer byteBuffer = new ByteBuffer();
			byte[] result;
			try
			{
				int num;
				while ((num = this.FillBuffer(array)) >= 0)
				{
					byteBuffer.AppendRange(array, 0, num);
				}
				result = byteBuffer.ToArray();
			}
			catch (IOException ex)
			{
				throw new ConnectorException2(ex);
			}
			return result;
		}

		/// <summary>
		/// Bytes taken from the source minus those still buffered and unread. Example: e 5000,
		/// Index 3000 and Counter 1000 give 5000 - 2000 = 3000.
		/// </summary>
		internal long GetPosition()
		{
			return checked(this.state.e - (long)(this.Index - this.Counter));
		}

		internal long GetBytesRead()
		{
			return this.state.e;
		}

		/// <summary>
		/// Discards data until FillBuffer returns a negative value; returns true only if that value
		/// was -2.
		/// </summary>
		internal bool DrainToEnd()
		{
			checked
			{
				byte[] array = new byte[20000];
				int num;
				try
				{
					while ((num = this.FillBuffer(array)) >= 0)
					{
					}
				}
				catch (IOException)
				{
					throw new ConnectorException2(305, "Could not read file.");
				}
				return num == -2;
			}
		}

		/// <summary>
		/// Closing this stream always closes the source stream as well.
		/// </summary>
		public override void Close()
		{
			this.Sibling.Close();
		}

		/// <summary>
		/// Runs a switch loop whose next case is read from shared table entries. Case 2 builds the
		/// encryptor from key and iv, case 6 sets the result to null, case 11 increments counter,
		/// and case 5 picks case 2 or 6 by testing whether ((check1 ^ check2) - 118) ^ counter is
		/// 0.
		/// </summary>
		internal static ICryptoTransform CreateEncryptor<TAlgorithm>(TAlgorithm algorithm, byte[] key, byte[] iv, int check1, int check2) where TAlgorithm : SymmetricAlgorithm
		{
			ICryptoTransform transform = null;
			byte[] sharedBuffer = ModeAwareTransform.SharedBuffer;
			byte[] keyTable = ByteKeyTable.B;
			char[] charTable = CharTable.eH;
			int[] lookupTable = CryptoKeyBase.LookupTable;
			byte[] byteTable = ByteTable.Bytes;
			int counter = 0;
			int step = keyTable[176];
			while (true)
			{
				switch (step)
				{
				case 0:
				case 3:
				case 4:
					return transform;
				case 1:
					counter = 0;
					step = keyTable[176];
					break;
				case 2:
					transform = algorithm.CreateEncryptor(key, iv);
					step = charTable[109] - 21631;
					break;
				case 5:
					step = ((((check1 ^ check2) - 118) ^ counter) == 0) ? 2 : 6;
					break;
				case 6:
					transform = null;
					step = 11;
					break;
				case 7:
				case 9:
					step = byteTable[525] - 180;
					break;
				case 8:
					step = 5;
					break;
				case 11:
					counter++;
					step = lookupTable[69] - 7241;
					break;
				default:
					step = sharedBuffer[97] - 168;
					break;
				}
			}
		}
	}
}
