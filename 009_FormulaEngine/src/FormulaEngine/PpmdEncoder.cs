/*
 * Emits a two-byte parameter header followed by PPMd model output into the PendingBuffer Core,
 * then hands the pending bytes to the caller through ReadCompressed. State 0 writes the header and
 * builds the model before moving to 3. States 0 and 3 encode with a context bound to this encoder
 * and move to 2 when the model reports status 1. State 1 encodes with an empty context and always
 * ends in state 2.
 */
using System;
namespace FormulaEngine
{
	internal sealed class PpmdEncoder : CompressionEncoder
	{
		private PpmdModel model;
		private bool headerWritten = false;
		private int order = 16;
		private int memorySize = 64;
		public PpmdEncoder(int order, int memorySize)
		{
			this.order = order;
			this.memorySize = memorySize;
			this.Core = new PendingBuffer();
			this.State = 0;
			this.TotalBytes = 0L;
			this.SpareBuffer = new byte[65535];
			this.Phase = 0;
			this.OutputState = 0;
			this.Reset();
		}
		public override int Compress(byte[] buffer, int offset, int count)
		{
			int result;
			try
			{
				switch (this.State)
				{
				case 0:
				case 3:
				{
					if (this.State == 0)
					{
						// order - 1 fills the low 4 bits and memorySize - 1 the bits above.
						// Example: order 16 and memory 64 give 15 | 1008 = 1023, written as byte
						// 0xFF then 0x03.
						int num = 65535 & (this.order - 1 | (this.memorySize - 1 << 4));
						this.Core.WriteBits(num & 255, 8);
						this.Core.WriteBits(num >> 8 & 255, 8);
						this.model = new PpmdModel(this.order, this.memorySize);
						if (!this.model.ww(0L))
						{
							throw new ProcessingException(153, "Memory allocation for PPMd failed!");
						}
						this.State = 3;
					}
					this.headerWritten = true;
					PpmdModel.PpmdEncoderContext context = new PpmdModel.PpmdEncoderContext(this);
					int status = this.model.fk(context, this.Core);
					result = this.ReadCompressed(buffer, offset, count);
					if (status == 1)
					{
						this.State = 2;
					}
					break;
				}
				case 1:
					if (!this.headerWritten)
					{
						int num = 65535 & (this.order - 1 | (this.memorySize - 1 << 4));
						this.Core.WriteBits(num & 255, 8);
						this.Core.WriteBits(num >> 8 & 255, 8);
					}
					if (this.model == null)
					{
						this.model = new PpmdModel(this.order, this.memorySize);
						if (!this.model.ww(0L))
						{
							throw new ProcessingException(153, "Memory allocation for PPMd failed!");
						}
					}
					this.model.fk(new PpmdModel.PpmdEncoderContext(), this.Core);
					result = this.ReadCompressed(buffer, offset, count);
					this.State = 2;
					this.headerWritten = false;
					break;
				default:
					result = 0;
					break;
				}
			}
			catch (Exception)
			{
				// Every failure, including the 153 allocation error above, leaves as code 101.
				throw new ProcessingException(101, "Error encoding data.");
			}
			return result;
		}
	}
}
