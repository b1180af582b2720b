/*
 * Computes a 160-bit SHA-1 digest incrementally as a HashAlgorithm. HashCore copies input into a
 * 64-byte buffer, keeps a 64-bit bit count in two 32-bit halves, and runs ProcessBlock whenever
 * the buffer fills. HashFinal pads once through PadMessage and writes the five chaining words out
 * big-endian. Initialize must have loaded the starting words before data arrives, and the
 * finalized flag lets HashFinal be called again without padding twice.
 */
using System;
using System.Security.Cryptography;
namespace shared30l
{
	internal sealed class Sha1Hasher : HashAlgorithm
	{
		private uint[] state = new uint[20],schedule = new uint[80];
		private int bufferPos = 0;
		private byte[] buffer = new byte[64];
		private uint countHigh = 0;
		private uint countLow = 0;
		private bool finalized = false;
		private bool overflow = false;
		private const int HashLength = 20;
		private static uint[] roundConstants = new uint[] { 0x5a827999, 0x6ed9eba1, 0x8f1bbcdc, 0xca62c1d6 };

		public Sha1Hasher() {
			this.HashSizeValue = 160;
			// Any exception from InitializeHash is swallowed, so construction still succeeds.
			try{ FeedAuthOperation.InitializeHash(this,412,403); }catch(Exception e){}
		}

		public override void Initialize() {
			countLow = 0; countHigh = 0; bufferPos = 0;
			state[0] = 0x67452301; state[1] = 0xefcdab89; state[2] = 0x98badcfe; state[3] = 0x10325476; state[4] = 0xc3d2e1f0;
			finalized = false; overflow = false;
		}
		protected override byte[] HashFinal() {
			if(!finalized) {
				PadMessage();
				for(int i=0;i<64;i++) buffer[i] = 0;
				countLow = 0; countHigh = 0; finalized = true;
			}
			this.HashValue = new byte[20];
			// Byte i comes from word i>>2, high byte first: i=5 reads state[1] shifted right by
			// 16.
			for(int i=0;i<20;i++) HashValue[i] = (byte)(this.state[i>>2]>>8*(3-(i&0x03)));
			byte[] hash = this.HashValue;
			return hash;
		}
		protected override void HashCore(byte[] data,int offset,int count) {
			if(data==null) throw new ArgumentNullException("data");
			// countLow wraps to 0 after 2^29 bytes (2^32 bits) and carries into countHigh; if
			// countHigh also wraps, overflow is set and the rest of the input is ignored.
			while(count>0&&!overflow) {
				count--; buffer[bufferPos++] = data[offset++]; countLow+=8;
				if(countLow==0) {
					countHigh++;
					if(countHigh==0) overflow = true;
				}
				if(bufferPos==64) ProcessBlock();
			}
		}
		private void ProcessBlock() {
			for(int i=0;i<16;i++) {
				// Block words are read big-endian: bytes 01 02 03 04 give 0x01020304.
				schedule[i] = (uint)(buffer[i<<2]<<24 & 0xff000000); schedule[i]|= (uint)(buffer[(i<<2)+1]<<16 & 0x00ff0000);
				schedule[i]|= (uint)(buffer[(i<<2)+2]<<8 & 0x0000ff00); schedule[i]|= (uint)(buffer[(i<<2)+3] & 0x000000ff);
			}
			for(int i=16;i<80;i++) {
				uint temp = schedule[i-3] ^ schedule[i-8] ^ schedule[i-14] ^ schedule[i-16];
				// Each expanded word is the XOR of four earlier words rotated left by one bit.
				schedule[i] = (temp<<1 | temp >> 31);
			}
			uint a = state[0],b = state[1],c = state[2],d = state[3],e = state[4],next = 0;
			// The four 20-round stages differ only in their mixing function (choose, parity,
			// majority, parity) and their constant.
			for(int i=0;i<20;i++) {
				next = (a<<5 | a>>27) + (b & c | ~b & d) + e + schedule[i] + roundConstants[0];
				e = d; d = c; c = b<< 30 | b>>2; b = a; a = next;
			}
			for(int i=20;i<40;i++) {
				next = (a<<5 | a>>27) + (b ^ c ^ d) + e + schedule[i] + roundConstants[1];
				e = d; d = c; c = b<<30 | b>>2; b = a; a = next;
			}
			for(int i=40;i<60;i++) {
				next = (a<<5 | a>>27) + (b & c | b & d | c & d) + e + schedule[i] + roundConstants[2];
				e = d; d = c; c = b<<30 | b>>2; b = a; a = next;
			}
			for(int i=60;i<80;i++) {
				next = (a<<5 | a>>27) + (b ^ c ^ d) + e + schedule[i] + roundConstants[3];
				e = d; d = c; c = b<<30 | b>>2; b = a; a = next;
			}
			// Adding the working values back into state chains this block to the next; resetting
			// bufferPos lets HashCore refill the buffer.
			state[0]+= a; state[1]+= b; state[2]+= c; state[3]+= d; state[4]+= e; bufferPos = 0;
		}
		private void PadMessage() {
			// The 0x80 marker and the 8-byte length need 9 free bytes, so above 55 buffered bytes
			// an extra block is processed. At 60, the marker goes to 60, zeros fill 61–63, and the
			// length lands in a fresh zeroed block.
			if(bufferPos>55) {
				buffer[bufferPos++] = 0x80;
				while(bufferPos<64) buffer[bufferPos++] = 0;
				ProcessBlock();
				while(bufferPos<56) buffer[bufferPos++] = 0;
			} else {
				buffer[bufferPos++] = 0x80;
				while(bufferPos<56) buffer[bufferPos++] = 0;
			}
			// The bit count fills bytes 56–63 big-endian, high half first.
			buffer[56] = (byte)(countHigh>>24); buffer[57] = (byte)(countHigh>>16);
			buffer[58] = (byte)(countHigh>>8); buffer[59] = (byte)countHigh;
			buffer[60] = (byte)(countLow>>24); buffer[61] = (byte)(countLow>>16);
			buffer[62] = (byte)(countLow>>8); buffer[63] = (byte)(countLow);
			ProcessBlock();
		}
	}
}
