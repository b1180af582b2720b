/*
 * Provides AES in Galois/Counter Mode through the same transform base classes as the block modes,
 * with work routed to GaloisCounterMode instead of a chaining mode. Each constructor expands the
 * key with RijndaelCore into a HashState and keeps the associated data, nonce and tag. Because
 * bypassEngine is set, TransformBlock passes its whole input through EncryptBlock or DecryptBlock
 * into EncryptData or DecryptData. TransformFinalBlock also produces a tag: the encryptor stores
 * it for GetTag, and the decryptor compares it with the expected tag and throws on any difference.
 */
using System;
using System.Security.Cryptography;
namespace QuadeRix {
    internal partial class AesGcmCipher : AeadCipher
    {
        private sealed partial class AesGcmEncryptor : EncryptionModeTransform, ITransformWrapper
        {
            /// <summary>
            /// The associated data goes to the base as its IV argument, with 16-byte blocks, CBC
            /// and no padding. tag is the tag length in bits, since EncryptAndTag divides it by 8.
            /// </summary>
            internal AesGcmEncryptor(byte[] key, byte[] aad, byte[] iv, int tag) : 
                    base(aad, 16, 16, 
                    CipherMode.CBC, 
                    PaddingMode.None)
            {
                this.state = new HashState();
                byte[] v = null;
                this.parameters.AssociatedData = v;
                this.nonce = null;
                int z = 96;
                this.parameters.TagLength = z;
                // bypassEngine makes the base TransformBlock skip the mode code and hand the input
                // straight to TransformPassThrough, which calls EncryptBlock once over all of it.
                this.reusable = true;
                this.multiBlock = true;
                this.bypassEngine = true;
                this.state.WordBuffer = new uint[64];
                byte[] aa = aad;
                this.parameters.AssociatedData = aa;
                    this.nonce = iv;
                int ac = tag;
                this.parameters.TagLength = ac;
                // ExpandKey fills WordBuffer with the key schedule; its return value, which
                // AesEncryptor uses as the round count, is kept in BufferLength.
                this.state.BufferLength = RijndaelCore.ExpandKey(key, this.state.WordBuffer, new uint[64]);
            }
             protected override void EncryptBlock()
            {
                // TransformPassThrough has sized workBlock to the whole input, so this encrypts
                // all of it in one EncryptData call rather than one 16-byte block.
                this.workBlock = this.EncryptData(this.workBlock);
            }
        protected byte[] EncryptData(byte[] input)
        {
            // Setup runs in a fixed order (initialize, absorb the associated data, then the nonce)
            // and only while RoundIndex is not 2; a state whose RoundIndex is 2 is used as it
            // stands.
            if (this.state.RoundIndex != 2) { 
                GaloisCounterMode.Initialize(state);
                GaloisCounterMode.UpdateAad(state, this.parameters.AssociatedData);
                GaloisCounterMode.EncryptUpdate(state, this.nonce);
            }
            byte[] result = new byte[input.Length];
            // The output is a new array of the input's length; the last argument is true here and
            // false in the decryptor.
            GaloisCounterMode.TransformBytes(state, input, result , true);
            byte[] resultBuffer = result;
            return resultBuffer;
        }
        protected byte[] EncryptAndTag(byte[] input, int ofs, int length) {
                if ((ofs+length) > input.Length)
                    throw new Exception("Offset and length combination goes beyond bounds of array.");
                byte[] buf = new byte[length];
                byte[] temp = new byte[length];
                Array.Copy(input, ofs, temp, 0, length);
					buf = EncryptData(temp);
                // TagLength is in bits, so 128 gives a 16-byte tag and 96 gives a 12-byte one.
                byte[] tag = new byte[parameters.TagLength/8]; 
                GaloisCounterMode.GenerateTag(state, tag);
                // The tag is kept only in state.Buffer, so GetTag must be called after
                // TransformFinalBlock to obtain it.
                state.Buffer = tag; 
				byte[] resultBuffer = buf;
				return resultBuffer;
            }

        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
                    byte[] result = EncryptAndTag(inputBuffer, inputOffset, inputCount);
                    return result;
                }

        public byte[] GetTag() {
                    byte[] result = this.state.Buffer;
                    return result;
                }
        public void SetTag(byte[] tag) {
                }
            }

        private sealed partial class AesGcmDecryptor : DecryptionModeTransform, ITransformWrapper
        {
            /// <summary>
            /// Here the associated data is kept in the key field and passed to UpdateAad. tag is
            /// the expected tag in bytes, which SetTag can replace later.
            /// </summary>
            internal AesGcmDecryptor(byte[] key, byte[] aad, byte[] iv, byte[] tag) : 
                    base(aad, 16, 16, 
                    CipherMode.CBC, 
                    PaddingMode.None)
            {
                this.state = new HashState();
                this.key = null;
                this.nonce = null;
                this.tag = null;
                this.reusable = true;
                this.multiBlock = true;
                this.bypassEngine = true;
                this.state.WordBuffer = new uint[64];
                this.key = aad;
                this.nonce = iv;
                this.tag = tag;
                this.state.BufferLength = RijndaelCore.ExpandKey(key, this.state.WordBuffer, new uint[64]);
            }
             protected override void DecryptBlock()
            {
                this.workBlock = this.DecryptData(this.workBlock);
            }
        protected byte[] DecryptData(byte[] input)
        {
            // This is the same setup as the encryptor, with the key field supplying the associated
            // data.
            if (this.state.RoundIndex != 2) { 
                GaloisCounterMode.Initialize(state);
                GaloisCounterMode.UpdateAad(state, this.key);
                GaloisCounterMode.EncryptUpdate(state, this.nonce);
            }
            
            byte[] resultBuffer = new byte[input.Length];
            GaloisCounterMode.TransformBytes(state, resultBuffer, input , false);
            return resultBuffer;
        }
     protected byte[] DecryptAndVerify(byte[] input, int ofs, int length) {
        if ((ofs+length) > input.Length)
            throw new Exception("Offset and length combination goes beyond bounds of array.");
        if (this.tag.Length <= 0) {
            throw new ConnectionException("Tag must be specified.");
        }
        byte[] temp = new byte[length];
        Array.Copy(input, ofs, temp, 0, length);
		// The plaintext is computed before the tag check, but it is returned only when the tags
		// match.
		byte[] buf = DecryptData(temp);
        byte[] tag = new byte[this.tag.Length];
        GaloisCounterMode.GenerateTag(state, tag); 
        // Every byte pair is XORed and the result ORed into diff, so all bytes are compared and
        // any single mismatch leaves diff nonzero.
        int diff = 0;
        for(int k=0; k<this.tag.Length; k++) {
			diff |= tag[k] ^ this.tag[k];
			}
		if (diff != 0) {
					throw new ConnectionException(2001, "Failed to decrypt: invalid cipher/tag.");
				}
			
		byte[] resultBuffer = buf;
		return resultBuffer;
        }  
      public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
                byte[] buf = DecryptAndVerify(inputBuffer, inputOffset, inputCount);
                return buf;
                }

      public byte[] GetTag() {
                    byte[] result = this.tag;
                    return result;
                }
        public void SetTag(byte[] tag) {
                    this.tag = tag;
                }
            }
        }
    }
