/*
 * Computes a 256-bit SHA-2 digest as a HashAlgorithm. HashCore copies input one byte at a time
 * into a 64-byte buffer, counts message bits in two 32-bit halves, and calls ProcessBlock whenever
 * the buffer fills. HashFinal pads with the bit count, compresses, and writes the state words
 * big-endian, truncated to HashSizeValue bits so that Sha224Hasher can reuse it. state is
 * protected so that a subclass can load its own start words. Initialize must run before hashing.
 */
#pragma warning disable
using System;
 using System.Security.Cryptography;	
namespace SFTPConnector10U {
internal class Sha256Hasher : HashAlgorithm {
	protected uint[] state;
	private int bufferPosition;
	private bool overflowed;
	/// <summary>
	/// Payload holds the 64-byte buffer, Size the low 32 bits of the bit count, Sequence the high
	/// 32 bits, and IsFinal the finished flag.
	/// </summary>
	private ConnectionSettings.ProtocolBuffer block;

	public Sha256Hasher()
       	{
		this.block=new ConnectionSettings.ProtocolBuffer();
		state = new uint[8];

		bufferPosition = 0;

		block.Payload = new byte[64];
 
		block.Sequence = 0U;
		block.Size = 0U;
		block.IsFinal=false;
		overflowed = false;
		HashSizeValue = 256;
		try { SftpConnectorException.InitializeHash<HashAlgorithm>(this, '\u0082', 223); } catch (Exception) { }
	}

	/// <summary>
	/// Copies every piece of hashing state, including the partial buffer, so target continues from
	/// exactly this point. The arrays of target must already have the same sizes.
	/// </summary>
	protected void CopyTo(Sha256Hasher target) {
	for (int gs = 0; gs < state.Length; gs++) target.state[gs]=state[gs];

		target.bufferPosition = bufferPosition;
	for(int gs = 0; gs < this.block.Payload.Length; gs++) target.block.Payload[gs]=this.block.Payload[gs];

		target.block.Sequence=this.block.Sequence;
		target.block.Size=this.block.Size;
		target.block.IsFinal=this.block.IsFinal;
		target.overflowed = this.overflowed;
	}

	public virtual object Clone() {
		object h = new Sha256Hasher();
		CopyTo(h as Sha256Hasher);
		return (h as Sha256Hasher);
	}

	public override void Initialize() {
		block.Size = 0U;
		block.Sequence = 0U;

		bufferPosition = 0;

		state[0] = 1779033703U;
		state[1] = 3144134277U;
		state[2] = 1013904242U;
		state[3] = 2773480762U;
		state[4] = 1359893119U;
		state[5] = 2600822924U;
		state[6] = 528734635U;
		state[7] = 1541459225U;
		block.IsFinal=false;
		overflowed = false;
	}

private uint RotateRight(uint value, int bits)
     {
// Every call site passes 2 to 25, so both shift counts stay between 7 and 30.
return value>>bits|value<<32-bits;
     }
	/// <summary>
	/// The first call finalizes, then wipes the buffer and counters; repeat calls skip padding and
	/// re-emit the same digest. The output length is HashSizeValue/8: 32 bytes here, or 28 for
	/// Sha224Hasher, which leaves out state[7].
	/// </summary>
	protected override byte[] HashFinal() {
		if (!block.IsFinal) {
			PadMessage();
	for (int gs = 0; gs < block.Payload.Length; gs++) block.Payload[gs] = 0;

			block.Size = 0U;
			block.Sequence = 0U;
			block.IsFinal=true;
		}
		HashValue=new byte[HashSizeValue/8];

  // For gs = 6, state[1] is shifted by ((3-6)&3)<<3 = 8, which gives the third byte of that word.
  for (int gs = 0; gs < HashValue.Length; gs++) HashValue[gs] = (byte)(state[gs >> 2]>>((3-gs&3)<<3));
		return HashValue;
	}

	protected override void HashCore(byte[] data, int start, int length) {
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		// Once the 64-bit bit count has wrapped, overflowed stays set and later bytes are ignored
		// until Initialize clears it.
		while (length > 0 && !overflowed)
		{
			 length -=1;
          block.Payload[bufferPosition++] = data[start++];
			block.Size +=8U;
			// Size wrapping to zero after adding 8 means a carry into the high half.
			if (block.Size==0U)
			{
				block.Sequence += 1U;
				if (block.Sequence==0U)
				{
					overflowed=true;
				}
			}
			if (bufferPosition == 64) {
				ProcessBlock();
			}
		}
	}

private void ProcessBlock() {
	// A fresh 64-word schedule is allocated for each block.
	uint[] words = new uint[64];
	
	for (int gs = 0; gs < 16; gs++) {
			words[gs]=(uint)(block.Payload[gs*4]<<24 & 4278190080L);
			words[gs]|=(uint)block.Payload[gs*4+1]<<16 & 16711680u;
			words[gs]|=(uint)block.Payload[gs*4+2]<<8 & 65280u;
			words[gs]|=block.Payload[gs*4+3] & 255u;
		}
	// Words 0 to 15 are the block read big-endian; the other 48 mix earlier words through two
	// rotate-and-shift functions.
	for (int gs = 16; gs < 64; gs++) {
			uint s0 = RotateRight(words[gs-15],7)^RotateRight(words[gs-15],18)^words[gs-15]>>3;
			uint s1 = RotateRight(words[gs-2],17)^RotateRight(words[gs-2],19)^words[gs-2]>>10;
			words[gs] = words[gs-16]+s0+words[gs-7]+s1;
		}
		uint a = state[0];
		uint b = state[1];
		uint c = state[2];
		uint d = state[3];
		uint e = state[4];
		uint f = state[5];
		uint g = state[6];
		uint h = state[7];
		// Each of the 64 rounds adds one K256 constant and one schedule word, so both arrays must
		// hold at least 64 entries.
		for (int i = 0; i < 64; i++)
		{
			uint s0 = RotateRight(a,2)^RotateRight(a,13)^RotateRight(a,22);
			uint maj = a&b^a&c^b&c;
			uint t2 = s0 + maj;
			uint s1 = RotateRight(e,6)^RotateRight(e,11)^RotateRight(e,25);
			uint ch = e&f^~e&g;
			uint t1 = h + s1 + ch + K256[i] + words[i];
			h = g;
			g = f;
			f = e;
			e = d + t1;
			d = c;
			c = b;
			b = a;
			a = t1 + t2;
		}
		state[0] += a;
		state[1] += b;
		state[2] += c;
		state[3] += d;
		state[4] += e;
		state[5] += f;
		state[6] += g;
		state[7] += h;
		// Resetting the position tells HashCore and PadMessage that the buffer is empty.
		bufferPosition = 0;
	}

/// <summary>
/// Writes 0x80, then zeros, then the 64-bit count big-endian at 56 to 63. With 55 buffered bytes,
/// 0x80 lands at 55 and only one block is compressed. From 56 bytes on, the count spills into a
/// second block.
/// </summary>
private void PadMessage() {

		if (bufferPosition <= 55) {
			block.Payload[bufferPosition++] = 128;
			while (bufferPosition < 56) block.Payload[bufferPosition++]=0;
		} else {
			block.Payload[bufferPosition++] = 128;
			while (bufferPosition < 64) {
				block.Payload[bufferPosition++] = 0;
			}
			ProcessBlock();
			while (bufferPosition < 56)
				block.Payload[bufferPosition++]=0;
		}
		block.Payload[56] = (byte)(block.Sequence>>24);
		block.Payload[57] = (byte)(block.Sequence>>16);
		block.Payload[58] = (byte)(block.Sequence>>8);
		block.Payload[59] = (byte)block.Sequence;
		block.Payload[60] = (byte)(block.Size>>24);
		block.Payload[61] = (byte)(block.Size>>16);
		block.Payload[62] = (byte)(block.Size>>8);
		block.Payload[63] = (byte)block.Size;
		ProcessBlock();
	}

	public static uint[] K256 = new uint[]{1116352408u,1899447441u,3049323471u,3921009573u,961987163u,1508970993u,2453635748u,2870763221u,3624381080u,310598401u,607225278u,1426881987u,1925078388u,2162078206u,2614888103u,3248222580u,3835390401u,4022224774u,264347078u,604807628u,770255983u,1249150122u,1555081692u,1996064986u,2554220882u,2821834349u,2952996808u,3210313671u,3336571891u,3584528711u,113926993u,338241895u,666307205u,773529912u,1294757372u,1396182291u,1695183700u,1986661051u,2177026350u,2456956037u,2730485921u,2820302411u,3259730800u,3345764771u,3516065817u,3600352804u,4094571909u,275423344u,430227734u,506948616u,659060556u,883997877u,958139571u,1322822218u,1537002063u,1747873779u,1955562222u,2024104815u,2227730452u,2361852424u,2428436474u,2756734187u,3204031479u,3329325298u};
}

}
