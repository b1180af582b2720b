/*
 * Builds public and private key objects from key specs and serializes them as BER-encoded bytes.
 * The factory checks the spec's runtime type, then wraps it in a nested key class. Each key class
 * holds one big-integer key value, plus three more values kept as a DsaDomainParameters triple
 * inside a KeyHolder. GetBytes nests its encodings: the triple is written as INTEGERs inside a
 * SEQUENCE, an object identifier and that SEQUENCE form an algorithm SEQUENCE, and the encoded key
 * value is added to build the outer structure. Equals compares the triple and the key value, while
 * GetHashCode is inherited per instance.
 */
using System;

namespace FenreNix {
    internal sealed class DsaKeyFactory: KeyAlgorithm {
           
        /// <summary>
        /// Gives the base a null name. The other constructor forwards the caller's name instead.
        /// </summary>
        internal DsaKeyFactory() : base(null) {
        }
        internal DsaKeyFactory(string name) : base(name) {
        }
        /// <summary>
        /// A null spec also fails the `is` test, so null and any other spec type both throw a plain
        /// Exception before a key is built.
        /// </summary>
        override public IPublicKey CreatePublicKey(KeySpec spec) {
            bool isPublicSpec = spec is DsaPublicKeySpec;
            if (!isPublicSpec) {
                throw new System.Exception("KeySpec must be a DSA public key spec.");
            }
            IBytesSource key = new DsaKeyFactory.DsaPublicKey((DsaPublicKeySpec) spec);
            return key as IPublicKey;
        }
        /// <summary>
        /// Same type gate as CreatePublicKey, so a null or public spec throws here.
        /// </summary>
        override public IPrivateKey CreatePrivateKey(KeySpec spec) {
            bool isPrivateSpec = spec is DsaPrivateKeySpec;
            if (!isPrivateSpec) {
                throw new System.Exception("KeySpec must be a DSA private key spec.");
            }
            object key = new DsaKeyFactory.DsaPrivateKey((DsaPrivateKeySpec) spec);
            return key as IPrivateKey;
        }
        /// <summary>
        /// Holds three big integers without copying or checking them, and returns them in
        /// constructor order from the read, write and sync getters. A null argument therefore comes
        /// back as null.
        /// </summary>
        private sealed class DsaDomainParameters: IStateTriple {
            private BigIntegerWrapper readState = null;
            private BigIntegerWrapper writeState = null;
            private BigIntegerWrapper syncState = null;
            internal DsaDomainParameters(BigIntegerWrapper first, BigIntegerWrapper second, BigIntegerWrapper third) {
                readState = first;
                writeState = second;
                syncState = third;
            }
            public BigIntegerWrapper GetReadState() {
                object value = this.readState;
                return (BigIntegerWrapper) value;
            }
            public BigIntegerWrapper GetWriteState() {
                object value = writeState;
                return value as BigIntegerWrapper;
            }
            public BigIntegerWrapper GetSyncState() {
                object value = syncState;
                return value as BigIntegerWrapper;
            }
        }
      
        private sealed class DsaPublicKey: IDuplexChannel, IStateSetProvider, IPublicKey, IBytesSource {
            private BigIntegerWrapper keyValue;
            private StateHolders.KeyHolder holder;
            /// <summary>
            /// The key value is taken from GetPrime, and the triple from GetSubprime, GetGenerator
            /// and GetValue in that order. GetBytes writes the triple in this same order.
            /// </summary>
            internal DsaPublicKey(DsaPublicKeySpec spec) {
                this.holder = new StateHolders.KeyHolder();
                this.keyValue = null;
                object empty = null;
                this.holder.States = empty as IStateTriple;
                this.keyValue = spec.GetPrime();
                object parameters = new DsaKeyFactory.DsaDomainParameters(spec.GetSubprime(), spec.GetGenerator(), spec.GetValue());
                this.holder.States = parameters as IStateTriple;
            }
            /// <summary>
            /// Returns the stored key value, which Equals compares last and GetBytes encodes for
            /// the bit string.
            /// </summary>
            public BigIntegerWrapper GetChannelState() {
                object value = this.keyValue;
                return value as BigIntegerWrapper;
            }
            public IStateTriple GetStates() {
                object states = this.holder.States;
                return states as IStateTriple;
            }
            /// <summary>
            /// Builds fresh codecs on every call, so nothing is cached. A null triple entry or key
            /// value throws at its ToByteArray call.
            /// </summary>
            public byte[] GetBytes() {
                object codec = new BerCodec();
                ((BerCodec) codec).WriteTaggedBytes(this.holder.States.GetReadState().ToByteArray(), 2);
                ((BerCodec) codec).WriteTaggedBytes(this.holder.States.GetWriteState().ToByteArray(), 2);
                (codec as BerCodec).WriteTaggedBytes(this.holder.States.GetSyncState().ToByteArray(), 2);
                // Tag 2 is the BER INTEGER tag. The three encoded integers collected here are
                // wrapped below under tag 48, the constructed SEQUENCE tag.
                object parameters = ((BerCodec) codec).ToEncodedBytes();
                codec = new BerCodec();
                (codec as BerCodec).WriteObjectIdText("1.2.840.10040.4.1");
                (codec as BerCodec).WriteTaggedBytes(parameters as byte[], 48);
                // Holds the object identifier followed by the parameter SEQUENCE. The outer
                // encoding wraps it again as a SEQUENCE.
                System.Array algorithm = ((BerCodec) codec).ToEncodedBytes();
                codec = new BerCodec();
                ((BerCodec) codec).WriteTaggedBytes(this.keyValue.ToByteArray(), 2);
                object encodedValue = ((BerCodec) codec).ToEncodedBytes();
                // The buffer is one byte longer than the encoded key INTEGER, so a 5-byte encoding
                // gives 6 bytes. The next call receives source offset 0, destination offset 1 and
                // the encoded length.
                object bitString = new byte[((byte[]) encodedValue).Length + 1];
                ZipArchive.M<System.Array, System.Array>(encodedValue as byte[], 0, (byte[]) bitString, 1, ((byte[]) encodedValue).Length, 120, 107);
                ((byte[]) encodedValue)[0] = 0;
                // The outer encoding writes the algorithm SEQUENCE first, then the buffer under
                // tag 3, the BER BIT STRING tag.
                codec = new BerCodec();
                ((BerCodec) codec).WriteTaggedBytes((byte[]) algorithm, 48);
                (codec as BerCodec).WriteTaggedBytes(bitString as byte[], 3);
                ((BerCodec) codec).BeginSequence();
                object result = ((BerCodec) codec).ToEncodedBytes();
                return (byte[]) result;
            }
            /// <summary>
            /// The hash comes from the object base, not from the key values that Equals compares.
            /// </summary>
            public override int GetHashCode() {
                int hash = base.GetHashCode();
                return hash;
            }
            /// <summary>
            /// Accepts any IDuplexChannel, not only this class, and reads its values through
            /// GetStates and GetChannelState. A null obj fails the `is` test and returns false.
            /// </summary>
            public override bool Equals(object obj) {
                bool isChannel = obj is IDuplexChannel;
                if (!isChannel) {
                    return false;
                }
                IStateSetProvider other = (IDuplexChannel) obj;
                System.Object states = (other as IDuplexChannel).GetStates();
                // The && chain stops at the first mismatch. Read, write and sync values go through
                // EqualitySettings.AreEqual, and the key values are compared last with Equals
                // called on the other object's value.
                bool equal = EqualitySettings.AreEqual<object, object>((states as IStateTriple).GetReadState(), this.holder.States.GetReadState(), 164, 'Ó') && EqualitySettings.AreEqual<object, object>(((IStateTriple) states).GetWriteState(), this.holder.States.GetWriteState(), 473, 'Ʈ') && EqualitySettings.AreEqual<object, object>(((IStateTriple) states).GetSyncState(), this.holder.States.GetSyncState(), 313, 'Ŏ') && (other as IDuplexChannel).GetChannelState().Equals(this.keyValue);
                return equal;
            }
          
        }
        /// <summary>
        /// Private counterpart of DsaPublicKey: same triple storage and equality scheme, but with a
        /// different encoding.
        /// </summary>
        private sealed class DsaPrivateKey: IRecordChannel, IStateSetProvider, IPrivateKey, IBytesSource {
            private BigIntegerWrapper keyValue;
            private StateHolders.KeyHolder holder;
            /// <summary>
            /// The key value is taken from GetPrivateValue, and the triple from GetPrime,
            /// GetSubprime and GetGenerator, the order in which GetBytes writes them.
            /// </summary>
            internal DsaPrivateKey(DsaPrivateKeySpec spec) {
                this.holder = new StateHolders.KeyHolder();
                this.keyValue = null;
                object empty = null;
                this.holder.States = empty as IStateTriple;
                this.keyValue = spec.GetPrivateValue();
                object parameters = new DsaKeyFactory.DsaDomainParameters(spec.GetPrime(), spec.GetSubprime(), spec.GetGenerator());
                this.holder.States = parameters as IStateTriple;
            }
            /// <summary>
            /// Returns the stored private value, compared last in Equals and encoded under the
            /// octet string tag in GetBytes.
            /// </summary>
            public BigIntegerWrapper GetRecordState() {
                object value = this.keyValue;
                return (BigIntegerWrapper) value;
            }
            public IStateTriple GetStates() {
                object states = this.holder.States;
                return (IStateTriple) states;
            }
            /// <summary>
            /// Builds the same parameter and algorithm encodings as the public key, and throws in
            /// the same way on a null value.
            /// </summary>
            public byte[] GetBytes() {
                object codec = new BerCodec();
                ((BerCodec) codec).WriteTaggedBytes(this.holder.States.GetReadState().ToByteArray(), 2);
                (codec as BerCodec).WriteTaggedBytes(this.holder.States.GetWriteState().ToByteArray(), 2);
                ((BerCodec) codec).WriteTaggedBytes(this.holder.States.GetSyncState().ToByteArray(), 2);
                object parameters = (codec as BerCodec).ToEncodedBytes();
                codec = new BerCodec();
                (codec as BerCodec).WriteObjectIdText("1.2.840.10040.4.1");
                (codec as BerCodec).WriteTaggedBytes((byte[]) parameters, 48);
                System.Array algorithm = (codec as BerCodec).ToEncodedBytes();
                codec = new BerCodec();
                (codec as BerCodec).WriteTaggedBytes(this.keyValue.ToByteArray(), 2);
                object encodedValue = (codec as BerCodec).ToEncodedBytes();
                // The outer encoding is integer 0, then the algorithm SEQUENCE, then the encoded
                // key INTEGER under tag 4, the BER OCTET STRING tag. The value thus ends up as an
                // INTEGER nested inside an OCTET STRING.
                codec = new BerCodec();
                ((BerCodec) codec).WriteInteger(0);
                ((BerCodec) codec).WriteTaggedBytes((System.Array) algorithm as byte[], 48);
                (codec as BerCodec).WriteTaggedBytes((byte[]) encodedValue, 4);
                (codec as BerCodec).BeginSequence();
                object result = (codec as BerCodec).ToEncodedBytes();
                return result as byte[];
            }
            /// <summary>
            /// Hash is per instance, as in DsaPublicKey.
            /// </summary>
            public override int GetHashCode() {
                int hash = base.GetHashCode();
                return hash;
            }
            /// <summary>
            /// Matches any IRecordChannel, and a null obj returns false.
            /// </summary>
            public override bool Equals(object obj) {
                bool isChannel = obj is IRecordChannel;
                if (!isChannel) {
                    return false;
                }
                IStateSetProvider other = (IRecordChannel) obj;
                System.Object states = (other as IRecordChannel).GetStates();
                // Short-circuits in order: read, write, sync, then the private value via Equals on
                // the other object's value.
                bool equal = EqualitySettings.AreEqual<object, object>(((IStateTriple) states).GetReadState(), this.holder.States.GetReadState(), 525, 'ɺ') && EqualitySettings.AreEqual<object, object>((states as IStateTriple).GetWriteState(), this.holder.States.GetWriteState(), 593, 'Ȧ') && EqualitySettings.AreEqual<object, object>(((IStateTriple) states).GetSyncState(), this.holder.States.GetSyncState(), 395, 'Ǽ') && (other as IRecordChannel).GetRecordState().Equals(this.keyValue);
                return equal;
            }
        }
        /// <summary>
        /// A mutable bag of size, name and enabled flag, set field by field after the empty
        /// constructor. Its fields start at 0, null and false.
        /// </summary>
        internal sealed class KeyOptions {
            internal int KeySize;
            internal string Name;
            internal bool IsEnabled;
            internal KeyOptions() {
            }
        }
    }
}
