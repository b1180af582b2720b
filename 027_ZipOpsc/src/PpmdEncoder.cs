/*
 * Writes a two-byte header holding the model order and memory size, builds a PpmdModel, and drives
 * it over the bit writer. Output is drained into the caller's buffer. Mode 0 writes the header,
 * creates the model and then runs the same step as mode 3, which moves to mode 2 when the model
 * returns 1. Mode 1 makes sure the header and model exist, makes one last model call, drains and
 * moves to mode 2.
 */
using FenreNix;

namespace ZipOpsc
{
    using System;
	
    internal sealed class PpmdEncoder : CodecBase
    {
        internal sealed class PpmdState
        {
            internal byte[] buffer;
            internal ushort flags;
        }
        internal sealed class CoderHolder
        {
            internal ZipArchive coder;
        }
        private bool headerWritten;
        private int modelOrder;
        private ZipHelpers.ModelParams parameters;
        public PpmdEncoder(int order, int memorySize) : base()
        {
            this.parameters = new ZipHelpers.ModelParams();
            this.headerWritten = false;
            this.modelOrder = 16;
            int defaultSize = 64;
            this.parameters.r = defaultSize;
            this.modelOrder = order;
            int size = memorySize;
            this.parameters.r = size;
            this.bits = new BitWriter();
            this.mode = 0;
            this.totalBytes = 0L;
            this.buffer = new byte[65535];
            this.state = 0;
            this.phase = 0;
            this.Reset();
		
		}
        public override int Encode(byte[] data, int offset, int count)
        {
            int header;
            int status;
            int read;
            try
            {
                int currentMode = this.mode;
                bool flag;
                switch (currentMode)
                {
                    case 0:
                    {
                        // order minus one goes in the low four bits and memory size minus one from
                        // bit 4 upward, cut to 16 bits and written low byte first. For example,
                        // order 6 and size 16 give 5 | 15<<4 = 245, written as 245 and then 0. An
                        // order above 16 spills into the size bits.
                        header = 65535 & (this.modelOrder - 1 | this.parameters.r - 1 << 4);
                        this.bits.WriteBits(header & 255, 8);
                        this.bits.WriteBits(header >> 8 & 255, 8);
                        this.parameters.b = new PpmdModel(this.modelOrder, this.parameters.r);
                        // A false result from d(0L) is raised as ZipException 153.
                        flag = this.parameters.b.d(0L);
                        if (!flag)
                        {
                            throw new ZipException(153, "Memory allocation for PPMd failed!");
                        }
                        this.mode = 3;
                        break;
                    }
                    case 3:
                    {
                        break;
                    }
                    case 1:
                    {
                        // headerWritten becomes true only after a pass through mode 0 or 3, so
                        // mode 1 on a fresh encoder still writes the header first. If no earlier
                        // pass made a model, it is created here.
                        flag = this.headerWritten;
                        if (!flag)
                        {
                            header = 65535 & (this.modelOrder - 1 | this.parameters.r - 1 << 4);
                            this.bits.WriteBits(header & 255, 8);
                            this.bits.WriteBits(header >> 8 & 255, 8);
                        }
                        flag = this.parameters.b != null;
                        if (!flag)
                        {
                            this.parameters.b = new PpmdModel(this.modelOrder, this.parameters.r);
                            flag = this.parameters.b.d(0L);
                            if (!flag)
                            {
                                throw new ZipException(153, "Memory allocation for PPMd failed!");
                            }
                        }
                        this.parameters.b.A(new PpmdModel.ModelContext(), this.bits);
                        read = this.ReadCounted(data, offset, count);
                        this.mode = 2;
                        this.headerWritten = false;
                        return read;
                    }
                    default:
                    {
                        return 0;
                    }
                }
                // This point is reached only from modes 0 and 3. The model's status decides the
                // switch to mode 2, and the bytes drained through ReadCounted are added to
                // totalBytes.
                this.headerWritten = true;
                status = this.parameters.b.A(new PpmdModel.ModelContext(this), this.bits);
                read = this.ReadCounted(data, offset, count);
                flag = status == 1;
                if (flag)
                {
                    this.mode = 2;
                }
                return read;
            }
            catch (Exception)
            {
                // Every failure, including the ZipException 153 thrown above, is replaced by
                // ZipException 101, so callers never see code 153.
                throw new ZipException(101, "Error encoding data.");
            }
		
		}
	}
}
