/*
 * Transforms the first 8 bytes of a buffer as two big-endian halves. Each half is updated in turn
 * over iter loops, with a running sum that picks the key word, and the halves are written back.
 * Encipher and Decipher invert each other only when given the same key, iter and variant. The
 * variant changes only how the shift terms group before the XOR.
 */
using System;
using System.Collections.Specialized;

namespace SFTPConnector10U
{
	internal sealed class XteaCore : XteaAlgorithm
	{
		private static uint ReadWord(byte[] p, int o)
		{
			uint result = (uint)p[o] << 24 & 4278190080U | (uint)p[o + 1] << 16 & 16711680U | (uint)p[o + 2] << 8 & 65280U | (uint)p[o + 3] & 255U;
			return result;
		}

		private static void WriteWord(uint x, byte[] p, int o)
		{
			p[o] = (byte)(x >> 24);
			p[o + 1] = (byte)(x >> 16);
			p[o + 2] = (byte)(x >> 8);
			p[o + 3] = (byte)x;
		}

		internal static void LoadKey(byte[] x, uint[] y)
		{
			for (int i = 0; i < 4; i++)
			{
				y[i] = XteaCore.ReadWord(x, i * 4);
			}
		}

		internal static void Encipher(byte[] val, uint[] key, int iter, int variant)
		{
			uint num = 2654435769U;
			uint num2 = 0U;
			uint num3 = XteaCore.ReadWord(val, 0);
			uint num4 = XteaCore.ReadWord(val, 4);
			// Any variant other than 0 takes the second loop.
			if (variant == 0)
			{
				for (int i = 0; i < iter; i++)
				{
					// The first half uses the sum before it advances and key word sum & 3. The
					// second half uses the advanced sum and its bits 11–12, so Decipher undoes
					// these steps in reverse order.
					num3 += (num4 << 4) ^ ((num4 >> 5) + num4) ^ (num2 + key[(int)(num2 & 3U)]);
					num2 += num;
					num4 += (num3 << 4) ^ ((num3 >> 5) + num3) ^ (num2 + key[(int)(num2 >> 11 & 3U)]);
				}
			}
			else
			{
				for (int i = 0; i < iter; i++)
				{
					// Here the two shifts are XORed together before num4 is added. Variant 0
					// instead adds num4 to the right shift only.
					num3 += ((num4 << 4 ^ num4 >> 5) + num4 ^ (num2 + key[(int)(num2 & 3U)]));
					num2 += num;
					num4 += ((num3 << 4 ^ num3 >> 5) + num3 ^ (num2 + key[(int)(num2 >> 11 & 3U)]));
				}
			}
			XteaCore.WriteWord(num3, val, 0);
			XteaCore.WriteWord(num4, val, 4);
		}

		internal static void Decipher(byte[] val, uint[] key, int iter, int variant)
		{
			uint num = 2654435769U;
			// For 32 loops the literal equals num*32 wrapped to 32 bits (84941944608 - 19 × 2^32).
			// Both branches therefore start from the sum that Encipher ends with.
			uint num2 = (iter == 32) ? 3337565984U : (num * (uint)iter);
			uint num3 = XteaCore.ReadWord(val, 0);
			uint num4 = XteaCore.ReadWord(val, 4);
			if (variant == 0)
			{
				for (int i = 0; i < iter; i++)
				{
					num4 -= (num3 << 4 ^ (num3 >> 5) + num3 ^ (num2 + key[(int)(num2 >> 11 & 3U)]));
					num2 -= num;
					num3 -= (num4 << 4 ^ (num4 >> 5) + num4 ^ (num2 + key[(int)(num2 & 3U)]));
				}
			}
			else
			{
				for (int i = 0; i < iter; i++)
				{
					num4 -= ((num3 << 4 ^ num3 >> 5) + num3 ^ (num2 + key[(int)(num2 >> 11 & 3U)]));
					num2 -= num;
					num3 -= ((num4 << 4 ^ num4 >> 5) + num4 ^ (num2 + key[(int)(num2 & 3U)]));
				}
			}
			XteaCore.WriteWord(num3, val, 0);
			XteaCore.WriteWord(num4, val, 4);
		}

		public XteaCore()
		{
		}

		internal sealed class RequestContext
		{
			internal RequestContext()
			{
			}

			internal byte[] Payload;

			internal NameValueCollection Headers;
		}

		internal sealed class SessionContext
		{
			internal SessionContext()
			{
			}

			internal IByteStreamWriter Session;

			internal ContentTypeSelector Owner;

			internal byte[] Buffer;

			internal int Count;

			internal DeflateStreamWrapper Channel;

			internal bool IsOpen;
		}
	}
}
