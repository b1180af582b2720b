/*
 * Encrypts a byte buffer with a block cipher in ECB, CBC, CFB or OFB style. Each Process method
 * calls the subclass's EncryptBlock on the shared block buffer adc and carries the chain value in
 * ade. TransformFinalBlock pads the input to a whole block where the mode and padding call for it
 * and passes it to u. It then resets ade to the IV saved at construction, so the next message
 * starts over. The static methods after it only forward their arguments to library or platform
 * calls.
 */
using System;
using System.Security.Cryptography;

namespace shared30h {
	
	internal abstract class CipherEncryptor:ab {
		// The starting IV, put back in ade after a final block so the next message starts the chain again.
		private byte[] startIv;

		protected CipherEncryptor(byte[] rgbIV, int inputSize, int outputSize, System.Security.Cryptography.CipherMode mode,
			System.Security.Cryptography.PaddingMode padMode)
		:base(rgbIV, inputSize, outputSize, mode, padMode) { startIv = (ade != null) ? (byte[])ade.Clone() : null; }
		
		protected override void ProcessEcb(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			while(inputLen > 0) {
				// ECB reads whole adb-byte blocks and keeps no state between them, so inputLen
				// must be a multiple of adb.
				Array.Copy(input, ibOffset, adc, 0, adb);
				ibOffset += adb;
				
				EncryptBlock();
				
				Array.Copy(adc, 0, output, obOffset, adb);
				obOffset += adb;
				inputLen -= adb;
			}
		}
		
		protected override void ProcessCbc(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			// adc starts as the IV or the last ciphertext block. XORing the plaintext into it and
			// encrypting leaves this block's ciphertext in adc, which then serves as the next
			// block's chain value without a separate copy.
			Array.Copy(ade, 0, adc, 0, adb);
			
			while(inputLen > 0) {
				// XOR with the input block
				for(int i = 0; i < adb; i++) {
					adc[i] = (byte)(adc[i] ^ input[ibOffset++]);
				}
				
				EncryptBlock();
				
				Array.Copy(adc, 0, output, obOffset, adb);
				obOffset += adb;
				
				inputLen -= adb;
			}
			
			// Saving the last ciphertext block lets a later call continue the same chain.
			Array.Copy(adc, 0, ade, 0, adb);
		}
		
		protected override void ProcessCfb(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			Array.Copy(ade, 0, adc, 0, adb);
			
			while(inputLen > 0) {
				// Each round encrypts adc again, so the keystream depends only on the starting
				// value; a short final piece uses only the leading bytes of the block.
				EncryptBlock();
				int index = IntClamper.I(inputLen, adb, 89, '\u0008');
				for(int i = 0; i < index; i++) {
					output[obOffset++] = (byte)(adc[i] ^ input[ibOffset++]);
					inputLen--;
				}
			}
			
			Array.Copy(adc, 0, ade, 0, adb);
		}
		
		protected override void ProcessOfb(byte[] input, int ibOffset, int inputLen, byte[] output, int obOffset) {
			Array.Copy(ade, 0, adc, 0, adb);
			
			while(inputLen > 0) {
				EncryptBlock();
				int index = IntClamper.I(inputLen, adb, 727, '\u0286');
				for(int i = 0; i < index; i++) {
					byte tmp = (byte)(adc[i] ^ input[ibOffset++]);
					// Writing the ciphertext byte back into adc makes the next round encrypt the
					// ciphertext; ProcessOfb in CipherDecryptor writes the received bytes into adc
					// to match.
					adc[i] = tmp;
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
			
			// For example, with adb 8, a 13-byte input leaves a remainder of 5.
			int remainder = inputCount%adb;
			
			// CFB and OFB skip padding, so their output is the same length as the input.
			if(!((adf == CipherMode.CFB) || (adf == CipherMode.OFB))) {
				if((remainder > 0) && (l == System.Security.Cryptography.PaddingMode.None)) {
					throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
				}
				else if(l == System.Security.Cryptography.PaddingMode.None) {}
				else {
					// When the length is already a whole number of blocks, remainder is 0 and
					// index equals adb, so a full extra block of padding is added (none with Zeros).
					int index = ((remainder == 0) && (l == System.Security.Cryptography.PaddingMode.Zeros)) ? 0 : adb-remainder;
					
					if(index > 0) {
						// For 13 bytes with adb 8, index is 3 and the padded copy is 16 bytes
						// long.
						byte[] newInput = new byte[inputCount+index];
						Array.Copy(inputBuffer, inputOffset, newInput, 0, inputCount);
						
						byte v = 0;
						
						switch(l) {
							case System.Security.Cryptography.PaddingMode.PKCS7:
								// PKCS7 fills every added byte with the count, so each of 3 added
								// bytes is 3.
								v = (byte)index;
								
								break;
							case System.Security.Cryptography.PaddingMode.Zeros:
								v = 0;
								
								break;
						}
						
						for(int i = inputCount;i < (inputCount+index);i++) {
							newInput[i] = v;
						}
						// ANSIX923 and ISO10126 keep v at 0 and put the count only in the last
						// added byte, so 13 bytes with adb 8 end in 0, 0, 3.
						if (l == System.Security.Cryptography.PaddingMode.ANSIX923 || l == System.Security.Cryptography.PaddingMode.ISO10126) {
							newInput[inputCount + index - 1] = (byte)index;
						}
						
						// The padded copy replaces the caller's buffer view, so the offset goes
						// back to 0 and the count grows by index.
						inputBuffer = newInput;
						inputOffset = 0;
						inputCount += index;
					}
				}
			}

			byte[] numArray = new byte[inputCount];
			this.u(inputBuffer,inputOffset,inputCount,numArray,0);
			// Restoring the construction IV makes each TransformFinalBlock call independent of the
			// one before.
			if(startIv != null) {
				Array.Copy(startIv, 0, ade, 0, startIv.Length);
			}

			return numArray;
		}

		internal static void FillRandom<T0>(T0 random, byte[] buffer, char keyChar, short keyShort) where T0:global::System.Random {
			// Fills every byte of buffer from the caller's generator.
			random.NextBytes(buffer);
		}

		internal static nsoftware.Sys.Internal.Public.SecHandle AcquireCredentialHandle<T0, T1, T2>(int credentialUse, bool manualValidation, bool noDefaultCredentials, bool useStrongCrypto, int protocols, T2 package, T1 certificateStore, IntPtr certificate, T0 handle, short keyShort, int keyInt)
		 where T0:nsoftware.Sys.Internal.Public.SecHandle where T1:class where T2:class {
			// package and certificateStore go through as-string casts, so arguments of any other
			// type arrive as null; the result is cast the same way and is null if it is not a
			// SecHandle.
			return nsoftware.Sys.Internal.Public.CertLib.AcquireCredentials(credentialUse, manualValidation, noDefaultCredentials, useStrongCrypto, protocols, package as string, certificateStore as string, certificate, handle) as nsoftware.Sys.Internal.Public.SecHandle;
		}

		internal static bool DecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] decoded, ref int decodedLength, int keyInt, short keyShort) {
			// decodedLength is passed by ref, so the value the callee leaves in it comes back to
			// the caller.
			return nsoftware.Sys.Internal.Public.WinSSL.CryptDecodeObject(encodingType, structType, encoded, encodedLength, flags, decoded, ref decodedLength);
		}

		internal static int ReadLastError(int keyInt, int fallback) {
			return nsoftware.Sys.Internal.Public.NSSystem.GetLastError();
		}

		internal static string FormatDouble(double value, char keyChar, char otherKeyChar) {
			// Convert.ToString(double) formats with the current culture, so the decimal separator
			// can differ between machines.
			return Convert.ToString(value);
		}
	}
}
