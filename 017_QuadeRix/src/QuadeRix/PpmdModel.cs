using System;
using System.IO;
using SharpCompress.Compressors.PPMd;

namespace QuadeRix
{
	/// <summary>
	/// The PPMd (variant I, revision 1) model that PpmdEncodeStream and PpmdEncoder encode with and
	/// PpmdDecoder decodes with: the model order and the memory size in MB. The coding itself is
	/// SharpCompress's PPMd coder.
	/// </summary>
	internal sealed class PpmdModel
	{
		private int order;
		private int memorySize;
		private MemoryStream output = new MemoryStream();
		private PpmdStream coder;
		private long expected;
		private MemoryStream collected = new MemoryStream();
		private byte[] decoded;
		private int decodedIndex;

		internal PpmdModel(int order, int memorySize)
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
		internal int Encode(ModelContext input, OutputBuffer bits)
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
		/// Allocates the model; reserved is, for decoding, the count of coded bytes after the header.
		/// </summary>
		internal bool A(long reserved)
		{
			expected = reserved;
			return Allocate(reserved);
		}

		internal int A(ModelContext input, OutputBuffer bits)
		{
			return Encode(input, bits);
		}

		/// <summary>
		/// Restarts decoding: the input taken so far and the decoded bytes are dropped.
		/// </summary>
		internal void T(int reserved)
		{
			collected.SetLength(0);
			decoded = null;
			decodedIndex = 0;
		}

		/// <summary>
		/// Decodes: the input is taken as it comes; once all coded bytes are in, SharpCompress's
		/// PPMd coder decodes them and the result goes out through the window as it has room.
		/// 1 comes back once all of it is out, else 0.
		/// </summary>
		internal int T(CertificateSettings input, OutputWindow window)
		{
			if (decoded == null)
			{
				byte[] taken = new byte[input.E()];
				input.j();
				input.I(taken, 0, taken.Length);
				if (!Collect(taken))
				{
					return 0;
				}
			}
			int free = window.H();
			while (free-- > 0 && decodedIndex < decoded.Length)
			{
				window.S(decoded[decodedIndex++]);
			}
			return decodedIndex == decoded.Length ? 1 : 0;
		}

		/// <summary>Takes coded bytes; once all are in, decodes them and tells so.</summary>
		private bool Collect(byte[] taken)
		{
			collected.Write(taken, 0, taken.Length);
			if (collected.Length < expected)
			{
				return false;
			}
			MemoryStream result = new MemoryStream();
			using (PpmdStream decoder = new PpmdStream(new PpmdProperties(memorySize << 20, order), new MemoryStream(collected.ToArray()), false))
			{
				decoder.CopyTo(result);
			}
			decoded = result.ToArray();
			return true;
		}

		// The forms ZipOpsc's PpmdDecoder (027) calls, over FenreNix's bit input and window.
		internal bool d(long reserved) { return A(reserved); }
		internal void P(int reserved) { T(reserved); }

		internal int b(FenreNix.BitInput input, FenreNix.SlidingWindow window)
		{
			if (decoded == null)
			{
				byte[] taken = new byte[input.AvailableBytes()];
				input.SkipToByteBoundary();
				input.CopyBytes(taken, 0, taken.Length);
				if (!Collect(taken))
				{
					return 0;
				}
			}
			int free = window.FreeSpace();
			while (free-- > 0 && decodedIndex < decoded.Length)
			{
				window.WriteLiteral(decoded[decodedIndex++]);
			}
			return decodedIndex == decoded.Length ? 1 : 0;
		}

		/// <summary>
		/// The input of one coding step: the encoder stream whose input is taken, or none to end.
		/// </summary>
		internal sealed class ModelContext
		{
			internal CompressorBase Source;

			internal ModelContext()
			{
			}

			internal ModelContext(CompressorBase source)
			{
				Source = source;
			}
		}
	}
}
