/*
 * Decodes a PPMd-compressed stream as a state machine inside DecodeBlocks. State 0 reads a 16-bit
 * header, creates a PpmdModel and checks its allocation, then decoding runs through model.Nf.
 * State 7 marks the end, and OnUnexpectedEnd switches to state 14 for one last pass. Running out
 * of input (code 130) returns false, so the call can be repeated once more input arrives.
 */
using System;

namespace App.Metadata
{
    internal sealed class PpmdDecoder : InflaterBase
    {
        private PpmdModel model;
        /// <summary>
        /// Memory budget; two less than this value is passed to model.cN.
        /// </summary>
        private long memorySize = 0;
        public PpmdDecoder(long memorySize)
        {
            this.memorySize = memorySize;
        }
        protected internal override bool DecodeBlocks()
        {
            try
            {
                switch (state)
                {
                    case 0:
                        {
                            // The low 4 bits hold order - 1 and the next 8 bits hold allocation -
                            // 1. Example: header 0x0235 gives order 6 and allocation 36.
                            int header = bits.ReadBits(16);
                            if (header == -1)
                                throw new ArchiveException(130, "Out of input.");
                            int order = (header & 0xf) + 1;
                            int allocation = ((header >> 4) & 0xff) + 1;
                            // A low nibble of 0 gives order 1, which is rejected.
                            if (order < 2 || order > 16)
                                throw new ArchiveException(101, "Bad model order.");
                            if (allocation < 1 || allocation > 256)
                                throw new ArchiveException(101, "Bad allocation size.");
                            model = new PpmdModel(order, allocation);
                            if (!model.cN(this.memorySize - 2))
                            {
                                throw new ArchiveException(153, "Memory allocation for PPMd failed!");
                            }
                            state = 1;
                            // Leaving the switch starts decoding within this same call.
                            break;
                        }
                    case 1:
                        break;
                    // After OnUnexpectedEnd, cc(0) and one more Nf pass run, and state 7 is set.
                    case 14:
                        model.cc(0);
                        model.Nf(bits, window);
                        state = 7;
                        return true;
                    case 7:
                        return false;
                    default:
                        throw new ArchiveException(199, "End of case statement!");
                }
                int result = model.Nf(bits, window);
                // Only result 1 ends decoding; any other result returns false and keeps the state
                // for the next call.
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
            catch (ArchiveException ex)
            {
                // Code 130 means input ran out; returning false lets the caller supply more and
                // call again.
                if (ex.cu() == 130)
                    return false;
                throw ex;
            }
            catch (System.Exception)
            {
                // Any other runtime failure is reported as code 101.
                throw new ArchiveException(101, "Error decoding compressed data.");
            }
        }
        public override void OnUnexpectedEnd()
        {
            state = 14;
        }
    }
}
