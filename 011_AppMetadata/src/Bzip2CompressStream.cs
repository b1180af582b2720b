/*
 * Encodes input bytes with a Bzip2Encoder and counts the encoded output. ProcessBuffer is driven
 * by Phase: it creates the encoder on first use and feeds it every byte left in the window set
 * through the base class's SetInput, or, when Phase is 1, runs the encoder's cW step once. The
 * instance passes itself to the encoder as its IBlockSink argument. WriteBlock forwards each block
 * to the sink set by SetOutputSink and adds the block length to TotalBytes.
 */
namespace App.Metadata
{
    /// <summary>
    /// Compression stream that encodes data with the bzip2 algorithm.
    /// </summary>
    internal sealed class Bzip2CompressStream : CompressionStream, IBzip2Writer, IBlockSink
    {
        #region instance variables
        /// <summary>
        /// Passed unchanged to every Bzip2Encoder created here; the constructor always overwrites
        /// this default.
        /// </summary>
        private int blockSize = 16;
        private Bzip2Encoder encoder = null;
        private IBlockSink sink = null;
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="blockSize"></param>
        public Bzip2CompressStream(int blockSize)
        {
            // Codec must be assigned before ResetState, because ResetState calls Codec.cS().
            this.blockSize = blockSize;
            Phase = 0;
            Codec = new BitStream();
            ResetState();
        }

        /// <summary>
        /// Encodes the pending input according to the current phase.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int ProcessBuffer(byte[] buffer, int offset, int count)
        {
            int flag;
            try
            {
                int state = Phase;
                switch (state)
                {
                    case 0:
                        {
                            Phase = 3;
                            // Phase 0 moves to 3 and falls through to the input loop below. The
                            // encoder's size argument is count, or 4096 when count is 0 or
                            // negative: ProcessBuffer(buf, 0, 0) creates the encoder with 4096.
                            encoder = new Bzip2Encoder(null, blockSize, this, (count > 0) ? count : 4096);
                            break;
                        }
                    case 3:
                        {
                            break;
                        }
                    // Reached after MarkStarted. It creates the encoder if no input was ever
                    // processed, runs cW once and moves to Phase 2, where later calls return 0
                    // without doing anything.
                    case 1:
                        {
                            if (encoder == null)
                            {
                                encoder = new Bzip2Encoder(null, blockSize, this, (count > 0) ? count : 4096);
                            }
                            encoder.cW();
                            Phase = 2;
                            flag = 0;
                            return flag;
                        }
                    default:
                        {
                            flag = 0;
                            return flag;
                        }
                }
                // Bytes come from InputBuffer between InputOffset and InputEnd, not from this
                // method's arguments. ReadInputByte returns -1 once that window is used up, which
                // ends the loop.
                if (!IsInputExhausted())
                {
                    while (true)
                    {
                        int num = ReadInputByte();
                        if (num == -1)
                        {
                            break;
                        }
                        encoder.Nb(num);
                    }
                }
                flag = 0;
            }
            catch (System.Exception)
            {
                // Any exception raised while encoding is replaced by an ArchiveException with code
                // 104. Every path that returns gives 0.
                throw new ArchiveException(104, "Error encoding data.");
            }
            return flag;
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetOutputSink(IBlockSink value)
        {
            sink = value;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="array1"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public void WriteBlock(byte[] array1, int index, int count)
        {
            // Sink errors are passed on to the caller; the bytes are counted only once they are
            // written.
            if (sink != null)
            {
                sink.WriteBlock(array1, index, count);
            }
            TotalBytes += count;
        }
    }
}
