/*
 * Computes a 256-bit SHA-256 digest incrementally as a HashAlgorithm. Input is buffered in 64-byte
 * blocks with a two-word bit count, and each full block is expanded to a 64-word schedule and
 * mixed into eight state words. HashFinal pads once, wipes the buffer and emits the state
 * big-endian. It depends on Initialize for the starting words and on the static RoundConstants
 * table being filled before the first block.
 */
using System;
using System.Security.Cryptography;

namespace shared30l
{
	internal sealed class Sha256Hasher : HashAlgorithm
	{
		private uint[] state = new uint[8];
		private int bufferPos = 0;
		private byte[] buffer = new byte[64];
		private uint countHigh = 0;
		private uint countLow = 0;
		private bool finalized = false;
		private bool overflow = false;
		private const int StateWords = 8;
		private const int BlockSize = 0x0040;
		public static uint[] RoundConstants;

		public Sha256Hasher() {
			this.HashSizeValue = 256;
			// Any exception from InitializeHash is swallowed, so the object is still created.
			try{ FeedAuthOperation.InitializeHash(this,412,403); }catch(Exception e){}
		}

		public override void Initialize() {
			countLow = 0; countHigh = 0; bufferPos = 0;
			state[0] = 0x6a09e667; state[1] = 0xbb67ae85; state[2] = 0x3c6ef372; state[3] = 0xa54ff53a;
			state[4] = 0x510e527f; state[5] = 0x9b05688c; state[6] = 0x1f83d9ab; state[7] = 0x5be0cd19;
			finalized = false; overflow = false;
		}
		private uint RotateRight(uint value,int bits) {
			// Rotation is the OR of two opposite shifts; every call here uses a fixed amount
			// between 2 and 25.
			uint rotated = (value>>bits | value<<(32-bits));
			return rotated;
		}
		protected override byte[] HashFinal() {
			if(!finalized) {
				PadMessage();
				// Buffer and counters are wiped after padding, while state keeps the digest, so a
				// repeated HashFinal returns the same bytes.
				for(int i=0;i<buffer.Length;i++) buffer[i] = 0;
				countLow = 0; countHigh = 0; finalized = true;
			}
			this.HashValue = new byte[32];
			// Four output bytes come from each state word, most significant first: i=9 reads
			// state[2] shifted right by 16.
			for(int i=0;i<HashValue.Length;i++) HashValue[i] = (byte)(state[i>>2]>>((3-(i&0x03))<<3));
			byte[] hash = this.HashValue;
			return hash;
		}
		protected override void HashCore(byte[] data,int offset,int count) {
			if(data==null) throw new ArgumentNullException("data");
			// Each byte adds 8 to countLow; a wrap after 2^29 bytes carries into countHigh, and a
			// second wrap sets overflow, which stops reading further input.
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
			// A fresh 64-word schedule is built for each block, and its first 16 words are the
			// block read big-endian.
			uint[] words = new uint[64];
			for(int i=0;i<16;i++) {
				words[i] = (uint)(buffer[i<<2]<<24 & 0xff000000); words[i]|= (uint)(buffer[(i<<2)+1]<<16 & 0x00ff0000);
				words[i]|= (uint)(buffer[(i<<2)+2]<<8 & 0x0000ff00); words[i]|= (uint)(buffer[(i<<2)+3] & 0x000000ff);
			}
			// Words 16–63 are derived from earlier words through the mixes s0 and s1, each built
			// from two rotations and one shift.
			for(int i=16;i<64;i++) {
				uint s0 = RotateRight(words[i-15],7) ^ RotateRight(words[i-15],18) ^ (words[i-15]>>3);
				uint s1 = RotateRight(words[i-2],17) ^ RotateRight(words[i-2],19) ^ (words[i-2]>>10);
				words[i] = (words[i-16]+s0+words[i-7]+s1);
			}
			uint a = state[0],b = state[1],c = state[2],d = state[3],e = state[4],f = state[5],g = state[6],h = state[7],sum0 = 0,majority = 0,sum1 = 0,choice = 0,temp1 = 0,temp2 = 0;
			// Each of the 64 rounds reads RoundConstants[i], so that array must hold at least 64
			// values before any block is processed.
			for(int i=0;i<64;i++) {
				sum0 = RotateRight(a,2) ^ RotateRight(a,13) ^ RotateRight(a,22);
				majority = (a & b) ^ (a & c) ^ (b & c);
				temp2 = (sum0+majority);
				sum1 = RotateRight(e,6) ^ RotateRight(e,11) ^ RotateRight(e,25);
				choice = (e & f) ^ (~e & g);
				temp1 = (h+sum1+choice+RoundConstants[i]+words[i]);
				// The registers move down one place each round; only e and a take new sums.
				h = g; g = f; f = e; e = d+temp1; d = c; c = b; b = a; a = (temp1+temp2);
			}
			state[0]+= a; state[1]+= b; state[2]+= c; state[3]+= d; state[4]+= e; state[5]+= f; state[6]+= g; state[7]+= h; bufferPos = 0;
		}
		private void PadMessage() {
			// If more than 55 bytes are buffered, the marker and the 8-byte length cannot share
			// the block, so one padded block is processed first. For example, at 58 the marker
			// goes to 58, and zeros 0–55 plus the length form a second block.
			if(bufferPos>55) {
				buffer[bufferPos++] = 0x80;
				while(bufferPos<64) buffer[bufferPos++] = 0;
				ProcessBlock();
				while(bufferPos<56) buffer[bufferPos++] = 0;
			} else {
				buffer[bufferPos++] = 0x80;
				while(bufferPos<56) buffer[bufferPos++] = 0;
			}
			// The 64-bit bit count is written big-endian into the last 8 bytes: countHigh first,
			// then countLow.
			buffer[56] = (byte)(countHigh>>24); buffer[57] = (byte)(countHigh>>16);
			buffer[58] = (byte)(countHigh>>8); buffer[59] = (byte)(countHigh);
			buffer[60] = (byte)(countLow>>24); buffer[61] = (byte)(countLow>>16);
			buffer[62] = (byte)(countLow>>8); buffer[63] = (byte)(countLow);
			ProcessBlock();
		}
	}
}
