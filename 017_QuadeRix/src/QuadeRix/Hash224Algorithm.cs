using System;

namespace QuadeRix {
        /// <summary>
        /// Computes the 224-bit SHA-256 hash for the input data.
        /// </summary>
        internal sealed class Hash224Algorithm : QuadeRix.Hash256Algorithm {

                /// <summary>
                /// Initializes a new instance of the <see cref="T:QuadeRix.Hash224Algorithm"/> class.
                /// </summary>
                public Hash224Algorithm() : base() {
                        // Only the output size changes; the compression is the inherited SHA-256
                        // compression, and HashFinal cuts the output to 28 bytes.
                        HashSizeValue = 224;
                }
        
                /// <summary>
                /// Creates a copy of this instance with the same state.
                /// </summary>
                /// <returns>The <see cref="T:System.Object"/>.</returns>
                public override Object Clone() {
                        // Uses the inherited CopyStateTo, so the copy gets both the 224-bit size
                        // and the running state.
                        Object copy = new Hash224Algorithm();
                        this.CopyStateTo((Hash224Algorithm)copy);
                        return copy as Hash224Algorithm;
                }

                /// <summary>
                /// Initializes the instance of the <see cref="T:QuadeRix.Hash224Algorithm"/> class.
                /// </summary>
                public override void Initialize() {
                        // The base call resets counters and flags; the eight state words are then
                        // replaced with the SHA-224 initial values.
                        base.Initialize();
        
                        this.state[0] = 0xc1059ed8;
                        this.state[1] = 0x367cd507;
                        this.state[2] = 0x3070dd17;
                        this.state[3] = 0xf70e5939;
                        this.state[4] = 0xffc00b31;
                        this.state[5] = 0x68581511;
                        this.state[6] = 0x64f98fa7;
                        this.state[7] = 0xbefa4fa4;
                }
        }
}
