using System;
using System.IO;
using SharpCompress.Compressors.PPMd;

namespace QuadeRix
{
	/// <summary>
	/// The PPMd (variant I, revision 1) model that PpmdEncodeStream encodes with: the model order
	/// and the memory size in MB. The coding itself is SharpCompress's PPMd coder.
	/// </summary>
	internal sealed class NHb
	{
		private int order;
		private int memorySize;
		private MemoryStream output = new MemoryStream();
		private PpmdStream coder;

		internal NHb(int order, int memorySize)
		{
			this.order = order;
			this.memorySize = memorySize;
		}

		/// <summary>
		/// Allocates the model; false when its memory cannot be had.
		/// </summary>
		internal bool Allocate(long reserved)
		{
			try
			{
				coder = new PpmdStream(new PpmdProperties(memorySize << 20, order), output, true);
				return true;
			}
			catch (OutOfMemoryException)
			{
				return false;
			}
		}

		/// <summary>
		/// Encodes all the input that the stream of input holds and writes the coded bytes to bits.
		/// An input without a stream ends the coding: the model is flushed and 1 comes back, else 0.
		/// </summary>
		internal int Encode(Do input, OutputBuffer bits)
		{
			int status = 0;
			if (input.Source == null)
			{
				coder.Dispose();
				status = 1;
			}
			else
			{
				CompressorBase source = input.Source;
				coder.Write(source.input, source.inputPos, source.inputEnd - source.inputPos);
				source.inputPos = source.inputEnd;
			}
			byte[] coded = output.ToArray();
			for (int index = 0; index < coded.Length; index++)
			{
				bits.WriteBits(coded[index], 8);
			}
			output.SetLength(0);
			return status;
		}

		/// <summary>
		/// The input of one coding step: the encoder stream whose input is taken, or none to end.
		/// </summary>
		internal sealed class Do
		{
			internal CompressorBase Source;

			internal Do()
			{
			}

			internal Do(CompressorBase source)
			{
				Source = source;
			}
		}
	}
}
