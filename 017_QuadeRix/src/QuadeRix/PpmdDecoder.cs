/*
 * Decodes PPMd data over repeated Decode calls. The first call builds the model from a header
 * value, and later calls hand BitInput and OutputWindow to the model until it returns 1. Decode
 * returns true on reaching state 7 and false otherwise. ProtocolException 130 becomes a false
 * result, other ProtocolExceptions pass through, and any other exception becomes error 101.
 */
using System;
namespace QuadeRix
{
    /// <summary>
    /// Drives a PPMd model through a small state machine held in State: idle reads the header and
    /// builds the model, ready decodes, 7 means finished, 14 means a reset is pending.
    /// </summary>
    internal sealed class PpmdDecoder : DecoderBase
    {
        protected internal const int StateIdle = 0;
        protected internal const int StateReady = 1;
        protected internal const int StateFinished = 2;
        protected internal const int MaxOrderBits = 16;
        protected internal const int StateRetry = 1;
        protected internal const int MaxAllocSize = 256;
        protected internal const int StateReset = 14;
        private ArchiveCompressor.StateHolder holder;
        private long memoryLimit = 0L;

        public PpmdDecoder(long limit)
        {
            this.memoryLimit = limit;
        }

        protected internal override bool Decode()
        {
            try
            {
                int state = this.State;
                // A pending reset calls the model with 0, then with the input and window, and
                // leaves the decoder in state 7.
                if (state == StateReset)
                {
                    this.holder.State.T(0);
                    this.holder.State.T(this.BitInput, this.OutputWindow);
                    this.State = 7;
                    return true;
                }

                if (state == 7)
                {
                    return false;
                }

                if (state != StateIdle && state != StateReady)
                {
                    throw new ProtocolException(199, "End of case statement!");
                }

                if (state == StateIdle)
                {
                    // The header packs order minus 1 in its low 4 bits and allocation size minus 1
                    // in the next 8. Example: 0xA5 gives order 6 and size 11.
                    int header = this.BitInput.D(MaxOrderBits);
                    int order = (header & 15) + 1;
                    int allocSize = (header >> 4 & 255) + 1;
                    // A low nibble of 0 gives order 1, which is rejected.
                    if (order < 2 || order > MaxOrderBits)
                    {
                        throw new ProtocolException(101, "Bad model order.");
                    }

                    if (allocSize < 1 || allocSize > MaxAllocSize)
                    {
                        throw new ProtocolException(101, "Bad allocation size.");
                    }

                    this.holder.State = new PpmdModel(order, allocSize);
                    // The model's A call gets memoryLimit minus 2; a false result raises error
                    // 153.
                    if (!this.holder.State.A(this.memoryLimit - 2L))
                    {
                        throw new ProtocolException(153, "Memory allocation for PPMd failed!");
                    }

                    this.State = StateReady;
                }

                // A result of 1 moves to state 7 and returns true; anything else keeps the state
                // and returns false.
                switch (this.holder.State.T(this.BitInput, this.OutputWindow))
                {
                    case 1:
                        this.State = 7;
                        return true;
                    default:
                        return false;
                }
            }
            catch (ProtocolException ex)
            {
                if (ex.GetErrorCode() == 130)
                {
                    return false;
                }

                throw;
            }
            catch (Exception)
            {
                throw new ProtocolException(101, "Error decoding compressed data.");
            }
        }

        /// <summary>
        /// Only marks the reset; the work happens on the next Decode call.
        /// </summary>
        public override void Reset()
        {
            this.State = StateReset;
        }
    }
}
