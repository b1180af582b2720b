using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// Shared ICryptoTransform base: checks bounds, trims to whole blocks and dispatches on the
	/// cipher mode. Subclasses supply the per-mode work over workBlock, which holds one input
	/// block.
	/// </summary>
	internal abstract class SymmetricTransformBase : ICryptoTransform, IDisposable
	{
		protected bool canTransformMultipleBlocks;
		protected bool canReuseTransform;
		protected int inputBlockSize;
		protected int outputBlockSize;
		protected byte[] workBlock;
		protected byte[] iv;
		protected byte[] startIv;
		protected CipherMode mode = CipherMode.ECB;
		protected PaddingMode padding = PaddingMode.None;
		private bool disposed;

		protected SymmetricTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
		{
			this.inputBlockSize = inputBlockSize;
			this.outputBlockSize = outputBlockSize;
			this.mode = mode;
			this.padding = padding;
			// The IV is copied, because the CBC, OFB and CFB paths overwrite it with chaining
			// state after each call. A null IV is kept as null, and any non-ECB mode will then
			// fail when it copies from it.
			this.iv = iv != null ? (byte[])iv.Clone() : null;
			startIv = iv != null ? (byte[])iv.Clone() : null;
			workBlock = new byte[this.inputBlockSize];
		}

		public virtual bool QueryMultipleBlocks()
		{
			return canTransformMultipleBlocks;
		}

		public virtual bool QueryReuse()
		{
			return canReuseTransform;
		}

		public virtual int QueryInputBlockSize()
		{
			return inputBlockSize;
		}

		public virtual int QueryOutputBlockSize()
		{
			return outputBlockSize;
		}

		public virtual bool CanTransformMultipleBlocks
		{
			get { return QueryMultipleBlocks(); }
		}

		public virtual bool CanReuseTransform
		{
			get { return QueryReuse(); }
		}

		public virtual int InputBlockSize
		{
			get { return QueryInputBlockSize(); }
		}

		public virtual int OutputBlockSize
		{
			get { return QueryOutputBlockSize(); }
		}

		/// <summary>
		/// Only sets a flag; there are no resources to free, and key material is not cleared.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
			}
		}

		~SymmetricTransformBase()
		{
			Dispose2(false);
		}

		public void Dispose()
		{
			Dispose2(true);
		}

		protected abstract void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

		protected abstract void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

		protected abstract void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

		protected abstract void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

		public abstract byte[] TransformFinalBlock(byte[] input, int inputOffset, int count);

		public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			// Only the end is checked; a negative offset or count is not rejected here.
			if (inputOffset + count > input.Length)
			{
				throw new Exception("Input offset and length combination goes beyond bounds of array.");
			}
			if (outputOffset + count > output.Length)
			{
				throw new Exception("Output offset and length combination goes beyond bounds of array.");
			}
			// ECB and CBC handle only whole blocks, so the count is rounded down. For example, 37
			// bytes with 16-byte blocks becomes 32, and the return value tells the caller how many
			// bytes were used.
			if (mode != CipherMode.CFB && mode != CipherMode.OFB)
			{
				count = count / inputBlockSize * inputBlockSize;
			}
			return TransformByMode(input, inputOffset, count, output, outputOffset);
		}

		/// <summary>
		/// A mode other than ECB, CBC, OFB or CFB does nothing, but still reports count as done.
		/// </summary>
		public int TransformByMode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
		{
			if (mode == CipherMode.ECB)
			{
				ProcessEcb(input, inputOffset, count, output, outputOffset);
			}
			else if (mode == CipherMode.CBC)
			{
				ProcessCbc(input, inputOffset, count, output, outputOffset);
			}
			else if (mode == CipherMode.OFB)
			{
				ProcessOfb(input, inputOffset, count, output, outputOffset);
			}
			else if (mode == CipherMode.CFB)
			{
				ProcessCfb(input, inputOffset, count, output, outputOffset);
			}
			return count;
		}

		/// <summary>
		/// Returns default(DateTime) unless keyA XOR keyB equals 120.
		/// </summary>
		internal static DateTime ParseDate<T0, T1>(T0 text, string[] formats, T1 provider, DateTimeStyles styles, char keyA, char keyB) where T0 : class where T1 : IFormatProvider
		{
			if ((keyA ^ keyB) != 120)
			{
				return default(DateTime);
			}
			return DateTime.ParseExact((string)(object)text, formats, provider, styles);
		}

		/// <summary>
		/// Returns null unless keyA XOR keyB equals 16.
		/// </summary>
		internal static NameObjectCollectionBase.KeysCollection GetKeys<T0>(T0 collection, char keyA, short keyB) where T0 : NameObjectCollectionBase
		{
			if ((keyA ^ keyB) != 16)
			{
				return null;
			}
			return collection.Keys;
		}
	}
}
