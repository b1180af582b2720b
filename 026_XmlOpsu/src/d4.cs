/*
 * Provides ICryptoTransform implementations for several block ciphers on one mode-and-padding
 * framework. CipherTransformBase checks bounds, trims TransformBlock input to whole blocks for
 * modes other than CFB and OFB, and routes each call to the ECB, CBC, OFB or CFB routine.
 * EncryptTransformBase and DecryptTransformBase implement those routines on a shared block buffer
 * and add padding or unpadding in TransformFinalBlock. Each concrete class builds its key material
 * once in its constructor and supplies one method that transforms block in place: 16 bytes for
 * AesEncryptor and AesDecryptor, 8 bytes for the rest. feedback carries chaining state across
 * TransformBlock calls and is reset to the IV after each TransformFinalBlock when an IV was given.
 */
using System;
using System.ComponentModel.Design;
using System.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;
/// <summary>
/// Holds the shared state and the public entry points. The two subclasses fill in the mode routines
/// and the final-block handling for each direction.
/// </summary>
internal abstract class CipherTransformBase : ICryptoTransform
{
	protected bool canReuse;
	protected bool canTransformMultiple;
	protected int inputBlockSize;
	protected int outputBlockSize;
	protected byte[] block;
	protected byte[] feedback;
	protected CipherMode cipherMode;
	protected PaddingMode paddingMode;
	protected bool disposed;
	/// <summary>
	/// Assigned only when an IV is given, and both final-block methods test it for null before
	/// restoring feedback from it.
	/// </summary>
	protected byte[] initialFeedback;
	protected CipherTransformBase(byte[] iv, int inputSize, int outputSize, CipherMode mode, PaddingMode padding)
	{
		canReuse=false;
		canTransformMultiple=false;
		inputBlockSize=0;
		outputBlockSize=0;
		block=null;
		feedback=null;
		cipherMode=CipherMode.ECB;
		paddingMode=PaddingMode.None;
		disposed=false;
		inputBlockSize=inputSize;
		outputBlockSize=outputSize;
		cipherMode=mode;
		paddingMode=padding;
		if (iv!=null)
		{
			feedback=(byte[])iv.Clone();
			initialFeedback=(byte[])iv.Clone();
		}
		else
		{
			feedback=null;
		}
		// Allocated once per instance and reused for every block, so concurrent calls on one
		// instance would overwrite each other's data.
		block=new byte[inputBlockSize];
	}
	public virtual bool IsReusable()
	{
		return canReuse;
	}
	public virtual bool SupportsMultipleBlocks()
	{
		return canTransformMultiple;
	}
	public virtual int GetInputBlockSize()
	{
		return inputBlockSize;
	}
	public virtual int GetOutputBlockSize()
	{
		return outputBlockSize;
	}
	bool ICryptoTransform.CanReuseTransform
	{
		get
		{
			return this.IsReusable();
		}
	}
	bool ICryptoTransform.CanTransformMultipleBlocks
	{
		get
		{
			return this.SupportsMultipleBlocks();
		}
	}
	int ICryptoTransform.InputBlockSize
	{
		get
		{
			return this.GetInputBlockSize();
		}
	}
	int ICryptoTransform.OutputBlockSize
	{
		get
		{
			return this.GetOutputBlockSize();
		}
	}
	protected abstract void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
	protected abstract void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
	protected abstract void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
	protected abstract void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
	public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
	protected virtual void ReleaseResources(bool disposing)
	{
		if (disposed)
		{
			return;
		}
		disposed=true;
	}
	~CipherTransformBase()
	{
		ReleaseResources(false);
	}
	public void Dispose()
	{
		ReleaseResources(true);
	}
	/// <summary>
	/// With 8-byte ciphers, 20 bytes in ECB or CBC are cut to 16 and 16 is returned, while in CFB
	/// or OFB all 20 are processed and 20 is returned.
	/// </summary>
	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		bool flag=inputOffset+inputCount <= inputBuffer.Length;
		if (!flag)
		{
			throw new Exception("Input offset and length combination goes beyond bounds of array.");
		}
		flag=outputOffset+inputCount <= outputBuffer.Length;
		if (!flag)
		{
			throw new Exception("Output offset and length combination goes beyond bounds of array.");
		}
		flag=(cipherMode!=CipherMode.CFB && cipherMode!=CipherMode.OFB);
		if (flag)
		{
			inputCount/=inputBlockSize;
			inputCount*=inputBlockSize;
		}
		return this.DispatchByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}
	/// <summary>
	/// TransformBlock passes the returned count to its caller. TransformFinalBlock ignores it and
	/// sizes its result from its own count.
	/// </summary>
	public int DispatchByMode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		bool flag=cipherMode==CipherMode.ECB;
		if (flag)
		{
			this.ProcessEcb(input, inputOffset, count, output, outputOffset);
			return count;
		}
		flag=cipherMode==CipherMode.CBC;
		if (flag)
		{
			this.ProcessCbc(input, inputOffset, count, output, outputOffset);
			return count;
		}
		flag=cipherMode==CipherMode.OFB;
		if (flag)
		{
			this.ProcessOfb(input, inputOffset, count, output, outputOffset);
			return count;
		}
		flag=cipherMode==CipherMode.CFB;
		if (flag)
		{
			this.ProcessCfb(input, inputOffset, count, output, outputOffset);
		}
		return count;
	}
}
internal abstract class EncryptTransformBase : CipherTransformBase
{
	protected EncryptTransformBase(byte[] iv, int inputSize, int outputSize, CipherMode mode, PaddingMode padding) : base(iv, inputSize, outputSize, mode, padding)
	{
	}
	protected abstract void EncryptBlock();
	protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		while (count > 0)
		{
			Array.Copy(input, inputOffset, block, 0, inputBlockSize);
			inputOffset+=inputBlockSize;
			this.EncryptBlock();
			Array.Copy(block, 0, output, outputOffset, inputBlockSize);
			outputOffset+=inputBlockSize;
			count-=inputBlockSize;
		}
	}
	/// <summary>
	/// For two 8-byte blocks with IV V: block = V, then E(V xor P1) = C1 stays in block, then E(C1
	/// xor P2) = C2 is output and copied into feedback, so a later call chains from C2.
	/// </summary>
	protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		Array.Copy(feedback, 0, block, 0, inputBlockSize);
		while (count > 0)
		{
			for (int i=0; i < inputBlockSize; i++)
			{
				block[i]^=input[inputOffset++];
			}
			this.EncryptBlock();
			Array.Copy(block, 0, output, outputOffset, inputBlockSize);
			outputOffset+=inputBlockSize;
			count-=inputBlockSize;
		}
		Array.Copy(block, 0, feedback, 0, inputBlockSize);
	}
	/// <summary>
	/// Keystream comes from encrypting block over and over, starting from feedback, and the final
	/// state is saved so that a later call continues the same keystream.
	/// </summary>
	protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		Array.Copy(feedback, 0, block, 0, inputBlockSize);
		while (count > 0)
		{
			this.EncryptBlock();
			int num=Math.Min(count, inputBlockSize);
			for (int i=0; i < num; i++)
			{
				output[outputOffset++]=(byte)((int)block[i] ^ (int)input[inputOffset++]);
				count--;
			}
		}
		Array.Copy(block, 0, feedback, 0, inputBlockSize);
	}
	/// <summary>
	/// Each encryption runs over the previous ciphertext held in block, and only Math.Min(count,
	/// blockSize) bytes are used per round, so the input length need not be a multiple of the block
	/// size.
	/// </summary>
	protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		Array.Copy(feedback, 0, block, 0, inputBlockSize);
		while (count > 0)
		{
			this.EncryptBlock();
			int num=Math.Min(count, inputBlockSize);
			for (int i=0; i < num; i++)
			{
				byte b=(byte)((int)block[i] ^ (int)input[inputOffset++]);
				block[i]=b;
				output[outputOffset++]=b;
				count--;
			}
		}
		Array.Copy(block, 0, feedback, 0, inputBlockSize);
	}
	/// <summary>
	/// After the dispatch, feedback is reset from initialFeedback, so TransformBlock calls for the
	/// next message start from the IV.
	/// </summary>
	public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		bool flag=inputOffset+inputCount <= inputBuffer.Length;
		if (!flag)
		{
			throw new Exception("Offset and length combination goes beyond bounds of array.");
		}
		int num=inputCount%inputBlockSize;
		flag=(cipherMode!=CipherMode.CFB && cipherMode!=CipherMode.OFB);
		if (flag)
		{
			flag=(num > 0 && paddingMode==PaddingMode.None);
			if (flag)
			{
				throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
			}
			flag=(paddingMode!=PaddingMode.None);
			if (flag)
			{
				// With 16-byte blocks and 13 bytes left, num is 13 and num2 is 16 - 13 = 3. With 0
				// bytes left, num2 is a full 16 unless padding is Zeros, which adds none.
				int num2=(num==0 && paddingMode==PaddingMode.Zeros) ? 0 : inputBlockSize-num;
				flag=(num2 > 0);
				if (flag)
				{
					byte[] array=new byte[inputCount+num2];
					Array.Copy(inputBuffer, inputOffset, array, 0, inputCount);
					byte b=0;
					PaddingMode padding=paddingMode;
					// Only PKCS7 fills the pad with its length (3 bytes of 0x03 in the example above);
					// every other mode leaves b at zero, and ANSI X9.23 and ISO 10126 end with the length.
					if (padding != PaddingMode.PKCS7)
					{
						if (padding==PaddingMode.Zeros)
						{
							b=0;
						}
					}
					else
					{
						b=(byte)num2;
					}
					for (int i=inputCount; i < inputCount+num2; i++)
					{
						array[i]=b;
					}
					if (padding == PaddingMode.ANSIX923 || padding == PaddingMode.ISO10126)
					{
						array[inputCount + num2 - 1] = (byte)num2;
					}
					// Switching to the padded copy leaves the caller's buffer untouched, and the
					// offset drops to 0 because the copy starts at index 0.
					inputBuffer=array;
					inputOffset=0;
					inputCount+=num2;
				}
			}
		}
		byte[] array2=new byte[inputCount];
		this.DispatchByMode(inputBuffer, inputOffset, inputCount, array2, 0);
		if (initialFeedback!=null)
		{
			feedback=(byte[])initialFeedback.Clone();
		}
		return array2;
	}
}
/// <summary>
/// AesCore.a fills the 64-entry keySchedule from the key, and its return value is stored in rounds.
/// Both are passed to AesCore.b for every 16-byte block.
/// </summary>
internal class AesEncryptor : EncryptTransformBase
{
	private uint[] keySchedule;
	private int rounds;
	internal AesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
	{
		keySchedule=new uint[64];
		rounds=10;
		rounds=AesCore.a(key, keySchedule, new uint[64]);
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void EncryptBlock()
	{
		AesCore.b(block, keySchedule, rounds);
	}
}
/// <summary>
/// The concrete decryptors route DecryptBlock for CFB and OFB to the same call their encryptor
/// uses. These modes only XOR a keystream with the data, and that keystream must match on both
/// sides.
/// </summary>
internal abstract class DecryptTransformBase : CipherTransformBase
{
	protected DecryptTransformBase(byte[] iv, int inputSize, int outputSize, CipherMode mode, PaddingMode padding) : base(iv, inputSize, outputSize, mode, padding)
	{
	}
	protected abstract void DecryptBlock();
	protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		while (count > 0)
		{
			Array.Copy(input, inputOffset, block, 0, inputBlockSize);
			inputOffset+=inputBlockSize;
			this.DecryptBlock();
			Array.Copy(block, 0, output, outputOffset, inputBlockSize);
			outputOffset+=inputBlockSize;
			count-=inputBlockSize;
		}
	}
	/// <summary>
	/// feedback takes each ciphertext block as it is consumed, so after the loop it holds the last
	/// ciphertext block, which is also what the encryptor leaves there for the same data.
	/// </summary>
	protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		while (count > 0)
		{
			Array.Copy(input, inputOffset, block, 0, inputBlockSize);
			this.DecryptBlock();
			for (int i=0; i < inputBlockSize; i++)
			{
				block[i]^=feedback[i];
				feedback[i]=input[inputOffset++];
			}
			Array.Copy(block, 0, output, outputOffset, inputBlockSize);
			outputOffset+=inputBlockSize;
			count-=inputBlockSize;
		}
	}
	protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		Array.Copy(feedback, 0, block, 0, inputBlockSize);
		while (count > 0)
		{
			this.DecryptBlock();
			int num=Math.Min(count, inputBlockSize);
			for (int i=0; i < num; i++)
			{
				output[outputOffset++]=(byte)((int)block[i] ^ (int)input[inputOffset++]);
				count--;
			}
		}
		Array.Copy(block, 0, feedback, 0, inputBlockSize);
	}
	/// <summary>
	/// The ciphertext bytes, not the plaintext, are stored back into block, so block matches the
	/// encryptor's CFB state round after round.
	/// </summary>
	protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
	{
		Array.Copy(feedback, 0, block, 0, inputBlockSize);
		while (count > 0)
		{
			this.DecryptBlock();
			int num=Math.Min(count, inputBlockSize);
			for (int i=0; i < num; i++)
			{
				byte b=(byte)((int)block[i] ^ (int)input[inputOffset]);
				block[i]=input[inputOffset++];
				output[outputOffset++]=b;
				count--;
			}
		}
		Array.Copy(block, 0, feedback, 0, inputBlockSize);
	}
	/// <summary>
	/// feedback is restored before the padding is checked, so the reset still happens when the
	/// check below throws.
	/// </summary>
	public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		bool flag=inputOffset+inputCount <= inputBuffer.Length;
		if (!flag)
		{
			throw new Exception("Offset and length combination goes beyond bounds of array.");
		}
		flag=(cipherMode!=CipherMode.CFB && cipherMode!=CipherMode.OFB);
		if (flag)
		{
			flag=(inputCount%inputBlockSize!=0);
			if (flag)
			{
				throw new Exception("Length must be a multiple of InputBlockSize.");
			}
		}
		byte[] array=new byte[inputCount];
		this.DispatchByMode(inputBuffer, inputOffset, inputCount, array, 0);
		if (initialFeedback!=null)
		{
			feedback=(byte[])initialFeedback.Clone();
		}
		flag=(cipherMode!=CipherMode.CFB && cipherMode!=CipherMode.OFB);
		if (flag)
		{
			// num is the number of bytes to drop from the end; it stays 0 for None and for any
			// padding mode not handled below.
			int num=0;
			switch (paddingMode)
			{
			case PaddingMode.PKCS7:
			case PaddingMode.ANSIX923:
			case PaddingMode.ISO10126:
				// The last byte is trusted as the pad length without checking the other pad
				// bytes; a value above the length triggers the exception below.
				num= array.Length > 0 ? (int)array[array.Length-1] : 0;
				break;
			default:
				if (paddingMode==PaddingMode.Zeros)
				{
					// Scans back from the end while the bytes are zero, so a result ending 41 42
					// 00 00 gives num 2. The bound on array.Length makes an all-zero result come
					// back empty.
					while (num < array.Length && array[array.Length-(1+num)]==0)
					{
						num++;
					}
				}
				break;
			}
			// The pad byte can be up to 255, so a 16-byte result ending in 0xC8 (200) throws here
			// instead of producing a negative array length.
			flag=(num > array.Length);
			if (flag)
			{
				throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
			}
			flag=(num > 0);
			if (flag)
			{
				byte[] array2=new byte[array.Length-num];
				Array.Copy(array, 0, array2, 0, array2.Length);
				array=array2;
			}
		}
		return array;
	}
}
/// <summary>
/// The array it keeps depends on the mode. For CFB and OFB it keeps the array AesCore.a fills as
/// its second argument, as AesEncryptor does, and DecryptBlock calls AesCore.b. For the other modes
/// it keeps the array filled as the third argument, and DecryptBlock calls the AesCore.a block
/// overload.
/// </summary>
internal class AesDecryptor : DecryptTransformBase
{
	private uint[] keySchedule;
	private int rounds;
	internal AesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
	{
		keySchedule=new uint[64];
		rounds=10;
		if (cipherMode==CipherMode.CFB || cipherMode==CipherMode.OFB)
		{
			rounds=AesCore.a(key, keySchedule, new uint[64]);
		}
		else
		{
			rounds=AesCore.a(key, new uint[64], keySchedule);
		}
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void DecryptBlock()
	{
		if (cipherMode==CipherMode.CFB || cipherMode==CipherMode.OFB)
		{
			AesCore.b(block, keySchedule, rounds);
			return;
		}
		AesCore.a(block, keySchedule, rounds);
	}
}
/// <summary>
/// Uses an 8-byte block and a 32-entry schedule filled by DesCore.a from the key at offset 0.
/// DesCore.b is applied to every block.
/// </summary>
internal class DesEncryptor : EncryptTransformBase
{
	private uint[] keySchedule;
	internal DesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
	{
		keySchedule=new uint[32];
		DesCore.a(key, 0, keySchedule);
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void EncryptBlock()
	{
		DesCore.b(block, keySchedule);
	}
}
/// <summary>
/// Builds the same schedule as DesEncryptor for every mode. Only DecryptBlock differs, calling
/// DesCore.b for CFB and OFB and DesCore.a for the other modes.
/// </summary>
internal class DesDecryptor : DecryptTransformBase
{
	private uint[] keySchedule;
	internal DesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
	{
		keySchedule=new uint[32];
		DesCore.a(key, 0, keySchedule);
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void DecryptBlock()
	{
		if (cipherMode==CipherMode.CFB || cipherMode==CipherMode.OFB)
		{
			DesCore.b(block, keySchedule);
			return;
		}
		DesCore.a(block, keySchedule);
	}
}
internal partial class EightByteEncryptor : EncryptTransformBase
{
	/// <summary>
	/// expandedKey is set once from EightByteCore.b(key) and reused by every block call on this
	/// instance.
	/// </summary>
	internal EightByteEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
	{
		expandedKey=EightByteCore.b(key);
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void EncryptBlock()
	{
		EightByteCore.b(block, expandedKey);
	}
}
internal partial class EightByteDecryptor : DecryptTransformBase
{
	internal EightByteDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
	{
		if (cipherMode==CipherMode.CFB || cipherMode==CipherMode.OFB)
		{
			expandedKey=EightByteCore.b(key);
		}
		else
		{
			expandedKey=EightByteCore.b(key);
		}
		canReuse=true;
		canTransformMultiple=true;
	}
	/// <summary>
	/// CFB and OFB use EightByteCore.b, the same call EightByteEncryptor makes; the other modes use
	/// EightByteCore.a. Both calls use the one expandedKey.
	/// </summary>
	protected override void DecryptBlock()
	{
		if (cipherMode==CipherMode.CFB || cipherMode==CipherMode.OFB)
		{
			EightByteCore.b(block, expandedKey);
			return;
		}
		EightByteCore.a(block, expandedKey);
	}
}
/// <summary>
/// DesCore.a is called at key offsets 0 and 8, and at 16 only for a 24-byte key. Any other length
/// makes thirdKeys the same array as firstKeys, so a 16-byte key gives matching first and third
/// schedules.
/// </summary>
internal class TripleDesEncryptor : EncryptTransformBase
{
	private uint[] firstKeys;
	private uint[] secondKeys;
	private uint[] thirdKeys;
	internal TripleDesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
	{
		firstKeys=new uint[32];
		secondKeys=new uint[32];
		thirdKeys=new uint[32];
		DesCore.a(key, 0, firstKeys);
		DesCore.a(key, 8, secondKeys);
		if (key.Length==24)
		{
			thirdKeys=new uint[32];
			DesCore.a(key, 16, thirdKeys);
		}
		else
		{
			thirdKeys=firstKeys;
		}
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void EncryptBlock()
	{
		TripleDesCore2.b(block, firstKeys, secondKeys, thirdKeys);
	}
}
/// <summary>
/// Builds its schedules exactly as TripleDesEncryptor does. DecryptBlock uses TripleDesCore2.b, the
/// encryptor's call, for CFB and OFB, and TripleDesCore2.a for the other modes.
/// </summary>
internal class TripleDesDecryptor : DecryptTransformBase
{
	private uint[] firstKeys;
	private uint[] secondKeys;
	private uint[] thirdKeys;
	internal TripleDesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
	{
		firstKeys=new uint[32];
		secondKeys=new uint[32];
		thirdKeys=new uint[32];
		DesCore.a(key, 0, firstKeys);
		DesCore.a(key, 8, secondKeys);
		if (key.Length==24)
		{
			thirdKeys=new uint[32];
			DesCore.a(key, 16, thirdKeys);
		}
		else
		{
			thirdKeys=firstKeys;
		}
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void DecryptBlock()
	{
		if (cipherMode==CipherMode.CFB || cipherMode==CipherMode.OFB)
		{
			TripleDesCore2.b(block, firstKeys, secondKeys, thirdKeys);
			return;
		}
		TripleDesCore2.a(block, firstKeys, secondKeys, thirdKeys);
	}
}
