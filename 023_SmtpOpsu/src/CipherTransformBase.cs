/*
 * Implements ICryptoTransform as an abstract block transform: subclasses supply the per-mode
 * kernels, while this base checks buffer bounds, trims input to whole blocks and dispatches by
 * CipherMode. State carried between TransformBlock calls lives in the protected fields. Started
 * sends all later input straight to TransformDirect, FirstBlock chooses between the two OFB or CFB
 * kernels, and ShiftBuffer with BufferedLength holds input kept back in CTS mode. Dispose and the
 * finalizer only set the disposed flag.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	internal abstract class CipherTransformBase : ICryptoTransform, IDisposable
	{
		protected bool Reusable;

		protected bool MultipleBlocks;

		protected int InputBlock;

		protected int OutputBlock;

		protected byte[] InputBuffer;

		protected byte[] KeyBytes;

		protected CipherMode Mode;

		protected PaddingMode Padding;

		protected bool Started;

		protected byte[] ShiftBuffer;

		protected int BufferedLength;

		protected bool FirstBlock;

		private ContentTypeEncoder.FlagHolder disposed;

		public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);

		protected abstract void TransformEcb(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);

		protected abstract void TransformCbc(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);

		protected abstract void TransformOfbNext(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);

		protected abstract void TransformOfbFirst(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);

		protected abstract void TransformCfbNext(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);

		protected abstract void TransformCfbFirst(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);

		protected abstract void TransformDirect(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset);

		protected abstract byte[] TransformFinal(byte[] input, int inputOffset, int inputCount);

		protected CipherTransformBase(byte[] key, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
		{
			this.disposed = new ContentTypeEncoder.FlagHolder();
			this.disposed.IsSet = false;
			this.Reusable = false;
			this.MultipleBlocks = false;
			this.Started = false;
			this.InputBlock = inputBlockSize;
			this.OutputBlock = outputBlockSize;
			this.Mode = mode;
			this.Padding = padding;
			// A null key stays null instead of going through CloneValue.
			this.KeyBytes = key != null ? (byte[])DsaComponentsKey.CloneValue<Array>(key, 154, 220) : null;
			this.InputBuffer = new byte[this.InputBlock];
			// Two blocks of room, because TransformCtsBlocks keeps BufferedLength at or below 2 *
			// InputBlock, so the bytes it keeps back always fit.
			this.ShiftBuffer = new byte[this.InputBlock * 2];
			this.BufferedLength = 0;
			this.FirstBlock = true;
		}

		public virtual bool GetReusable()
		{
			return this.Reusable;
		}

		public virtual bool GetMultipleBlocks()
		{
			return this.MultipleBlocks;
		}

		public virtual int GetInputBlockSize()
		{
			return this.InputBlock;
		}

		public virtual int GetOutputBlockSize()
		{
			return this.OutputBlock;
		}

		/// <summary>
		/// The ICryptoTransform properties defer to the virtual Get methods, so overriding a getter
		/// also changes the property.
		/// </summary>
		public virtual bool CanReuseTransform
		{
			get
			{
				return this.GetReusable();
			}
		}

		public virtual bool CanTransformMultipleBlocks
		{
			get
			{
				return this.GetMultipleBlocks();
			}
		}

		public virtual int InputBlockSize
		{
			get
			{
				return this.GetInputBlockSize();
			}
		}

		public virtual int OutputBlockSize
		{
			get
			{
				return this.GetOutputBlockSize();
			}
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed.IsSet)
			{
				this.disposed.IsSet = true;
			}
		}

		~CipherTransformBase()
		{
			this.Dispose2(false);
		}

		public void Dispose()
		{
			this.Dispose2(true);
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Bounds are checked against the caller's full count, before it is trimmed to whole
			// blocks.
			if (inputOffset + inputCount > inputBuffer.Length)
			{
				throw new Exception("Input offset and length combination goes beyond bounds of array.");
			}
			if (outputOffset + inputCount > outputBuffer.Length)
			{
				throw new Exception("Output offset and length combination goes beyond bounds of array.");
			}
			// Once Started is set, every call goes to TransformDirect with no trimming and reports
			// the full count as processed.
			if (this.Started)
			{
				this.TransformDirect(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				return inputCount;
			}
			if (this.Mode != CipherMode.CFB && this.Mode != CipherMode.OFB)
			{
				// Modes other than CFB and OFB take whole blocks only: with InputBlock 16, a count
				// of 40 becomes 32, and 32 is what gets returned, leaving the last 8 bytes for the
				// caller to pass again.
				inputCount = inputCount / this.InputBlock * this.InputBlock;
			}
			return this.TransformByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		}

		/// <summary>
		/// Returns the count it was given for every mode but CTS; a mode not listed transforms
		/// nothing and still returns inputCount.
		/// </summary>
		public int TransformByMode(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (this.Mode == CipherMode.ECB)
			{
				this.TransformEcb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (this.Mode == CipherMode.CBC)
			{
				this.TransformCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (this.Mode == CipherMode.OFB)
			{
				// FirstBlock chooses between the two OFB kernels, and the same flag chooses
				// between the CFB kernels below.
				if (this.FirstBlock)
				{
					this.TransformOfbNext(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
				else
				{
					this.TransformOfbFirst(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
			}
			else if (this.Mode == CipherMode.CFB)
			{
				if (this.FirstBlock)
				{
					this.TransformCfbNext(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
				else
				{
					this.TransformCfbFirst(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				}
			}
			else if (this.Mode == CipherMode.CTS)
			{
				return this.TransformCtsBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			return inputCount;
		}

		/// <summary>
		/// Runs CTS input through the CBC kernel while keeping back the tail: blocks are emitted
		/// only while more than two blocks would remain, so after any emit between one and two
		/// blocks stay in ShiftBuffer for the final block. The return value is the number of bytes
		/// transformed, not the number accepted.
		/// </summary>
		protected int TransformCtsBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			int processed = 0;
			// Example with InputBlock 16, nothing buffered and 48 bytes in: 48 > 32 gives
			// processed 16, then 32 > 32 fails, so 16 bytes are transformed and 32 are kept.
			while (this.BufferedLength + inputCount - processed > 2 * this.InputBlock)
			{
				processed += this.InputBlock;
			}
			if (processed > 0)
			{
				// The kept bytes go first so the cipher sees the stream in order; the part of the
				// combined array past processed becomes the new ShiftBuffer content.
				byte[] combined = new byte[this.BufferedLength + inputCount];
				ElGamalParameters.CopyBytes<Array, Array>(this.ShiftBuffer, 0, combined, 0, this.BufferedLength, 294, 'Ň');
				ElGamalParameters.CopyBytes<Array, Array>(inputBuffer, inputOffset, combined, this.BufferedLength, inputCount, 186, 'Û');
				this.TransformCbc(combined, 0, processed, outputBuffer, outputOffset);
				this.BufferedLength = combined.Length - processed;
				ElGamalParameters.CopyBytes<Array, Array>(combined, processed, this.ShiftBuffer, 0, this.BufferedLength, 641, 'ˠ');
			}
			else
			{
				// Too little input to emit anything: it is only appended to the buffer, and 0 is
				// returned.
				ElGamalParameters.CopyBytes<Array, Array>(inputBuffer, inputOffset, this.ShiftBuffer, this.BufferedLength, inputCount, 999, 'Ά');
				this.BufferedLength += inputCount;
			}
			return processed;
		}
	}
}
