using System;

namespace SyleNia
{
    /// <summary>
    /// Decoding stage with states 0 (read header), 1 (decode), 14 (after OnStreamEndedEarly) and 7
    /// (finished, always returns false).
    /// </summary>
    internal sealed class IntLookupB : Inflater
    {
        protected internal const int StateIdle = 0;

        protected internal const int StateReady = 1;

        protected internal const int Mode = 2;

        protected internal const int HeaderBits = 16;

        protected internal const int StateNext = 1;

        protected internal const int MaxAllocationSize = 0x100;

        protected internal const int StateRestart = 14;

        // The ppmd object for decompressing
        private BlockHost model;

        internal static int[] Tables;

        private long size = 0;

        public IntLookupB(long size)
        {
            this.size = size;
        }

        protected internal override bool TryDecode()
        {
            try
            {
                switch (state)
                {
                    case 0:
                        // Example header 0x0125 gives order 6 (low 4 bits plus 1) and allocation
                        // 19 (bits 4 to 11 plus 1). A low nibble of 0 gives order 1, which is
                        // rejected.
                        var header = bitInput.ReadBits(HeaderBits);

                        var order = (header & 15) + 1;
                        var allocation = (header >> 4 & 0xff) + 1;

                        if (order < 2 || order > HeaderBits)
                            throw new SslChainException(101, "Bad model order.");

                        if (allocation < 1 || allocation > MaxAllocationSize)
                            throw new SslChainException(101, "Bad allocation size.");

                        model = new BlockHost(order, allocation);

                        if (!model.D(size - 2))
                            throw new SslChainException(153, "Memory allocation for PPMd failed!");

                        state = 1;
                        break;
                    case 1:
                        break;
                    case 7:
                        return false;
                    // start decompressing
                    case 14:
                        // Runs Q(0) and one more g pass, then moves to the finished state.
                        model.Q(0);
                        model.g(bitInput, outputWindow);

                        state = 7;
                        return true;
                    default:
                        throw new SslChainException(199, "End of case statement!");
                }

                var result = model.g(bitInput, outputWindow);
                // Only result 1 finishes. Every other result returns false and keeps state 1, so
                // the next call continues decoding.
                switch (result)
                {
                    case 2:
                        return false;
                    case 0:
                        return false;
                    case 1:
                        state = 7;
                        return true;
                    default:
                        return false;
                }
            }
            catch (SslChainException ex)
            {
                // Code 130 means out of input. State is unchanged and ReadBits consumed nothing,
                // so the step is retried once more input is set.
                if (ex.GetCode() == 130)
                    return false;

                throw ex;
            }
            catch (Exception)
            {
                // Any other exception is reported as code 101.
                throw new SslChainException(101, "Error decoding compressed data.");
            }
        }


        public override void OnStreamEndedEarly()
        {
            state = StateRestart;
        }
    }
}
