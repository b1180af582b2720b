/*
 * Computes a SHA-1 digest as a HashAlgorithm. HashCore copies input into a 64-byte buffer and
 * compresses each full block into five 32-bit chaining words; HashFinal pads the tail with the
 * message bit length and emits 20 big-endian bytes. The buffer, its fill count (block.k), the low
 * 32 bits of the bit count (block.W) and the finished flag (block.N) sit in the block object,
 * while the high 32 bits sit in bitCountHigh. Initialize loads the chaining words; the constructor
 * body itself does not.
 */
#pragma warning disable
using System;
 using System.Security.Cryptography;	
namespace SFTPConnector10U {
internal sealed class Sha1Hasher : HashAlgorithm {
	private uint[] state;
	private uint bitCountHigh;
	/// <summary>
	/// Message-schedule scratch that every ProcessBlock call refills, so all blocks reuse one
	/// array.
	/// </summary>
	private uint[] words;
	private SessionBase2.F block;

	public Sha1Hasher()
       	{
		block=new SessionBase2.F();
		state=new uint[20];
		block.k=0;
		block.C = new byte[64];
		bitCountHigh=0;
		block.W=0;
		block.N=false;
		words=new uint[80];
		HashSizeValue=160;
		// Any exception from this call is discarded, so construction still completes.
		try { SftpConnectorException.InitializeHash<HashAlgorithm>(this, '\u00D3', 142); } catch (Exception) { }
	}

	/// <summary>
	/// Copies the buffer, both counters, the flag and the schedule element by element, so the clone
	/// can keep hashing without affecting this instance.
	/// </summary>
	public object Clone() {
		object h = new Sha1Hasher();
		
	for (int gs = 0; gs < 20; gs++) (h as Sha1Hasher).state[gs]=state[gs];
		
	(h as Sha1Hasher).block.k=block.k;
		for(int gs = 0; gs < block.C.Length; gs++) ((Sha1Hasher)h).block.C[gs]=block.C[gs];

	(h as Sha1Hasher).bitCountHigh=bitCountHigh;
		(h as Sha1Hasher).block.W=block.W;
		(h as Sha1Hasher).block.N=block.N;
		for(int gs = 0; gs < words.Length; gs++) ((Sha1Hasher)h).words[gs]=this.words[gs];
		return (Sha1Hasher) h;
	}

	public override void Initialize() {
		block.W = 0U;
		bitCountHigh = 0U;
		block.k = 0;
		state[0]=1732584193u;
		state[1]=4023233417u;
		state[2]=2562383102u;
		state[3]=271733878u;
		state[4]=3285377520u;
		block.N=false;
	}

	/// <summary>
	/// The first call pads and compresses the tail, then wipes the buffer and counters and marks
	/// the instance finished; a second call before Initialize skips padding and returns the same
	/// digest again.
	/// </summary>
	protected override byte[] HashFinal() {
		if (!block.N) {
			PadMessage();
	for (int gs = 0; gs < 64; gs++) block.C[gs] = 0;
 			block.W = 0U;
			bitCountHigh = 0U;
			block.N=true;
		}
		HashValue=new byte[20];

	// Big-endian output. For gs = 5, word state[1] is shifted right by 8*(3-1) = 16, which gives
	// its second-highest byte.
	for (int gs = 0; gs < 20; gs++) HashValue[gs] = (byte)(state[gs >> 2]>>8*(3-(gs&3)));
		return HashValue;
	}

	protected override void HashCore(byte[] data, int offset, int lengthInput) {
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		while (lengthInput > 0)
		{
			// Each pass copies at most the free room left in the 64-byte buffer, so a block never
			// overfills.
			int count = MelmeTro.SftpconnectorOps.Util.GetMinimum(lengthInput, 64 - block.k, 577, '\u0201');
			Buffer.BlockCopy(data, offset, block.C, block.k, count);
			offset += count;
			lengthInput -= count;
			block.k += count;
			uint num = block.W + (uint)(count * 8);
			// The low count wrapped: W = 0xFFFFFFF8 plus 16 bits gives 8. The carry goes into the
			// high count, and if that also wraps, the rest of the input is dropped.
			if (num < block.W)
			{
				bitCountHigh += 1U;
                if (bitCountHigh == 0U)
                {
                    break;
                }
			}
			block.W = num;
			if (block.k == 64)
			{
				ProcessBlock();
			}
		}
	}

	/// <summary>
	/// Compresses the full buffer into the chaining words. It then sets the fill count to 0, which
	/// HashCore and PadMessage rely on to start the next block at offset 0.
	/// </summary>
	private void ProcessBlock() {
	for (int gs = 0; gs < 16; gs++) {
			words[gs] = (uint)(block.C[gs*4]<<24 & 4278190080L);
			words[gs] |= (uint)block.C[gs*4+1]<<16 & 16711680u;
			words[gs] |= (uint)block.C[gs*4+2]<<8 & 65280u;
			words[gs] |= (uint)block.C[gs*4+3] & 255u;
		}
	// Each later schedule word is the XOR of four earlier ones, rotated left by one.
	for (int gs = 16; gs < 80; gs++) {
			uint temp = words[gs-3]^words[gs-8]^words[gs-14]^words[gs-16];
			words[gs] = (temp<<1|temp>>31);
		}
		uint a = state[0];
		uint b = state[1];
		uint c = state[2];
		uint d = state[3];
		uint e = state[4];
		int f = 0;
		while (f < 20)
		{
			// Rounds 0 to 19 use the choose function: bits of c where b is 1, and of d where b is
			// 0.
			uint g = (a<<5|a>>27) + (b&c|~b&d) + e + words[f] + RoundConstants[0];
			e = d;
			d = c;
			c =b<<30|b>>2;
			b=a;
			a = g;
			f++;
		}
		while (f < 40)
		{
			uint g = (a<<5|a>>27) + (b^c^d) + e + words[f] + RoundConstants[1];
			e = d;
			d = c;
			c =b<<30|b>>2;
			b =a;
			a = g;
			f++;
		}
		while (f < 60)
		{
			// Rounds 40 to 59 use the bitwise majority of b, c and d.
			uint g = (a<<5|a>>27) + (b&c|b&d|c&d) + e + words[f] + RoundConstants[2];
			e = d;
			d = c;
			c =b<<30|b>>2;
			b =a;
			a = g;
			f++;
		}
		while (f < 80)
		{
			uint g = (a<<5|a>>27) + (b^c^d) + e + words[f] + RoundConstants[3];
			e = d;
			d = c;
			c =b<<30|b>>2;
			b =a;
			a = g;
			f++;
		}
		state[0] += a;
		state[1] += b;
		state[2] += c;
		state[3] += d;
		state[4] += e;
		block.k = 0;
	}

	/// <summary>
	/// With 3 buffered bytes, 0x80 goes at offset 3, zeros fill up to 55, and the 64-bit count 24
	/// goes at 56 to 63, so one block is compressed. With 56 or more bytes the count no longer
	/// fits, so a second block of zeros plus the count follows.
	/// </summary>
	private void PadMessage() {
		if (block.k <= 55) {
			block.C[block.k++]=128;
			while (block.k < 56) block.C[block.k++]=0;
		} else {
			block.C[block.k++]=128;
			while (block.k < 64) block.C[block.k++]=0;
			ProcessBlock();
			while (block.k < 56) block.C[block.k++]=0;
		}
		block.C[56]=(byte)(bitCountHigh>>24);
		block.C[57]=(byte)(bitCountHigh>>16);
		block.C[58]=(byte)(bitCountHigh>>8);
		block.C[59]=(byte)bitCountHigh;
		block.C[60]=(byte)(block.W>>24);
		block.C[61]=(byte)(block.W>>16);
		block.C[62]=(byte)(block.W>>8);
		block.C[63]=(byte)block.W;
		ProcessBlock();
	}

	private static uint[] RoundConstants = new uint[]{1518500249U,1859775393U,2400959708U,3395469782U};
}

}
