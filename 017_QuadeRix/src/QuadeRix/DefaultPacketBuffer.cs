namespace QuadeRix;

/// <summary>
/// Identical to PacketBuffer2 except for the codec, so its byte order can differ.
/// </summary>
internal sealed class DefaultPacketBuffer: PacketBuffer2
{
    internal sealed class KeyValueEntry
    {
        internal string Key;

        internal IDataTypeResolver Value;

        internal KeyValueEntry()
        {
        }
    }

    internal DefaultPacketBuffer()
    {
    }

    internal DefaultPacketBuffer(byte[] data, int offset, int length): this()
    {
        Assign(data, offset, length);
    }

    internal DefaultPacketBuffer(byte[] data): this(data, 0, data.Length)
    {
    }

    internal DefaultPacketBuffer(int capacity): this(new byte[capacity])
    {
        ValidLength = 0;
    }

    /// <summary>
    /// Runs from the base constructor, so this instance encodes all of its multi-byte numbers with
    /// SecondaryCodec.
    /// </summary>
    protected internal override NumericParserBase CreateCodec()
    {
        SecondaryCodec codec;
        codec = new SecondaryCodec();
        return codec;
    }
}
