namespace shared30l
{
    /// <summary>
    /// Has no members of its own. It encodes and decodes exactly as its base class does.
    /// </summary>
    internal sealed class EmptyMarker : ConfigurationSection2
    {
        public EmptyMarker() { }

    }


}
