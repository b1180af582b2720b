/*
 * Decodes deflate data in steps. Input chunks are appended to bitInput, and Inflate alternates
 * between copying bytes from outputWindow into the caller's array and calling Decode. Decode is a
 * state machine over state. It reads each block header and handles stored blocks. For compressed
 * blocks it sets up fixed or dynamic Huffman trees, and DecodeHuffman then turns symbols into
 * literals and back-references. When input runs short, DecodeHuffman and Decode return false and
 * keep their state, so a later call resumes once more input has been appended.
 */
using System;

namespace SyleNia
{

	internal class Inflater
	{
		protected internal const int Stored = 0;
		protected internal const int StaticLiteral = 1;
		protected internal const int FixedDistance = 2;
		protected internal const int DynamicHeader = 3;
		private const int DynamicCodes = 6;
		protected internal const int Finished = 7;
		private const int HuffmanCodes = 8;
		private const int LengthCode = 10;
		private const int LengthExtra = 11;
		private const int DistanceCode = 12;
		private const int DistanceExtra = 13;
		/// <summary>
		/// These shared length and distance tables are sized in the static constructor and refilled
		/// by InitTables, and each instance works from its own clones.
		/// </summary>
		protected internal static int[] LengthBase;
		protected internal static int[] LengthExtraBits;
		protected internal static int[] DistanceBase;
		protected internal static int[] DistanceExtraBits;

		protected internal int state;
		internal int extraBits = 0;
		internal int repeatLength = 0;
		internal int repeatDistance = 0;
		internal int storedLength = 0;
		internal int currentBlockState;
		protected internal HashFactory bitInput;

		protected internal Jg outputWindow;
		protected internal int totalIn;
		protected internal int totalOut;
		private lZ dynamicDecoder;
		private int[] lengthBase;
		private int[] lengthExtraBits;
		private int[] distanceBase;
		private int[] distanceExtraBits;
		private KeyStore distanceTree;

		private bool lastBlock = false;

		private SetOfAttributes.AttributeHolder literalTree;

		protected internal virtual void InitTables()
		{
			// Entry i serves length code 257 + i. Code 265 is index 8, with base 11 and 1 extra
			// bit, so it covers lengths 11 and 12.
			int a = 0;
			LengthBase[a++] = 3;
			LengthBase[a++] = 4;
			LengthBase[a++] = 5;
			LengthBase[a++] = 6;
			LengthBase[a++] = 7;
			LengthBase[a++] = 8;
			LengthBase[a++] = 9;
			LengthBase[a++] = 10;
			LengthBase[a++] = 11;
			LengthBase[a++] = 13;
			LengthBase[a++] = 15;
			LengthBase[a++] = 17;
			LengthBase[a++] = 19;
			LengthBase[a++] = 23;
			LengthBase[a++] = 27;
			LengthBase[a++] = 31;
			LengthBase[a++] = 35;
			LengthBase[a++] = 43;
			LengthBase[a++] = 51;
			LengthBase[a++] = 59;
			LengthBase[a++] = 67;
			LengthBase[a++] = 83;
			LengthBase[a++] = 99;
			LengthBase[a++] = 115;
			LengthBase[a++] = 131;
			LengthBase[a++] = 163;
			LengthBase[a++] = 195;
			LengthBase[a++] = 227;
			LengthBase[a++] = 258;
			a = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 0;
			LengthExtraBits[a++] = 1;
			LengthExtraBits[a++] = 1;
			LengthExtraBits[a++] = 1;
			LengthExtraBits[a++] = 1;
			LengthExtraBits[a++] = 2;
			LengthExtraBits[a++] = 2;
			LengthExtraBits[a++] = 2;
			LengthExtraBits[a++] = 2;
			LengthExtraBits[a++] = 3;
			LengthExtraBits[a++] = 3;
			LengthExtraBits[a++] = 3;
			LengthExtraBits[a++] = 3;
			LengthExtraBits[a++] = 4;
			LengthExtraBits[a++] = 4;
			LengthExtraBits[a++] = 4;
			LengthExtraBits[a++] = 4;
			LengthExtraBits[a++] = 5;
			LengthExtraBits[a++] = 5;
			LengthExtraBits[a++] = 5;
			LengthExtraBits[a++] = 5;
			LengthExtraBits[a++] = 0;
			a = 0;
			// Distance code i has base DistanceBase[i] and DistanceExtraBits[i] extra bits, so
			// code 4 covers 5 and 6. Only 30 entries are set, and indexes 30 and 31 stay 0.
			DistanceBase[a++] = 1;
			DistanceBase[a++] = 2;
			DistanceBase[a++] = 3;
			DistanceBase[a++] = 4;
			DistanceBase[a++] = 5;
			DistanceBase[a++] = 7;
			DistanceBase[a++] = 9;
			DistanceBase[a++] = 13;
			DistanceBase[a++] = 17;
			DistanceBase[a++] = 25;
			DistanceBase[a++] = 33;
			DistanceBase[a++] = 49;
			DistanceBase[a++] = 65;
			DistanceBase[a++] = 97;
			DistanceBase[a++] = 129;
			DistanceBase[a++] = 193;
			DistanceBase[a++] = 257;
			DistanceBase[a++] = 385;
			DistanceBase[a++] = 513;
			DistanceBase[a++] = 769;
			DistanceBase[a++] = 1025;
			DistanceBase[a++] = 1537;
			DistanceBase[a++] = 2049;
			DistanceBase[a++] = 3073;
			DistanceBase[a++] = 4097;
			DistanceBase[a++] = 6145;
			DistanceBase[a++] = 8193;
			DistanceBase[a++] = 12289;
			DistanceBase[a++] = 16385;
			DistanceBase[a++] = 24577;
			a = 0;
			DistanceExtraBits[a++] = 0;
			DistanceExtraBits[a++] = 0;
			DistanceExtraBits[a++] = 0;
			DistanceExtraBits[a++] = 0;
			DistanceExtraBits[a++] = 1;
			DistanceExtraBits[a++] = 1;
			DistanceExtraBits[a++] = 2;
			DistanceExtraBits[a++] = 2;
			DistanceExtraBits[a++] = 3;
			DistanceExtraBits[a++] = 3;
			DistanceExtraBits[a++] = 4;
			DistanceExtraBits[a++] = 4;
			DistanceExtraBits[a++] = 5;
			DistanceExtraBits[a++] = 5;
			DistanceExtraBits[a++] = 6;
			DistanceExtraBits[a++] = 6;
			DistanceExtraBits[a++] = 7;
			DistanceExtraBits[a++] = 7;
			DistanceExtraBits[a++] = 8;
			DistanceExtraBits[a++] = 8;
			DistanceExtraBits[a++] = 9;
			DistanceExtraBits[a++] = 9;
			DistanceExtraBits[a++] = 10;
			DistanceExtraBits[a++] = 10;
			DistanceExtraBits[a++] = 11;
			DistanceExtraBits[a++] = 11;
			DistanceExtraBits[a++] = 12;
			DistanceExtraBits[a++] = 12;
			DistanceExtraBits[a++] = 13;
			DistanceExtraBits[a++] = 13;
		}

		public Inflater()
		{
			// The tables must be filled before they are cloned below.
			InitTables();
			lengthBase = (int[])LengthBase.Clone();
			lengthExtraBits = (int[])LengthExtraBits.Clone();
			distanceBase = (int[])DistanceBase.Clone();
			distanceExtraBits = (int[])DistanceExtraBits.Clone();
			totalIn = 0;
			totalOut = 0;
			bitInput = new HashFactory();
			outputWindow = new Jg(32768);
			state = 0;
		}

		public bool IsFinished()
		{
			// The stream counts as finished only in final state 7 and when outputWindow.P()
			// returns 0.
			bool a = (state == 7 && outputWindow.P() == 0);
			return a;
		}

		public int GetRemaining()
		{
			int a = outputWindow.P();
			return a;
		}

		public bool NeedsInput()
		{
			bool a = bitInput.N();
			return a;
		}

		private bool DecodeHuffman()
		{
			int a;
			// b works as an output budget. Each literal lowers it by one and each copy by its
			// length, and decoding continues only while b is at least 258, the longest length in
			// the table.
			int b = outputWindow.I();
			while (b >= 258)
			{
				switch (this.currentBlockState)
				{
					case 10:
						// Symbols 0 to 255 are literals and go straight to the window. -1 means
						// more input is needed, 256 ends the block, and anything larger is a
						// length code indexed from 257.
						while (((a = literalTree.Value.Q(bitInput)) & ~0xff) == 0)
						{
							outputWindow.I(a);
							if ((b -= 1) < 258)
							{
								return true;
							}
						}
						if (a == - 1)
						{
							return false;
						}
						if (a == 256)
						{
							state = 0;
							return true;
						}
						repeatLength = lengthBase[a - 257];
						extraBits = lengthExtraBits[a - 257];
						this.currentBlockState = LengthExtra;
						goto case 11;
					case 11:
						// Returning false here leaves currentBlockState at 11, so the next call
						// adds the extra bits then.
						if (extraBits > 0)
						{
							int c = bitInput.F(extraBits);
							if (c < 0)
							{
								return false;
							}
							repeatLength += c;
							bitInput.m(extraBits);
						}
						this.currentBlockState = DistanceCode;
						goto case 12;
					case 12:
						a = distanceTree.Q(bitInput);
						if (a == - 1)
						{
							return false;
						}
						repeatDistance = distanceBase[a];
						extraBits = distanceExtraBits[a];
						this.currentBlockState = DistanceExtra;
						goto case 13;
					case 13:
						// A copy longer than the remaining budget waits in state 13 for a later
						// call.
						if (repeatLength > b)
						{
							return true;
						}
						if (extraBits > 0)
						{
							int d = bitInput.F(extraBits);
							if (d < 0)
							{
								return false;
							}
							repeatDistance += d;
							bitInput.m(extraBits);
						}
						outputWindow.T(repeatLength, repeatDistance);
						b -= repeatLength;
						// After the copy, the next symbol is read again as a literal or length.
						this.currentBlockState = LengthCode;
						break;
				}
			}
			return true;
		}

		protected internal virtual bool Decode()
		{
			int a, b, c, d;
			try
			{
				switch (state)
				{
					case 7:
						return false;
					case 0:
						// Once the last block is done, the next call moves to state 7.
						if (lastBlock)
						{
							state = 7;
							return false;
						}
						a = bitInput.W(3);
						// The low bit marks the last block, and the remaining bits pick the type:
						// 0 is stored, 1 uses fixed trees, 2 uses dynamic trees, and anything else
						// is an error.
						lastBlock = ((a & 0x1) == 1);
						b = a >> 1;
						switch (b)
						{
							case 0:
								bitInput.I();
								state = 1;
								break;
							case 1:
								literalTree.Value = (KeyStore) KeyStore.F();
								distanceTree = KeyStore.m();
								this.currentBlockState = LengthCode;
								state = 8;
								break;
							case 2:
								state = 6;
								dynamicDecoder = new lZ();
								break;
							default:
								throw new SslChainException(101, "Unknown block type.");
						}
						return true;
					case 1:
						storedLength = bitInput.W(16);
						state = 2;
						goto case 2;
					case 2:
						c = bitInput.W(16);
						// c must equal storedLength XOR 0xffff, so a length of 5 needs 0xFFFA.
						if (c != (storedLength ^ 0xffff))
						{
							throw new SslChainException(101, "Bad length.");
						}
						state = 3;
						goto case 3;
					case 3:
						d = outputWindow.S(bitInput, storedLength);
						// Copies may be partial. storedLength carries the remainder across calls,
						// and the block ends when it reaches 0.
						storedLength -= d;
						if (storedLength == 0)
						{
							state = 0;
							return true;
						}
						return !this.bitInput.N();
					case 6:
						dynamicDecoder.g(bitInput);
						literalTree.Value = (KeyStore) dynamicDecoder.I();
						distanceTree = dynamicDecoder.V();
						state = 8;
						this.currentBlockState = LengthCode;
						goto case 8;
					case 8:
						return DecodeHuffman();
					default:
						throw new SslChainException(199, "End of case statement!");
				}
			}
			catch (SslChainException s)
			{
				// Code 130 becomes a false return, which lets Inflate stop looping instead of
				// failing.
				if (s.GetCode() == 130)
				{
					return false;
				}
				throw;
			}
			catch (System.Exception)
			{
				// Any other exception is reported as code 101.
				throw new SslChainException(101, "Error decoding compressed data.");
			}
		}

		public void SetInput(byte[] a)
		{
			AppendInput(a, 0, a.Length);
		}

		public void AppendInput(byte[] a, int b, int c)
		{
			bitInput.N(a, b, c);
			totalIn += c;
		}

		public int Inflate(byte[] a, int b, int c)
		{
			int d, e;
			if (c <= 0)
			{
				// A request for zero or fewer bytes is rejected rather than returning 0.
				throw new SslChainException(199, "Can't inflate <= 0 bytes of input!");
			}
			d = 0;
			do
			{
				e = outputWindow.H(a, b, c);
				b += e;
				d += e;
				totalOut += e;
				c -= e;
				if (c == 0)
				{
					return d;
				}
			}
			while (Decode() || outputWindow.P() > 0);
			return d;
		}

		public int GetAvailableInput()
		{
			int a = bitInput.g();
			return a;
		}

		public byte[] GetRemainingInput()
		{
			// Hands back the input not yet consumed; RewindInput uses this to return it to the
			// source.
			byte[] a = new byte[bitInput.g()];
			bitInput.I();
			bitInput.x(a, 0, a.Length);
			return a;
		}

		public byte[] ReadRemaining(int a)
		{
			byte[] b;
			// A request larger than what is available returns only what is there, and ReadFooter
			// reads the rest from its source.
			if (a > GetAvailableInput())
			{
				a = GetAvailableInput();
			}
			b = new byte[a];
			bitInput.I();
			bitInput.x(b, 0, b.Length);
			return b;
		}

		public virtual void OnStreamEndedEarly()
		{
			// InflateStream.FillBuffer calls this when the source ends early, and subclasses may
			// override it.
			throw new SslChainException(150, "Deflated stream ends early.");
		}

		static Inflater()
		{
			AsnResolverElement.RegisterResolver();
			// There are 29 length entries, for codes 257 to 285, while the distance arrays have
			// room for 32.
			LengthBase = new int[29];
			LengthExtraBits = new int[29];
			DistanceBase = new int[32];
			DistanceExtraBits = new int[32];
		}
	}
}
