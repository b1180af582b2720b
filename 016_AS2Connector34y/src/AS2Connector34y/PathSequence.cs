/*
 * Encodes and decodes a DER SEQUENCE (tag 48) of three ExtensionBase members, always in the order
 * nameField, typeField, valueField, returning at the first member that does not decode. It also
 * carries small static wrappers over GetType, unmanaged allocation and Path.GetFileName.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AS2Connector34y
{
    internal sealed class PathSequence : Asn1Node
    {
        internal ExtensionBase nameField = new ExtensionBase();

        internal ExtensionBase typeField = new ExtensionBase();

        internal ExtensionBase valueField = new ExtensionBase();

        public PathSequence()
        {
            Tag = 48;
        }

        public override void Encode(DerCodec codec)
        {
            DerCodec buffer = new DerCodec();
            this.nameField.Encode(buffer);
            this.typeField.Encode(buffer);
            this.valueField.Encode(buffer);
            buffer.SetMarker(Tag);
            codec.WriteEncoded(buffer.EncodeResult());
        }

        protected internal override int Decode(byte[] data, int offset)
        {
            offset = this.nameField.Parse(data, offset);
            int result;
            if (!this.nameField.Decoded)
            {
                result = offset;
            }
            else
            {
                offset = this.typeField.Parse(data, offset);
                if (!this.typeField.Decoded)
                {
                    result = offset;
                }
                else
                {
                    offset = this.valueField.Parse(data, offset);
                    if (!this.valueField.Decoded)
                    {
                        result = offset;
                    }
                    else
                    {
                        offset = this.FinishDecode(data, offset);
                        result = offset;
                    }
                }
            }
            return result;
        }

        internal static Type ResolveType<T0>(T0 value, int seed, short key)
        {
            return ((object)value).GetType();
        }

        /// <summary>
        /// Returns memory from Marshal.AllocHGlobal, which the garbage collector does not track;
        /// the caller owns it and must release it with Marshal.FreeHGlobal.
        /// </summary>
        internal static IntPtr AllocateBuffer(int size, short key, int seed)
        {
            return Marshal.AllocHGlobal(size);
        }

        /// <summary>
        /// Casts path to string, so a non-string argument throws InvalidCastException. The result
        /// is the part after the last directory separator; for example, "dir/a.txt" gives "a.txt".
        /// </summary>
        internal static string GetPathPart<T0>(T0 path, short key, int seed) where T0 : class
        {
            return Path.GetFileName((string)(object)path);
        }
    }
}
