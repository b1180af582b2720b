using System;

namespace QuadeRix {
        /// <summary>
        /// Computes the 384-bit SHA-512 hash for the input data.
        /// </summary>
        internal sealed class Hash384Algorithm : QuadeRix.Hash512Algorithm {
                /// <summary>
                /// Initializes a new instance of the <see cref="T:QuadeRix.Hash384Algorithm"/> class.
                /// </summary>
                public Hash384Algorithm() : base() {
                        // The compression is the SHA-512 one; the shorter HashSizeValue only
                        // shortens the output in HashFinal.
                        HashSizeValue = 384;
                }
        
                /// <summary>
                /// Creates a copy of this instance with the same state.
                /// </summary>
                /// <returns>The <see cref="T:System.Object"/>.</returns>
                public override Object Clone() {
                        Object copy = new Hash384Algorithm();
                        // The cast to the base type is enough for CopyStateTo, since every field
                        // it copies is declared in Hash512Algorithm.
                        this.CopyStateTo((Hash512Algorithm)(copy as Hash384Algorithm));
                        return copy as Hash384Algorithm;
                }
        
                /// <summary>
                /// Initializes the instance of the <see cref="T:QuadeRix.Hash384Algorithm"/> class.
                /// </summary>
                public override void Initialize() {
                        // The base call clears counters and flags first; the state is then
                        // replaced with the SHA-384 initial values.
                        base.Initialize();
                        this.state[0] = 0xcbbb9d5dc1059ed8;
                        this.state[1] = 0x629a292a367cd507;
                        this.state[2] = 0x9159015a3070dd17;
                        this.state[3] = 0x152fecd8f70e5939;
                        this.state[4] = 0x67332667ffc00b31;
                        this.state[5] = 0x8eb44a8768581511;
                        this.state[6] = 0xdb0c2e0d64f98fa7;
                        this.state[7] = 0x47b5481dbefa4fa4;
                }

                internal sealed class WorkState {
                        internal TreeNode2 Primary;
                        internal TreeNode2 Secondary;
                        internal int Count;

                        internal WorkState() {
                        }
                }
        }
}
