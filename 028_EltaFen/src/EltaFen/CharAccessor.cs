/*
 * Runs a model-based decoder through a state machine that the Inflater base calls repeatedly.
 * State 0 reads a 16-bit header, builds a ValueHolder, then moves to state 1, where decoding
 * passes through ValueHolder.i. State 14, set by OnStreamEnd, runs one last pass, and state 7
 * marks completion. A shortage of input becomes a false return, so decoding resumes in the same
 * state once more input arrives. The static helpers act only when their two key arguments XOR to a
 * fixed value.
 */
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace EltaFen
{
	internal sealed class CharAccessor : Inflater
	{
		protected internal const int StateIdle = 0;

		protected internal const int StateDecoding = 1;

		protected internal const int StateEnd = 2;

		protected internal const int MaxModelOrder = 16;

		protected internal const int MinAllocationFlag = 1;

		protected internal const int MaxAllocationSize = 256;

		protected internal const int StateInit = 14;

		public CharAccessor(long readOffset)
		{
			base.ReadOffset = 0L;
			base.ReadOffset = readOffset;
		}

		/// <summary>
		/// Returns true when the decoder reports status 1 or the final pass has run, and false
		/// otherwise. ArchiveExceptions other than code 130 propagate, and any other exception
		/// becomes code 101.
		/// </summary>
		protected internal override bool DecodeBlocks()
		{
			bool result;
			try
			{
				switch (this.State)
				{
				case 0:
				{
					// The low 4 bits plus 1 give the model order, and the next 8 bits plus 1 give
					// the allocation size; header 0x0235 gives order 6 and size 36. An order of 1
					// is rejected.
					int header = this.input.ReadBits(MaxModelOrder);
					int modelOrder = (header & 15) + 1;
					int allocationSize = (header >> 4 & 255) + 1;
					bool badOrder = modelOrder < 2 || modelOrder > MaxModelOrder;
					if (badOrder)
					{
						throw new ArchiveException(101, "Bad model order.");
					}
					bool badSize = allocationSize < 1 || allocationSize > MaxAllocationSize;
					if (badSize)
					{
						throw new ArchiveException(101, "Bad allocation size.");
					}
					this.Output = new ValueHolder(modelOrder, allocationSize);
					// ReadOffset less 2 is passed to ValueHolder.b, and a false result is fatal.
					bool allocated = this.Output.b(base.ReadOffset - 2L);
					if (!allocated)
					{
						throw new ArchiveException(153, "Memory allocation for PPMd failed!");
					}
					// Breaks out to the decode call below, so the first pass runs in the same call
					// as setup.
					this.State = 1;
					break;
				}
				case 1:
					break;
				// After OnStreamEnd, G is called with 0 and one more pass runs, and the stream is
				// marked done whatever status that pass returns.
				case 14:
					this.Output.G(0);
					this.Output.i(this.input, this.window);
					this.State = 7;
					result = true;
					return result;
				case 7:
					result = false;
					return result;
				default:
					throw new ArchiveException(199, "End of case statement!");
				}
				int status = this.Output.i(this.input, this.window);
				switch (status)
				{
				case 1:
					this.State = 7;
					result = true;
					break;
				default:
					result = false;
					break;
				}
			}
			catch (ArchiveException ex)
			{
				// 130 is the out-of-input code from BitReader.ReadBits; turning it into false lets
				// the caller add input and call again.
				if (ex.E() != 130)
				{
					throw;
				}
				result = false;
			}
			catch (Exception)
			{
				throw new ArchiveException(101, "Error decoding compressed data.");
			}
			return result;
		}

		public override void OnStreamEnd()
		{
			this.State = StateInit;
		}

		/// <summary>
		/// Returns the character at index, treating source as a string, when key XOR salt is 75;
		/// otherwise it returns key itself.
		/// </summary>
		internal static char ReadCharAt<T0>(T0 source, int index, char key, short salt) where T0 : class
		{
			if ((key ^ salt) - 75 == 0)
			{
				return ((string)(object)source)[index];
			}
			return key;
		}

		/// <summary>
		/// Indexes groups only when key XOR salt is 88; otherwise returns null.
		/// </summary>
		internal static Group GetGroup<T0>(T0 groups, int index, int key, short salt) where T0 : GroupCollection
		{
			Group result;
			switch ((key ^ salt) - 88)
			{
			case 0:
				result = groups[index];
				break;
			default:
				result = null;
				break;
			}
			return result;
		}

		/// <summary>
		/// An XOR result of 41 loads by partial name and 42 loads from a file path; any other value
		/// returns null.
		/// </summary>
		internal static Assembly LoadAssembly<T0>(T0 name, int key, short salt) where T0 : class
		{
			Assembly result;
			switch ((salt ^ key) - 41)
			{
			case 0:
				result = Assembly.LoadWithPartialName((string)(object)name);
				break;
			case 1:
				result = Assembly.LoadFrom((string)(object)name);
				break;
			default:
				result = null;
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns the encoded byte count of text when key XOR salt is 85, and the constant 9
		/// otherwise.
		/// </summary>
		internal static int CountBytes<T0, T1>(T0 encoding, T1 text, short key, char salt) where T0 : Encoding where T1 : class
		{
			int result;
			switch ((key ^ salt) - 85)
			{
			case 0:
				result = encoding.GetByteCount((string)(object)text);
				break;
			default:
				result = 9;
				break;
			}
			return result;
		}

		internal sealed class ByteBuffer
		{
			internal ByteBuffer()
			{
			}

			internal byte[] Data;

			internal int Offset;

			internal int Count;
		}

		internal sealed class StreamState
		{
			internal StreamState()
			{
			}

			internal BigNumber First;

			internal BigNumber Second;

			internal BigNumber Third;
		}
	}
}
