/*
 * Decrypting side of block-cipher chaining on top of CipherTransformBase. A subclass supplies
 * ProcessBlock, which transforms the shared Register buffer in place, and the mode methods here
 * wrap it as ECB, CBC, OFB, 8-bit OFB, CFB or a whole-buffer direct mode. CBC, OFB and CFB carry
 * chaining state in Iv from one call to the next. TransformFinalBlock routes the last data one of
 * three ways: direct mode; ciphertext stealing through FinalizeCts, which reuses ProcessCbc with a
 * temporarily replaced Iv; or TransformData followed by padding removal and a reset of Iv from the
 * copy kept at construction.
 */
using System;
using Microsoft.VisualBasic;
using System.Runtime.InteropServices;
namespace AS2Connector34y
{
    using System.IO;
    using System.Net;
    using System.Security;
    using sl = System.Security.Cryptography;
    using MelmeTro.As2connectorOps;
	internal abstract class BlockCipherTransform : CipherTransformBase
	{
		/// <summary>
		/// Round count for the subclass's cipher; RijndaelTransform sets it from the value
		/// ExpandKey returns.
		/// </summary>
		internal int Rounds;
		internal uint[] EncryptKeys;
		internal uint[] DecryptKeys;
		internal byte[] Block;
		internal uint[] TempKeys;
		internal ushort[] ShortWords;
		internal int[] Indexes;
		// The starting IV, put back in Iv after a final block so the next message starts the chain again.
		private byte[] initialIv;
		internal Rc4RandomGenerator Key;
		internal int Length;
		internal uint[] Tail;
		internal uint[] Chain;
		internal uint[] Mask;
		internal uint[] Scratch;

		/// <summary>
		/// Must transform the current contents of Register in place; every mode method below reads
		/// its result back out of Register.
		/// </summary>
		protected abstract void ProcessBlock();

		protected BlockCipherTransform(byte[] iv, Int32 inputBlockLength, Int32 outputBlockLength, sl.CipherMode mode, sl.PaddingMode padding) :
			base(iv, inputBlockLength, outputBlockLength, mode, padding)
		{
			// Cloned so later writes to the caller's array leave the restart value untouched; a
			// null iv stays null, and TransformFinalBlock then sets Iv to null.
			initialIv = (iv != null) ? (byte[])iv.Clone() : null;
		}

		/// <summary>
		/// Each block is handled on its own, with no chaining state. The loop steps by whole
		/// blocks, and TransformFinalBlock rejects ECB lengths that are not a multiple of
		/// InputBlockLength.
		/// </summary>
		protected override void ProcessEcb(byte[] input, Int32 inputOffset, Int32 count, byte[] output, Int32 outputOffset)
		{
			while (count > 0)
			{
				GetTaskCommand.I<System.Array, System.Array>(input, inputOffset, this.Register, 0, InputBlockLength, 'ń', 'Ž');
				inputOffset += InputBlockLength;
				ProcessBlock();
				GetTaskCommand.I<System.Array, System.Array>(this.Register, 0, output, outputOffset, InputBlockLength, 'Ǵ', 'Ǎ');
				outputOffset += InputBlockLength;
				count -= InputBlockLength;
			}
		}

		/// <summary>
		/// CBC decryption: each block's ProcessBlock output is XORed with Iv, which holds the
		/// previous ciphertext block. inputOffset moves only inside the XOR loop, so each Iv byte
		/// is read before it is replaced by the matching ciphertext byte, and the offset ends on
		/// the next block.
		/// </summary>
		protected override void ProcessCbc(byte[] input, Int32 inputOffset, Int32 count, byte[] output, Int32 outputOffset)
		{
			while (count > 0)
			{
				GetTaskCommand.I<System.Array, System.Array>(input, inputOffset, this.Register, 0, InputBlockLength, 'Ë', 'ò');
				ProcessBlock();
				for (Int32 index = 0; index < InputBlockLength; index++)
				{
					this.Register[index] ^= Iv[index];
					Iv[index] = input[inputOffset++];
				}
				GetTaskCommand.I<System.Array, System.Array>(this.Register, 0, output, outputOffset, InputBlockLength, 'Ʊ', 'ƈ');
				outputOffset += InputBlockLength;
				count -= InputBlockLength;
			}
		}

		/// <summary>
		/// Output feedback: Register is run through ProcessBlock again on each pass, and its bytes
		/// are XORed with input as a keystream, so the same code serves both directions.
		/// </summary>
		protected override void ProcessOfb(byte[] input, Int32 inputOffset, Int32 count, byte[] output, Int32 outputOffset)
		{
			GetTaskCommand.I<System.Array, System.Array>(Iv, 0, this.Register, 0, InputBlockLength, 'Ȉ', 'ȱ');
			while (count > 0)
			{
				ProcessBlock();
				Int32 chunk = CheckLicense.MinOf(count, InputBlockLength, 'ˍ', 761);
				Int32 index = 0;
				while (index < chunk)
				{
					output[outputOffset++] = (byte) (this.Register[index] ^ input[inputOffset++]);
					index++;
					count--;
				}
			}
			// Saving the whole final Register into Iv lets a following call continue the chain
			// from it.
			System.Array.Copy(this.Register, 0, Iv, 0, InputBlockLength);
		}

		/// <summary>
		/// Byte-wide feedback: one ProcessBlock call per byte, with only Register[0] used as
		/// keystream; saved keeps the register as it was before ProcessBlock.
		/// </summary>
		protected override void ProcessOfb8(byte[] input, Int32 inputOffset, Int32 count, byte[] output, Int32 outputOffset)
		{
			GetTaskCommand.I<System.Array, System.Array>(Iv, 0, this.Register, 0, InputBlockLength, '΄', 'ν');
			byte[] saved = new byte[InputBlockLength];
			while (count > 0)
			{
				GetTaskCommand.I<System.Array, System.Array>(this.Register, 0, saved, 0, InputBlockLength, '\u0014', '-');
				ProcessBlock();
				output[outputOffset++] = (byte) (this.Register[0] ^ input[inputOffset++]);
				count--;
				// The keystream byte is kept in the last register slot, where it feeds the next
				// ProcessBlock.
				this.Register[InputBlockLength - 1] = this.Register[0];
				GetTaskCommand.I<System.Array, System.Array>(saved, 1, this.Register, 0, InputBlockLength - 1, 'ʌ', 'ʵ');
			}
			System.Array.Copy(this.Register, 0, Iv, 0, InputBlockLength);
		}

		/// <summary>
		/// Cipher feedback in the decrypting direction: each output byte is Register XOR input, and
		/// the input byte then replaces that Register byte so the ciphertext feeds the next
		/// ProcessBlock.
		/// </summary>
		protected override void ProcessCfb(byte[] input, Int32 inputOffset, Int32 count, byte[] output, Int32 outputOffset)
		{
			GetTaskCommand.I<System.Array, System.Array>(Iv, 0, this.Register, 0, InputBlockLength, 'Λ', '\u03A2');
			while (count > 0)
			{
				ProcessBlock();
				Int32 chunk = CheckLicense.MinOf(count, InputBlockLength, '<', 8);
				Int32 index = 0;
				while (index < chunk)
				{
					// value must be computed before Register[index] is overwritten; in the other
					// order the XOR would be the input byte with itself, which is zero.
					Byte value = (Byte) (this.Register[index] ^ input[inputOffset]);
					this.Register[index] = input[inputOffset++];
					output[outputOffset++] = value;
					index++;
					count--;
				}
			}
			System.Array.Copy(this.Register, 0, Iv, 0, InputBlockLength);
		}

		/// <summary>
		/// Treats all count bytes as one unit: Register is reallocated whenever its length differs
		/// from count, and it keeps that length afterwards.
		/// </summary>
		protected override void ProcessDirect(byte[] input, Int32 inputOffset, Int32 count, byte[] output, Int32 outputOffset)
		{
			if ((this.Register == null) || (this.Register.Length != count))
			{
				this.Register = new byte[count];
			}
			GetTaskCommand.I<System.Array, System.Array>(input, inputOffset, this.Register, 0, count, '̮', '̗');
			ProcessBlock();
			System.Array.Copy(this.Register, 0, output, outputOffset, count);
		}

		/// <summary>
		/// Ciphertext stealing on the CBC decrypt path: written counts the bytes TransformCts put
		/// into head, and the PendingCount bytes left in PendingBuffer are decoded here. Example
		/// with 16-byte blocks and PendingCount 20: the result is written + 16 + 4 bytes long.
		/// </summary>
		protected override byte[] FinalizeCts(byte[] input, Int32 inputOffset, Int32 count)
		{
			byte[] head = new byte[count];
			Int32 written = this.TransformCts(input, inputOffset, count, head, 0);
			// The check comes after TransformCts, so PendingCount already reflects the data just
			// passed in.
			if (PendingCount <= InputBlockLength)
			{
				throw new System.Exception("CTS require the cipher text to be longer than one block.");
			}
			byte[] savedIv = new byte[InputBlockLength];
			GetTaskCommand.I<System.Array, System.Array>(Iv, 0, savedIv, 0, InputBlockLength, 'Ⱦ', 'ȇ');
			GetTaskCommand.I<System.Array, System.Array>(PendingBuffer, InputBlockLength, Iv, 0, PendingCount - InputBlockLength, 'ˠ', '˙');
			// With the 4-byte tail of the example, Iv[4..15] become zero, so the XOR inside
			// ProcessCbc leaves lastPlain[4..15] exactly as ProcessBlock produced them; those 12
			// bytes are the stolen ciphertext the previous block needs.
			for (Int32 index = PendingCount - InputBlockLength; index < InputBlockLength; index++)
			{
				Iv[index] = 0;
			}
			byte[] lastPlain = new byte[InputBlockLength];
			ProcessCbc(PendingBuffer, 0, InputBlockLength, lastPlain, 0);
			// ProcessCbc replaced Iv with the pending block, so the saved chaining value is put
			// back before the second decryption.
			GetTaskCommand.I<System.Array, System.Array>(savedIv, 0, Iv, 0, InputBlockLength, 'ϯ', 'ϖ');
			byte[] block = new byte[InputBlockLength];
			GetTaskCommand.I<System.Array, System.Array>(PendingBuffer, InputBlockLength, block, 0, PendingCount - InputBlockLength, 'g', '^');
			GetTaskCommand.I<System.Array, System.Array>(lastPlain, PendingCount - InputBlockLength, block, PendingCount - InputBlockLength, 2 * InputBlockLength - PendingCount, 'ǿ', 'ǆ');
			byte[] previousPlain = new byte[InputBlockLength];
			ProcessCbc(block, 0, InputBlockLength, previousPlain, 0);
			// Output order: head, then the full previous plaintext block, then only the first
			// PendingCount - InputBlockLength bytes of lastPlain.
			byte[] result = new byte[written + PendingCount];
			GetTaskCommand.I<System.Array, System.Array>(head, 0, result, 0, written, 'Ī', 'ē');
			GetTaskCommand.I<System.Array, System.Array>(previousPlain, 0, result, written, previousPlain.Length, 'ſ', 'ņ');
			System.Array.Copy(lastPlain, 0, result, written + previousPlain.Length, PendingCount - InputBlockLength);
			return result;
		}

/// <summary>
/// Of the three routes, only the TransformData route resets Iv, so only there does the next message
/// restart from the constructor's IV.
/// </summary>
public override byte[] TransformFinalBlock(byte[] input, Int32 inputOffset, Int32 count)
{
	if (inputOffset + count > input.Length)
	{
		throw new System.Exception("Offset and length combination goes beyond bounds of array.");
	}
	byte[] result = null;
	if (DirectMode)
	{
		byte[] direct = new byte[count];
		ProcessDirect(input, inputOffset, count, direct, 0);
		result = direct;
	}
	else
	{
		if (CipherModeValue == sl.CipherMode.CTS)
		{
			result = FinalizeCts(input, inputOffset, count);
		}
		else
		{
			if (CipherModeValue != sl.CipherMode.CFB && CipherModeValue != sl.CipherMode.OFB)
			{
				// CFB and OFB are exempt because they handle a partial last block; for the other
				// modes, 20 bytes with 16-byte blocks throws here, before any decryption.
				if (count % InputBlockLength != 0)
				{
					throw new System.Exception("Length must be a multiple of InputBlockSize.");
				}
			}
			byte[] plain = new byte[count];
			this.TransformData(input, inputOffset, count, plain, 0);
			// The reset comes after TransformData so this message's chain still uses the running
			// Iv; a fresh clone keeps later chaining writes away from initialIv.
			Iv = (initialIv != null) ? (byte[])initialIv.Clone() : null;
			if (CipherModeValue != sl.CipherMode.CFB && CipherModeValue != sl.CipherMode.OFB)
			{
				Int32 padding = 0;
				// Padding modes not listed here, such as None, leave padding at 0, so nothing is
				// trimmed.
				switch (PaddingValue)
				{
					case sl.PaddingMode.PKCS7:
					case sl.PaddingMode.ANSIX923:
					case sl.PaddingMode.ISO10126:
						// The last plaintext byte is the pad length in all three schemes; an empty
						// plain gives 0, which IsPaddingWellFormed rejects, so an empty final
						// block throws.
						padding = (plain.Length > 0 ? plain[plain.Length - 1] : 0);
						if (!IsPaddingWellFormed(plain, padding))
						{
							throw new sl.CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
						}
						break;
					// Every trailing zero byte is stripped: a plain ending in 41 00 00 loses two
					// bytes, and an all-zero plain becomes empty.
					case sl.PaddingMode.Zeros:
						while (plain.Length > padding && (plain[plain.Length - (1 + padding)] == 0))
						{
							padding++;
						}
						break;
				}
				if (padding > plain.Length)
				{
					throw new sl.CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
				}
				// Example: PKCS7 with plain ending 03 03 03 gives padding 3 and keeps all but
				// those three bytes.
				if (padding > 0)
				{
					byte[] trimmed = new byte[plain.Length - padding];
					GetTaskCommand.I<System.Array, System.Array>(plain, 0, trimmed, 0, trimmed.Length, 'ß', 'æ');
					plain = trimmed;
				}
			}
			result = plain;
		}
	}
	return result;
}

        /// <summary>
        /// Requires a pad length from 1 to InputBlockLength and no longer than plain. For PKCS7 and
        /// ANSIX923, it also folds XOR comparisons of the bytes before the last into invalid;
        /// ISO10126 filler is random, so only the length is checked there. The loop runs limit - 1
        /// times whatever the padding value, and inPadding masks out the bytes beyond the pad.
        /// </summary>
        private bool IsPaddingWellFormed(byte[] plain, Int32 padding)
        {
            Int32 invalid = (padding < 1 || padding > InputBlockLength || padding > plain.Length) ? 1 : 0;
            if (PaddingValue != sl.PaddingMode.ISO10126)
            {
                // PKCS7 pad bytes repeat the length, while ANSIX923 pad bytes are zero; index
                // starts at 1 because the last byte is the length itself.
                byte expected = PaddingValue == sl.PaddingMode.PKCS7 ? (byte)padding : (byte)0;
                Int32 limit = Math.Min(InputBlockLength, plain.Length);
                for (Int32 index = 1; index < limit; index++)
                {
                    Int32 inPadding = index < padding ? 1 : 0;
                    invalid |= inPadding & (plain[plain.Length - 1 - index] ^ expected);
                }
            }
            return invalid == 0;
        }

        internal static System.Net.WebRequest CreateRequest<T0>(T0 uri, char selector, Int16 seed)
where T0 : System.Uri
        {
            // T0 is constrained to Uri, so the cast always succeeds.
            return System.Net.WebRequest.Create((System.Uri)uri);
        }

        internal static string PtrToString(System.IntPtr pointer, Int16 selector, char seed)
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(pointer);
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields; the struct holds a single
        /// TypedArrayList&lt;string&gt;.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct CachedValue
        {
            internal TypedArrayList<string> Value;
        }
    }
}
