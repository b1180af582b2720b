/*
 * Buffers up to 16384 Deflate symbols and writes them as one dynamic-Huffman block. AddLiteral and
 * AddMatch fill the parallel Symbols and Distances arrays, where distance 0 marks a literal, and
 * update the literal/length and distance frequencies. Each returns true once the buffer is full;
 * Symbols has no room past that, so WriteBlock and then Reset are needed before more symbols can
 * be added. WriteBlock builds all three trees from the counts, then writes the header, the
 * code-length tree, both run-length-encoded trees, every buffered symbol and the end-of-block code
 * 256.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Web.UI;

namespace shared30l
{
	internal sealed class DeflateEncoder
	{
		public const int BufferSize = 16384;

		/// <summary>
		/// The Deflate transmission order for code-length code lengths. Putting rarely used lengths
		/// last lets WriteBlock drop trailing zero entries from the header.
		/// </summary>
		internal byte[] CodeLengthOrder = new byte[19];

		internal CodeLengthEncoder LiteralTree;

		internal CodeLengthEncoder DistanceTree;

		internal HuffmanTree BitLengthTree;

		internal byte[] Symbols;

		internal short[] Distances;

		internal int SymbolCount;

		public DeflateEncoder()
		{
			this.CodeLengthOrder[0] = 16;
			this.CodeLengthOrder[1] = 17;
			this.CodeLengthOrder[2] = 18;
			this.CodeLengthOrder[3] = 0;
			this.CodeLengthOrder[4] = 8;
			this.CodeLengthOrder[5] = 7;
			this.CodeLengthOrder[6] = 9;
			this.CodeLengthOrder[7] = 6;
			this.CodeLengthOrder[8] = 10;
			this.CodeLengthOrder[9] = 5;
			this.CodeLengthOrder[10] = 11;
			this.CodeLengthOrder[11] = 4;
			this.CodeLengthOrder[12] = 12;
			this.CodeLengthOrder[13] = 3;
			this.CodeLengthOrder[14] = 13;
			this.CodeLengthOrder[15] = 2;
			this.CodeLengthOrder[16] = 14;
			this.CodeLengthOrder[17] = 1;
			this.CodeLengthOrder[18] = 15;
			// There are 286 literal/length symbols (literals, end-of-block 256, and length codes
			// 257 to 285), 30 distance codes, and 19 code-length symbols limited to 7 bits.
			this.LiteralTree = new CodeLengthEncoder(286, 15);
			this.DistanceTree = new CodeLengthEncoder(30, 15);
			this.BitLengthTree = new HuffmanTree(19, 7);
			this.Symbols = new byte[16384];
			this.Distances = new short[16384];
			this.SymbolCount = 0;
		}

		public void Reset()
		{
			this.LiteralTree = new CodeLengthEncoder(286, 15);
			this.DistanceTree = new CodeLengthEncoder(30, 15);
			this.BitLengthTree = new HuffmanTree(19, 7);
			for (int i = 0; i < 16384; i++)
			{
				this.Symbols[i] = 0;
				this.Distances[i] = 0;
			}
			this.SymbolCount = 0;
		}

		/// <summary>
		/// Takes the match length minus 3, from 0 to 255. For example, 10 shifts once past 8 to 5,
		/// giving 261 + 5 = 266, the code for lengths 13 and 14. The value 255 (length 258) has its
		/// own code, 285.
		/// </summary>
		private int GetLengthCode(int length)
		{
			int result;
			if (length == 255)
			{
				result = 285;
			}
			else
			{
				int num = 257;
				while (length >= 8)
				{
					num += 4;
					length >>= 1;
				}
				result = num + length;
			}
			return result;
		}

		/// <summary>
		/// Maps a 1-based distance to its Deflate code. For example, 100 becomes 99, which exceeds
		/// 31, so the code is 8 and 99 &gt;&gt; 4 = 6; 6 exceeds 3, so the code is 10 and the
		/// remainder is 3, giving code 13, which covers distances 97 to 128.
		/// </summary>
		private int GetDistanceCode(int distance)
		{
			distance--;
			int num = 0;
			if (distance > 511)
			{
				num += 16;
				distance >>= 8;
			}
			if (distance > 31)
			{
				num += 8;
				distance >>= 4;
			}
			if (distance > 7)
			{
				num += 4;
				distance >>= 2;
			}
			if (distance > 3)
			{
				num += 2;
				distance >>= 1;
			}
			int result = num + distance;
			return result;
		}

		public bool AddLiteral(int literal)
		{
			this.Symbols[this.SymbolCount] = (byte)literal;
			this.Distances[this.SymbolCount] = 0;
			this.SymbolCount++;
			this.LiteralTree.SymbolCounts[literal] += 1;
			return this.SymbolCount == 16384;
		}

		public bool AddMatch(int length, int distance)
		{
			this.Symbols[this.SymbolCount] = (byte)(length - 3);
			this.Distances[this.SymbolCount] = (short)distance;
			this.SymbolCount++;
			this.LiteralTree.SymbolCounts[this.GetLengthCode(length - 3)] += 1;
			this.DistanceTree.SymbolCounts[this.GetDistanceCode(distance)] += 1;
			return this.SymbolCount == 16384;
		}

		public void WriteBlock(BitOutput output, bool lastBlock)
		{
			// Counts the end-of-block symbol once so that it receives a code.
			this.LiteralTree.SymbolCounts[256] += 1;
			((HuffmanTree)this.LiteralTree).BuildCodes();
			((HuffmanTree)this.DistanceTree).BuildCodes();
			this.LiteralTree.BuildCodes();
			this.DistanceTree.BuildCodes();
			this.LiteralTree.CountSymbols(this.BitLengthTree);
			this.DistanceTree.CountSymbols(this.BitLengthTree);
			this.BitLengthTree.BuildCodes();
			// Finds the last non-zero entry in transmission order, but never sends fewer than 4
			// entries, the minimum the header allows.
			int num = 4;
			for (int i = 18; i >= num; i--)
			{
				if (this.BitLengthTree.Lengths[(int)this.CodeLengthOrder[i]] != 0)
				{
					num = i + 1;
				}
			}
			output.WriteBits(lastBlock ? 1 : 0, 1);
			// BTYPE 2 marks dynamic Huffman codes. The next three fields are HLIT, HDIST and
			// HCLEN, each stored minus its minimum.
			output.WriteBits(2, 2);
			output.WriteBits(this.LiteralTree.GetCodeCount() - 257, 5);
			output.WriteBits(this.DistanceTree.GetCodeCount() - 1, 5);
			output.WriteBits(num - 4, 4);
			for (int i = 0; i < num; i++)
			{
				output.WriteBits((int)this.BitLengthTree.Lengths[(int)this.CodeLengthOrder[i]], 3);
			}
			this.LiteralTree.WriteTree(output, this.BitLengthTree);
			this.DistanceTree.WriteTree(output, this.BitLengthTree);
			this.LiteralTree.SetWriter(output);
			this.DistanceTree.SetWriter(output);
			for (int i = 0; i < this.SymbolCount; i++)
			{
				if (this.Distances[i] == 0)
				{
					this.LiteralTree.WriteSymbol((int)this.Symbols[i] & 255);
				}
				else
				{
					int num2 = (int)this.Symbols[i] & 255;
					// The mask turns distances up to 32768, which wrap negative when stored as
					// short, back into positive values.
					int num3 = (int)this.Distances[i] & 65535;
					int num4 = this.GetLengthCode(num2);
					int num5 = this.GetDistanceCode(num3);
					this.LiteralTree.WriteSymbol(num4);
					// Length codes 261 to 284 carry (code − 261) / 4 extra bits. For example, code
					// 266 has 1 extra bit, and 10 & 1 = 0 selects length 13.
					if (num4 >= 261 && num4 <= 284)
					{
						int num6 = (num4 - 261) / 4;
						output.WriteBits(num2 & (1 << num6) - 1, num6);
					}
					this.DistanceTree.WriteSymbol(num5);
					// Distance codes from 4 up carry (code − 2) / 2 extra bits. For example,
					// distance 100 uses code 13 with 5 bits, and 99 & 31 = 3 gives 97 + 3.
					if (num5 >= 4)
					{
						int num6 = (num5 - 2) / 2;
						output.WriteBits(num3 - 1 & (1 << num6) - 1, num6);
					}
				}
			}
			this.LiteralTree.WriteSymbol(256);
		}

		internal static object GetConfigSection(string sectionName, int keyA, int keyB)
		{
			return ConfigurationSettings.GetConfig(sectionName);
		}

		internal static void SeekStream(Stream stream, long position, int keyA, int keyB)
		{
			stream.Position = position;
		}

		internal static ICryptoTransform CreateEncryptor(SymmetricAlgorithm algorithm, int keyA, int keyB)
		{
			return algorithm.CreateEncryptor();
		}

		internal static byte[] GetLongBytes(long value, int keyA, int keyB)
		{
			return BitConverter.GetBytes(value);
		}

		internal static void AddConfigProperty(ConfigurationPropertyCollection properties, ConfigurationProperty property, int keyA, int keyB)
		{
			properties.Add(property);
		}

		internal static string GetControlText(LiteralControl control, int keyA, int keyB)
		{
			return control.Text;
		}
	}
}
