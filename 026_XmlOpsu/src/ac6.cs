/*
 * Implements ICryptoTransform for block ciphers in ECB, CBC, OFB and CFB modes; the one concrete
 * class in the file is a 16-byte-block encryptor. The base class checks buffer bounds, trims ECB
 * and CBC input to whole blocks and sends each call to a per-mode routine. The encrypt and decrypt
 * bases implement those routines around one abstract call that transforms the shared block buffer
 * in place. Chaining state lives in feedback and carries over from one TransformBlock call to the
 * next. TransformFinalBlock pads before that same dispatch when encrypting, and strips padding
 * after it when decrypting.
 */
using System;
using System.ComponentModel.Design;
using System.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;
/// <summary>
/// Holds the state that the encrypt and decrypt subclasses share: block sizes, mode, padding and
/// the two working arrays that every mode routine reads and writes.
/// </summary>
internal abstract class AlternateCipherTransformBase : ICryptoTransform
{
	protected bool canReuse;
	protected bool canTransformMultiple;
	protected int inputBlockSize;
	protected int outputBlockSize;
	/// <summary>
	/// The single working buffer, sized to inputBlockSize; each mode routine loads data into it and
	/// the abstract block call transforms it in place, so between calls it holds chaining scratch,
	/// not output.
	/// </summary>
	protected byte[] block;
	/// <summary>
	/// Running chaining value that survives between TransformBlock calls; it is null when no IV was
	/// given, so the CBC, OFB and CFB routines, which Array.Copy from it, would throw and only ECB
	/// can run.
	/// </summary>
	protected byte[] feedback;
	protected CipherMode cipherMode;
	protected PaddingMode paddingMode;
	protected bool disposed;
	/// <summary>
	/// Separate copy of the IV that the encrypt path's TransformFinalBlock uses to restore feedback
	/// after each message.
	/// </summary>
	protected byte[] initialIv;
	protected AlternateCipherTransformBase(byte[] iv, int inputSize, int outputSize, CipherMode mode, PaddingMode padding)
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
		// The IV is cloned twice so that later writes to feedback change neither the caller's
		// array nor the saved initialIv.
		if (iv!=null)
		{
			feedback=(byte[])iv.Clone();
			initialIv=(byte[])iv.Clone();
		}
		else
		{
			feedback=null;
		}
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
	/// <summary>
	/// The interface members are explicit and forward to the virtual methods above, so subclasses
	/// change the reported values by overriding those methods or by setting canReuse and
	/// canTransformMultiple.
	/// </summary>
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
	/// <summary>
	/// The finalizer and Dispose both go through ReleaseResources, and the disposed flag makes any
	/// second call return at once.
	/// </summary>
	~AlternateCipherTransformBase()
	{
		ReleaseResources(false);
	}
	public void Dispose()
	{
		ReleaseResources(true);
	}
	/// <summary>
	/// For any mode other than CFB and OFB, only whole blocks are processed, and the method returns
	/// the byte count actually handled: 37 bytes with 16-byte blocks become 37/16*16 = 32, and the
	/// last 5 are left for the caller to pass again. CFB and OFB pass the full count because their
	/// routines handle a short final segment.
	/// </summary>
	public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		bool flag=inputOffset+inputCount <= inputBuffer.Length;
		if (!flag)
		{
			throw new Exception("Input offset and length combination goes beyond bounds of array.");
		}
		// This check uses the untrimmed count, so the output buffer must have room for all
		// inputCount bytes even when fewer are written.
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
	/// Returns count unchanged after running the routine for the current mode. The ECB and CBC
	/// routines assume count is a whole number of blocks, which TransformBlock's trimming and
	/// TransformFinalBlock's padding or exception provide.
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
/// <summary>
/// Implements the four mode routines for encryption. Each one advances its offsets as it goes and
/// leaves the last chaining value in feedback for the next call.
/// </summary>
internal abstract class AlternateEncryptTransformBase : AlternateCipherTransformBase
{
	protected AlternateEncryptTransformBase(byte[] iv, int inputSize, int outputSize, CipherMode mode, PaddingMode padding) : base(iv, inputSize, outputSize, mode, padding)
	{
	}
	protected abstract void EncryptBlock();
	/// <summary>
	/// Each block is copied in, transformed on its own and copied out, so ECB never touches
	/// feedback and needs no IV.
	/// </summary>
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
	/// block starts as the previous ciphertext, or the IV. XORing the plaintext into it and
	/// encrypting gives the next ciphertext, which stays in block as the chaining value for the
	/// following block and is saved to feedback at the end.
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
	/// Repeatedly encrypts block to make keystream and XORs it into the data. Plaintext never
	/// enters block. A short tail uses only Math.Min(count, blockSize) keystream bytes, so 20 bytes
	/// with 16-byte blocks take 16 and then 4.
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
	/// Works like OFB, except that each ciphertext byte is written back into block, so the next
	/// encryption runs over previous ciphertext. After a short tail, block mixes new ciphertext
	/// bytes with old keystream bytes, and feedback keeps that mix.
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
	/// For ECB and CBC it pads the remaining input and encrypts it into a new array. It then
	/// restores feedback from initialIv, so the next message starts from the IV again. CFB and OFB
	/// skip padding and accept any length.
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
				// A full pad block is added when the data already ends on a boundary, except with
				// Zeros, which adds nothing. With 16-byte blocks, 20 bytes give num=4 and 12 pad
				// bytes; 32 bytes give 16 pad bytes for PKCS7 but 0 for Zeros.
				int num2=(num==0 && paddingMode==PaddingMode.Zeros) ? 0 : inputBlockSize-num;
				flag=(num2 > 0);
				if (flag)
				{
					byte[] array=new byte[inputCount+num2];
					Array.Copy(inputBuffer, inputOffset, array, 0, inputCount);
					byte b=0;
					PaddingMode padding=paddingMode;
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
					// ANSI X9.23 and ISO 10126 keep the zero fill and overwrite only the last byte
					// with the pad length, so both produce the same bytes here.
					if (padding == PaddingMode.ANSIX923 || padding == PaddingMode.ISO10126)
					{
						array[inputCount + num2 - 1] = (byte)num2;
					}
					// Only the local reference moves to the padded copy, so the caller's array is
					// never written.
					inputBuffer=array;
					inputOffset=0;
					inputCount+=num2;
				}
			}
		}
		byte[] array2=new byte[inputCount];
		this.DispatchByMode(inputBuffer, inputOffset, inputCount, array2, 0);
		if (initialIv!=null)
		{
			feedback=(byte[])initialIv.Clone();
		}
		return array2;
	}
}
/// <summary>
/// Filled once by AlternateAesCore.a, the 64-entry keySchedule and the value that call returns,
/// kept in rounds, are passed to AlternateAesCore.b for every block.
/// </summary>
internal class AlternateAesEncryptor : AlternateEncryptTransformBase
{
	private uint[] keySchedule;
	private int rounds;
	internal AlternateAesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
	{
		keySchedule=new uint[64];
		rounds=10;
		rounds=AlternateAesCore.a(key, keySchedule, new uint[64]);
		canReuse=true;
		canTransformMultiple=true;
	}
	protected override void EncryptBlock()
	{
		AlternateAesCore.b(block, keySchedule, rounds);
	}
}
/// <summary>
/// Mirrors the encrypt routines. For OFB and CFB, decryption here only XORs a keystream with the
/// input, so a subclass's DecryptBlock must produce the same keystream the encryptor did.
/// </summary>
internal abstract class AlternateDecryptTransformBase : AlternateCipherTransformBase
{
	protected AlternateDecryptTransformBase(byte[] iv, int inputSize, int outputSize, CipherMode mode, PaddingMode padding) : base(iv, inputSize, outputSize, mode, padding)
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
	/// Each ciphertext block is decrypted and then XORed with feedback, which holds the previous
	/// ciphertext or the IV. Inside the loop, feedback takes that ciphertext block byte by byte,
	/// right after each position is used.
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
	/// The ciphertext byte, not the plaintext, goes back into block, keeping block identical to the
	/// encryptor's so both sides stay in step.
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
	/// Requires whole blocks for modes other than CFB and OFB, decrypts into a new array, then
	/// trims padding for those modes. CFB and OFB return every byte.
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
		flag=(cipherMode!=CipherMode.CFB && cipherMode!=CipherMode.OFB);
		if (flag)
		{
			int num=0;
			switch (paddingMode)
			{
			case PaddingMode.PKCS7:
			case PaddingMode.ANSIX923:
			case PaddingMode.ISO10126:
				// An empty result gives a pad length of 0 instead of reading index -1.
				num= array.Length > 0 ? (int)array[array.Length-1] : 0;
				break;
			default:
				if (paddingMode==PaddingMode.Zeros)
				{
					// Every trailing zero byte is removed, including any that belonged to the
					// data, and an all-zero result becomes empty.
					while (num < array.Length && array[array.Length-(1+num)]==0)
					{
						num++;
					}
				}
				break;
			}
			// A 16-byte result whose last byte is 0x20 (32) fails here, while a last byte of 0
			// removes nothing.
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
