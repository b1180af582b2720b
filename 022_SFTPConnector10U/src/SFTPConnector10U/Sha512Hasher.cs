/*
 * Computes a 512-bit SHA-2 digest with 64-bit words. HashCore fills a 128-byte buffer byte by byte
 * and keeps a 128-bit bit count split over block.Length (low half) and bitCountHigh (high half).
 * ProcessBlock compresses each full buffer through 80 rounds. HashFinal pads, appends the 16-byte
 * count, and writes the eight state words big-endian up to HashSizeValue bits. state, CopyTo,
 * Clone and Initialize are open to subclasses, and Initialize must run before hashing.
 */
#pragma warning disable
using System;
 using System.Security.Cryptography;	
namespace SFTPConnector10U {
internal class Sha512Hasher : HashAlgorithm {
	protected ulong[] state;
	private int bufferPosition;
	private ulong bitCountHigh;
	/// <summary>
	/// Data holds the 128-byte buffer, Length the low 64 bits of the bit count, and IsFinal the
	/// finished flag. IsOpen is set by HashCore when the whole 128-bit count wraps.
	/// </summary>
	private ProfileManager.ChunkState block;

	public Sha512Hasher()
       	{
		this.block=new ProfileManager.ChunkState();
		state = new ulong[8];
		bufferPosition = 0;
		block.Data = new byte[128];
		bitCountHigh=0UL;
		block.Length = 0UL;
		block.IsFinal=false;
		block.IsOpen=false;
        HashSizeValue = 512;
		try { SftpConnectorException.InitializeHash<HashAlgorithm>(this, '\u008A', 215); } catch (Exception) { }
	}

	/// <summary>
	/// Copies the state, partial buffer, both counters and both flags, so target resumes from the
	/// same point. The arrays of target must match in size.
	/// </summary>
	protected void CopyTo(Sha512Hasher target) {
	for (int gs = 0; gs < state.Length; gs++) target.state[gs]=state[gs];

		target.bufferPosition = bufferPosition;
		for(int gs = 0; gs < this.block.Data.Length; gs++) target.block.Data[gs]=this.block.Data[gs];

		target.bitCountHigh=bitCountHigh;
		target.block.Length=this.block.Length;
		target.block.IsFinal=this.block.IsFinal;
		target.block.IsOpen=this.block.IsOpen;

	}

	public virtual object Clone() {
		object h = new Sha512Hasher();
		CopyTo(h as Sha512Hasher);
		return (h as Sha512Hasher);
	}

	/// <summary>
	/// Resets the counters, position and both flags, then loads the eight 64-bit start words.
	/// </summary>
	public override void Initialize() {
		block.Length = 0UL;
		bitCountHigh = 0UL;
		bufferPosition = 0;
		state[0] = 7640891576956012808UL;
		state[1] = 13503953896175478587UL;
		state[2] = 4354685564936845355UL;
		state[3] = 11912009170470909681UL;
		state[4] = 5840696475078001361UL;
		state[5] = 11170449401992604703UL;
		state[6] = 2270897969802886507UL;
		state[7] = 6620516959819538809UL;
		block.IsFinal=false;
		block.IsOpen=false;
	}

/// <summary>
/// Call sites pass 1 to 61, so both shift counts stay between 1 and 63.
/// </summary>
private ulong RotateRight(ulong value,int bits)
	{
		return value>>bits|value<<64-bits;
	}

	/// <summary>
	/// Later calls before Initialize skip padding and rebuild the same bytes from state.
	/// </summary>
	protected override byte[] HashFinal() {
		if (!block.IsFinal) {
			PadMessage();
	for (int gs = 0; gs < block.Data.Length; gs++) block.Data[gs] = 0;

			block.Length = 0UL;
			bitCountHigh = 0UL;
			block.IsFinal=true;
		}
		HashValue=new byte[HashSizeValue/8];

  // For gs = 9, state[1] is shifted by ((7-9)&7)<<3 = 48, which gives its second-highest byte.
  for (int gs = 0; gs < HashValue.Length; gs++) HashValue[gs] = (byte)(state[gs >> 3]>>((7-gs&7)<<3));
		return HashValue;
	}

	protected override void HashCore(byte[] data, int start, int length) {
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		// After IsOpen is set the loop stops consuming, so input beyond a total of 2^128 bits is
		// ignored until Initialize.
		while (length > 0 && !this.block.IsOpen)
		{
			 length -=1;
          this.block.Data[bufferPosition++] = data[start++];
			this.block.Length +=8UL;
			// Length wrapping to zero carries one into bitCountHigh.
			if (this.block.Length==0UL)
			{
				bitCountHigh += 1UL;
				if (bitCountHigh==0UL)
				{
					this.block.IsOpen=true;
				}
			}
			if (bufferPosition == 128) {
				ProcessBlock();
			}
		}
	}

/// <summary>
/// Reads sixteen big-endian 64-bit words and expands them to 80. It then runs 80 rounds, each using
/// one RoundConstants entry, adds the result into state, and empties the buffer.
/// </summary>
private void ProcessBlock() {
	ulong[] words = new ulong[80];
	for (int gs = 0; gs < 16; gs++) {
			words[gs]=(ulong)this.block.Data[gs*8]<<56 & 18374686479671623680UL;
			words[gs]|=(ulong)this.block.Data[gs*8+1]<<48 & 71776119061217280UL;
			words[gs]|=(ulong)this.block.Data[gs*8+2]<<40 & 280375465082880UL;
			words[gs]|=(ulong)this.block.Data[gs*8+3]<<32 & 1095216660480UL;
			// Bytes 4 to 7 are shifted as int, so a byte of 0x80 or more shifted by 24 turns
			// negative and sign-extends when cast to ulong. The mask keeps only bits 24 to 31,
			// which clears that extension.
			words[gs]|=(ulong)(this.block.Data[gs*8+4]<<24) & 4278190080UL;
			words[gs]|=(ulong)(this.block.Data[gs*8+5]<<16) & 16711680UL;
			words[gs]|=(ulong)(this.block.Data[gs*8+6]<<8) & 65280UL;
			words[gs]|=this.block.Data[gs*8+7] & 255UL;
		}
	for (int gs = 16; gs < 80; gs++) {
			// The older word is mixed with rotations by 1 and 8 and a shift of 7; the recent word
			// with rotations by 19 and 61 and a shift of 6.
			ulong s0 = RotateRight(words[gs-15],1)^RotateRight(words[gs-15],8)^words[gs-15]>>7;
			ulong s1 = RotateRight(words[gs-2],19)^RotateRight(words[gs-2],61)^words[gs-2]>>6;
			words[gs] = words[gs-16]+s0+words[gs-7]+s1;
		}
		ulong a0 = state[0];
		ulong b = state[1];
		ulong c = state[2];
		ulong d = state[3];
		ulong e = state[4];
		ulong f = state[5];
		ulong g = state[6];
		ulong h = state[7];
		// RoundConstants must hold at least 80 entries, one per round.
		for (int i = 0; i < 80; i++)
		{
			ulong s0 = RotateRight(a0,28)^RotateRight(a0,34)^RotateRight(a0,39);
			ulong maj = a0&b^a0&c^b&c;
			ulong t2 = s0 + maj;
			ulong s1 = RotateRight(e,14)^RotateRight(e,18)^RotateRight(e,41);
			ulong ch = e&f^~e&g;
			ulong t1 = h + s1 + ch + RoundConstants[i] + words[i];
			h = g;
			g = f;
			f = e;
			e = d + t1;
			d = c;
			c = b;
			b = a0;
			a0 = t1 + t2;
		}
		state[0] += a0;
		state[1] += b;
		state[2] += c;
		state[3] += d;
		state[4] += e;
		state[5] += f;
		state[6] += g;
		state[7] += h;
		bufferPosition = 0;
	}

/// <summary>
/// With 111 buffered bytes, 0x80 lands at 111 and the count at 112 to 127, all in one block. With
/// 112 or more, the first block ends in 0x80 and zeros, and a second block of zeros 0 to 111
/// carries the count.
/// </summary>
private void PadMessage() {

		if (bufferPosition <= 111) {
			block.Data[bufferPosition++] = 128;
			while (bufferPosition < 112) block.Data[bufferPosition++]=0;
		} else {
			block.Data[bufferPosition++] = 128;
			while (bufferPosition < 128) {
				block.Data[bufferPosition++] = 0;
			}
			ProcessBlock();
			while (bufferPosition < 112)
				block.Data[bufferPosition++]=0;
		}
		// Bytes 112 to 119 carry the high 64 bits of the count and bytes 120 to 127 the low 64
		// bits, both big-endian.
		block.Data[112] = (byte)(bitCountHigh>>56);
		block.Data[113] = (byte)(bitCountHigh>>48);
		block.Data[114] = (byte)(bitCountHigh>>40);
		block.Data[115] = (byte)(bitCountHigh>>32);
		block.Data[116] = (byte)(bitCountHigh>>24);
		block.Data[117] = (byte)(bitCountHigh>>16);
		block.Data[118] = (byte)(bitCountHigh>>8);
		block.Data[119] = (byte)bitCountHigh;
		block.Data[120] = (byte)(block.Length>>56);
		block.Data[121] = (byte)(block.Length>>48);
		block.Data[122] = (byte)(block.Length>>40);
		block.Data[123] = (byte)(block.Length>>32);
		block.Data[124] = (byte)(block.Length>>24);
		block.Data[125] = (byte)(block.Length>>16);
		block.Data[126] = (byte)(block.Length>>8);
		block.Data[127] = (byte)block.Length;
		ProcessBlock();
	}

	public static ulong[] RoundConstants = new ulong[]{4794697086780616226UL,8158064640168781261UL,13096744586834688815UL,16840607885511220156UL,4131703408338449720UL,6480981068601479193UL,10538285296894168987UL,12329834152419229976UL,15566598209576043074UL,1334009975649890238UL,2608012711638119052UL,6128411473006802146UL,8268148722764581231UL,9286055187155687089UL,11230858885718282805UL,13951009754708518548UL,16472876342353939154UL,17275323862435702243UL,1135362057144423861UL,2597628984639134821UL,3308224258029322869UL,5365058923640841347UL,6679025012923562964UL,8573033837759648693UL,10970295158949994411UL,12119686244451234320UL,12683024718118986047UL,13788192230050041572UL,14330467153632333762UL,15395433587784984357UL,489312712824947311UL,1452737877330783856UL,2861767655752347644UL,3322285676063803686UL,5560940570517711597UL,5996557281743188959UL,7280758554555802590UL,8532644243296465576UL,9350256976987008742UL,10552545826968843579UL,11727347734174303076UL,12113106623233404929UL,14000437183269869457UL,14369950271660146224UL,15101387698204529176UL,15463397548674623760UL,17586052441742319658UL,1182934255886127544UL,1847814050463011016UL,2177327727835720531UL,2830643537854262169UL,3796741975233480872UL,4115178125766777443UL,5681478168544905931UL,6601373596472566643UL,7507060721942968483UL,8399075790359081724UL,8693463985226723168UL,9568029438360202098UL,10144078919501101548UL,10430055236837252648UL,11840083180663258601UL,13761210420658862357UL,14299343276471374635UL,14566680578165727644UL,15097957966210449927UL,16922976911328602910UL,17689382322260857208UL,500013540394364858UL,748580250866718886UL,1242879168328830382UL,1977374033974150939UL,2944078676154940804UL,3659926193048069267UL,4368137639120453308UL,4836135668995329356UL,5532061633213252278UL,6448918945643986474UL,6902733635092675308UL,7801388544844847127UL};
}

}
