/*
 * Splits the bytes read from a source ChainedStream into parts separated by a boundary byte
 * sequence. ReadByte and ReadBlock return -2 when a boundary is reached and -1 at the end of data.
 * Bytes are staged in Buffer: FillBuffer and GrowBuffer move unread bytes to the front and top up
 * from the source. FindBoundary then sets Remaining to where the next boundary starts and Capacity
 * to how far bytes can be handed out before a boundary could be cut off by the buffer end. Read
 * errors are held in PendingError and thrown by the next read.
 */
using System;
using System.IO;

namespace SFTPConnector10U
{
	internal sealed class BoundaryStream : ChainedStream
	{
		private ChainedStream source;

		private byte[] boundary;

		/// <summary>
		/// Number of valid bytes in Buffer; bytes from state.Index up to this have not been
		/// consumed yet.
		/// </summary>
		private int length;

		internal IOException PendingError;

		private bool boundaryFound;

		/// <summary>
		/// state.Index is the read position in Buffer; state.IsSet stays true until the source
		/// returns -1, and boundaries are only searched while it is true.
		/// </summary>
		private CodeLengthEncoder.CodeState state;

		internal BoundaryStream(ChainedStream ev, byte[] array)
		{
			state = new CodeLengthEncoder.CodeState();
			state.IsSet = true;
			// Capacity 0 makes the first read call FillBuffer, and a Remaining past any index
			// means no boundary is known yet.
			Cursor = 20000;
			Mark = 0L;
			state.Index = 0;
			Remaining = 20001;
			Capacity = 0;
			length = 0;
			Buffer = new byte[20000];
			PendingError = null;
			boundaryFound = false;
			Eof = false;
			source = ev;
			boundary = array;
		}

		private void FindBoundary()
		{
			// Bytes before Capacity cannot start a boundary that is cut off by the buffer end;
			// e.g. length 20000 and a 10-byte boundary give 19991.
			Capacity = checked(length - boundary.Length) + 1;
			int num = state.Index;
			while (true)
			{
				num = ByteBuffer.IndexOfBytesFrom(Buffer, boundary, num, length);
				// With the SetAtEnd flag on, a match counts only if it reaches the buffer end or
				// is followed by '-', CR, LF, space or tab; any other match is skipped and the
				// search resumes after it.
				bool flag = Eof && num != -1 && length > num + boundary.Length;
				if (!flag)
				{
					break;
				}
				byte b = Buffer[num + boundary.Length];
				bool flag2 = b == 45 || b == 13 || b == 10 || b == 32 || b == 9;
				checked
				{
					if (flag2)
					{
						break;
					}
					num += boundary.Length;
				}
			}
			// With no match, Remaining is set past length so the read index can never equal it.
			Remaining = ((num == -1) ? (length + 1) : num);
		}

		public void SetAtEnd(bool flag)
		{
			Eof = flag;
		}

		internal void ResetBoundary(byte[] array)
		{
			boundaryFound = false;
			boundary = array;
			if (checked(state.Index + array.Length) > length)
			{
				FillBuffer();
			}
			FindBoundary();
		}

		private void FillBuffer()
		{
			checked
			{
				int num = length - state.Index;
				// Keeps the unconsumed bytes, including a possibly partial boundary, before
				// reading more.
				NetworkHelpers.CopyArray(Buffer, state.Index, Buffer, 0, num);
				Capacity -= state.Index;
				state.Index = 0;
				try
				{
					int num2 = source.ReadBlock(Buffer, num, Cursor - num);
					bool l = (state.IsSet = num2 != -1);
					if (!l)
					{
						num2 = 0;
					}
					length = num + num2;
					// Mark counts every byte taken from the source and is used by GetPosition.
					Mark += num2;
				}
				catch (IOException ex)
				{
					PendingError = ex;
				}
			}
		}

		private void GrowBuffer(int i)
		{
			checked
			{
				int num = length - state.Index;
				byte[] array = Buffer;
				// Cursor records the new size so that later FillBuffer calls fill up to it.
				Buffer = new byte[Cursor = i];
				NetworkHelpers.CopyArray(array, state.Index, Buffer, 0, num);
				state.Index = 0;
				try
				{
					int num2 = source.ReadBlock(Buffer, num, i - num);
					bool l = (state.IsSet = num2 != -1);
					if (!l)
					{
						num2 = 0;
					}
					length = num + num2;
					Mark += num2;
				}
				catch (IOException ex)
				{
					PendingError = ex;
				}
			}
		}

		public override int ReadByte()
		{
			int result;
			bool flag = PendingError != null;
			checked
			{
				if (flag)
				{
					throw PendingError;
				}
				bool l = state.IsSet;
				if (l)
				{
					l = state.Index == Remaining;
					if (l)
					{
						// Skips the boundary bytes so the next read starts the following part.
						state.Index += boundary.Length;
						FindBoundary();
						boundaryFound = true;
						result = -2;
					}
					else
					{
						l = state.Index >= Capacity;
						if (l)
						{
							FillBuffer();
							FindBoundary();
							result = ReadByte();
						}
						else
						{
							byte[] array = Buffer;
							result = array[state.Index++];
						}
					}
				}
				else
				{
					result = ((state.Index >= length) ? (-1) : Buffer[state.Index++]);
				}
				return result;
			}
		}

		public override int ReadBlock(byte[] array, int num, int i)
		{
			checked
			{
				int result;
				if (PendingError != null)
				{
					throw PendingError;
				}
				bool l = state.IsSet;
				if (l)
				{
					l = state.Index == Remaining;
					if (l)
					{
						state.Index += boundary.Length;
						FindBoundary();
						boundaryFound = true;
						result = -2;
					}
					else
					{
						// A boundary inside the buffer cuts the read short; e.g. Index 100,
						// Remaining 150 and i 200 copy 50 bytes, and the next call returns -2.
						l = state.Index + i >= Remaining && Remaining < length;
						if (l)
						{
							int num2 = Remaining - state.Index;
							NetworkHelpers.CopyArray(Buffer, state.Index, array, num, num2);
							state.Index = Remaining;
							result = num2;
						}
						else
						{
							// Enough bytes must follow the requested ones to rule out a boundary
							// among them; otherwise the buffer grows to i plus the boundary length
							// and the call is retried.
							l = state.Index + i + boundary.Length <= length;
							if (l)
							{
								l = state.Index + i <= Capacity;
								if (l)
								{
									NetworkHelpers.CopyArray(Buffer, state.Index, array, num, i);
									state.Index += i;
									result = i;
								}
								else
								{
									FillBuffer();
									FindBoundary();
									result = ReadBlock(array, num, i);
								}
							}
							else
							{
								GrowBuffer(i + boundary.Length);
								FindBoundary();
								result = ReadBlock(array, num, i);
							}
						}
					}
				}
				else
				{
					// The source is exhausted, so this hands out what is left, at most i bytes.
					int num2 = ((i < length - state.Index) ? i : (length - state.Index));
					l = num2 == 0;
					if (l)
					{
						result = -1;
					}
					else
					{
						NetworkHelpers.CopyArray(Buffer, state.Index, array, num, num2);
						state.Index += num2;
						result = num2;
					}
				}
				return result;
			}
		}

		internal string ReadString(ConfigStore store)
		{
			checked
			{
				byte[] array;
				string result;
				try
				{
					array = new byte[20000];
					ByteBuffer buffer = new ByteBuffer();
					int num;
					// Stops at -1 (end) or -2 (boundary), so only the current part is collected.
					while ((num = Read(array)) >= 0)
					{
						buffer.AppendRange(array, 0, num);
					}
					result = store.u(buffer.ToArray());
				}
				catch (IOException ex)
				{
					throw new SftpException2(ex);
				}
				return result;
			}
		}

		internal byte[] ReadBytes()
		{
			byte[] result;
			checked
			{
				try
				{
					byte[] array = new byte[20000];
					ByteBuffer buffer = new ByteBuffer();
					int num;
					while ((num = Read(array)) >= 0)
					{
						buffer.AppendRange(array, 0, num);
					}
					result = (byte[])buffer.ToArray();
				}
				catch (IOException ex)
				{
					throw new SftpException2(ex);
				}
			}
			return result;
		}

		internal long GetPosition()
		{
			// Bytes consumed by the caller are the total read minus those still buffered; e.g.
			// Mark 20000, length 20000 and Index 500 give 500.
			return checked(Mark - (length - state.Index));
		}

		internal long GetBytesRead()
		{
			return Mark;
		}

		/// <summary>
		/// Skips the rest of the current part; true means it ended at a boundary, false at the end
		/// of data.
		/// </summary>
		internal bool ReachedBoundary()
		{
			byte[] buffer = new byte[20000];
			int num;
			try
			{
				do
				{
					num = Read(buffer);
				}
				while (num >= 0);
			}
			catch (IOException)
			{
				throw new SftpException2(305, "Could not read file.");
			}
			return num == -2;
		}

		public override void Flush()
		{
			source.Flush();
		}
	}
}
