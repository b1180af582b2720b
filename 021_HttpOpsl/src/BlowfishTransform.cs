using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

using MelmeTro;

namespace HttpOpsl {
    /// <summary>
    /// Summary description for BlowfishTransform.
    /// </summary>
    internal sealed class BlowfishTransform : FeedbackTransformBase {
        internal sealed class ServerInfo {
            internal string Host;
            internal string Path;
            internal string Query;
            internal string Scheme;
            internal string Fragment;

            internal ServerInfo() {
            }
        }

        internal sealed class SchedulerState {
            internal Int32 Position;
            internal Int32 Length;
            internal UInt32[] Words;

            internal SchedulerState() {
            }
        }

        private UInt32[] keySchedule;
        private UInt32[] substitutionWords;

        /// <summary>
        /// Constructor used to instantiate the object representing the Blowfish Decryptor Transform.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="mode"></param>
        /// <param name="padding"></param>
        internal BlowfishTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding): base(iv, 8, 8, mode, padding) {
	        this.keySchedule = new UInt32[18];
            this.ShadowWords = new UInt32[256];
            this.LaneWords2 = new UInt32[256];
            this.substitutionWords = new UInt32[256];
            this.MaskWords2 = new UInt32[256];
            // Expands the key into an 18-word subkey array and four 256-word S-boxes before any
            // block is processed.
            global::BlowfishAlgorithm.Y(key, this.keySchedule, this.ShadowWords, this.LaneWords2, this.substitutionWords, this.MaskWords2);
	        this.isReusable = true;
	        this.canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock() {
            // CFB and OFB feed the cipher in the forward direction even when decrypting, so they
            // use the same routine as encryption. Other modes use the inverse routine.
            if (cipherMode == System.Security.Cryptography.CipherMode.CFB || cipherMode == System.Security.Cryptography.CipherMode.OFB) {
         	    global::BlowfishAlgorithm.R(this.workBlock, this.keySchedule, ShadowWords, LaneWords2, substitutionWords, MaskWords2);
            } else { 
                global::BlowfishAlgorithm.I(workBlock, keySchedule, ShadowWords, LaneWords2, substitutionWords, MaskWords2);
            }
        }

        /// <summary>
        /// The check and salt parameters are not used. The result is local time, not UTC.
        /// </summary>
        static internal DateTime GetTimestamp(Int32 check, Int16 salt) {
            return System.DateTime.Now;
        }

        static internal Boolean IsEnumDefined<T0, T1>(T1 enumType, T0 value, Int32 check, Char salt) where T1 : Type {
            return System.Enum.IsDefined(enumType, value);
        }
    }
}
