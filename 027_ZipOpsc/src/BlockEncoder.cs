/*
 * Feeds the base coder's input bytes one at a time into a match finder and forwards bytes handed
 * to WriteBytes to an optional chained writer. Encode branches on mode. Mode 0 creates the finder,
 * switches to mode 3 and then feeds input the same way mode 3 does. Mode 1 creates the finder if
 * it is missing, calls X on it and moves to mode 2. Any other mode does nothing. Every exception
 * becomes ZipException 104.
 */
using FenreNix;

namespace ZipOpsc
{
    using System;
	
    internal sealed class BlockEncoder : CodecBase, IChainedWriter, IBufferWriter
    {
        internal sealed class HuffmanTables
        {
            internal uint[] Values;
            internal uint[] Codes;
            internal byte[] Lengths;
        }
        private int level;
        private MatchFinder matchFinder;
        private qT.EncoderHolder holder;
        public BlockEncoder(int level) : base()
        {
            // The chained writer starts as null until ChainWriter supplies one.
            object nextWriter = default(object);
            this.holder = new qT.EncoderHolder();
            this.level = 16;
            this.matchFinder = null;
            nextWriter = null;
            this.holder.M = (IBufferWriter)nextWriter;
            this.level = level;
            this.mode = 0;
            this.bits = new BitWriter();
            this.Reset();
		
		}
        public override int Encode(byte[] data, int offset, int count)
        {
            int value;
            try
            {
                int currentMode = this.mode;
                bool flag;
                switch (currentMode)
                {
                    case 0:
                    {
                        this.mode = 3;
                        // The finder is sized from the count of the first call, and a count of
                        // zero or less gives 4096.
                        this.matchFinder = new MatchFinder(null, this.level, this, count > 0 ? count : 4096);
                        break;
                    }
                    case 3:
                    {
                        break;
                    }
                    case 1:
                    {
                        flag = this.matchFinder != null;
                        if (!flag)
                        {
                            this.matchFinder = new MatchFinder(null, this.level, this, count > 0 ? count : 4096);
                        }
                        this.matchFinder.X();
                        this.mode = 2;
                        return 0;
                    }
                    default:
                    {
                        return 0;
                    }
                }
                // The loop is skipped only when both the input and the bit writer are empty.
                // Otherwise a -1 from ReadByte ends it.
                flag = this.IsInputEmpty();
                if (!flag)
                {
                    while ((value = this.ReadByte()) != -1)
                    {
                        this.matchFinder.F(value);
                    }
                }
            }
            catch (Exception)
            {
                throw new ZipException(104, "Error encoding data.");
            }
            // Every path returns 0, and the data array is never written here.
            return 0;
		
		}
        public void ChainWriter(IBufferWriter writer)
        {
            BlockEncoder self = this;
            object next = writer;
            self.holder.M = (IBufferWriter)next;
		
		}
        /// <summary>
        /// Counts bytes even with no chained writer; a failing downstream writer's error is passed
        /// on to the caller.
        /// </summary>
        public void WriteBytes(byte[] data, int offset, int count)
        {
            bool hasWriter = this.holder.M != null;
            if (hasWriter)
            {
                this.holder.M.WriteBytes(data, offset, count);
            }
            this.totalBytes += count;
		
		}
	}
}
