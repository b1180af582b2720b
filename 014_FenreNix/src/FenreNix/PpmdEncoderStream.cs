/*
 * Encodes bytes with a PPMd model as a small state machine driven by ProcessBytes. State 0 writes
 * a two-byte property header, allocates the model and moves to state 3. In state 3, each call
 * encodes input drawn from this stream and copies the produced bytes into the caller's array.
 * State 1 finishes the stream, and state 2 makes every later call return 0. Encoding reaches state
 * 2 when the model reports status 1 or after the finishing call.
 */
namespace FenreNix {
    /// <summary>This class implements a PPMd compression stream.</summary>
    /// <remarks>This class implements a PPMd compression stream.</remarks>
    internal sealed class PpmdEncoderStream : CodecBase {
        private bool propertiesWritten;

        /// <summary>The PPMd settings.</summary>
        /// <remarks>The PPMd settings.</remarks>
        private StateHolders.PpmdSettings settings;

        /// <summary>
        /// The defaults 16 and 64 are replaced at once by b and d, which become the model order and
        /// memory size.
        /// </summary>
        public PpmdEncoderStream(int b, int d) {
            settings = new StateHolders.PpmdSettings();
            propertiesWritten = false;
            settings.Order = 16;
            settings.MemorySize = 64;
            settings.Order = b;
            settings.MemorySize = d;
            Bits = new BitBuffer();
            State = 0;
            TotalBytes = 0L;
            WorkBuffer = new byte[MaxUInt16];
            base.HeadPosition = 0;
            TailPosition = 0;
            this.Reset();
        }

        public override int ProcessBytes(byte[] b, int d, int f) {
            try {
                switch (State) {
                    case 0: {
                        // Packs Order-1 into the low four bits and MemorySize-1 from bit 4 up, then writes it
                        // as two bytes, low byte first. With Order=16 and MemorySize=64 this is 15 | (63 << 4)
                        // = 1023, written as 255 then 3.
                        int parameter = MaxUInt16 & ((settings.Order - 1) | ((settings.MemorySize - 1) << 4));
                        Bits.WriteBits(parameter & 255, 8);
                        Bits.WriteBits((parameter >> 8) & 255, 8);
                        settings.Model = new PpmdModel(settings.Order, settings.MemorySize);
                        if (!settings.Model.Allocate(0L)) {
                            throw new CodecException(153, "Memory allocation for PPMd failed!");
                        }
                        // No return here: break leads into the shared encoding code below, so the
                        // first call both writes the header and encodes.
                        State = 3;
                        break;
                    }

                    // Writes the property header only if no encoding call has run since the last
                    // finish, then encodes an empty CodingInput and moves to state 2. With Order 4
                    // and MemorySize 16, the header value is 3 | (15 << 4) = 243, written as 243
                    // then 0.
                    case 1: {
                        if (!propertiesWritten) {
                            int parameter = MaxUInt16 & ((settings.Order - 1) | ((settings.MemorySize - 1) << 4));
                            Bits.WriteBits(parameter & 255, 8);
                            Bits.WriteBits((parameter >> 8) & 255, 8);
                        }
                        if (settings.Model == null) {
                            settings.Model = new PpmdModel(settings.Order, settings.MemorySize);
                            if (!settings.Model.Allocate(0L)) {
                                throw new CodecException(153, "Memory allocation for PPMd failed!");
                            }
                        }
                        PpmdModel.CodingInput flushStream = new PpmdModel.CodingInput();
                        settings.Model.Encode(flushStream, Bits);
                        int flushedBytes = CopyOut(b, d, f);
                        State = 2;
                        propertiesWritten = false;
                        return flushedBytes;
                    }

                    case 3: {
                        break;
                    }

                    // State 2 and any other value produce no output.
                    default: {
                        return 0;
                    }
                }
                propertiesWritten = true;
                PpmdModel.CodingInput ppmdInStream = new PpmdModel.CodingInput(this);
                int status = settings.Model.Encode(ppmdInStream, Bits);
                int numBytes = CopyOut(b, d, f);
                // Status 1 from Encode ends the stream; any other value keeps state 3 for further
                // calls.
                if (status == 1) {
                    State = 2;
                }
                return numBytes;
            } catch (System.Exception) {
                throw new CodecException(101, "Error encoding data.");
            }
        }

        /// <summary>
        /// key1 and key2 are unused; only the hash's state is reset, through Initialize.
        /// </summary>
        internal static void ResetAlgorithm<T0>(T0 hash, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm {
        	hash.Initialize();
        }
    }
}
