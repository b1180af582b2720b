/*
 * Holds the state and the ICryptoTransform surface shared by the cipher transforms here: block
 * sizes, mode, padding, the chaining value cy and the working block cx. TransformBlock checks
 * bounds and trims to whole blocks where the mode needs it. ProcessBlocks then dispatches on cz to
 * the subclass's TransformEcb, TransformCbc, TransformOfb or TransformCfb, and those call
 * EncryptBlock on cx. This constructor clears ct and cu, and the cipher subclasses here set both
 * to true in their own constructors afterwards.
 */
using System;
using System.Security.Cryptography;

namespace shared30v
{
	internal abstract partial class CipherTransformBase : ICryptoTransform, IDisposable
	{
		protected CipherTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
		{
			ct = false;
			cu = false;
			cv = 0;
			cw = 0;
			cx = null;
			cy = null;
			cz = CipherMode.ECB;
			dc = PaddingMode.None;
			dj = false;
			cv = inputBlockSize;
			cw = outputBlockSize;
			cz = mode;
			dc = padding;
			// cy is null when no IV is given. The ECB loops never read it, but the CBC, OFB and
			// CFB loops in the subclasses do.
			cy = ((iv != null) ? (byte[])DiffHelper.K(iv, 17, 41) : null);
			// cx is the single working block of cv bytes that EncryptBlock acts on, reused for
			// every block.
			cx = new byte[cv];
		}

		public virtual bool QueryCanTransformMultipleBlocks()
		{
			return ct;
		}

		public virtual bool QueryCanReuseTransform()
		{
			return cu;
		}

		public virtual int QueryInputBlockSize()
		{
			return cv;
		}

		public virtual int QueryOutputBlockSize()
		{
			return cw;
		}

		/// <summary>
		/// These properties go through the virtual Query methods, so a subclass can change a value
		/// by overriding either one.
		/// </summary>
		public virtual bool CanTransformMultipleBlocks
		{
			get
			{
				return QueryCanTransformMultipleBlocks();
			}
		}

		public virtual bool CanReuseTransform
		{
			get
			{
				return QueryCanReuseTransform();
			}
		}

		public virtual int InputBlockSize
		{
			get
			{
				return QueryInputBlockSize();
			}
		}

		public virtual int OutputBlockSize
		{
			get
			{
				return QueryOutputBlockSize();
			}
		}

		/// <summary>
		/// Only records disposal in dj, and a second call returns at once. Both Dispose and the
		/// finalizer route here.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (dj)
			{
				return;
			}
			dj = true;
		}

		~CipherTransformBase()
		{
			Dispose2(false);
		}

		public void Dispose()
		{
			Dispose2(true);
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			// Only the end of each span is compared to the array length, and the output check uses
			// the count before the trim below.
			if (inputOffset + inputCount > inputBuffer.Length)
			{
				throw new Exception("Input offset and length combination goes beyond bounds of array.");
			}
			if (outputOffset + inputCount > outputBuffer.Length)
			{
				throw new Exception("Output offset and length combination goes beyond bounds of array.");
			}
			if (cz != CipherMode.CFB && cz != CipherMode.OFB)
			{
				// ECB and CBC work on whole blocks, so a trailing partial block is dropped. With
				// cv 8 and inputCount 20, 16 bytes are processed and 16 is returned, and the
				// caller must pass the other 4 bytes again.
				inputCount = (inputCount / cv) * cv;
			}
			return ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
		}

		/// <summary>
		/// Called by TransformBlock and by the subclasses' TransformFinalBlock. It does no bounds
		/// or length checks of its own, so ECB and CBC callers must pass whole blocks.
		/// </summary>
		public int ProcessBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (cz == CipherMode.ECB)
			{
				TransformEcb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (cz == CipherMode.CBC)
			{
				this.TransformCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (cz == CipherMode.OFB)
			{
				this.TransformOfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			else if (cz == CipherMode.CFB)
			{
				this.TransformCfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			return inputCount;
		}

		/// <summary>
		/// Returns what RegistryKey.GetValue yields, which is null when the key has no value by
		/// that name.
		/// </summary>
		internal static object GetRegistryValue(Microsoft.Win32.RegistryKey registryKey, string valueName, int token1, int token2)
		{
			return registryKey.GetValue(valueName);
		}
	}
}
