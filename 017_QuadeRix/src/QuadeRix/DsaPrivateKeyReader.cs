/*
 * Builds a DSA private key from two framed readers, taking P, Q, G and Y from the first and X from
 * the second. It then calls ValidateDsaKey, which builds both the public and the private key
 * objects.
 */
using System;
using System.Text;

namespace QuadeRix
{
    internal sealed class DsaPrivateKeyReader : DsaKeyBase
    {
        public DsaPrivateKeyReader(PacketBuffer2 publicReader, PacketBuffer2 privateReader, string provider)
        {
            try
            {
                // The frames must come in the order P, Q, G, Y; a short or unreadable buffer is
                // reported as a decode error.
                this.Prime = new BigNumber(1, publicReader.ReadFrame());
                this.SubPrime = new BigNumber(1, publicReader.ReadFrame());
                this.Generator = new BigNumber(1, publicReader.ReadFrame());
                this.PublicValue = new BigNumber(1, publicReader.ReadFrame());
                this.PrivateValue = new BigNumber(1, privateReader.ReadFrame());
            }
            catch (Exception exception)
            {
                string str = "Error decoding key: password was incorrect.";
                throw new ConnectionException(280, str);
            }
            this.ValidateDsaKey(provider);
        }

        internal sealed class DsaReadContext
        {
            internal string Label;
            internal char Separator;
            internal TextBuilder Reader;
            internal XmlTree Buffer;
            internal PathTreeBuilder Stream;
        }

        internal sealed class DsaWriteContext
        {
            internal ConnectorInfo Writer;
            internal string Name;
            internal XmlStreamParser Sink;
            internal UTF8Encoding Encoding;
        }

        internal static double ToDoubleValue<T>(T value, int key1, char key2) { return System.Convert.ToDouble(value); }
    }
}
