/*
 * Decrypts a byte buffer with a block cipher, one block at a time, in ECB, CBC, CFB or OFB style.
 * Each Process method copies data into the shared block buffer adc and lets the subclass's
 * DecryptBlock transform it in place. In CBC, CFB and OFB the result is then mixed with the chain
 * value kept in ade. TransformFinalBlock checks the length, passes the whole buffer to u, resets
 * ade to the IV saved at construction, and then strips PKCS7 or zero padding.
 */
using System;
using System.Security.Cryptography;

namespace shared30h {
	internal abstract class CipherDecryptor:ab {
		// The starting IV, put back in ade after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected CipherDecryptor(byte[] rgbIV, int inputSize, int outputSize, System.Security.Cryptography.CipherMode mode,
			System.Security.Cryptography.PaddingMode padMode)
		:base(rgbIV, inputSize, outputSize, mode, padMode) { startIv = (ade != null) ? (byte[])ade.Clone() : null; }
		
		protected override void ProcessEcb(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			while(inputLen > 0) {
				// The loop reads whole adb-byte blocks and keeps no state between them, so
				// inputLen has to be a multiple of adb, which TransformFinalBlock checks.
				Array.Copy(input, ibOffset, adc, 0, adb);
				ibOffset += adb;
				
				DecryptBlock();
				
				Array.Copy(adc, 0, output, obOffset, adb);
				obOffset += adb;
				inputLen -= adb;
			}
		}
		
		protected override void ProcessCbc(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			while(inputLen > 0) {
				// ibOffset is not advanced here, because the XOR loop below reads these same
				// ciphertext bytes again to store them in ade as the next chain value.
				Array.Copy(input, ibOffset, adc, 0, adb);
				
				DecryptBlock();
				
				// XOR with the previous block
				for(int i = 0; i < adb; i++) {
					// ade[i] is read before it is overwritten with this block's ciphertext byte,
					// so each block is XORed with the previous ciphertext block, or with the IV
					// for the first block.
					adc[i] = (byte)(adc[i] ^ ade[i]);
					ade[i] = input[ibOffset++];
				}
				
				Array.Copy(adc, 0, output, obOffset, adb);
				obOffset += adb;
				
				inputLen -= adb;
			}
		}
		
		protected override void ProcessCfb(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			// adc starts from the saved chain value and is transformed again each round, and its
			// leading bytes are XORed with the input; the last adc is saved as the next call's
			// starting value.
			Array.Copy(ade, 0, adc, 0, adb);
			
			while(inputLen > 0) {
				DecryptBlock();
				int index = IntClamper.I(inputLen, adb, 577, '\u0210');
				for(int i = 0; i < index; i++) {
					output[obOffset++] = (byte)(adc[i]^input[ibOffset++]);
					inputLen--;
				}
			}
			
			Array.Copy(adc, 0, ade, 0, adb);
		}
		
		protected override void ProcessOfb(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			Array.Copy(ade, 0, adc, 0, adb);
			
			while(inputLen > 0) {
				DecryptBlock();
				int index = IntClamper.I(inputLen, adb, 664, '\u02c9');
				for(int i = 0; i < index; i++) {
					byte tmp = (byte)(adc[i]^input[ibOffset]);
					// The received bytes are written back into adc, so the next round transforms
					// the ciphertext; ProcessOfb in CipherEncryptor writes the same bytes, which
					// keeps both sides in step.
					adc[i] = input[ibOffset++];
					output[obOffset++] = tmp;
					inputLen--;
				}
			}
			
			Array.Copy(adc, 0, ade, 0, adb);
		}
		
		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
			if((inputOffset + inputCount) > inputBuffer.Length) {
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			
			// Only the CFB and OFB paths accept a partial last block.
			if(!((adf == CipherMode.CFB) || (adf == CipherMode.OFB))) {
				if((inputCount%adb) != 0) {
					throw new Exception("Length must be a multiple of InputBlockSize.");
				}
			}
			
			byte[] output = new byte[inputCount];
			this.u(inputBuffer,inputOffset,inputCount,output,0);
			// Restoring startIv makes each TransformFinalBlock call start a new chain from the
			// construction IV.
			if(startIv != null) {
				Array.Copy(startIv, 0, ade, 0, startIv.Length);
			}
			
			if(!((adf == CipherMode.CFB) || (adf == CipherMode.OFB))) {
				int length = 0;
				switch(l) {
					case System.Security.Cryptography.PaddingMode.PKCS7 :
						// Only the last byte is read: a 16-byte output ending in 0x04 gives length
						// 4, so 12 bytes are returned; an empty output gives 0.
						length = output.Length > 0 ? output[output.Length-1] : 0;
						break;
					case System.Security.Cryptography.PaddingMode.Zeros:
						// This counts trailing zero bytes and stops at the start of the array, so
						// an all-zero output is stripped to empty.
						while(length < output.Length && output[output.Length-(1+length)] == 0) {
							length++;
						}
						break;
				}

				// This can only happen with PKCS7, when the last byte is larger than the output,
				// for example 0x20 on 16 bytes. Other padding modes leave length at 0, so nothing
				// is removed.
				if(length > output.Length) {
					throw new System.Security.Cryptography.CryptographicException(
						"Invalid padding. This may be an indication that the key is incorrect."
					);
				}
				else if(length > 0){
					byte[] temp = new byte[output.Length-length];
					Buffer.BlockCopy(output, 0, temp, 0, temp.Length);
					output = temp;
				}
			}
			return output;
		}

		internal static void DeleteAndRefresh<T0>(T0 entry, char keyChar, char otherKeyChar) where T0:global::System.IO.FileSystemInfo {
			// Refresh reloads the cached state after Delete, so properties such as Exists reflect
			// the removal.
			entry.Delete();
			entry.Refresh();
		}
	}
}
