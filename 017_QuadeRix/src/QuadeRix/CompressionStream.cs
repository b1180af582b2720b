namespace QuadeRix
{
    /// <summary>
    /// MultiFormatCodec for the callers of the other codec generation, with the format as the
    /// Mode property.
    /// </summary>
    internal sealed class CompressionStream : MultiFormatCodec
    {
        public CompressionStream(object progressSink, object session) : base(progressSink, session)
        {
        }

        internal int Mode { get { return GetMode(); } set { SetMode(value); } }
    }
}
